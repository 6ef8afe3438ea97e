using System;

namespace LANLARIO.Domain;

/// <summary>
/// Seller's bank details, how the buyer pays, the invoice due date and "Verwendungszweck".
/// </summary>
public sealed record PaymentInformation(
    DetectedField<string> Iban,
    DetectedField<string> Bic,
    DetectedField<string> AccountName,
    DetectedField<DateOnly> DueDate,
    DetectedField<string> PaymentTerms,
    DetectedField<string> PaymentReference)
{
    /// <summary>BT-81: payment means code (UNTDID 4461), e.g. from a "SEPA-Lastschrift" label or code 58 / 59.</summary>
    public DetectedField<string> MeansCode { get; init; } = Detected.Missing<string>("not detected");

    /// <summary>BT-89: SEPA mandate reference, for a SEPA-direct-debit means code.</summary>
    public DetectedField<string> MandateReference { get; init; } = Detected.Missing<string>("not detected");

    /// <summary>BT-90: SEPA creditor identifier, also for direct debit.</summary>
    public DetectedField<string> CreditorIdentifier { get; init; } = Detected.Missing<string>("not detected");

    /// <summary>BT-91: buyer's IBAN named on the invoice itself.</summary>
    public DetectedField<string> DebtorIban { get; init; } = Detected.Missing<string>("not detected");
}
