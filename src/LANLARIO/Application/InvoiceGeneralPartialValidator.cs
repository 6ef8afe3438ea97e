/*
 * Checks invoices of type PartialInvoice and returns an empty array for every other type. The
 * detected type must be confirmed and match the header type, and no received payments or nonzero
 * prepaid amount may be present. Performance dates may not fall after the invoice date, and no
 * total may be negative. Each finding is an Error-severity issue.
 */
using LANLARIO.Domain;

namespace LANLARIO.Application;

public sealed class InvoiceGeneralPartialValidator
{
    public const string Kind = "general-partial-completed";
    public const string ScopeNote = "Teilrechnung über eine abgeschlossene, gesondert vereinbarte Teilleistung; nicht kumuliert, keine Baurechnung und keine Anzahlung. Keine erhaltenen Teilzahlungen werden abgezogen.";

    public IReadOnlyList<ValidationIssue> Validate(Invoice invoice)
    {
        if (invoice.Header.Type != InvoiceType.PartialInvoice) return Array.Empty<ValidationIssue>();
        var issues = new List<ValidationIssue>();
        void Add(string code, string message, string path) => issues.Add(new(code, message, ValidationSeverity.Error, path));
        var h = invoice.Header;
        // The detected type must have a value equal to the header type, be user-confirmed and
        // carry Confirmed status.
        if (!h.DetectedType.HasValue || h.DetectedType.Value != h.Type || !h.DetectedType.UserConfirmed
            || h.DetectedType.Status != FieldStatus.Confirmed)
            Add("AMOUNTS.PARTIAL_INVOICE.CONFIRMATION", "Der Dokumenttyp 84 wird nur exportiert, wenn Abschnitt AF den abgeschlossenen Leistungszeitpunkt und den gesondert vereinbarten Teil bestätigt hat.", "Rechnungstyp");
        if (invoice.ReceivedPayments.Count > 0
            || (invoice.Totals.PrepaidAmount.HasValue && invoice.Totals.PrepaidAmount.Value != 0))
            Add("AMOUNTS.PARTIAL_INVOICE.NO_RECEIVED_PAYMENTS", "Diese abschließende Teilrechnung bleibt ohne gemeldete, ohne vorausgegangene und ohne zugewiesene Zahlung.", "AMOUNTS");
        // Both the delivery date and the period end are compared, and only when an invoice date
        // exists; equal dates pass.
        if (h.InvoiceDate.HasValue && ((h.DeliveryDate.HasValue && h.DeliveryDate.Value > h.InvoiceDate.Value)
            || (h.ServicePeriodEnd.HasValue && h.ServicePeriodEnd.Value > h.InvoiceDate.Value)))
            Add("AMOUNTS.PARTIAL_INVOICE.PERFORMANCE_AFTER_INVOICE", "Das abschließende Leistungsdatum darf nicht nach dem Rechnungsdatum liegen.", "AMOUNTS.DELIVERY_DATE");
        // Each negative total gets its own issue, while zero and absent totals pass.
        foreach (var (field, path) in new[] {
            (invoice.Totals.TaxExclusiveAmount, "AMOUNTS.TAX_EXCLUSIVE"),
            (invoice.Totals.TaxInclusiveAmount, "AMOUNTS.TAX_INCLUSIVE"),
            (invoice.Totals.PayableAmount, "AMOUNTS.PAYABLE")})
            if (field.HasValue && field.Value < 0)
                Add("AMOUNTS.PARTIAL_INVOICE.NEGATIVE_CORRECTION", "Die abschließende Teilrechnung darf gegenüber der gemeldeten fixen Summenzeile und Steuerzerlegung keinen Negativbetrag enthalten.", path);
        return issues;
    }
}
