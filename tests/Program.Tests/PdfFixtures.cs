using System.Diagnostics;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace Program.Tests;

/// <summary>Small PDFs made by the tests.</summary>
internal static class PdfFixtures
{
    /// <summary>A born-digital PDF with one text line per entry and page.</summary>
    public static byte[] TextPdf(params string[][] pages)
    {
        var builder = new PdfDocumentBuilder();
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        foreach (var lines in pages)
        {
            var page = builder.AddPage(595, 842);
            var y = 800d;
            foreach (var line in lines)
            {
                page.AddText(line, 12, new PdfPoint(50, y), font);
                y -= 20;
            }
        }

        return builder.Build();
    }

    /// <summary>Runs qpdf to attach a file to a PDF; returns the new PDF.</summary>
    public static byte[] WithAttachment(byte[] pdf, string fileName, byte[] content)
    {
        var dir = Directory.CreateTempSubdirectory();
        try
        {
            var input = Path.Combine(dir.FullName, "in.pdf");
            var file = Path.Combine(dir.FullName, fileName);
            var output = Path.Combine(dir.FullName, "out.pdf");
            File.WriteAllBytes(input, pdf);
            File.WriteAllBytes(file, content);
            using var process = Process.Start(new ProcessStartInfo("qpdf", ["--add-attachment", file, "--mimetype=text/xml", "--", input, output]) { RedirectStandardError = true })!;
            process.WaitForExit();
            return File.ReadAllBytes(output);
        }
        finally
        {
            dir.Delete(true);
        }
    }
}
