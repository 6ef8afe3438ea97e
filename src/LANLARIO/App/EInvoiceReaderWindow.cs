/*
 * Shows an e-invoice that has already been read, in three tabs: a summary, a validation report and
 * the raw XML. It also lets the user export the original source file. Once the window opens,
 * RunValidationAsync picks local validators based on the invoice's syntax and file extension, then
 * fills the report box and the status row. The _closed token is cancelled when the window closes.
 * Both running validation and a running save watch that token, so they stop with the window.
 */
using App.Updates;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using LANLARIO.Application;
using LANLARIO.EInvoice;

namespace LANLARIO.App;

public sealed class EInvoiceReaderWindow : Window
{
    private readonly EInvoiceOriginal _original;
    private readonly ReadEInvoice _invoice;
    /// <summary>
    /// The caller's array is cloned here, so changes the caller makes to it later do not alter the
    /// bytes sent to the validator.
    /// </summary>
    private readonly byte[] _xmlToValidate;
    /// <summary>
    /// Cancelled only by the Closed handler. Its state also serves as the filter that tells a
    /// close-triggered cancellation apart from a real validation failure.
    /// </summary>
    private readonly CancellationTokenSource _closed = new();
    /// <summary>
    /// Starts with the "validating" text and is replaced in one step when RunValidationAsync
    /// finishes.
    /// </summary>
    private readonly TextBox _validationReport = Text(Localization.Messages.EInvoiceValidatingText());
    private readonly TextBlock _saveStatus = new() { TextWrapping = TextWrapping.Wrap };

    private readonly Button _export = new()
    {
        Content = Localization.Messages.ExportSourceFileText(),
        Padding = new Thickness(14, 9)
    };

    public EInvoiceReaderWindow(EInvoiceOriginal original, ReadEInvoice invoice, byte[] xml)
    {
        _original = original;
        _invoice = invoice;
        // A byte[] clone is a full copy, because the elements are value types.
        _xmlToValidate = (byte[])xml.Clone();
        Title = Localization.Messages.EInvoiceReaderTitle();
        // The asset stream is disposed as soon as the WindowIcon has been built from it.
        using (var icon = AssetLoader.Open(new Uri(Localization.Messages.AppIconUri())))
        {
            Icon = new WindowIcon(icon);
        }

        Width = 1050;
        Height = 850;
        MinWidth = 720;
        MinHeight = 540;
        Background = Brush.Parse(Localization.Messages.ImageColor());

        var header = new StackPanel { Spacing = 6 };
        header.Children.Add(new TextBlock
        {
            Text = Localization.Messages.EInvoiceValidationResultHeader(),
            FontSize = 25,
            FontWeight = FontWeight.SemiBold,
            Foreground = Brushes.White
        });
        header.Children.Add(new TextBlock
        {
            Text = original.FileName,
            TextWrapping = TextWrapping.Wrap,
            Foreground = Brushes.White
        });
        header.Children.Add(new TextBlock
        {
            Text = invoice.Syntax + Localization.Messages.UBLQuestion(),
            Foreground = Brush.Parse(Localization.Messages.TextColor())
        });

        // Only the raw XML tab is capped, at 250000 characters, with the omission text appended.
        // For example, 300000 characters of XML show the first 250000 plus that note. The
        // validation tab reuses the shared _validationReport box, so filling it later updates the
        // visible tab.
        var tabs = new TabControl
        {
            Margin = new Thickness(18),
            ItemsSource = new[]
            {
                new TabItem { Header = Localization.Messages.SummaryText(), Content = Text(invoice.DisplayText) },
                new TabItem { Header = Localization.Messages.ValidationText(), Content = _validationReport },
                new TabItem { Header = Localization.Messages.RawXMLText(), Content = Text(invoice.Xml.Length <= 250000 ? invoice.Xml : invoice.Xml[..250000] + Localization.Messages.NewLineOmissionText()) }
            }
        };

        var footer = new StackPanel { Margin = new Thickness(18, 0, 18, 18), Spacing = 8 };
        footer.Children.Add(new TextBlock
        {
            Text = Localization.Messages.EInvoiceDisplayAssistantText(),
            TextWrapping = TextWrapping.Wrap
        });
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        // Status row for validation. RunValidationAsync overwrites its text, and that final text
        // also becomes the first line of the report.
        var row = new TextBlock();
        row.Name = Localization.Messages.ReadCountText();
        row.Text = Localization.Messages.EInvoiceValidatingText();
        row.TextWrapping = TextWrapping.Wrap;
        footer.Children.Add(row);
        var closeButton = new Button
        {
            Name = Localization.Messages.CloseButtonName(),
            Content = Localization.Messages.CloseText(),
            Padding = new Thickness(14, 9)
        };
        closeButton.Click += CloseClicked;
        actions.Children.Add(_export);
        actions.Children.Add(closeButton);
        footer.Children.Add(actions);
        footer.Children.Add(_saveStatus);
        _export.Click += Export;

        // The header border stays in the default row 0, and tabs and footer are placed in rows 1
        // and 2. The localized row definition string therefore has to supply at least three rows.
        var root = new Grid
        {
            RowDefinitions = new RowDefinitions(Localization.Messages.GridRowDefinitions())
        };
        var rootChildren = root.Children;

        var headerBorder = new Border
        {
            Background = Brush.Parse(Localization.Messages.AccountButtonBackgroundColor()),
            Padding = new Thickness(24, 18),
            Child = header
        };
        rootChildren.Add(headerBorder);
        Grid.SetRow(tabs, 1);
        root.Children.Add(tabs);
        Grid.SetRow(footer, 2);
        root.Children.Add(footer);
        Content = root;
        // Validation starts only after the window is shown, so both the row and the report box are
        // already on screen when they are updated.
        Opened += async (_, _) => await RunValidationAsync(row);
        Closed += (_, _) => _closed.Cancel();
    }

    private async Task RunValidationAsync(TextBlock row)
    {
        var messages = new List<string>();
        // The report always begins with the syntax/profile line followed by any issues found while
        // reading the invoice. Validator issues come after these.
        messages.Add($"{Localization.Messages.SyntaxPrefixText()}{_invoice.Syntax}{Localization.Messages.ProfilePrefixText()}{_invoice.Profile}{Localization.Messages.ProfileSuffixText()}");
        messages.AddRange(_invoice.ReadingIssues);
        try
        {
            var paths = WorkspacePaths.CreateFromBaseDirectory();
            var results = new List<TechnicalValidationResult>();
            // The extension match ignores case, so ".XML" and ".xml" count as the same.
            var isImportExtension = Path.GetExtension(_original.FileName).Equals(Localization.Messages.ImportValidationExtensionText(), StringComparison.OrdinalIgnoreCase);
            if (_invoice.IsXRechnung)
            {
                // A missing validator file raises FileNotFoundException. The general catch below
                // turns it into the failure status rather than leaving the window in the
                // validating state.
                if (paths.GetMissingValidatorFiles().Count > 0)
                    throw new FileNotFoundException();
                results.Add(await new LocalKositValidatorClient(paths.GetJavaLauncher(), paths.GetValidatorWorker(), paths.GetValidatorScenarios(), null)
                    .ValidateXmlAsync(_xmlToValidate, _closed.Token));
            }

            // This check is independent of the XRechnung branch. An XRechnung file with the import
            // extension therefore runs both validators and adds two results.
            if (isImportExtension || (!_invoice.IsXRechnung && _invoice.Syntax == Localization.Messages.ImportValidationSyntaxText()))
            {
                if (paths.GetMissingEInvoiceWorkerFiles().Count > 0)
                    throw new FileNotFoundException();
                results.Add(await new ImportedInvoiceValidator(paths.GetJavaLauncher(), paths.GetEInvoiceWorker())
                    .ValidateAsync(_original, _closed.Token));
            }

            // When no validator applies, the report holds only the header lines, the status and
            // the closing note.
            if (results.Count == 0)
            {
                row.Text = Localization.Messages.NoValidationAvailableText();
            }
            else
            {
                // Reading issues also fail the result. For example, a single passing validator
                // together with one reading issue gives the failed text.
                var valid = results.All(result => result.IsValid) && _invoice.ReadingIssues.Count == 0;
                row.Text = valid ? Localization.Messages.ValidationPassedText() : Localization.Messages.ValidationFailedText();
                messages.AddRange(results
                    .SelectMany(result => result.Issues)
                    .Select(issue => $"{issue.Severity}{Localization.Messages.IssueSeparatorText()}{issue.Message}"));
            }
        }
        catch (OperationCanceledException) when (_closed.IsCancellationRequested) { return; }
        catch (Exception)
        {
            // A cancellation caused by closing returns earlier without touching the controls. Any
            // other exception, including missing files, ends up here.
            row.Text = Localization.Messages.EInvoiceValidationFailText();
            messages.Add(Localization.Messages.EInvoiceValidationFailCheackText());
        }

        // The final status is put at the top of the report, after all other messages have been
        // collected.
        messages.Insert(0, row.Text ?? Localization.Messages.NullText());
        messages.Add(Localization.Messages.KosITValidatorValidText());
        _validationReport.Text = string.Join(Localization.Messages.NewLine(), messages);
    }

    /// <summary>
    /// Builds the read-only, multi-line, wrapping box used for all three tab contents.
    /// </summary>
    private static TextBox Text(string text)
    {
        return new TextBox
        {
            Text = text,
            IsReadOnly = true,
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            FontSize = 14,
            Padding = new Thickness(16),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
    }

    private void CloseClicked(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// An async void event handler. The button is disabled while a save runs so a second click
    /// cannot start an overlapping one. The finally block re-enables it on every path, including a
    /// cancelled picker.
    /// </summary>
    private async void Export(object? sender, RoutedEventArgs e)
    {
        _export.IsEnabled = false;
        try
        {
            // The extension is lowercased once. It is used without its dot as the picker's default
            // extension and with the prefix as the file type pattern.
            var extension = Path.GetExtension(_original.FileName).ToLowerInvariant();
            var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = Localization.Messages.SaveOriginalXMLTitle(),
                SuggestedFileName = _original.FileName,
                DefaultExtension = extension.TrimStart('.'),
                ShowOverwritePrompt = true,
                FileTypeChoices = [new FilePickerFileType(Localization.Messages.SourceFileTypeText()) { Patterns = [Localization.Messages.PprefixTypesString() + extension] }]
            });
            // A null result means the picker was dismissed, so the status text is left unchanged.
            if (file is null) return;
            // A save name with a different extension is rejected. The catch below then replaces
            // this message with the generic save failure text.
            if (!Path.GetExtension(file.Name).Equals(extension, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException(Localization.Messages.OriginalFileExtensionWasNotSavedText() + extension + Localization.Messages.EInvoiceReaderExtensionText());
            // Passes WriteAsync as the writer and the close token, so closing the window can
            // cancel an unfinished save.
            await FileAccessor.SaveAsync(file, WriteAsync, _closed.Token);
            _saveStatus.Text = Localization.Messages.OriginalSavedText();
        }
        catch (Exception)
        {
            _saveStatus.Text = Localization.Messages.SaveFilePathOrPermissionConfirmationText();
        }
        finally
        {
            _export.IsEnabled = true;
        }
    }

    /// <summary>
    /// Writes the original file via _original, not the cloned XML bytes used for validation.
    /// </summary>
    private Task WriteAsync(Stream destination, CancellationToken token) => _original.WriteToAsync(destination, token);
}
