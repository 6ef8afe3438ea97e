/*
 * Checks the delivery date and service period in an invoice header and returns error-severity
 * issues. An expired delivery date and an inconsistent period are each reported once. An invoice
 * with no timing at all is reported unless it is a correction or one of those issues already
 * covers the gap. Finally, each present timing field that is not expired or failed must be
 * user-confirmed.
 */
using LANLARIO.Domain;

namespace LANLARIO.Application;

/// <summary>
/// Schema-level reading-layer consistency of the three service-date fields: an invoice other than a
/// correction needs a delivery date or a service period, the period must be complete and ordered,
/// no field may be expired, and every present field must be user-confirmed.
/// </summary>
public sealed class InvoiceServiceTimingValidator
{
    public IReadOnlyList<ValidationIssue> Validate(Invoice invoice)
    {
        ArgumentNullException.ThrowIfNull(invoice);

        var header = invoice.Header;
        var issues = new List<ValidationIssue>();

        var delivery = header.DeliveryDate;
        var start = header.ServicePeriodStart;
        var end = header.ServicePeriodEnd;

        if (delivery.Status == FieldStatus.Expired)
        {
            issues.Add(new ValidationIssue(
                "timing_field_expired",
                Polish.TimingFieldExpired,
                ValidationSeverity.Error,
                InvoiceDocumentFields.DeliveryDate));
        }

        // The period is inconsistent when either bound is expired, when only one bound is present,
        // or when the start falls after the end; for example a start of 10 March with no end.
        var rangeExpired = start.Status == FieldStatus.Expired || end.Status == FieldStatus.Expired;
        var rangeInconsistent = rangeExpired || (start.HasValue != end.HasValue)
                                || (start.HasValue && end.HasValue && start.Value > end.Value);
        if (rangeInconsistent)
        {
            issues.Add(new ValidationIssue(
                "timing_range_inconsistent",
                Polish.TimingRangeInconsistent,
                ValidationSeverity.Error,
                InvoiceDocumentFields.ServicePeriodStart));
        }

        // Corrections may carry no timing.
        switch (header.Type)
        {
            case InvoiceType.Correction:
                break;
            default:
                // Skipped when the delivery date is expired or the period is inconsistent, so a
                // single underlying problem yields one issue instead of two.
                if (!delivery.HasValue && !start.HasValue && !end.HasValue
                    && delivery.Status != FieldStatus.Expired && !rangeInconsistent)
                {
                    issues.Add(new ValidationIssue(
                        "timing_missing",
                        Polish.TimingMissing,
                        ValidationSeverity.Error,
                        InvoiceDocumentFields.DeliveryDate));
                }

                break;
        }

        AddUnconfirmedIssue(delivery, InvoiceDocumentFields.DeliveryDate, issues);
        AddUnconfirmedIssue(start, InvoiceDocumentFields.ServicePeriodStart, issues);
        AddUnconfirmedIssue(end, InvoiceDocumentFields.ServicePeriodEnd, issues);

        return issues;
    }

    private static void AddUnconfirmedIssue<T>(DetectedField<T> field, string path, ICollection<ValidationIssue> issues)
    {
        // Expired and failed fields are excluded here, since they cannot be confirmed and expiry
        // is reported separately above.
        if (field.HasValue
            && field.Status != FieldStatus.Expired
            && field.Status != FieldStatus.Failed
            && !field.UserConfirmed)
        {
            issues.Add(new ValidationIssue(
                "timing_field_unconfirmed",
                Polish.TimingNotUserConfirmed,
                ValidationSeverity.Error,
                path));
        }
    }
}
