using System.Xml.Linq;
using App.Updates;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using LANLARIO.App;
using LANLARIO.EInvoice;
using Messages = Localization.Messages;
using ReaderNames = App.Localization.StringTable;

namespace Program.Tests;

/// <summary>Window jobs, part 2: validate and step through issues, confirm the comparison, export, read e-invoices.</summary>
public class WindowJobs2Tests
{
    private static async Task<MainWindow> AnalysedPdfAsync()
    {
        var window = WindowDriver.Open();
        await window.DropAsync(WindowDriver.Files(("invoice.pdf", PdfFixtures.TextPdf(["Rechnung RE-1", "Summe 119,00 EUR"]))));
        await WindowDriver.UntilAsync(() => window.ProfileComboBox.ItemCount == 1 && !window.FooterBorder.IsVisible);
        return window;
    }

    /// <summary>Validate, XRechnung, ZUGFeRD: the buttons beside the comparison box.</summary>
    private static Button[] Actions(MainWindow window) => ((Panel)window.ConfirmBorder.Parent!).Children.OfType<Button>().ToArray();

    private static Button Chip(MainWindow window, string start) =>
        window.ReviewWrapPanel.Children.OfType<Button>().Single(chip => ((string)chip.Content!).StartsWith(start));

    private static Control? Focused(MainWindow window) => window.FocusManager!.GetFocusedElement() as Control;

    [AvaloniaFact]
    public async Task ValidationListsTheIssuesAndNavigatesToTheirControls()
    {
        var window = await AnalysedPdfAsync();
        WindowDriver.Click(window.InvoiceLinesPanel.GetLogicalChildren().OfType<Button>().Single());
        WindowDriver.Click(Actions(window)[0]);

        // Buyer.* paths of the postal-address validator mark the buyer name box; Lines[0].* the new line's cells.
        Assert.Contains(Messages.ErrorClass(), window.BuyerNameBox.Classes);
        Assert.True(window.ConfirmButton.IsVisible);
        WindowDriver.Click(Chip(window, "Line 1 · "));
        await WindowDriver.UntilAsync(() => Focused(window) is TextBox { DataContext: InvoiceLineReviewRow });
        WindowDriver.Click(window.ConfirmButton);
        Assert.StartsWith("Line 1 · ", window.ReviewTextBlock.Text);
        WindowDriver.Click(Chip(window, UiT.BusinessPartiesBuyer));
        await WindowDriver.UntilAsync(() => Focused(window) == window.BuyerNameBox);

        // Typed buyer fields satisfy the validator: the buyer issues and their group leave the list.
        foreach (var (box, text) in new[] { (window.BuyerNameBox, "Buyer AG"), (window.BuyerStreetBox, "Hauptstr. 1"),
                     (window.BuyerPostalCodeBox, "10115"), (window.BuyerCityBox, "Berlin"), (window.BuyerCountryBox, "de") })
            window.Type(box, text);
        WindowDriver.Click(Actions(window)[0]);
        Assert.DoesNotContain(Messages.ErrorClass(), window.BuyerNameBox.Classes);
        Assert.DoesNotContain(window.ReviewWrapPanel.Children.OfType<Button>(), chip => ((string)chip.Content!).StartsWith(UiT.BusinessPartiesBuyer));
        Assert.Contains(Messages.ErrorClass(), window.SellerPanel.Classes);
    }

    [AvaloniaFact]
    public async Task ComparisonAndExportsStopAtTheValidationWhileTheInvoiceHasErrors()
    {
        var empty = WindowDriver.Open();
        WindowDriver.Click(Actions(empty)[1]);
        Assert.Equal(Messages.NoDocumentLoaded(), empty.ReferenceLabel.Text);
        WindowDriver.Click(Actions(empty)[2]);
        Assert.Equal(Messages.CH(), empty.ReferenceLabel.Text);

        var window = await AnalysedPdfAsync();
        foreach (var export in Actions(window)[1..])
        {
            // Ticking the box validates the form first; with errors the box stays unticked.
            window.ConfirmCheckBox.IsChecked = true;
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            Assert.False(window.ConfirmCheckBox.IsChecked);
            Assert.Equal(Messages.ComparisonFailedText(), window.ConfirmTextBlock.Text);
            Assert.True(window.ConfirmTextBlock.IsVisible && window.ReviewWrapPanel.Children.Count > 0);
            var issues = window.ReferenceLabel.Text;

            // Exporting unconfirmed drops the comparison and ends at the unchanged, failed form: no licence check, no file.
            WindowDriver.Click(export);
            await WindowDriver.UntilAsync(() => window.MainGrid.IsEnabled);
            Assert.False(window.ConfirmTextBlock.IsVisible);
            Assert.Equal(issues, window.ReferenceLabel.Text);
            Assert.False(window.DenaryBorder.IsVisible);
        }
    }

    [AvaloniaFact]
    public async Task AReviewedInvoiceWithAPickedTypeValidatesIsComparedAndEachExportEndsAtTheLicenceCheck()
    {
        var window = await AnalysedPdfAsync();
        window.TypeReview();
        WindowDriver.Click(Actions(window)[0]);
        Assert.Equal(UiT.BlockingIssuesNone, window.ReferenceLabel.Text);

        window.ConfirmCheckBox.IsChecked = true;
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        Assert.True(window.ConfirmCheckBox.IsChecked);
        Assert.False(window.ConfirmTextBlock.IsVisible);

        // Each export passes the comparison and validation and is refused by the licence check, before any file.
        var staging = Path.Combine(Path.GetTempPath(), Messages.C(), Messages.ML());
        int Staged() => Directory.Exists(staging) ? Directory.GetFileSystemEntries(staging).Length : 0;
        var staged = Staged();
        foreach (var export in Actions(window)[1..])
        {
            WindowDriver.Click(export);
            await WindowDriver.UntilAsync(() => window.SecondaryBorder.IsVisible);
            Assert.Equal([Messages.EntitlementInvalid(), Messages.LicenseDialogTitle(), Messages.EntitlementInvalid() + Messages.LicenseNotActivated()],
                [window.ReferenceLabel.Text, window.SecondaryTextBlock.Text, window.DenaryTextBlockSecond.Text]);
            WindowDriver.Click(window.SecondaryBorder.GetLogicalDescendants().OfType<Button>().Last());
            Assert.True(window.MainGrid.IsEnabled && window.ConfirmCheckBox.IsChecked == true);
        }
        Assert.Equal(staged, Staged());
    }

    [AvaloniaFact]
    public async Task ReaderWindowOpensForXmlAndPdfWithXmlValidatesAndSavesTheOriginal()
    {
        // A real UBL root is refused with the reader's message; a document written with the names the
        // reader computes from its placeholders (specification id marking XRechnung) is read.
        var ubl = new XElement(XName.Get("Invoice", "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2")).ToString();
        var xml = System.Text.Encoding.UTF8.GetBytes(new XElement(XName.Get(ReaderNames.GetString19(), ReaderNames.GetString20()),
            new XElement(ReaderNames.GetString46(), ReaderNames.GetString293())).ToString());
        var files = WindowDriver.Files(("ubl.xml", System.Text.Encoding.UTF8.GetBytes(ubl)), ("invoice.xml", xml),
            ("embedded.pdf", PdfFixtures.WithAttachment(PdfFixtures.TextPdf(["Rechnung"]), "invoice.xml", xml)));
        var window = WindowDriver.Open();
        await window.DropAsync(files);
        await WindowDriver.UntilAsync(() => window.ProfileComboBox.ItemCount == 3 && !window.FooterBorder.IsVisible);

        var sessions = window.ProfileComboBox.Items.Cast<ReviewSession>().ToArray();
        Assert.Equal(ReaderNames.GetString25(), sessions[0].GetStatusMessage());
        foreach (var index in new[] { 1, 2 })
        {
            window.ProfileComboBox.SelectedIndex = index;
            WindowDriver.Click(window.NextPageButton);
            var reader = Assert.IsType<EInvoiceReaderWindow>(sessions[index].GetReaderWindow());
            var status = reader.GetLogicalDescendants().OfType<TextBlock>().Single(block => block.Name == Messages.ReadCountText());
            await WindowDriver.UntilAsync(() => status.Text != Messages.EInvoiceValidatingText());

            // The stand-in validator worker ran and refused the placeholder root.
            Assert.Equal(Messages.ValidationFailedText(), status.Text);
            Assert.Contains(reader.GetLogicalDescendants().OfType<TextBox>(), box => box.Text!.StartsWith(status.Text) && box.Text.Contains("Error" + Messages.IssueSeparatorText()));

            // The save picker answers nothing under headless: the button comes back and nothing is reported.
            var save = reader.GetLogicalDescendants().OfType<Button>().Single(button => (string?)button.Content == Messages.ExportSourceFileText());
            WindowDriver.Click(save);
            await WindowDriver.UntilAsync(() => save.IsEnabled);
            Assert.DoesNotContain(reader.GetLogicalDescendants().OfType<TextBlock>(), block => block.Text == Messages.OriginalSavedText());

            // What the save writes once a file is picked: the dropped file, byte for byte, over a longer one.
            var target = Path.Combine(Path.GetDirectoryName(files[0])!, "saved" + index);
            File.WriteAllBytes(target, new byte[20000]);
            var picked = await window.StorageProvider.TryGetFileFromPathAsync(new Uri(target));
            await FileAccessor.SaveAsync((Avalonia.Platform.Storage.IStorageFile)picked!, new EInvoiceOriginal(sessions[index].Name, sessions[index].GetPdfBytes()!).WriteToAsync, default);
            Assert.Equal(File.ReadAllBytes(files[index]), File.ReadAllBytes(target));
            reader.Close();
        }
    }
}
