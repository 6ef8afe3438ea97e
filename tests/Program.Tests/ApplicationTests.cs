/*
 * Tests the review pipeline from start to finish on fixed inputs. ApplicationSamples builds one
 * reviewed invoice whose values are all user-set and whose totals agree, plus a received payment,
 * and tests change copies of it with with expressions. FixedExtractor stands in for extraction, so
 * the coordinator, editor, profile learning and store, and the payment statement builder and
 * attachment are all checked against known data.
 */
using LANLARIO.Application;
using LANLARIO.Contracts;
using LANLARIO.Domain;
using LANLARIO.Pdf;
using LANLARIO.Validation;

namespace Program.Tests;

/// <summary>A reviewed invoice that passes every business rule, and pieces to change it with.</summary>
internal static class ApplicationSamples
{
    /// <summary>
    /// Starts from a Missing field and sets the value as a user value, so every sample field reads
    /// as entered by a person rather than detected.
    /// </summary>
    public static DetectedField<T> V<T>(T value) => Detected.Missing<T>().WithUserValue(value);

    /// <summary>
    /// Every party gets the same postal code, city and country; passing null as VAT id leaves that
    /// field Missing, as the sample buyer does.
    /// </summary>
    private static Party Party(string name, string street, string? vatId) => new(
        V(name), new PostalAddress(V(street), V("10115"), V("Berlin"), V("DE")),
        vatId is null ? Detected.Missing<string>() : V(vatId), Detected.Missing<string>(), Detected.Missing<string>(),
        Detected.Missing<string>(), Detected.Missing<string>(), Detected.Missing<string>());

    /// <summary>
    /// Unit price is derived as net divided by quantity, e.g. 1000 / 10 = 100, so a quantity of 0
    /// throws DivideByZeroException; every line has unit HUR, rate 19 and category S.
    /// </summary>
    public static InvoiceLine Line(int number, string description, decimal quantity, decimal net) => new(
        number.ToString(), number, V(description), V(quantity), V("HUR"), V(net / quantity),
        Detected.Missing<decimal>(), Detected.Missing<decimal>(), V(net), V(19m), V("S"));

    /// <summary>
    /// Totals agree with the single line: net 1000, tax 190 (19 % of 1000), gross and payable 1190,
    /// so the validator reports no issue.
    /// </summary>
    public static Invoice Invoice() => new(
        new InvoiceHeader(V("RE-1"), V(new DateOnly(2026, 12, 1)), V(new DateOnly(2026, 11, 30)), Detected.Missing<DateOnly>(), Detected.Missing<DateOnly>(), V("EUR"), InvoiceType.Standard)
        { DetectedType = V(InvoiceType.Standard), Note = V<string?>("Danke") },
        Party("ACME Consulting GmbH", "Hauptstraße 5", "DE123456789"),
        Party("Muster AG", "Marktplatz 1", null),
        new PaymentInformation(V("DE89370400440532013000"), Detected.Missing<string>(), Detected.Missing<string>(), V(new DateOnly(2026, 12, 31)), Detected.Missing<string>(), Detected.Missing<string>()),
        new InvoiceReferences(Detected.Missing<string?>(), Detected.Missing<string?>(), Detected.Missing<string?>(), V<string?>("V-1"), Detected.Missing<string?>(), DetectedField<string?>.WithoutValue(FieldStatus.Unknown)),
        [Line(1, "Beratung", 10m, 1000m)],
        [],
        new MonetaryTotals(V(1000m), Detected.Missing<decimal>(), Detected.Missing<decimal>(), V(1000m), V(190m), V(1190m), Detected.Missing<decimal>(), V(1190m)));

    /// <summary>A confirmed payment of 100.00 not subject to VAT.</summary>
    public static ReceivedPayment Payment() => new(
        "P1", V(true), V("RE-0"), V(new DateOnly(2026, 11, 1)), V(new DateOnly(2026, 11, 15)), V("B-1"),
        [new ReceivedPaymentAllocation("A1", V("O"), Detected.Missing<decimal>(), V(100m), V(0m), V(100m), V("nicht steuerbar"), V("N2.2"))]);
}

public class ApplicationTests
{
    /// <summary>
    /// Returns the same invoice for any document, so a test controls exactly what the coordinator
    /// receives.
    /// </summary>
    private sealed class FixedExtractor(Invoice invoice) : IInvoiceExtractor
    {
        public Task<Invoice> ExtractAsync(DocumentAnalysis document, CancellationToken cancellationToken = default) => Task.FromResult(invoice);
    }

    /// <summary>
    /// A new empty directory on each call, so every profile store starts with no files.
    /// </summary>
    private static string TempDirectory() => Directory.CreateTempSubdirectory().FullName;

    [Fact]
    public async Task ReviewOfAPdfValidatesAndSurvivesABadProfileFile()
    {
        var directory = TempDirectory();
        // Writes a file with schema version 2 and no profiles; review must still reach
        // AwaitingReview, with the profile reported as PROFILE_UNAVAILABLE.
        await File.WriteAllTextAsync(Path.Combine(directory, qa.rh.id()), """{"SchemaVersion":2,"Profiles":[]}""");
        var coordinator = new InvoiceProcessingCoordinator(new PdfPigAnalyzer(), new FixedExtractor(ApplicationSamples.Invoice()), new InvoiceBusinessValidator(), profiles: new LocalMappingProfileStore(directory));

        var workspace = await coordinator.PrepareReviewAsync(new MemoryStream(PdfFixtures.TextPdf(["Rechnung RE-1"])));

        Assert.Equal(InvoiceJobState.AwaitingReview, workspace.State);
        Assert.Empty(workspace.BusinessIssues);
        Assert.Equal("PROFILE_UNAVAILABLE", workspace.MappingProfile!.Message);
        // A blank invoice number produces an issue with code Text10 when the workspace is
        // revalidated.
        var edited = new InvoiceReviewEditor().SetInvoiceNumber(workspace.Invoice, " ");
        Assert.Contains(coordinator.Revalidate(workspace, edited).BusinessIssues, issue => issue.Code == "Text10");
    }

    [Fact]
    public void EditorAddsMovesAndRemovesLines()
    {
        var editor = new InvoiceReviewEditor();
        // The added empty line becomes number 2; the note points at the first line's description,
        // so the move below can be seen to rewrite its path.
        var invoice = editor.AddEmptyLine(ApplicationSamples.Invoice() with { ExtractionNotes = [new("n", "m", ["Line[0].Description"])] });
        invoice = editor.SetLineDescription(invoice, 2, "  Reise ");
        invoice = editor.MoveLine(invoice, 2, -1);

        Assert.Equal([2, 1], invoice.Lines.Select(line => line.LineNumber));
        Assert.Equal(["Line[1].Description"], invoice.ExtractionNotes.Single().Fields);
        Assert.Equal("Reise", invoice.Lines[0].Description.Value);
        Assert.True(invoice.Lines[0].Description.UserConfirmed);
        // A move past the top returns the very same invoice instance.
        Assert.Same(invoice, editor.MoveLine(invoice, 2, -1));

        invoice = editor.SetLineNetAmount(editor.SetLineVatCategory(invoice, 2, "o"), 2, 200m);
        invoice = editor.RemoveLine(invoice, 1);

        var line = Assert.Single(invoice.Lines);
        Assert.Equal(2, line.LineNumber);
        Assert.Equal(200m, invoice.Totals.LineNetAmount.Value);
        Assert.Equal(("O", 0m), (Assert.Single(invoice.Taxes).Category, invoice.Taxes[0].TaxAmount));
        // Lines are addressed by line number, not index: number 1 no longer exists, so the setter
        // throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => editor.SetLineQuantity(invoice, 1, 1m));
    }

    /// <summary>
    /// shift is added to the second bounds value of every element, moving the whole layout; sha "a"
    /// gives description Beratung and quantity 10, anything else gives Workshop and 5.
    /// </summary>
    private static DocumentPage Page(string sha, double shift) => new(1, 595, 842, string.Empty,
    [
        new("ACME Consulting GmbH", new(0.1, 0.05 + shift, 0.3, 0.02), 1, TextElementSource.PdfText),
        new("Muster AG", new(0.6, 0.05 + shift, 0.2, 0.02), 1, TextElementSource.PdfText),
        new("USt-IdNr. DE123456789", new(0.1, 0.08 + shift, 0.3, 0.02), 1, TextElementSource.PdfText),
        new(sha == "a" ? "Beratung" : "Workshop", new(0.1, 0.5 + shift, 0.2, 0.02), 1, TextElementSource.PdfText),
        new(sha == "a" ? "10" : "5", new(0.5, 0.5 + shift, 0.05, 0.02), 1, TextElementSource.PdfText),
    ], true, false);

    /// <summary>
    /// The 64-character hash repeats the first letter of sha, so "a" and "b" give different
    /// documents with the same layout.
    /// </summary>
    private static DocumentAnalysis Analysis(string sha, double shift) => new(new string(sha[0], 64), 1, DocumentInputType.DigitalPdf, [Page(sha, shift)]);

    private static EvidenceReference Evidence(string text, double top) => new(1, new(0.1, top, 0.2, 0.02), text, EvidenceType.PdfText);

    [Fact]
    public async Task LearnedProfileFillsTheNextInvoiceOfTheSameLayout()
    {
        var reviewed = ApplicationSamples.Invoice();
        reviewed = reviewed with { Lines = [reviewed.Lines[0] with { Description = new DetectedField<string>("Beratung", 1, FieldStatus.Confirmed, DetectionMethod.UserInput, evidence: [Evidence("Beratung", 0.5)], userConfirmed: true) }] };

        var learned = new AutomaticMappingLearning().Learn(Analysis("a", 0), reviewed);

        // Learning records both party names and the line's description and quantity, compared here
        // in sorted order.
        Assert.Equal(["Buyer.Name", "Line.Description", "Line.Quantity", "Seller.Name"], learned.LearnedFields.Order());
        var directory = TempDirectory();
        await new LocalMappingProfileStore(directory).SaveAsync(learned.Profile);

        var next = ApplicationSamples.Invoice();
        // The next invoice lacks both party names and the quantity; its layout is shifted by 0.02
        // and its description evidence sits at 0.52.
        next = next with
        {
            Header = next.Header with { InvoiceNumber = ApplicationSamples.V("RE-2") },
            Seller = next.Seller with { Name = Detected.Missing<string>() },
            Buyer = next.Buyer with { Name = Detected.Missing<string>() },
            Lines = [next.Lines[0] with { Description = Detected.PdfText("Workshop", 0.95, "Workshop", Evidence("Workshop", 0.52)), Quantity = Detected.Missing<decimal>() }],
        };
        var coordinator = new InvoiceProcessingCoordinator(new PdfPigAnalyzer(), new FixedExtractor(next), new InvoiceBusinessValidator(), profiles: new LocalMappingProfileStore(directory));

        var workspace = await coordinator.PrepareReviewAsync([], Analysis("b", 0.02));

        Assert.Equal(learned.Profile.Id, workspace.MappingProfile!.ProfileId);
        Assert.Equal("ACME Consulting GmbH", workspace.Invoice.Seller.Name.Value);
        Assert.Equal("Muster AG", workspace.Invoice.Buyer.Name.Value);
        // Quantity 5 comes from the element reading "5" in the shifted layout and is marked
        // HumanAttestation rather than detected.
        Assert.Equal(5m, workspace.Invoice.Lines[0].Quantity.Value);
        Assert.Equal(DetectionMethod.HumanAttestation, workspace.Invoice.Lines[0].Quantity.DetectionMethod);
    }

    [Fact]
    public async Task ProfileStoreSavesLoadsAndDeletes()
    {
        var reviewed = ApplicationSamples.Invoice();
        var profile = new AutomaticMappingLearning().Learn(Analysis("a", 0), reviewed).Profile;
        var store = new LocalMappingProfileStore(TempDirectory());

        // Saving again under the same Id replaces the profile: one profile loads, at version 2,
        // with its rules unchanged.
        await store.SaveAsync(profile);
        await store.SaveAsync(profile with { Version = 2 });
        var loaded = Assert.Single(await store.LoadAsync());
        Assert.Equal(2, loaded.Version);
        Assert.Equal(profile.Rules, loaded.Rules);
        await store.DeleteAsync(profile.Id);
        Assert.Empty(await store.LoadAsync());

        // A profile with a single anchor and a rule naming an unknown field path are both rejected
        // with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => store.SaveAsync(profile with { Anchors = [profile.Anchors[0]] }));
        await Assert.ThrowsAsync<ArgumentException>(() => store.SaveAsync(profile with { Rules = [profile.Rules[0] with { FieldPath = "Seller.Nickname" }] }));
        // One hundred profiles with new Ids fit; the hundred-and-first save throws
        // InvalidOperationException and the count stays 100.
        for (var count = 0; count < 100; count++)
            await store.SaveAsync(profile with { Id = Guid.NewGuid() });
        await Assert.ThrowsAsync<InvalidOperationException>(() => store.SaveAsync(profile with { Id = Guid.NewGuid() }));
        Assert.Equal(100, (await store.LoadAsync()).Count);
    }

    [Fact]
    public async Task ProfileStoreRejectsOversizedAndMalformedFiles()
    {
        var directory = TempDirectory();
        var file = Path.Combine(directory, qa.rh.id());
        var store = new LocalMappingProfileStore(directory);

        // 2 * 1024 * 1024 + 1 = 2,097,153 spaces, one byte each in UTF-8, so the file is one byte
        // past 2 MiB and loading throws InvalidDataException.
        await File.WriteAllTextAsync(file, new string(' ', 2 * 1024 * 1024 + 1));
        await Assert.ThrowsAsync<InvalidDataException>(() => store.LoadAsync());
        // Schema version 1 with a profile carrying only an Id is InvalidDataException too, while
        // unreadable JSON such as "{" surfaces as JsonException or a subtype.
        await File.WriteAllTextAsync(file, """{"SchemaVersion":1,"Profiles":[{"Id":"00000000-0000-0000-0000-000000000000"}]}""");
        await Assert.ThrowsAsync<InvalidDataException>(() => store.LoadAsync());
        await File.WriteAllTextAsync(file, "{");
        await Assert.ThrowsAnyAsync<System.Text.Json.JsonException>(() => store.LoadAsync());
    }

    private static Invoice PaidInvoice()
    {
        var invoice = ApplicationSamples.Invoice();
        // Category O with no VAT rate, net 100 and unit price 10 over the sample quantity of 10.
        var line = invoice.Lines[0] with { VatRate = Detected.Missing<decimal>(), VatCategory = ApplicationSamples.V("O"), NetAmount = ApplicationSamples.V(100m), UnitPrice = ApplicationSamples.V(10m) };
        // Totals are net 100, tax 0 and gross 100, with 100 prepaid and 0 payable, matching the
        // single payment of 100.
        return invoice with
        {
            Header = invoice.Header with { Type = InvoiceType.ReceivedPaymentStatement, DetectedType = ApplicationSamples.V(InvoiceType.ReceivedPaymentStatement) },
            Lines = [line],
            Totals = new MonetaryTotals(ApplicationSamples.V(100m), Detected.Missing<decimal>(), Detected.Missing<decimal>(), ApplicationSamples.V(100m), ApplicationSamples.V(0m), ApplicationSamples.V(100m), ApplicationSamples.V(100m), ApplicationSamples.V(0m)),
            ReceivedPayments = [ApplicationSamples.Payment()],
        };
    }

    /// <summary>The statement text has umlauts, which the standard PDF fonts of the fixture lack.</summary>
    private static byte[] StatementPdf(IEnumerable<string> lines)
    {
        var builder = new UglyToad.PdfPig.Writer.PdfDocumentBuilder();
        // Reads a TrueType font from a fixed system path, so the test needs that font file
        // installed.
        var font = builder.AddTrueTypeFont(File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"));
        var page = builder.AddPage(595, 842);
        // Text starts at y 780 and moves down 14 points per line at size 8, so the third line sits
        // at 752.
        var y = 780d;
        foreach (var line in lines)
        {
            page.AddText(line, 8, new UglyToad.PdfPig.Core.PdfPoint(20, y), font);
            y -= 14;
        }

        return builder.Build();
    }

    [Fact]
    public void PaymentStatementIsBuiltFromReceivedPaymentsAndAttachedAsPdf()
    {
        var invoice = PaidInvoice();
        var builder = new InvoicePaymentStatementBuilder();

        var statement = builder.Build(invoice);

        // Amounts come out as text with two decimals, 100.00 prepaid and 0.00 payable, and the
        // statement version is "2".
        Assert.Equal(("2", "RE-1", "2026-12-01", "100.00", "0.00"), (statement.Version, statement.InvoiceNumber, statement.InvoiceDate, statement.PrepaidAmount, statement.PayableAmount));
        var allocation = Assert.Single(Assert.Single(statement.Payments).Allocations);
        // For category O the allocation has no VAT rate, and its exemption reason code is N2.2.
        Assert.Equal(("O", null, "100.00", "N2.2"), (allocation.VatCategory, allocation.VatRate, allocation.GrossAmount, allocation.ExemptionReasonCode));
        Assert.Equal(InvoicePaymentStatementBuilder.SourceHash(statement), InvoicePaymentStatementBuilder.SourceHash(builder.Build(invoice)));

        var pdf = StatementPdf(InvoicePaymentStatementText.Body(statement));
        // Attaching checks the PDF against the statement; a PDF with other text is rejected with
        // ArgumentException.
        var attached = new InvoicePaymentStatementAttachment().Attach(invoice, statement, pdf);

        var document = Assert.Single(attached.SupportingDocuments);
        Assert.Equal(("application/pdf", InvoicePaymentStatementAttachment.FileNameValue), (document.MimeType.Value, document.FileName.Value));
        Assert.Empty(new InvoicePaymentStatementAttachment().ValidateBinding(attached));
        // Changing the prepaid amount to 90 after attaching breaks the binding and yields exactly
        // one issue.
        var changed = attached with { Totals = attached.Totals with { PrepaidAmount = ApplicationSamples.V(90m) } };
        Assert.Single(new InvoicePaymentStatementAttachment().ValidateBinding(changed));
        Assert.Throws<ArgumentException>(() => new InvoicePaymentStatementAttachment().Attach(invoice, statement, StatementPdf(["anderer Text"])));
    }

    [Fact]
    public void PaymentStatementRefusesAnInvoiceWithoutPayments()
    {
        // With no received payments, Validate reports payment_statement.received_payments and
        // Build throws ArgumentException.
        var invoice = PaidInvoice() with { ReceivedPayments = [] };

        Assert.Contains(new InvoicePaymentStatementBuilder().Validate(invoice), issue => issue.Code == "payment_statement.received_payments");
        Assert.Throws<ArgumentException>(() => new InvoicePaymentStatementBuilder().Build(invoice));
    }
}
