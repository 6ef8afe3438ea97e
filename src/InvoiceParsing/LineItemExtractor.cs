/*
 * Extract turns one page's text into invoice lines by splitting it into rows and waiting for a
 * header row made up only of recognised column headers. That header fixes the column order and
 * builds a row regex from it; each later row is matched against that regex until a row matches the
 * stop pattern. The loop carries three pieces of state across rows: the current columns, the row
 * pattern, and a buffer of pending rows. The buffer is used only for a layout of exactly
 * description then net amount, where wrapped description rows are joined onto the row that finally
 * carries the amount. Each accepted line gets evidence from page elements whose text overlaps the
 * row.
 */
using System.Text.RegularExpressions;
using App.Strings;
using DateParsing;
using LANLARIO.Application;
using LANLARIO.Contracts;
using LANLARIO.Domain;
using LANLARIO.Extraction;
using ColumnKind=DateParsing.InvoiceLineExtractor.ColumnKind;
namespace InvoiceParsing;
internal static class LineItemExtractor
{
private const string NumberPattern="-?(?:\\d{1,3}(?:[ .']\\d{3})+|\\d+)(?:[,.]\\d+)?";
/// <summary>
/// Caps the pending buffer: once it holds 40 rows, the next rejected row clears it instead of being
/// added.
/// </summary>
private const int MaxContinuationLines=40;
private static readonly Regex ColumnHeaderPattern=new(StringTable.StringSlot587(),RegexOptions.IgnoreCase);
internal static IReadOnlyList<InvoiceLine> Extract(DocumentPage page)
{
var rows=page.Text.Split(new[]{StringTable.GetText233(),StringTable.GetText134(),StringTable.GetText234()},StringSplitOptions.RemoveEmptyEntries);
ColumnKind[]?columns=null;
Regex?rowPattern=null;
var lines=new List<InvoiceLine>();
var pending=new List<string>();
foreach(var row in rows)
{
string text;
Match match;
TextElement[]elements;
EvidenceReference[]evidence;
var kinds=ColumnHeaderPattern.Matches(row).Select(m=>InvoiceLineExtractor.ClassifyColumnHeader(m.Value)).ToArray();
// A row counts as a header only if nothing is left after removing every header match and then the
// StringSlot579 pattern, every match classifies, Description and NetAmount are both present, and
// no kind repeats (for example, two Quantity headers fail the Distinct check).
if(Regex.Replace(ColumnHeaderPattern.Replace(row,StringTable.GetText156()),StringTable.StringSlot579(),StringTable.GetText156(),RegexOptions.IgnoreCase).Length==0&&
kinds.All(k=>k.HasValue)&&kinds.Contains(ColumnKind.Description)&&
kinds.Contains(ColumnKind.NetAmount)&&kinds.Distinct().Count()==kinds.Length)
{
// A later header discards buffered rows and replaces the columns and pattern, so any further table
// on the page is parsed with its own layout.
pending.Clear();
columns=kinds.Select(k=>k!.Value).ToArray();
string separator=StringTable.StringSlot580();
// The pattern is the prefix, then one fragment per column in header order joined by the separator,
// then the suffix; a kind with no fragment throws.
rowPattern=new Regex(StringTable.StringSlot581()+string.Join(separator,columns.Select(k=>k switch
{
ColumnKind.Description=>StringTable.LookupString760(),
ColumnKind.Unit=>StringTable.LookupString761(),
ColumnKind.ItemCode=>StringTable.LookupString762(),
ColumnKind.LineNumber=>StringTable.LookupString763(),
ColumnKind.Quantity=>StringTable.LookupString764(),
ColumnKind.UnitPrice=>StringTable.LookupString765(),
ColumnKind.NetAmount=>StringTable.LookupString766(),
ColumnKind.TaxRate=>StringTable.LookupString767(),
_=>throw new InvalidOperationException(StringTable.LookupString768())
}))+StringTable.StringSlot582(),RegexOptions.IgnoreCase);
continue;
}
// Rows before the first header are skipped.
if(columns is null||rowPattern is null)
continue;
if(Regex.IsMatch(row.TrimStart(),StringTable.StringSlot583(),RegexOptions.IgnoreCase))break;
bool descriptionAndAmount=columns.Length==2&&columns[0]==ColumnKind.Description&&columns[1]==ColumnKind.NetAmount;
// Only in the two-column layout is the text the pending rows joined to the trimmed current row;
// otherwise it is the raw row.
text=descriptionAndAmount ? string.Join(StringTable.GetText115(),pending.Append(row.Trim())) : row;
match=rowPattern.Match(text);
// A row is rejected when, in the two-column layout, it lacks a StringSlot584 match, or when the
// pattern fails or its amount group does not parse.
if(descriptionAndAmount&&!Regex.IsMatch(row,StringTable.StringSlot584(),RegexOptions.IgnoreCase)||
!match.Success||
!ReviewNumberParser.TryParse(match.Groups[StringTable.StringSlot521()].Value,out var amount))
{
// Rejected rows containing a letter are buffered only in the two-column layout; any other rejected
// row breaks the chain.
if(descriptionAndAmount&&row.Any(char.IsLetter)&&pending.Count<MaxContinuationLines)
{
pending.Add(row.Trim());
continue;
}
pending.Clear();
}
else
{
pending.Clear();
var description=match.Groups[StringTable.StringSlot520()].Value.Trim();
// A matched row whose description has no letter is dropped, though the buffer was already cleared.
if(description.Any(char.IsLetter))
{
string? unit=UnitCodeNormalizer.Normalize(
match.Groups[StringTable.StringSlot585()].Success?match.Groups[StringTable.StringSlot585()].Value:match.Groups[StringTable.StringSlot586()].Value);
bool hasTaxRate=ReviewNumberParser.TryParse(match.Groups[StringTable.StringSlot525()].Value,out var taxRate);
// Numbering counts accepted lines only, so dropped rows leave no gaps: the third accepted line is
// 3.
int number=lines.Count+1;
// An element is evidence when its text contains the row text or sits inside it, compared
// ordinally.
elements=page.Elements
.Where(e=>text.Contains(e.Text,StringComparison.Ordinal)||e.Text.Contains(text,StringComparison.Ordinal))
.ToArray();
evidence=elements.Select(e=>new EvidenceReference(page.PageNumber,e.Bounds,e.Text,e.Source==TextElementSource.OcrAssisted ? EvidenceType.OcrEvidence : EvidenceType.DigitalText))
.ToArray();
lines.Add(new(number.ToString(),
number,
Field(description,StringTable.GetText301()),
NumberField(StringTable.StringSlot522(),StringTable.GetText302()),
unit==null ? Detected.Missing<string>(StringTable.GetText303()) : Field(unit,StringTable.GetText303()),
NumberField(StringTable.StringSlot524(),StringTable.GetText304()),
Detected.Missing<decimal>(null),
Detected.Missing<decimal>(null),
Field(amount,StringTable.GetText305()),
hasTaxRate ? Field(taxRate,StringTable.GetText174()) : Detected.Missing<decimal>(StringTable.GetText174()),
hasTaxRate&&taxRate>0 ? Field(StringTable.GetText175(),StringTable.GetText176()) : Detected.Missing<string>(StringTable.GetText176())));
}
}
// Confidence is the lowest element confidence, capped at 0.78: elements at 0.9 and 0.6 give 0.6,
// and no elements gives 1, capped to 0.78. This local function captures the current row's text,
// elements and evidence, which are assigned before any call.
DetectedField<T> Field<T>(T value,string term)=>
new(value,Math.Min(.78,elements.Select(e=>e.Confidence).DefaultIfEmpty(1).Min()),FieldStatus.NeedsReview,DetectionMethod.ItemLineRecognition,text,evidence,
false,term);
// A group that fails to parse yields a missing field carrying the term instead of a value.
DetectedField<decimal> NumberField(string group,string term)
{
if(!ReviewNumberParser.TryParse(match.Groups[group].Value,out var value))return
Detected.Missing<decimal>(term);return
Field(value,term);}
}
return lines;
}
}
