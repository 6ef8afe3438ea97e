/*
 * Holds the editable, string-valued fields of one invoice line under review, the unit and VAT
 * category choices offered for it, and a small holder for what a loaded file yielded. Only the
 * display number, VAT rate and VAT category raise change notifications. Setting the VAT category
 * also adjusts the VAT rate, remembering the rate held under the standard category so it can be
 * restored later. ReviewChoice pairs a stored code with the label shown for it.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace LANLARIO.App;

public sealed class InvoiceLineReviewRow : INotifyPropertyChanged
{
    private readonly string sourceHint = string.Empty;

    private string description = string.Empty;

    private string quantity = string.Empty;

    private string unitCode = string.Empty;

    private string unitPrice = string.Empty;

    private string priceBaseQuantity = string.Empty;

    private string discount = string.Empty;

    private string discountReason = string.Empty;

    private string charge = string.Empty;

    private string chargeReason = string.Empty;

    private string netAmount = string.Empty;

    private string vatRate = string.Empty;

    /// <summary>
    /// Rows start in the standard category, the only state whose rate the VatCategory setter saves.
    /// </summary>
    private string vatCategory = ReviewValueCodes.VatStandard;

    /// <summary>
    /// Filled only when the category moves away from standard, and read only when it returns there
    /// from reduced, zero or exempt.
    /// </summary>
    private string vatRateBeforeCategory = string.Empty;

    /// <summary>
    /// Each row builds its own fixed list of unit codes, exposed read-only through UnitOptions.
    /// </summary>
    private readonly IReadOnlyList<string> unitOptions =
    [
        ReviewValueCodes.UnitEach,
        ReviewValueCodes.UnitKilogram,
        ReviewValueCodes.UnitGram,
        ReviewValueCodes.UnitLiter,
        ReviewValueCodes.UnitMilliliter,
        ReviewValueCodes.UnitMeter,
        ReviewValueCodes.UnitCentimeter,
        ReviewValueCodes.UnitMillimeter,
        ReviewValueCodes.UnitBox,
        ReviewValueCodes.UnitPackage,
        ReviewValueCodes.UnitHour
    ];

    private readonly IReadOnlyList<ReviewChoice> vatCategoryOptions =
    [
        new ReviewChoice(ReviewValueCodes.VatStandard, ReviewValueCodes.VatStandardLabel),
        new ReviewChoice(ReviewValueCodes.VatReduced, ReviewValueCodes.VatReducedLabel),
        new ReviewChoice(ReviewValueCodes.VatZero, ReviewValueCodes.VatZeroLabel),
        new ReviewChoice(ReviewValueCodes.VatReverseCharge, ReviewValueCodes.VatReverseChargeLabel),
        new ReviewChoice(ReviewValueCodes.VatIntraCommunityDelivery, ReviewValueCodes.VatIntraCommunityDeliveryLabel),
        new ReviewChoice(ReviewValueCodes.VatExport, ReviewValueCodes.VatExportLabel),
        new ReviewChoice(ReviewValueCodes.VatExempt, ReviewValueCodes.VatExemptLabel)
    ];

    public int LineNumber { get; init; }

    /// <summary>
    /// Unlike LineNumber, which is fixed at creation, DisplayNumber can be reassigned and notifies
    /// on every set, even when the value is equal.
    /// </summary>
    public int DisplayNumber
    {
        get => number;
        set
        {
            number = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayNumber)));
        }
    }

    private int number;

    public string SourceHint { get => sourceHint; init => sourceHint = value; }

    public string Description { get => description; set => description = value; }

    public string Quantity { get => quantity; set => quantity = value; }

    public string UnitCode { get => unitCode; set => unitCode = value; }

    public string UnitPrice { get => unitPrice; set => unitPrice = value; }

    public string PriceBaseQuantity { get => priceBaseQuantity; set => priceBaseQuantity = value; }

    public string Discount { get => discount; set => discount = value; }

    public string DiscountReason { get => discountReason; set => discountReason = value; }

    public string Charge { get => charge; set => charge = value; }

    public string ChargeReason { get => chargeReason; set => chargeReason = value; }

    public string NetAmount { get => netAmount; set => netAmount = value; }

    public event PropertyChangedEventHandler? PropertyChanged;

    public string VatRate
    {
        get => vatRate;
        set
        {
            // Skipping equal values keeps the event from firing when VatCategory writes back the
            // rate already held.
            if (vatRate == value)
            {
                return;
            }

            vatRate = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VatRate)));
        }
    }

    public string VatCategory
    {
        get => vatCategory;
        set
        {
            if (vatCategory == value)
            {
                return;
            }

            // Only a rate held under standard is saved, so going standard to reduced to zero keeps
            // the standard rate. Example: rate 19 under standard, switch to zero saves 19 and sets
            // the zero rate; switching back to standard restores 19.
            if (vatCategory == ReviewValueCodes.VatStandard)
            {
                vatRateBeforeCategory = VatRate;
            }

            var previousCategory = vatCategory;
            vatCategory = value;
            // These assignments go through the VatRate setter, so its change event fires before
            // the VatCategory one.
            if (value == ReviewValueCodes.VatZero)
            {
                VatRate = ReviewValueCodes.VatRateZero;
            }
            else if (value == ReviewValueCodes.VatExempt)
            {
                VatRate = string.Empty;
            }
            else if (value == ReviewValueCodes.VatStandard &&
                     (previousCategory == ReviewValueCodes.VatReduced ||
                      previousCategory == ReviewValueCodes.VatZero ||
                      previousCategory == ReviewValueCodes.VatExempt))
            {
                VatRate = vatRateBeforeCategory;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VatCategory)));
        }
    }

    public IReadOnlyList<string> UnitOptions => unitOptions;

    public IReadOnlyList<ReviewChoice> VatCategoryOptions => vatCategoryOptions;
}

public sealed record ReviewChoice(string Code, string Label)
{
    /// <summary>
    /// A control that shows items through ToString displays the label, while Code stays the value
    /// kept.
    /// </summary>
    public override string ToString() => Label;
}

/// <summary>
/// What a file holds: the XML of an e-invoice, or an analysis of the PDF (both null: a PDF left to
/// the coordinator to analyse).
/// </summary>
internal sealed class DocumentResult(byte[]? xmlBytes, LANLARIO.Contracts.DocumentAnalysis? analysis)
{
    /// <summary>
    /// Returns the array as given, not a copy, so a caller's changes to it are seen by every other
    /// holder.
    /// </summary>
    public byte[]? GetXmlBytes() => xmlBytes;

    public LANLARIO.Contracts.DocumentAnalysis? GetAnalysis() => analysis;
}
