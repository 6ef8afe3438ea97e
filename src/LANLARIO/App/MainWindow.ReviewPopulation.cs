/*
 * Fills the main window's invoice review form from a ReviewWorkspace. It first clears the status
 * border, the snapshot and any failed-attempt values, then shows diagnostics and the workspace.
 * Next it copies each extracted invoice field into its control as display text, and rebuilds the
 * row collections for preceding invoices, adjustments, lines and tax exemptions. It attaches
 * source tooltips, hands off to LoadInvoiceIntoReview, highlights validation issues and records
 * the populated form values. JoinEvidenceText turns evidence references into the source text used
 * for row hints and control tooltips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Media;
using LANLARIO.Application;
using LANLARIO.Contracts;
using LANLARIO.Domain;
using LANLARIO.Extraction;

namespace LANLARIO.App;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// The message argument is shown in PageLabel. Everything else comes from review.Document and
    /// review.Invoice. Each call overwrites every control and row collection it touches, so opening
    /// a new document fully replaces the previous one.
    /// </summary>
    private void PopulateReview(ReviewWorkspace review, string message)
    {
        StatusBorder.IsVisible = false;
        ClearSnapshot();
        // Both failure fields are reset to null before population. A later collection of form
        // values then starts without leftovers from an earlier failed run.
        FailedFormValues = null;
        FailedStatusText = null;
        ShowImportDiagnostics(review);
        ShowWorkspace(review);

        var document = review.Document;
        var invoice = review.Invoice;
        PageLabel.Text = message;
        TaxLabel.Text = document.InputType.ToString();
        // Page texts are joined with two newlines, leaving a blank line between pages. A document
        // with no pages gives an empty string.
        AmountTextBox.Text = string.Join(
            Environment.NewLine + Environment.NewLine,
            document.Pages.Select(page => page.Text));
        // The control names in this method do not always match the value they show.
        InvoiceNumberBox.Text = FormatText(invoice.Header.InvoiceNumber);
        // Dates use the localized review format with displayCulture. A missing date shows as an
        // empty box rather than a default date.
        IssueDateBox.Text = invoice.Header.InvoiceDate.HasValue
            ? invoice.Header.InvoiceDate.Value.ToString(
                Localization.Messages.ReviewDateFormat(),
                displayCulture)
            : string.Empty;
        CurrencyCodeBox.Text = FormatText(invoice.Header.Currency);
        // ToList makes a new list, so appending a fallback choice below does not change
        // InvoiceTypeChoices itself.
        var invoiceTypeChoices = InvoiceTypeChoices.ToList();
        var invoiceTypeChoice = invoice.Header.Type.ToString();
        // When the extracted type's name is not a known choice code, a choice with that name plus
        // a note is appended. This gives the Single call below exactly one match instead of
        // throwing.
        if (invoiceTypeChoices.All(choice => choice.Code != invoiceTypeChoice))
        {
            invoiceTypeChoices.Add(new ReviewChoice(
                invoiceTypeChoice,
                invoiceTypeChoice + Localization.Messages.ValuePresentChoiceNote()));
        }

        DocumentTypeBox.ItemsSource = invoiceTypeChoices;
        // Single throws unless exactly one choice carries the code. The choice list must therefore
        // not repeat codes.
        DocumentTypeBox.SelectedItem = invoiceTypeChoices.Single(
            choice => choice.Code == invoiceTypeChoice);
        NetAmountTextBox.Text = FormatText(invoice.Header.Note);
        FilterTextBox.Text = FormatText(invoice.References.Contract);
        // Only a credit note switches the label and hint to the receipt note wording. Every other
        // invoice type uses the buyer order reference wording.
        PoLabel.Text = invoice.Header.Type == InvoiceType.CreditNote
            ? Localization.Messages.CreditReceiptNoteLabel()
            : Localization.Messages.DebitBuyerOrderReferenceLabel();
        PoHint.Text = invoice.Header.Type == InvoiceType.CreditNote
            ? Localization.Messages.CreditReceiptNoteHint()
            : Localization.Messages.DebitBuyerOrderReferenceHint();
        // The row collection is cleared before refilling, so rows from a previous document do not
        // accumulate.
        precedingInvoiceRows.Clear();
        // Each row's SourceHint joins the evidence of the reference's number and issue date.
        // JoinEvidenceText removes duplicates from that list.
        foreach (var reference in InvoiceDocumentValidator.PrecedingInvoices(invoice))
        {
            precedingInvoiceRows.Add(new PrecedingInvoiceReviewRow
            {
                Number = FormatText(reference.Number),
                IssueDate = reference.IssueDate.HasValue
                    ? reference.IssueDate.Value.ToString(
                        Localization.Messages.ReviewDateFormat(),
                        displayCulture)
                    : string.Empty,
                SourceHint = JoinEvidenceText(reference.Number.Evidence.Concat(reference.IssueDate.Evidence))
            });
        }

        IssuesItemsControl.Text = FormatText(invoice.References.BuyerReference);
        ProjectReferenceBox.Text = FormatText(invoice.References.Project);
        ProjectNameText.Text = FormatText(invoice.References.ProjectName);
        // With no delivery date, the box falls back to GetInvoiceDateIfValid(review). If that also
        // yields null, the null-conditional ToString leaves null and the box shows an empty
        // string.
        NoteTextBox.Text = (invoice.Header.DeliveryDate.HasValue
            ? invoice.Header.DeliveryDate.Value
            : GetInvoiceDateIfValid(review))?.ToString(
            Localization.Messages.ReviewDateFormat(),
            displayCulture) ?? string.Empty;
        AccountTextBox.Text = FormatText(invoice.Header.DeliveryCountryCode);
        OrderNumberTextBox.Text = FormatText(invoice.Header.DeliveryStreet);
        DeliveryNoteTextBox.Text = FormatText(invoice.Header.DeliveryPostalCode);
        ProjectTextBox.Text = FormatText(invoice.Header.DeliveryCity);
        CustomerTextBox.Text = invoice.Header.ServicePeriodStart.HasValue
            ? invoice.Header.ServicePeriodStart.Value.ToString(
                Localization.Messages.ReviewDateFormat(),
                displayCulture)
            : string.Empty;
        PaymentTermsTextBox.Text = invoice.Header.ServicePeriodEnd.HasValue
            ? invoice.Header.ServicePeriodEnd.Value.ToString(
                Localization.Messages.ReviewDateFormat(),
                displayCulture)
            : string.Empty;
        PurchaseOrderNumberBox.Text = FormatText(invoice.References.PurchaseOrder);
        SellerNameText.Text = FormatText(invoice.Seller.Name);
        SellerStreetText.Text = FormatText(invoice.Seller.Address.Street);
        // The checkbox is checked only when the nullable flag is present and true. A missing value
        // shows as unchecked.
        SellerLargeAddressCheckBox.IsChecked = invoice.Seller.Address.LargeCustomerAddress.HasValue
            && invoice.Seller.Address.LargeCustomerAddress.Value;
        SellerPostalCodeText.Text = FormatText(invoice.Seller.Address.PostalCode);
        SellerCityText.Text = FormatText(invoice.Seller.Address.City);
        SellerCountryText.Text = FormatText(invoice.Seller.Address.CountryCode);
        SellerVatIdText.Text = FormatText(invoice.Seller.VatId);
        SellerAddressText.Text = FormatText(invoice.Seller.ElectronicAddress);
        SellerAddressSchemeText.Text = FormatText(invoice.Seller.ElectronicAddressScheme);
        SellerContactText.Text = FormatText(invoice.Seller.ContactName);
        SellerEmailText.Text = FormatText(invoice.Seller.Email);
        SellerPhoneText.Text = FormatText(invoice.Seller.Phone);
        BuyerNameBox.Text = FormatText(invoice.Buyer.Name);
        BuyerStreetText.Text = FormatText(invoice.Buyer.Address.Street);
        BuyerLargeAddressCheckBox.IsChecked = invoice.Buyer.Address.LargeCustomerAddress.HasValue
            && invoice.Buyer.Address.LargeCustomerAddress.Value;
        BuyerPostalCodeText.Text = FormatText(invoice.Buyer.Address.PostalCode);
        BuyerCityText.Text = FormatText(invoice.Buyer.Address.City);
        BuyerCountryText.Text = FormatText(invoice.Buyer.Address.CountryCode);
        BuyerAddressText.Text = FormatText(invoice.Buyer.ElectronicAddress);
        BuyerAddressSchemeText.Text = FormatText(invoice.Buyer.ElectronicAddressScheme);
        PaymentIbanText.Text = FormatText(invoice.Payment.Iban);
        // A null result from ResolveMeans becomes an empty string. If no choice has that empty
        // code, a choice consisting of just the note is appended, so Single still finds one entry.
        var paymentMeans = InvoicePaymentValidator.ResolveMeans(invoice.Payment) ?? string.Empty;
        var paymentMeansChoices = PaymentMeansChoices.ToList();
        if (paymentMeansChoices.All(choice => choice.Code != paymentMeans))
        {
            paymentMeansChoices.Add(new ReviewChoice(
                paymentMeans,
                paymentMeans + Localization.Messages.PaymentMeansValuePresentNote()));
        }

        ExemptionReasonBox.ItemsSource = paymentMeansChoices;
        ExemptionReasonBox.SelectedItem = paymentMeansChoices.Single(
            choice => choice.Code == paymentMeans);
        PaymentMandateText.Text = FormatText(invoice.Payment.MandateReference);
        CreditorIdentifierText.Text = FormatText(invoice.Payment.CreditorIdentifier);
        PaymentDebtorIbanText.Text = FormatText(invoice.Payment.DebtorIban);
        SellerTaxNumberText.Text = FormatText(invoice.Seller.TaxNumber);
        searchTextBox.Text = FormatText(invoice.Seller.Identifier);
        SellerLegalRegistrationText.Text = FormatText(invoice.Seller.LegalRegistrationIdentifier);
        BuyerVatIdText.Text = FormatText(invoice.Buyer.VatId);
        BuyerIdentifierText.Text = FormatText(invoice.Buyer.Identifier);
        BuyerLegalRegistrationText.Text = FormatText(invoice.Buyer.LegalRegistrationIdentifier);
        PaymentBicText.Text = FormatText(invoice.Payment.Bic);
        PaymentAccountText.Text = FormatText(invoice.Payment.AccountName);
        PaymentReferenceText.Text = FormatText(invoice.Payment.PaymentReference);
        PaymentDueText.Text = invoice.Payment.DueDate.HasValue
            ? invoice.Payment.DueDate.Value.ToString(
                Localization.Messages.ReviewDateFormat(),
                displayCulture)
            : string.Empty;
        PaymentTermsText.Text = FormatText(invoice.Payment.PaymentTerms);
        // Totals go through FormatAmount, while rates and percentages elsewhere use
        // FormatPlainDecimal.
        TaxExclusiveText.Text = FormatAmount(invoice.Totals.TaxExclusiveAmount);
        TaxAmountText.Text = FormatAmount(invoice.Totals.TaxAmount);
        TaxInclusiveText.Text = FormatAmount(invoice.Totals.TaxInclusiveAmount);
        PayableAmountText.Text = FormatAmount(invoice.Totals.PayableAmount);
        PrepaidAmountText.Text = FormatAmount(invoice.Totals.PrepaidAmount);
        RoundingAmountText.Text = FormatAmount(invoice.Totals.RoundingAmount);
        // The notice reads as prefix, allowance total, separator, then charge total, in that fixed
        // order.
        AdjustmentNoticeText.Text = Localization.Messages.DocumentTotalPrefix() +
            FormatAmount(invoice.Totals.AllowanceTotal) + Localization.Messages.DocumentTotalSeparator() +
            FormatAmount(invoice.Totals.ChargeTotal);
        adjustmentRows.Clear();
        foreach (var adjustment in invoice.Adjustments)
        {
            // IsCharge picks the charge label; every other adjustment is shown as a discount. The
            // source hint covers only the amount and reason evidence.
            adjustmentRows.Add(new InvoiceAdjustmentReviewRow
            {
                Kind = adjustment.IsCharge ? Localization.Messages.ChargeValue() : Localization.Messages.DiscountValue(),
                Amount = FormatAmount(adjustment.Amount), Reason = FormatText(adjustment.Reason),
                ReasonCode = FormatText(adjustment.ReasonCode), VatCategory = FormatText(adjustment.VatCategory),
                VatRate = FormatPlainDecimal(adjustment.VatRate), BaseAmount = FormatAmount(adjustment.BaseAmount),
                Percentage = FormatPlainDecimal(adjustment.Percentage),
                SourceHint = JoinEvidenceText(adjustment.Amount.Evidence.Concat(adjustment.Reason.Evidence))
            });
        }

        invoiceLineRows.Clear();
        foreach (var line in invoice.Lines)
        {
            // DisplayNumber is computed from Count before the Add, so rows are numbered 1, 2, 3 in
            // list order, apart from the extracted LineNumber. The third line gets 3 even if its
            // LineNumber is 10. For VatCategory, an explicit category wins. Otherwise a rate of
            // exactly 0 shows the exempt label, and any other rate, or no rate at all, shows the
            // standard label.
            invoiceLineRows.Add(new InvoiceLineReviewRow
            {
                DisplayNumber = invoiceLineRows.Count + 1, LineNumber = line.LineNumber,
                SourceHint = JoinEvidenceText(line.Description.Evidence.Concat(line.Quantity.Evidence)
                    .Concat(line.UnitPrice.Evidence).Concat(line.NetAmount.Evidence)
                    .Concat(line.UnitCode.Evidence).Concat(line.VatRate.Evidence).Concat(line.VatCategory.Evidence)),
                Description = FormatText(line.Description), Quantity = FormatPlainDecimal(line.Quantity),
                UnitCode = UnitCodeNormalizer.Display(FormatText(line.UnitCode)),
                UnitPrice = FormatAmount(line.UnitPrice),
                PriceBaseQuantity = FormatPlainDecimal(line.PriceBaseQuantity), Discount = FormatAmount(line.Discount),
                Charge = FormatAmount(line.Charge), DiscountReason = FormatText(line.DiscountReason),
                ChargeReason = FormatText(line.ChargeReason), NetAmount = FormatAmount(line.NetAmount),
                VatCategory = line.VatCategory.HasValue
                    ? FormatText(line.VatCategory)
                    : line.VatRate.HasValue && line.VatRate.Value == 0m
                        ? Localization.Messages.ExemptTaxCategory()
                        : Localization.Messages.StandardTaxCategory(),
                VatRate = FormatPlainDecimal(line.VatRate)
            });
        }

        taxExemptionRows.Clear();
        // The tax summary is built from the whole invoice, and ordinary categories are filtered
        // out. Only the remaining category and rate groups get exemption rows.
        foreach (var tax in InvoiceTaxSummary.Build(invoice).Where(item => !DelegateCache.Instance.IsOrdinaryCategory(item)))
        {
            // The first exemption whose category and rate both equal the summary group supplies
            // the evidence. Reason and code come from the summary, with null shown as empty.
            var exemption = invoice.TaxExemptions.FirstOrDefault(item =>
                item.Category == tax.Category && item.Rate == tax.Rate);
            taxExemptionRows.Add(new TaxExemptionReviewRow
            {
                Category = tax.Category,
                Rate = tax.Rate,
                Reason = tax.ExemptionReason ?? string.Empty,
                ReasonCode = tax.ExemptionReasonCode ?? string.Empty,
                SourceHint = exemption is null
                    ? string.Empty
                    : JoinEvidenceText(exemption.Reason.Evidence.Concat(exemption.ReasonCode.Evidence))
            });
        }
        // Only the controls listed here get a source tooltip in this loop; each is a TextBox.
        var evidenceSources = new[]
        {
            (Control: IssueDateBox, Evidence: invoice.Header.InvoiceDate.Evidence),
            (AccountTextBox, invoice.Header.DeliveryCountryCode.Evidence),
            (OrderNumberTextBox, invoice.Header.DeliveryStreet.Evidence),
            (DeliveryNoteTextBox, invoice.Header.DeliveryPostalCode.Evidence),
            (ProjectTextBox, invoice.Header.DeliveryCity.Evidence),
            (SellerTaxNumberText, invoice.Seller.TaxNumber.Evidence),
            (searchTextBox, invoice.Seller.Identifier.Evidence),
            (SellerLegalRegistrationText, invoice.Seller.LegalRegistrationIdentifier.Evidence),
            (BuyerVatIdText, invoice.Buyer.VatId.Evidence),
            (BuyerIdentifierText, invoice.Buyer.Identifier.Evidence),
            (BuyerLegalRegistrationText, invoice.Buyer.LegalRegistrationIdentifier.Evidence),
            (PrepaidAmountText, invoice.Totals.PrepaidAmount.Evidence),
            (RoundingAmountText, invoice.Totals.RoundingAmount.Evidence),
            (NetAmountTextBox, invoice.Header.Note.Evidence),
            (FilterTextBox, invoice.References.Contract.Evidence),
            (PaymentMandateText, invoice.Payment.MandateReference.Evidence),
            (CreditorIdentifierText, invoice.Payment.CreditorIdentifier.Evidence),
            (PaymentDebtorIbanText, invoice.Payment.DebtorIban.Evidence),
            (PaymentBicText, invoice.Payment.Bic.Evidence),
            (PaymentAccountText, invoice.Payment.AccountName.Evidence),
            (PaymentReferenceText, invoice.Payment.PaymentReference.Evidence),
            (SellerNameText, invoice.Seller.Name.Evidence),
            (SellerStreetText, invoice.Seller.Address.Street.Evidence),
            (SellerPostalCodeText, invoice.Seller.Address.PostalCode.Evidence),
            (SellerCityText, invoice.Seller.Address.City.Evidence),
            (SellerCountryText, invoice.Seller.Address.CountryCode.Evidence),
            (SellerContactText, invoice.Seller.ContactName.Evidence),
            (SellerEmailText, invoice.Seller.Email.Evidence),
            (SellerPhoneText, invoice.Seller.Phone.Evidence),
            (BuyerNameBox, invoice.Buyer.Name.Evidence),
            (BuyerStreetText, invoice.Buyer.Address.Street.Evidence),
            (BuyerPostalCodeText, invoice.Buyer.Address.PostalCode.Evidence),
            (BuyerCityText, invoice.Buyer.Address.City.Evidence),
            (BuyerCountryText, invoice.Buyer.Address.CountryCode.Evidence)
        };
        // Item1 is the control in each tuple. A field with no evidence still gets a tooltip, set
        // to the empty string that JoinEvidenceText returns.
        foreach (var source in evidenceSources)
        {
            ToolTip.SetTip(source.Item1, JoinEvidenceText(source.Evidence));
        }

        // LoadInvoiceIntoReview runs after all the direct assignments above. Issue highlighting
        // follows it, so both act on the fully populated controls.
        LoadInvoiceIntoReview(invoice);
        HighlightIssueControls(CollectValidationIssues(review));
        // The form values are captured last, so ReviewedFormValues holds the form exactly as
        // populated, including anything LoadInvoiceIntoReview set.
        ReviewedFormValues = CollectFormValues();
        // Any extraction note matching the review code shows the confirmations-required text.
        // Otherwise the label shows a summary: the OCR prefix if any page used OCR, else a short
        // prefix, then the page count and the total character count of all page texts. For
        // example, pages of 1200 and 800 characters give 2 pages and 2000 characters.
        CurrencyLabel.Text = invoice.ExtractionNotes.Any(DelegateCache.Instance.MatchesReviewCode)
            ? Localization.Messages.ConfirmationsRequiredDetail()
            : string.Concat(
                document.Pages.Any(DelegateCache.Instance.UsedOcr)
                    ? Localization.Messages.FullPageOcrPositionsInformationalPrefix()
                    : Localization.Messages.ReferenceCountShortPrefix(),
                Localization.Messages.ReferenceCountShortSeparator(),
                document.PageCount,
                Localization.Messages.ReferenceCountShortMiddle(),
                document.Pages.Sum(page => page.Text.Length),
                Localization.Messages.ReferenceCountShortSuffix());
    }

    /// <summary>
    /// Distinct drops repeated references by EvidenceReference equality, so evidence shared by two
    /// fields appears once. Each remaining text goes on its own line, and an empty sequence gives
    /// an empty string.
    /// </summary>
    private static string JoinEvidenceText(IEnumerable<EvidenceReference> evidence) =>
        string.Join(
            Environment.NewLine,
            evidence.Distinct().Select(item => item.Text));
}
