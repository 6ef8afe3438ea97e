/*
 * Checks invoices of type AdvanceInvoice and returns an empty array for every other type. For an
 * advance invoice, the detected type must be confirmed and match, and no received payments or
 * nonzero prepaid amount may appear. No delivery date or service period may be set, and no total
 * may be negative. Each finding becomes an Error-severity issue.
 */
using LANLARIO.Domain;

namespace LANLARIO.Application;

public sealed class InvoiceGeneralAdvanceValidator
{
    public const string Kind = "general-advance-unpaid";
    public const string ScopeNote = "Anzahlungsrechnung für eine noch nicht erbrachte Leistung. Zum Rechnungsdatum wurde noch keine Zahlung vereinnahmt. Keine kumulierte Baurechnung.";

    public IReadOnlyList<ValidationIssue> Validate(Invoice invoice)
    {
        if (invoice.Header.Type != InvoiceType.AdvanceInvoice) return Array.Empty<ValidationIssue>();
        var simpleIssues = new List<ValidationIssue>();
        void Add(string code, string message, string path)
            => simpleIssues.Add(new ValidationIssue(code, message, ValidationSeverity.Error, path));
        var h = invoice.Header;
        // All four conditions must hold: a detected value equal to the header type, user
        // confirmation and Confirmed status.
        if (!h.DetectedType.HasValue || h.DetectedType.Value != h.Type || !h.DetectedType.UserConfirmed
            || h.DetectedType.Status != FieldStatus.Confirmed)
            Add("AMOUNTS.ADVANCE.CONFIRMATION", "Der Dokumenttyp 386 wird nur exportiert, wenn Abschnitt AF die Anzahlung für noch nicht erbrachte Leistungen bestätigt hat.", "Rechnungstyp");
        if (invoice.ReceivedPayments.Count > 0
            || (invoice.Totals.PrepaidAmount.HasValue && invoice.Totals.PrepaidAmount.Value != 0))
            Add("AMOUNTS.ADVANCE.NO_RECEIVED_PAYMENTS", "Diese Anzahlungsrechnung bleibt ohne gemeldete, vorausgegangene oder zugewiesene Zahlungen.", "AMOUNTS");
        // A date field passes only when it has no value and its status is not Missing. A value or
        // a Missing status is flagged, so each of the three fields can add its own issue.
        foreach (var (field, path) in new[] {
            (h.DeliveryDate, "AMOUNTS.DELIVERY_DATE"),
            (h.ServicePeriodStart, "AMOUNTS.SERVICE_PERIOD_START"),
            (h.ServicePeriodEnd, "AMOUNTS.SERVICE_PERIOD_END")})
            if (field.HasValue || field.Status == FieldStatus.Missing)
                Add("AMOUNTS.ADVANCE.NO_SERVICE_PERIOD", "Eine Anzahlung für noch nicht erbrachte Leistungen meldet weder Leistungsdatum noch Leistungszeitraum.", path);
        // Totals without a value or equal to zero pass; each negative total is reported at its own
        // path.
        foreach (var (field, path) in new[] {
            (invoice.Totals.TaxExclusiveAmount, "AMOUNTS.TAX_EXCLUSIVE"),
            (invoice.Totals.TaxInclusiveAmount, "AMOUNTS.TAX_INCLUSIVE"),
            (invoice.Totals.PayableAmount, "AMOUNTS.PAYABLE")})
            if (field.HasValue && field.Value < 0)
                Add("AMOUNTS.ADVANCE.NEGATIVE_CORRECTION", "Die Anzahlungsrechnung darf gegenüber der gemeldeten fixen Summenzeile und Steuerzerlegung keinen Negativbetrag enthalten.", path);
        return simpleIssues;
    }
}
