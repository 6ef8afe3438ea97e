using System.Diagnostics;
using LANLARIO.Contracts;
using LANLARIO.Domain;
using LANLARIO.Ocr;
using LANLARIO.Pdf;
using OcrWorkerMessages;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Writer;

namespace Program.Tests;

public class OcrTests
{
    private const string Python = "/usr/bin/python3";

    [Fact]
    public async Task ScannedPdfGetsWordsBackFromTheWorker()
    {
        var pdf = ScannedPdf(PdfFixtures.TextPdf(["Rechnung Nummer 4711", "Gesamtbetrag 119,00 EUR"]));
        var baseline = await new PdfPigAnalyzer().AnalyzeAsync(new MemoryStream(pdf));
        Assert.Equal(DocumentInputType.ImagePdf, baseline.InputType);

        var script = StandInScript();
        var models = Path.GetDirectoryName(script)!;
        var client = new PaddleOcrWorkerClient(Python, script, models, models);
        var page = Assert.Single((await client.RecognizeAsync(pdf, baseline)).Pages);

        Assert.True(page.OcrUsed);
        Assert.Contains("Gesamtbetrag", page.Text);
        var word = Assert.Single(page.Elements, element => element.Text == "Rechnung");
        Assert.Equal(TextElementSource.Ocr, word.Source);
        Assert.InRange(word.Bounds.Left, 0.05, 0.12);
        Assert.InRange(word.Bounds.Top, 0.02, 0.1);
        Assert.InRange(word.Confidence, 0.5, 1.0);
    }

    [Theory]
    [InlineData("sys.exit(2)", "PaddleOCR worker JSON çıktısı üretmedi.")]
    [InlineData("print('{\"succeeded\": true, \"command\": \"recognize\", \"pages\": []}'); sys.exit(3)", "PaddleOCR worker işlemi tamamlanamadı.")]
    [InlineData("print('{\"succeeded\": true, \"command\": \"render\", \"pages\": []}')", "PaddleOCR worker işlemi tamamlanamadı.")]
    [InlineData("print('{\"succeeded\": false, \"command\": \"recognize\", \"errorMessage\": \"no pages\"}')", "no pages")]
    public async Task WorkerFailuresFailTheCall(string script, string message)
    {
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => Worker(script).RecognizeAsync(new byte[] { 1 }, Baseline()));

        Assert.Equal(message, error.Message);
    }

    [Fact]
    public async Task SlowWorkerTimesOut()
    {
        var client = Worker("time.sleep(30)", TimeSpan.FromSeconds(1));

        await Assert.ThrowsAsync<TimeoutException>(() => client.RecognizeAsync(new byte[] { 1 }, Baseline()));
    }

    [Fact]
    public void ResultsReplaceOnlyImagePagesTheWorkerReturned()
    {
        var digital = new DocumentPage(1, 595, 842, "digital", [], true, false);
        var image = new DocumentPage(2, 595, 842, "", [], false, false);
        var absent = new DocumentPage(3, 595, 842, "", [], false, false);
        var baseline = new DocumentAnalysis("hash", 3, DocumentInputType.MixedPdf, [digital, image, absent]);
        PageOcrResult[] pages =
        [
            new(1, "ocr", [new("ocr", 0, 0, 0.1, 0.1, 0.9)]),
            new(2, null, [new("Summe", 0.1, 0.2, 1.5, 0.1, 1.3), new(" ", 0, 0, 0, 0, 1), new("EUR", 0.5, 0.2, 0.1, 0.1, -0.2)])
        ];

        var result = PaddleOcrWorkerClient.ApplyOcrResults(baseline, pages);

        Assert.Same(digital, result.Pages[0]);
        Assert.Same(absent, result.Pages[2]);
        var page = result.Pages[1];
        Assert.True(page.OcrUsed);
        Assert.Equal("Summe EUR", page.Text);
        Assert.Equal([1.0, 0.0], page.Elements.Select(element => element.Confidence));
        Assert.Equal(new NormalizedBoundingBox(0.1, 0.2, 1, 0.1), page.Elements[0].Bounds);
        Assert.Throws<ArgumentException>(() => PaddleOcrWorkerClient.ApplyOcrResults(baseline, [pages[1], pages[1]]));
    }

    private static DocumentAnalysis Baseline() =>
        new("hash", 1, DocumentInputType.ImagePdf, [new DocumentPage(1, 595, 842, "", [], false, false)]);

    private static PaddleOcrWorkerClient Worker(string script, TimeSpan? timeout = null)
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var path = Path.Combine(folder, "worker.py");
        // Like a worker, the script reads its request line first.
        File.WriteAllText(path, "import sys, time\nsys.stdin.readline()\n" + script);
        return new PaddleOcrWorkerClient(Python, path, folder, folder, timeout);
    }

    private static string StandInScript()
    {
        for (var directory = new DirectoryInfo(AppContext.BaseDirectory); directory is not null; directory = directory.Parent)
        {
            var script = Path.Combine(directory.FullName, "stubs", "ocr-worker", "ocr_worker.py");
            if (File.Exists(script))
            {
                return script;
            }
        }

        throw new FileNotFoundException("stubs/ocr-worker/ocr_worker.py");
    }

    /// <summary>Renders the first page with pdftoppm and wraps the image in a PDF with no text layer.</summary>
    internal static byte[] ScannedPdf(byte[] textPdf)
    {
        var dir = Directory.CreateTempSubdirectory();
        try
        {
            var input = Path.Combine(dir.FullName, "in.pdf");
            File.WriteAllBytes(input, textPdf);
            using var process = Process.Start(new ProcessStartInfo("pdftoppm", ["-r", "150", "-png", "-singlefile", input, Path.Combine(dir.FullName, "page")]))!;
            process.WaitForExit();
            var builder = new PdfDocumentBuilder();
            builder.AddPage(595, 842).AddPng(File.ReadAllBytes(Path.Combine(dir.FullName, "page.png")), new PdfRectangle(0, 0, 595, 842));
            return builder.Build();
        }
        finally
        {
            dir.Delete(true);
        }
    }
}
