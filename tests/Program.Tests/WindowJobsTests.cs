/*
 * Drives the main window headlessly: each xUnit fact drops generated PDFs, waits for the
 * background analysis to finish, then clicks, types and selects in the rendered controls. Every
 * fact opens a fresh window through WindowDriver.Open, so no state carries between facts, and
 * OpenWithAsync bundles the drop-and-wait step most facts start with. A window counts as ready
 * when the combo box holds one ReviewSession per dropped file and the footer border is hidden.
 * Assertions compare UI text with M message values and read the session workspace, which shows
 * that UI edits reach the invoice model.
 */
using App.Updates;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using LANLARIO.App;
using M = Localization.Messages;

namespace Program.Tests;

/// <summary>Window jobs, part 1: open files, analyse, switch documents, preview, review fields, lines and row lists.</summary>
public class WindowJobsTests
{
    [AvaloniaFact]
    public async Task DroppedPdfsAreAnalysedWithOcrOfAScannedPageAndANonPdfFileIsRefused()
    {
        var window = WindowDriver.Open();
        // The scan is a text PDF turned into an image page, so its words can only come back
        // through OCR.
        var scan = OcrTests.ScannedPdf(PdfFixtures.TextPdf(["Rechnung Nummer 4711", "Gesamtbetrag 119,00 EUR"]));
        // Three files are dropped at once: a text PDF, a non-PDF and the scan. Each file, the
        // refused one included, gets a session in drop order.
        var files = WindowDriver.Files(("invoice.pdf", PdfFixtures.TextPdf(["Rechnung RE-1", "Summe 119,00 EUR"])), ("notes.txt", "x"u8.ToArray()), ("scan.pdf", scan));

        await window.DropAsync(files);
        // The longer limit of 180 leaves room for OCR. Checking the hidden footer as well as the
        // item count keeps the assertions from running while analysis is still in progress.
        await WindowDriver.UntilAsync(() => window.ProfileComboBox.ItemCount == 3 && !window.FooterBorder.IsVisible, 180);

        var sessions = window.ProfileComboBox.Items.Cast<ReviewSession>().ToArray();
        Assert.Equal(["invoice.pdf", "notes.txt", "scan.pdf"], sessions.Select(session => session.Name));
        // A session with a workspace has no status message, while the refused text file has no
        // workspace and carries M.Ms() instead.
        Assert.NotNull(sessions[0].GetWorkspace());
        Assert.Null(sessions[0].GetStatusMessage());
        Assert.Null(sessions[1].GetWorkspace());
        Assert.Equal(M.Ms(), sessions[1].GetStatusMessage());
        // Assert.Single checks that the scan produced exactly one page and also returns that page.
        var page = Assert.Single(sessions[2].GetWorkspace()!.Document.Pages);
        Assert.True(page.OcrUsed);
        Assert.Contains("Gesamtbetrag 119,00 EUR", page.Text);
    }

    /// <summary>Drops PDFs made from the given texts and waits until they are analysed.</summary>
    private static async Task<(MainWindow Window, ReviewSession[] Sessions)> OpenWithAsync(params byte[][] pdfs)
    {
        var window = WindowDriver.Open();
        // Files are named doc1.pdf, doc2.pdf and so on in argument order, so sessions[i] matches
        // pdfs[i].
        await window.DropAsync(WindowDriver.Files(pdfs.Select((pdf, index) => ($"doc{index + 1}.pdf", pdf)).ToArray()));
        // No limit is passed here, so UntilAsync's default applies.
        await WindowDriver.UntilAsync(() => window.ProfileComboBox.ItemCount == pdfs.Length && !window.FooterBorder.IsVisible);
        return (window, window.ProfileComboBox.Items.Cast<ReviewSession>().ToArray());
    }

    [AvaloniaFact]
    public async Task PreviewShowsPageOneAndPagesForwardAndBack()
    {
        // Two text arrays make a two-page PDF, one array per page.
        var (window, _) = await OpenWithAsync(PdfFixtures.TextPdf(["Seite 1"], ["Seite 2"]));
        // Page(n) builds the expected label with the total fixed at 2; for example, Page(1) is
        // M.LK() + "1" + M.dz() + "2".
        string Page(int number) => $"{M.LK()}{number}{M.dz()}2";

        // Clicking PreviousPageButton first shows page 1, with CloseButton enabled and
        // ZoomOutButton disabled.
        WindowDriver.Click(window.PreviousPageButton);
        await WindowDriver.UntilAsync(() => window.ZoomLabel.Text == Page(1) && window.CloseButton.IsEnabled);
        Assert.True(window.ToolbarGrid.IsVisible);
        Assert.False(window.ZoomOutButton.IsEnabled);
        Assert.NotNull(window.PreviewImage.Source);

        // CloseButton moves to page 2, after which it is disabled and ZoomOutButton is enabled.
        WindowDriver.Click(window.CloseButton);
        await WindowDriver.UntilAsync(() => window.ZoomLabel.Text == Page(2) && window.ZoomOutButton.IsEnabled);
        Assert.False(window.CloseButton.IsEnabled);

        // ZoomOutButton goes back to page 1, and the header then shows M.cK().
        WindowDriver.Click(window.ZoomOutButton);
        await WindowDriver.UntilAsync(() => window.ZoomLabel.Text == Page(1) && window.CloseButton.IsEnabled);
        Assert.Equal(M.cK(), window.HeaderText.Text);
    }

    [AvaloniaFact]
    public async Task AnEditSurvivesSwitchingToAnotherDocumentAndBack()
    {
        var (window, sessions) = await OpenWithAsync(PdfFixtures.TextPdf(["Rechnung A"]), PdfFixtures.TextPdf(["Rechnung B"]));
        Assert.Same(sessions[0], window.ProfileComboBox.SelectedItem);

        // The note is typed into the first session before the selection moves away and back.
        // RunJobs flushes the queued selection-change work so the box shows the newly selected
        // session.
        window.Type(window.NoteTextBox, "Lieferung an Tor 3");
        window.ProfileComboBox.SelectedItem = sessions[1];
        Dispatcher.UIThread.RunJobs();
        Assert.NotEqual("Lieferung an Tor 3", window.NoteTextBox.Text);
        window.ProfileComboBox.SelectedItem = sessions[0];
        Dispatcher.UIThread.RunJobs();

        Assert.Equal("Lieferung an Tor 3", window.NoteTextBox.Text);
        // Only the edited session reports pending changes; the untouched one stays up to date.
        Assert.Equal(M.ProfileChangesPending(), sessions[0].StatusText);
        Assert.Equal(M.ProfileUpToDate(), sessions[1].StatusText);
    }

    /// <summary>The index-th plain button (no check box) in the card of the given row of a list.</summary>
    private static Button CardButton(ItemsControl list, int row, int index) =>
        list.ContainerFromIndex(row)!.GetVisualDescendants().OfType<Button>().Where(button => button is not CheckBox).ElementAt(index);

    [AvaloniaFact]
    public async Task LinesAreAddedMovedAndRemovedInTheirCards()
    {
        var (window, sessions) = await OpenWithAsync(PdfFixtures.TextPdf(["Rechnung RE-7"]));
        // The lines panel must hold exactly one direct Button, the add button; otherwise Single
        // throws.
        var add = window.InvoiceLinesPanel.Children.OfType<Button>().Single();
        IEnumerable<int> LineNumbers() => window.InvoiceLinesList.Items.Cast<InvoiceLineReviewRow>().Select(row => row.LineNumber);

        // Two clicks add lines numbered 1 and 2 and make the panel visible.
        WindowDriver.Click(add);
        WindowDriver.Click(add);
        Assert.True(window.InvoiceLinesPanel.IsVisible);
        Assert.Equal([1, 2], LineNumbers());
        Assert.Equal(M.LineAdded(), window.ReferenceLabel.Text);

        // Button 0 in the second card moves that line up, so the row order becomes [2, 1]. Each
        // card's first TextBlock still reads 1 and 2, which means it shows the position rather
        // than LineNumber.
        WindowDriver.Click(CardButton(window.InvoiceLinesList, 1, 0));
        Assert.Equal([2, 1], LineNumbers());
        Assert.Equal(["1", "2"], Enumerable.Range(0, 2).Select(row => window.InvoiceLinesList.ContainerFromIndex(row)!.GetVisualDescendants().OfType<TextBlock>().First().Text));
        // Button 0 on the top card leaves the order unchanged because the first row cannot move
        // higher.
        WindowDriver.Click(CardButton(window.InvoiceLinesList, 0, 0));
        Assert.Equal([2, 1], LineNumbers());

        WindowDriver.Click(CardButton(window.InvoiceLinesList, 0, 2));
        Assert.Equal([1], LineNumbers());
        Assert.Equal(M.LineRemoved(), window.ReferenceLabel.Text);
        WindowDriver.Click(window.ButtonIn(nameof(window.ActionStackPanel), 1));
        Assert.Equal([1], sessions[0].GetWorkspace()!.Invoice.Lines.Select(line => line.LineNumber));
    }

    [AvaloniaFact]
    public async Task ValidationTotalsTheTypedLineAmountsAndTheirTax()
    {
        var (window, sessions) = await OpenWithAsync(PdfFixtures.TextPdf(["Rechnung RE-8"]));
        WindowDriver.Click(window.InvoiceLinesPanel.Children.OfType<Button>().Single());
        // Box finds the text box in the first line card whose Tag equals the given key, so fields
        // are found by tag rather than by position.
        TextBox Box(object tag) => window.InvoiceLinesList.ContainerFromIndex(0)!.GetVisualDescendants().OfType<TextBox>().Single(box => Equals(box.Tag, tag));
        window.Type(Box(M.ep()), "100");
        window.Type(Box(M.bq()), "19");

        // The first Button among ConfirmBorder's siblings runs the validation that produces the
        // totals and tax rows read after clearing.
        WindowDriver.Click(((Panel)window.ConfirmBorder.Parent!).Children.OfType<Button>().First());

        // Clearing the view keeps the review in the session.
        WindowDriver.Click(window.ButtonIn(nameof(window.ActionStackPanel), 1));
        var invoice = sessions[0].GetWorkspace()!.Invoice;
        Assert.Equal(100m, invoice.Totals.LineNetAmount.Value);
        // With 100 and 19 typed, the model holds net 100, taxable 100 and tax 19.
        Assert.Equal((100m, 19m), (invoice.Taxes.Single().TaxableAmount, invoice.Taxes.Single().TaxAmount));

        // A rate typed before the reduced category is picked stays.
        window.ProfileComboBox.SelectedItem = sessions[0];
        // Reselecting the session rebuilds the cards from its workspace, so Box and the category
        // combo box are looked up again.
        Dispatcher.UIThread.RunJobs();
        window.Type(Box(M.bq()), "7");
        var category = window.InvoiceLinesList.ContainerFromIndex(0)!.GetVisualDescendants().OfType<ComboBox>().Single(box => Equals(box.Tag, M.bT()));
        // Single throws unless exactly one choice carries the VatReduced code.
        category.SelectedItem = category.Items.Cast<ReviewChoice>().Single(choice => choice.Code == ReviewValueCodes.VatReduced);
        WindowDriver.Click(((Panel)window.ConfirmBorder.Parent!).Children.OfType<Button>().First());
        WindowDriver.Click(window.ButtonIn(nameof(window.ActionStackPanel), 1));
        var reduced = sessions[0].GetWorkspace()!.Invoice.Taxes.Single();
        // With 7 typed and the reduced category picked, the single tax row has VatReduced and a
        // tax of 7.
        Assert.Equal((ReviewValueCodes.VatReduced, 7m), (reduced.Category, reduced.TaxAmount));
    }

    [AvaloniaFact]
    public async Task DocumentListIsFilledCancelledRemovedAndClearedWithItsDiagnostics()
    {
        var window = WindowDriver.Open();
        // The open-files picker returns no file under Avalonia.Headless: the click imports nothing.
        WindowDriver.Click(window.ButtonIn(nameof(window.IssuesBorder), 0));
        // The 51-file drop adds no session at all, and the label shows MainWindow.MaxOpenDocuments
        // between M.MQ() and M.Mq().
        await window.DropAsync(WindowDriver.Files(Enumerable.Range(0, 51).Select(i => ($"{i}.pdf", new byte[1])).ToArray()));
        Assert.Equal(0, window.ProfileComboBox.ItemCount);
        Assert.Equal($"{M.MQ()}{MainWindow.MaxOpenDocuments}{M.Mq()}", window.InvoiceNumberLabel.Text);

        var pdf = PdfFixtures.TextPdf(["Rechnung RE-9"]);
        // The empty file sits between two valid ones. The footer is visible while they are
        // processed, and ApproveButton cancels the run.
        await window.DropAsync(WindowDriver.Files(("a.pdf", pdf), ("empty.pdf", []), ("c.pdf", pdf)));
        Assert.True(window.FooterBorder.IsVisible);
        WindowDriver.Click(window.ApproveButton);
        await WindowDriver.UntilAsync(() => !window.FooterBorder.IsVisible);
        Assert.Equal(M.CancellationRequested(), window.FooterText.Text);
        // After cancellation the label ends with 2 between M.MX() and M.Mx().
        Assert.EndsWith($"{M.MX()}2{M.Mx()}", window.InvoiceNumberLabel.Text);

        await window.DropAsync(WindowDriver.Files(("empty.pdf", []), ("b.pdf", pdf)));
        // Three sessions result, and after removal the names are a.pdf and b.pdf, so the empty
        // file takes the middle slot and c.pdf is absent.
        await WindowDriver.UntilAsync(() => window.ProfileComboBox.ItemCount == 3 && !window.FooterBorder.IsVisible);
        var sessions = window.ProfileComboBox.Items.Cast<ReviewSession>().ToArray();
        Assert.Equal(M.MT(), sessions[1].GetStatusMessage());
        // The empty file's session carries M.MT() and is the selected one.
        Assert.Same(sessions[1], window.ProfileComboBox.SelectedItem);

        // RejectButton removes the selected session, and the selection falls to the first
        // remaining one.
        WindowDriver.Click(window.RejectButton);
        Assert.Equal(["a.pdf", "b.pdf"], window.ProfileComboBox.Items.Cast<ReviewSession>().Select(session => session.Name));
        Assert.Same(sessions[0], window.ProfileComboBox.SelectedItem);
        Assert.Equal(M.DocumentRemoved(), window.InvoiceNumberLabel.Text);

        // DueDateTextBox must already be filled. ActionButton then starts work that ends with
        // M.lO() in DueDateLabel.
        Assert.False(string.IsNullOrEmpty(window.DueDateTextBox.Text));
        WindowDriver.Click(window.ActionButton);
        await WindowDriver.UntilAsync(() => window.DueDateLabel.Text == M.lO());
        // The fifth top-level menu item shows SeptenaryStackPanel, whose text begins with a
        // version line.
        WindowDriver.Click((MenuItem)window.MainMenu.Items[4]!);
        Assert.True(window.SeptenaryStackPanel.IsVisible);
        Assert.StartsWith("Version: ", window.SeptenaryTextBox.Text);

        // The last button in SecondaryBorder is found by counting its logical Button descendants.
        // Clearing afterwards deselects everything but keeps both sessions.
        WindowDriver.Click(window.ButtonIn(nameof(window.SecondaryBorder), window.SecondaryBorder.GetLogicalDescendants().OfType<Button>().Count() - 1));
        WindowDriver.Click(window.ButtonIn(nameof(window.ActionStackPanel), 1));
        Assert.Null(window.ProfileComboBox.SelectedItem);
        Assert.Equal(2, window.ProfileComboBox.ItemCount);
        Assert.Equal(M.WorkspaceCleared(), window.InvoiceNumberLabel.Text);
    }

    [AvaloniaFact]
    public async Task ReviewFieldsAreFilledAndAWrongVatIdIsFlaggedOnLeavingTheField()
    {
        var (window, sessions) = await OpenWithAsync(PdfFixtures.TextPdf(["Rechnung RE-5"]));
        var invoice = sessions[0].GetWorkspace()!.Invoice;
        // The invoice-number box shows the analysed value, and PageLabel shows the file name.
        Assert.Equal(invoice.Header.InvoiceNumber.Value, window.InvoiceNumberBox.Text);
        Assert.Equal("doc1.pdf", window.PageLabel.Text);

        window.Type(window.SellerTaxIdentifierBox, "DE123");
        // The VAT ID is checked only when focus leaves the field, hence the focus move and
        // RunJobs. The expected text comes from VatIdSyntax.Error itself.
        window.BuyerNameBox.Focus();
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(LANLARIO.Application.VatIdSyntax.Error("DE123"), window.ReviewTextBlock.Text);
        Assert.Contains(M.ErrorClass(), window.SellerTaxIdentifierBox.Classes);
        // The flagged box gains a Button as InnerRightContent; clicking it swaps the error class
        // for the corrected class.
        var clear = Assert.IsType<Button>(window.SellerTaxIdentifierBox.InnerRightContent);

        WindowDriver.Click(clear);
        Assert.Equal(M.FieldCorrectedText(), window.ReviewTextBlock.Text);
        Assert.Contains(M.CorrectedClass(), window.SellerTaxIdentifierBox.Classes);
        Assert.DoesNotContain(M.ErrorClass(), window.SellerTaxIdentifierBox.Classes);
    }

    [AvaloniaFact]
    public async Task PrecedingInvoicesAdjustmentsPaymentsAndDocumentsAreAddedAndRemoved()
    {
        var (window, _) = await OpenWithAsync(PdfFixtures.TextPdf(["Rechnung RE-3"]));
        // TagsWrapPanel button 2 shows the third child of LineItemsStackPanel. Its direct Buttons
        // become buttons[0..2], and its only nested StackPanel holds the two adjustment buttons.
        WindowDriver.Click(window.ButtonIn(nameof(window.TagsWrapPanel), 2));
        var page = (StackPanel)window.LineItemsStackPanel.Children[2];
        var buttons = page.Children.OfType<Button>().ToArray();
        var adjustmentButtons = page.Children.OfType<StackPanel>().Single().Children.OfType<Button>().ToArray();
        Assert.True(page.IsVisible);
        Assert.Equal(0, window.ReviewItemsControl.ItemCount);

        // buttons[0] adds a preceding-invoice row, typing updates its Number, and card button 0
        // removes the row again.
        WindowDriver.Click(buttons[0]);
        window.Type(window.PrecedingInvoicesList.ContainerFromIndex(0)!.GetVisualDescendants().OfType<TextBox>().First(), "RE-0");
        Assert.Equal("RE-0", window.PrecedingInvoicesList.Items.Cast<PrecedingInvoiceReviewRow>().Single().Number);
        WindowDriver.Click(CardButton(window.PrecedingInvoicesList, 0, 0));
        Assert.Equal(0, window.PrecedingInvoicesList.ItemCount);

        // Two adds and one card removal leave one adjustment; adjustmentButtons[1] then clears the
        // rest and posts M.AdjustmentsCleared().
        WindowDriver.Click(adjustmentButtons[0]);
        WindowDriver.Click(adjustmentButtons[0]);
        WindowDriver.Click(CardButton(window.AdjustmentsList, 0, 0));
        Assert.Equal(1, window.AdjustmentsList.ItemCount);
        WindowDriver.Click(adjustmentButtons[1]);
        Assert.Equal(0, window.AdjustmentsList.ItemCount);
        Assert.Equal(M.AdjustmentsCleared(), window.AdjustmentNoticeText.Text);

        // buttons[1] adds a payment with one allocation. Card button 1 adds a second allocation,
        // button 0 removes one, and button 2 removes the payment.
        WindowDriver.Click(buttons[1]);
        var payment = window.SuggestionsItemsControl.Items.Cast<ReceivedPaymentReviewRow>().Single();
        Assert.Single(payment.Allocations);
        WindowDriver.Click(CardButton(window.SuggestionsItemsControl, 0, 1));
        Assert.Equal(2, payment.Allocations.Count);
        WindowDriver.Click(CardButton(window.SuggestionsItemsControl, 0, 0));
        Assert.Single(payment.Allocations);
        WindowDriver.Click(CardButton(window.SuggestionsItemsControl, 0, 2));
        Assert.Equal(0, window.SuggestionsItemsControl.ItemCount);

        // The supporting-document picker returns no file under Avalonia.Headless: nothing is attached.
        var status = window.ReferenceLabel.Text;
        WindowDriver.Click(buttons[2]);
        Assert.Equal(0, window.MappingItemsControl.ItemCount);
        // The unchanged ReferenceLabel text shows that no status was posted.
        Assert.Equal(status, window.ReferenceLabel.Text);
    }
}
