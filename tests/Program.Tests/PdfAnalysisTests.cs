using System.Security.Cryptography;
using System.Text;
using LANLARIO.Contracts;
using LANLARIO.Pdf;

namespace Program.Tests;

public class PdfAnalysisTests
{
    [Fact]
    public async Task DigitalPdfGivesPagesWordsAndHash()
    {
        var pdf = PdfFixtures.TextPdf(["Invoice number RE-2026-001 dated 01.12.2026", "Total amount 119.00 EUR due"], ["Second page text"]);

        var analysis = await new PdfPigAnalyzer().AnalyzeAsync(new MemoryStream(pdf));

        Assert.Equal(2, analysis.PageCount);
        Assert.Equal(Convert.ToHexString(SHA256.HashData(pdf)).ToLowerInvariant(), analysis.Sha256);
        Assert.Equal(DocumentInputType.MixedPdf, analysis.InputType);
        var first = analysis.Pages[0];
        Assert.True(first.IsDigitalTextPage);
        Assert.False(analysis.Pages[1].IsDigitalTextPage);
        var word = Assert.Single(first.Elements, e => e.Text == "RE-2026-001");
        Assert.Equal(TextElementSource.PdfText, word.Source);
        Assert.InRange(word.Bounds.Left, 0.0, 1.0);
        Assert.InRange(word.Bounds.Top, 0.0, 0.1);
        Assert.Contains("Total amount", first.Text);
    }

    [Fact]
    public async Task PdfWithoutTextIsAnImagePdf()
    {
        var analysis = await new PdfPigAnalyzer().AnalyzeAsync(new MemoryStream(PdfFixtures.TextPdf([])));

        Assert.Equal(DocumentInputType.ImagePdf, analysis.InputType);
    }

    [Fact]
    public async Task LimitsRefuseLargeOrLongDocuments()
    {
        var pdf = PdfFixtures.TextPdf(["one"], ["two"], ["three"]);

        await Assert.ThrowsAsync<InvalidDataException>(() => new PdfPigAnalyzer(new PdfAnalysisLimits(100, 10)).AnalyzeAsync(new MemoryStream(pdf)));
        await Assert.ThrowsAsync<InvalidDataException>(() => new PdfPigAnalyzer(new PdfAnalysisLimits(1 << 20, 2)).AnalyzeAsync(new MemoryStream(pdf)));
        await Assert.ThrowsAsync<InvalidDataException>(() => new PdfPigAnalyzer().AnalyzeAsync(new MemoryStream()));
    }

    [Fact]
    public void EmbeddedXmlAttachmentIsRead()
    {
        var xml = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><Invoice>1</Invoice>");
        var pdf = PdfFixtures.TextPdf(["Invoice"]);

        var attachment = Assert.Single(PdfInvoiceAttachments.Read(PdfFixtures.WithAttachment(pdf, "factur-x.xml", xml)));
        Assert.Equal("factur-x.xml", attachment.Name);
        Assert.Equal(xml, attachment.Content);
        Assert.Empty(PdfInvoiceAttachments.Read(pdf));
    }
}
