/*
 * Exports the reviewed document to a file the user picks, and imports a batch of dropped files
 * into the open document list. Both handlers check IsBusy, then set it and disable MainGrid, and
 * reset both in a finally block, so the two cannot overlap. Export checks its preconditions first,
 * writes into a fresh temporary staging folder, and hands ExportContext.ExportAsync to
 * CommercialAccess. Import loads each file through one of three paths and records a status for
 * each file, so a failure in one file does not stop the rest of the batch.
 */
using App.Updates;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using LANLARIO.Application;
using LANLARIO.Commercial;
using LANLARIO.EInvoice;
using System.Xml;

namespace LANLARIO.App;

public sealed partial class MainWindow : Window
{
    private async void ConvertFile_Click(object? sender, RoutedEventArgs e)
    {
        // ExportContext collects the owner, paths and output locations that its ExportAsync reads,
        // so every field must be set before the call to SaveZugferdExportAsync.
        var context = new ExportContext();
        context.owner = this;
        // The early returns above the try run before IsBusy is set, so a click during a running
        // export leaves IsBusy and the grid untouched.
        if (IsBusy) return;
        if (ReviewWorkspace is null || PdfBytes is null)
        {
            ReferenceLabel.Text = Localization.Messages.CH();
            return;
        }
        if (!EnsureReadyToProceed())
        {
            return;
        }

        // Set only after the export's own license status is shown, so the outer finally does not
        // overwrite it with a fresh status query.
        var statusApplied = false;
        IsBusy = true;
        MainGrid.IsEnabled = false;
        try
        {
            // Returns inside this try still run the outer finally, which re-enables the window and
            // refreshes the status.
            if (AutoApproveCheckBox.IsChecked == true)
            {
                ReferenceLabel.Text = Localization.Messages.MK();
                return;
            }
            if (!await RequireFeatureAsync(ProductFeature.ExportFormats))
            {
                return;
            }

            // Only error-severity business issues block the export; warnings let it proceed.
            var blockingIssues = ReviewWorkspace.BusinessIssues.Where(x => x.Severity == ValidationSeverity.Error).ToArray();
            if (blockingIssues.Length > 0)
            {
                ShowValidationIssues(blockingIssues);
                return;
            }
            context.paths = WorkspacePaths.CreateFromBaseDirectory();
            if (context.paths.GetMissingEInvoiceWorkerFiles().Count > 0)
            {
                ReferenceLabel.Text = Localization.Messages.Mk();
                return;
            }

            // A GUID-named folder gives each export its own staging area. The inner finally
            // deletes it on every exit, including when the user cancels the picker.
            var staging = Path.Combine(Path.GetTempPath(), Localization.Messages.C(), Localization.Messages.ML(), Guid.NewGuid().ToString(Localization.Messages.V()));
            Directory.CreateDirectory(staging);
            context.outputPath = Path.Combine(staging, Localization.Messages.Ml());
            context.sellerName = Path.Combine(staging, Localization.Messages.MM());
            try
            {
                var exportName = BuildSafeFileName(ReviewWorkspace.Invoice.Header.InvoiceNumber, Localization.Messages.Mm());
                var target = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                {
                    Title = Localization.Messages.MN(),
                    SuggestedFileName = exportName,
                    FileTypeChoices = [new FilePickerFileType(Localization.Messages.Mn())
                    {
                        Patterns = [Localization.Messages.LX()],
                        MimeTypes = [Localization.Messages.jW()]
                    }]
                });
                if (target is null)
                {
                    return;
                }
                // The same local path is later passed to SelectInputFile, so the saved file opens
                // as the current input.
                context.archivePath = FileAccessor.GetLocalPath(target);

                // CommercialAccess runs the export callback, and the status it returns is shown
                // right away.
                var exportStatus = await CommercialAccess.SaveZugferdExportAsync(context.ExportAsync);
                ShowLicenseStatus(exportStatus);
                ReferenceLabel.Text = Localization.Messages.MO();
                CurrencyLabel.Text = Localization.Messages.MI();
                statusApplied = true;
                SelectInputFile(Localization.Messages.Mo(), context.archivePath);
            }
            catch (EInvoiceGenerationException error)
            {
                // Generation errors carry issue lists, which are shown the same way as blocking
                // validation issues.
                ShowValidationIssues(error.Issues);
            }
            catch (InvalidOperationException error)
            {
                ReferenceLabel.Text = Localization.Messages.MP() + error.Message;
            }
            catch (LicenseProviderException error)
            {
                ReferenceLabel.Text = error.Message;
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
            {
                ReferenceLabel.Text = Localization.Messages.MJ() + error.Message;
            }
            catch (Exception)
            {
                // Any other exception shows a fixed message without its own text.
                ReferenceLabel.Text = Localization.Messages.Mp();
            }
            finally
            {
                DeleteDirectoryIfExists(staging);
            }
        }
        finally
        {
            try
            {
                if (!statusApplied)
                {
                    ShowLicenseStatus(await CommercialAccess.StatusAsync());
                }
            }
            catch
            {
                // Keep the last known status visible instead of replacing a user action error.
            }
            IsBusy = false;
            // The grid stays disabled while either overlay border is visible, so an overlay opened
            // during the export keeps the window blocked.
            MainGrid.IsEnabled = !SecondaryBorder.IsVisible && !DenaryBorder.IsVisible;
        }
    }

    private async Task ImportDroppedFilesAsync(IReadOnlyList<StreamSource> files)
    {
        if (IsBusy || files.Count == 0)
        {
            return;
        }
        // The whole batch is rejected when it would push the open document count past
        // MaxOpenDocuments, so nothing is partly imported.
        if (openDocuments.Count + files.Count > MaxOpenDocuments)
        {
            InvoiceNumberLabel.Text = $"{Localization.Messages.MQ()}{MaxOpenDocuments}{Localization.Messages.Mq()}";
            return;
        }
        IsBusy = true;
        // Cleared here and checked before each file, so setting ImportCancelRequested during the import stops
        // the remaining files from loading.
        ImportCancelRequested = false;
        MainGrid.IsEnabled = false;
        FooterBorder.IsVisible = true;
        ApproveButton.IsEnabled = true;
        FooterText.Text = Localization.Messages.MR();
        AnalysisProgressBar.IsVisible = true;
        ActionStackPanel.IsVisible = false;
        SubmitReview();
        // Holds only this batch's sessions, which are used for the final selection and the summary
        // counts.
        var added = new List<ReviewSession>();
        try
        {
            for (var index = 0; index < files.Count; index++)
            {
                if (ImportCancelRequested)
                {
                    break;
                }
                var file = files[index];
                var item = new ReviewSession(file.GetSourceName());
                added.Add(item);
                // The session joins openDocuments before loading, so a file that fails to load
                // still appears in the list with a failed status.
                openDocuments.Add(item);
                item.StatusText = Localization.Messages.Mr();
                // The progress counter is 1-based, so the second of five files reports 2 and 5.
                InvoiceNumberLabel.Text = $"{Localization.Messages.MS()}{index + 1}{Localization.Messages.dz()}{files.Count}{Localization.Messages.ca()}{file.GetSourceName()}";
                try
                {
                    var loader = new EInvoiceLoader();
                    loader.Window = this;
                    // The extension is checked before any stream is opened, so unsupported files
                    // are never read.
                    if (!IsSupportedFileExtension(file.GetSourceName()))
                    {
                        throw new NotSupportedException(Localization.Messages.Ms());
                    }
                    await using var stream = await file.GetOpenStream()();
                    loader.AnalysisInput = await EInvoiceOriginal.ReadLimitedAsync(stream);
                    // Empty input is rejected here, before the size check and the reader.
                    if (loader.AnalysisInput.Length == 0)
                    {
                        throw new InvalidDataException(Localization.Messages.MT());
                    }
                    // The limit covers the content of all open documents plus this file. For
                    // example, with a 10 MB limit, 8 MB already open and a 3 MB file, 11 exceeds
                    // 10 and the file is rejected.
                    if (openDocuments.Sum(DelegateCache.Instance.GetContentLength) + loader.AnalysisInput.Length > MaxFileSizeBytes)
                    {
                        throw new InvalidDataException(Localization.Messages.Mt());
                    }
                    // If the reader returns XML bytes, the file is parsed as an e-invoice.
                    // Otherwise an analysis leads to a prepared review. If there is neither, the
                    // review is built from the raw input stream.
                    var result = await DocumentReader(file.GetSourceName(), loader.AnalysisInput);
                    loader.InvoiceBytes = result.GetXmlBytes();
                    if (loader.InvoiceBytes is not null)
                    {
                        // Parsing and review preparation run through Task.Run, which keeps the
                        // work off the UI thread.
                        item.SetEInvoice(await Task.Run(loader.ReadInvoice));
                        item.SetXmlBytes(loader.InvoiceBytes);
                        item.StatusText = Localization.Messages.MU();
                    }
                    else
                    {
                        var preparer = new ReviewPreparer();
                        preparer.Loader = loader;
                        preparer.Analysis = result.GetAnalysis();
                        if (preparer.Analysis is not null)
                        {
                            item.SetWorkspace(await Task.Run(preparer.PrepareReview));
                            item.StatusText = Localization.Messages.dS();
                        }
                        else
                        {
                            var streamPreparer = new StreamReviewPreparer();
                            streamPreparer.Preparer = preparer;
                            // The read-only MemoryStream wraps the same buffer without copying it,
                            // and it is disposed as soon as the workspace is prepared.
                            streamPreparer.ContentStream = new MemoryStream(streamPreparer.Preparer.Loader.AnalysisInput, writable: false);
                            await using (streamPreparer.ContentStream)
                            {
                                item.SetWorkspace(await Task.Run(streamPreparer.PrepareFromStream));
                                item.StatusText = Localization.Messages.dS();
                            }
                        }
                    }
                    // The raw input is stored on every successful path, including the XML path.
                    item.SetPdfBytes(loader.AnalysisInput);
                }
                catch (Exception error)
                {
                    // Only data, format and XML errors show their own message; any other exception
                    // shows a generic text.
                    var expected = error is InvalidDataException or NotSupportedException or XmlException;
                    item.SetStatusMessage(expected ? error.Message : Localization.Messages.Mu());
                    item.StatusText = Localization.Messages.MV();
                }
            }
            await LoadProfileAsync(null);
            SelectItem(added.First());
            // The summary splits the batch into loaded and flagged files. For example, 5 added
            // with 2 flagged reports 3 and 2.
            var flagged = added.Count(DelegateCache.Instance.HasStatusMessage);
            InvoiceNumberLabel.Text = flagged != 0
                ? $"{added.Count - flagged}{Localization.Messages.Mv()}{flagged}{Localization.Messages.MW()}"
                : $"{added.Count}{Localization.Messages.Mw()}";
            // Fewer added than dropped happens only when a cancel stopped the loop. For example, 5
            // files cancelled after 3 reports 2 skipped.
            if (added.Count < files.Count)
            {
                InvoiceNumberLabel.Text += $"{Localization.Messages.MX()}{files.Count - added.Count}{Localization.Messages.Mx()}";
            }
        }
        finally
        {
            IsBusy = false;
            // Unlike export, import re-enables the grid without checking the overlay borders.
            MainGrid.IsEnabled = true;
            AnalysisProgressBar.IsVisible = false;
            FooterBorder.IsVisible = false;
        }
    }
}
