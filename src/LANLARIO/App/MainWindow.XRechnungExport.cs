/*
 * Handles three actions on the main window: saving an offline license request, downloading an
 * available update, and exporting the loaded invoice as XRechnung UBL XML. An export first passes
 * an entitlement check, which can open the activation dialog, then a check for error-severity
 * business issues and one for missing validator files. It then asks for a target file, generates
 * the XML and validates it with a local validator, and only a valid result is written through
 * CommercialAccess. The update and export actions both check and set IsBusy, so neither starts
 * while the other runs. Failures end as localized texts in status labels.
 */
using System.Runtime.ExceptionServices;
using System.Text.Json;
using App.Updates;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using LANLARIO.Application;
using LANLARIO.Commercial;
using LANLARIO.Contracts;
using LANLARIO.EInvoice;
using LANLARIO.Extraction;
using LANLARIO.Validation;
using Messages = Localization.Messages;

namespace LANLARIO.App;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Builds the request bytes and writes them to the chosen file; canceling the picker leaves the
    /// status text unchanged. Exceptions are caught only while offline activation is configured,
    /// otherwise they propagate to the caller.
    /// </summary>
    private async Task ExportLicenseRequestAsync()
    {
        try
        {
            var request = await CommercialAccess.CreateOfflinePublicRequestAsync(GetAppVersion());

            var file = await StorageProvider.SaveFilePickerAsync(
                new FilePickerSaveOptions
                {
                    Title = Messages.LicenseRequestSaveTitle(),
                    SuggestedFileName = Messages.LicenseRequestFileName(),
                    FileTypeChoices =
                    [
                        new FilePickerFileType(Messages.LicenseRequestFileTypeName())
                        {
                            Patterns = [Messages.LicenseRequestPattern()]
                        }
                    ]
                });

            if (file is not null)
            {
                await FileAccessor.WriteAsync(
                    file,
                    (stream, cancellationToken) => stream.WriteAsync(request, cancellationToken).AsTask());
                // Set only after the write has completed without throwing.
                DenaryTextBlockSecond.Text = Messages.LicenseRequestCreated();
            }
        }
        catch (Exception) when (CommercialAccess.OfflineActivationConfigured)
        {
            DenaryTextBlockSecond.Text = Messages.LicenseRequestCreateFailed();
        }
    }

    private async void LoadProfiles()
    {
        // Hands the license-request export to RunAsyncAction; being async void, nothing awaits
        // this method.
        await RunAsyncAction(ExportLicenseRequestAsync);
    }

    private async void DownloadUpdateAsync()
    {
        // Returns silently if any operation is running or there is no update or service to use.
        if (IsBusy || IsUpdateOperationRunning || AvailableUpdate is null || UpdateService is null)
        {
            return;
        }

        // Both flags are set before the first await, so a second call during the download stops at
        // the guard above.
        IsBusy = IsUpdateOperationRunning = true;
        // Kept in a field and reset to null in finally, so it is non-null only while a download
        // runs.
        cancellationSource = new CancellationTokenSource();
        QuaternaryProgressBar.IsVisible =
            SenaryButton.IsVisible = true;
        QuaternaryProgressBar.Value = 0;
        QuinaryButton.IsEnabled = QuaternaryButton.IsEnabled = false;
        SenaryCheckBox.IsChecked = false;
        QuaternaryTextBlock.Text = Messages.UpdateDownloading();

        try
        {
            // ReportDownloadProgress receives the progress updates; the bar was reset to 0 above
            // so each attempt starts empty.
            await UpdateService.DownloadAsync(
                ReportDownloadProgress,
                cancellationSource.Token);
            IsUpdateDownloaded = true;
            SenaryStackPanel.IsVisible = true;
            QuinaryButton.IsVisible = false;
            QuaternaryTextBlock.Text = Messages.UpdateDownloadComplete();
        }
        catch (OperationCanceledException)
        {
            // This catch sits before the general one, so a canceled download gets its own message
            // rather than the failure text.
            QuaternaryTextBlock.Text = Messages.UpdateDownloadCanceled();
        }
        catch (Exception)
        {
            QuaternaryTextBlock.Text = Messages.UpdateDownloadFailed();
        }
        finally
        {
            // Runs for every outcome and restores the idle state of the flags and controls.
            cancellationSource.Dispose();
            cancellationSource = null;
            IsBusy = IsUpdateOperationRunning = false;
            QuaternaryProgressBar.IsVisible =
                SenaryButton.IsVisible = false;
            QuinaryButton.IsEnabled = true;
            // After a successful download IsUpdateDownloaded stays true, which keeps this button
            // disabled for later attempts.
            QuaternaryButton.IsEnabled = !IsUpdateDownloaded;
        }
    }

    private async void CreateAsync()
    {
        if (IsBusy)
        {
            return;
        }

        // Checked before IsBusy is set, so this early return needs no cleanup.
        if (ReviewWorkspace is null)
        {
            ReferenceLabel.Text = Messages.NoDocumentLoaded();
            return;
        }

        if (!EnsureReadyToProceed())
        {
            return;
        }

        // Tells the finally block whether the license status still needs refreshing.
        var saved = false;
        IsBusy = true;
        MainGrid.IsEnabled = false;
        try
        {
            // A return inside this try still runs the outer finally, which restores IsBusy and
            // MainGrid.
            if (!await RequireFeatureAsync(ProductFeature.InvoiceExport))
            {
                return;
            }

            // Only Error severity blocks the export; warnings pass through.
            var xmlBlockingIssues = ReviewWorkspace.BusinessIssues.Where(static issue =>
                issue.Severity == ValidationSeverity.Error).ToArray();
            if (xmlBlockingIssues.Length > 0)
            {
                ShowValidationIssues(xmlBlockingIssues);
                return;
            }

            var paths = WorkspacePaths.CreateFromBaseDirectory();
            if (paths.GetMissingValidatorFiles().Count > 0)
            {
                ReferenceLabel.Text = Messages.ValidationSetupIncomplete();
                return;
            }

            try
            {
                var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                {
                    Title = Messages.EInvoiceSaveTitle(),
                    SuggestedFileName = BuildSafeFileName(
                        ReviewWorkspace.Invoice.Header.InvoiceNumber,
                        Messages.XmlFileExtension()),
                    FileTypeChoices = [new FilePickerFileType(Messages.XmlFileType())
                    {
                        Patterns = [Messages.XmlFilePattern()],
                        MimeTypes = [Messages.XmlMimeType(), Messages.XmlTextMimeType()]
                    }]
                });
                if (file is null)
                {
                    return;
                }

                // With AutoApproveCheckBox unchecked, GenerateAsync runs with the XRechnungUbl
                // profile and the other two checkbox values are not used.
                var useFederal = AutoApproveCheckBox.IsChecked == true;
                var isPeppol = SkipReviewCheckBox.IsChecked == true;
                var omitCoreTaxGroups = LearnMappingCheckBox.IsChecked == true;
                // The same local path is used for the write and shown to the user afterwards.
                var path = FileAccessor.GetLocalPath(file);

                var generator = new XRechnungUblGenerator();
                var invoice = await (useFederal
                    ? generator.GenerateFederalAsync(
                        ReviewWorkspace.Invoice,
                        isPeppol,
                        omitCoreTaxGroups)
                    : generator.GenerateAsync(
                        ReviewWorkspace.Invoice,
                        EInvoiceProfile.XRechnungUbl));
                // Validation runs before anything is written; an invalid result is thrown so the
                // catch below shows its issues.
                var validation = await new LocalKositValidatorClient(
                    paths.GetJavaLauncher(),
                    paths.GetValidatorWorker(),
                    paths.GetValidatorScenarios()).ValidateAsync(invoice);
                if (!validation.IsValid)
                {
                    throw new EInvoiceGenerationException(validation.Issues);
                }

                // The write is passed as a callback, so CommercialAccess decides when it runs and
                // returns the status shown next.
                var status = await CommercialAccess.SaveValidatedExportAsync(
                    ProductFeature.InvoiceExport,
                    cancellationToken => FileAccessor.WriteAsync(
                        path,
                        (stream, token) => stream.WriteAsync(invoice.Content, token).AsTask(),
                        cancellationToken));
                ShowLicenseStatus(status);
                ReferenceLabel.Text = Messages.EInvoiceCreated();
                CurrencyLabel.Text = Messages.EInvoiceCreatedDetail();
                // Set before SelectInputFile, so the finally block skips the status refresh even
                // if that call throws.
                saved = true;
                SelectInputFile(Messages.EInvoiceSavedTo(), path);
            }
            catch (EInvoiceGenerationException exception)
            {
                ShowValidationIssues(exception.Issues);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // I/O and access errors show their message after a prefix; any other failure gets
                // only the generic text.
                ReferenceLabel.Text = Messages.EInvoiceWriteFailedPrefix() + exception.Message;
            }
            catch (Exception)
            {
                ReferenceLabel.Text = Messages.EInvoiceFailed();
            }
        }
        finally
        {
            if (!saved)
            {
                // Errors from the status refresh are swallowed so the reset below always runs.
                try
                {
                    ShowLicenseStatus(await CommercialAccess.StatusAsync());
                }
                catch
                {
                }
            }

            IsBusy = false;
            // The grid stays disabled while either of these borders is visible.
            MainGrid.IsEnabled = !SecondaryBorder.IsVisible && !DenaryBorder.IsVisible;
        }
    }

    /// <summary>
    /// Returns true only when the entitlement allows the feature; every failure or denial path
    /// updates the status texts and returns false.
    /// </summary>
    private async Task<bool> RequireFeatureAsync(ProductFeature feature)
    {
        EntitlementResult result;
        try
        {
            result = await CommercialAccess.CheckExportAsync(feature);
            // When trial registration is required, the dialog must succeed before the entitlement
            // is checked a second time; declining ends with false.
            if (CommercialAccess.TrialRegistrationRequired)
            {
                if (!await ShowActivationDialogAsync())
                {
                    return false;
                }

                result = await CommercialAccess.CheckExportAsync(feature);
            }
        }
        catch (Exception)
        {
            // Any exception from the checks or the dialog leads here and denies the export.
            ShowMessage(Messages.LicenseDialogTitle(), Messages.LicenseDialogMessage(), false, true);
            ClearStatusText();
            DenaryTextBlockSecond.Text = Messages.EntitlementCheckFailed();
            return false;
        }

        if (result.Allowed)
        {
            return true;
        }

        // Reasons without their own message, including any new enum value, fall back to the
        // generic invalid text.
        ReferenceLabel.Text = result.DenialReason switch
        {
            EntitlementDenialReason.Expired => Messages.EntitlementExpired(),
            EntitlementDenialReason.TrialExhausted => Messages.EntitlementTrialExhausted(),
            EntitlementDenialReason.FeatureNotIncluded => Messages.EntitlementFeatureNotIncluded(),
            EntitlementDenialReason.ClockUnsafe => Messages.EntitlementClockUnsafe(),
            _ => Messages.EntitlementInvalid()
        };
        ShowMessage(Messages.LicenseDialogTitle(), Messages.LicenseDialogMessage(), false, true);

        try
        {
            ShowLicenseStatus(await CommercialAccess.StatusAsync());
        }
        catch (Exception)
        {
            NonaryTextBlock.Text = Messages.CommercialStatusUnavailable();
        }

        // Must follow the assignment above, since it appends to the denial text now in
        // ReferenceLabel.
        DenaryTextBlockSecond.Text = ReferenceLabel.Text + Messages.LicenseNotActivated();
        return false;
    }
}
