/*
 * Runs the e-invoice path end to end. Worker clients are started with the java path and a Python
 * script from the stubs/einvoice-worker folder. They render payment statements, embed generated
 * XML into PDFs and validate imported CII and UBL XML, while the preflight validators and the UBL
 * generator run in-process. CompleteInvoice builds one fully confirmed standard invoice, and every
 * test derives its variants from it with record `with` expressions; PaidInvoice adds a full
 * prepayment on top. The Worker path is resolved once, when the class is first touched, and every
 * other path field is built on it, so a missing folder fails every test.
 */
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using LANLARIO.Application;
using LANLARIO.Domain;
using LANLARIO.EInvoice;

namespace Program.Tests;

public class EInvoiceTests
{
    /// <summary>
    /// Static field initializers run in textual order, so this must stay above Java, WorkerScript
    /// and Scenarios, which combine onto it; placed below them it would still be null when they
    /// run.
    /// </summary>
    private static readonly string Worker = FindWorker();
    private static readonly string Java = Path.Combine(Worker, "java");
    private static readonly string WorkerScript = Path.Combine(Worker, "einvoice-worker.py");
    private static readonly string Scenarios = Path.Combine(Worker, "scenarios.json");

    /// <summary>
    /// A minimal CII invoice with document context, ID, type code, issue date, both parties,
    /// currency and due amount; the validator test accepts it embedded in a PDF and rejects it when
    /// cut short.
    /// </summary>
    private const string Cii =
        "<rsm:CrossIndustryInvoice xmlns:rsm=\"urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100\"" +
        " xmlns:ram=\"urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100\"" +
        " xmlns:udt=\"urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100\">" +
        "<rsm:ExchangedDocumentContext><ram:GuidelineSpecifiedDocumentContextParameter><ram:ID>urn:cen.eu:en16931:2017</ram:ID></ram:GuidelineSpecifiedDocumentContextParameter></rsm:ExchangedDocumentContext>" +
        "<rsm:ExchangedDocument><ram:ID>RE-1</ram:ID><ram:TypeCode>380</ram:TypeCode><ram:IssueDateTime><udt:DateTimeString format=\"102\">20261201</udt:DateTimeString></ram:IssueDateTime></rsm:ExchangedDocument>" +
        "<rsm:SupplyChainTradeTransaction><ram:ApplicableHeaderTradeAgreement><ram:SellerTradeParty><ram:Name>Seller GmbH</ram:Name></ram:SellerTradeParty><ram:BuyerTradeParty><ram:Name>Buyer AG</ram:Name></ram:BuyerTradeParty></ram:ApplicableHeaderTradeAgreement>" +
        "<ram:ApplicableHeaderTradeSettlement><ram:InvoiceCurrencyCode>EUR</ram:InvoiceCurrencyCode><ram:SpecifiedTradeSettlementHeaderMonetarySummation><ram:DuePayableAmount>119.00</ram:DuePayableAmount></ram:SpecifiedTradeSettlementHeaderMonetarySummation></ram:ApplicableHeaderTradeSettlement></rsm:SupplyChainTradeTransaction>" +
        "</rsm:CrossIndustryInvoice>";

    /// <summary>
    /// A minimal UBL invoice whose buyer reference equals the one in CompleteInvoice; the
    /// LocalKositValidatorClient test expects it to pass with no issues at all.
    /// </summary>
    private const string Ubl =
        "<Invoice xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:Invoice-2\" xmlns:cbc=\"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2\" xmlns:cac=\"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2\">" +
        "<cbc:CustomizationID>urn:cen.eu:en16931:2017</cbc:CustomizationID><cbc:ID>RE-1</cbc:ID><cbc:IssueDate>2026-12-01</cbc:IssueDate><cbc:InvoiceTypeCode>380</cbc:InvoiceTypeCode>" +
        "<cbc:DocumentCurrencyCode>EUR</cbc:DocumentCurrencyCode><cbc:BuyerReference>991-33333TEST-33</cbc:BuyerReference>" +
        "<cac:AccountingSupplierParty><cac:Party/></cac:AccountingSupplierParty><cac:AccountingCustomerParty><cac:Party/></cac:AccountingCustomerParty>" +
        "<cac:TaxTotal><cbc:TaxAmount currencyID=\"EUR\">19.00</cbc:TaxAmount></cac:TaxTotal><cac:LegalMonetaryTotal><cbc:PayableAmount currencyID=\"EUR\">119.00</cbc:PayableAmount></cac:LegalMonetaryTotal>" +
        "<cac:InvoiceLine><cbc:ID>1</cbc:ID></cac:InvoiceLine></Invoice>";

    [Fact]
    public async Task WorkerRendersPaymentStatementThatTheClientAttaches()
    {
        // Each test writes into its own fresh temp subdirectory, so runs never collide on the
        // output path.
        var output = Path.Combine(Directory.CreateTempSubdirectory().FullName, "statement.pdf");

        // The client returns an invoice whose PaymentStatement binding names a DocumentId, and the
        // assertions below require exactly one supporting document with that Id whose bytes equal
        // the file written at output.
        var attached = await new LocalZugferdWorkerClient(Java, WorkerScript).GeneratePaymentStatementAsync(PaidInvoice(), output);

        var binding = Assert.IsType<PaymentStatementBinding>(attached.PaymentStatement);
        var document = Assert.Single(attached.SupportingDocuments, d => d.Id == binding.DocumentId);
        Assert.Equal(File.ReadAllBytes(output), document.Content.ToArray());
        // An empty result from ValidateBinding is the acceptance condition for the attached
        // statement.
        Assert.Empty(new InvoicePaymentStatementAttachment().ValidateBinding(attached));
    }

    [Fact]
    public async Task ZugferdRequestIsBuiltAndTheWorkerEmbedsTheXml()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var source = Path.Combine(dir, "invoice.pdf");
        // The source PDF holds only text and no attachment, so the single attachment asserted at
        // the end can only be the XML the worker embedded.
        File.WriteAllBytes(source, PdfFixtures.TextPdf(["Rechnung RE-1"]));

        var invoice = CompleteInvoice();
        // Reviewed: the type confirmed, no note, contract or previous invoice.
        var reviewed = invoice with
        {
            Header = invoice.Header with { DetectedType = Value(InvoiceType.Standard), Note = DetectedField<string?>.WithoutValue(FieldStatus.Unknown) },
            References = invoice.References with { Contract = DetectedField<string?>.WithoutValue(FieldStatus.Unknown), PreviousInvoice = DetectedField<string?>.WithoutValue(FieldStatus.Unknown) }
        };

        // GenerateAsync takes the reviewed invoice, the source PDF and an output path, and reports
        // the profile and the FullPath of the file it wrote.
        var built = await new LocalZugferdWorkerClient(Java, WorkerScript).GenerateAsync(reviewed, source, Path.Combine(dir, "out.pdf"));

        Assert.Equal(EInvoiceProfile.ZugferdEn16931, built.Profile);
        // Reading the attachments back from the written bytes proves the XML was embedded, not
        // merely that an output file exists.
        Assert.Single(LANLARIO.Pdf.PdfInvoiceAttachments.Read(File.ReadAllBytes(built.FullPath)));
    }

    [Fact]
    public async Task WorkerErrorAndTimeoutFailAsTheClientSays()
    {
        var output = Path.Combine(Directory.CreateTempSubdirectory().FullName, "statement.pdf");
        // Filled in by the callback so the test can check the challenge and hash the client passed
        // to it.
        string? nonce = null, mac = null;
        // The fourth constructor argument is a callback taking a challenge, a hash and a
        // cancellation token and returning a JSON element; here it records the first two and
        // answers with an unsigned permit.
        var issued = new LocalZugferdWorkerClient(Java, WorkerScript, null, (challenge, hash, _) =>
        {
            (nonce, mac) = (challenge, hash);
            return Task.FromResult(JsonDocument.Parse("{\"permit\":\"unsigned\"}").RootElement);
        });

        // The stand-in holds no key to verify a permit and answers with an error line.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => issued.GeneratePaymentStatementAsync(PaidInvoice(), output));
        Assert.Contains("permit", error.Message);
        // Both values must be exactly 64 lowercase hex digits, that is 32 bytes each; uppercase
        // letters or any prefix fail the anchored pattern.
        Assert.Matches("^[0-9a-f]{64}$", nonce);
        Assert.Matches("^[0-9a-f]{64}$", mac);

        // A two-second limit with a callback that never answers; ThrowsAsync demands the exact
        // type, so an OperationCanceledException or TaskCanceledException escaping the client
        // would fail the test.
        var stalled = new LocalZugferdWorkerClient(Java, WorkerScript, TimeSpan.FromSeconds(2), async (_, _, token) =>
        {
            await Task.Delay(Timeout.Infinite, token);
            // Never reached: Task.Delay with Timeout.Infinite ends only by throwing when the token
            // is cancelled, and default only satisfies the return type.
            return default;
        });
        await Assert.ThrowsAsync<TimeoutException>(() => stalled.GeneratePaymentStatementAsync(PaidInvoice(), output));
    }

    [Fact]
    public async Task ImportedInvoiceValidatorChecksEmbeddedAndPlainXml()
    {
        var validator = new ImportedInvoiceValidator(Java, WorkerScript);
        // The CII text is attached to a text-only PDF under the name factur-x.xml, so for the
        // .zugferd input the validator has to find the XML inside the PDF.
        var pdf = PdfFixtures.WithAttachment(PdfFixtures.TextPdf(["Invoice RE-1"]), "factur-x.xml", Encoding.UTF8.GetBytes(Cii));

        var accepted = await validator.ValidateAsync(new EInvoiceOriginal("invoice.zugferd", pdf));
        // Cii[..^10] drops the last ten characters, leaving the closing tag as
        // "</rsm:CrossIndust", so the XML is not well formed.
        var rejected = await validator.ValidateAsync(new EInvoiceOriginal("invoice.cii", Encoding.UTF8.GetBytes(Cii[..^10])));

        Assert.True(accepted.IsValid);
        Assert.Empty(accepted.Issues);
        Assert.False(rejected.IsValid);
        Assert.Contains(rejected.Issues, issue => issue.Severity == ValidationSeverity.Error && issue.Message.Contains("not well formed"));
    }

    [Fact]
    public async Task KositValidatorClientValidatesTheGeneratedXml()
    {
        var client = new LocalKositValidatorClient(Java, WorkerScript, Scenarios);

        var accepted = await client.ValidateAsync(new GeneratedEInvoice(EInvoiceProfile.XRechnungUbl, "RE-1.xml", Encoding.UTF8.GetBytes(Ubl)));

        Assert.True(accepted.IsValid);
        Assert.Empty(accepted.Issues);
    }

    [Fact]
    public void ImportedReportIsAcceptedOnlyWithOneAcceptedAssessment()
    {
        // ParseReport takes a success flag and the report XML; one accepted assessment plus an
        // SVRL successful-report gives a valid result whose only issue is a warning.
        var warning = ImportedInvoiceValidator.ParseReport(true, "<validation-results><assessment status=\"accepted\"/><svrl:successful-report xmlns:svrl=\"http://purl.oclc.org/dsdl/svrl\">note</svrl:successful-report></validation-results>");
        // Two accepted assessments do not add up to acceptance: the result is invalid with exactly
        // one error.
        var twice = ImportedInvoiceValidator.ParseReport(true, "<validation-results><assessment status=\"accepted\"/><assessment status=\"accepted\"/></validation-results>");

        Assert.True(warning.IsValid);
        Assert.Equal(ValidationSeverity.Warning, Assert.Single(warning.Issues).Severity);
        Assert.False(twice.IsValid);
        Assert.Equal(ValidationSeverity.Error, Assert.Single(twice.Issues).Severity);
        // A false first argument makes the result invalid even when the report holds exactly one
        // accepted assessment, so the XML cannot override the flag.
        Assert.False(ImportedInvoiceValidator.ParseReport(false, "<validation-results><assessment status=\"accepted\"/></validation-results>").IsValid);
    }

    [Fact]
    public void XRechnungPreflightReportsMissingFields()
    {
        var validator = new XRechnungPreflightValidator();
        var invoice = CompleteInvoice();
        // Issue codes this test owns; the complete invoice must raise none of them, while codes
        // outside this list may still appear.
        string[] own = ["BT-10", "BT-152", "LOC-EINV-SELLER-TAX", "LOC-EINV-PAYMENT", "LOC-EINV-SELLER-EAS", "LOC-EINV-INCONSISTENT-DRAFT", "LOC-EINV-LINES"];

        Assert.DoesNotContain(validator.Validate(invoice), issue => own.Contains(issue.Code));
        // The complete invoice's seller resolves to scheme EM; the changed variant below puts a
        // 0204-prefixed electronic address on the seller and expects LOC-EINV-SELLER-EAS.
        Assert.Equal("EM", XRechnungPreflightValidator.ResolveElectronicAddressScheme(invoice.Seller));

        var line = invoice.Lines[0];
        // Category O with no rate raises no BT-152, while the same missing rate under the original
        // S category does, and that issue points at lines[0].vatRate.
        var exempt = invoice with { Lines = [line with { VatCategory = Value("O"), VatRate = Detected.Missing<decimal>() }] };
        Assert.DoesNotContain(validator.Validate(exempt), issue => issue.Code == "BT-152");
        var noRate = invoice with { Lines = [line with { VatRate = Detected.Missing<decimal>() }] };
        Assert.Contains(validator.Validate(noRate), issue => issue.Code == "BT-152" && issue.Field == "lines[0].vatRate");

        // Several gaps are combined in one invoice, and each asserted code must appear. The
        // currency keeps EUR but drops to 0.5 confidence and NeedsReview, and its change is the
        // only one whose issue is tied to a field, document.currency.
        var changed = invoice with
        {
            References = invoice.References with { BuyerReference = Detected.Missing<string?>() },
            Seller = invoice.Seller with { VatId = Detected.Missing<string>(), TaxNumber = Detected.Missing<string>(), ElectronicAddress = Value("0204:991-33333TEST-33") },
            Payment = invoice.Payment with { DueDate = Detected.Missing<DateOnly>(), PaymentTerms = Detected.Missing<string>() },
            Header = invoice.Header with { Currency = new DetectedField<string>("EUR", 0.5, FieldStatus.NeedsReview, DetectionMethod.PdfText) },
            Lines = []
        };
        var issues = validator.Validate(changed);
        Assert.Contains(issues, issue => issue.Code == "BT-10" && issue.Severity == ValidationSeverity.Error);
        Assert.Contains(issues, issue => issue.Code == "LOC-EINV-SELLER-TAX");
        Assert.Contains(issues, issue => issue.Code == "LOC-EINV-PAYMENT");
        Assert.Contains(issues, issue => issue.Code == "LOC-EINV-SELLER-EAS");
        Assert.Contains(issues, issue => issue.Code == "LOC-EINV-INCONSISTENT-DRAFT" && issue.Field == "document.currency");
        // Assert.Single checks that the empty line list is reported once, not repeated.
        Assert.Single(issues, issue => issue.Code == "LOC-EINV-LINES");
    }

    [Fact]
    public void FederalPreflightChecksLeitwegIdFlagsAndAttachments()
    {
        var validator = new FederalInvoicePreflightValidator();
        var invoice = CompleteInvoice();
        // Federal issues are matched on their message text, unlike the code matching in the
        // XRechnung test.
        bool Has(IEnumerable<ValidationIssue> issues, string message) => issues.Any(issue => issue.Message == message);

        Assert.False(Has(validator.Validate(invoice), "FEDERAL.BUYER_REFERENCE.REQUIRED"));
        // Only the final digit differs from the complete invoice's buyer reference, so the
        // required-reference issue is raised for a reference that is present but fails its check
        // digits.
        var wrongCheckDigits = invoice with { References = invoice.References with { BuyerReference = Value<string?>("991-33333TEST-34") } };
        Assert.True(Has(validator.Validate(wrongCheckDigits), "FEDERAL.BUYER_REFERENCE.REQUIRED"));

        Assert.False(Has(validator.Validate(invoice), "FEDERAL.SUPPLIER_NUMBER"));
        // The supplier-number issue appears only when supplierNumberCommunicated is true; the
        // default call leaves it out.
        Assert.True(Has(validator.Validate(invoice, supplierNumberCommunicated: true), "FEDERAL.SUPPLIER_NUMBER"));

        var document = new InvoiceSupportingDocument("d", Value("A"), Value("Anlage"), Value("a.pdf"), Value("application/pdf"), new byte[10]);
        // 201 copies of a ten-byte document, each given a distinct Id through `with`, are enough
        // to raise FEDERAL.ATTACHMENT_COUNT.
        var many = invoice with { SupportingDocuments = Enumerable.Range(0, 201).Select(i => document with { Id = "d" + i }).ToArray() };
        Assert.True(Has(validator.Validate(many), "FEDERAL.ATTACHMENT_COUNT"));
        // The embedded-size check returns nothing at exactly 15,000,000 and one issue at one byte
        // more, so the limit is inclusive.
        Assert.Empty(FederalInvoicePreflightValidator.CheckEmbeddedSize(15_000_000));
        Assert.Single(FederalInvoicePreflightValidator.CheckEmbeddedSize(15_000_001));
    }

    [Fact]
    public async Task UblGeneratorStopsAtReleaseCallerGuard()
    {
        var generator = new XRechnungUblGenerator();

        // The guard comes before the profile check, so even an unsupported profile stops there.
        await Assert.ThrowsAsync<InvalidOperationException>(() => generator.GenerateAsync(CompleteInvoice(), EInvoiceProfile.XRechnungUbl));
        await Assert.ThrowsAsync<InvalidOperationException>(() => generator.GenerateAsync(CompleteInvoice(), EInvoiceProfile.ZugferdEn16931));
    }

    [Fact]
    public void UblGeneratorNamesAndSerializesBehindTheGuard()
    {
        var type = typeof(XRechnungUblGenerator);
        // These private static helpers are reached through reflection, so renaming them or
        // changing their signatures breaks the lookups; the null-forgiving operator turns a
        // missing method into a NullReferenceException on Invoke.
        var sanitize = type.GetMethod("Sanitize", BindingFlags.NonPublic | BindingFlags.Static)!;
        var serialize = type.GetMethod("SerializeWithBom", BindingFlags.NonPublic | BindingFlags.Static)!;

        // Sanitize replaces a slash with an underscore and trims surrounding spaces, as the two
        // cases show.
        Assert.Equal("RE_17", sanitize.Invoke(null, ["RE/17"]));
        Assert.Equal("A", sanitize.Invoke(null, [" A "]));
        // The element holds a non-ASCII character so the encoding shows in the bytes; Invoke
        // returns a boxed ReadOnlyMemory<byte>.
        var bytes = ((ReadOnlyMemory<byte>)serialize.Invoke(null, [new XDocument(new XElement("a", new XElement("b", "ü")))])!).ToArray();
        // The first byte must not be 0xEF, which starts a UTF-8 byte order mark, so the output
        // begins directly with the declaration checked below.
        Assert.NotEqual(0xEF, bytes[0]);
        var text = Encoding.UTF8.GetString(bytes);
        Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", text);
        // A newline and two spaces before the child element show that the output is indented.
        Assert.Contains("\n  <b>ü</b>", text);
    }

    /// <summary>
    /// Every field built here is confirmed user input at full confidence, so nothing in the
    /// fixtures needs review unless a test changes it.
    /// </summary>
    private static DetectedField<T> Value<T>(T value) =>
        new(value, 1.0, FieldStatus.Confirmed, DetectionMethod.UserInput, userConfirmed: true);

    /// <summary>
    /// Both parties share the address, VAT ID, contact and phone; the e-mail fills two slots and
    /// the tax number stays missing.
    /// </summary>
    private static Party Party(string name, string email) => new(
        Value(name),
        new PostalAddress(Value("Hauptstr. 1"), Value("10115"), Value("Berlin"), Value("DE")),
        Value("DE123456789"),
        Detected.Missing<string>(),
        Value(email),
        Value("Max Muster"),
        Value(email),
        Value("+49 30 1234567"));

    /// <summary>A standard invoice carrying every field the XRechnung preflight requires.</summary>
    private static Invoice CompleteInvoice() => new(
        new InvoiceHeader(Value("RE-1"), Value(new DateOnly(2026, 12, 1)), Value(new DateOnly(2026, 11, 30)),
            Detected.Missing<DateOnly>(), Detected.Missing<DateOnly>(), Value("EUR"), InvoiceType.Standard),
        Party("Seller GmbH", "billing@seller.example"),
        Party("Buyer AG", "invoices@buyer.example"),
        new PaymentInformation(Value("DE02120300000000202051"), Value("BYLADEM1001"), Value("Seller GmbH"),
            Value(new DateOnly(2026, 12, 31)), Value("30 Tage netto"), Value("RE-1")) { MeansCode = Value("58") },
        new InvoiceReferences(Value<string?>("991-33333TEST-33"), Value<string?>("991-33333TEST-33"),
            Detected.Missing<string?>(), Detected.Missing<string?>(), Detected.Missing<string?>(), Detected.Missing<string?>()),
        [new InvoiceLine("1", 1, Value("Beratung"), Value(1m), Value("HUR"), Value(100m), Detected.Missing<decimal>(),
            Detected.Missing<decimal>(), Value(100m), Value(19m), Value("S"))],
        [new TaxBreakdown("S", 19m, 100m, 19m)],
        new MonetaryTotals(Value(100m), Detected.Missing<decimal>(), Detected.Missing<decimal>(), Value(100m),
            Value(19m), Value(119m), Detected.Missing<decimal>(), Value(119m)));

    /// <summary>Left empty on purpose: no value, and not reported missing.</summary>
    private static readonly DetectedField<string> None = DetectedField<string>.WithoutValue(FieldStatus.Unknown);

    /// <summary>The complete invoice, paid in full by one received payment before it was issued.</summary>
    private static Invoice PaidInvoice()
    {
        // The prepaid 119 equals the invoice total, so the payable amount is 0. The single
        // payment's allocation carries S, 19, 100, 19 and 119, in line with 19 percent on 100 net.
        var invoice = CompleteInvoice();
        return invoice with
        {
            Totals = invoice.Totals with { PrepaidAmount = Value(119m), PayableAmount = Value(0m) },
            ReceivedPayments =
            [
                new ReceivedPayment("p1", Value(true), Value("RE-1"), Value(new DateOnly(2026, 12, 1)), Value(new DateOnly(2026, 11, 28)), Value("KA-7"),
                    [new ReceivedPaymentAllocation("a1", Value("S"), Value(19m), Value(100m), Value(19m), Value(119m), None, None)]) { PaymentMonth = None }
            ]
        };
    }

    private static string FindWorker()
    {
        // Walks up from the test output folder until a stubs/einvoice-worker directory exists,
        // whatever the build depth; the root's Parent is null, which ends the loop.
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir is not null; dir = dir.Parent)
        {
            var candidate = Path.Combine(dir.FullName, "stubs", "einvoice-worker");
            if (Directory.Exists(candidate)) return candidate;
        }

        // Reached only when no ancestor holds the folder. Because FindWorker runs from a static
        // initializer, this surfaces as a TypeInitializationException on the first use of the
        // class.
        throw new DirectoryNotFoundException("stubs/einvoice-worker");
    }
}
