/*
 * Gathers the review form into a snapshot of label-keyed strings and decides whether it may be
 * submitted. It also handles the window's other tasks: load errors, file selection and folder
 * opening, drag-and-drop, event wiring and switching between open review sessions.
 * CollectFormValues turns fixed fields and indexed rows into one dictionary. TryPrepareSubmission
 * checks that dictionary against FailedFormValues and ReviewedFormValues, then parses and
 * validates it. SelectItem submits the outgoing session, resets shared state such as
 * ReviewWorkspace, PdfBytes and both snapshots, and then loads the new session.
 * IsSyncingSessionSelection and IsBusy keep code-driven selection from re-entering
 * OnSelectionChanged.
 */
using System.Diagnostics;
using App.Updates;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using LANLARIO.Application;
using LANLARIO.Commercial;
using LANLARIO.Contracts;
using LANLARIO.Domain;
using LANLARIO.EInvoice;
using LANLARIO.Extraction;
using LANLARIO.Validation;
using Messages = Localization.Messages;

namespace LANLARIO.App;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Keys are the strings returned by Messages and values are raw form text. A checkbox is stored
    /// as a bool string, and an unchecked or indeterminate box becomes "False" through
    /// GetValueOrDefault. A null Text becomes an empty string, so every value is non-null.
    /// </summary>
    private IReadOnlyDictionary<string, string> CollectFormValues()
    {
        // The initializer uses the indexer, so if two Messages calls return the same string, the
        // later entry overwrites the earlier one instead of throwing. A combo box contributes its
        // ReviewChoice Code, or an empty string when nothing is selected. AllowanceTotal and
        // ChargeTotal come from the workspace rather than the form, and they are empty when there
        // is no workspace or no value.
        var values = new Dictionary<string, string>
        {
            [Messages.AutoApprove()] = AutoApproveCheckBox.IsChecked.GetValueOrDefault().ToString(),
            [Messages.SkipReview()] = SkipReviewCheckBox.IsChecked.GetValueOrDefault().ToString(),
            [Messages.LearnMapping()] = LearnMappingCheckBox.IsChecked.GetValueOrDefault().ToString(),
            [Messages.VatAmount()] = InvoiceNumberBox.Text ?? string.Empty,
            [Messages.GrossAmount()] = IssueDateBox.Text ?? string.Empty,
            [Messages.ChargeReason()] = (DocumentTypeBox.SelectedItem as ReviewChoice)?.Code ?? string.Empty,
            [Messages.InvoiceNetAmount()] = NetAmountTextBox.Text ?? string.Empty,
            [Messages.Filter()] = FilterTextBox.Text ?? string.Empty,
            [Messages.CostCenter()] = CurrencyCodeBox.Text ?? string.Empty,
            [Messages.Issues()] = IssuesItemsControl.Text ?? string.Empty,
            [Messages.Search()] = PurchaseOrderNumberBox.Text ?? string.Empty,
            [Messages.Sort()] = ProjectReferenceBox.Text ?? string.Empty,
            [Messages.SellerLegalIdentifierType()] = SellerLegalIdentifierTypeTextBox.Text ?? string.Empty,
            [Messages.Note()] = NoteTextBox.Text ?? string.Empty,
            [Messages.Account()] = AccountTextBox.Text ?? string.Empty,
            [Messages.OrderNumber()] = OrderNumberTextBox.Text ?? string.Empty,
            [Messages.DeliveryNote()] = DeliveryNoteTextBox.Text ?? string.Empty,
            [Messages.Project()] = ProjectTextBox.Text ?? string.Empty,
            [Messages.Customer()] = CustomerTextBox.Text ?? string.Empty,
            [Messages.PaymentTerms()] = PaymentTermsTextBox.Text ?? string.Empty,
            [Messages.SellerLegalIdentifier()] = SellerLegalIdentifierTextBox.Text ?? string.Empty,
            [Messages.ReceiverIntermediaryIdentification()] = ReceiverIntermediaryIdentificationToggle.IsChecked.GetValueOrDefault().ToString(),
            [Messages.SellerLegalEntityDescription()] = SellerLegalEntityDescriptionTextBox.Text ?? string.Empty,
            [Messages.SellerPostalAddress()] = SellerPostalAddressTextBox.Text ?? string.Empty,
            [Messages.SellerLegalSeat()] = SellerLegalSeatTextBox.Text ?? string.Empty,
            [Messages.ReceiverPostalAddress()] = ReceiverPostalAddressTextBox.Text ?? string.Empty,
            [Messages.ReceiverLegalIdentifierType()] = ReceiverLegalIdentifierTypeTextBox.Text ?? string.Empty,
            [Messages.ReceiverLegalIdentifier()] = ReceiverLegalIdentifierTextBox.Text ?? string.Empty,
            [Messages.ExemptionReason()] = (ExemptionReasonBox.SelectedItem as ReviewChoice)?.Code ?? string.Empty,
            [Messages.ReceiverLegalEntityDescription()] = ReceiverLegalEntityDescriptionTextBox.Text ?? string.Empty,
            [Messages.ReceiverLegalEntityRegistrationType()] = ReceiverLegalEntityRegistrationTypeTextBox.Text ?? string.Empty,
            [Messages.ReceiverLegalSeat()] = ReceiverLegalSeatTextBox.Text ?? string.Empty,
            [Messages.ReceiverContactName()] = ReceiverContactNameTextBox.Text ?? string.Empty,
            [Messages.SearchTerm()] = searchTextBox.Text ?? string.Empty,
            [Messages.ReceiverContactTelephone()] = ReceiverContactTelephoneTextBox.Text ?? string.Empty,
            [Messages.ReceiverContactEmail()] = ReceiverContactEmailTextBox.Text ?? string.Empty,
            [Messages.ReceiverElectronicAddressIdentifierType()] = ReceiverElectronicAddressIdentifierTypeTextBox.Text ?? string.Empty,
            [Messages.ReceiverElectronicAddressIdentifier()] = ReceiverElectronicAddressIdentifierTextBox.Text ?? string.Empty,
            [Messages.ReceiverTaxRegistrationRole()] = ReceiverTaxRegistrationRoleTextBox.Text ?? string.Empty,
            [Messages.ReceiverTaxRegisteredIn()] = ReceiverTaxRegisteredInTextBox.Text ?? string.Empty,
            [Messages.ReceiverTaxName()] = ReceiverTaxNameTextBox.Text ?? string.Empty,
            [Messages.ReceiverTaxCompanyId()] = ReceiverTaxCompanyIdTextBox.Text ?? string.Empty,
            [Messages.ReceiverTaxRegionalCode()] = ReceiverTaxRegionalCodeTextBox.Text ?? string.Empty,
            [Messages.ReceiverTaxPostalAddress()] = ReceiverTaxPostalAddressTextBox.Text ?? string.Empty,
            [Messages.TransactionTypes()] = TransactionTypesTextBox.Text ?? string.Empty,
            [Messages.OmissionIdentifier()] = OmissionIdentifierTextBox.Text ?? string.Empty,
            [Messages.TaxRegimeCodes()] = TaxRegimeCodesTextBox.Text ?? string.Empty,
            [Messages.InvoiceType()] = InvoiceTypeTextBox.Text ?? string.Empty,
            [Messages.FilterTerm()] = BuyerNameBox.Text ?? string.Empty,
            [Messages.SellerOrderReferenceEnabled()] = SellerOrderReferenceToggle.IsChecked.GetValueOrDefault().ToString(),
            [Messages.SellerOrderReference()] = SellerOrderReferenceTextBox.Text ?? string.Empty,
            [Messages.OriginatorDocumentReference()] = OriginatorDocumentReferenceTextBox.Text ?? string.Empty,
            [Messages.ContractReferenceId()] = ContractReferenceIdTextBox.Text ?? string.Empty,
            [Messages.ContractReferenceDate()] = ContractReferenceDateTextBox.Text ?? string.Empty,
            [Messages.DeliveryDate()] = DeliveryDateTextBox.Text ?? string.Empty,
            [Messages.ServicePeriodStart()] = ServicePeriodStartTextBox.Text ?? string.Empty,
            [Messages.ServicePeriodEnd()] = ServicePeriodEndTextBox.Text ?? string.Empty,
            [Messages.PaymentMeansCode()] = PaymentMeansCodeTextBox.Text ?? string.Empty,
            [Messages.AllowanceTotal()] = (ReviewWorkspace is null ? string.Empty : FormatPlainDecimal(ReviewWorkspace.Invoice.Totals.AllowanceTotal)),
            [Messages.ChargeTotal()] = (ReviewWorkspace is null ? string.Empty : FormatPlainDecimal(ReviewWorkspace.Invoice.Totals.ChargeTotal)),
            [Messages.NetAmount()] = TotalNetAmountTextBox.Text ?? string.Empty,
            [Messages.TotalTaxAmount()] = TotalTaxAmountTextBox.Text ?? string.Empty,
            [Messages.TotalGrossAmount()] = TotalGrossAmountTextBox.Text ?? string.Empty,
            [Messages.PayableAmount()] = PayableAmountTextBox.Text ?? string.Empty
        };
        // Adjustment keys are 1-based. The row at index 0 gets AdjustmentPrefix + "1" + Separator,
        // and each of its eight properties is stored under that prefix plus a field label.
        for (var index = 0; index < adjustmentRows.Count; index++)
        {
            var row = adjustmentRows[index];
            var prefix = $"{Messages.AdjustmentPrefix()}{index + 1}{Messages.Separator()}";
            values[prefix + Messages.CorrectionType()] = row.Kind; values[prefix + Messages.Amount()] = row.Amount; values[prefix + Messages.Justification()] = row.Reason; values[prefix + Messages.ReasonCode()] = row.ReasonCode; values[prefix + Messages.VatCategory()] = row.VatCategory; values[prefix + Messages.Rate()] = row.VatRate; values[prefix + Messages.Base()] = row.BaseAmount; values[prefix + Messages.Percent()] = row.Percentage;
        }
        // Referenced invoices are also numbered from 1, with one number entry and one date entry
        // per row.
        for (var index = 0; index < precedingInvoiceRows.Count; index++) { values[$"{Messages.ReferencedInvoice()}{index + 1}{Messages.Number()}"] = precedingInvoiceRows[index].Number; values[$"{Messages.ReferencedInvoice()}{index + 1}{Messages.Date()}"] = precedingInvoiceRows[index].IssueDate; }
        // Line keys use the row's DisplayNumber rather than its list position. Two rows with the
        // same DisplayNumber would therefore overwrite each other's entries.
        foreach (var row in invoiceLineRows)
        {
            var prefix = $"{Messages.Line()}{row.DisplayNumber}{Messages.Separator()}";
            values[prefix + Messages.Description()] = row.Description; values[prefix + Messages.Quantity()] = row.Quantity; values[prefix + Messages.Unit()] = row.UnitCode; values[prefix + Messages.UnitPrice()] = row.UnitPrice; values[prefix + Messages.PriceQuantity()] = row.PriceBaseQuantity; values[prefix + Messages.Discount()] = row.Discount; values[prefix + Messages.DiscountBasis()] = row.DiscountReason; values[prefix + Messages.Charge] = row.Charge; values[prefix + Messages.ChargeBasis()] = row.ChargeReason; values[prefix + Messages.NetAmount()] = row.NetAmount; values[prefix + Messages.LineRate()] = row.VatRate; values[prefix + Messages.LineVatCategory()] = row.VatCategory;
        }
        // Exemption entries are keyed by the row's Label, so rows that share a label collapse into
        // one pair.
        foreach (var row in taxExemptionRows) { values[row.Label + Messages.ExemptionJustification()] = row.Reason; values[row.Label + Messages.ExemptionCode()] = row.ReasonCode; }
        // This runs last, so it can add to or overwrite anything collected above.
        WriteReviewToDictionary(values);
        return values;
    }
    /// <summary>
    /// Steps run in a fixed order: check that state exists, check for an unchanged retry, clear the
    /// failure state, parse every key, then check error-level issues. Each failing step reports its
    /// problem, either in ReferenceLabel or through ReportValidationIssues, and returns false.
    /// </summary>
    private bool TryPrepareSubmission()
    {
        // Without a workspace or a reviewed snapshot there is nothing to parse against or
        // validate.
        if (ReviewWorkspace is null || ReviewedFormValues == null) { ReferenceLabel.Text = Messages.ResolveValidationIssuesBeforeSaving(); return false; }
        // If the form matches the values that last failed, with the same count and every key
        // present with an ordinally equal value, the stored failure text is shown again and
        // nothing is re-run. For example, a failed 70-entry form that the user has not touched
        // passes both checks and returns false at once.
        var edited = CollectFormValues(); var original = FailedFormValues; if (original != null && edited.Count == original.Count && edited.All(pair => original.TryGetValue(pair.Key, out var value) && string.Equals(pair.Value, value, StringComparison.Ordinal))) { ReferenceLabel.Text = FailedStatusText; return false; }
        // Once the form differs from the failed snapshot, that snapshot and its message no longer
        // apply.
        FailedFormValues = null;

        FailedStatusText = null;
        // The union also checks keys that only ReviewedFormValues knows about, so a field the form no
        // longer produces is still run through TryParseValue.
        var validationErrors = edited.Keys.Union(ReviewedFormValues.Keys).Where(key => !TryParseValue(key, edited, out _)).ToArray();
        // Each failing key is shown by its BuildReviewItemDisplayName, one per line, after the
        // InvalidValueIn prefix.
        if (validationErrors.Length > 0) { ReferenceLabel.Text = Messages.InvalidValueIn() + string.Join(Environment.NewLine, validationErrors.Select(BuildReviewItemDisplayName)); return false; }
        // Only Error-severity issues block submission; issues of any other severity let it return
        // true.
        var exportIssues = CollectValidationIssues(ReviewWorkspace).Where(issue => issue.Severity == ValidationSeverity.Error).ToArray();
        if (exportIssues.Length > 0) { ReportValidationIssues(exportIssues); return false; }
        return true;
    }
    /// <summary>
    /// Copies the workspace's business issues into a new list, adds one issue per line whose unit
    /// code does not survive a display/normalize round trip, optionally adds preflight results,
    /// then removes duplicates.
    /// </summary>
    private IReadOnlyList<ValidationIssue> CollectValidationIssues(ReviewWorkspace workspace)
    {
        var issues = workspace.BusinessIssues.ToList();
        for (var index = 0; index < workspace.Invoice.Lines.Count; index++)
        {
            var unit = workspace.Invoice.Lines[index].UnitCode;
            // The field name counts lines from 1 while the message uses the 0-based index. For the
            // line at index 2, the field is Line + "3" + UnitFieldSuffix and the message carries
            // "2".
            if (unit.HasValue && UnitCodeNormalizer.Normalize(UnitCodeNormalizer.Display(unit.Value)) is null) issues.Add(new ValidationIssue(Messages.InvoiceUnitCode(), $"{Messages.Line()}{index + 1}{Messages.UnitFieldSuffix()}", ValidationSeverity.Error, $"{Messages.LineIndexPrefix()}{index}{Messages.UnitCodeNotInCodeList()}"));
        }
        // The preflight runs only while AutoApproveCheckBox is checked. The SkipReview and
        // LearnMapping checkbox states are passed as its two flags.
        if (AutoApproveCheckBox.IsChecked == true) issues.AddRange(new FederalInvoicePreflightValidator().Validate(workspace.Invoice, SkipReviewCheckBox.IsChecked == true, LearnMappingCheckBox.IsChecked == true));
        // DistinctBy keeps the first issue for each (Code, Field) pair. Because business issues
        // are added first, they win over a unit or preflight issue with the same pair.
        return issues.DistinctBy(issue => (issue.Code, issue.Field)).ToArray();
    }
    private void ReportValidationIssues(IReadOnlyList<ValidationIssue> issues) => ShowValidationIssues(issues);
    /// <summary>
    /// Puts the window into a no-document state and shows the message in PageLabel. Clearing
    /// ReviewedFormValues makes TryPrepareSubmission refuse until a review is populated again.
    /// </summary>
    private void ShowLoadError(string message)
    {
        ClearSnapshot();
        DiagnosticsText = null;
        DueDateTextBox.Text = string.Empty;
        DueDateLabel.Text = string.Empty;
        ActionButton.IsEnabled = false;
        ExportProgressBar.IsVisible = true;
        PageLabel.Text = message;
        TaxLabel.Text = Messages.SaveCaption();
        ReferenceLabel.Text = Messages.NothingToSave();
        CurrencyLabel.Text = Messages.NoSourceDocument();
        AmountTextBox.Text = string.Empty;
        ReviewedFormValues = null;
    }
    /// <summary>
    /// Any state not listed falls back to the enum member's name.
    /// </summary>
    private static string DescribeLicenseState(LicenseState state) => state switch { LicenseState.NotRequired => Messages.LicenseNotRequired(), LicenseState.TrialAvailable => Messages.LicenseTrialAvailable(), LicenseState.Active => Messages.LicenseActive(), LicenseState.Expired => Messages.LicenseExpired(), LicenseState.RequiresActivation => Messages.LicenseRequiresActivation(), LicenseState.Blocked => Messages.LicenseBlocked(), _ => state.ToString() };
    /// <summary>
    /// An assembly without a version shows VersionUnknown instead.
    /// </summary>
    private static string GetAppVersion() => typeof(MainWindow).Assembly.GetName().Version?.ToString() ?? Messages.VersionUnknown();
    /// <summary>
    /// Replaces every character that Path.GetInvalidFileNameChars reports with '_' and then trims
    /// the result. A missing sender name or a blank result falls back to NotAvailable before the
    /// suffix is added. For example, "A/B " becomes "A_B" + suffix.
    /// </summary>
    private static string BuildSafeFileName(DetectedField<string> senderName, string suffix)
    {
        string rawName = (senderName.HasValue ? senderName.Value : Messages.NotAvailable());
        HashSet<char> invalidFileNameChars = Path.GetInvalidFileNameChars().ToHashSet();
        string sanitizedName = new string(rawName.Select((char character) => (!invalidFileNameChars.Contains(character)) ? character : '_').ToArray()).Trim();
        return ((!string.IsNullOrWhiteSpace(sanitizedName)) ? sanitizedName : Messages.NotAvailable()) + suffix;
    }
    private static void DeleteDirectoryIfExists(string path)
    {
        // Deletes recursively. IO and access-denied failures are caught and ignored, so the caller
        // continues even if the directory remains.
        try { if (Directory.Exists(path)) Directory.Delete(path, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
    private static string FormatText(DetectedField<string> field) => field.HasValue ? field.Value : string.Empty;
    /// <summary>
    /// Returns the invoice date only when it is present, no delivery date or service-period value
    /// is present, none of those three is Rejected, and the business issues include
    /// InvoiceSaleDate. In every other case it returns null.
    /// </summary>
    private static DateOnly? GetInvoiceDateIfValid(ReviewWorkspace workspace)
    {
        InvoiceHeader header = workspace.Invoice.Header;
        if (!header.InvoiceDate.HasValue || header.DeliveryDate.HasValue || header.ServicePeriodStart.HasValue || header.ServicePeriodEnd.HasValue || header.DeliveryDate.Status == FieldStatus.Rejected || header.ServicePeriodStart.Status == FieldStatus.Rejected || header.ServicePeriodEnd.Status == FieldStatus.Rejected || !workspace.BusinessIssues.Any(issue => issue.Code == ValidationCodes.InvoiceSaleDate)) return null;
        return header.InvoiceDate.Value;
    }
    /// <summary>
    /// Both formatters use displayCulture and return an empty string for a missing value. They
    /// differ only in format string, AmountFormat here and PlainDecimalFormat below.
    /// </summary>
    private static string FormatAmount(DetectedField<decimal> field) => field.HasValue ? field.Value.ToString(Messages.AmountFormat(), displayCulture) : string.Empty;
    private static string FormatPlainDecimal(DetectedField<decimal> field) => field.HasValue ? field.Value.ToString(Messages.PlainDecimalFormat(), displayCulture) : string.Empty;
    private static bool TryParseAmount(string? text, out decimal value) => ReviewNumberParser.TryParse(text, out value);
    /// <summary>
    /// The text must match one of the three formats exactly under displayCulture.
    /// DateTimeStyles.None means surrounding whitespace makes parsing fail.
    /// </summary>
    private static bool TryParseDate(string? text, out DateOnly value) => DateOnly.TryParseExact(text, new[] { Messages.IsoDateFormat(), Messages.DefaultDateFormat(), Messages.DotDateFormat() }, displayCulture, global::System.Globalization.DateTimeStyles.None, out value);
    private void SelectInputFile(string displayName, string path)
    {
        // Stores the absolute path first, because OpenContainingFolder and OnDialogClosed read
        // SavedFilePath later.
        SavedFilePath = Path.GetFullPath(path); DenaryTextBlockFourth.Text = displayName + Messages.FileSelectedSuffix(); DenaryTextBoxThird.Text = SavedFilePath; FileMenuItem.IsEnabled = true; ShowReadyState();
    }
    /// <summary>
    /// While the DenaryBorder overlay is visible, the main grid and menu are disabled, and focus
    /// goes to the overlay's button.
    /// </summary>
    private void ShowReadyState() { DenaryTextBlockFifth.IsVisible = false; MainGrid.IsEnabled = false; MainMenu.IsEnabled = false; DenaryBorder.IsVisible = true; DenaryButtonEleventh.Focus(); }
    /// <summary>
    /// Re-shows the overlay only when a file has been chosen and no work is running.
    /// </summary>
    private void OnDialogClosed(object? sender, RoutedEventArgs e) { if (SavedFilePath != null && !IsBusy) ShowReadyState(); }
    /// <summary>
    /// MainGrid is re-enabled only when nothing is busy and SecondaryBorder is hidden, matching the
    /// drop condition in OnDragOver.
    /// </summary>
    private void ReturnToFileSelection(object? sender, RoutedEventArgs e) { DenaryBorder.IsVisible = false; MainMenu.IsEnabled = true; MainGrid.IsEnabled = !IsBusy && !SecondaryBorder.IsVisible; MainMenu.Focus(); }
    /// <summary>
    /// Escape acts as the return button and is marked handled so it goes no further.
    /// </summary>
    private void OnKeyDownReturn(object? sender, KeyEventArgs e) { if (e.Key == Key.Escape) { ReturnToFileSelection(sender, e); e.Handled = true; } }
    /// <summary>
    /// Launches the explorer executable from the Windows folder with the directory as a separate
    /// argument, through processStartHandler. A missing directory is raised as
    /// DirectoryNotFoundException, an IOException, so it ends in the same error message as a failed
    /// launch.
    /// </summary>
    private void OpenContainingFolder(object? sender, RoutedEventArgs e)
    {
        if (SavedFilePath == null) return;
        string reviewDirectory = Path.GetDirectoryName(SavedFilePath);
        try
        {
            if (!Directory.Exists(reviewDirectory)) throw new DirectoryNotFoundException();
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), Messages.ExplorerExecutable())) { UseShellExecute = false };
            startInfo.ArgumentList.Add(reviewDirectory);
            processStartHandler(startInfo);
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.ComponentModel.Win32Exception || ex is InvalidOperationException)
        {
            DenaryTextBlockFifth.Text = Messages.OpenFolderFailed();
            DenaryTextBlockFifth.IsVisible = true;
        }
    }
    /// <summary>
    /// Diagnostics are built only once and reused. SelectItem resets DiagnosticsText from the session's
    /// stored diagnostics.
    /// </summary>
    private void ShowImportDiagnostics(ReviewWorkspace workspace) { DiagnosticsText ??= ImportDiagnostics.Create(workspace, GetAppVersion()); DueDateTextBox.Text = DiagnosticsText; ActionButton.IsEnabled = true; }
    /// <summary>
    /// Lets code in the same assembly replace the delegate that opens a workspace from a stream.
    /// </summary>
    internal Func<Stream, Task<ReviewWorkspace>> WorkspaceReader
    {
        get => OpenWorkspaceFunc;
        set => OpenWorkspaceFunc = value;
    }
    /// <summary>
    /// Lets code in the same assembly replace the delegate that reads a document from a name and
    /// its bytes.
    /// </summary>
    internal Func<string, byte[], Task<DocumentResult>> DocumentReader
    {
        get => documentReader;
        set => documentReader = value;
    }
    /// <summary>
    /// Only records the request: it sets ImportCancelRequested, disables ApproveButton and shows
    /// CancellationRequested.
    /// </summary>
    private void OnCancelRequested(object? sender, RoutedEventArgs e) { ImportCancelRequested = true; ApproveButton.IsEnabled = false; FooterText.Text = Messages.CancellationRequested(); }
    private void WireUpEvents()
    {
        // Columns 0 and 2 of PreviewGrid follow the widths of ContentGrid's matching columns, so
        // both grids stay aligned when those columns change.
        foreach (int column in new[] { 0, 2 })
        {
            PreviewGrid.ColumnDefinitions[column].Bind(ColumnDefinition.WidthProperty, ContentGrid.ColumnDefinitions[column].GetObservable(ColumnDefinition.WidthProperty));
        }
        ProfileComboBox.ItemsSource = openDocuments;
        IssuesBorder.AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        IssuesBorder.AddHandler(DragDrop.DragLeaveEvent, OnDragLeave, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        IssuesBorder.AddHandler(DragDrop.DropEvent, OnFileDropped, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        Closed += CloseDocuments;
        // InitializeWindow waits until the window has opened.
        Opened += (_, _) => InitializeWindow();
        // The lambda discards whatever DownloadUpdateAsync returns, so completion and failures are
        // not observed here.
        QuinaryButton.Click += (_, _) => DownloadUpdateAsync();
        DenaryButtonEighth.Click += (_, _) => LoadProfiles();
        // The tab pages and their buttons carry the same tags, in the same order.
        string[] tabs = [Messages.ReviewTab(), Messages.LineItemsTab(), Messages.AdditionalDetailsTab()];
        // Both panels need at least three children, because page i and button i receive the same
        // tag.
        for (var index = 0; index < tabs.Length; index++)
            LineItemsStackPanel.Children[index].Tag = TagsWrapPanel.Children[index].Tag = tabs[index];
        // The review fields' names end with the review suffix that SubmitReview and ResetWorkspace
        // look for. A styled control keeps its name, so the pages leave the tree while they are named.
        var pages = LineItemsStackPanel.Children.ToArray();
        LineItemsStackPanel.Children.Clear();
        // Only named TextBox, CheckBox and ComboBox controls are renamed; unnamed controls and
        // other types keep their names.
        foreach (var field in pages.SelectMany(page => page.GetLogicalDescendants()).OfType<Control>().Where(control => control is TextBox or CheckBox or ComboBox && control.Name is not null))
            field.Name += Messages.ReviewFieldSuffix();
        LineItemsStackPanel.Children.AddRange(pages);
    }
    /// <summary>
    /// Matches either extension case-insensitively, so "scan.PDF" is accepted.
    /// </summary>
    internal static bool IsSupportedFileExtension(string path) => Path.GetExtension(path).Equals(Messages.PdfExtension(), StringComparison.OrdinalIgnoreCase) || Path.GetExtension(path).Equals(Messages.XmlExtension(), StringComparison.OrdinalIgnoreCase);
    private void OnDragOver(object? sender, DragEventArgs e)
    {
        // A drop is allowed only when no work is running, SecondaryBorder is hidden, and at least
        // one dropped item is a file with a supported extension. Data with no files gives false.
        bool canDrop = !IsBusy && !SecondaryBorder.IsVisible && (e.DataTransfer.TryGetFiles()?.OfType<IStorageFile>().Any(file => IsSupportedFileExtension(file.Name)) ?? false);
        e.DragEffects = canDrop ? DragDropEffects.Copy : DragDropEffects.None;
        // The border colour shows whether a drop would be accepted.
        IssuesBorder.BorderBrush = Brush.Parse(canDrop ? Messages.DropAllowedBrush() : Messages.DropIdleBrush());
        e.Handled = true;
    }
    private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // IsSyncingSessionSelection guards against re-entry, because setting SelectedItem in code raises this event
        // again. While busy, the selection is put back on the current session.
        if (IsSyncingSessionSelection) return;
        if (IsBusy)
        {
            IsSyncingSessionSelection = true;
            ProfileComboBox.SelectedItem = CurrentSession;
            IsSyncingSessionSelection = false;
            return;
        }
        // Selections that are not a ReviewSession are ignored.
        if (ProfileComboBox.SelectedItem is ReviewSession session) SelectItem(session);
    }
    private void SelectItem(ReviewSession session)
    {
        // Re-selecting the current session is a no-op, so it neither submits nor resets the form.
        if (ReferenceEquals(session, CurrentSession)) return;
        // SubmitReview runs while CurrentSession is still the outgoing session, so that session's
        // edits are handled before any state is replaced.
        SubmitReview();
        ClearSnapshot();
        ResetPagePreview();
        CurrentSession = session;
        // The guard makes the SelectionChanged event raised by this assignment return early in
        // OnSelectionChanged.
        IsSyncingSessionSelection = true;
        ProfileComboBox.SelectedItem = session;
        IsSyncingSessionSelection = false;
        ActionStackPanel.IsVisible = false;
        RejectButton.IsEnabled = true;
        ReviewWorkspace = session.GetWorkspace();
        PdfBytes = session.GetPdfBytes();
        // Clearing both snapshots stops TryPrepareSubmission from comparing against the previous
        // session's values.
        ReviewedFormValues = null;
        FailedFormValues = null;
        FailedStatusText = null;
        // Taken from the session's stored status, so ShowImportDiagnostics reuses it through ??=
        // and only builds new text when this is null.
        DiagnosticsText = session.GetReviewStatus()?.Diagnostics;
        ClearErrorHighlights();
        ResetProfileBanner();
        SelectTab(Messages.ReviewTab());
        LineItemsScrollViewer.Offset = default(Vector);
        DueDateLabel.Text = Messages.NoDiagnostics();
        // Resetting these boxes turns the federal preflight in CollectValidationIssues off for the
        // new session.
        AutoApproveCheckBox.IsChecked = false;
        SkipReviewCheckBox.IsChecked = false;
        LearnMappingCheckBox.IsChecked = false;
        // A session with a workspace shows the review content; otherwise the action and status
        // borders are shown instead.
        ContentGrid.IsVisible = session.GetWorkspace() is not null;
        ActionBorder.IsVisible = session.GetWorkspace() is null;
        StatusBorder.IsVisible = session.GetWorkspace() is null;
        ReviewWorkspace workspace = session.GetWorkspace();
        if (workspace is not null)
        {
            PopulateReview(workspace, session.Name);
            ReviewSnapshot snapshot = session.GetReviewStatus();
            // Saved review state is applied after PopulateReview, so it takes precedence over the
            // freshly populated values.
            if (snapshot is not null) ApplyReviewState(snapshot);
            byte[] pdfBytes = PdfBytes;
            // The first page, index 0, is rendered only when PDF bytes exist and
            // isAutoValidationEnabled is set.
            if (pdfBytes != null && isAutoValidationEnabled) RenderPreviewPageAsync(pdfBytes, 0);
        }
        else
        {
            // A session without a workspace shows only whether an e-invoice was detected, plus its
            // text or status message.
            TotalLabel.Text = session.GetEInvoice() is null ? Messages.NotAnEInvoice() : Messages.EInvoiceDetected();
            DateLabel.Text = session.Name;
            VendorLabel.Text = session.GetEInvoice() is null ? session.GetStatusMessage() : Messages.EInvoiceStatus();
            VendorTextBox.Text = session.GetEInvoice()?.DisplayText ?? Messages.NoEInvoiceText();
            NextPageButton.IsVisible = session.GetEInvoice() is not null;
        }
    }
}
