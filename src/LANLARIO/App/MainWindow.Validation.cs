/*
 * Writes the edited review form back into the invoice and validates it again. RunValidation
 * applies only changed fields through reviewEditor, then the line rows, adjustments, preceding
 * invoices, exemptions and ApplyReviewToInvoice. It then revalidates, collecting parse issues and
 * business issues into one list. With a report callback it only hands that list back; otherwise it
 * stores the new workspace and shows the issues. TryParseValue checks stored values with the same
 * date and amount keys. ContentBuilder gives item templates their window, and FileAccessor sends
 * every write through AtomicFileWriter.
 */
using App.Updates;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using LANLARIO.Application;
using LANLARIO.Domain;
using LANLARIO.Extraction;
using LANLARIO.Pdf;
using Messages = Localization.Messages;

namespace LANLARIO.App;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Line issues are shown on the line-items tab.
    /// </summary>
    private static readonly string invoiceTabGroup = Messages.LineItemsTab();

    /// <summary>
    /// App.Initialize gives this style class a red border.
    /// </summary>
    private static string ValidationError => Messages.ErrorClass();

    /// <summary>
    /// App.Initialize gives this style class an orange border.
    /// </summary>
    private static string Modified => Messages.HighlightClass();

    /// <summary>
    /// The list the picker options are built from.
    /// </summary>
    private sealed class ItemList<T>(params T[] items) : List<T>(items);

    /// <summary>
    /// The key itself names a review item.
    /// </summary>
    private static string BuildReviewItemDisplayName(string key) => key;

    private void OnCreateClicked(object? sender, RoutedEventArgs e) => CreateAsync();

    /// <summary>
    /// An XML file is an e-invoice; a PDF with an embedded XML file carries one. Any other PDF is
    /// left to the coordinator to analyse.
    /// </summary>
    private static DocumentResult ReadDocument(string fileName, byte[] content)
    {
        // The comparison ignores case, so "invoice.XML" counts as an e-invoice, and its bytes are
        // passed on unchanged.
        if (Path.GetExtension(fileName).Equals(Messages.XmlExtension(), StringComparison.OrdinalIgnoreCase))
            return new DocumentResult(content, null);
        // Only the first embedded file is used; with none, Content is null and the PDF goes to the
        // coordinator.
        var attachment = PdfInvoiceAttachments.Read(content).FirstOrDefault();
        return new DocumentResult(attachment?.Content, null);
    }

    /// <summary>
    /// Report mode: issues go to the callback, and neither ReviewWorkspace nor the shown issues
    /// change.
    /// </summary>
    private void ValidateReview(Action<IReadOnlyList<ValidationIssue>> report) => RunValidation(report);

    /// <summary>
    /// Applies the edited form to the invoice, validates it again and shows the issues, or hands
    /// them to report. Only fields whose text changed since the form was filled are written back.
    /// </summary>
    private bool RunValidation(Action<IReadOnlyList<ValidationIssue>>? report)
    {
        // Without a loaded review there is nothing to write back, so the hint is shown and false
        // is returned with no issues.
        if (ReviewWorkspace is null || ReviewedFormValues is null)
        {
            ReferenceLabel.Text = Messages.SelectDocumentFirst();
            return false;
        }
        var edited = CollectFormValues();
        var changed = new ChangedFieldFilter { EditedValues = edited, Window = this };
        var issues = new List<ValidationIssue>();
        // The factory adds parse failures to the same list the validation issues join later, so
        // both are reported together.
        var factory = new AdjustmentEditFactory { issues = issues };
        decimal? Number(string text, string label) => factory.ParseNullableDecimal(text, label);
        DateOnly? Date(string? text, string label)
        {
            // A blank date is not an error; it yields null without an issue.
            if (string.IsNullOrWhiteSpace(text)) return null;
            if (TryParseDate(text, out var date)) return date;
            factory.AddIssue(label, label + Messages.InvalidSuffix());
            return null;
        }
        // True when at least one key changed. Grouped fields share one setter, so a change to any
        // of them rewrites all of them from their current boxes.
        bool Any(params string[] keys) => keys.Any(changed.IsChangedKey);
        string Text(TextBox box) => box.Text ?? string.Empty;

        // Each reviewEditor call returns the updated invoice, and the next step builds on it, so
        // the setters layer in this order.
        var invoice = ReviewWorkspace.Invoice;
        if (Any(Messages.VatAmount())) invoice = reviewEditor.SetInvoiceNumber(invoice, Text(InvoiceNumberBox));
        // The setter runs only on a parsed date, so a blank or invalid entry leaves the stored
        // invoice date as it was.
        if (Any(Messages.GrossAmount()) && Date(IssueDateBox.Text, Messages.GrossAmount()) is { } invoiceDate) invoice = reviewEditor.SetInvoiceDate(invoice, invoiceDate);
        if (Any(Messages.CostCenter())) invoice = reviewEditor.SetCurrency(invoice, Text(CurrencyCodeBox));
        if (Any(Messages.ChargeReason()) && Enum.TryParse<InvoiceType>((DocumentTypeBox.SelectedItem as ReviewChoice)?.Code, out var type)) invoice = reviewEditor.SetDocumentType(invoice, type);
        if (Any(Messages.InvoiceNetAmount())) invoice = reviewEditor.SetDocumentNote(invoice, Text(NetAmountTextBox));
        if (Any(Messages.Filter())) invoice = reviewEditor.SetContract(invoice, Text(FilterTextBox));
        if (Any(Messages.Issues())) invoice = reviewEditor.SetBuyerReference(invoice, Text(IssuesItemsControl));
        if (Any(Messages.Search())) invoice = reviewEditor.SetPurchaseOrder(invoice, Text(PurchaseOrderNumberBox));
        if (Any(Messages.Sort())) invoice = reviewEditor.SetProject(invoice, Text(ProjectReferenceBox));
        if (Any(Messages.OriginatorDocumentReference())) invoice = reviewEditor.SetProjectName(invoice, Text(ProjectNameText));
        // All three dates are passed together; a blank or invalid one is passed as null.
        if (Any(Messages.Note(), Messages.Customer(), Messages.PaymentTerms()))
            invoice = reviewEditor.SetServiceDates(invoice, Date(NoteTextBox.Text, Messages.Note()), Date(CustomerTextBox.Text, Messages.Customer()), Date(PaymentTermsTextBox.Text, Messages.PaymentTerms()));
        if (Any(Messages.Account(), Messages.OrderNumber(), Messages.DeliveryNote(), Messages.Project()))
            invoice = reviewEditor.SetDeliveryAddress(invoice, Text(OrderNumberTextBox), Text(DeliveryNoteTextBox), Text(ProjectTextBox), Text(AccountTextBox));
        if (Any(Messages.SellerLegalEntityDescription())) invoice = reviewEditor.SetSellerName(invoice, Text(SellerNameText));
        if (Any(Messages.SellerPostalAddress(), Messages.SellerLegalIdentifierType(), Messages.SellerLegalSeat(), Messages.ReceiverTaxRegionalCode()))
            invoice = reviewEditor.SetSellerAddress(invoice, Text(SellerStreetText), Text(SellerPostalCodeText), Text(SellerCityText), Text(SellerCountryText));
        // The second argument is true here and false at the buyer's call further down; the
        // checkbox state is the third.
        if (Any(Messages.SellerOrderReferenceEnabled())) invoice = reviewEditor.SetLargeCustomerAddress(invoice, true, SellerLargeAddressCheckBox.IsChecked == true);
        if (Any(Messages.ReceiverTaxRegistrationRole())) invoice = reviewEditor.SetSellerVatId(invoice, Text(SellerVatIdText));
        if (Any(Messages.ReceiverTaxName())) invoice = reviewEditor.SetSellerTaxNumber(invoice, Text(SellerTaxNumberText));
        if (Any(Messages.SearchTerm())) invoice = reviewEditor.SetSellerIdentifier(invoice, Text(searchTextBox));
        if (Any(Messages.SellerLegalIdentifier())) invoice = reviewEditor.SetSellerLegalRegistrationIdentifier(invoice, Text(SellerLegalRegistrationText));
        if (Any(Messages.TransactionTypes(), Messages.ReceiverContactName(), Messages.ReceiverContactEmail(), Messages.ReceiverContactTelephone()))
            invoice = reviewEditor.SetSellerElectronicContact(invoice, Text(SellerAddressText), Text(SellerContactText), Text(SellerEmailText), Text(SellerPhoneText));
        if (Any(Messages.OmissionIdentifier())) invoice = reviewEditor.SetSellerElectronicAddressScheme(invoice, Text(SellerAddressSchemeText));
        if (Any(Messages.FilterTerm())) invoice = reviewEditor.SetBuyerName(invoice, Text(BuyerNameBox));
        if (Any(Messages.ReceiverPostalAddress(), Messages.ReceiverTaxPostalAddress(), Messages.ReceiverLegalSeat(), Messages.ReceiverTaxRegisteredIn()))
            invoice = reviewEditor.SetBuyerAddress(invoice, Text(BuyerStreetText), Text(BuyerPostalCodeText), Text(BuyerCityText), Text(BuyerCountryText));
        if (Any(Messages.ReceiverIntermediaryIdentification())) invoice = reviewEditor.SetLargeCustomerAddress(invoice, false, BuyerLargeAddressCheckBox.IsChecked == true);
        if (Any(Messages.ReceiverTaxCompanyId())) invoice = reviewEditor.SetBuyerVatId(invoice, Text(BuyerVatIdText));
        if (Any(Messages.ReceiverLegalIdentifierType())) invoice = reviewEditor.SetBuyerIdentifier(invoice, Text(BuyerIdentifierText));
        if (Any(Messages.ReceiverLegalIdentifier())) invoice = reviewEditor.SetBuyerLegalRegistrationIdentifier(invoice, Text(BuyerLegalRegistrationText));
        if (Any(Messages.ReceiverElectronicAddressIdentifier())) invoice = reviewEditor.SetBuyerElectronicAddress(invoice, Text(BuyerAddressText));
        if (Any(Messages.ReceiverElectronicAddressIdentifierType())) invoice = reviewEditor.SetBuyerElectronicAddressScheme(invoice, Text(BuyerAddressSchemeText));
        if (Any(Messages.ExemptionReason(), Messages.ContractReferenceId(), Messages.InvoiceType(), Messages.SellerOrderReference()))
            invoice = reviewEditor.SetPaymentMeans(invoice, (ExemptionReasonBox.SelectedItem as ReviewChoice)?.Code ?? string.Empty, Text(PaymentMandateText), Text(CreditorIdentifierText), Text(PaymentDebtorIbanText));
        if (Any(Messages.PaymentMeansCode())) invoice = reviewEditor.SetPaymentIban(invoice, Text(PaymentIbanText));
        if (Any(Messages.ReceiverLegalEntityRegistrationType(), Messages.ReceiverLegalEntityDescription(), Messages.TaxRegimeCodes()))
            invoice = reviewEditor.SetPaymentDetails(invoice, Text(PaymentBicText), Text(PaymentAccountText), Text(PaymentReferenceText));
        if (Any(Messages.DeliveryDate(), Messages.ContractReferenceDate()))
            invoice = reviewEditor.SetPaymentTerms(invoice, Text(PaymentTermsText), Date(PaymentDueText.Text, Messages.ContractReferenceDate()));
        // The totals are written only when all four parse to values. The && chain stops at the
        // first null, so with net "100" and tax blank, nothing is set and the last two boxes are
        // never parsed.
        if (Any(Messages.NetAmount(), Messages.TotalTaxAmount(), Messages.TotalGrossAmount(), Messages.PayableAmount())
            && Number(Text(TaxExclusiveText), Messages.NetAmount()) is { } taxExclusive && Number(Text(TaxAmountText), Messages.TotalTaxAmount()) is { } tax
            && Number(Text(TaxInclusiveText), Messages.TotalGrossAmount()) is { } taxInclusive && Number(Text(PayableAmountText), Messages.PayableAmount()) is { } payable)
            invoice = reviewEditor.SetTotals(invoice, taxExclusive, tax, taxInclusive, payable);
        // Unlike the totals, these two amounts are passed even when null.
        if (Any(Messages.ServicePeriodStart(), Messages.ServicePeriodEnd()))
            invoice = reviewEditor.SetSettlementAmounts(invoice, Number(Text(PrepaidAmountText), Messages.ServicePeriodStart()), Number(Text(RoundingAmountText), Messages.ServicePeriodEnd()));

        // Each row is matched to an invoice line by LineMatcher; a row with no matching line is
        // skipped without an issue.
        for (var index = 0; index < invoiceLineRows.Count; index++)
        {
            var row = invoiceLineRows[index];
            var matcher = new LineMatcher { ReviewRow = row, AdjustmentFactory = factory };
            if (invoice.Lines.FirstOrDefault(matcher.IsSameLine) is not { } line)
                continue;
            // For index 2, messages are keyed "Lines[2]."; field keys use the row's DisplayNumber
            // instead of its index.
            var updater = new LineUpdater
            {
                Context = matcher,
                OriginalLine = line,
                MessageKeyPrefix = $"Lines[{index}].",
                FieldKeyPrefix = $"{Messages.Line()}{row.DisplayNumber}{Messages.Separator()}",
                UnitCodeValue = UnitCodeNormalizer.Normalize(row.UnitCode)
            };
            // The invoice is a record, so its Lines array is replaced with a new one built by
            // passing each line through ApplyReviewRow.
            invoice = invoice with { Lines = invoice.Lines.Select(updater.ApplyReviewRow).ToArray() };
            invoice = reviewEditor.SetLinePriceAndAdjustments(invoice, row.LineNumber,
                updater.ParseDecimalOrReport(row.PriceBaseQuantity, Messages.cc(), Messages.mv()),
                updater.ParseDecimalOrReport(row.Discount, Messages.cd(), Messages.Dv()), row.DiscountReason,
                updater.ParseDecimalOrReport(row.Charge, Messages.cE(), Messages.Dw()), row.ChargeReason);
        }
        // The line net total and the tax breakdown have no field of their own: they follow the lines.
        invoice = reviewEditor.RecalculateLineTotals(invoice);
        // Adjustments are rebuilt from the rows on every run, and their parse issues go into the
        // shared list.
        invoice = reviewEditor.SetAdjustments(invoice, adjustmentRows.Select(factory.CreateAdjustmentEdit).ToArray());
        // The label carries the row's 1-based position, so a bad date in the second row is
        // reported under ReferencedInvoice, "2" and Date.
        invoice = reviewEditor.SetPrecedingInvoices(invoice, precedingInvoiceRows
            .Select((row, index) => (row.Number, Date(row.IssueDate, $"{Messages.ReferencedInvoice()}{index + 1}{Messages.Date()}"))).ToArray());
        // Exemption rows are applied one by one, with reason and code as entered.
        foreach (var row in taxExemptionRows)
            invoice = reviewEditor.SetTaxExemption(invoice, row.Category, row.Rate, row.Reason, row.ReasonCode);
        // Number and AddIssue are passed in so parse failures there land in the same issue list.
        invoice = ApplyReviewToInvoice(invoice, Number, factory.AddIssue);

        // Without a coordinator, the edited invoice is stored as is, without revalidation.
        var workspace = Coordinator is null ? ReviewWorkspace with { Invoice = invoice } : Coordinator.Revalidate(ReviewWorkspace, invoice);
        issues.AddRange(CollectValidationIssues(workspace));
        if (report is not null)
        {
            report(issues);
            // Only Error severity fails the result; warnings still return true.
            return !issues.Any(issue => issue.Severity == ValidationSeverity.Error);
        }
        ReviewWorkspace = workspace;
        ShowValidationIssues(issues);
        return !issues.Any(issue => issue.Severity == ValidationSeverity.Error);
    }

    /// <summary>
    /// A value is valid when it parses the way RunValidation reads it: dates as dates, amounts as
    /// numbers, anything else as text.
    /// </summary>
    private static bool TryParseValue(string key, IReadOnlyDictionary<string, string> values, out object? value)
    {
        value = null;
        // A missing or blank value counts as valid, with value null.
        if (!values.TryGetValue(key, out var text) || string.IsNullOrWhiteSpace(text))
            return true;
        if (DateKeys.Contains(key))
        {
            var parsed = TryParseDate(text, out var date);
            // value is set even when parsing fails, and then holds the default date.
            value = date;
            return parsed;
        }
        if (AmountKeys.Contains(key))
        {
            var parsed = TryParseAmount(text, out var amount);
            value = amount;
            return parsed;
        }
        value = text;
        return true;
    }

    /// <summary>
    /// The same labels Date receives in RunValidation; lookups compare ordinally.
    /// </summary>
    private static readonly HashSet<string> DateKeys = new(StringComparer.Ordinal)
    {
        Messages.GrossAmount(), Messages.Note(), Messages.Customer(), Messages.PaymentTerms(), Messages.ContractReferenceDate()
    };

    /// <summary>
    /// The labels Number receives for the totals and the settlement amounts.
    /// </summary>
    private static readonly HashSet<string> AmountKeys = new(StringComparer.Ordinal)
    {
        Messages.NetAmount(), Messages.TotalTaxAmount(), Messages.TotalGrossAmount(), Messages.PayableAmount(),
        Messages.ServicePeriodStart(), Messages.ServicePeriodEnd()
    };

    private static partial class ContentBuilder
    {
        /// <summary>
        /// The context a compiled item template is built in: the window that owns the handlers.
        /// </summary>
        private sealed class Context(MainWindow rootObject) : IServiceProvider
        {
            public MainWindow RootObject { get; } = rootObject;

            /// <summary>
            /// Only a request for MainWindow is answered; every other service type gets null.
            /// </summary>
            public object? GetService(Type serviceType) => serviceType == typeof(MainWindow) ? RootObject : null;
        }

        /// <summary>
        /// Any provider other than Context throws InvalidCastException.
        /// </summary>
        private static Context CreateContext(IServiceProvider serviceProvider) => (Context)serviceProvider;

        /// <summary>
        /// The template ignores its item and its second argument, and builds each control in a new
        /// Context over the window.
        /// </summary>
        internal static FuncDataTemplate<T> Template<T>(MainWindow window, Func<IServiceProvider, object> build)
            => new((_, _) => (Control)build(new Context(window)));
    }
}

/// <summary>
/// Writes picked or named files through AtomicFileWriter, so a failed write leaves no partial file.
/// </summary>
internal static class FileAccessor
{
    /// <summary>
    /// An item with no local file path throws InvalidOperationException carrying its name.
    /// </summary>
    public static string GetLocalPath(IStorageItem file)
        => file.TryGetLocalPath() ?? throw new InvalidOperationException(file.Name);

    public static Task WriteAsync(IStorageFile file, Func<Stream, CancellationToken, Task> write, CancellationToken cancellationToken = default)
        => AtomicFileWriter.SaveAsync(GetLocalPath(file), write, cancellationToken);

    public static Task WriteAsync(string path, Func<Stream, CancellationToken, Task> write, CancellationToken cancellationToken = default)
        => AtomicFileWriter.SaveAsync(path, write, cancellationToken);

    /// <summary>
    /// Same write as the path overload of WriteAsync, with a required token.
    /// </summary>
    public static Task WriteOutputFile(string path, Func<Stream, CancellationToken, Task> write, CancellationToken cancellationToken)
        => AtomicFileWriter.SaveAsync(path, write, cancellationToken);

    /// <summary>
    /// Same as WriteAsync for a picked file, with a required token.
    /// </summary>
    public static Task SaveAsync(IStorageFile file, Func<Stream, CancellationToken, Task> write, CancellationToken cancellationToken)
        => WriteAsync(file, write, cancellationToken);
}
