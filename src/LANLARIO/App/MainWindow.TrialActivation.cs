/*
 * These MainWindow members check for updates, show an activation dialog, copy text to the
 * clipboard and delete, rename or toggle a saved mapping profile, with the last three methods
 * serving as event handlers that pass work to the others. The update check and the profile action
 * share IsBusy: each returns at once while it is set, and the profile action sets it for its own
 * run. The update check also uses IsUpdateOperationRunning and AvailableUpdate, and every result
 * or failure is shown in a status text block instead of being thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using App.Updates;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using LANLARIO.Application;

namespace LANLARIO.App;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Returns without doing anything while a check is running, the window is busy or an update is
    /// already downloaded; silent only hides the messages for a missing service or an uninstalled
    /// app.
    /// </summary>
    private async Task CheckForUpdatesAsync(bool silent = false)
    {
        if (this.IsUpdateOperationRunning || this.IsBusy || this.IsUpdateDownloaded)
        {
            return;
        }
        if (this.UpdateService == null)
        {
            if (!silent)
            {
                this.QuaternaryTextBlock.Text = Localization.Messages.lD();
            }
            return;
        }
        if (!this.UpdateService.IsInstalled)
        {
            if (!silent)
            {
                this.QuaternaryTextBlock.Text = Localization.Messages.ld();
            }
            return;
        }
        // The flag is set before the first await, so a second call made during the check stops at
        // the guard above.
        this.IsUpdateOperationRunning = true;
        this.QuaternaryButton.IsEnabled = false;
        this.QuinaryButton.IsVisible = false;
        this.QuaternaryTextBlock.Text = Localization.Messages.lE();
        try
        {
            // The result is stored in AvailableUpdate before the branches below use it.
            UpdateCheckResult? result = (this.AvailableUpdate = await this.UpdateService.CheckAsync());
            string? notes = result?.ReleaseNotes();
            // Release notes are cut to at most 4000 characters, so 10,000 characters of notes show
            // only the first 4000; null or empty notes show cK() instead.
            this.QuinaryTextBlock.Text = notes != null && notes.Length > 0 ? notes.Substring(0, Math.Min(notes.Length, 4000)) : Localization.Messages.cK();
            if (result == null)
            {
                this.OpenButton.IsVisible = false;
                this.ExitMenuItem.Header = Localization.Messages.Is();
                this.QuaternaryTextBlock.Text = Localization.Messages.le();
            }
            else
            {
                this.OpenButton.IsVisible = true;
                this.ExitMenuItem.Header = Localization.Messages.lF() + result.Version() + Localization.Messages.lf();
                // PackageSize is divided by 1048576 bytes per MiB and rounded up, so 5,300,000
                // bytes gives 5.05 and is shown as 6.
                this.QuaternaryTextBlock.Text = Localization.Messages.lG() + result.Version() + Localization.Messages.lg() + (result.IsDowngrade() ? Localization.Messages.lh() : Localization.Messages.lH()) + Localization.Messages.lI() + $"{Math.Ceiling(result.PackageSize() / 1048576.0)}" + Localization.Messages.li();
                // QuinaryButton was hidden before the check and is shown again only here, when an
                // update result exists.
                this.QuinaryButton.IsVisible = true;
            }
        }
        catch (Exception)
        {
            // AvailableUpdate is cleared so that a result from an earlier check is not kept after a
            // failure.
            this.AvailableUpdate = null;
            this.OpenButton.IsVisible = false;
            this.ExitMenuItem.Header = Localization.Messages.Is();
            this.QuinaryTextBlock.Text = Localization.Messages.cK();
            this.QuaternaryTextBlock.Text = Localization.Messages.lJ();
        }
        finally
        {
            // Runs after both success and failure, so the flag is cleared and the button
            // re-enabled even when CheckAsync throws.
            this.IsUpdateOperationRunning = false;
            this.QuaternaryButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// Builds the dialog window in code and keeps its controls in an ActivationDialog object whose
    /// handlers are wired below; the method completes when the modal window closes.
    /// </summary>
    private async Task<bool> ShowActivationDialogAsync()
    {
        ActivationDialog dialog = new ActivationDialog();
        dialog.owner = this;
        dialog.window = new Window
        {
            Title = Localization.Messages.lK(),
            Width = 500.0,
            SizeToContent = SizeToContent.Height,
            CanResize = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };
        dialog.emailBox = new TextBox
        {
            PlaceholderText = Localization.Messages.lk()
        };
        // The code box takes at most 8 characters and starts hidden, like the register button.
        dialog.codeBox = new TextBox
        {
            PlaceholderText = Localization.Messages.lL(),
            MaxLength = 8,
            IsVisible = false
        };
        dialog.statusText = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap
        };
        Button button = new Button
        {
            Content = Localization.Messages.iE()
        };
        dialog.requestButton = new Button
        {
            Content = Localization.Messages.ll()
        };
        dialog.registerButton = new Button
        {
            Content = Localization.Messages.lM(),
            IsVisible = false
        };
        // The cancel button is the only control not stored on the dialog object, so only its Click
        // handler refers to it.
        button.Click += dialog.OnCancel;
        dialog.requestButton.Click += dialog.OnRequestCode;
        dialog.registerButton.Click += dialog.OnRegister;
        dialog.window.Content = new StackPanel
        {
            Margin = new Thickness(24.0),
            Spacing = 14.0,
            Children =
            {
                new TextBlock
                {
                    Text = Localization.Messages.lm(),
                    FontSize = 20.0
                },
                new TextBlock
                {
                    Text = Localization.Messages.lN(),
                    TextWrapping = TextWrapping.Wrap
                },
                dialog.emailBox,
                dialog.requestButton,
                dialog.codeBox,
                dialog.statusText,
                new TextBlock
                {
                    Text = Localization.Messages.ln(),
                    TextWrapping = TextWrapping.Wrap
                },
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Spacing = 12.0,
                    Children =
                    {
                        button,
                        dialog.registerButton
                    }
                }
            }
        };
        // Awaits the modal window owned by this one and returns the bool it closes with.
        return await dialog.window.ShowDialog<bool>(this);
    }

    /// <summary>
    /// Does nothing when there is no diagnostics text; a missing clipboard is turned into an
    /// exception, so it and a failed write both end in the same failure message.
    /// </summary>
    private async void OnCopyErrorClicked(object? sender, RoutedEventArgs e)
    {
        if (this.DiagnosticsText == null)
        {
            return;
        }
        try
        {
            IClipboard? clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
            if (clipboard == null)
            {
                throw new InvalidOperationException();
            }
            await clipboard.SetTextAsync(this.DiagnosticsText);
            this.DueDateLabel.Text = Localization.Messages.lO();
        }
        catch (Exception)
        {
            this.DueDateLabel.Text = Localization.Messages.lo();
        }
    }

    /// <summary>
    /// Empty or null text returns before the button is disabled, so the finally block below is
    /// never reached in that case.
    /// </summary>
    private async void OnCopyTextClicked(object? sender, RoutedEventArgs e)
    {
        string? text = this.SeptenaryTextBox.Text;
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        this.OctonaryButton.IsEnabled = false;
        try
        {
            try
            {
                IClipboard? clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
                if (clipboard == null)
                {
                    throw new InvalidOperationException();
                }
                await clipboard.SetTextAsync(text);
                this.OctonaryTextBlock.Text = Localization.Messages.lP();
            }
            catch (Exception)
            {
                this.OctonaryTextBlock.Text = Localization.Messages.lp();
            }
        }
        finally
        {
            this.OctonaryButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// mappingName picks the action: equal to la() deletes the selected profile, equal to Lz()
    /// renames it, and any other value flips its Enabled flag.
    /// </summary>
    private async Task ApplyProfileActionAsync(string mappingName)
    {
        ProfileDraft draft = new ProfileDraft();
        if (this.IsBusy || this.MappingProfileStore == null)
        {
            return;
        }
        // With no LocalMappingProfile selected the method returns without a message.
        draft.Reference = this.DenaryComboBox.SelectedItem as LocalMappingProfile;
        if (draft.Reference == null)
        {
            return;
        }
        draft.Name = this.DenaryTextBoxSecond.Text?.Trim();
        if (mappingName == Localization.Messages.Lz())
        {
            // The trimmed name must be non-blank and at most 80 characters, so an 81-character
            // name shows lA(); this runs before IsBusy is set, so there is no busy state to undo.
            if (string.IsNullOrWhiteSpace(draft.Name) || draft.Name.Length > 80)
            {
                this.DenaryTextBlockThird.Text = Localization.Messages.lA();
                return;
            }
        }
        this.IsBusy = true;
        this.DenaryStackPanelFourth.IsEnabled = false;
        try
        {
            DuplicateNameMatcher matcher = new DuplicateNameMatcher();
            matcher.IdMatcher = draft;
            // The profile is looked up again in freshly loaded data with MatchesId; when no match
            // exists the exception is caught below and lc() is shown.
            matcher.Reference = (await this.MappingProfileStore.LoadAsync()).FirstOrDefault(matcher.IdMatcher.MatchesId) ?? throw new InvalidOperationException();
            if (mappingName == Localization.Messages.la())
            {
                await this.MappingProfileStore.DeleteAsync(matcher.Reference.Id);
            }
            else
            {
                bool duplicate = mappingName == Localization.Messages.Lz();
                if (duplicate)
                {
                    // A rename reloads the store a second time and stops if IsDuplicateName
                    // matches any stored profile; the return still passes through finally, so
                    // IsBusy is cleared.
                    duplicate = (await this.MappingProfileStore.LoadAsync()).Any(matcher.IsDuplicateName);
                }
                if (duplicate)
                {
                    this.DenaryTextBlockThird.Text = Localization.Messages.lB();
                    return;
                }
                // The with expressions save a copy of the stored record holding either the new
                // name or the inverted Enabled value.
                await this.MappingProfileStore.SaveAsync((mappingName == Localization.Messages.Lz()) ? (matcher.Reference with
                {
                    Name = matcher.IdMatcher.Name
                }) : (matcher.Reference with
                {
                    Enabled = !matcher.Reference.Enabled
                }));
            }
            // After a delete the reload can leave nothing selected, so the first loaded profile is
            // chosen, or none if the list is empty.
            await this.LoadProfileAsync(matcher.Reference.Id);
            ComboBox comboBox = this.DenaryComboBox;
            if (comboBox.SelectedItem == null)
            {
                comboBox.SelectedItem = this.mappingProfiles.FirstOrDefault();
            }
            this.DenaryTextBlockThird.Text = ((mappingName == Localization.Messages.la()) ? Localization.Messages.lC() : Localization.Messages.lb());
            // The panel is hidden only after a successful action; failures leave it visible with
            // the error text.
            this.DenaryStackPanelSixth.IsVisible = false;
        }
        catch (Exception)
        {
            this.DenaryTextBlockThird.Text = Localization.Messages.lc();
        }
        finally
        {
            this.IsBusy = false;
            this.DenaryStackPanelFourth.IsEnabled = true;
        }
    }

    private async void OnValidateClickedAsync(object? sender, RoutedEventArgs e)
    {
        // Passes silent as false, so the reasons for skipping a check are shown to the user.
        await this.CheckForUpdatesAsync(false);
    }

    private async void OnDeactivationRequestedAsync(object? sender, RoutedEventArgs e)
    {
        // Passes DeactivateAsync to RunLicenseAction together with the message lj() and two false
        // flags.
        await this.RunLicenseAction(this.DeactivateAsync, Localization.Messages.lj(), false, false);
    }

    private async void OnImportClickedAsync(object? sender, RoutedEventArgs e)
    {
        // la() is the value that selects the delete branch, so this handler deletes the selected
        // profile.
        await this.ApplyProfileActionAsync(Localization.Messages.la());
    }
}
