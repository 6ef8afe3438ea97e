/*
 * Turns an uploaded invoice PDF into a review workspace. The PDF is buffered, analyzed, passed
 * through OCR when it is not a native PDF, and extracted into an invoice. If a profile store is
 * present, local mapping profiles are then applied. Description integrity and business validation
 * run last, and the workspace is left in AwaitingReview. Revalidate repeats the last two steps
 * after a reviewer edits the invoice.
 */
using LANLARIO.Contracts;
using LANLARIO.Domain;

namespace LANLARIO.Application;

public sealed class InvoiceProcessingCoordinator
{
    private readonly IPdfAnalyzer _pdfAnalyzer;
    private readonly IInvoiceExtractor _invoiceExtractor;
    private readonly IInvoiceBusinessValidator _businessValidator;
    private readonly IDocumentOcrEngine? _ocrEngine;
    private readonly LocalMappingProfileStore? _profileStore;

    /// <summary>
    /// The analyzer, extractor and validator are required. A null OCR engine or profile store
    /// simply turns that step off.
    /// </summary>
    public InvoiceProcessingCoordinator(IPdfAnalyzer pdfAnalyzer, IInvoiceExtractor invoiceExtractor, IInvoiceBusinessValidator businessValidator, IDocumentOcrEngine? ocrEngine = null, LocalMappingProfileStore? profiles = null) { _pdfAnalyzer = pdfAnalyzer ?? throw new ArgumentNullException(nameof(pdfAnalyzer)); _invoiceExtractor = invoiceExtractor ?? throw new ArgumentNullException(nameof(invoiceExtractor)); _businessValidator = businessValidator ?? throw new ArgumentNullException(nameof(businessValidator)); _ocrEngine = ocrEngine; _profileStore = profiles; }

    /// <summary>
    /// Integrity is re-applied against the workspace's original document before validating, so an
    /// edited invoice is checked the same way as at preparation. The with-copy keeps the document
    /// and mapping profile and resets the state to AwaitingReview.
    /// </summary>
    public ReviewWorkspace Revalidate(ReviewWorkspace workspace, Invoice invoice)
    { ArgumentNullException.ThrowIfNull(workspace); ArgumentNullException.ThrowIfNull(invoice); invoice = InvoiceDescriptionIntegrity.Apply(workspace.Document, invoice); var next = workspace with { Invoice = invoice, BusinessIssues = _businessValidator.Validate(invoice), State = InvoiceJobState.AwaitingReview }; return next; }

    public async Task<ReviewWorkspace> PrepareReviewAsync(Stream pdfStream, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(pdfStream);
        cancellationToken.ThrowIfCancellationRequested();
        // The whole input is copied into memory so the analyzer can read it through a read-only
        // stream and the same bytes can still be handed to the OCR engine in the overload below.
        using var buffered = new MemoryStream();
        await pdfStream.CopyToAsync(buffered, cancellationToken).ConfigureAwait(false);
        var bytes = buffered.ToArray();
        await using var reader = new MemoryStream(bytes, writable: false);
        var document = await _pdfAnalyzer.AnalyzeAsync(reader, cancellationToken).ConfigureAwait(false);
        return await PrepareReviewAsync(bytes, document, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ReviewWorkspace> PrepareReviewAsync(byte[] pdfBytes, DocumentAnalysis document, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(pdfBytes);
        ArgumentNullException.ThrowIfNull(document);
        cancellationToken.ThrowIfCancellationRequested();
        // OCR runs only when an engine is configured and the input is not a native PDF. Its result
        // replaces the analysis that extraction uses.
        if (_ocrEngine is not null && document.InputType != DocumentInputType.NativePdf) document = await _ocrEngine.RecognizeAsync(pdfBytes, document, cancellationToken).ConfigureAwait(false);
        var invoice = await _invoiceExtractor.ExtractAsync(document, cancellationToken).ConfigureAwait(false);
        ProfileApplication? profile = null;
        if (_profileStore is not null)
        {
            try
            {
                // Profiles are reloaded on every call, and the mapped invoice from the result
                // replaces the extracted one.
                var adapter = new LocalMappingProfileService();
                var profiles = await _profileStore.LoadAsync(cancellationToken);
                profile = adapter.Apply(document, invoice, profiles);
                invoice = profile.Invoice;
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or System.Text.Json.JsonException or InvalidDataException)
            {
                // Only I/O, access, JSON and invalid profile file failures fall back to the
                // unmapped invoice marked PROFILE_UNAVAILABLE. Other exceptions propagate.
                profile = new(invoice, null, Array.Empty<string>(), Array.Empty<string>(), "PROFILE_UNAVAILABLE");
            }
        }
        // Integrity runs after profile mapping, so it sees the mapped invoice, and validation
        // checks its output.
        invoice = InvoiceDescriptionIntegrity.Apply(document, invoice);
        var issues = _businessValidator.Validate(invoice);
        // MappingProfile stays null when no profile store is configured.
        return new(document, invoice, issues, InvoiceJobState.AwaitingReview) { MappingProfile = profile };
    }
}
