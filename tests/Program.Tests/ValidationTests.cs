using LANLARIO.Application;
using LANLARIO.Domain;
using LANLARIO.Validation;

namespace Program.Tests;

public class ValidationTests
{
    private static IReadOnlyList<ValidationIssue> Validate(Invoice invoice) => new InvoiceBusinessValidator().Validate(invoice);

    public static TheoryData<string, string> Breaks => new()
    {
        { "amounts", "ErrorTax" },
        { "tax", "VatIdSyntax" },
        { "payment", "InvalidIban" },
        { "delivery", "RuleDeliveryCity" },
        { "timing", "timing_missing" },
        { "address", "CityRequired" },
        { "documents", "EN 16931 BR-61" },
        { "type", "XRECHNUNG.DOCUMENT_CODE" },
        { "received", "po_rw_received_unconfirmed" },
        { "required", "Text10" },
    };

    [Theory]
    [MemberData(nameof(Breaks))]
    public void EachValidatorGroupReportsItsRule(string rule, string code)
    {
        var invoice = ApplicationSamples.Invoice();
        invoice = rule switch
        {
            "amounts" => invoice with { Totals = invoice.Totals with { TaxInclusiveAmount = ApplicationSamples.V(1200m) } },
            "tax" => invoice with { Seller = invoice.Seller with { VatId = ApplicationSamples.V("DE12345") } },
            "payment" => invoice with { Payment = invoice.Payment with { Iban = ApplicationSamples.V("DE00370400440532013000") } },
            "delivery" => invoice with { Header = invoice.Header with { DeliveryStreet = ApplicationSamples.V<string?>("Lieferweg 2") } },
            "timing" => invoice with { Header = invoice.Header with { DeliveryDate = Detected.Missing<DateOnly>() } },
            "address" => invoice with { Buyer = invoice.Buyer with { Address = invoice.Buyer.Address with { City = Detected.Missing<string>() } } },
            "documents" => invoice with { SupportingDocuments = [new("D1", ApplicationSamples.V("R1"), ApplicationSamples.V("Vertrag"), ApplicationSamples.V("vertrag.pdf"), ApplicationSamples.V("text/plain"), PdfFixtures.TextPdf(["Vertrag"]))] },
            "type" => invoice with { Header = invoice.Header with { Type = InvoiceType.Credit, DetectedType = ApplicationSamples.V(InvoiceType.Credit) } },
            "received" => invoice with { ReceivedPayments = [ApplicationSamples.Payment() with { Received = new DetectedField<bool>(true, 0.95, FieldStatus.Detected, DetectionMethod.PdfText) }] },
            _ => invoice with { Header = invoice.Header with { InvoiceNumber = Detected.Missing<string>() } },
        };

        Assert.Contains(Validate(invoice), issue => issue.Code == code);
    }

    [Fact]
    public void AmountIssuesPointAtReviewPaths()
    {
        var invoice = ApplicationSamples.Invoice();
        var line = invoice.Lines[0] with { NetAmount = ApplicationSamples.V(999m) };

        var issues = new InvoiceAmountsValidator().Validate(invoice with { Lines = [line] });

        Assert.Contains(issues, issue => issue.Field == "Lines[0].LineNetAmount");
        Assert.Contains(issues, issue => issue.Field == "DocumentTotals.BT-106");
    }

    [Fact]
    public void NotSubjectLinesNeedNoRateAndCarryNoTax()
    {
        var invoice = ApplicationSamples.Invoice();
        var exempt = invoice.Lines[0] with { LineNumber = 2, VatRate = Detected.Missing<decimal>(), VatCategory = ApplicationSamples.V("O") };

        var taxes = InvoiceTaxSummary.Build(invoice with { Lines = [invoice.Lines[0], exempt] });

        Assert.Equal([("O", 0m, 1000m, 0m), ("S", 19m, 1000m, 190m)], taxes.Select(tax => (tax.Category, tax.Rate, tax.TaxableAmount, tax.TaxAmount)));
    }

    [Fact]
    public void PaymentWithoutMonthNeedsNoMonthButAFutureMonthIsReported()
    {
        var payment = ApplicationSamples.Payment();

        Assert.Empty(InvoiceReceiptTiming.Validate(payment, new DateOnly(2026, 12, 1), "p"));
        var monthly = payment with { PaymentDate = Detected.Missing<DateOnly>(), PaymentMonth = ApplicationSamples.V("2027.01") };
        Assert.Equal(["RCV_MONTH_BEFORE_INVOICE"], InvoiceReceiptTiming.Validate(monthly, new DateOnly(2026, 12, 1), "p").Select(issue => issue.Code));
    }

    [Fact]
    public void AllocationCategoriesFollowTheirRateAndExemptionRules()
    {
        var payment = ApplicationSamples.Payment();
        var allocation = payment.Allocations[0];
        var invoice = ApplicationSamples.Invoice() with { Header = ApplicationSamples.Invoice().Header with { Type = InvoiceType.ReceivedPaymentStatement } };
        IEnumerable<string> Codes(ReceivedPaymentAllocation changed) =>
            new InvoiceReceivedPaymentsValidator().Validate(invoice with { ReceivedPayments = [payment with { Allocations = [changed] }] }).Select(issue => issue.Code);

        Assert.Contains("po_rw_vat_category_rate_mismatch", Codes(allocation with { VatRate = ApplicationSamples.V(19m) }));
        Assert.Contains("po_rw_exemption_code_mismatch", Codes(allocation with { ExemptionReasonCode = ApplicationSamples.V("N4") }));
        var standard = allocation with { VatCategory = ApplicationSamples.V("S"), VatRate = ApplicationSamples.V(19m), TaxAmount = ApplicationSamples.V(19m), GrossAmount = ApplicationSamples.V(119m) };
        Assert.Contains("po_rw_exemption_not_allowed", Codes(standard));
        Assert.DoesNotContain("po_rw_vat_category_mismatch", Codes(standard));
        var exempt = allocation with { VatCategory = ApplicationSamples.V(InvoiceTaxValidator.VatExempt), VatRate = ApplicationSamples.V(0m) };
        Assert.DoesNotContain("po_rw_exemption_not_allowed", Codes(exempt));
        Assert.Contains("po_rw_exemption_reason_required", Codes(exempt with { ExemptionReason = Detected.Missing<string>(), ExemptionReasonCode = Detected.Missing<string>() }));

        var settlement = new InvoiceAdjustment(true, ApplicationSamples.V(100m), ApplicationSamples.V("Anzahlung"), null, null, null, null, null) { ReceivedPaymentId = payment.Id };
        Assert.DoesNotContain(new InvoiceReceivedPaymentsValidator().Validate(invoice with { ReceivedPayments = [payment], Adjustments = [settlement] }), issue => issue.Code == "po_settlement_payment_not_detected");
    }
}
