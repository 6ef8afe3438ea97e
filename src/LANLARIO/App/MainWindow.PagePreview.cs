/*
 * Handles the window's file actions (importing an offline license, opening or dropping input
 * files) and pages through a preview image of the current PDF bytes. Preview rendering runs on a
 * worker thread and shares state with the rest of the window: PdfBytes, CurrentPageIndex,
 * PageCount, PreviewBitmap and PreviewRenderCancellation. Each new render cancels the one before
 * it. Only the render that still owns PreviewRenderCancellation restores the spinner and the
 * paging buttons.
 */
using App.Updates;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using LANLARIO.Commercial;

namespace LANLARIO.App;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Lets the user pick a single license file and reads it fully into memory before importing it.
    /// Closing the picker without a choice yields null and ends the method quietly.
    /// </summary>
    private async Task RefreshStatusAsync2()
    {
        IStorageFile? file = (await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = global::Localization.Messages.MY(),
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType(global::Localization.Messages.My())
                {
                    Patterns = new[] { global::Localization.Messages.MZ() }
                }
            }
        })).FirstOrDefault();

        if (file is null) return;

        try
        {
            await using Stream stream = await file.OpenReadAsync();
            using MemoryStream buffer = new();
            await stream.CopyToAsync(buffer);
            // The import gets the whole file as one byte array, so a partial read cannot reach it.
            CommercialStatus result = await CommercialAccess.ImportOfflinePublicLicenseAsync(buffer.ToArray(), default);
            ShowLicenseStatus(result);
        }
        catch (OfflineLicenseException)
        {
            DenaryTextBlockSecond.Text = global::Localization.Messages.Mz();
        }
        catch (Exception)
        {
            DenaryTextBlockSecond.Text = global::Localization.Messages.mA();
        }
    }

    private async void OnImportLicenseClicked(object? sender, RoutedEventArgs e)
    {
        await RunAsyncAction(RefreshStatusAsync2);
    }

    private async void OnOpenFilesClicked(object? sender, RoutedEventArgs e)
    {
        // Blocks a second picker while the window is busy; IsBusy covers only the picker dialog,
        // not the import that follows.
        if (IsBusy) return;
        IsBusy = true;
        // Starts empty so that a failed picker still passes an empty list to the import below.
        IReadOnlyList<IStorageFile> files = Array.Empty<IStorageFile>();
        try
        {
            files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = global::Localization.Messages.mC(),
                AllowMultiple = true,
                FileTypeFilter = new[]
                {
                    new FilePickerFileType(global::Localization.Messages.mc())
                    {
                        Patterns = new[] { global::Localization.Messages.LX(), global::Localization.Messages.MG() },
                        MimeTypes = new[] { global::Localization.Messages.jW(), global::Localization.Messages.Mg(), global::Localization.Messages.MH() }
                    }
                }
            });
        }
        catch (Exception)
        {
            InvoiceNumberLabel.Text = global::Localization.Messages.mD();
        }
        finally
        {
            IsBusy = false;
        }

        await ImportDroppedFilesAsync(files);
    }

    private async void OnFileDropped(object? sender, DragEventArgs e)
    {
        // The event is marked handled and the drop highlight is reset before any early return, so
        // the border is restored even when the drop is ignored.
        e.Handled = true;
        IssuesBorder.BorderBrush = Brush.Parse(global::Localization.Messages.dP());
        if (IsBusy || SecondaryBorder.IsVisible) return;
        IStorageItem[]? items = e.DataTransfer.TryGetFiles();
        if (items is null) return;

        // Folders are filtered out; if only folders were dropped, a message is shown and nothing
        // is imported.
        IStorageFile[] files = items.OfType<IStorageFile>().ToArray();
        if (files.Length == 0)
        {
            InvoiceNumberLabel.Text = global::Localization.Messages.ma();
            return;
        }

        await ImportDroppedFilesAsync(files);
    }

    /// <summary>
    /// Converts each storage file with DelegateCache and passes the result to the other overload,
    /// which takes the converted array. Every storage file is disposed afterwards, even when the
    /// import throws.
    /// </summary>
    private async Task ImportDroppedFilesAsync(IReadOnlyList<IStorageFile> files)
    {
        try
        {
            await ImportDroppedFilesAsync(files.Select(DelegateCache.Instance.ToSourceFile).ToArray());
        }
        finally
        {
            foreach (IStorageFile file in files) file.Dispose();
        }
    }

    private async void OnPreviewOpenClicked(object? sender, RoutedEventArgs e)
    {
        isAutoValidationEnabled = true;
        // Reuses the cached bitmap, so reopening the preview does not render it again.
        if (PreviewBitmap is not null)
        {
            SetPreviewState(true);
            return;
        }

        byte[]? data = PdfBytes;
        if (data is null || ReviewWorkspace is null) return;
        await RenderPreviewPageAsync(data, CurrentPageIndex);
    }

    private async void OnPreviousPageClicked(object? sender, RoutedEventArgs e)
    {
        byte[]? data = PdfBytes;
        if (data is null || CurrentPageIndex <= 0) return;
        await RenderPreviewPageAsync(data, CurrentPageIndex - 1);
    }

    private async void OnNextPageClicked(object? sender, RoutedEventArgs e)
    {
        byte[]? data = PdfBytes;
        // Example: with PageCount 3 and CurrentPageIndex 2, the test 3 >= 3 stops paging past the
        // last page.
        if (data is null || CurrentPageIndex + 1 >= PageCount) return;
        await RenderPreviewPageAsync(data, CurrentPageIndex + 1);
    }

    private async Task RenderPreviewPageAsync(byte[] pdfBytes, int pageIndex)
    {
        // Cancels any render still running, so only the newest request can update the view. The
        // new source is disposed when this method returns.
        PreviewRenderCancellation?.Cancel();
        using CancellationTokenSource newCancellation = new();
        PreviewRenderCancellation = newCancellation;
        ZoomOutButton.IsEnabled = false;
        CloseButton.IsEnabled = false;
        ProgressIndicator.IsVisible = true;
        HeaderText.Text = global::Localization.Messages.mB();
        if (isAutoValidationEnabled) SetPreviewState(true);

        try
        {
            DocumentAnalysisResult result = await Task.Run(new PageRenderContext { owner = this, data = pdfBytes, length = pageIndex, cancellationSource = newCancellation }.ParseAsync);
            // Drops the result if a newer render started or PdfBytes now points to a different
            // array, so a stale page never replaces the current one.
            if (newCancellation.IsCancellationRequested || !ReferenceEquals(pdfBytes, PdfBytes)) return;
            using MemoryStream stream = new(result.GetPreviewPng(), false);
            Bitmap bitmap = new(stream);
            PreviewImage.Source = bitmap;
            // The old bitmap is disposed only after the new one is shown, so the image never
            // points at a disposed bitmap.
            PreviewBitmap?.Dispose();
            PreviewBitmap = bitmap;
            CurrentPageIndex = pageIndex;
            PageCount = result.GetPageCount();
            ZoomLabel.Text = global::Localization.Messages.LK() + (pageIndex + 1) + global::Localization.Messages.dz() + result.GetPageCount();
            HeaderText.Text = global::Localization.Messages.cK();
            if (isAutoValidationEnabled) SetPreviewState(true);
        }
        catch (OperationCanceledException) when (newCancellation.IsCancellationRequested)
        {
        }
        catch (Exception)
        {
            if (newCancellation.IsCancellationRequested || !ReferenceEquals(pdfBytes, PdfBytes)) return;
            HeaderText.Text = global::Localization.Messages.mb();
            SetPreviewState(false);
        }
        finally
        {
            // Only the render that still owns the token restores the controls. Example: page index
            // 0 of 3 disables ZoomOutButton (0 > 0 is false) and enables CloseButton (1 < 3).
            if (ReferenceEquals(PreviewRenderCancellation, newCancellation))
            {
                PreviewRenderCancellation = null;
                ProgressIndicator.IsVisible = false;
                ZoomOutButton.IsEnabled = CurrentPageIndex > 0;
                CloseButton.IsEnabled = CurrentPageIndex + 1 < PageCount;
            }
        }
    }
}
