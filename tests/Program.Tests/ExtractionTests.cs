/*
 * Tests build one-page documents with Document and point at their elements with Source, then
 * exercise rule-based extraction, line parsing, unit codes and IBAN checks. They then check how
 * SourceGroundedInvoiceExtractor grounds a mapping response against the page text. The mapping
 * tests run LocalMappingWorkerClient as a python3 process, using the script at StandIn or
 * throwaway scripts, and expect a failed mapping to fall back to the rule-based preview with one
 * note.
 */
using App.Strings;
using LANLARIO.Contracts;
using LANLARIO.Domain;
using LANLARIO.Extraction;

namespace Program.Tests;

public class ExtractionTests
{
    /// <summary>
    /// Resolved from the test binary folder by climbing five levels, so tests using it depend on
    /// the build output layout and need python3 and that script.
    /// </summary>
    private static readonly string StandIn = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/mapping-worker/mapping_worker.py");

    /// <summary>One page, one text element per line, each line 0.05 below the previous one.</summary>
    private static DocumentAnalysis Document(params string[] lines) =>
        new("hash", 1, DocumentInputType.DigitalPdf,
        [
            new DocumentPage(1, 595, 842, string.Join('\n', lines),
                lines.Select((text, index) => new TextElement(text, new NormalizedBoundingBox(0.1, 0.1 + index * 0.05, 0.5, 0.02), 0.99, TextElementSource.PdfText)).ToArray(),
                true, false)
        ]);

    /// <summary>
    /// Copies the element's bounds and source, so by default the mapping source matches the page
    /// exactly; passing text makes it differ from the element on purpose.
    /// </summary>
    private static MappingSource Source(DocumentAnalysis document, int index, string? text = null)
    {
        var element = document.Pages[0].Elements[index];
        return new MappingSource(1, index, text ?? element.Text, element.Bounds, 0.9, element.Source);
    }

    [Fact]
    public async Task RuleBasedExtractorReadsDelimitedLineRows()
    {
        // Columns are position, description, quantity, unit, unit price, net and rate, so quantity
        // 2,00 times price 10,00 gives the net 20,00 checked below.
        var invoice = await new RuleBasedInvoiceExtractor().ExtractAsync(Document("1 | Widget | 2,00 | h | 10,00 | 20,00 | 19%"));

        var line = Assert.Single(invoice.Lines);
        Assert.Equal("Widget", line.Description.Value);
        Assert.Equal(2m, line.Quantity.Value);
        Assert.Equal(StringTable.StringSlot589(), line.UnitCode.Value);
        Assert.Equal(20m, line.NetAmount.Value);
        Assert.Equal(19m, line.VatRate.Value);
        Assert.Equal("S", line.VatCategory.Value);
    }

    [Fact]
    public void LineParserKeepsRowsWithUnknownUnitsAndReadsGroupedNumbers()
    {
        // The second row's quantity "x" cannot be read, so that row is dropped while the unknown
        // unit in the first row still keeps its row.
        var lines = new InvoiceLineParser().Parse(Document(
            "1 | Service | 1.5 | parsec | 1'234.50 | 1'851.75 | 0",
            "2 | Broken | x | h | 1,00 | 1,00 | 7",
            "3 | Beratung | 2,5 | h | 1 234,50 | 3 086,25 | 19"));

        // Ids come from the first column, so the surviving rows keep "1" and "3" rather than being
        // renumbered.
        Assert.Equal(["1", "3"], lines.Select(item => item.Id));
        // Space grouping with a comma decimal: "1 234,50" reads as 1234.50, and 2.5 times that is
        // 3086.25.
        Assert.Equal((2.5m, 1234.50m, 3086.25m), (lines[1].Quantity.Value, lines[1].UnitPrice.Value, lines[1].NetAmount.Value));
        var line = lines[0];
        // Apostrophe grouping with a dot decimal: "1'234.50" reads as 1234.50.
        Assert.Equal(1234.50m, line.UnitPrice.Value);
        Assert.Equal(FieldStatus.Invalid, line.UnitCode.Status);
        Assert.Equal("parsec", line.UnitCode.OriginalText);
        // A zero rate leaves the category open for review.
        Assert.False(line.VatCategory.HasValue);
        Assert.Equal(FieldStatus.NeedsReview, line.VatCategory.Status);
    }

    [Fact]
    public void UnitNormalizerReadsPlainUnitLettersAndRejectsBlankOrUnknownText()
    {
        // Surrounding spaces are trimmed, and upper-case " H " maps to the same code as the
        // lower-case "h" in the delimited-row test.
        Assert.Equal(StringTable.StringSlot589(), UnitCodeNormalizer.Normalize(" H "));
        Assert.Equal(StringTable.StringSlot590(), UnitCodeNormalizer.Normalize("m"));
        Assert.Equal(StringTable.StringSlot591(), UnitCodeNormalizer.Normalize("l"));
        Assert.Null(UnitCodeNormalizer.Normalize("  "));
        Assert.Null(UnitCodeNormalizer.Normalize("parsec"));
    }

    [Fact]
    public void IbanChecksumNeedsMod97RemainderOneAndAPlausibleLength()
    {
        // Changing the last digit breaks the mod 97 remainder; the 12-character value is expected
        // to fail as well.
        Assert.True(RuleBasedInvoiceExtractor.IsValidIbanChecksum("DE89370400440532013000"));
        Assert.False(RuleBasedInvoiceExtractor.IsValidIbanChecksum("DE89370400440532013001"));
        Assert.False(RuleBasedInvoiceExtractor.IsValidIbanChecksum("DE8937040044"));
    }

    [Fact]
    public async Task MappingIsAppliedOnlyWhereEverySourceMatchesThePageText()
    {
        var document = Document("ACME GmbH", "0");
        var preview = await new RuleBasedInvoiceExtractor().ExtractAsync(document);
        // With the placeholder table the line count key is also the seller name key, so the count
        // is grounded too (on the "0" line).
        var countKey = StringTable.StringSlot516();
        var buyerKey = StringTable.GetText125() + StringTable.StringSlot736();
        MappingResponse Response(MappingSource buyerSource) => new(true, StringTable.StringSlot503(),
            new Dictionary<string, string?> { [countKey] = "0", [buyerKey] = "ACME GmbH" },
            new Dictionary<string, IReadOnlyList<MappingSource>> { [countKey] = [Source(document, 1)], [buyerKey] = [buyerSource] },
            []);

        // Source(document, 0) repeats element 0's text and box, so the buyer name is accepted as
        // Verified with that element as its only evidence.
        var invoice = SourceGroundedInvoiceExtractor.Apply(document, preview, Response(Source(document, 0)));

        Assert.Equal("ACME GmbH", invoice.Buyer.Name.Value);
        Assert.Equal(FieldStatus.Verified, invoice.Buyer.Name.Status);
        Assert.Equal(document.Pages[0].Elements[0].Bounds, Assert.Single(invoice.Buyer.Name.Evidence).Bounds);
        // Other text, another box, an index off the page or another version rejects the mapping.
        Assert.Throws<InvalidDataException>(() => SourceGroundedInvoiceExtractor.Apply(document, preview, Response(Source(document, 0, "ACME AG"))));
        Assert.Throws<InvalidDataException>(() => SourceGroundedInvoiceExtractor.Apply(document, preview, Response(Source(document, 0) with { Bounds = new NormalizedBoundingBox(0.2, 0.1, 0.5, 0.02) })));
        Assert.Throws<InvalidDataException>(() => SourceGroundedInvoiceExtractor.Apply(document, preview, Response(Source(document, 0) with { Index = 5 })));
        Assert.Throws<InvalidDataException>(() => SourceGroundedInvoiceExtractor.Apply(document, preview, Response(Source(document, 0)) with { Version = "other" }));
    }

    [Fact]
    public async Task MappingWorkerClientSendsTheNumberedLinesAndReadsTheAnswer()
    {
        // The answer's key "p1-e2" names the second element, while the source Index is 1, so keys
        // count from one and indexes from zero.
        var response = await new LocalMappingWorkerClient("python3", StandIn).MapAsync(Document("ACME GmbH", "Invoice 42"));

        Assert.True(response.Ok);
        Assert.Equal("Invoice 42", response.Fields["p1-e2"]);
        var source = Assert.Single(response.Sources["p1-e2"]);
        Assert.Equal((1, 1, "Invoice 42"), (source.Page, source.Index, source.Text));
        Assert.Empty(response.Issues);
    }

    [Fact]
    public async Task FailedMappingEndsInThePreviewWithOneFailureNote()
    {
        var document = Document("ACME GmbH", "1 | Widget | 2,00 | h | 10,00 | 20,00 | 19%");
        // A unique name keeps parallel runs apart. The script reads one stdin line and prints JSON
        // cut off mid-value.
        var badJson = Path.Combine(Path.GetTempPath(), $"mapping-bad-{Guid.NewGuid():N}.py");
        File.WriteAllText(badJson, "import sys\nsys.stdin.readline()\nprint('{\"ok\": tru')\n");
        try
        {
            // Each worker fails differently: missing script, missing interpreter, broken JSON and
            // an unaccepted version. Each pairs with the note text expected for it.
            foreach (var (worker, suffix) in new (IInvoiceMappingWorker, string)[]
            {
                (new LocalMappingWorkerClient("python3", Path.Combine(Path.GetTempPath(), "no-such-worker.py")), StringTable.LookupString750()),
                (new LocalMappingWorkerClient("no-such-python-executable", StandIn), StringTable.LookupString752()),
                (new LocalMappingWorkerClient("python3", badJson), StringTable.LookupString753()),
                // The stand-in's answer carries its own version, which the program does not accept.
                (new LocalMappingWorkerClient("python3", StandIn), StringTable.LookupString753()),
            })
            {
                // Even when mapping fails, the rule-based line still comes through, and only a
                // single note records the failure.
                var invoice = await new SourceGroundedInvoiceExtractor(worker).ExtractAsync(document);

                Assert.Equal("Widget", Assert.Single(invoice.Lines).Description.Value);
                var note = Assert.Single(invoice.ExtractionNotes);
                Assert.Equal(suffix + StringTable.LookupString755(), note.Message);
            }
        }
        finally
        {
            // Runs even when an assertion fails, so the temporary script is removed.
            File.Delete(badJson);
        }
    }
}
