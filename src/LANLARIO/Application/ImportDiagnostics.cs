/*
 * Builds a plain-text diagnostic report in German for an imported invoice held in a
 * ReviewWorkspace. Create writes the extraction status, per-page text statistics and the sorted
 * note and issue codes. For each detected field it then writes only whether a value exists, the
 * detection method and the evidence count, never the value itself. A Party overload expands seller
 * and buyer into one line per subfield. Preceding invoices, adjustments and invoice lines are each
 * capped at 100 entries.
 */
using System.Text;
using LANLARIO.Contracts;
using LANLARIO.Domain;

namespace LANLARIO.Application;

public static class ImportDiagnostics
{
    public static string Create(ReviewWorkspace workspace, string appVersion)
    {
        var builder = new StringBuilder();
        builder.AppendLine($"LANLARIO Importdiagnose {appVersion}");
        builder.AppendLine("Enthält keine vollständige Rechnungs-Roherfassung und keine personenbezogenen Inhalte zur Anonymisierung.");
        var invoice = workspace.Invoice;
        var notes = invoice.ExtractionNotes;
        var isEncrypted = notes.Any(note => note.Code == ExtractionReviewCodes.EncryptedPdf);
        var hasReadFailure = notes.Any(note => note.Code == ExtractionReviewCodes.PdfReadFailed);
        // Encryption takes precedence over a read failure: when both codes are present, the status
        // is "verschlüsselt".
        builder.AppendLine("Extraktionsstatus: " + (isEncrypted ? "verschlüsselt" : hasReadFailure ? "nicht lesbar" : "gelesen"));
        builder.AppendLine($"Eingabeexpertise: {workspace.Document.InputType}; Seiten: {workspace.Document.Pages.Count}");
        foreach (var page in workspace.Document.Pages)
        {
            // Only elements with non-whitespace text are considered, so empty layout elements add
            // to neither the raw-element count nor the invalid-box count.
            var rawTextElements = page.Elements.Where(element => !string.IsNullOrWhiteSpace(element.Text)).ToArray();
            var invalidBounds = rawTextElements.Count(element => !IsValidTextBounds(element));
            builder.AppendLine($"Seite {page.PageNumber}: Text {page.Text.Length} Zeichen, Roh-Elemente {rawTextElements.Length}, ungültige Boxen {invalidBounds}, digitaler Text {page.IsDigitalTextPage}, OCR {page.OcrUsed}");
        }

        // Distinct and Order make the list independent of note order and duplicates; with no notes
        // the line ends right after the colon.
        builder.AppendLine("Hinweiscodes: " + string.Join(", ", notes.Select(note => note.Code).Distinct().Order()));
        // Duplicate issue codes are counted rather than dropped, for example codes B, A, B produce
        // "A=1, B=2".
        builder.AppendLine("Prüfcodes: " + string.Join(", ", workspace.BusinessIssues.Select(issue => issue.Code).GroupBy(code => code).OrderBy(group => group.Key).Select(group => $"{group.Key}={group.Count()}")));
        builder.AppendLine("Belegfelder:");
        AppendField("Rechnungsnummer", invoice.Header.InvoiceNumber, builder);
        AppendField("Rechnungsdatum", invoice.Header.InvoiceDate, builder);
        AppendField("Währung", invoice.Header.Currency, builder);
        AppendField("Lieferdatum", invoice.Header.DeliveryDate, builder);
        AppendField("Leistungsbeginn", invoice.Header.ServicePeriodStart, builder);
        AppendField("Leistungsende", invoice.Header.ServicePeriodEnd, builder);
        AppendField("Verkäufer", invoice.Seller, builder);
        AppendField("Käufer", invoice.Buyer, builder);
        AppendField("Belegart", invoice.Header.DetectedType, builder);
        AppendField("Hinweis", invoice.Header.Note, builder);
        AppendField("Vertragsreferenz", invoice.References.Contract, builder);
        // The index counts from 0 within the capped sequence, so at most 100 preceding invoices
        // are listed as "Vorbeleg 0" to "Vorbeleg 99"; only the invoice lines section below prints
        // a notice when entries exceed the cap.
        foreach (var (item, index) in InvoiceDocumentValidator.PrecedingInvoices(invoice).Take(100).Select((item, index) => (item, index)))
        {
            var prefix = $"Vorbeleg {index}";
            AppendField(prefix + " Nummer", item.Number, builder);
            AppendField(prefix + " Datum", item.IssueDate, builder);
        }
        AppendField("Zahlungsart", invoice.Payment.MeansCode, builder);
        AppendField("Mandatsreferenz", invoice.Payment.MandateReference, builder);
        AppendField("Gläubiger-ID", invoice.Payment.CreditorIdentifier, builder);
        AppendField("Debitor-IBAN", invoice.Payment.DebtorIban, builder);
        AppendField("IBAN", invoice.Payment.Iban, builder);
        AppendField("Fälligkeit", invoice.Payment.DueDate, builder);
        AppendField("Zahlungsbedingung", invoice.Payment.PaymentTerms, builder);
        AppendField("Projekt", invoice.References.Project, builder);
        AppendField("Projektbezeichnung", invoice.References.ProjectName, builder);
        AppendField("Bestellung", invoice.References.PurchaseOrder, builder);
        AppendField("Käuferreferenz", invoice.References.BuyerReference, builder);
        AppendField("Nettosumme", invoice.Totals.TaxExclusiveAmount, builder);
        AppendField("Steuerbetrag", invoice.Totals.TaxAmount, builder);
        AppendField("Bruttosumme", invoice.Totals.TaxInclusiveAmount, builder);
        AppendField("Zahlbetrag", invoice.Totals.PayableAmount, builder);
        AppendField("Vorauszahlung", invoice.Totals.PrepaidAmount, builder);
        AppendField("Rundung", invoice.Totals.RoundingAmount, builder);
        // Each adjustment produces four lines, and at most the first 100 adjustments are listed.
        foreach (var (item, index) in invoice.Adjustments.Take(100).Select((item, index) => (item, index)))
        {
            var prefix = $"Nachlass {index}";
            AppendField(prefix + " Betrag", item.Amount, builder);
            AppendField(prefix + " Grund", item.Reason, builder);
            AppendField(prefix + " Steuerkategorie", item.VatCategory, builder);
            AppendField(prefix + " Steuersatz", item.VatRate, builder);
        }

        // The total line count is printed even when only the first 100 lines are detailed below.
        builder.AppendLine($"Positionen: {invoice.Lines.Count}");
        foreach (var (line, index) in invoice.Lines.Take(100).Select((line, index) => (line, index)))
        {
            var prefix = $"Position {index}";
            AppendField(prefix + " Beschreibung", line.Description, builder);
            AppendField(prefix + " Menge", line.Quantity, builder);
            AppendField(prefix + " Einheit", line.UnitCode, builder);
            AppendField(prefix + " Preis", line.UnitPrice, builder);
            AppendField(prefix + " Netto", line.NetAmount, builder);
            AppendField(prefix + " Steuersatz", line.VatRate, builder);
            AppendField(prefix + " Steuerkategorie", line.VatCategory, builder);
        }

        // Example: with 150 lines, "Positionen: 150" is printed, positions 0 to 99 are detailed,
        // and this notice is appended.
        if (invoice.Lines.Count > 100)
        {
            builder.AppendLine("Weitere Positionen werden aus Datenschutzgründen nicht aufgeführt.");
        }

        return builder.ToString();
    }

    /// <summary>
    /// An element is invalid if any of Left, Top, Width, Height or Confidence is NaN or infinite,
    /// or if the width or height is zero or negative; negative Left or Top values still pass.
    /// </summary>
    private static bool IsValidTextBounds(TextElement element) => double.IsFinite(element.Bounds.Left)
        && double.IsFinite(element.Bounds.Top)
        && double.IsFinite(element.Bounds.Width)
        && double.IsFinite(element.Bounds.Height)
        && element.Bounds.Width > 0
        && element.Bounds.Height > 0
        && double.IsFinite(element.Confidence);

    /// <summary>
    /// Only HasValue, the detection method and the evidence count are written, so field content
    /// never reaches the report, whatever T is.
    /// </summary>
    private static void AppendField<T>(string label, DetectedField<T> field, StringBuilder builder) => builder.AppendLine($"{label}: Wert={(field.HasValue ? "ja" : "nein")}; Methode={field.DetectionMethod}; Belege={field.Evidence.Count}");

    /// <summary>
    /// Each party expands into nine lines whose labels carry the party prefix, for example
    /// "Verkäufer Name: Wert=ja; Methode=...; Belege=2".
    /// </summary>
    private static void AppendField(string label, Party party, StringBuilder builder)
    {
        AppendField(label + " Name", party.Name, builder);
        AppendField(label + " Straße", party.Address.Street, builder);
        AppendField(label + " Postleitzahl", party.Address.PostalCode, builder);
        AppendField(label + " Ort", party.Address.City, builder);
        AppendField(label + " Land", party.Address.CountryCode, builder);
        AppendField(label + " USt-IdNr.", party.VatId, builder);
        AppendField(label + " Ansprechpartner", party.ContactName, builder);
        AppendField(label + " E-Mail", party.Email, builder);
        AppendField(label + " Telefon", party.Phone, builder);
    }
}
