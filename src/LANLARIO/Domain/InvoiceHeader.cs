using System;

namespace LANLARIO.Domain;

/// <summary>
/// Header-level invoice data.
/// </summary>
public sealed record InvoiceHeader(
    DetectedField<string> InvoiceNumber,
    DetectedField<DateOnly> InvoiceDate,
    DetectedField<DateOnly> DeliveryDate,
    DetectedField<DateOnly> ServicePeriodStart,
    DetectedField<DateOnly> ServicePeriodEnd,
    DetectedField<string> Currency,
    InvoiceType Type)
{
    /// <summary>
    /// Invoice type as labelled in the source document; <c>Missing</c>
    /// when the document has no visible label.
    /// </summary>
    public DetectedField<InvoiceType> DetectedType { get; init; } =
        Detected.Missing<InvoiceType>(Warnings.InvoiceTypeMissing);

    /// <summary>Free-text note from the invoice header.</summary>
    public DetectedField<string?> Note { get; init; } =
        Detected.Missing<string?>(Warnings.InvoiceNoteMissing);

    /// <summary>ISO delivery country from structured invoice data, when explicitly present.</summary>
    public DetectedField<string?> DeliveryCountryCode { get; init; } =
        Detected.Missing<string?>(Warnings.DeliveryCountryCodeMissing);

    /// <summary>Delivery street from structured invoice data, when explicitly present.</summary>
    public DetectedField<string?> DeliveryStreet { get; init; } =
        Detected.Missing<string?>(Warnings.DeliveryStreetMissing);

    /// <summary>Delivery postal code from structured invoice data, when explicitly present.</summary>
    public DetectedField<string?> DeliveryPostalCode { get; init; } =
        Detected.Missing<string?>(Warnings.DeliveryPostalCodeMissing);

    /// <summary>Delivery city from structured invoice data, when explicitly present.</summary>
    public DetectedField<string?> DeliveryCity { get; init; } =
        Detected.Missing<string?>(Warnings.DeliveryCityMissing);
}
