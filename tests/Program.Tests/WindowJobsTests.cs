using App.Updates;
using Avalonia.Headless.XUnit;
using M = Localization.Messages;
using LANLARIO.App;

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

    /// <summary>Drops PDFs made from the given texts and waits until they are analysed.</summary>
    private static async Task<(MainWindow Window, ReviewSession[] Sessions)> OpenWithAsync(params byte[][] pdfs)
    {
        var window = WindowDriver.Open();
        await window.DropAsync(WindowDriver.Files(pdfs.Select((pdf, index) => ($"doc{index + 1}.pdf", pdf)).ToArray()));
        await WindowDriver.UntilAsync(() => window.ProfileComboBox.ItemCount == pdfs.Length && !window.FooterBorder.IsVisible);
        return (window, window.ProfileComboBox.Items.Cast<ReviewSession>().ToArray());
    }

    [AvaloniaFact]
    public async Task PreviewShowsPageOneAndPagesForwardAndBack()
    {
        var (window, _) = await OpenWithAsync(PdfFixtures.TextPdf(["Seite 1"], ["Seite 2"]));
        string Page(int number) => $"{M.LK()}{number}{M.dz()}2";

        WindowDriver.Click(window.PreviousPageButton);
        await WindowDriver.UntilAsync(() => window.ZoomLabel.Text == Page(1) && window.CloseButton.IsEnabled);
        Assert.True(window.ToolbarGrid.IsVisible);
        Assert.False(window.ZoomOutButton.IsEnabled);
        Assert.NotNull(window.PreviewImage.Source);

        WindowDriver.Click(window.CloseButton);
        await WindowDriver.UntilAsync(() => window.ZoomLabel.Text == Page(2) && window.ZoomOutButton.IsEnabled);
        Assert.False(window.CloseButton.IsEnabled);

        WindowDriver.Click(window.ZoomOutButton);
        await WindowDriver.UntilAsync(() => window.ZoomLabel.Text == Page(1) && window.CloseButton.IsEnabled);
        Assert.Equal(M.cK(), window.HeaderText.Text);
    }

    [AvaloniaFact]
    public async Task AnEditSurvivesSwitchingToAnotherDocumentAndBack()
    {
        var (window, sessions) = await OpenWithAsync(PdfFixtures.TextPdf(["Rechnung A"]), PdfFixtures.TextPdf(["Rechnung B"]));
        Assert.Same(sessions[0], window.ProfileComboBox.SelectedItem);

        window.Type(window.NoteTextBox, "Lieferung an Tor 3");
        window.ProfileComboBox.SelectedItem = sessions[1];
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        Assert.NotEqual("Lieferung an Tor 3", window.NoteTextBox.Text);
        window.ProfileComboBox.SelectedItem = sessions[0];
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();

        Assert.Equal("Lieferung an Tor 3", window.NoteTextBox.Text);
        Assert.Equal(M.ProfileChangesPending(), sessions[0].StatusText);
    }
}
