/*
 * Handles main-window button events for licence status checks, profile loading, learning a mapping
 * profile from the reviewed document, and resetting the view. Licence calls go through
 * RunLicenseAction, which disables the panel, shows progress and turns each provider exception
 * into a status message before a finally block restores the controls. IsBusy is shared state:
 * handlers that check it return at once while another operation runs, and the operations here set
 * it for their duration. RunLearn stores its token source in AnalysisCancellation while learning
 * runs, then reloads profiles by the learned profile's id so the new profile becomes the
 * selection.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using Avalonia.Controls;
using Avalonia.Interactivity;
using LANLARIO.Application;
using LANLARIO.Commercial;

namespace LANLARIO.App;

public sealed partial class MainWindow : Window
{
    private async void OnRefreshLicenseClicked(object? sender, RoutedEventArgs e)
    {
        // Not an activation, so the entered key stays; resetOnFailure true clears the status text
        // on failure.
        await RunLicenseAction(RefreshStatusAsync, Localization.Messages.LicenseRefreshed(), false, true);
    }

    private async Task LoadProfileAsync(Guid? profileId)
    {
        if (MappingProfileStore is null)
        {
            return;
        }

        try
        {
            // Only IO, access and JSON errors are caught below; any other exception reaches the
            // caller, which for RunLearn is its own generic catch.
            mappingProfiles = await MappingProfileStore.LoadAsync(default);
            DenaryComboBox.ItemsSource = mappingProfiles;
            // Prefers the profile with the given id; when profileId is null or unmatched it falls
            // back to IsSelectedProfile, and if that also finds nothing the selection is null.
            DenaryComboBox.SelectedItem = mappingProfiles.FirstOrDefault(profile => profile.Id == profileId)
                ?? mappingProfiles.FirstOrDefault(profile => IsSelectedProfile(profile));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            ShowBanner(Localization.Messages.ProfilesCouldNotLoad(), false);
        }
    }

    private async void OnImportFirstSourceClicked(object? sender, RoutedEventArgs e)
    {
        await ApplyProfileActionAsync(Localization.Messages.FirstImportSource());
    }

    /// <summary>
    /// isActivation clears the key box and chooses the success text; resetOnFailure clears the
    /// status text on failure and selects the failure messages. The busy and provider checks come
    /// before the try, so those early returns leave the controls untouched.
    /// </summary>
    private async Task RunLicenseAction(Func<Task<CommercialStatus>> statusFactory, string successMessage, bool isActivation, bool resetOnFailure)
    {
        if (IsBusy)
        {
            return;
        }

        if (CommercialAccess is null)
        {
            DenaryTextBlockSecond.Text = Localization.Messages.LicenseProviderUnavailable();
            return;
        }

        IsBusy = true;
        DenaryStackPanel.IsEnabled = false;
        DenaryProgressBar.IsVisible = true;
        DenaryTextBlockSecond.Text = Localization.Messages.LicenseWorking();

        try
        {
            var status = await statusFactory();
            ShowLicenseStatus(status);

            if (isActivation)
            {
                DenaryTextBox.Text = string.Empty;
            }

            // An activation that returns a state other than Active reports that enabling was
            // requested instead of showing successMessage.
            DenaryTextBlockSecond.Text = isActivation && status.LicenseState != LicenseState.Active
                ? Localization.Messages.LicenseEnableRequested()
                : successMessage;
            DenaryStackPanelThird.IsVisible = false;
        }
        catch (LicenseProviderUnavailableException)
        {
            if (resetOnFailure)
            {
                ClearStatusText();
            }

            DenaryTextBlockSecond.Text = Localization.Messages.LicenseCouldNotReachProvider();
        }
        catch (LicenseChangeRequiresDeactivationException)
        {
            DenaryTextBlockSecond.Text = Localization.Messages.LicenseReplacementRequiresDeactivation();
        }
        catch (LicenseProviderException) when (resetOnFailure)
        {
            // The filter sends provider exceptions here only when resetOnFailure is true,
            // otherwise to the next catch; the more specific catches above are tried first.
            ClearStatusText();
            DenaryTextBlockSecond.Text = Localization.Messages.LicenseProviderEnableFailedRequestedTierActive();
        }
        catch (LicenseProviderException)
        {
            DenaryTextBlockSecond.Text = Localization.Messages.LicenseActivationFailed();
        }
        catch (Exception)
        {
            if (resetOnFailure)
            {
                ClearStatusText();
            }

            DenaryTextBlockSecond.Text = resetOnFailure
                ? Localization.Messages.LicenseEnableStatusUncertain()
                : Localization.Messages.LicenseActivationFailedUnexpectedly();
        }
        finally
        {
            // Runs on success and on every caught failure, so the panel and IsBusy are always
            // restored once the try starts.
            DenaryStackPanel.IsEnabled = true;
            DenaryProgressBar.IsVisible = false;
            IsBusy = false;
        }
    }

    private async Task RunAsyncAction(Func<Task> action)
    {
        // The != true test treats a null CommercialAccess the same as offline activation not being
        // configured.
        if (IsBusy || CommercialAccess?.OfflineActivationConfigured != true)
        {
            return;
        }

        IsBusy = true;
        DenaryStackPanel.IsEnabled = false;
        DenaryProgressBar.IsVisible = true;

        try
        {
            await action();
        }
        catch (Exception)
        {
            // Any failure of the action is reported with the same message.
            DenaryTextBlockSecond.Text = Localization.Messages.LicenseCouldNotRemove();
        }
        finally
        {
            IsBusy = false;
            DenaryStackPanel.IsEnabled = true;
            DenaryProgressBar.IsVisible = false;
        }
    }

    private async void RunLearn(object? sender, RoutedEventArgs e)
    {
        if (IsBusy)
        {
            return;
        }

        if (MappingProfileStore is null || ReviewWorkspace is null)
        {
            ShowBanner(Localization.Messages.LearnUnavailable(), false);
            return;
        }

        if (!ValidateForm())
        {
            ShowBanner(Localization.Messages.LearnRequiresValidForm(), false);
            return;
        }

        var profileName = DetailsTextBox.Text?.Trim();
        // The name is trimmed first, so "  Acme  " counts as 4 characters; empty, whitespace-only
        // or longer than 80 is rejected.
        if (string.IsNullOrWhiteSpace(profileName) || profileName.Length > 80)
        {
            ShowBanner(Localization.Messages.LearnProfileNameRequired(), false);
            DetailsTextBox.Focus();
            return;
        }

        // The source cancels itself after GetDelay, so a slow learning run ends as an
        // OperationCanceledException and shows the cancelled banner.
        var cts = new CancellationTokenSource(GetDelay());

        try
        {
            // Stored so the rest of the window can reach the token source while learning runs;
            // cleared in finally before the source is disposed.
            AnalysisCancellation = cts;
            IsBusy = true;
            MainGrid.IsEnabled = false;
            HeaderBorder.IsVisible = true;
            SaveButton.IsEnabled = true;
            HeaderTitle.Text = Localization.Messages.LearnWorking();
            ShowBanner(Localization.Messages.GeneratingCandidates(), false);

            var document = ReviewWorkspace.Document;
            var invoice = ReviewWorkspace.Invoice;
            // Learning runs on the thread pool with the window as owner and returns the learned
            // result with the profile it applied, if any.
            var (learned, appliedProfile) = await Task.Run(new LearningContext { CancellationSource = cts, Owner = this, ProfileName = profileName, Analysis = document, Invoice = invoice }.RunLearningAsync, cts.Token);
            // Reloads the list and selects the new profile by its id.
            await LoadProfileAsync(learned.Profile.Id);

            DetailsBorder.IsVisible = false;
            NoticeText.IsVisible = false;
            ShowBanner(string.Concat(
                Localization.Messages.LearnSavedTitlePrefix(),
                learned.Profile.Name,
                Localization.Messages.LearnSavedTitleSuffix(),
                learned.Profile.Verified ? Localization.Messages.LearnValidationVerified() : Localization.Messages.EmptyText()), true);
            // The export button appears only when learning applied no profile.
            ExportButton.IsVisible = appliedProfile is null;
            BicLabel.Text = Localization.Messages.EmptyText();
        }
        catch (OperationCanceledException)
        {
            ShowBanner(Localization.Messages.LearnCancelled(), false);
        }
        catch (RegexMatchTimeoutException)
        {
            ShowBanner(Localization.Messages.LearnCandidateTimedOut(), false);
        }
        catch (Exception ex)
        {
            // An ArgumentException's own message is shown; any other failure gets the generic
            // text.
            ShowBanner(ex is ArgumentException ? ex.Message : Localization.Messages.LearnCouldNotComplete(), false);
        }
        finally
        {
            AnalysisCancellation = null;
            IsBusy = false;
            MainGrid.IsEnabled = true;
            HeaderBorder.IsVisible = false;
            // Disposed last, after AnalysisCancellation no longer refers to it.
            cts.Dispose();
        }
    }

    private async void OnCheckLicenseClicked(object? sender, RoutedEventArgs e)
    {
        if (IsBusy)
        {
            return;
        }

        ShowMessage(Localization.Messages.LicenseCheckStarting(), Localization.Messages.EmptyText(), false, true);
        // An empty success text, so after a good check the status line is cleared and only
        // ShowLicenseStatus shows the result.
        await RunLicenseAction(GetStatusAsync, Localization.Messages.EmptyText(), false, true);
    }

    private async void OnReloadProfilesClicked(object? sender, RoutedEventArgs e)
    {
        if (IsBusy)
        {
            return;
        }

        ShowMessage(Localization.Messages.ProfilesReloading(), Localization.Messages.EmptyText(), true, false);
        DenaryTextBlockThird.Text = Localization.Messages.ProfilesLoading();
        // Only IsBusy is set here; the panel stays enabled and no progress bar is shown.
        IsBusy = true;

        try
        {
            if (MappingProfileStore is null)
            {
                DenaryTextBlockThird.Text = Localization.Messages.ProfileStoreUnavailable();
                // This return is inside the try, so finally still clears IsBusy.
                return;
            }

            mappingProfiles = await MappingProfileStore.LoadAsync(default);
            DenaryComboBox.ItemsSource = mappingProfiles;
            // Unlike LoadProfileAsync, falls back to the first profile, so any non-empty list
            // leaves something selected.
            DenaryComboBox.SelectedItem = mappingProfiles.FirstOrDefault(IsSelectedProfile) ?? mappingProfiles.FirstOrDefault();
            // With three profiles this shows "3" followed by the loaded suffix.
            DenaryTextBlockThird.Text = mappingProfiles.Count != 0
                ? $"{mappingProfiles.Count}{Localization.Messages.ProfilesLoadedSuffix()}"
                : Localization.Messages.NoProfilesFound();
        }
        catch (Exception)
        {
            DenaryTextBlockThird.Text = Localization.Messages.ProfilesLoadFailed();
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async void OnResetViewClicked(object? sender, RoutedEventArgs e)
    {
        if (IsBusy)
        {
            return;
        }

        ShowMessage(Localization.Messages.ViewReset(), Localization.Messages.EmptyText(), false, false);
        TertiaryStackPanel.IsVisible = true;
        // Unchecks the box each time the view is reset.
        SenaryCheckBox.IsChecked = false;

        // The update check runs again only while no update is downloaded and AvailableUpdate is null.
        if (!IsUpdateDownloaded && AvailableUpdate is null)
        {
            await CheckForUpdatesAsync(false);
        }
    }

    private async void OnImportSecondSourceClicked(object? sender, RoutedEventArgs e)
    {
        await ApplyProfileActionAsync(Localization.Messages.SecondImportSource());
    }
}
