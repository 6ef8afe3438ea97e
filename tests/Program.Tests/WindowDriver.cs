using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Input.Raw;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;
using LANLARIO.App;

namespace Program.Tests;

/// <summary>Drives the main window that the start builds, under Avalonia.Headless, as a user would.</summary>
internal static class WindowDriver
{
    /// <summary>The window as App builds it, shown.</summary>
    public static MainWindow Open()
    {
        var window = LANLARIO.App.App.CreateMainWindow();
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return window;
    }

    /// <summary>The index-th button below a named control (buttons without a name of their own).</summary>
    public static Button ButtonIn(this Window window, string container, int index) =>
        window.FindControl<Control>(container)!.GetLogicalDescendants().OfType<Button>().ElementAt(index);

    public static void Click(this Button button)
    {
        button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
    }

    public static void Click(this MenuItem item)
    {
        item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>Types text into a box: focus, select all, type.</summary>
    public static void Type(this Window window, TextBox box, string text)
    {
        box.Focus();
        box.SelectAll();
        window.KeyTextInput(text);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// Types what validation needs of a dropped invoice (the seller's VAT id another valid one than the
    /// DE123456789 the tests' PDFs show: an extracted value retyped unchanged is not applied), adds one
    /// line and picks the first invoice type.
    /// </summary>
    public static void TypeReview(this MainWindow window)
    {
        foreach (var (box, text) in new[] { (window.SellerNameBox, "ACME Consulting GmbH"), (window.SellerStreetBox, "Weg 2"), (window.SellerPostalCodeBox, "80331"),
                     (window.SellerCityBox, "München"), (window.SellerCountryBox, "DE"), (window.SellerTaxIdentifierBox, "DE136695976"), (window.BuyerNameBox, "Muster AG"),
                     (window.BuyerStreetBox, "Hauptstr. 1"), (window.BuyerPostalCodeBox, "10115"), (window.BuyerCityBox, "Berlin"), (window.BuyerCountryBox, "DE"),
                     (window.InvoiceNumberBox, "RE-1"), (window.IssueDateBox, "01.12.2026"), (window.NetAmountTextBox, "Wartung"), (window.FilterTextBox, "V-1"), (window.NoteTextBox, "01.12.2026"),
                     (window.TotalNetAmountTextBox, "100"), (window.TotalTaxAmountTextBox, "19"), (window.TotalGrossAmountTextBox, "119"), (window.PayableAmountTextBox, "119") })
            window.Type(box, text);
        window.DocumentTypeBox.SelectedIndex = 0;
        Click(window.InvoiceLinesPanel.Children.OfType<Button>().Single());
        var cells = window.InvoiceLinesList.ContainerFromIndex(0)!.GetVisualDescendants().OfType<TextBox>().ToArray();
        foreach (var (tag, text) in new[] { (Localization.Messages.eo(), "1"), (Localization.Messages.eP(), "100"), (Localization.Messages.ep(), "100"), (Localization.Messages.bq(), "19") })
            window.Type(cells.Single(box => Equals(box.Tag, tag)), text);
    }

    /// <summary>Drops files from disk onto the window's drop zone.</summary>
    public static async Task DropAsync(this MainWindow window, params string[] paths)
    {
        var transfer = new DataTransfer();
        foreach (var path in paths)
            transfer.Add(DataTransferItem.CreateFile((await window.StorageProvider.TryGetFileFromPathAsync(new Uri(path)))!));
        var zone = window.ButtonIn(nameof(window.IssuesBorder), 0);
        var point = zone.TranslatePoint(new Point(zone.Bounds.Width / 2, zone.Bounds.Height / 2), window)!.Value;
        window.DragDrop(point, RawDragEventType.DragEnter, transfer, DragDropEffects.Copy, RawInputModifiers.None);
        window.DragDrop(point, RawDragEventType.Drop, transfer, DragDropEffects.Copy, RawInputModifiers.None);
    }

    /// <summary>Runs the dispatcher until the condition holds (work on other threads finishes meanwhile).</summary>
    public static async Task UntilAsync(Func<bool> condition, int seconds = 120)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("The window did not get there in time.");
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
    }

    /// <summary>A new folder with the given files written into it; returns their paths.</summary>
    public static string[] Files(params (string Name, byte[] Content)[] files)
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        return files.Select(file =>
        {
            var path = Path.Combine(dir, file.Name);
            File.WriteAllBytes(path, file.Content);
            return path;
        }).ToArray();
    }
}
