using App.Updates;
using Avalonia.Headless.XUnit;

namespace Program.Tests;

/// <summary>Window jobs, part 1: open files, analyse, switch documents, preview, review.</summary>
public class WindowJobsTests
{
    [AvaloniaFact]
    public async Task DroppedPdfIsAnalysedAndANonPdfFileIsRefused()
    {
        var window = WindowDriver.Open();
        var files = WindowDriver.Files(("invoice.pdf", PdfFixtures.TextPdf(["Rechnung RE-1", "Summe 119,00 EUR"])), ("notes.txt", "x"u8.ToArray()));

        await window.DropAsync(files);
        await WindowDriver.UntilAsync(() => window.ProfileComboBox.ItemCount == 2 && !window.FooterBorder.IsVisible);

        var sessions = window.ProfileComboBox.Items.Cast<ReviewSession>().ToArray();
        Assert.Equal(["invoice.pdf", "notes.txt"], sessions.Select(session => session.Name));
        Assert.NotNull(sessions[0].GetWorkspace());
        Assert.Null(sessions[0].GetStatusMessage());
        Assert.Null(sessions[1].GetWorkspace());
        Assert.Equal(Localization.Messages.Ms(), sessions[1].GetStatusMessage());
    }
}
