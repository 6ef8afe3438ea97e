/*
 * Turns a byte buffer holding an XML invoice into a ReadEInvoice made of titled sections of
 * label/value pairs, plus a list of warnings. Read first rejects empty or oversized input. It then
 * streams a separate copy through a counting reader to bound depth and node counts, and only after
 * that loads the tree with XDocument, so the full tree is built only for input that passed those
 * checks. The root element's name picks one of two branches of XPath field tables. Both branches
 * feed the local helpers AddSection, AddIndexedSections and RequireValue, which share the Sections
 * and Warnings lists, the namespace manager and the Text and NormalizeValue formatting.
 */
#nullable enable
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using App.Localization;

namespace LANLARIO.EInvoice;

/// <summary>
/// Reads a UBL or CII invoice XML document and renders it as sections of labeled values.
/// </summary>
public sealed class EInvoiceReader
{
    /// <summary>Maximum XML byte size; the document is rejected if exceeded.</summary>
    public const int MaximumXmlBytes = 16 * 1024 * 1024;

    private const string UblInvoiceNamespace = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
    private const string UblCreditNoteNamespace = "urn:oasis:names:specification:ubl:schema:xsd:CreditNote-2";
    private const string CiiNamespace = "urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100";

    /// <summary>Reads a document into display sections; throws when it is unsupported or exceeds the limits.</summary>
    public ReadEInvoice Read(ReadOnlyMemory<byte> bytes)
    {
        // The bound is inclusive: a buffer of exactly 16 × 1024 × 1024 = 16,777,216 bytes is
        // accepted. An empty buffer is rejected here with the same message as an oversized one,
        // rather than surfacing later as an XML parse error.
        if (bytes.Length == 0 || bytes.Length > MaximumXmlBytes)
            throw new InvalidDataException(StringTable.GetString16());
        // ToArray copies the bytes, so the stream works on its own array and the caller's memory
        // is never read by the XML reader.
        using var byteStream = new MemoryStream(bytes.ToArray(), writable: false);
        // With DTDs prohibited, a DOCTYPE makes the reader throw, so no entities can be declared.
        // The null resolver means no external resources are fetched.
        var settings = new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Prohibit,
            XmlResolver = null,
            MaxCharactersInDocument = MaximumXmlBytes,
            MaxCharactersFromEntities = 0
        };
        // This reader is created here but consumed only by XDocument.Load further down, after the
        // counting pass has finished, so limit violations are reported before any tree is built.
        using var xmlReader = XmlReader.Create(byteStream, settings);
        // The counting pass needs a second stream over its own copy, because the load reader above
        // keeps its stream position for later and the two cannot share one.
        using var countStream = new MemoryStream(bytes.ToArray(), writable: false);
        var countSettings = new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Prohibit,
            XmlResolver = null,
            MaxCharactersInDocument = MaximumXmlBytes
        };
        int elementCount = 0;
        int attributeNodeCount = 0;
        using (var countReader = XmlReader.Create(countStream, countSettings))
        {
            // Because this pass parses the whole document, malformed XML throws from this loop
            // before XDocument.Load ever runs.
            while (countReader.Read())
            {
                // The root element has depth 0, so a node at depth 65 fails. An element at depth
                // 64 passes only if it is empty, because its text child would sit at depth 65.
                if (countReader.Depth > 64)
                    throw new InvalidDataException(StringTable.GetString17());
                // Every node the reader visits counts once, including text, whitespace and end
                // tags, plus one per attribute. For example, <a x="1">t</a> adds 2 for the start
                // tag, 1 for the text and 1 for the end tag, 4 in total.
                attributeNodeCount += 1 + countReader.AttributeCount;
                if (attributeNodeCount > 300_000)
                    throw new InvalidDataException(StringTable.GetString17());
                // The && short-circuits, so elementCount only advances on element nodes. The
                // 100,001st element, counting the root, is the one that throws.
                if (countReader.NodeType == XmlNodeType.Element && ++elementCount > 100_000)
                    throw new InvalidDataException(StringTable.GetString17());
            }
        }

        var document = XDocument.Load(xmlReader);
        var Root = document.Root ?? throw new InvalidDataException(StringTable.GetString18());
        // Two accepted root names mark the UBL path. A third name selects the other path, and any
        // other root throws NotSupportedException.
        bool ubl =
            Root.Name == XName.Get(StringTable.GetString19(), StringTable.GetString20()) ||
            Root.Name == XName.Get(StringTable.GetString21(), StringTable.GetString22());
        if (!ubl && Root.Name != XName.Get(StringTable.GetString23(), StringTable.GetString24()))
            throw new NotSupportedException(StringTable.GetString25());
        // Take(100_001) stops enumerating as soon as the limit is exceeded. Descendants excludes
        // the root, and an element with 65 ancestors lies at depth 65, so this repeats the
        // reader's depth rule on the loaded tree.
        if (Root.Descendants().Take(100_001).Count() > 100_000 ||
            Root.Descendants().Any(e => e.Ancestors().Take(65).Count() > 64))
            throw new InvalidDataException(StringTable.GetString26());

        // Every XPath expression below is resolved against this manager, so a prefix used in an
        // expression must be one of the six registered here. Otherwise XPath evaluation fails at
        // run time.
        var NamespaceManager = new XmlNamespaceManager(new NameTable());
        NamespaceManager.AddNamespace(StringTable.GetString27(), StringTable.GetString28());
        NamespaceManager.AddNamespace(StringTable.GetString29(), StringTable.GetString30());
        NamespaceManager.AddNamespace(StringTable.GetString31(), StringTable.GetString24());
        NamespaceManager.AddNamespace(StringTable.GetString32(), StringTable.GetString33());
        NamespaceManager.AddNamespace(StringTable.GetString34(), StringTable.GetString35());
        NamespaceManager.AddNamespace(StringTable.GetString36(), StringTable.GetString37());

        var Sections = new List<InvoiceDisplaySection>();
        var Warnings = new List<string>();
        // Every element matching the expression under context is converted with Text, empty
        // results are dropped, and the rest are joined with a fixed separator. No match yields an
        // empty string, which downstream code treats as an absent value.
        string SelectJoinedText(XElement context, string expression) =>
            string.Join(StringTable.GetString908(), context.XPathSelectElements(expression, NamespaceManager).Select(Text).Where(s => s.Length > 0));
        void AddSection(string title, XElement context, params (string Label, string Expression)[] fields)
        {
            // Values are normalized before the emptiness filter, so a field is hidden only when
            // its joined text is empty. Field order in the section follows the argument order.
            var visible = fields
                .Select(f => new InvoiceDisplayField(f.Label, NormalizeValue(f.Label, SelectJoinedText(context, f.Expression))))
                .Where(field => field.Value.Length > 0)
                .ToArray();
            // A section in which every field is empty is not added at all, so callers never see
            // empty sections.
            if (visible.Length > 0)
                Sections.Add(new InvoiceDisplaySection(title, visible));
        }
        void AddIndexedSections(string title, string expression, params (string Label, string Expression)[] fields)
        {
            // The index is 1-based and advances for every match, even when AddSection drops that
            // match's section as empty. Displayed numbers can therefore skip: if the second match
            // has no values, the sections read 1 and 3.
            int index = 0;
            foreach (var item in Root.XPathSelectElements(expression, NamespaceManager))
                AddSection($"{title}{StringTable.GetString309()}{++index}", item, fields);
        }
        void RequireValue(string label, string expression)
        {
            // The check runs on the whole document from the root, not on a section, and a value
            // made only of whitespace also counts as missing. The warning text is the label
            // followed by a fixed suffix.
            if (string.IsNullOrWhiteSpace(SelectJoinedText(Root, expression)))
                Warnings.Add(label + StringTable.GetString909());
        }

        // The type code is selected with a format-specific expression. Comparing it against two
        // codes decides creditNote, which then switches the line and amount section titles and two
        // of the required-value labels below.
        string typeCode = SelectJoinedText(Root, ubl ? StringTable.GetString39() : StringTable.GetString38());
        bool creditNote = typeCode == StringTable.GetString40() || typeCode == StringTable.GetString41();
        string lineTitle = creditNote ? StringTable.GetString43() : StringTable.GetString42();
        string amountTitle = creditNote ? StringTable.GetString45() : StringTable.GetString44();
        // Assigned in both branches below, so it is definitely set by the time it is checked for
        // emptiness.
        string specificationId;

        if (ubl)
        {
            specificationId = SelectJoinedText(Root, StringTable.GetString46());
            AddSection(StringTable.GetString47(), Root,
                (StringTable.GetString48(), StringTable.GetString49()), (StringTable.GetString50(), StringTable.GetString51()),
                (StringTable.GetString52(), StringTable.GetString39()), (StringTable.GetString53(), StringTable.GetString54()),
                (StringTable.GetString55(), StringTable.GetString56()), (StringTable.GetString57(), StringTable.GetString58()),
                (StringTable.GetString59(), StringTable.GetString60()), (StringTable.GetString61(), StringTable.GetString62()),
                (StringTable.GetString63(), StringTable.GetString64()), (StringTable.GetString65(), StringTable.GetString66()),
                (StringTable.GetString67(), StringTable.GetString68()), (StringTable.GetString69(), StringTable.GetString70()),
                (StringTable.GetString71(), StringTable.GetString72()), (StringTable.GetString73(), StringTable.GetString74()));
            // The three groups of repeated elements share one field list, evaluated relative to
            // each matched element. Each match becomes its own section under the same unnumbered
            // title, unlike AddIndexedSections.
            foreach (var (title, expression) in new[] { (lineTitle, StringTable.GetString75()), (amountTitle, StringTable.GetString76()), (StringTable.GetString77(), StringTable.GetString78()) })
                foreach (var item in Root.XPathSelectElements(expression, NamespaceManager))
                    AddSection(title, item,
                        (StringTable.GetString79(), StringTable.GetString80()), (StringTable.GetString81(), StringTable.GetString82()),
                        (StringTable.GetString83(), StringTable.GetString84()), (StringTable.GetString85(), StringTable.GetString86()),
                        (StringTable.GetString87(), StringTable.GetString88()), (StringTable.GetString89(), StringTable.GetString90()),
                        (StringTable.GetString91(), StringTable.GetString92()), (StringTable.GetString93(), StringTable.GetString94()),
                        (StringTable.GetString95(), StringTable.GetString96()), (StringTable.GetString97(), StringTable.GetString98()),
                        (StringTable.GetString99(), StringTable.GetString100()), (StringTable.GetString101(), StringTable.GetString102()));
            // Several indexed groups reuse label strings from the root section with different
            // expressions, so the same label can appear under different titles with values from
            // different paths.
            AddIndexedSections(StringTable.GetString103(), StringTable.GetString104(),
                (StringTable.GetString105(), StringTable.GetString49()), (StringTable.GetString106(), StringTable.GetString107()),
                (StringTable.GetString108(), StringTable.GetString109()), (StringTable.GetString110(), StringTable.GetString58()),
                (StringTable.GetString111(), StringTable.GetString112()), (StringTable.GetString113(), StringTable.GetString114()),
                (StringTable.GetString115(), StringTable.GetString116()), (StringTable.GetString117(), StringTable.GetString118()),
                (StringTable.GetString119(), StringTable.GetString120()), (StringTable.GetString121(), StringTable.GetString122()));
            AddIndexedSections(StringTable.GetString123(), StringTable.GetString124(),
                (StringTable.GetString125(), StringTable.GetString126()), (StringTable.GetString127(), StringTable.GetString128()),
                (StringTable.GetString129(), StringTable.GetString130()), (StringTable.GetString131(), StringTable.GetString132()));
            AddIndexedSections(StringTable.GetString133(), StringTable.GetString134(),
                (StringTable.GetString135(), StringTable.GetString136()), (StringTable.GetString125(), StringTable.GetString126()),
                (StringTable.GetString127(), StringTable.GetString128()), (StringTable.GetString129(), StringTable.GetString130()),
                (StringTable.GetString131(), StringTable.GetString132()));
            AddIndexedSections(StringTable.GetString137(), StringTable.GetString138(),
                (StringTable.GetString48(), StringTable.GetString49()), (StringTable.GetString50(), StringTable.GetString51()));
            AddIndexedSections(StringTable.GetString139(), StringTable.GetString140(),
                (StringTable.GetString83(), StringTable.GetString141()), (StringTable.GetString85(), StringTable.GetString142()),
                (StringTable.GetString87(), StringTable.GetString143()), (StringTable.GetString89(), StringTable.GetString144()),
                (StringTable.GetString91(), StringTable.GetString145()));
            AddIndexedSections(StringTable.GetString146(), StringTable.GetString147(),
                (StringTable.GetString148(), StringTable.GetString149()), (StringTable.GetString150(), StringTable.GetString151()),
                (StringTable.GetString119(), StringTable.GetString152()), (StringTable.GetString121(), StringTable.GetString153()),
                (StringTable.GetString154(), StringTable.GetString155()));
            // On this path this section is built once from the root. The other branch builds the
            // same title as indexed sections, one per matched element.
            AddSection(StringTable.GetString156(), Root,
                (StringTable.GetString157(), StringTable.GetString158()), (StringTable.GetString159(), StringTable.GetString160()),
                (StringTable.GetString161(), StringTable.GetString162()), (StringTable.GetString163(), StringTable.GetString164()),
                (StringTable.GetString150(), StringTable.GetString165()), (StringTable.GetString166(), StringTable.GetString167()),
                (StringTable.GetString168(), StringTable.GetString169()), (StringTable.GetString170(), StringTable.GetString171()),
                (StringTable.GetString172(), StringTable.GetString173()));
            AddIndexedSections(StringTable.GetString174(), StringTable.GetString175(),
                (StringTable.GetString176(), StringTable.GetString177()), (StringTable.GetString178(), StringTable.GetString179()),
                (StringTable.GetString180(), StringTable.GetString181()), (StringTable.GetString182(), StringTable.GetString183()),
                (StringTable.GetString184(), StringTable.GetString185()), (StringTable.GetString186(), StringTable.GetString187()),
                (StringTable.GetString188(), StringTable.GetString189()));
            AddIndexedSections(StringTable.GetString190(), StringTable.GetString191(),
                (StringTable.GetString192(), StringTable.GetString58()));
            // The six required checks use the same labels on both paths, but the expressions are
            // format-specific. Any empty result adds one warning each and never stops the read.
            RequireValue(StringTable.GetString48(), StringTable.GetString49());
            RequireValue(StringTable.GetString50(), StringTable.GetString51());
            RequireValue(creditNote ? StringTable.GetString194() : StringTable.GetString193(), StringTable.GetString195());
            RequireValue(creditNote ? StringTable.GetString197() : StringTable.GetString196(), StringTable.GetString198());
            RequireValue(StringTable.GetString53(), StringTable.GetString54());
            RequireValue(StringTable.GetString199(), StringTable.GetString200());
        }
        else
        {
            // The same root section title and most labels are reused here with expressions for the
            // other format, so the displayed layout stays comparable across both formats.
            specificationId = SelectJoinedText(Root, StringTable.GetString201());
            AddSection(StringTable.GetString47(), Root,
                (StringTable.GetString48(), StringTable.GetString202()), (StringTable.GetString50(), StringTable.GetString203()),
                (StringTable.GetString52(), StringTable.GetString38()), (StringTable.GetString57(), StringTable.GetString204()),
                (StringTable.GetString53(), StringTable.GetString205()), (StringTable.GetString59(), StringTable.GetString206()),
                (StringTable.GetString61(), StringTable.GetString207()), (StringTable.GetString63(), StringTable.GetString208()),
                (StringTable.GetString65(), StringTable.GetString209()), (StringTable.GetString67(), StringTable.GetString210()),
                (StringTable.GetString73(), StringTable.GetString211()), (StringTable.GetString69(), StringTable.GetString212()),
                (StringTable.GetString71(), StringTable.GetString213()));
            // The field list here omits one label that the other branch uses, so matching sections
            // carry one field fewer.
            foreach (var (title, expression) in new[] { (lineTitle, StringTable.GetString214()), (amountTitle, StringTable.GetString215()), (StringTable.GetString77(), StringTable.GetString216()) })
                foreach (var item in Root.XPathSelectElements(expression, NamespaceManager))
                    AddSection(title, item,
                        (StringTable.GetString79(), StringTable.GetString217()), (StringTable.GetString83(), StringTable.GetString218()),
                        (StringTable.GetString85(), StringTable.GetString219()), (StringTable.GetString87(), StringTable.GetString220()),
                        (StringTable.GetString89(), StringTable.GetString221()), (StringTable.GetString91(), StringTable.GetString222()),
                        (StringTable.GetString93(), StringTable.GetString223()), (StringTable.GetString95(), StringTable.GetString224()),
                        (StringTable.GetString97(), StringTable.GetString225()), (StringTable.GetString99(), StringTable.GetString226()),
                        (StringTable.GetString101(), StringTable.GetString227()));
            AddIndexedSections(StringTable.GetString103(), StringTable.GetString228(),
                (StringTable.GetString105(), StringTable.GetString229()), (StringTable.GetString106(), StringTable.GetString230()),
                (StringTable.GetString108(), StringTable.GetString231()), (StringTable.GetString111(), StringTable.GetString232()),
                (StringTable.GetString113(), StringTable.GetString233()), (StringTable.GetString115(), StringTable.GetString234()),
                (StringTable.GetString117(), StringTable.GetString235()), (StringTable.GetString119(), StringTable.GetString236()),
                (StringTable.GetString121(), StringTable.GetString237()));
            AddIndexedSections(StringTable.GetString238(), StringTable.GetString239(),
                (StringTable.GetString125(), StringTable.GetString240()), (StringTable.GetString127(), StringTable.GetString241()),
                (StringTable.GetString129(), StringTable.GetString242()), (StringTable.GetString131(), StringTable.GetString243()));
            AddIndexedSections(StringTable.GetString133(), StringTable.GetString244(),
                (StringTable.GetString135(), StringTable.GetString245()), (StringTable.GetString125(), StringTable.GetString240()),
                (StringTable.GetString127(), StringTable.GetString241()), (StringTable.GetString129(), StringTable.GetString242()));
            AddIndexedSections(StringTable.GetString137(), StringTable.GetString246(),
                (StringTable.GetString48(), StringTable.GetString247()), (StringTable.GetString50(), StringTable.GetString248()));
            AddIndexedSections(StringTable.GetString139(), StringTable.GetString249(),
                (StringTable.GetString83(), StringTable.GetString250()), (StringTable.GetString85(), StringTable.GetString251()),
                (StringTable.GetString87(), StringTable.GetString252()), (StringTable.GetString89(), StringTable.GetString253()),
                (StringTable.GetString91(), StringTable.GetString254()));
            AddIndexedSections(StringTable.GetString146(), StringTable.GetString255(),
                (StringTable.GetString148(), StringTable.GetString243()), (StringTable.GetString150(), StringTable.GetString256()),
                (StringTable.GetString119(), StringTable.GetString257()), (StringTable.GetString121(), StringTable.GetString258()),
                (StringTable.GetString154(), StringTable.GetString259()));
            AddIndexedSections(StringTable.GetString156(), StringTable.GetString260(),
                (StringTable.GetString157(), StringTable.GetString261()), (StringTable.GetString159(), StringTable.GetString262()),
                (StringTable.GetString161(), StringTable.GetString263()), (StringTable.GetString163(), StringTable.GetString264()),
                (StringTable.GetString150(), StringTable.GetString265()), (StringTable.GetString166(), StringTable.GetString266()),
                (StringTable.GetString168(), StringTable.GetString267()), (StringTable.GetString170(), StringTable.GetString268()),
                (StringTable.GetString172(), StringTable.GetString269()));
            AddIndexedSections(StringTable.GetString174(), StringTable.GetString270(),
                (StringTable.GetString176(), StringTable.GetString271()), (StringTable.GetString272(), StringTable.GetString273()),
                (StringTable.GetString274(), StringTable.GetString275()), (StringTable.GetString182(), StringTable.GetString276()),
                (StringTable.GetString184(), StringTable.GetString277()), (StringTable.GetString278(), StringTable.GetString279()));
            // This extra root-level section is added only on this path, between the indexed
            // groups.
            AddSection(StringTable.GetString178(), Root,
                (StringTable.GetString280(), StringTable.GetString281()));
            AddIndexedSections(StringTable.GetString190(), StringTable.GetString282(),
                (StringTable.GetString192(), StringTable.GetString283()), (StringTable.GetString55(), StringTable.GetString284()),
                (StringTable.GetString186(), StringTable.GetString285()));
            RequireValue(StringTable.GetString48(), StringTable.GetString202());
            RequireValue(StringTable.GetString50(), StringTable.GetString203());
            RequireValue(creditNote ? StringTable.GetString194() : StringTable.GetString193(), StringTable.GetString286());
            RequireValue(creditNote ? StringTable.GetString197() : StringTable.GetString196(), StringTable.GetString287());
            RequireValue(StringTable.GetString53(), StringTable.GetString205());
            RequireValue(StringTable.GetString199(), StringTable.GetString288());
        }

        // A missing specification identifier produces a warning rather than an exception, and the
        // document is still returned.
        if (specificationId.Length == 0)
            Warnings.Add(StringTable.GetString289());
        // On the UBL path, the root's local name picks between two detected-format labels. Every
        // other accepted root gets a single third label.
        string detected = ubl
            ? (Root.Name.LocalName == StringTable.GetString21() ? StringTable.GetString292() : StringTable.GetString291())
            : StringTable.GetString290();
        // The third argument is a case-insensitive substring test on the specification identifier,
        // so an empty identifier yields false. The final argument is the parsed tree serialized
        // again, not the original bytes.
        return new ReadEInvoice(detected, specificationId, specificationId.Contains(StringTable.GetString293(), StringComparison.OrdinalIgnoreCase), Sections, Warnings, document.ToString());

        static string Text(XElement element)
        {
            // element.Value concatenates the text of all descendants, so a container element
            // yields its children's text run together before trimming.
            string text = element.Value.Trim();
            // An empty value is returned as is, without unit or scheme suffixes, so
            // SelectJoinedText can still drop it as empty.
            if (text.Length == 0)
                return text;
            // Seven known unit codes are replaced by display text, and any other code is appended
            // verbatim. For example, "5" with an unlisted unit code "XYZ" becomes "5", the
            // separator, then "XYZ".
            string? unitCode = (string?)element.Attribute(StringTable.GetString294());
            if (unitCode is not null)
                text += StringTable.GetString309() + (
                    unitCode == StringTable.GetString295() ? StringTable.GetString302() :
                    unitCode == StringTable.GetString296() ? StringTable.GetString303() :
                    unitCode == StringTable.GetString297() ? StringTable.GetString304() :
                    unitCode == StringTable.GetString298() ? StringTable.GetString305() :
                    unitCode == StringTable.GetString299() ? StringTable.GetString306() :
                    unitCode == StringTable.GetString300() ? StringTable.GetString307() :
                    unitCode == StringTable.GetString301() ? StringTable.GetString308() :
                    unitCode);
            // The scheme suffix is appended after any unit suffix, so an element carrying both
            // attributes reads value, unit, then scheme.
            XAttribute? schemeId = element.Attribute(StringTable.GetString310());
            if (schemeId is not null)
                text += StringTable.GetString309() + schemeId.Value;
            return text;
        }
        static string NormalizeValue(string label, string value)
        {
            // For the type-code label, five exact codes are mapped to display text and anything
            // else passes through unchanged. This label never reaches the date handling below.
            if (label == StringTable.GetString52())
            {
                if (value == StringTable.GetString311())
                    return StringTable.GetString314();
                if (value == StringTable.GetString312())
                    return StringTable.GetString315();
                if (value == StringTable.GetString313())
                    return StringTable.GetString316();
                if (value == StringTable.GetString40())
                    return StringTable.GetString317();
                if (value == StringTable.GetString41())
                    return StringTable.GetString318();
                return value;
            }
            // Date formatting is attempted only for labels that contain one marker, compared
            // case-insensitively, or that start with another, compared ordinally. All other labels
            // pass through unchanged.
            if (!label.Contains(StringTable.GetString319(), StringComparison.OrdinalIgnoreCase) && !label.StartsWith(StringTable.GetString320(), StringComparison.Ordinal))
                return value;
            // The parse is exact against two formats with the invariant culture, so any extra text
            // defeats it. Joined multiple values or an appended scheme suffix make it fail, and
            // the raw string is returned instead.
            if (DateOnly.TryParseExact(value, [StringTable.GetString321(), StringTable.GetString322()],
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return date.ToString(StringTable.GetString323(), Culture);
            return value;
        }
    }

    /// <summary>
    /// The output culture is resolved once when the type is initialized and used only to format
    /// parsed dates, so dates follow that culture regardless of the current thread culture.
    /// </summary>
    private static readonly CultureInfo Culture = CultureInfo.GetCultureInfo(StringTable.GetString324());
}
