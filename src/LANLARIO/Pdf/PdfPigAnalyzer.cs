/*
 * Reads a PDF stream into memory under a byte limit, hashes it, opens it with PdfPig and rejects
 * it if it has more pages than allowed. Each page is turned into normalized text, word elements
 * whose boxes are rescaled to page-relative coordinates, and a flag saying whether it carries
 * enough extractable text. The page flags then decide whether the whole document is classed as
 * image, digital or mixed. The limits are validated once in the constructor and read by both the
 * stream reader and the page check.
 */
using System.Security.Cryptography;

using LANLARIO.Contracts;
using LANLARIO.Domain;

using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.DocumentLayoutAnalysis;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;
using UglyToad.PdfPig.DocumentLayoutAnalysis.WordExtractor;

namespace LANLARIO.Pdf;

/// <summary>
/// Bounds controlling deterministic PDF resource usage.
/// </summary>
/// <param name="MaxBytes">Maximum accepted PDF byte count.</param>
/// <param name="MaxPages">Maximum accepted page count.</param>
public sealed record PdfAnalysisLimits(long MaxBytes, int MaxPages)
{
    /// <summary>
    /// Validates limit invariants.
    /// </summary>
    public void Validate()
    {
        // Each bound must be at least 1, so a zero or negative limit fails here rather than
        // rejecting every PDF later.
        if (MaxBytes < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(MaxBytes));
        }

        if (MaxPages < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(MaxPages));
        }
    }

    /// <summary>
    /// Default robust analysis limits.
    /// </summary>
    public static PdfAnalysisLimits Defaults { get; } = new(50L * 1024 * 1024, 200);
}

/// <summary>
/// PdfPig implementation of the high-level PDF analysis contract.
/// </summary>
public sealed class PdfPigAnalyzer : IPdfAnalyzer
{
    private const int MinimumTextCharacters = 30;
    private const int MinimumTextWords = 5;
    private readonly PdfAnalysisLimits _limits;

    /// <summary>
    /// Initializes a new analyzer instance.
    /// </summary>
    /// <param name="limits">Optional processing limits.</param>
    public PdfPigAnalyzer(PdfAnalysisLimits? limits = null)
    {
        // A null argument falls back to 50 MiB and 200 pages, and validating at construction makes
        // bad limits fail before any stream is read.
        _limits = limits ?? PdfAnalysisLimits.Defaults;
        _limits.Validate();
    }

    /// <inheritdoc />
    public async Task<DocumentAnalysis> AnalyzeAsync(
        Stream pdfStream,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(pdfStream);
        var bytes = await ReadBoundedAsync(pdfStream, cancellationToken).ConfigureAwait(false);
        // A stream that yields no bytes is rejected before it is hashed or parsed.
        if (bytes.Length == 0)
        {
            throw new InvalidDataException("PDF stream is empty.");
        }

        // The hash covers the raw bytes as read, so identical input always gives the same
        // lowercase hex string.
        var hash = Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();
        using var document = PdfDocument.Open(bytes);
        // The page count is checked before any page is extracted, so an oversized document costs
        // no text extraction.
        if (document.NumberOfPages > _limits.MaxPages)
        {
            throw new InvalidDataException(
                $"PDF contains {document.NumberOfPages} pages which exceeds the configured limit of {_limits.MaxPages}.");
        }

        var pages = new List<DocumentPage>(document.NumberOfPages);

        foreach (var page in document.GetPages())
        {
            cancellationToken.ThrowIfCancellationRequested();
            var text = ContentOrderTextExtractor.GetText(page).Normalize();
            var words = page.GetWords(NearestNeighbourWordExtractor.Instance).ToArray();
            var pageWidth = Convert.ToDouble(page.Width);
            var pageHeight = Convert.ToDouble(page.Height);
            static NormalizedBoundingBox ToDisplayBox(
                double left,
                double top,
                double width,
                double height,
                double pageWidth,
                double pageHeight)
            {
                if (pageWidth <= 0 || pageHeight <= 0)
                {
                    return new NormalizedBoundingBox(0, 0, 0, 0);
                }

                // PDF coordinates start at the bottom left with y growing upward, so the top edge
                // is flipped to a distance from the top. For example, top 700 on an 800-high page
                // gives 1 - 0.875 = 0.125.
                return new NormalizedBoundingBox(
                    left / pageWidth,
                    1 - (top / pageHeight),
                    width / pageWidth,
                    height / pageHeight)
                    .Clamp();
            }
            var elements = words
                .Where(word => !string.IsNullOrWhiteSpace(word.Text))
                .Select(word => new TextElement(
                    word.Text,
                    ToDisplayBox(
                        word.BoundingBox.Left,
                        word.BoundingBox.Top,
                        word.BoundingBox.Width,
                        word.BoundingBox.Height,
                        pageWidth,
                        pageHeight),
                    1d,
                    TextElementSource.PdfText))
                .ToArray();
            // A page counts as digital text only if both thresholds hold. For example, 40
            // non-whitespace characters but 4 words is not enough. Here the word count includes
            // words the element filter above drops.
            var digital = text.Count(ch => !char.IsWhiteSpace(ch)) >= MinimumTextCharacters &&
                          words.Length >= MinimumTextWords;
            pages.Add(new DocumentPage(
                page.Number,
                pageWidth,
                pageHeight,
                text,
                elements,
                digital,
                false));
        }

        var digitalCount = pages.Count(page => page.IsDigitalTextPage);
        // With zero pages, digitalCount is 0 and the first test picks ImagePdf. For example, 3
        // pages with 2 digital gives MixedPdf.
        var type = digitalCount == 0
            ? DocumentInputType.ImagePdf
            : digitalCount == pages.Count
                ? DocumentInputType.DigitalPdf
                : DocumentInputType.MixedPdf;

        return new DocumentAnalysis(hash, pages.Count, type, pages);
    }

    private async Task<byte[]> ReadBoundedAsync(
        Stream source,
        CancellationToken cancellationToken)
    {
        // For seekable streams the remaining length is checked up front, so an oversized input
        // fails without being read.
        if (source.CanSeek && source.Length - source.Position > _limits.MaxBytes)
        {
            throw new InvalidDataException(
                $"PDF exceeds the configured byte limit of {_limits.MaxBytes}.");
        }

        using var buffer = new MemoryStream();
        var chunk = new byte[81920];
        while (true)
        {
            var read = await source
                .ReadAsync(chunk.AsMemory(), cancellationToken)
                .ConfigureAwait(false);
            if (read == 0)
            {
                break;
            }

            // The running check happens before writing, so the buffer never exceeds MaxBytes and a
            // total exactly equal to it is accepted. For example, with a limit of 100, 90 buffered
            // plus 20 read throws.
            if (buffer.Length + read > _limits.MaxBytes)
            {
                throw new InvalidDataException(
                    $"PDF exceeds the configured byte limit of {_limits.MaxBytes}.");
            }

            await buffer
                .WriteAsync(chunk.AsMemory(0, read), cancellationToken)
                .ConfigureAwait(false);
        }

        return buffer.ToArray();
    }
}
