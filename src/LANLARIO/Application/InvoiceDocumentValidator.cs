/*
 * Runs the export checks on an invoice and derives the export note and the preceding-invoice list.
 * Validate first runs the three type-specific validators, which return nothing unless the invoice
 * type matches. It then adds its own checks: confirmation and date rules, payment-statement
 * attachments, the document code, field statuses, preceding-invoice references and line prices.
 * The static helpers are public, and Validate also calls PrecedingInvoices, so the
 * previous-invoice entry that helper adds is checked too. No state is kept, and each call creates
 * new validator and builder instances.
 */
using System.Text.RegularExpressions;
using LANLARIO.Domain;

namespace LANLARIO.Application;

public sealed class InvoiceDocumentValidator
{
    public const string GeneralFinalKind = "general-final-no-prepayments";
    public const string SettledFinalKind = "general-final-with-prepayments";
    /// <summary>
    /// ExportNote appends this text for GeneralFinalInvoice.
    /// </summary>
    public const string GeneralFinalNote = "Schlussrechnung ohne vereinnahmte Teilzahlungen.";

    /// <summary>
    /// Several invoice types share code 380. Values outside the enum yield null, and Validate
    /// reports those as blocked before it looks at the code.
    /// </summary>
    public static string? DocumentCode(InvoiceType type)
        => type switch
        {
            InvoiceType.GeneralInvoice => "380",
            InvoiceType.CorrectedInvoice => "384",
            InvoiceType.SelfBilledInvoice => "389",
            InvoiceType.PartialConstructionInvoice => "875",
            InvoiceType.GeneralFinalInvoice or InvoiceType.ReceivedPaymentStatement or InvoiceType.ReceivedAdvanceInvoice or InvoiceType.PartialInvoice or InvoiceType.AdvanceInvoice => "380",
            _ => null
        };

    /// <summary>
    /// Joins the header note (used only when it has a value) with the text required for the type,
    /// separated by a newline: note "X" on a PartialInvoice gives "X\n" plus the partial scope
    /// note. A blank or absent note yields just the required text; types without required text
    /// return the header note unchanged, which may be null.
    /// </summary>
    public static string? ExportNote(Invoice invoice)
    {
        var note = invoice.Header.Note.HasValue ? invoice.Header.Note.Value : null;
        var required = invoice.Header.Type switch
        {
            InvoiceType.GeneralFinalInvoice => GeneralFinalNote,
            InvoiceType.PartialInvoice => InvoiceGeneralPartialValidator.ScopeNote,
            InvoiceType.AdvanceInvoice => InvoiceGeneralAdvanceValidator.ScopeNote,
            InvoiceType.ReceivedAdvanceInvoice => InvoiceReceivedAdvanceValidator.ReceiptNote(
                new InvoicePaymentStatementBuilder().Build(invoice)),
            InvoiceType.ReceivedPaymentStatement => StatementReferenceNote(invoice),
            _ => null
        };
        if (required is null) return note;
        return string.IsNullOrWhiteSpace(note) ? required : note + "\n" + required;
    }

    /// <summary>
    /// Single throws unless exactly one supporting document's Id equals the payment statement's
    /// DocumentId; with no PaymentStatement the comparison is against null.
    /// </summary>
    public static InvoiceSupportingDocument StatementDocument(Invoice invoice)
        => invoice.SupportingDocuments.Single(document => document.Id == invoice.PaymentStatement?.DocumentId);

    /// <summary>
    /// Reads Reference.Value and FileName.Value without checking HasValue, and hard-codes page 1.
    /// </summary>
    public static string StatementReferenceNote(Invoice invoice)
    {
        var document = StatementDocument(invoice);
        return "Kontoauszug " + document.Reference.Value + ", Beleg " + document.FileName.Value + ", Seite 1.";
    }

    /// <summary>
    /// Returns the stored references unchanged unless PreviousInvoice has a value that no numbered
    /// reference carries. In that case, a copy is returned with one extra entry: that number and an
    /// issue date marked Missing. Example: references [A] with PreviousInvoice B gives [A, B(date
    /// missing)], and Validate's Require on that date then reports it; PreviousInvoice A gives [A].
    /// </summary>
    public static IReadOnlyList<PrecedingInvoiceReference> PrecedingInvoices(Invoice invoice)
    {
        var references = invoice.References.PrecedingInvoices;
        var previousInvoice = invoice.References.PreviousInvoice;
        if (!previousInvoice.HasValue || references.Any(reference => reference.Number.HasValue && reference.Number.Value == previousInvoice.Value))
            return references;

        var expanded = references.Append(new PrecedingInvoiceReference(previousInvoice, Detected.Missing<DateOnly>(
            "Fehlt im XRechnung-Export: Nummer und Datum der Vorrechnung muessen zusammen gemeldet werden."))).ToArray();
        return expanded;
    }

    /// <summary>
    /// Every issue is added with Error severity, in the order the checks run; an empty list means
    /// nothing was found.
    /// </summary>
    public IReadOnlyList<ValidationIssue> Validate(Invoice invoice)
    {
        ArgumentNullException.ThrowIfNull(invoice);
        var issues = new List<ValidationIssue>();
        void Add(string code, string message, string path) => issues.Add(new ValidationIssue(code, message, ValidationSeverity.Error, path));
        // Missing fields give a REQUIRED issue, ambiguous ones only when they also hold a value;
        // any other status adds nothing.
        void Require<T>(DetectedField<T> field, string path, string label)
        {
            if (field.Status == FieldStatus.Missing) Add("XRECHNUNG.REQUIRED", label + " fehlt in der XRechnung-Ableitung.", path);
            else if (field.HasValue && field.Status == FieldStatus.Ambiguous) Add("SEC.AMBIGUOUS", label + " enthält mehrdeutige Quellwerte.", path);
        }
        issues.AddRange(new InvoiceGeneralPartialValidator().Validate(invoice));
        issues.AddRange(new InvoiceGeneralAdvanceValidator().Validate(invoice));
        issues.AddRange(new InvoiceReceivedAdvanceValidator().Validate(invoice));
        // Received payments may appear only on the two receipt types.
        if (invoice.ReceivedPayments.Count > 0
            && invoice.Header.Type is not (InvoiceType.ReceivedPaymentStatement or InvoiceType.ReceivedAdvanceInvoice))
            Add("AMOUNTS.RECEIVED_PAYMENTS.TYPE", "Vereinnahmte Teilzahlungen duerfen nur bei Nachweisrechnungen oder Erhalteter Anzahlung gemeldet werden.", "Rechnungstyp");
        var h = invoice.Header;
        if (h.Type is InvoiceType.GeneralFinalInvoice or InvoiceType.ReceivedPaymentStatement)
        {
            // Needs a value, user confirmation and Confirmed status; whether the detected type
            // equals the header type is checked separately below.
            if (!h.DetectedType.HasValue || !h.DetectedType.UserConfirmed || h.DetectedType.Status != FieldStatus.Confirmed)
                Add("NRW.RECEIPT.CONFIRMATION", "Nachweisrechnung und Erhaltene Anzahlung duerfen nur nach menschlicher Bestaetigung gemeldet werden.", "Rechnungstyp");
            // A nonzero prepaid amount matters only for GeneralFinalInvoice; an absent amount
            // passes.
            if (h.Type == InvoiceType.GeneralFinalInvoice && invoice.Totals.PrepaidAmount.HasValue && invoice.Totals.PrepaidAmount.Value != 0)
                Add("NRW.RECEIPT.PREPAID_AMOUNT", "Erhaltene Anzahlung meldet die Zahlung separat; bereits erhaltener Vorschuss darf nicht zusaetzlich abgezogen werden.", "AMOUNTS");
            Require(h.DeliveryDate, "AMOUNTS.DELIVERY_DATE", "Leistungsdatum");
            Require(h.ServicePeriodStart, "AMOUNTS.SERVICE_PERIOD_START", "Leistungszeitraum");
            Require(h.ServicePeriodEnd, "AMOUNTS.SERVICE_PERIOD_END", "Leistungszeitraum");
            var partialStart = h.ServicePeriodStart; var partialEnd = h.ServicePeriodEnd;
            // Flags a half-open period or a reversed one: start set without end, or start on the
            // 10th with end on the 5th; equal dates pass.
            if (partialStart.HasValue != partialEnd.HasValue || (partialStart.HasValue && partialEnd.HasValue && partialStart.Value > partialEnd.Value))
                Add("XRECHNUNG.PARTIAL_INVOICE.PERIOD_AMBIGUOUS", "Leistungszeitraum von/bis ist nicht abgeschlossen oder liegt umgekehrt vor; aus der abgeschlossenen Leistung darf kein Datum erfunden werden.", "AMOUNTS.SERVICE_PERIOD_START");
            // A delivery date alone suffices; otherwise both period ends are needed.
            if (!h.DeliveryDate.HasValue && (!partialStart.HasValue || !partialEnd.HasValue))
                Add("XRECHNUNG.PARTIAL_INVOICE.PERFORMANCE_DATE", "Teilrechnung benötigt Datum oder vollständigen Leistungszeitraum.", "AMOUNTS.DELIVERY_DATE");
            // Skipped when there is no invoice date; a delivery date or period end later than it
            // is flagged.
            if (h.InvoiceDate.HasValue && ((h.DeliveryDate.HasValue && h.DeliveryDate.Value > h.InvoiceDate.Value)
                || (partialEnd.HasValue && partialEnd.Value > h.InvoiceDate.Value)))
                Add("XRECHNUNG.PARTIAL_INVOICE.PERFORMANCE_AFTER_INVOICE", "Der Abschließungsnachweis darf nach dem Rechnungsdatum liegen; eine Teilrechnung darf aber keine künftige Leistung vorwegnehmen.", "AMOUNTS.DELIVERY_DATE");
        }
        if (h.Type == InvoiceType.ReceivedPaymentStatement)
        {
            issues.AddRange(new InvoicePaymentStatementBuilder().Validate(invoice));
            // Binding to an attachment is checked only once a payment statement exists.
            if (invoice.PaymentStatement is null) Add("NRW.PAYMENT.BF-D1", "Der Nachweis verweist hart auf den Kontoauszug; ausgewählter sicherer Zahlungsnachweis fehlt.", "Nachweisbeleg");
            else issues.AddRange(new InvoicePaymentStatementAttachment().ValidateBinding(invoice));
            issues.AddRange(new InvoiceSupportingDocumentsValidator().Validate(invoice));
        }
        // Undefined enum values are reported as blocked and skip the document-code check.
        if (!Enum.IsDefined(h.Type))
            Add("NRW.DOCUMENT_STILL_BLOCKED", "Dokumenttyp ist nicht bei NRW-konkreter Nachweis- und Zahlungsdokumentation freigegeben.", "Rechnungstyp");
        else if (DocumentCode(h.Type) is null)
            Add("XRECHNUNG.DOCUMENT_CODE", "Dokumenttyp ist im XRechnung-Exportprofil nicht belegt.", "Rechnungstyp");
        Require(h.DetectedType, "Rechnungstyp", "Rechnungstyp");
        // Raised even when the detected type is confirmed, as long as it differs from the header
        // type.
        if (h.DetectedType.HasValue && h.DetectedType.Value != h.Type)
            Add("XRECHNUNG.CLASSIFICATION_MISMATCH", "Der aus einer LF-Rechnung erkannte Typ ist eine starke Hypothese, ersetzt aber nicht die fachliche Klassifizierung.", "Rechnungstyp");
        Require(h.Note, "Hinweis", "Hinweis");
        Require(invoice.References.Contract, "Vertragsbezug", "Vertragsbezug");
        Require(invoice.References.PreviousInvoice, "Vorrechnung", "Vorrechnung");
        // A PartialConstructionInvoice needs a note containing one of the pattern's whole words,
        // ignoring case.
        if (h.Type == InvoiceType.PartialConstructionInvoice && (!h.Note.HasValue || !Regex.IsMatch(h.Note.Value, @"\begeteilt\b|\bporcio\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)))
            Add("NRW.PARTIAL_INVOICE.HYPOTHESIS_TEXT", "Eine abgeschlossene Teilleistung wird nicht als Abschlagsspur behauptet.", "Hinweis");
        // Uses the expanded list, so indexes in the paths below include a synthesized
        // previous-invoice entry.
        var preceding = PrecedingInvoices(invoice);
        if (h.Type == InvoiceType.SelfBilledInvoice && preceding.Count == 0) Add("NRW.SCHLUSSRECHNUNG.RF-D1", "Pflichtfeld fehlt: erforderlich für Typ 389.", "Vorrechnungsnummer");
        for (var index = 0; index < preceding.Count; index++)
        {
            var reference = preceding[index]; var rf1 = $"NRW.SCHLUSSRECHNUNG[{index}]";
            // Catches blank or whitespace numbers, which Require alone would not report because
            // they still have a value.
            if (!reference.Number.HasValue || string.IsNullOrWhiteSpace(reference.Number.Value)) Add("NRW.SCHLUSSRECHNUNG.RF-D1", $"Vorrechnung {index + 1} benötigt eine nicht-leere Nummer.", $"{rf1}.Nummer");
            Require(reference.Number, $"{rf1}.Nummer", $"Vorrechnung {index + 1} Nummer");
            Require(reference.IssueDate, $"{rf1}.Datum", $"Vorrechnung {index + 1} Datum");
            // A preceding invoice may share the invoice date but not come after it.
            if (reference.IssueDate.HasValue && h.InvoiceDate.HasValue && reference.IssueDate.Value > h.InvoiceDate.Value)
                Add("NRW.SCHLUSSRECHNUNG.RF-D2", $"Vorrechnung {index + 1} darf nicht nach dem Datum der Schlussrechnung liegen.", $"{rf1}.Datum");
            // Repeated numbers need dates to tell the entries apart. Only later copies that match
            // an earlier entry on both number and date are flagged, because Take(index) looks
            // backwards. Example: [A 1.3., A 1.3.] flags index 1 only; [A 1.3., A 2.3.] flags
            // nothing; a copy without a date gets the date issue.
            if (reference.Number.HasValue && preceding.Count(candidate => candidate.Number.HasValue && candidate.Number.Value == reference.Number.Value) > 1)
            {
                if (!reference.IssueDate.HasValue) Add("NRW.SCHLUSSRECHNUNG.RF-D2", $"Vorrechnung {index + 1} benötigt Datum zur wiederholten Nummer.", $"{rf1}.Datum");
                else if (preceding.Take(index).Any(candidate => candidate.Number.HasValue && candidate.Number.Value == reference.Number.Value
                    && candidate.IssueDate.HasValue && candidate.IssueDate.Value == reference.IssueDate.Value))
                    Add("NRW.SCHLUSSRECHNUNG.RF-D1", $"Vorrechnung {index + 1} simuliert einen doppelten Eintrag.", $"{rf1}.Nummer");
            }
        }
        for (var index = 0; index < invoice.Lines.Count; index++)
        {
            var line = invoice.Lines[index];
            // Zero prices pass, and lines without a price are skipped.
            if (line.UnitPrice.HasValue && line.UnitPrice.Value < 0)
                Add("XRECHNUNG.EN16931.BT-146", $"Nettopreise dürfen in der Exportstruktur nicht negativ sein (Position {index + 1}).", $"Positionen[{index}].Nettopreis");
        }
        return issues;
    }
}
