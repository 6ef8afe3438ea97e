/*
 * Drives the main window through its licence, link, about, tour, close, update and profile jobs
 * under headless Avalonia, each test opening its own window with WindowDriver.Open and asserting
 * on the texts, visibility and enabled states the window's handlers leave behind. The tests touch
 * process-wide state (PATH, Velopack's start and locator, App.Updates.Program.Main, files under
 * local application data), so the class sits in the "Program.Main" collection, whose classes xUnit
 * does not run in parallel with one another. Menu and Dismiss pick controls by position, so they
 * depend on the order of items in the window's layout. The finally blocks undo what the tests
 * change: PATH, the update server and feed folder, and the learned profile.
 */
using App.Updates;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using LANLARIO.App;
using LANLARIO.Application;
using Localization;
using System.Diagnostics;
using Velopack;
using Velopack.Locators;

namespace Program.Tests;

/// <summary>Window jobs, part 3: profiles, licence and trial, updates, links, about, tour and close.</summary>
[Collection("Program.Main")]
public class WindowJobs3Tests
{
    /// <summary>
    /// Picks a top-level menu item by its position; the cast throws if a top-level item up to that
    /// index is not a MenuItem.
    /// </summary>
    private static MenuItem Menu(MainWindow window, int index) => window.MainMenu.Items.Cast<MenuItem>().ElementAt(index);

    /// <summary>
    /// The last button anywhere below SecondaryBorder is taken as the one that closes the dialog;
    /// the whole test class relies on that order.
    /// </summary>
    private static void Dismiss(MainWindow window) => WindowDriver.Click(window.SecondaryBorder.GetLogicalDescendants().OfType<Button>().Last());

    [AvaloniaFact]
    public async Task LicenceActionsEndInTheirMessagesAgainstTheRefusingServer()
    {
        // await using disposes the server when the method leaves, including when an assertion
        // throws.
        await using var server = await LicenceServerStandIn.StartAsync(8766);
        var window = WindowDriver.Open();
        // Opening shows the local trial's status (Linux: no DPAPI trial file yet, so none used).
        await WindowDriver.UntilAsync(() => window.NonaryTextBlockSecond.Text == Messages.TrialDetails());
        // The expected trial text, with 3 in both number slots, is built from prefix, "3", middle,
        // "3", suffix; it is reused below to show that the licence check and the refresh leave it
        // unchanged.
        var trial = $"{Messages.TrialRemainingPrefix()}3{Messages.TrialRemainingMiddle()}3{Messages.TrialRemainingSuffix()}";
        Assert.Equal(trial, window.NonaryTextBlock.Text);
        Assert.False(window.DenaryButtonSixth.IsVisible || window.DenaryButtonSeventh.IsVisible || window.DenaryButtonEighth.IsVisible);

        // DenaryStackPanel is disabled while the licence check runs, so waiting for it to be
        // enabled again marks the end of the check.
        WindowDriver.Click(Menu(window, 2));
        await WindowDriver.UntilAsync(() => window.DenaryStackPanel.IsEnabled);
        Assert.Equal([Messages.LicenseCheckStarting(), Messages.EmptyText(), trial], [window.SecondaryTextBlock.Text, window.DenaryTextBlockSecond.Text, window.NonaryTextBlock.Text]);

        var activate = window.ButtonIn(nameof(window.DenaryStackPanel), 0);
        WindowDriver.Click(activate);
        // A click with an empty key box is answered within the click's own dispatcher run, so no
        // wait comes before this assertion.
        Assert.Equal(Messages.Lu(), window.DenaryTextBlockSecond.Text);
        window.Type(window.DenaryTextBox, "KEY-1");
        WindowDriver.Click(activate);
        await WindowDriver.UntilAsync(() => window.DenaryStackPanel.IsEnabled);
        // After the failed activation the typed key stays in the box.
        Assert.Equal([Messages.LicenseActivationFailed(), "KEY-1"], [window.DenaryTextBlockSecond.Text, window.DenaryTextBox.Text]);
        // No licence file may have been written to the application's folder under local
        // application data.
        Assert.False(File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), PdfBrand.AppInstanceId, "license.bin")));

        // The second button in DenaryStackPanel refreshes; it ends with the refreshed message and
        // the same trial text.
        WindowDriver.Click(window.ButtonIn(nameof(window.DenaryStackPanel), 1));
        await WindowDriver.UntilAsync(() => window.DenaryStackPanel.IsEnabled);
        Assert.Equal([Messages.LicenseRefreshed(), trial], [window.DenaryTextBlockSecond.Text, window.NonaryTextBlock.Text]);
    }

    [AvaloniaFact]
    public async Task LinksGoToTheProcessStarterAndAboutTourAndCloseRun()
    {
        // The window opens links with the shell (xdg-open on Linux): a stand-in on PATH records them.
        var bin = Directory.CreateTempSubdirectory().FullName;
        var opened = Path.Combine(bin, "opened");
        // A shell script named xdg-open that appends its first argument as one line to the
        // "opened" file.
        File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" >> {opened}\n");
        // 0b111_101_101 is octal 755: the owner may read, write and run the script, and all others
        // may read and run it.
        File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), (UnixFileMode)0b111_101_101);
        var path = Environment.GetEnvironmentVariable("PATH");
        // Putting the folder first on PATH makes this script the one found before any other
        // xdg-open.
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try
        {
            var window = WindowDriver.Open();
            WindowDriver.Click(Menu(window, 6));
            WindowDriver.Click(Menu(window, 2));
            // The third Denary button is hidden in the licence panel at this point.
            Assert.False(window.DenaryButtonThird.IsVisible);
            WindowDriver.Click(window.DenaryButtonSecond);
            // Two lines are expected, one from menu item 6 and one from DenaryButtonSecond; the
            // next assertion also fixes their order.
            await WindowDriver.UntilAsync(() => File.Exists(opened) && File.ReadAllLines(opened).Length == 2);
            Assert.Equal(["about:blank", "https://shop.example/pages/premium.html#account"], File.ReadAllLines(opened));
            Assert.Equal(Messages.BrowserOpened(), window.DenaryTextBlockSecond.Text);
            Dismiss(window);

            WindowDriver.Click(Menu(window, 7));
            Assert.Equal([Messages.UpgradeTitle(), Messages.UpgradeMessage()], [window.SecondaryTextBlock.Text, window.TertiaryTextBlock.Text]);
            Dismiss(window);
            WindowDriver.Click(Menu(window, 8));
            Assert.Equal(Messages.VersionDialogTitle(), window.SecondaryTextBlock.Text);
            // The version line starts with the prefix followed directly by the assembly version of
            // MainWindow's assembly.
            Assert.StartsWith(Messages.VersionDialogPrefix() + typeof(MainWindow).Assembly.GetName().Version, window.TertiaryTextBlock.Text);
            Dismiss(window);

            // Tour: start, next, previous, Escape ends it; started again, its close button ends it.
            WindowDriver.Click(window.RefreshButton);
            Assert.True(window.RightGrid.IsVisible);
            // Slicing off the length of the step-1 header keeps the remaining text, which must
            // stay the same when the step number changes to 2 and back.
            var steps = window.RightTextBlock.Text![(Messages.FY() + "1" + Messages.dz()).Length..];
            WindowDriver.Click(window.TertiaryButton);
            Assert.Equal($"{Messages.FY()}2{Messages.dz()}{steps}", window.RightTextBlock.Text);
            WindowDriver.Click(window.SecondaryButton);
            Assert.Equal($"{Messages.FY()}1{Messages.dz()}{steps}", window.RightTextBlock.Text);
            // On the first step the previous-step button is disabled.
            Assert.False(window.SecondaryButton.IsEnabled);
            // The Escape key press is sent to the window while a button of the tour has focus.
            window.TertiaryButton.Focus();
            window.KeyPress(Key.Escape, RawInputModifiers.None, PhysicalKey.Escape, null);
            Assert.False(window.RightGrid.IsVisible);
            WindowDriver.Click(window.RefreshButton);
            // The third button under RightGrid ends the tour.
            WindowDriver.Click(window.ButtonIn(nameof(window.RightGrid), 2));
            Assert.False(window.RightGrid.IsVisible);

            var closed = false;
            window.Closed += (_, _) => closed = true;
            // The close runs within the click's dispatcher run, so Closed has fired by the time of
            // the assertion.
            WindowDriver.Click(Menu(window, 9));
            Assert.True(closed);
        }
        finally
        {
            // PATH is process-wide, so it is restored even when an assertion failed.
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }
    [AvaloniaFact]
    public async Task UpdateIsCheckedDownloadedWithProgressCancelledAndApplied()
    {
        // The feed goes to the folder whose key the settings pin, served on the port they name.
        var feed = Path.GetDirectoryName((string)AppContext.GetData("LANLARIO.UpdateKeyFile")!)!;
        // The feed script sits in the parent folder of the feed folder, which is the folder of the
        // key file named by the AppContext setting.
        var script = Path.Combine(Path.GetDirectoryName(feed)!, "update-feed.py");
        // The write step must finish before the server starts serving the same folder.
        using (var write = Process.Start("python3", [script, "write", feed, "--channel", "linux"]))
            await write.WaitForExitAsync();
        using var server = Process.Start(new ProcessStartInfo("python3", [script, "serve", feed, "--port", "8765"]) { RedirectStandardOutput = true })!;
        // Reading the first line of the server's output waits until it has printed something, so
        // the window's check does not start before the server.
        await server.StandardOutput.ReadLineAsync();
        try
        {
            // As in an installed program: Velopack's start ran (here with its test locator for version 1.0.0).
            VelopackApp.Build().SetArgs([]).SetLocator(new TestVelopackLocator(PdfBrand.AppInstanceId, "1.0.0", Directory.CreateTempSubdirectory().FullName, null)).Run();
            // A start without the tray flag leaves updates on (another test's tray start may have turned them off).
            App.Updates.Program.Main([AppPublicApiLiterals.TrayOnlyArgument]);
            var window = WindowDriver.Open();
            // Opening checks silently; the menu item and the header button then offer the feed's version.
            await WindowDriver.UntilAsync(() => window.OpenButton.IsVisible);
            // The feed's version 1.0.1 appears between two message pieces in the header of
            // ExitMenuItem.
            Assert.Equal(Messages.lF() + "1.0.1" + Messages.lf(), window.ExitMenuItem.Header);
            WindowDriver.Click(window.OpenButton);
            Assert.True(window.TertiaryStackPanel.IsVisible);
            WindowDriver.Click(window.QuaternaryButton);
            // QuaternaryButton stays disabled while the check runs; its re-enabling marks the end.
            await WindowDriver.UntilAsync(() => window.QuaternaryButton.IsEnabled);
            Assert.StartsWith(Messages.lG() + "1.0.1" + Messages.lg(), window.QuaternaryTextBlock.Text);
            Assert.True(window.QuinaryButton.IsVisible);

            // Cancel right after the download starts, before any of its work returns to the window.
            window.QuinaryButton.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
            // The raise above skips RunJobs, so this click, which runs the dispatcher, handles the
            // cancel right behind the start of the download; QuinaryButton turning enabled again
            // then marks that the cancelled download has wound down.
            WindowDriver.Click(window.SenaryButton);
            await WindowDriver.UntilAsync(() => window.QuinaryButton.IsEnabled);
            Assert.Equal(Messages.UpdateDownloadCanceled(), window.QuaternaryTextBlock.Text);
            WindowDriver.Click(window.QuinaryButton);
            await WindowDriver.UntilAsync(() => window.QuinaryButton.IsEnabled);
            // The second download runs to the end: the progress bar's value prints as "100".
            Assert.Equal([Messages.UpdateDownloadComplete(), "100"], [window.QuaternaryTextBlock.Text, $"{window.QuaternaryProgressBar.Value}"]);
            Assert.True(window.SenaryStackPanel.IsVisible);

            // Apply needs the box ticked; then Velopack's apply fails without an installed updater.
            var apply = window.SenaryStackPanel.Children.OfType<Button>().Last();
            WindowDriver.Click(apply);
            // Without the ticked box the apply click only sets this message.
            Assert.Equal(Messages.Fz(), window.QuaternaryTextBlock.Text);
            window.SenaryCheckBox.IsChecked = true;
            WindowDriver.Click(apply);
            Assert.Equal(Messages.fA(), window.QuaternaryTextBlock.Text);
        }
        finally
        {
            // The server and the written feed are removed even on failure, so the next run writes
            // the feed anew.
            server.Kill();
            Directory.Delete(feed, true);
        }
    }
    [AvaloniaFact]
    public async Task ProfilesAreReloadedRenamedDisabledAndDeletedInTheStoreAppGives()
    {
        // A profile learned from the window: PDF A reviewed, then named in the details panel of the learn button.
        var window = WindowDriver.Open();
        // Both PDFs share the seller name and VAT line and differ only in the buyer, so B has A's
        // layout.
        string[] Layout(string buyer) => ["ACME Consulting GmbH", "USt-IdNr. DE123456789", buyer];
        await window.DropAsync(WindowDriver.Files(("a.pdf", PdfFixtures.TextPdf(Layout("Muster AG")))));
        await WindowDriver.UntilAsync(() => window.CopyButton.IsEnabled && !window.FooterBorder.IsVisible);
        window.TypeReview();
        WindowDriver.Click(window.CopyButton);
        Assert.True(window.DetailsBorder.IsVisible);
        // The "N" format gives 32 hex digits without hyphens; the unique name lets Single below
        // find only this profile in the shared store.
        var name = "jobs3-" + Guid.NewGuid().ToString("N");
        window.Type(window.DetailsTextBox, name);
        WindowDriver.Click(window.ButtonIn(nameof(window.DetailsBorder), 0));
        await WindowDriver.UntilAsync(() => window.MainGrid.IsEnabled);
        Assert.StartsWith(Messages.LearnSavedTitlePrefix() + name + Messages.LearnSavedTitleSuffix(), window.AdjustmentStatusText.Text);
        // The same profiles folder the window writes to, under local application data and the
        // application's folder.
        var store = new LocalMappingProfileStore(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), PdfBrand.AppInstanceId, "profiles"));
        var profile = (await store.LoadAsync()).Single(stored => stored.Name == name);
        // Reads the store afresh each time and matches by Id, so it sees the rename and gives null
        // after the delete.
        async Task<LocalMappingProfile?> Stored() => (await store.LoadAsync()).SingleOrDefault(stored => stored.Id == profile.Id);
        try
        {
            // PDF B of the same layout, dropped on the window, is filled by the profile from its own words.
            await window.DropAsync(WindowDriver.Files(("b.pdf", PdfFixtures.TextPdf(Layout("Beispiel KG")))));
            // Index 1 is the second session, the one for b.pdf dropped after a.pdf.
            await WindowDriver.UntilAsync(() => window.ProfileComboBox.SelectedIndex == 1 && !window.FooterBorder.IsVisible);
            var applied = ((ReviewSession)window.ProfileComboBox.SelectedItem!).Workspace!.MappingProfile!;
            Assert.Equal(profile.Id, applied.ProfileId);
            // The profile filled exactly the seller and buyer names, and the buyer name comes from
            // B's own text, not from the name typed for A.
            Assert.Equal(["Seller.Name", "Buyer.Name", "ACME Consulting GmbH", "Beispiel KG"], [.. applied.AppliedFields, window.SellerNameBox.Text, window.BuyerNameBox.Text]);

            WindowDriver.Click(Menu(window, 1));
            await WindowDriver.UntilAsync(() => window.DenaryComboBox.ItemCount > 0 && window.DenaryTextBlockThird.Text != Messages.ProfilesLoading());
            Assert.EndsWith(Messages.ProfilesLoadedSuffix(), window.DenaryTextBlockThird.Text);
            window.DenaryComboBox.SelectedItem = window.DenaryComboBox.Items.Cast<LocalMappingProfile>().Single(item => item.Id == profile.Id);
            Assert.Equal([name, Messages.ProfileEnabledText()], [window.DenaryTextBoxSecond.Text, window.DenaryButtonNinth.Content]);

            // Rename, disable, then delete: each goes to the store.
            window.Type(window.DenaryTextBoxSecond, name + "-2");
            // The first button in DenaryStackPanelFifth renames; DenaryStackPanelFourth is
            // disabled while the store works, so its re-enabling marks the end.
            WindowDriver.Click(window.ButtonIn(nameof(window.DenaryStackPanelFifth), 0));
            await WindowDriver.UntilAsync(() => window.DenaryStackPanelFourth.IsEnabled);
            Assert.Equal(Messages.lb(), window.DenaryTextBlockThird.Text);
            Assert.Equal(name + "-2", (await Stored())!.Name);

            WindowDriver.Click(window.DenaryButtonNinth);
            await WindowDriver.UntilAsync(() => window.DenaryStackPanelFourth.IsEnabled);
            Assert.False((await Stored())!.Enabled);
            Assert.Equal(Messages.ProfileDisabledText(), window.DenaryButtonNinth.Content);

            // The third button asks for the delete and the first button in DenaryStackPanelSixth
            // confirms it.
            WindowDriver.Click(window.ButtonIn(nameof(window.DenaryStackPanelFifth), 2));
            WindowDriver.Click(window.ButtonIn(nameof(window.DenaryStackPanelSixth), 0));
            await WindowDriver.UntilAsync(() => window.DenaryStackPanelFourth.IsEnabled);
            Assert.Equal(Messages.lC(), window.DenaryTextBlockThird.Text);
            Assert.Null(await Stored());
        }
        finally
        {
            // Removes the learned profile even when an assertion failed before the delete step.
            await store.DeleteAsync(profile.Id);
        }
    }
    [AvaloniaFact]
    public async Task LearningFromAnUnreviewedInvoiceAsksToFixTheFormFirst()
    {
        var window = WindowDriver.Open();
        // Only the seller's lines are in this PDF and no review is typed, so the form still fails
        // validation.
        await window.DropAsync(WindowDriver.Files(("invoice.pdf", PdfFixtures.TextPdf(["ACME Consulting GmbH", "USt-IdNr. DE123456789"]))));
        await WindowDriver.UntilAsync(() => window.CopyButton.IsEnabled && !window.FooterBorder.IsVisible);

        WindowDriver.Click(window.CopyButton);
        Assert.Equal(Messages.FixValidationFirst(), window.AdjustmentStatusText.Text);
        // The learn details panel stays closed when validation fails.
        Assert.False(window.DetailsBorder.IsVisible);
    }
}
