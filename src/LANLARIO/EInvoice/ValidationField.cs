namespace LANLARIO.EInvoice;

/// <summary>
/// Field paths of preflight issues, in the form XRechnungPreflightValidator writes its locations.
/// </summary>
public static class ValidationField
{
    public const string Text = "text";
    public const string BuyerReference = "references.buyerReference";
    public const string SellerIdentifier = "seller.identifier";
    public const string PurchaseOrder = "references.purchaseOrder";
    public const string DueDate = "payment.dueDate";
    public const string PaymentTerms = "payment.paymentTerms";
    public const string SupportingDocuments = "supportingDocuments";
    public const string SupportingDocument = "supportingDocument";
}
