/*
 * Binds a generated payment statement PDF to an invoice as a supporting document, and later checks
 * that the binding still holds. Attach rebuilds the statement from the invoice with
 * InvoicePaymentStatementBuilder and requires the caller's statement to hash the same. It then
 * checks the PDF's visible text against the statement body and stores the bytes under a free
 * reference and file name. Last, it records a PaymentStatementBinding with the source hash,
 * content hash and version. ValidateBinding repeats these checks against the stored document, so
 * an invoice edited after attaching stops passing.
 */
using System.Security.Cryptography;
using LANLARIO.Domain;
using UglyToad.PdfPig;

namespace LANLARIO.Application;

public sealed class InvoicePaymentStatementAttachment
{
    /// <summary>
    /// File name of the attached statement, reserved for it among the supporting documents.
    /// </summary>
    public const string FileNameValue = "invoice-payment-statement.pdf";

    /// <summary>
    /// An earlier reserved file name. It is not in the project; it holds its own name.
    /// </summary>
    public const string LegacyFileName = nameof(LegacyFileName);

    public Invoice Attach(
        Invoice invoice,
        InvoicePaymentStatement source,
        ReadOnlyMemory<byte> pdfBytes)
    {
        ArgumentNullException.ThrowIfNull(invoice);
        ArgumentNullException.ThrowIfNull(source);
        // Build throws ArgumentException when the invoice fails builder validation, so an invoice
        // that cannot yield a statement is rejected here before the supplied statement is
        // compared.
        var expectedHash = InvoicePaymentStatementBuilder.SourceHash(
            new InvoicePaymentStatementBuilder().Build(invoice));
        // Comparing hashes covers every field SourceHash writes, including each payment and
        // allocation, not just the header.
        if (expectedHash != InvoicePaymentStatementBuilder.SourceHash(source))
        {
            throw new ArgumentException(
                "статемента не відповідає поточній структурованій платіжній картці", nameof(source));
        }

        // Accepts 1 byte up to the supporting document limit (16 MiB).
        if (pdfBytes.Length == 0 || pdfBytes.Length > InvoiceSupportingDocumentsValidator.MaximumDocumentBytes)
        {
            throw new ArgumentException("статемента порожня або завелика", nameof(pdfBytes));
        }

        // One copy of the bytes is parsed, hashed and stored, so the stored document is exactly
        // the one that was checked.
        var content = pdfBytes.ToArray();
        try
        {
            using var document = PdfDocument.Open(content);
            if (document.IsEncrypted || document.NumberOfPages == 0)
            {
                throw new ArgumentException("статемента має бути відкритим PDF");
            }

            // Text is assembled letter by letter from every page, keeping only letters whose
            // bounding box lies between 40 and 796 vertically; ValidateBinding uses the same
            // bounds, and the two must stay in step or a stored statement would stop matching.
            var documentText = string.Concat(document.GetPages()
                .SelectMany(page => page.Letters)
                .Where(letter => letter.BoundingBox.Bottom >= 40 &&
                    letter.BoundingBox.Top <= 796)
                .Select(letter => letter.Value));
            var statementText = string.Concat(InvoicePaymentStatementText.Body(source));
            // Both sides pass through WithoutSpacing before an exact comparison, so only what that
            // normalization keeps has to match, in the same order.
            if (InvoicePaymentStatementText.WithoutSpacing(documentText) !=
                InvoicePaymentStatementText.WithoutSpacing(statementText))
            {
                throw new ArgumentException(
                    "статемента не містить точний склад полів структурованого SaaS-наративу",
                    nameof(pdfBytes));
            }
        }
        catch (Exception exception) when (exception is not ArgumentException
            and not OutOfMemoryException and not StackOverflowException)
        {
            // The filter lets this block's own ArgumentExceptions out unchanged and leaves
            // OutOfMemoryException and StackOverflowException alone; any other parser failure
            // becomes an ArgumentException on pdfBytes with the original as inner exception.
            throw new ArgumentException("статемента не є коректним відкритим PDF",
                nameof(pdfBytes), exception);
        }

        // Reattaching reuses the bound document id, and the filter below drops the earlier
        // document with that id, so the old PDF is replaced rather than duplicated; a first attach
        // gets a new GUID in D format.
        var documentId = invoice.PaymentStatement?.DocumentId ?? Guid.NewGuid().ToString("D");
        var supportingDocuments = invoice.SupportingDocuments
            .Where(document => document.Id != documentId)
            .ToList();
        var reference = "статемента-складу-оплат";
        var fileName = FileNameValue;
        // Looks for a reference (ordinal, case-sensitive) and a file name (case-insensitive), both
        // trimmed, that no remaining document uses; if either is taken it tries suffix 2, then 3
        // and so on, changing both names together.
        for (var suffix = 2; supportingDocuments.Any(document =>
            document.Reference.HasValue && document.Reference.Value.Trim().Equals(reference,
                StringComparison.Ordinal) ||
            document.FileName.HasValue && document.FileName.Value.Trim().Equals(fileName,
                StringComparison.OrdinalIgnoreCase)); suffix++)
        {
            reference = "статемента-складу-оплат-" + suffix;
            fileName = "статемента-" + suffix + ".pdf";
        }

        supportingDocuments.Add(new InvoiceSupportingDocument(documentId,
            UserValue(reference),
            UserValue("Інша підтверджувальна інформація" + source.InvoiceNumber),
            UserValue(fileName),
            UserValue("application/pdf"),
            content));
        // The binding keeps the statement source hash, a SHA-256 hex hash of the stored bytes and
        // the statement version, which ValidateBinding later compares one by one.
        var attached = invoice with
        {
            SupportingDocuments = supportingDocuments.ToArray(),
            PaymentStatement = new PaymentStatementBinding(documentId, expectedHash,
                Convert.ToHexString(SHA256.HashData(content)), source.Version)
        };
        // Full supporting-document validation runs on the new invoice, so any rule it enforces
        // beyond the size check above also rejects the attach; all messages are joined into one
        // exception.
        var issues = new InvoiceSupportingDocumentsValidator().Validate(attached);
        if (issues.Count > 0)
        {
            throw new ArgumentException(string.Join(Environment.NewLine,
                issues.Select(issue => issue.Message)), nameof(pdfBytes));
        }

        return attached;
    }

    /// <summary>
    /// Returns no issues when no statement is bound; otherwise it returns an empty list when the
    /// binding is current, or a single error issue when any check fails.
    /// </summary>
    public IReadOnlyList<ValidationIssue> ValidateBinding(Invoice invoice)
    {
        ArgumentNullException.ThrowIfNull(invoice);
        var binding = invoice.PaymentStatement;
        if (binding is null)
        {
            return Array.Empty<ValidationIssue>();
        }

        var documents = invoice.SupportingDocuments
            .Where(document => document.Id == binding.DocumentId).ToArray();
        var builder = new InvoicePaymentStatementBuilder();
        // Each later check runs only if every earlier one passed; Build is called only after
        // Validate reports nothing, since it would throw otherwise, and expected is null only when
        // current is already false.
        var current = documents.Length == 1 &&
            builder.Validate(invoice).Count == 0;
        var expected = current ? builder.Build(invoice) : null;
        current = current && binding.Version == expected!.Version;
        current = current && binding.SourceHash ==
            InvoicePaymentStatementBuilder.SourceHash(expected!);
        // current can only be true here when exactly one document matched, so documents[0] exists.
        current = current && binding.ContentHash ==
            Convert.ToHexString(SHA256.HashData(documents[0].Content.Span));
        if (current)
        {
            try
            {
                using var document = PdfDocument.Open(documents[0].Content.ToArray());
                var documentText = string.Concat(document.GetPages()
                    .SelectMany(page => page.Letters)
                    .Where(letter => letter.BoundingBox.Bottom >= 40 &&
                        letter.BoundingBox.Top <= 796)
                    .Select(letter => letter.Value));
                // Mirrors the PDF checks in Attach, but records a failure as false instead of
                // throwing.
                current = !document.IsEncrypted && document.NumberOfPages > 0 &&
                    InvoicePaymentStatementText.WithoutSpacing(documentText) ==
                    InvoicePaymentStatementText.WithoutSpacing(
                        string.Concat(InvoicePaymentStatementText.Body(expected!)));
            }
            catch (Exception exception) when (exception is not OutOfMemoryException
                and not StackOverflowException)
            {
                current = false;
            }
        }

        return current ? Array.Empty<ValidationIssue>() :
        [
            new ValidationIssue("payment_statement.document_id",
                "статемента оплат не відповідає поточній структурованій платіжній картці",
                ValidationSeverity.Error, "статемента використовується лише для оплаченого рахунка")
        ];
    }

    /// <summary>
    /// Wraps a fixed string as a field that carries a user value on top of an empty detection;
    /// every field of the stored document is built this way.
    /// </summary>
    internal static DetectedField<string> UserValue(string value) =>
        Detected.Missing<string>(null).WithUserValue(value);
}
