/*
 * Validates each supporting document of an invoice in turn, then the collection as a whole. Per
 * document it checks the Id, the text fields through Require, uniqueness of references and file
 * names, file-name shape, MIME type, content size and PDF signature, and finally opens the bytes
 * with PdfPig to confirm a readable, unencrypted document with pages. Three sets carried across
 * the loop detect duplicates, and a running byte total enforces the aggregate limit. Issues from
 * the payment statement binding are appended last, and every issue is added with Error severity.
 */
using System.Xml;
using LANLARIO.Domain;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;

namespace LANLARIO.Application;

public sealed class InvoiceSupportingDocumentsValidator
{
    /// <summary>
    /// 16 MiB, i.e. 16,777,216 bytes; the check uses &gt;, so a document of exactly this size
    /// passes.
    /// </summary>
    public const int MaximumDocumentBytes = 16 * 1024 * 1024;
    /// <summary>
    /// 32 MiB, i.e. 33,554,432 bytes; two documents at the per-document limit reach it exactly and
    /// still pass.
    /// </summary>
    public const int MaximumTotalBytes = 32 * 1024 * 1024;

    public IReadOnlyList<ValidationIssue> Validate(Invoice invoice)
    {
        ArgumentNullException.ThrowIfNull(invoice);
        var issues = new List<ValidationIssue>();
        // Ordinal and case-sensitive, so "Doc1" and "doc1" are distinct; only the second and later
        // uses of an Id are flagged.
        var ids = new HashSet<string>(StringComparer.Ordinal);
        // Values are trimmed before insertion, so "R1" and " R1 " collide, while case still
        // matters.
        var references = new HashSet<string>(StringComparer.Ordinal);
        // The payment statement attachment's file names are added first, so no other supporting
        // document can reuse them; the bound statement document itself carries one. Comparison
        // ignores case.
        var fileNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            InvoicePaymentStatementAttachment.FileNameValue,
            InvoicePaymentStatementAttachment.LegacyFileName
        };
        long totalBytes = 0;
        for (int index = 0; index < invoice.SupportingDocuments.Count; index++)
        {
            InvoiceSupportingDocument document = invoice.SupportingDocuments[index];
            string path = $"/SupportingDocuments[{index}]";
            // A blank Id short-circuits before Add, so it is flagged but never enters the set.
            if (string.IsNullOrWhiteSpace(document.Id) || !ids.Add(document.Id))
            {
                Add(
                    "EN 16931 artefacts, BT-122, BG-24",
                    "/SupportingDocuments[].Id shall be present and unique",
                    path);
            }

            Require(document.Reference, path + "/Reference", issues);
            // Passing false lets Description be absent, but Failed or review status and the XML
            // character check still apply.
            Require(document.Description, path + "/Description", issues, false);
            Require(document.FileName, path + "/FileName", issues);
            Require(document.MimeType, path + "/MimeType", issues);
            if (document.Reference.HasValue
                && !references.Add(document.Reference.Value.Trim()))
            {
                Add(
                    "EN 16931 artefacts, BG-24",
                    "/SupportingDocuments[]/Reference shall be unique",
                    path + "/Reference");
            }
            // Rejects "." or "..", any slash, backslash, CR, LF or tab, and names not ending in
            // ".pdf" in any letter case: "Report.PDF" passes, "a/b.pdf" fails. The untrimmed value
            // is checked here, but the trimmed one is used for uniqueness.
            if (document.FileName.HasValue
                && (document.FileName.Value is "." or ".."
                    || document.FileName.Value.IndexOfAny(['/', '\\', '\r', '\n', '\t']) >= 0
                    || !document.FileName.Value.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)))
            {
                Add(
                    "EN 16931 supporting-document delivery",
                    "/SupportingDocuments[]/FileName shall be a safe PDF filename without path components",
                    path + "/FileName");
            }
            // The name is added before the Id comparison runs, so it is reserved even when no
            // issue is raised. A clash is excused only for the document whose Id matches the
            // payment statement's DocumentId, letting it carry the reserved statement name.
            if (document.FileName.HasValue
                && !fileNames.Add(document.FileName.Value.Trim())
                && document.Id != invoice.PaymentStatement?.DocumentId)
            {
                Add(
                    "EN 16931 supporting-document delivery",
                    "/SupportingDocuments[]/FileName shall be unique",
                    path + "/FileName");
            }
            // Exact ordinal match with no trimming: "application/PDF" or "application/pdf;
            // charset=x" is flagged.
            if (document.MimeType.HasValue
                && document.MimeType.Value != "application/pdf")
            {
                Add(
                    "EN 16931 BR-61",
                    "/SupportingDocuments[]/MimeType shall identify PDF content",
                    path + "/MimeType");
            }

            // Empty or oversized content skips the signature and parse steps, so such a document
            // gets only this one content issue.
            if (document.Content.Length == 0 || document.Content.Length > MaximumDocumentBytes)
            {
                Add(
                    "EN 16931 artefacts, BT-125",
                    "/SupportingDocuments[]/Content shall be a valid non-empty bounded PDF",
                    path + "/Content");
            }
            else if (!document.Content.Span.StartsWith("%PDF-"u8))
            {
                // Only the first five bytes are compared, so a body that merely starts with the
                // signature still goes on to be parsed below.
                Add(
                    "EN 16931 supporting-document delivery",
                    "/SupportingDocuments[]/Content shall contain a real PDF file signature",
                    path + "/Content");
            }
            else
            {
                // Content is copied into an array for PdfDocument.Open. Encryption and a zero page
                // count are turned into an exception, so they share the single issue raised by the
                // catch below, as does any failure while loading the pages.
                try
                {
                    using PdfDocument pdf = PdfDocument.Open(
                        document.Content.ToArray(),
                        null);
                    if (pdf.IsEncrypted || pdf.NumberOfPages == 0)
                    {
                        throw new InvalidOperationException(
                            "Encrypted or empty PDF supporting documents are unsupported.");
                    }

                    foreach (UglyToad.PdfPig.Content.Page page in pdf.GetPages())
                    {
                        _ = page.Width;
                        _ = page.Height;
                    }
                }
                catch (Exception ex)
                    when (ex is not OutOfMemoryException and not StackOverflowException)
                {
                    // Any parse failure other than the excluded memory and stack exceptions
                    // becomes one issue instead of aborting validation of the remaining documents.
                    Add(
                        "EN 16931 supporting-document delivery",
                        "/SupportingDocuments[]/Content shall be a valid unencrypted PDF document",
                        path + "/Content");
                }
            }
            // Lengths of rejected documents count as well; a long total keeps the sum of many
            // documents from overflowing.
            totalBytes += document.Content.Length;
        }

        // Example: three documents of 12 MiB each total 36 MiB, so each passes alone but one
        // aggregate issue is raised for the collection.
        if (totalBytes > MaximumTotalBytes)
        {
            Add(
                "EN 16931 artefacts, BT-125",
                "/SupportingDocuments aggregate PDF content shall not exceed the total source limit",
                "/SupportingDocuments");
        }
        // Binding issues always follow every per-document issue in the returned list.
        issues.AddRange(new InvoicePaymentStatementAttachment()
            .ValidateBinding(invoice));
        return issues;

        // Captures the shared issues list; all issues added through it are Error severity.
        void Add(string requirement, string message, string path)
        {
            issues.Add(new ValidationIssue(
                requirement,
                message,
                ValidationSeverity.Error,
                path));
        }
    }

    /// <summary>
    /// A field may yield two issues: one from the status or emptiness branch and, independently,
    /// one when its value holds characters not allowed in XML. For a required field that is missing
    /// and also under review, the missing-value issue wins.
    /// </summary>
    private static void Require(
        DetectedField<string> field,
        string path,
        List<ValidationIssue> issues,
        bool required = true)
    {
        if (field.Status == FieldStatus.Failed
            || (required && (!field.HasValue || string.IsNullOrWhiteSpace(field.Value))))
        {
            issues.Add(new ValidationIssue(
                "EN 16931 artefacts, BT-122-BT-125, BG-24",
                "Supporting document field shall be a valid bounded non-empty value",
                ValidationSeverity.Error,
                path));
        }
        else if (field.Status == FieldStatus.RequiresReview)
        {
            issues.Add(new ValidationIssue(
                "EN 16931 BR-16",
                "Supporting document field shall not be reviewed or inferred",
                ValidationSeverity.Error,
                path));
        }
        if (field.HasValue)
        {
            // VerifyXmlChars throws XmlException on characters invalid in XML, e.g. U+0001, while
            // ordinary text and tab pass.
            try { XmlConvert.VerifyXmlChars(field.Value); }
            catch (XmlException)
            {
                issues.Add(new ValidationIssue(
                    "EN 16931 XML artefacts, BT-122-BT-125, BG-24",
                    "Supporting document field shall contain valid XML characters",
                    ValidationSeverity.Error,
                    path));
            }
        }
    }
}
