/*
 * Applies a reviewer's edits to an extracted invoice without changing it: every public method
 * takes an Invoice and returns a copy built with record with-expressions, replacing only the
 * nested records it touches. Edited values go into DetectedField wrappers through the Set helpers
 * near the end. Blank strings and null numbers or dates become missing fields that keep the old
 * business term id, and other input is stored as a user value, with text trimmed. Received
 * payments and attachments are matched to existing entries by id, while adjustments and preceding
 * invoices are matched by position. Only RemoveLine recomputes the tax breakdown and line net
 * total, so a caller that changes line amounts, rates or categories must call
 * RecalculateLineTotals afterwards to keep Taxes and Totals in step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LANLARIO.Domain;

namespace LANLARIO.Application;

/// <summary>
/// Has no fields, so each method's result depends only on its arguments, plus fresh GUIDs where new
/// ids are needed.
/// </summary>
public sealed class InvoiceReviewEditor
{
    /// <summary>
    /// Rebuilds the received payments in the order of values. Existing payments whose id is not
    /// listed are dropped, and each listed one uses its old detected fields as the base for Set, so
    /// business term ids survive the edit.
    /// </summary>
    public Invoice SetReceivedPayments(Invoice invoice, IReadOnlyList<ReceivedPaymentEdit> values)
    {
        ArgumentNullException.ThrowIfNull(invoice); ArgumentNullException.ThrowIfNull(values);
        // Indexes the current payments by ordinal id; if the invoice already holds duplicate ids,
        // only the first one serves as a base.
        var old = invoice.ReceivedPayments.GroupBy(x=>x.Id,StringComparer.Ordinal).ToDictionary(x=>x.Key,x=>x.First(),StringComparer.Ordinal);
        var result = values.Select(v=>{
            // A blank id gets a new GUID from Key, so it never matches an old payment and starts
            // from all-missing fields and an empty allocation list.
            var id=Key(v.Id); var o=old.GetValueOrDefault(id) ?? new ReceivedPayment(id,Detected.Missing<bool>(),Detected.Missing<string>(),Detected.Missing<DateOnly>(),Detected.Missing<DateOnly>(),Detected.Missing<string>(),[]);
            // Allocations are matched only within the same payment, so an allocation id moved to
            // another payment starts from missing fields.
            var oldAllocations=o.Allocations.GroupBy(x=>x.Id,StringComparer.Ordinal).ToDictionary(x=>x.Key,x=>x.First(),StringComparer.Ordinal);
            // The VAT category is upper-cased before Set, which trims it and turns a blank value
            // into a missing field; null decimal amounts become missing.
            var allocations=v.Allocations.Select(a=>{var aid=Key(a.Id);var oa=oldAllocations.GetValueOrDefault(aid)??new ReceivedPaymentAllocation(aid,Detected.Missing<string>(),Detected.Missing<decimal>(),Detected.Missing<decimal>(),Detected.Missing<decimal>(),Detected.Missing<decimal>(),Detected.Missing<string>(),Detected.Missing<string>());return new ReceivedPaymentAllocation(aid,Set(oa.VatCategory,a.VatCategory.ToUpperInvariant()),Set(oa.VatRate,a.VatRate),Set(oa.NetAmount,a.NetAmount),Set(oa.TaxAmount,a.TaxAmount),Set(oa.GrossAmount,a.GrossAmount),Set(oa.ExemptionReason,a.ExemptionReason),Set(oa.ExemptionReasonCode,a.ExemptionReasonCode));}).ToArray();
            // Throws ArgumentException if two allocations of this payment end with the same id;
            // blank ids each get their own GUID and so cannot collide.
            EnsureUnique(allocations.Select(a=>a.Id));
            // PaymentMonth is an init property outside the constructor; a null month is mapped to
            // an empty string so that Set stores it as missing.
            return new ReceivedPayment(id,Set(o.Received,v.Received),Set(o.InvoiceNumber,v.InvoiceNumber),Set(o.InvoiceDate,v.InvoiceDate),Set(o.PaymentDate,v.PaymentDate),Set(o.ReceiptReference,v.ReceiptReference),allocations){PaymentMonth=Set(o.PaymentMonth,v.PaymentMonth??string.Empty)};
        }).ToArray();
        // Runs after every payment is built, so a duplicate payment id throws and no partial
        // result is returned.
        EnsureUnique(result.Select(x=>x.Id));
        return invoice with { ReceivedPayments=result };
    }
    public Invoice SetInvoiceNumber(Invoice invoice,string value)=>invoice with{Header=invoice.Header with{InvoiceNumber=Set(invoice.Header.InvoiceNumber,value)}};
    /// <summary>
    /// The date is not nullable here, so the invoice date can be replaced but never cleared.
    /// </summary>
    public Invoice SetInvoiceDate(Invoice invoice,DateOnly value)=>invoice with{Header=invoice.Header with{InvoiceDate=invoice.Header.InvoiceDate.WithUserValue(value)}};
    /// <summary>
    /// Upper-cased before Set trims it, so " eur " is stored as "EUR".
    /// </summary>
    public Invoice SetCurrency(Invoice invoice,string value)=>invoice with{Header=invoice.Header with{Currency=Set(invoice.Header.Currency,value.ToUpperInvariant())}};
    public Invoice SetSellerName(Invoice invoice,string value)=>invoice with{Seller=invoice.Seller with{Name=Set(invoice.Seller.Name,value)}};
    public Invoice SetBuyerName(Invoice invoice,string value)=>invoice with{Buyer=invoice.Buyer with{Name=Set(invoice.Buyer.Name,value)}};
    /// <summary>
    /// The address is rebuilt through its constructor, so LargeCustomerAddress, an init property,
    /// is copied over explicitly; without it the new address would not carry the existing flag.
    /// </summary>
    public Invoice SetSellerAddress(Invoice invoice,string street,string postalCode,string city,string countryCode)=>invoice with{Seller=invoice.Seller with{Address=new PostalAddress(Set(invoice.Seller.Address.Street,street),Set(invoice.Seller.Address.PostalCode,postalCode),Set(invoice.Seller.Address.City,city),Set(invoice.Seller.Address.CountryCode,countryCode.ToUpperInvariant())){LargeCustomerAddress=invoice.Seller.Address.LargeCustomerAddress}}};
    public Invoice SetBuyerAddress(Invoice invoice,string street,string postalCode,string city,string countryCode)=>invoice with{Buyer=invoice.Buyer with{Address=new PostalAddress(Set(invoice.Buyer.Address.Street,street),Set(invoice.Buyer.Address.PostalCode,postalCode),Set(invoice.Buyer.Address.City,city),Set(invoice.Buyer.Address.CountryCode,countryCode.ToUpperInvariant())){LargeCustomerAddress=invoice.Buyer.Address.LargeCustomerAddress}}};
    /// <summary>
    /// The seller flag picks which party's address is changed; the confirmation is stored as a user
    /// value even when false.
    /// </summary>
    public Invoice SetLargeCustomerAddress(Invoice invoice,bool seller,bool confirmed) => seller
        ? invoice with{Seller=invoice.Seller with{Address=invoice.Seller.Address with{LargeCustomerAddress=invoice.Seller.Address.LargeCustomerAddress.WithUserValue(confirmed)}}}
        : invoice with{Buyer=invoice.Buyer with{Address=invoice.Buyer.Address with{LargeCustomerAddress=invoice.Buyer.Address.LargeCustomerAddress.WithUserValue(confirmed)}}};
    /// <summary>
    /// VAT ids are trimmed and upper-cased before Set; spaces inside the id are kept.
    /// </summary>
    public Invoice SetSellerVatId(Invoice invoice,string value)=>invoice with{Seller=invoice.Seller with{VatId=Set(invoice.Seller.VatId,value.Trim().ToUpperInvariant())}};
    public Invoice SetSellerTaxNumber(Invoice invoice,string value)=>invoice with{Seller=invoice.Seller with{TaxNumber=Set(invoice.Seller.TaxNumber,value)}};
    public Invoice SetSellerIdentifier(Invoice invoice,string value)=>invoice with{Seller=invoice.Seller with{Identifier=Set(invoice.Seller.Identifier,value)}};
    public Invoice SetSellerLegalRegistrationIdentifier(Invoice invoice,string value)=>invoice with{Seller=invoice.Seller with{LegalRegistrationIdentifier=Set(invoice.Seller.LegalRegistrationIdentifier,value)}};
    public Invoice SetBuyerVatId(Invoice invoice,string value)=>invoice with{Buyer=invoice.Buyer with{VatId=Set(invoice.Buyer.VatId,value.Trim().ToUpperInvariant())}};
    public Invoice SetBuyerIdentifier(Invoice invoice,string value)=>invoice with{Buyer=invoice.Buyer with{Identifier=Set(invoice.Buyer.Identifier,value)}};
    public Invoice SetBuyerLegalRegistrationIdentifier(Invoice invoice,string value)=>invoice with{Buyer=invoice.Buyer with{LegalRegistrationIdentifier=Set(invoice.Buyer.LegalRegistrationIdentifier,value)}};
    public Invoice SetSellerElectronicContact(Invoice invoice,string electronicAddress,string contactName,string email,string phone)=>invoice with{Seller=invoice.Seller with{ElectronicAddress=Set(invoice.Seller.ElectronicAddress,electronicAddress),ContactName=Set(invoice.Seller.ContactName,contactName),Email=Set(invoice.Seller.Email,email),Phone=Set(invoice.Seller.Phone,phone)}};
    public Invoice SetSellerElectronicAddressScheme(Invoice invoice,string value)=>invoice with{Seller=invoice.Seller with{ElectronicAddressScheme=Set(invoice.Seller.ElectronicAddressScheme,value.ToUpperInvariant())}};
    public Invoice SetBuyerElectronicAddress(Invoice invoice,string value)=>invoice with{Buyer=invoice.Buyer with{ElectronicAddress=Set(invoice.Buyer.ElectronicAddress,value)}};
    public Invoice SetBuyerElectronicAddressScheme(Invoice invoice,string value)=>invoice with{Buyer=invoice.Buyer with{ElectronicAddressScheme=Set(invoice.Buyer.ElectronicAddressScheme,value.ToUpperInvariant())}};
    /// <summary>
    /// Sets both the effective Type and the DetectedType field, so the detected field also records
    /// the user's choice.
    /// </summary>
    public Invoice SetDocumentType(Invoice invoice,InvoiceType type)=>invoice with{Header=invoice.Header with{Type=type,DetectedType=invoice.Header.DetectedType.WithUserValue(type)}};
    public Invoice SetDocumentNote(Invoice invoice,string value)=>invoice with{Header=invoice.Header with{Note=Set(invoice.Header.Note,value)}};
    public Invoice SetContract(Invoice invoice,string value)=>invoice with{References=invoice.References with{Contract=Set(invoice.References.Contract,value)}};
    /// <summary>
    /// Matches values to the current preceding invoices by position: entry i uses original i as its
    /// base, and entries past the end start as missing.
    /// </summary>
    public Invoice SetPrecedingInvoices(Invoice invoice,IReadOnlyList<(string Number,DateOnly? IssueDate)> values)
    {
        var originals=InvoiceDocumentValidator.PrecedingInvoices(invoice);
        // A null issue date makes the date missing instead of keeping the old one.
        var refs=values.Select((v,i)=>{var o=i<originals.Count?originals[i]:new(Detected.Missing<string>(),Detected.Missing<DateOnly>());return new PrecedingInvoiceReference(Set(o.Number,v.Number),v.IssueDate is {} d?o.IssueDate.WithUserValue(d):Detected.Missing<DateOnly>());}).ToArray();
        // PreviousInvoice is always cleared, so the list set here is the only place preceding
        // invoices are kept. Cleared, not missing: the document validator requires a field that is
        // missing, and the list's own checks cover preceding invoices.
        return invoice with{References=invoice.References with{PrecedingInvoices=refs,PreviousInvoice=DetectedField<string?>.WithoutValue(FieldStatus.Unknown)}};}
    /// <summary>
    /// The creditor id and debtor IBAN lose ASCII spaces and are upper-cased, so "de12 3456"
    /// becomes "DE123456"; the means code and mandate are only trimmed by Set.
    /// </summary>
    public Invoice SetPaymentMeans(Invoice invoice,string code,string mandate,string creditorId,string debtorIban)=>invoice with{Payment=invoice.Payment with{MeansCode=Set(invoice.Payment.MeansCode,code),MandateReference=Set(invoice.Payment.MandateReference,mandate),CreditorIdentifier=Set(invoice.Payment.CreditorIdentifier,creditorId.Replace(" ",string.Empty,StringComparison.Ordinal).ToUpperInvariant()),DebtorIban=Set(invoice.Payment.DebtorIban,debtorIban.Replace(" ",string.Empty,StringComparison.Ordinal).ToUpperInvariant())}};
    /// <summary>
    /// Spaces are removed, and the letter case is kept as typed.
    /// </summary>
    public Invoice SetPaymentIban(Invoice invoice,string value)=>invoice with{Payment=invoice.Payment with{Iban=Set(invoice.Payment.Iban,value.Replace(" ",string.Empty,StringComparison.Ordinal))}};
    /// <summary>
    /// The BIC loses spaces and is upper-cased; the account name and reference go through Set
    /// unchanged.
    /// </summary>
    public Invoice SetPaymentDetails(Invoice invoice,string bic,string accountName,string reference)=>invoice with{Payment=invoice.Payment with{Bic=Set(invoice.Payment.Bic,bic.Replace(" ",string.Empty,StringComparison.Ordinal).ToUpperInvariant()),AccountName=Set(invoice.Payment.AccountName,accountName),PaymentReference=Set(invoice.Payment.PaymentReference,reference)}};
    /// <summary>
    /// A null due date clears it to missing; the terms text follows the blank-to-missing rule of
    /// Set.
    /// </summary>
    public Invoice SetPaymentTerms(Invoice invoice,string terms,DateOnly? dueDate)=>invoice with{Payment=invoice.Payment with{PaymentTerms=Set(invoice.Payment.PaymentTerms,terms),DueDate=dueDate is {} d?invoice.Payment.DueDate.WithUserValue(d):Detected.Missing<DateOnly>()}};

    public Invoice SetBuyerReference(Invoice invoice,string value)=>invoice with{References=invoice.References with{BuyerReference=Set(invoice.References.BuyerReference,value)}};
    public Invoice SetProject(Invoice invoice,string value)=>invoice with{References=invoice.References with{Project=Set(invoice.References.Project,value)}};
    public Invoice SetProjectName(Invoice invoice,string value)=>invoice with{References=invoice.References with{ProjectName=Set(invoice.References.ProjectName,value)}};
    /// <summary>
    /// The delivery country can be set alone or with the full address below; both routes upper-case
    /// it.
    /// </summary>
    public Invoice SetDeliveryCountryCode(Invoice invoice,string value)=>invoice with{Header=invoice.Header with{DeliveryCountryCode=Set(invoice.Header.DeliveryCountryCode,value.ToUpperInvariant())}};
    public Invoice SetDeliveryAddress(Invoice invoice,string street,string postalCode,string city,string countryCode)=>invoice with{Header=invoice.Header with{DeliveryStreet=Set(invoice.Header.DeliveryStreet,street),DeliveryPostalCode=Set(invoice.Header.DeliveryPostalCode,postalCode),DeliveryCity=Set(invoice.Header.DeliveryCity,city),DeliveryCountryCode=Set(invoice.Header.DeliveryCountryCode,countryCode.ToUpperInvariant())}};
    /// <summary>
    /// The three dates are independent: a null clears only its own date.
    /// </summary>
    public Invoice SetServiceDates(Invoice invoice,DateOnly? delivery,DateOnly? start,DateOnly? end)=>invoice with{Header=invoice.Header with{DeliveryDate=delivery is {} dd?invoice.Header.DeliveryDate.WithUserValue(dd):Detected.Missing<DateOnly>(),ServicePeriodStart=start is {} sd?invoice.Header.ServicePeriodStart.WithUserValue(sd):Detected.Missing<DateOnly>(),ServicePeriodEnd=end is {} ed?invoice.Header.ServicePeriodEnd.WithUserValue(ed):Detected.Missing<DateOnly>()}};
    public Invoice SetPurchaseOrder(Invoice invoice,string value)=>invoice with{References=invoice.References with{PurchaseOrder=Set(invoice.References.PurchaseOrder,value)}};
    public Invoice AddEmptyLine(Invoice invoice)
    {
        // The new number is one above the highest number, not the count: lines numbered 1 and 4
        // give 5, so numbers stay unique after removals.
        var next=invoice.Lines.Count==0?1:invoice.Lines.Max(x=>x.LineNumber)+1;
        // The line id is the number as invariant text. Totals are left alone, so a later
        // RecalculateLineTotals clears the tax breakdown until this line has a net amount and a
        // VAT category.
        var line=new InvoiceLine(next.ToString(CultureInfo.InvariantCulture),next,Detected.Missing<string>("Line description"),Detected.Missing<decimal>("Line quantity"),Detected.Missing<string>("Line unit code"),Detected.Missing<decimal>("Line unit price"),Detected.Missing<decimal>(),Detected.Missing<decimal>(),Detected.Missing<decimal>("Line net amount"),Detected.Missing<decimal>("Line VAT rate"),Detected.Missing<string>("Line VAT category"));
        return invoice with{Lines=[..invoice.Lines,line]};
    }
    /// <summary>
    /// Filters by line number, remaps extraction notes, then recomputes totals; an unknown number
    /// leaves the lines as they are but still recalculates.
    /// </summary>
    public Invoice RemoveLine(Invoice invoice,int lineNumber)=>RecalculateLineTotals(Replace(invoice,invoice.Lines.Where(x=>x.LineNumber!=lineNumber).ToArray()));
    public Invoice MoveLine(Invoice invoice,int lineNumber,int offset)
    {
        // Swapping positions keeps each line's LineNumber, so only the order changes and the sums
        // need no update.
        var lines=invoice.Lines.ToList();
        var current=lines.FindIndex(x=>x.LineNumber==lineNumber);
        // Only a step of -1 or 1 is accepted; an unknown line, any other offset, or a move past
        // either end returns the same invoice unchanged.
        if(current<0||offset is not (-1 or 1)||current+offset<0||current+offset>=lines.Count)return invoice;
        (lines[current],lines[current+offset])=(lines[current+offset],lines[current]);return Replace(invoice,lines);
    }
    /// <summary>
    /// Installs a new line list and rewrites extraction-note fields of the form Line[i]..., whose
    /// index refers to a position in the old list.
    /// </summary>
    private static Invoice Replace(Invoice invoice,IReadOnlyList<InvoiceLine> lines)
    {
        // Maps each line number to its new position; ToDictionary throws if two lines share a
        // number.
        var freshLineNumbers=lines.Select((x,i)=>(x.LineNumber,i)).ToDictionary(x=>x.LineNumber,x=>x.i);
        var notes=new List<ExtractionReviewNote>();
        foreach(var note in invoice.ExtractionNotes){
            // Fields that point at removed lines map to null and are filtered out by OfType.
            var fields=note.Fields.Select(ToCurrentField).OfType<string>().ToArray();
            // A note is kept if it never had fields or still has at least one; a note whose fields
            // all pointed at removed lines is dropped.
            if(note.Fields.Count==0||fields.Length>0)notes.Add(note with{Fields=[..fields]});
        }
        return invoice with{Lines=[..lines],ExtractionNotes=notes};
        // Example: old lines numbered 1, 2, 3 with 2 removed give positions {1:0, 3:1}, so
        // "Line[2].NetAmount" points at number 3 and becomes "Line[1].NetAmount", while
        // "Line[1].Quantity" points at the removed number 2 and yields null.
        string? ToCurrentField(string field){
            if(!field.StartsWith("Line[",StringComparison.Ordinal))return field;
            var end=field.IndexOf(']');
            // "Line[" is five characters, so the first ']' must be at index 6 or later to leave
            // room for a digit; a non-numeric or out-of-range index leaves the field unchanged.
            if(end<6||!int.TryParse(field.AsSpan(5,end-5),out var oldIndex)||oldIndex<0||oldIndex>=invoice.Lines.Count)return field;
            // Here invoice is the invoice before the edit, captured by the local function, so the
            // old index is read against the old order.
            return freshLineNumbers.TryGetValue(invoice.Lines[oldIndex].LineNumber,out var newIndex)?$"Line[{newIndex}]{field[(end+1)..]}":null;
        }
    }
    /// <summary>
    /// Derives the VAT breakdown and the line net total from the current lines; the single-line
    /// setters leave both as they were.
    /// </summary>
    public Invoice RecalculateLineTotals(Invoice invoice)
    {
        // Lines not subject to VAT (category O) may lack a rate, as in InvoiceTaxSummary; the line
        // setters upper-case categories so this comparison matches. With no lines, or any line missing what the
        // summary needs, the tax breakdown is cleared and the line net total becomes missing.
        if(invoice.Lines.Count<=0||!invoice.Lines.All(x=>x.NetAmount.HasValue&&x.VatCategory.HasValue&&(x.VatRate.HasValue||x.VatCategory.Value==VatCategories.NotTaxable)))
            return invoice with{Taxes=Array.Empty<TaxBreakdown>(),Totals=invoice.Totals with{LineNetAmount=Detected.Missing<decimal>("Line net amount")}};
        // Runs only after the check above, so the summary sees a net amount and a category on
        // every line, and a rate on every line that is not category O.
        var taxes=InvoiceTaxSummary.Build(invoice);
        // The sum of net amounts; for example, 100.00 and 25.50 give 125.50. The check above
        // ensures each NetAmount has a value.
        return invoice with{Taxes=taxes,Totals=invoice.Totals with{LineNetAmount=invoice.Totals.LineNetAmount.WithUserValue(invoice.Lines.Sum(x=>x.NetAmount!.Value))}};
    }
    /// <summary>
    /// A null prepaid or rounding amount clears only that amount to missing, under a fixed label
    /// rather than the old field's id.
    /// </summary>
    public Invoice SetSettlementAmounts(Invoice invoice,decimal? prepaid,decimal? rounding)=>invoice with{Totals=invoice.Totals with{PrepaidAmount=prepaid is {} p?invoice.Totals.PrepaidAmount.WithUserValue(p):Detected.Missing<decimal>("Settlement prepaid amount"),RoundingAmount=rounding is {} r?invoice.Totals.RoundingAmount.WithUserValue(r):Detected.Missing<decimal>("Settlement rounding amount")}};
    public Invoice SetAdjustments(Invoice invoice,IReadOnlyList<AdjustmentEdit> values)
    {
        // Positional: edit i uses adjustment i as its base and keeps its ReceivedPaymentId, so
        // reordering the edits moves that link to whichever adjustment lands at that index; extra
        // edits start from missing fields.
        var rebuilt=values.Select((v,i)=>{var o=i<invoice.Adjustments.Count?invoice.Adjustments[i]:new InvoiceAdjustment(v.IsCharge,Detected.Missing<decimal>(),Detected.Missing<string>(),Detected.Missing<string>(),Detected.Missing<string>(),Detected.Missing<decimal>(),Detected.Missing<decimal>(),Detected.Missing<decimal>());return new InvoiceAdjustment(v.IsCharge,Set(o.Amount,v.Amount),Set(o.Reason,v.Reason),Set(o.ReasonCode,v.ReasonCode),Set(o.VatCategory,v.VatCategory),Set(o.VatRate,v.VatRate),Set(o.BaseAmount,v.BaseAmount),Set(o.Percentage,v.Percentage)){ReceivedPaymentId=o.ReceivedPaymentId};}).ToArray();
        var totals=invoice.Totals;var had=invoice.Adjustments.Count>0;
        // Totals change only if there are adjustments now or there were before. Clearing all
        // adjustments makes both totals missing. Otherwise each total is the sum of its side, with
        // missing amounts counted as 0: allowances of 10 and missing plus a charge of 5 give an
        // allowance total of 10 and a charge total of 5, and with only charges the allowance total
        // is stored as 0.
        if(rebuilt.Length!=0||had)totals=totals with{AllowanceTotal=rebuilt.Length==0?Detected.Missing<decimal>("Document allowance total"):totals.AllowanceTotal.WithUserValue(rebuilt.Where(x=>!x.IsCharge).Sum(x=>x.Amount.HasValue?x.Amount.Value:0m)),ChargeTotal=rebuilt.Length==0?Detected.Missing<decimal>("Document charge total"):totals.ChargeTotal.WithUserValue(rebuilt.Where(x=>x.IsCharge).Sum(x=>x.Amount.HasValue?x.Amount.Value:0m))};
        return invoice with{Adjustments=rebuilt,Totals=totals};
    }
    /// <summary>
    /// All four amounts are stored as given, and no relation between them is checked here.
    /// </summary>
    public Invoice SetTotals(Invoice invoice,decimal taxExclusive,decimal tax,decimal taxInclusive,decimal payable)=>invoice with{Totals=invoice.Totals with{TaxExclusiveAmount=invoice.Totals.TaxExclusiveAmount.WithUserValue(taxExclusive),TaxAmount=invoice.Totals.TaxAmount.WithUserValue(tax),TaxInclusiveAmount=invoice.Totals.TaxInclusiveAmount.WithUserValue(taxInclusive),PayableAmount=invoice.Totals.PayableAmount.WithUserValue(payable)}};
    /// <summary>
    /// Line setters change one field through the line-number Replace and leave Taxes and
    /// LineNetAmount as they were.
    /// </summary>
    public Invoice SetLineQuantity(Invoice invoice,int lineNumber,decimal value)=>Replace(invoice,lineNumber,x=>x with{Quantity=x.Quantity.WithUserValue(value)});
    /// <summary>
    /// Each nullable value clears its field when null; the two reason strings follow the
    /// blank-to-missing rule of Set.
    /// </summary>
    public Invoice SetLinePriceAndAdjustments(Invoice invoice,int lineNumber,decimal? priceBaseQuantity,decimal? discount,string discountReason,decimal? charge,string chargeReason)=>
        Replace(invoice,lineNumber,x=>x with{PriceBaseQuantity=priceBaseQuantity is {} b?x.PriceBaseQuantity.WithUserValue(b):Detected.Missing<decimal>("Line price base quantity"),Discount=discount is {} d?x.Discount.WithUserValue(d):Detected.Missing<decimal>("Line discount"),Charge=charge is {} c?x.Charge.WithUserValue(c):Detected.Missing<decimal>("Line charge"),DiscountReason=Set(x.DiscountReason,discountReason),ChargeReason=Set(x.ChargeReason,chargeReason)});
    /// <summary>
    /// The unit code is required: a blank value throws ArgumentException instead of clearing the
    /// field, and the trimmed code is upper-cased.
    /// </summary>
    public Invoice SetLineUnitCode(Invoice invoice,int lineNumber,string value)=>Replace(invoice,lineNumber,x=>x with{UnitCode=x.UnitCode.WithUserValue(Set(value,"Line unit code").ToUpperInvariant())});
    public Invoice SetLineUnitPrice(Invoice invoice,int lineNumber,decimal value)=>Replace(invoice,lineNumber,x=>x with{UnitPrice=x.UnitPrice.WithUserValue(value)});
    public Invoice SetLineNetAmount(Invoice invoice,int lineNumber,decimal value)=>Replace(invoice,lineNumber,x=>x with{NetAmount=x.NetAmount.WithUserValue(value)});
    public Invoice SetLineVatRate(Invoice invoice,int lineNumber,decimal value)=>Replace(invoice,lineNumber,x=>x with{VatRate=x.VatRate.WithUserValue(value)});
    /// <summary>
    /// The only way to clear a line rate; RecalculateLineTotals accepts a missing rate only on
    /// category O lines.
    /// </summary>
    public Invoice ClearLineVatRate(Invoice invoice,int lineNumber)=>Replace(invoice,lineNumber,x=>x with{VatRate=Detected.Missing<decimal>("Line VAT rate")});
    public Invoice SetTaxExemption(Invoice invoice,string category,decimal rate,string reason,string code)
    {
        // A blank category throws. The upper-cased category and the exact rate form the key, so
        // "e" and "E" at rate 0 are one entry.
        category=Set(category,"Exempted VAT category").ToUpperInvariant();
        var existing=invoice.TaxExemptions.FirstOrDefault(x=>x.Category==category&&x.Rate==rate);
        // Reason and code reuse the old fields when the key exists, so their business term ids
        // survive; blank inputs make them missing.
        var exemption=new TaxExemption(category,rate,Set(existing?.Reason??Detected.Missing<string>(),reason),Set(existing?.ReasonCode??Detected.Missing<string>(),code.ToUpperInvariant()));
        // The old entry with the same key is removed and the new one appended, so an edited
        // exemption moves to the end of the list.
        return invoice with{TaxExemptions=[..invoice.TaxExemptions.Where(x=>x.Category!=category||x.Rate!=rate),exemption]};
    }
    public Invoice SetLineVatCategory(Invoice invoice,int lineNumber,string value)=>Replace(invoice,lineNumber,x=>x with{VatCategory=x.VatCategory.WithUserValue(Set(value,"Line VAT category").ToUpperInvariant())});
    /// <summary>
    /// The description is required as well, so it cannot be blanked.
    /// </summary>
    public Invoice SetLineDescription(Invoice invoice,int lineNumber,string value)=>Replace(invoice,lineNumber,x=>x with{Description=x.Description.WithUserValue(Set(value,"Line description"))});

    /// <summary>
    /// Finds the line by LineNumber, not by position, and replaces it in a fresh array from
    /// ToArray, leaving the original invoice's list as it was.
    /// </summary>
    private static Invoice Replace(Invoice invoice,int lineNumber,Func<InvoiceLine,InvoiceLine> change)
    {
        ArgumentNullException.ThrowIfNull(invoice); ArgumentNullException.ThrowIfNull(change);
        var candidate=invoice.Lines.Select((line,index)=>(line,index)).FirstOrDefault(candidate=>candidate.line.LineNumber==lineNumber);
        // A default tuple has a null line, which signals an unknown number and leads to
        // ArgumentOutOfRangeException.
        if(candidate.line is null) throw new ArgumentOutOfRangeException(nameof(lineNumber),$"Line {lineNumber} was not found.");
        var lines=invoice.Lines.ToArray(); lines[candidate.index]=change(lines[candidate.index]);
        return invoice with{Lines=lines};
    }
    /// <summary>
    /// Blank or whitespace text becomes missing under the old field's business term id; any other
    /// text is trimmed and stored as a user value.
    /// </summary>
    private static DetectedField<string> Set(DetectedField<string> old,string? value)=>string.IsNullOrWhiteSpace(value)?Detected.Missing<string>(old.BusinessTermId):old.WithUserValue(value.Trim());
    /// <summary>
    /// For required text; the name argument becomes the parameter name of the ArgumentException.
    /// </summary>
    private static string Set(string? value,string name)=>string.IsNullOrWhiteSpace(value)?throw new ArgumentException("The value is required.",name):value.Trim();
    internal static DetectedField<T> Set<T>(DetectedField<T> old,T? value) where T:struct=>value is {} v?old.WithUserValue(v):Detected.Missing<T>(old.BusinessTermId);
    /// <summary>
    /// Blank ids get a fresh GUID in "N" format, 32 hex digits; other ids are kept exactly as
    /// given, without trimming.
    /// </summary>
    internal static string Key(string? id)=>string.IsNullOrWhiteSpace(id)?Guid.NewGuid().ToString("N"):id;
    /// <summary>
    /// Uses ordinal comparison, so ids that differ only in case are distinct; it stops at the first
    /// repeat and names the parameter "values".
    /// </summary>
    internal static void EnsureUnique(IEnumerable<string> ids){var seen=new HashSet<string>(StringComparer.Ordinal);if(ids.Any(id=>!seen.Add(id)))throw new ArgumentException("Two records cannot use the same id in one edit.","values");}
    internal static DetectedField<decimal> Set(DetectedField<decimal> old,decimal? value)=>value is {} v?old.WithUserValue(v):Detected.Missing<decimal>(old.BusinessTermId);
    /// <summary>
    /// Matches attachments by id like received payments, but catches a duplicate as each edit is
    /// read, and generates blank ids inline rather than through Key.
    /// </summary>
    public Invoice SetSupportingDocuments(Invoice invoice, IReadOnlyList<SupportingDocumentEdit> values)
    {
        ArgumentNullException.ThrowIfNull(invoice);
        ArgumentNullException.ThrowIfNull(values);
        var old=invoice.SupportingDocuments.GroupBy(x=>x.Id,StringComparer.Ordinal).ToDictionary(x=>x.Key,x=>x.First(),StringComparer.Ordinal);
        var used=new HashSet<string>(StringComparer.Ordinal);
        var documents=values.Select(value=>{
            var id=string.IsNullOrWhiteSpace(value.Id)?Guid.NewGuid().ToString("N"):value.Id;
            if(!used.Add(id))throw new ArgumentException("Two attachment edits use the same id.", nameof(values));
            // A new attachment starts from missing metadata and empty content.
            var original=old.GetValueOrDefault(id)??new InvoiceSupportingDocument(id,Detected.Missing<string>(),Detected.Missing<string>(),Detected.Missing<string>(),Detected.Missing<string>(),ReadOnlyMemory<byte>.Empty);
            // Content always comes from the edit and is copied into a new array, so the existing
            // document's bytes are not reused and later changes to the edit's buffer do not reach
            // the invoice.
            return new InvoiceSupportingDocument(id,Set(original.Reference,value.Reference),Set(original.Description,value.Description),Set(original.FileName,value.FileName),Set(original.MimeType,value.MimeType),value.Content.ToArray());
        }).ToArray();
        return invoice with{SupportingDocuments=documents};
    }
}
