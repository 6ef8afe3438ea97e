/*
 * Checks an extracted invoice's tax data and returns every problem found as an error-severity
 * issue. It works in three passes. First it checks the syntax of the seller and buyer VAT
 * identifiers. Then it checks each line's VAT category and rate. Last, it checks the breakdowns
 * built by InvoiceTaxSummary.Build against the matching exemption declarations, then applies
 * invoice-wide rules to the set of derived categories. No state is kept between calls.
 */
using System.Text.RegularExpressions;
using LANLARIO.Domain;

namespace LANLARIO.Application;

/// <summary>
/// Validates VAT identifiers, line VAT categories and rates, and the per-category rules of the
/// derived tax breakdown, including exemption reasons and exemption reason codes.
/// </summary>
public sealed class InvoiceTaxValidator
{
    /// <summary>
    /// Ordinal comparison makes category lookups case-sensitive, so a category differing only in
    /// letter case counts as unsupported.
    /// </summary>
    private static readonly HashSet<string> SupportedCategories = new(StringComparer.Ordinal)
    {
        VatCategories.Standard, VatCategories.ZeroRated, VatCategories.Exempt,
        VatCategories.ReverseCharge, VatCategories.IntraCommunitySupply,
        VatCategories.ExtraCommunitySupply, VatCategories.NotTaxable
    };

    /// <summary>
    /// The recognised exemption reason codes, compared ordinally, so "n4" is not accepted where
    /// "N4" is.
    /// </summary>
    private static readonly HashSet<string> VatNatureCodes = new(StringComparer.Ordinal)
    {
        "N1", "N2.1", "N2.2", "N3.1", "N3.2", "N3.3", "N3.4", "N3.5", "N3.6", "N4",
        "N5", "N6.1", "N6.2", "N6.3", "N6.4", "N6.5", "N6.6", "N6.7", "N6.8", "N6.9", "N7"
    };

    /// <summary>
    /// Uses the same ordinal code set as the breakdown checks in Validate.
    /// </summary>
    internal static bool IsKnownExemptionReasonCode(string code)
    {
        return VatNatureCodes.Contains(code);
    }

    // Categories and exemption codes of the received-payment allocations. The values follow the
    // rules InvoiceReceivedPaymentsValidator applies to each: VatZero takes a positive rate and
    // its tax is recomputed, VatVatDue no rate, and the others a zero rate with an exemption
    // reason; the expected codes are those this validator expects for the same categories.
    internal const string VatZero = VatCategories.Standard;
    internal const string VatExempt = VatCategories.ZeroRated;
    internal const string VatReverseCharge = VatCategories.ReverseCharge;
    internal const string VatMarginProcedureArticle119 = VatCategories.Exempt;
    internal const string VatMarginProcedureArticle120 = VatCategories.IntraCommunitySupply;
    internal const string VatMarginProcedureArticle120Physician = VatCategories.ExtraCommunitySupply;
    internal const string VatVatDue = VatCategories.NotTaxable;
    internal const string ExemptionCodeMarginProcedure = "N4";
    internal const string ExemptionCodeMarginProcedureArticle120 = "N3.2";
    internal const string ExemptionCodeMarginProcedureArticle120Physician = "N3.1";
    internal const string ExemptionCodeVatDue = "N2.2";

    public IReadOnlyList<ValidationIssue> Validate(Invoice invoice)
    {
        var issues = new List<ValidationIssue>();

        // Pairs each identifier with the path reported on its issues, so one loop covers both
        // parties.
        foreach (var (identifier, codePath) in new[]
                 {
                     (invoice.Seller.VatId, "Seller.VatId"),
                     (invoice.Buyer.VatId, "Buyer.VatId")
                 })
        {
            // An absent identifier is skipped here; the rules on which identifiers must be present
            // come later, in the breakdown section.
            if (identifier is not { HasValue: true } present) continue;
            // A null result means the syntax is acceptable; otherwise the returned text becomes
            // the issue message.
            var syntaxError = VatIdSyntax.Error(present.Value);
            if (syntaxError is not null)
            {
                Add("VatIdSyntax", syntaxError, codePath, issues);
            }
        }

        for (var index = 0; index < invoice.Lines.Count; index++)
        {
            var line = invoice.Lines[index];
            if (line.VatCategory is not { HasValue: true } category) continue;

            var linePath = $"Invoice lines[{index}]";
            if (!SupportedCategories.Contains(category.Value))
            {
                Add(
                    "VatCategoryUnsupported",
                    $"Line {index + 1} carries a VAT category that is not supported; the derived tax treatment cannot be trusted.",
                    linePath + ".VatCategory",
                    issues);
                // An unsupported category has no defined rate rule, so its rate is not checked.
                continue;
            }

            if (category.Value == VatCategories.NotTaxable)
            {
                // A contradicted rate is flagged as well, even though it has no single value.
                if (line.VatRate is { HasValue: true } || line.VatRate.Status == FieldStatus.Contradicted)
                {
                    Add(
                        "NotTaxableLineCarriesRate",
                        $"Line {index + 1} is not subject to VAT but still exposes a VAT rate.",
                        linePath + ".VatRate",
                        issues);
                }

                continue;
            }

            if (line.VatRate is { HasValue: true } rate)
            {
                // Standard needs a strictly positive rate, and every other supported category
                // needs exactly zero. For example, Exempt at 22 is a mismatch, and so is Standard
                // at 0.
                var rateMismatch = category.Value == VatCategories.Standard ? rate.Value <= 0m : rate.Value != 0m;
                if (rateMismatch)
                {
                    Add(
                        "VatRateCategoryMismatch",
                        $"Line {index + 1} carries a VAT rate that contradicts its VAT category.",
                        linePath + ".VatRate",
                        issues);
                }
            }
        }

        var breakdowns = InvoiceTaxSummary.Build(invoice);
        foreach (var breakdown in breakdowns)
        {
            // Invariant culture keeps the rate text the same on any locale, so 10.5 is always
            // written "10.5", never "10,5".
            var derivedContext = $"Derived tax treatment '{breakdown.Category}' at rate {breakdown.Rate.ToString(System.Globalization.CultureInfo.InvariantCulture)}%";
            // Exact match on both category and rate: rates are decimal, so a 10.0 breakdown has no
            // business seeing a 10.5 exemption just because their categories coincide.
            var relatedExemptions = invoice.TaxExemptions
                .Where(exemption => exemption.Category == breakdown.Category && exemption.Rate == breakdown.Rate)
                .ToArray();

            // An ambiguous match is reported, but each matching declaration is still checked
            // below.
            if (relatedExemptions.Length > 1)
            {
                Add(
                    "ExemptionDeclarationAmbiguous",
                    "The tax breakdown matches more than one exemption declaration.",
                    derivedContext,
                    issues);
            }

            foreach (var exemption in relatedExemptions)
            {
                // Each declared reason and code goes through the field overload, which flags
                // contradicted values and values lacking evidence.
                Add(exemption.Reason, derivedContext + ".ExemptionReason", issues);
                Add(exemption.ReasonCode, derivedContext + ".ExemptionReasonCode", issues);
            }

            var reason = breakdown.ExemptionReason;
            var reasonCode = breakdown.ExemptionReasonCode;
            // This check runs for every category before the taxable branch can stop, so an
            // unrecognised code is reported even on a Standard breakdown.
            if (reasonCode is not null && !VatNatureCodes.Contains(reasonCode))
            {
                Add(
                    "ExemptionReasonCodeInvalid",
                    "The exemption reason code is not a recognized code.",
                    derivedContext + ".ExemptionReasonCode",
                    issues);
            }

            // Standard and ZeroRated are the taxable categories. They may carry no reason at all,
            // and the later category checks do not apply to them.
            if (breakdown.Category == VatCategories.Standard || breakdown.Category == VatCategories.ZeroRated)
            {
                if (reason is not null || reasonCode is not null)
                {
                    Add(
                        "ExemptionReasonNotAllowed",
                        "A taxable VAT category must not carry an exemption reason or exemption reason code.",
                        derivedContext + ".ExemptionReason",
                        issues);
                }

                continue;
            }

            // Only supported categories require a reason or code; a breakdown with any other
            // category skips this requirement.
            if (SupportedCategories.Contains(breakdown.Category) && reason is null && reasonCode is null)
            {
                Add(
                    "ExemptionReasonMissing",
                    "VAT category '" + breakdown.Category + "' requires an exemption reason or exemption reason code.",
                    derivedContext + ".ExemptionReason",
                    issues);
            }

            // Exempt and any other category not listed get null here, which turns off both of the
            // mismatch checks below.
            var expectedCode =
                breakdown.Category == VatCategories.ReverseCharge ? "N6.9" :
                breakdown.Category == VatCategories.IntraCommunitySupply ? "N3.2" :
                breakdown.Category == VatCategories.ExtraCommunitySupply ? "N3.1" :
                breakdown.Category == VatCategories.NotTaxable ? "N2.2" :
                null;
            // Matched case-insensitively, in English or Italian wording. For example, "Inversione
            // contabile" satisfies ReverseCharge.
            var expectedPattern =
                breakdown.Category == VatCategories.ReverseCharge ? "reverse\\s*charge|inversione\\s+contabile" :
                breakdown.Category == VatCategories.IntraCommunitySupply ? "intra[- ]?(community|comunitari[ao])" :
                breakdown.Category == VatCategories.ExtraCommunitySupply ? "export|esportazion[ei]" :
                breakdown.Category == VatCategories.NotTaxable ? "not\\s+subject|fuori\\s+campo" :
                null;

            // The mismatch is raised only if a reason or code is present, the code is not the
            // expected one (N6.1 is also allowed for ReverseCharge), and the reason text does not
            // match the pattern. For example, ReverseCharge with code N3.2 and reason "reverse
            // charge" passes here because the text matches. When only a code is given, the code
            // alone decides.
            if (expectedCode is not null &&
                (reason is not null || reasonCode is not null) &&
                reasonCode != expectedCode &&
                !(breakdown.Category == VatCategories.ReverseCharge && reasonCode == "N6.1") &&
                (reason is null || !Regex.IsMatch(reason, expectedPattern!, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)))
            {
                Add(
                    "ExemptionReasonMismatch",
                    "VAT category '" + breakdown.Category + "' carries an exemption reason that does not match the category.",
                    derivedContext + ".ExemptionReason",
                    issues);
            }

            // Unlike the previous check, matching reason text does not excuse a wrong code. So
            // ReverseCharge with N3.2 is always reported here.
            if (reasonCode is not null && expectedCode is not null && reasonCode != expectedCode &&
                !(breakdown.Category == VatCategories.ReverseCharge && reasonCode == "N6.1"))
            {
                Add(
                    "ExemptionReasonCodeInvalid",
                    "VAT category '" + breakdown.Category + "' carries an exemption reason code that belongs to a different category.",
                    derivedContext + ".ExemptionReasonCode",
                    issues);
            }

            // Exempt has no expected code, so the codes the other categories expect are refused
            // for it explicitly.
            if (breakdown.Category == VatCategories.Exempt &&
                reasonCode is "N6.9" or "N6.1" or "N3.2" or "N3.1" or "N2.2")
            {
                Add(
                    "ExemptionReasonCodeInvalid",
                    "An exempt VAT category must not carry an exemption reason code reserved for another category.",
                    derivedContext + ".ExemptionReasonCode",
                    issues);
            }
        }

        // The set of distinct derived categories drives the invoice-wide rules that follow.
        var breakdownKeys = breakdowns
            .Select(static breakdown => breakdown.Category)
            .ToHashSet(StringComparer.Ordinal);
        if (breakdownKeys.Contains(VatCategories.NotTaxable))
        {
            // Any second category alongside NotTaxable counts as mixing.
            if (breakdownKeys.Count > 1)
            {
                Add(
                    "NotTaxableMixedCategories",
                    "An invoice that is not subject to VAT must not contain any other VAT category.",
                    "Derived tax breakdown",
                    issues);
            }

            if (invoice.Seller.VatId.HasValue)
            {
                Add("NotTaxableWithVatId", "An invoice that is not subject to VAT must not carry a Seller.VatId.", "Seller.VatId", issues);
            }

            if (invoice.Buyer.VatId.HasValue)
            {
                Add("NotTaxableWithVatId", "An invoice that is not subject to VAT must not carry a Buyer.VatId.", "Buyer.VatId", issues);
            }
        }

        // Either buyer identifier is enough for reverse charge.
        if (breakdownKeys.Contains(VatCategories.ReverseCharge) && !invoice.Buyer.VatId.HasValue && !invoice.Buyer.LegalRegistrationIdentifier.HasValue)
        {
            Add("ReverseChargeWithoutBuyerId", "Derived tax type is Reverse charge, but neither a Buyer.VatId nor a Buyer.LegalRegistrationIdentifier is extracted.", "Buyer.VatId", issues);
        }

        if (breakdownKeys.Contains(VatCategories.IntraCommunitySupply))
        {
            // A contradicted country code is treated as missing, even when it holds a value.
            if (!invoice.Header.DeliveryCountryCode.HasValue || invoice.Header.DeliveryCountryCode.Status == FieldStatus.Contradicted)
            {
                Add("IntraCommunitySupplyWithoutDeliveryCountry", "Derived tax type is Intra-Community supply, but no usable delivery country code is extracted.", "Header.DeliveryCountryCode", issues);
            }

            if (!invoice.Buyer.VatId.HasValue)
            {
                Add("IntraCommunitySupplyWithoutBuyerVatId", "Derived tax type is Intra-Community supply, but no Buyer.VatId is extracted.", "Buyer.VatId", issues);
            }

            // A delivery date is enough by itself. Without one, both ends of the service period
            // are required.
            if (!invoice.Header.DeliveryDate.HasValue)
            {
                if (!invoice.Header.ServicePeriodStart.HasValue || !invoice.Header.ServicePeriodEnd.HasValue)
                {
                    Add("IntraCommunitySupplyWithoutDeliveryDate", "Derived tax type is Intra-Community supply, but neither a delivery date nor a complete service period is extracted.", "Header", issues);
                }
            }
        }

        if (breakdownKeys.Contains(VatCategories.IntraCommunitySupply) || breakdownKeys.Contains(VatCategories.ExtraCommunitySupply))
        {
            if (!invoice.Seller.VatId.HasValue)
            {
                Add("CrossBorderSupplyWithoutSellerVatId", "Derived tax type is Intra-Community or extra-Community supply, but no Seller.VatId is extracted.", "Seller.VatId", issues);
            }
        }

        // Applies whatever the category is. Only two uppercase letters pass, so "de" and "DEU" are
        // rejected.
        if (invoice.Header.DeliveryCountryCode.HasValue && !Regex.IsMatch(invoice.Header.DeliveryCountryCode.Value, "^[A-Z]{2}$", RegexOptions.CultureInvariant))
        {
            Add("DeliveryCountryCodeFormat", "The delivery country code is not an ISO 3166-1 alpha-2 code.", "Header.DeliveryCountryCode", issues);
        }

        return issues;
    }

    /// <summary>
    /// A contradiction is reported first and ends the check, so a field yields at most one issue.
    /// Missing evidence is only flagged when a value is actually present.
    /// </summary>
    private static void Add(DetectedField<string> field, string path, ICollection<ValidationIssue> issues)
    {
        if (field.Status == FieldStatus.Contradicted)
        {
            issues.Add(new ValidationIssue("TaxFieldContradicted", "The tax field holds contradicting values.", ValidationSeverity.Error, path));
            return;
        }

        if (field.HasValue && field.Status == FieldStatus.MissingEvidence)
        {
            issues.Add(new ValidationIssue("TaxFieldMissingEvidence", "The tax field carries a value without supporting evidence.", ValidationSeverity.Error, path));
        }
    }

    /// <summary>
    /// Every issue this validator creates carries error severity.
    /// </summary>
    private static void Add(string code, string message, string path, ICollection<ValidationIssue> issues)
    {
        issues.Add(new ValidationIssue(code, message, ValidationSeverity.Error, path));
    }
}
