/*
 * Builds an invoice by running a baseline extractor for a preview and then merging in field values
 * from a mapping worker, where every mapped value must point at a real text element of the
 * document. Apply keeps anything the user confirmed, rebuilds parties, invoice date and line items
 * from the mapped fields, and turns each mapping issue into a review note. It then hands parties,
 * lines and totals to rule-based helpers for VAT, payment, line reconciliation and tax grouping
 * before InvoicePipeline.Enrich produces the result. If the worker or Apply fails with one of the
 * listed exception types, the preview is returned carrying a single review note instead.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Text.Json;
using App.Strings;
using DateParsing;
using InvoiceParsing;
using LANLARIO.Contracts;
using LANLARIO.Domain;

namespace LANLARIO.Extraction;
/// <summary>
/// When no baseline is passed, a new RuleBasedInvoiceExtractor is used; its output is both the base
/// that mapped values merge into and the fallback result.
/// </summary>
public sealed class SourceGroundedInvoiceExtractor(IInvoiceMappingWorker worker,
    LANLARIO.Application.IInvoiceExtractor? baseline = null) : LANLARIO.Application.IInvoiceExtractor
{
    IInvoiceMappingWorker mappingWorker=worker;
    readonly LANLARIO.Application.IInvoiceExtractor
        baselineExtractor=baseline ?? new RuleBasedInvoiceExtractor();
    public async Task<Invoice> ExtractAsync(DocumentAnalysis document,
        CancellationToken cancellationToken= default)
    {
        // The baseline runs before the worker and outside the try, so a preview exists for the
        // fallback path, and baseline exceptions propagate to the caller unchanged.
        var preview=await baselineExtractor.ExtractAsync(document,cancellationToken)
            .ConfigureAwait(false);
        try
        {
            // Apply sits inside the try, so the InvalidDataException it throws for a version
            // mismatch, bad evidence or an out-of-range line count also ends in the preview
            // fallback.
            var result=await mappingWorker.MapAsync(document,cancellationToken)
                .ConfigureAwait(false);
            return Apply(document,preview,result);
        }
        catch(Exception ex) when(ex is IOException or InvalidDataException or
            InvalidOperationException or TimeoutException or JsonException or Win32Exception)
        {
            // Privacy-safe diagnostic: stable error class only.
            var suffix=ex is FileNotFoundException
                ? StringTable.LookupString750()
                : ex is TimeoutException
                    ? StringTable.LookupString751()
                    : ex is Win32Exception
                        ? StringTable.LookupString752()
                        : StringTable.LookupString753();
            // The fallback replaces the preview's ExtractionNotes entirely with one note;
            // FileNotFoundException is tested first because it is itself an IOException.
            return preview with
            {
                ExtractionNotes=new[]
                {
                    new ExtractionReviewNote(StringTable.LookupString754(),
                        suffix+StringTable.LookupString755(),new[]
                    {
                        StringTable.GetText257(),StringTable.GetText125(),
                        StringTable.StringSlot508(),StringTable.StringSlot510(),StringTable.StringSlot537()
                    })
                }
            };
        }
    }

    /// <summary>
    /// Requires result.Ok and a matching version, otherwise throws before anything is read; the
    /// passed invoice is the preview that supplies user-confirmed and fallback values.
    /// </summary>
    public static Invoice Apply(DocumentAnalysis document,
        Invoice invoice,MappingResponse result)
    {
        if(!result.Ok||result.Version!=StringTable.StringSlot503())
            throw new InvalidDataException(StringTable.StringSlot504());
        // Every step appends here; the list is deduplicated at the end by code, message and joined
        // field list, so repeated notes collapse to one.
        var reviewNotes=new List<ExtractionReviewNote>();
        // This note is added on every successful mapping, before any field is read.
        reviewNotes.Add(new(StringTable.StringSlot505(),StringTable.StringSlot506(),new[]
        {
            StringTable.StringSlot507(),StringTable.StringSlot508(),
            StringTable.StringSlot509(),StringTable.StringSlot510()
        }));
        // Added only when the preview already has a seller VAT id.
        if(invoice.Seller.VatId.HasValue)
            reviewNotes.Add(new(StringTable.StringSlot511(),StringTable.StringSlot512(),new[]{StringTable.StringSlot513()}));
        var fields=result.Fields;
        // Lets evidence lookups find a page by number; ToDictionary throws ArgumentException if
        // two pages share a number, and that type is outside the fallback filter.
        var pagesByNumber=document.Pages.ToDictionary(x=>x.PageNumber);

        // A key with no sources yields an empty list; otherwise each source is validated, so one
        // invalid source aborts the whole Apply.
        IReadOnlyList<EvidenceReference> GetEvidence(string key)
        {
            if(!result.Sources.TryGetValue(key,out var values))
                return Array.Empty<EvidenceReference>();
            return values.Select(ToEvidence).ToArray();
        }

        EvidenceReference ToEvidence(MappingSource source)
        {
            // A source must name an existing page and an in-range element index, and its text and
            // bounds must equal that element's exactly.
            if(!pagesByNumber.TryGetValue(source.Page,out var page)||
                source.Index<0||source.Index>=page.Elements.Count)
                throw new InvalidDataException(StringTable.StringSlot731());
            var element=page.Elements[source.Index];
            if(source.Text!=element.Text||source.Bounds!=element.Bounds)
                throw new InvalidDataException(StringTable.StringSlot732());
            // Evidence is typed Ocr for OCR word elements and Native for all other element
            // sources.
            return new EvidenceReference(source.Page,
                element.Bounds,element.Text,element.Source==TextElementSource.OcrWord
                    ? EvidenceType.Ocr
                    : EvidenceType.Native);
        }

        // Missing or blank raw text gives a Missing field with the term; non-blank text without
        // evidence throws; a successful parse gives a Verified field at fixed confidence 0.85
        // whose text joins the evidence texts.
        DetectedField<T> ParseField<T>(string key,string? term,
            Func<string,T> parse)
        {
            if(!fields.TryGetValue(key,out var raw)||
                string.IsNullOrWhiteSpace(raw))
                return Detected.Missing<T>(term);
            var evidence=GetEvidence(key);
            if(evidence.Count==0)
                throw new InvalidDataException(StringTable.StringSlot733());
            try
            {
                return new DetectedField<T>(parse(raw),0.85,
                    FieldStatus.Verified,DetectionMethod.Validated,
                    string.Join(StringTable.GetText173(),evidence.Select(x=>x.Text)),
                    evidence,false,term);
            }
            catch(Exception ex) when(ex is FormatException or
                OverflowException)
            {
                // Only format and overflow failures are caught: the key gets a review note and the
                // field becomes Missing, while other exceptions escape Apply.
                reviewNotes.Add(new(StringTable.StringSlot734(),StringTable.StringSlot735(),new[]{key}));
                return Detected.Missing<T>(term);
            }
        }

        DetectedField<string> ReadText(string key,string? term=null)=>
            ParseField(key,term,static value=>value);
        // Only a leading sign and a decimal point are allowed, in invariant culture: "-12.5"
        // parses to -12.5, but "1,234.50" throws FormatException and becomes Missing with a note.
        DetectedField<decimal> ReadDecimal(string key,string? term=null)=>
            ParseField(key,term,static value=>decimal.Parse(value,
                NumberStyles.AllowLeadingSign|NumberStyles.AllowDecimalPoint,
                CultureInfo.InvariantCulture));
        // If any name or address part is user-confirmed, the whole party is kept as is; if the
        // mapping lacks the role's name key, a note is added and the party is also kept.
        Party ResolveParty(Party party,string role)
        {
            if(party.Name.UserConfirmed||party.Address.Street.UserConfirmed||
                party.Address.PostalCode.UserConfirmed||party.Address.City.UserConfirmed||
                party.Address.CountryCode.UserConfirmed)
                return party;
            if(!fields.ContainsKey(role+StringTable.StringSlot736()))
            {
                reviewNotes.Add(new(StringTable.StringSlot737(),
                    (role==StringTable.GetText257()?StringTable.StringSlot739():StringTable.StringSlot738())+StringTable.StringSlot740(),
                    new[]{role}));
                return party;
            }
            // Each unconfirmed part is replaced by its mapped value, which becomes Missing when
            // the mapping has no value for that key.
            var enriched=party with
            {
                Name=party.Name.UserConfirmed?party.Name:
                    ReadText(role+StringTable.StringSlot736(),party.Name.BusinessTermId),
                Address=new PostalAddress(
                    party.Address.Street.UserConfirmed?party.Address.Street:
                        ReadText(role+StringTable.StringSlot741(),party.Address.Street.BusinessTermId),
                    party.Address.PostalCode.UserConfirmed?
                        party.Address.PostalCode:
                        ReadText(role+StringTable.StringSlot742(),
                            party.Address.PostalCode.BusinessTermId),
                    party.Address.City.UserConfirmed?party.Address.City:
                        ReadText(role+StringTable.StringSlot743(),party.Address.City.BusinessTermId),
                    party.Address.CountryCode.UserConfirmed?
                        party.Address.CountryCode:
                        ReadText(role+StringTable.StringSlot744(),
                            party.Address.CountryCode.BusinessTermId))
            };
            // City and country are then adjusted by CityCountryFixer with a second argument that
            // depends on the role.
            enriched=enriched with
            {
                Address=CityCountryFixer.FixCityCountry(
                    enriched.Address,role==StringTable.GetText257()
                        ?StringTable.GetText231():StringTable.GetText230())
            };
            // Contact name, email and phone are resolved only for the role string passed with the
            // seller.
            if(role==StringTable.GetText257())
            {
                // True only if name, street, postal code and city all have values on both sides
                // and compare equal after Canonical.
                var partyFieldsMatch=
                    SameNormalizedValue(party.Name,enriched.Name) &&
                    SameNormalizedValue(party.Address.Street,enriched.Address.Street) &&
                    SameNormalizedValue(party.Address.PostalCode,enriched.Address.PostalCode) &&
                    SameNormalizedValue(party.Address.City,enriched.Address.City);
                // True when any issue kind contains the first string and at least one of the other
                // three, compared ordinally.
                var hasMappingIssues=
                    result.Issues.Any(static issue=>
                        issue.Kind.Contains(StringTable.StringSlot728(),StringComparison.Ordinal) &&
                        (issue.Kind.Contains(StringTable.StringSlot529(),StringComparison.Ordinal) ||
                        issue.Kind.Contains(StringTable.GetText166(),StringComparison.Ordinal) ||
                        issue.Kind.Contains(StringTable.GetText13(),StringComparison.Ordinal)));
                enriched=enriched with
                {
                    ContactName=ResolveTextField(StringTable.StringSlot745(),party.ContactName),
                    Email=ResolveTextField(StringTable.StringSlot746(),party.Email),
                    Phone=ResolveTextField(StringTable.StringSlot747(),party.Phone)
                };
                // Returns the mapped value unless it is empty while the party matched, no such
                // issues exist, and the preview value has evidence; only then is the preview value
                // kept.
                DetectedField<string> ResolveTextField(string key,DetectedField<string> missing)
                {
                    if(missing.UserConfirmed)return missing;
                    var value=ReadText(key,missing.BusinessTermId);
                    if(value.HasValue||!partyFieldsMatch||hasMappingIssues||
                        !missing.HasValue||missing.Evidence.Count==0)return value;
                    // The mapping omitted a value this same supplier already had;
                    // keep that value together with its evidence.
                    reviewNotes.Add(new(StringTable.LookupString748(),StringTable.LookupString749(),new[]{key}));
                    return missing;
                }
            }
            return enriched;
        }

        // The seller is resolved against VAT data only after the buyer exists, because
        // ResolveVatParty takes both parties.
        var seller=ResolveParty(invoice.Seller,StringTable.GetText257());
        var buyer=ResolveParty(invoice.Buyer,StringTable.GetText125());
        seller=RuleBasedInvoiceExtractor.ResolveVatParty(document,seller,buyer);
        seller=RuleBasedInvoiceExtractor.ResolveParty(document,seller);

        // A user-confirmed date is kept; a matching issue forces Missing; a non-blank mapped value
        // is parsed exactly with a fixed format; otherwise a preview date stays and gets a note.
        var previewDate=invoice.Header.InvoiceDate;
        DetectedField<DateOnly> date=previewDate;
        if(!date.UserConfirmed)
        {
            if(result.Issues.Any(static issue=>issue.Kind==StringTable.StringSlot543()))
                date=Detected.Missing<DateOnly>(StringTable.GetText137());
            else if(!string.IsNullOrWhiteSpace(fields.GetValueOrDefault(StringTable.StringSlot508())))
            {
                date=ParseField(StringTable.StringSlot508(),StringTable.GetText137(),static item=>DateOnly.ParseExact(
                    item,StringTable.GetText215(),CultureInfo.InvariantCulture));
            }
            else if(date.HasValue)
            {
                reviewNotes.Add(new(StringTable.StringSlot514(),StringTable.StringSlot515(),new[]{StringTable.StringSlot508()}));
            }
        }
        // This flag blocks reuse of preview line details below and, later, lets totals be read
        // from the mapping.
        var missingLines=result.Issues.Any(issue=>issue.Kind==StringTable.StringSlot542());
        var lines=new List<InvoiceLine>();
        // The line count is capped before this loop, so a forged size
        // cannot drive an unbounded loop.
        if(!int.TryParse(fields.GetValueOrDefault(StringTable.StringSlot516()),out var count)||
            count<0||count>10000)
            throw new InvalidDataException(StringTable.StringSlot517());
        // If any preview line has any user-confirmed field, all preview lines are kept and no
        // mapped line is read, though the count has still been validated.
        if(invoice.Lines.Any(static x=>x.Description.UserConfirmed||
            x.Quantity.UserConfirmed||x.UnitCode.UserConfirmed||
            x.UnitPrice.UserConfirmed||x.NetAmount.UserConfirmed||
            x.VatRate.UserConfirmed||x.VatCategory.UserConfirmed||
            x.Discount.UserConfirmed||x.Charge.UserConfirmed))
            lines.AddRange(invoice.Lines);
        else for(var i=0;i<count;i++)
        {
            // Field keys use the zero-based loop index while line ids are one-based, so index 0
            // produces id "1".
            var prefix=StringTable.StringSlot518()+i+StringTable.StringSlot519();
            var description=ReadText(prefix+StringTable.StringSlot520(),StringTable.GetText301());
            var net=ReadDecimal(prefix+StringTable.StringSlot521(),StringTable.GetText305());
            // A preview line counts as matching when its canonical description and net amount
            // equal the mapped ones; its details are reused only for a single match and when lines
            // are not flagged missing.
            var exact=invoice.Lines.Where(x=>
                x.Description.HasValue &&
                description.HasValue &&
                Canonical(x.Description.Value)==
                    Canonical(description.Value) &&
                x.NetAmount.HasValue &&
                net.HasValue &&
                x.NetAmount.Value==net.Value).ToArray();
            var preview=!missingLines && exact.Length==1 ? exact[0] : null;
            // Discount and charge come only from the matched preview line; VAT rate and category
            // fall back to it only when their key is absent, while a present but blank value
            // yields Missing.
            lines.Add(new((i+1).ToString(CultureInfo.InvariantCulture),i+1,
                description,
                ReadDecimal(prefix+StringTable.StringSlot522(),StringTable.GetText302()),
                ReadText(prefix+StringTable.StringSlot523(),StringTable.GetText303()),
                ReadDecimal(prefix+StringTable.StringSlot524(),StringTable.GetText304()),
                preview?.Discount??Detected.Missing<decimal>(),
                preview?.Charge??Detected.Missing<decimal>(),
                net,
                fields.GetValueOrDefault(prefix+StringTable.StringSlot525())==null
                    ?preview?.VatRate??Detected.Missing<decimal>(StringTable.GetText174())
                    :ReadDecimal(prefix+StringTable.StringSlot525(),StringTable.GetText174()),
                fields.GetValueOrDefault(prefix+StringTable.StringSlot526())==null
                    ?preview?.VatCategory??Detected.Missing<string>(StringTable.GetText176())
                    :ReadText(prefix+StringTable.StringSlot526(),StringTable.GetText176())));
        }
        // A count of 0 with no kept lines falls back to the preview's lines, so an empty mapping
        // cannot wipe out preview lines.
        if(count==0 && lines.Count==0)
            lines.AddRange(invoice.Lines);
        // Each issue becomes one note; aspects are first chosen by component and kind, and the
        // later kind checks override that choice.
        foreach(var issue in result.Issues)
        {
            var aspects=issue.Component==StringTable.StringSlot527()
                ?issue.Kind.Contains(StringTable.StringSlot394())?new[]{StringTable.StringSlot508()}
                :issue.Kind.Contains(StringTable.StringSlot528())?new[]{StringTable.GetText125()}
                :issue.Kind.Contains(StringTable.StringSlot529())||issue.Kind.Contains(StringTable.GetText166())||issue.Kind.Contains(StringTable.GetText13())?new[]{StringTable.StringSlot509()}
                :issue.Kind.Contains(StringTable.StringSlot530())?new[]{StringTable.GetText257()}:new[]{StringTable.StringSlot507()}
                :[StringTable.StringSlot510()];
            var rowNumber=issue.LineIndex;
            // Row issues name their row with LineIndex as given, while the location adds 1, so
            // LineIndex 2 is shown as row 3.
            if(rowNumber!=null && (issue.Kind==StringTable.StringSlot531()||issue.Kind==StringTable.StringSlot532()))
                aspects=[StringTable.StringSlot518()+rowNumber+StringTable.StringSlot533()];
            // Aspects become every line whose VAT rate is exactly 0, by zero-based index, and may
            // be an empty list.
            if(issue.Kind==StringTable.StringSlot534())
                aspects=lines.Select((line,index)=>(line,index))
                    .Where(x=>x.line.VatRate.HasValue &&
                        x.line.VatRate.Value==0m)
                    .Select(x=>StringTable.StringSlot518()+x.index+StringTable.StringSlot729())
                    .ToArray();
            if(issue.Kind==StringTable.StringSlot535())
                aspects=[];
            if(issue.Kind==StringTable.StringSlot536())
                aspects=[StringTable.StringSlot507(),StringTable.StringSlot508(),StringTable.StringSlot510(),StringTable.StringSlot537()];
            // The component decides the location first; only otherwise does a LineIndex give a row
            // location, and without one a default is used.
            var location=issue.Component==StringTable.GetText203()
                ?StringTable.StringSlot541()
                :issue.Component==StringTable.StringSlot527()
                    ?StringTable.StringSlot540()
                    :(rowNumber is {} value
                    ? StringTable.StringSlot539()+(value+1)
                    : StringTable.StringSlot538());
            // Guidance is picked by exact kind equality; any unlisted kind gets the default text.
            var guidance=issue.Kind switch
            {
                var kind when kind==StringTable.StringSlot542()=>StringTable.StringSlot548(),
                var kind when kind==StringTable.StringSlot534()=>StringTable.StringSlot549(),
                var kind when kind==StringTable.StringSlot536()=>StringTable.StringSlot550(),
                var kind when kind==StringTable.StringSlot543()=>StringTable.StringSlot551(),
                var kind when kind==StringTable.StringSlot544()=>StringTable.StringSlot552(),
                var kind when kind==StringTable.StringSlot545()=>StringTable.StringSlot553(),
                var kind when kind==StringTable.StringSlot546()=>StringTable.StringSlot554(),
                var kind when kind==StringTable.StringSlot531()||kind==StringTable.StringSlot532()=>StringTable.StringSlot555(),
                var kind when kind==StringTable.StringSlot547()=>StringTable.StringSlot556(),
                var kind when kind==StringTable.StringSlot535()=>StringTable.StringSlot557(),
                _=>StringTable.StringSlot558()
            };
            // The note code is a fixed prefix followed by the raw issue kind, so distinct kinds
            // stay distinct notes.
            reviewNotes.Add(new(StringTable.StringSlot559()+issue.Kind,
                location+StringTable.StringSlot560()+guidance,aspects));
        }
        var totals=invoice.Totals;
        // Mapped totals are read only when lines were flagged missing, and only to fill amounts
        // the preview lacks.
        if(missingLines)
        {
            if(!totals.TaxExclusiveAmount.HasValue)
                totals=totals with{TaxExclusiveAmount=ReadDecimal(StringTable.StringSlot561(),StringTable.GetText119())};
            if(!totals.TaxInclusiveAmount.HasValue)
                totals=totals with{TaxInclusiveAmount=ReadDecimal(StringTable.StringSlot562(),StringTable.GetText123())};
        }
        // Continuation descriptions are merged first, then lines are reconciled against grouped
        // page-line text, full page text and the three totals.
        var detectedLines=RuleBasedInvoiceExtractor.ReconcileLineItems(document,
            InvoiceLineExtractor.MergeContinuationDescriptions(document,lines),
            string.Join(StringTable.GetText134(),LineExtractor.GroupPageLines(document,false)
                .Select(x=>x.Text)),
            string.Join(StringTable.GetText134(),document.Pages.Select(x=>x.Text)),
            totals.TaxExclusiveAmount,totals.TaxAmount,totals.TaxInclusiveAmount);
        // Payment data is resolved with the final seller and buyer, and taxes are grouped from the
        // reconciled lines rather than from the raw mapped lines.
        return InvoicePipeline.Enrich(document,invoice with
        {
            Seller=seller,
            Buyer=buyer,
            Header=invoice.Header with{InvoiceDate=date},
            Payment=RuleBasedInvoiceExtractor.ResolveBic(document,
                RuleBasedInvoiceExtractor.ResolvePaymentInformation(document,invoice.Payment,
                    seller,buyer),seller,buyer),
            Totals=totals,
            Lines=detectedLines,
            Taxes=RuleBasedInvoiceExtractor.GroupTaxBreakdowns(detectedLines),
            ExtractionNotes=reviewNotes.DistinctBy(x=>(x.Code,x.Message,
                string.Join(StringTable.StringSlot730(),x.Fields))).ToArray()
        });
    }

    /// <summary>
    /// Uppercases in invariant culture, applies a fixed regex replacement and trims, so casing and
    /// the replaced characters do not affect comparisons.
    /// </summary>
    static string Canonical(string value)=>Regex.Replace(
        value.ToUpperInvariant(),StringTable.GetText206(),StringTable.GetText115()).Trim();

    /// <summary>
    /// Two missing values never count as equal; both sides must have a value.
    /// </summary>
    internal static bool SameNormalizedValue(DetectedField<string> left,DetectedField<string> right)=>
        left.HasValue && right.HasValue && Canonical(left.Value)==Canonical(right.Value);
}
