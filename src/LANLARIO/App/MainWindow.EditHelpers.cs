/*
 * Holds the small helper classes whose fields carry state into the delegates used while the review
 * form is edited, plus two event handlers. Adjustment and line rows from the review grid are
 * parsed into edits, and failed parses are recorded as issues through the shared
 * AdjustmentEditFactory. The other helpers match choices, exemptions and changed form fields
 * against the window's ReviewedFormValues, replace file-name characters, load an e-invoice or
 * prepare a review workspace, and restore a captured view state. The handlers start license
 * activation and add one picked supporting document, which is validated against the whole list
 * before it is kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using App.Updates;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using LANLARIO.Application;
using LANLARIO.Contracts;
using LANLARIO.Domain;
using LANLARIO.EInvoice;

namespace LANLARIO.App;

public sealed partial class MainWindow : Window
{
    private sealed partial class AdjustmentEditFactory
    {
        /// <summary>
        /// Turns one adjustment row into an AdjustmentEdit. Each numeric text goes through
        /// ParseNullableDecimal with a label built from a message prefix, the 1-based row number
        /// and a field suffix; for index 0 the label carries 1. IsCharge is true only when Kind
        /// equals one exact message text, and any other kind counts as not a charge. Reason,
        /// ReasonCode and VatCategory pass through unchanged.
        /// </summary>
        internal AdjustmentEdit CreateAdjustmentEdit(InvoiceAdjustmentReviewRow row, int index)
        {
            bool isCharge = row.Kind == Localization.Messages.bp();
            decimal? amount = ParseNullableDecimal(
                row.Amount,
                $"{Localization.Messages.Do()}{index + 1}{Localization.Messages.LT()}");
            decimal? vatRate = ParseNullableDecimal(
                row.VatRate,
                $"{Localization.Messages.Do()}{index + 1}{Localization.Messages.Lp()}");
            decimal? baseAmount = ParseNullableDecimal(
                row.BaseAmount,
                $"{Localization.Messages.Do()}{index + 1}{Localization.Messages.Lt()}");
            decimal? percentage = ParseNullableDecimal(
                row.Percentage,
                $"{Localization.Messages.Do()}{index + 1}{Localization.Messages.LU()}");
            return new AdjustmentEdit(
                isCharge,
                amount,
                row.Reason,
                row.ReasonCode,
                row.VatCategory,
                vatRate,
                baseAmount,
                percentage);
        }
    }

    /// <summary>
    /// Pairs the review row with the factory that LineUpdater reports issues to. IsSameLine
    /// compares only LineNumber, so every line sharing that number matches.
    /// </summary>
    private sealed class LineMatcher
    {
        public InvoiceLineReviewRow ReviewRow;
        public AdjustmentEditFactory AdjustmentFactory;

        internal bool IsSameLine(InvoiceLine line) =>
            line.LineNumber == ReviewRow.LineNumber;
    }

    /// <summary>
    /// Carries the key prefixes used for issues and the originally detected line, whose Detected
    /// values receive the user's input.
    /// </summary>
    private sealed class LineUpdater
    {
        public string MessageKeyPrefix;
        public string FieldKeyPrefix;
        public InvoiceLine OriginalLine;
        public string UnitCodeValue;
        public LineMatcher Context;

        /// <summary>
        /// Blank text yields null with no issue. Unparsable text also yields null but records an
        /// issue keyed MessageKeyPrefix plus keySuffix, so callers can tell the two cases apart
        /// only through the collected issues.
        /// </summary>
        internal decimal? ParseDecimalOrReport(string text, string keySuffix, string labelSuffix)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            if (TryParseAmount(text, out decimal value))
                return value;
            Context.AdjustmentFactory.AddIssue(
                MessageKeyPrefix + keySuffix,
                FieldKeyPrefix + labelSuffix + Localization.Messages.Ls());
            return null;
        }

        /// <summary>
        /// Written to be mapped over invoice lines: only the line whose LineNumber equals the row's
        /// is rebuilt, and every other line is returned as is. New values are layered on
        /// OriginalLine's detected fields, not on the passed line's.
        /// </summary>
        internal InvoiceLine ApplyReviewRow(InvoiceLine line)
        {
            InvoiceLineReviewRow row = Context.ReviewRow;
            AdjustmentEditFactory factory = Context.AdjustmentFactory;
            if (line.LineNumber == row.LineNumber)
                return line with
                {
                    Description = string.IsNullOrWhiteSpace(row.Description)
                        ? Detected.Missing<string>(null)
                        : OriginalLine.Description.WithUserValue(row.Description.Trim()),
                    Quantity = factory.ParseDetectedDecimal(
                        OriginalLine.Quantity,
                        row.Quantity,
                        FieldKeyPrefix + Localization.Messages.Du(),
                        MessageKeyPrefix + Localization.Messages.eo(),
                        true),
                    UnitPrice = factory.ParseDetectedDecimal(
                        OriginalLine.UnitPrice,
                        row.UnitPrice,
                        FieldKeyPrefix + Localization.Messages.DV(),
                        MessageKeyPrefix + Localization.Messages.eP(),
                        true),
                    NetAmount = factory.ParseDetectedDecimal(
                        OriginalLine.NetAmount,
                        row.NetAmount,
                        FieldKeyPrefix + Localization.Messages.CU(),
                        MessageKeyPrefix + Localization.Messages.ep(),
                        true),
                    UnitCode = UnitCodeValue == null
                        ? Detected.Missing<string>(null)
                        : OriginalLine.UnitCode.WithUserValue(UnitCodeValue),
                    VatCategory = string.IsNullOrWhiteSpace(row.VatCategory)
                        ? Detected.Missing<string>(null)
                        : OriginalLine.VatCategory.WithUserValue(row.VatCategory),
                    VatRate = factory.ParseDetectedDecimal(
                        OriginalLine.VatRate,
                        row.VatRate,
                        FieldKeyPrefix + Localization.Messages.Dr(),
                        MessageKeyPrefix + Localization.Messages.bq(),
                        row.VatCategory != Localization.Messages.bs())
                };
            return line;
        }
    }

    /// <summary>
    /// Each predicate tests the choice's Code for exact, case-sensitive equality with one stored
    /// code.
    /// </summary>
    private sealed class ChoiceCodeMatcher
    {
        public string PrimaryCode;
        public string SecondaryCode;

        internal bool MatchesPrimaryCode(ReviewChoice choice) =>
            choice.Code == PrimaryCode;

        internal bool MatchesPrimaryCodeFallback(ReviewChoice choice) =>
            choice.Code == PrimaryCode;

        internal bool MatchesSecondaryCode(ReviewChoice choice) =>
            choice.Code == SecondaryCode;

        internal bool MatchesSecondaryCodeFallback(ReviewChoice choice) =>
            choice.Code == SecondaryCode;
    }

    /// <summary>
    /// An exemption matches a breakdown only when both category and rate are equal.
    /// </summary>
    private sealed class TaxBreakdownContext
    {
        public TaxBreakdown Breakdown;

        internal bool MatchesExemption(TaxExemption exemption) =>
            exemption.Category == Breakdown.Category &&
            exemption.Rate == Breakdown.Rate;
    }

    private sealed class ChangedFieldFilter
    {
        public IReadOnlyDictionary<string, string> ExpectedValues;
        public IReadOnlyDictionary<string, string> EditedValues;
        public MainWindow Window;

        /// <summary>
        /// A key missing from ExpectedValues counts as no match, so only present keys with equal
        /// values pass.
        /// </summary>
        internal bool MatchesExpectedEntry(KeyValuePair<string, string> entry)
        {
            if (!ExpectedValues.TryGetValue(entry.Key, out string expected))
                return false;
            return expected == entry.Value;
        }

        /// <summary>
        /// A key missing from either EditedValues or ReviewedFormValues counts as changed.
        /// Otherwise the two values are compared; for example, edited "A" against reviewed "A"
        /// gives false.
        /// </summary>
        internal bool IsChangedKey(string key)
        {
            if (!EditedValues.TryGetValue(key, out string original) ||
                !Window.ReviewedFormValues.TryGetValue(key, out string current))
                return true;
            return original != current;
        }
    }

    private sealed class FileNameBuilder
    {
        public HashSet<char> InvalidChars;

        /// <summary>
        /// Applied per character: each character in InvalidChars becomes an underscore, so "a:b"
        /// with ':' invalid becomes "a_b".
        /// </summary>
        internal char ReplaceChar(char character)
        {
            if (!InvalidChars.Contains(character))
                return character;
            return '_';
        }
    }

    private sealed class EInvoiceLoader
    {
        public byte[] InvoiceBytes;
        public byte[] AnalysisInput;
        public MainWindow Window;

        /// <summary>
        /// Each call reads the whole InvoiceBytes array with a new EInvoiceReader.
        /// </summary>
        internal ReadEInvoice ReadInvoice() =>
            new EInvoiceReader().Read(new ReadOnlyMemory<byte>(InvoiceBytes));
    }

    private sealed class ReviewPreparer
    {
        public DocumentAnalysis Analysis;
        public EInvoiceLoader Loader;

        /// <summary>
        /// Passes the loader's AnalysisInput, not InvoiceBytes, together with the analysis to the
        /// window's coordinator.
        /// </summary>
        internal Task<ReviewWorkspace> PrepareReview() =>
            Loader.Window.Coordinator.PrepareReviewAsync(Loader.AnalysisInput, Analysis);
    }

    private sealed class StreamReviewPreparer
    {
        public MemoryStream ContentStream;
        public ReviewPreparer Preparer;

        /// <summary>
        /// A WorkspaceReader set on the window takes precedence, and when it is null the
        /// coordinator reads the stream instead. Either way the stream goes on at whatever position
        /// it has.
        /// </summary>
        internal Task<ReviewWorkspace> PrepareFromStream()
        {
            Func<Stream, Task<ReviewWorkspace>> reader = Preparer.Loader.Window.WorkspaceReader;
            if (reader == null)
                return Preparer.Loader.Window.Coordinator.PrepareReviewAsync(ContentStream);
            return reader(ContentStream);
        }
    }

    private sealed class ReviewStateCapture
    {
        public MainWindow Window;
        public string StatusTitle;
        public string StatusText;
        public IBrush BackgroundBrush;
        public bool ShowPrimary;
        public bool ShowSecondary;
        public bool ShowTertiary;
        public bool ShowQuaternary;
        public Vector ScrollOffset;
        public List<Action> Callbacks;

        /// <summary>
        /// Writes the captured values back to the window. The four flags map in order to the header
        /// separator, notice text, details border and export button.
        /// </summary>
        internal void ApplyView()
        {
            Window.SelectTab(StatusTitle);
            Window.AdjustmentStatusText.Text = StatusText;
            Window.HeaderSeparatorBorder.Background = BackgroundBrush;
            Window.HeaderSeparatorBorder.IsVisible = ShowPrimary;
            Window.NoticeText.IsVisible = ShowSecondary;
            Window.DetailsBorder.IsVisible = ShowTertiary;
            Window.ExportButton.IsVisible = ShowQuaternary;
            Window.LineItemsScrollViewer.Offset = ScrollOffset;
        }

        /// <summary>
        /// Runs callbacks in list order, and an exception stops any later ones.
        /// </summary>
        internal void RunCallbacks()
        {
            foreach (Action callback in Callbacks)
                callback();
        }

        /// <summary>
        /// An entry counts as different when its key is absent from ReviewedFormValues or its value
        /// differs; it is the same only when present and equal.
        /// </summary>
        internal bool IsDifferentEntry(KeyValuePair<string, string> entry)
        {
            if (!Window.ReviewedFormValues.TryGetValue(entry.Key, out string current) ||
                current != entry.Value)
                return true;
            return false;
        }
    }

    private sealed class ControlBinder
    {
        public TextBox TextInput;
        public string TextValue;
        public CheckBox CheckInput;
        public bool? CheckedValue;
        public ComboBox ComboInput;
        public IEnumerable ComboItems;
        public object SelectedComboItem;

        internal void ApplyText() =>
            TextInput.Text = TextValue;

        internal void ApplyChecked() =>
            CheckInput.IsChecked = CheckedValue;

        /// <summary>
        /// ItemsSource is set before SelectedItem so the selection refers to the new item list.
        /// </summary>
        internal void ApplyComboBox()
        {
            ComboInput.ItemsSource = ComboItems;
            ComboInput.SelectedItem = SelectedComboItem;
        }
    }

    private sealed class ClickHandler
    {
        public ReviewSession Opener;

        /// <summary>
        /// Any click clears the session's reader window.
        /// </summary>
        internal void HandleClick(object sender, EventArgs e) =>
            Opener.SetReaderWindow(null);
    }

    /// <summary>
    /// Returns without action when busy or when no commercial access exists. A blank key shows a
    /// message and focuses the box instead of calling activation; otherwise the trimmed key is sent
    /// through RunLicenseAction.
    /// </summary>
    private async void OnActivationRequestedAsync(object sender, RoutedEventArgs e)
    {
        CommercialActivation activation = new CommercialActivation();
        activation.Owner = this;
        if (IsBusy || CommercialAccess is null)
            return;
        activation.ActivationKey = DenaryTextBox.Text?.Trim();
        if (string.IsNullOrWhiteSpace(activation.ActivationKey))
        {
            DenaryTextBlockSecond.Text = Localization.Messages.Lu();
            DenaryTextBox.Focus();
            return;
        }
        await RunLicenseAction(activation.ActivateAsync, Localization.Messages.LV(), true, false);
    }

    /// <summary>
    /// The current document is captured before the picker opens so a workspace change during the
    /// awaits can be detected.
    /// </summary>
    private async void OnAddSupportingDocumentClickedAsync(object sender, RoutedEventArgs e)
    {
        if (ReviewWorkspace is null || IsBusy)
        {
            ReferenceLabel.Text = Localization.Messages.Lv();
            return;
        }
        DocumentAnalysis document = ReviewWorkspace.Document;
        try
        {
            IReadOnlyList<IStorageFile> files = await StorageProvider.OpenFilePickerAsync(
                new FilePickerOpenOptions
                {
                    Title = Localization.Messages.LW(),
                    AllowMultiple = false,
                    FileTypeFilter = new ItemList<FilePickerFileType>(
                        new FilePickerFileType(Localization.Messages.Lw())
                        {
                            Patterns = new ItemList<string>(Localization.Messages.LX()),
                            MimeTypes = new ItemList<string>(Localization.Messages.jW())
                        })
                });
            // Cancelling the picker leaves everything unchanged.
            if (files.Count == 0)
                return;

            await using (Stream stream = await files[0].OpenReadAsync())
            using (MemoryStream content = new MemoryStream())
            {
                // The file is copied in 64 KiB chunks so the size check below runs before each
                // write.
                byte[] buffer = new byte[65536];
                int read;
                while ((read = await stream.ReadAsync(buffer)) != 0)
                {
                    // Reject the file as soon as the running total would pass the supporting
                    // document limit (16 MiB), before the chunk is written. The ArgumentException is
                    // caught below and its message shown, so nothing is added.
                    if (content.Length + read > InvoiceSupportingDocumentsValidator.MaximumDocumentBytes)
                        throw new ArgumentException(Localization.Messages.Lx());
                    await content.WriteAsync(buffer.AsMemory(0, read));
                }

                // After the awaits the workspace may be closed or replaced, so the read content is
                // discarded unless the same document is still open.
                if (ReviewWorkspace is null || !ReferenceEquals(ReviewWorkspace.Document, document))
                {
                    ReferenceLabel.Text = Localization.Messages.LY();
                    return;
                }

                // The row id comes from a new Guid formatted with a message-supplied format
                // string, and the file name doubles as the reference.
                SupportingDocumentReviewRow row = new SupportingDocumentReviewRow(
                    Guid.NewGuid().ToString(Localization.Messages.V()),
                    content.ToArray())
                {
                    Reference = files[0].Name,
                    FileName = files[0].Name,
                    Description = Path.GetFileNameWithoutExtension(files[0].Name)
                };
                // The candidate list, existing rows plus the new one, is validated as a whole
                // before the row is committed. The row joins supportingDocumentRows only when no
                // issues arise, and the built invoice is not stored here.
                Invoice invoice = reviewEditor.SetSupportingDocuments(
                    ReviewWorkspace.Invoice,
                    supportingDocumentRows.Append(row).Select(ToSupportingDocumentEdit).ToArray());
                IReadOnlyList<ValidationIssue> issues =
                    new InvoiceSupportingDocumentsValidator().Validate(invoice);
                if (issues.Count > 0)
                {
                    ShowValidationIssues(issues);
                    return;
                }
                supportingDocumentRows.Add(row);
                ReferenceLabel.Text = Localization.Messages.Ly();
            }
        }
        catch (Exception ex) when (
            ex is IOException ||
            ex is UnauthorizedAccessException ||
            ex is ArgumentException)
        {
            // Only I/O, access and argument exceptions are caught and shown; any other exception
            // escapes this async void handler.
            ReferenceLabel.Text = string.Concat(Localization.Messages.LZ(), ex.Message);
        }
    }
}
