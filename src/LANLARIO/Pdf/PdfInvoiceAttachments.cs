using System.Buffers;
using System.IO.Compression;

using UglyToad.PdfPig;
using UglyToad.PdfPig.Tokens;

namespace LANLARIO.Pdf;

/// <summary>
/// One XML file embedded in a PDF document.
/// </summary>
/// <param name="Name">File name declared by the embedded-file dictionary and filespec.</param>
/// <param name="Content">Decoded file bytes.</param>
public sealed record PdfXmlAttachment(string Name, byte[] Content);

/// <summary>
/// Reads embedded XML files (FatturaPA XmlData / Factur-X factur-x.xml).
/// </summary>
public static class PdfInvoiceAttachments
{
    /// <summary>
    /// Reads embedded XML attachments. Only reachable PDF structures are followed, counts and
    /// cumulative decoded sizes are bounded, and all PdfPig objects are released before return.
    /// </summary>
    /// <param name="source">Original PDF bytes.</param>
    /// <returns>All embedded XML files in document order.</returns>
    public static IReadOnlyList<PdfXmlAttachment> Read(ReadOnlyMemory<byte> source)
    {
        // Checked before ToArray, so an oversized input is never copied.
        if (source.Length > 50L * 1024 * 1024)
        {
            throw new InvalidDataException("PDF exceeds the embedded-attachment extraction byte limit.");
        }

        var state = default(ReadState);
        state.Document = PdfDocument.Open(source.ToArray());
        try
        {
            state.Attachments = new List<PdfXmlAttachment>();
            state.VisitedObjects = new HashSet<IToken>();
            state.VisitedTrees = new HashSet<IToken>();
            state.FileCount = 0;
            state.TotalBytes = 0;
            var catalog = state.Document.Structure.Catalog.CatalogDictionary;
            var namesDictionary = Resolve(
                Resolve(catalog, "Names", ref state) as DictionaryToken,
                "EmbeddedFiles",
                ref state);
            // Name-tree entries are read before AF, which fixes the result order and the fallback
            // name of a file spec reachable both ways.
            ReadNameTree(namesDictionary, 0, ref state);

            var associatedFiles =
                Resolve(catalog, "AF", ref state) as ArrayToken;
            if (associatedFiles is not null)
            {
                foreach (var item in associatedFiles.Data)
                {
                    ReadFileSpecification(item, "af-relationship", ref state);
                }
            }

            return state.Attachments;
        }
        finally
        {
            // Runs on both return and throw; attachment bytes were already copied out with
            // ToArray, so nothing returned depends on the document.
            state.Document?.Dispose();
        }
    }

    private static IToken? Resolve(
        IToken? token,
        ref ReadState state)
    {
        var references = 0;
        while (token is IndirectReferenceToken reference)
        {
            // Allows 17 hops before throwing, which also ends reference cycles.
            if (references++ > 16)
            {
                throw new InvalidDataException(
                    "PDF indirect reference chain exceeds the embedded-attachment extraction limit.");
            }

            token = state.Document.Structure.GetObject(reference.Data).Data;
        }

        return token;
    }

    private static IToken? Resolve(
        DictionaryToken? dictionary,
        string name,
        ref ReadState state)
    {
        if (dictionary is null || !dictionary.TryGet(NameToken.Create(name), out var value))
        {
            return null;
        }

        return Resolve(value, ref state);
    }

    internal static string GetText(IToken? token)
    {
        // Non-string tokens yield empty, which callers treat as missing.
        return token is IDataToken<string> name ? name.Data : string.Empty;
    }

    private static void ReadFileSpecification(IToken token, string relationship, ref ReadState state)
    {
        // Deduplication runs before counting, so a file spec reached from both the name tree and
        // AF is read and counted once.
        if (Resolve(token, ref state) is not DictionaryToken dictionary ||
            !state.VisitedObjects.Add(dictionary))
        {
            return;
        }

        // Every distinct file spec counts toward the limit, including non-XML files and specs
        // without an embedded stream.
        if (++state.FileCount > 201)
        {
            throw new InvalidDataException(
                "PDF embedded-file limit exceeded.");
        }

        var name = GetText(Resolve(dictionary, "UF", ref state));
        if (name.Length == 0) name = GetText(Resolve(dictionary, "F", ref state));
        // Name order is UF, then F, then the name-tree key or "af-relationship".
        if (name.Length == 0) name = relationship;
        var embeddedFiles = Resolve(dictionary, "EF", ref state) as DictionaryToken;
        var stream = (Resolve(embeddedFiles, "UF", ref state) ??
                      Resolve(embeddedFiles, "F", ref state)) as StreamToken;
        if (stream is null)
        {
            return;
        }

        // Files named *.xml are taken whatever their Subtype; other names need an XML MIME
        // subtype.
        if (!name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
        {
            var subtype = GetText(Resolve(stream.StreamDictionary, "Subtype", ref state));
            if (subtype is not ("text/xml" or "application/xml"))
            {
                return;
            }
        }

        const int MaximumFileSize = 16 * 1024 * 1024;
        const int MaximumTotalSize = 50 * 1024 * 1024;
        // A declared Size over the per-file limit fails before decoding. Size may be absent or
        // understate the data, so a FlateDecode stream is also inflated into a count that stops
        // one byte past the limit before PdfPig decodes it; the decoded length is checked below.
        if (Resolve(stream.StreamDictionary, "Params", ref state) is DictionaryToken parameters &&
            Resolve(parameters, "Size", ref state) is NumericToken declaredSize &&
            declaredSize.Double > MaximumFileSize ||
            Resolve(stream.StreamDictionary, "Filter", ref state) is NameToken { Data: "FlateDecode" } &&
            InflatedLength(stream.Data, MaximumFileSize + 1) > MaximumFileSize)
        {
            throw new InvalidDataException(
                "An embedded PDF file exceeds the file size limit.");
        }

        var decoded = stream.Decode(state.Document.Structure.FilterProvider, state.Document.Structure.TokenScanner);
        state.TotalBytes = state.TotalBytes + decoded.Length;
        if (decoded.Length > MaximumFileSize || state.TotalBytes > MaximumTotalSize)
        {
            throw new InvalidDataException(
                "Embedded PDF attachments exceed the aggregate decoded-size limit.");
        }

        state.Attachments.Add(new PdfXmlAttachment(name, decoded.ToArray()));
    }

    /// <summary>
    /// Counts the bytes zlib data inflates to, up to limit. The two-byte header is skipped and the
    /// checksum is not read; data that can't be inflated ends the count, and PdfPig decides what
    /// such data decodes to.
    /// </summary>
    private static long InflatedLength(ReadOnlyMemory<byte> data, long limit)
    {
        using var inflater = new DeflateStream(new MemoryStream(data.Length > 2 ? data[2..].ToArray() : []), CompressionMode.Decompress);
        var buffer = ArrayPool<byte>.Shared.Rent(81920);
        long length = 0;
        try
        {
            for (int read; length < limit && (read = inflater.Read(buffer, 0, buffer.Length)) > 0;) length += read;
        }
        catch (InvalidDataException)
        {
            // Damaged data: the count so far stands.
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }

        return length;
    }

    private static void ReadNameTree(IToken? token, int depth, ref ReadState state)
    {
        if (Resolve(token, ref state) is not DictionaryToken node)
        {
            return;
        }

        // A revisited node means a cycle in Kids and fails the whole read, unlike repeated file
        // specs, which are skipped.
        if (depth > 16 || !state.VisitedTrees.Add(node))
        {
            throw new InvalidDataException(
                "PDF name tree exceeds the embedded-attachment extraction limit.");
        }

        if (Resolve(node, "Names", ref state) is ArrayToken entries)
        {
            // Names holds key/value pairs; a trailing unpaired key is ignored.
            for (var i = 0; i + 1 < entries.Data.Count; i += 2)
            {
                ReadFileSpecification(
                    entries.Data[i + 1],
                    GetText(Resolve(entries.Data[i], ref state)),
                    ref state);
            }
        }

        if (Resolve(node, "Kids", ref state) is ArrayToken children)
        {
            foreach (var child in children.Data)
            {
                ReadNameTree(child, depth + 1, ref state);
            }
        }
    }

    /// <summary>
    /// A struct passed by ref, so counters, sets and list updated in nested calls all land in one
    /// instance; a by-value copy would lose FileCount and TotalBytes increments.
    /// </summary>
    private struct ReadState
    {
        public PdfDocument Document;
        public HashSet<IToken> VisitedObjects;
        public int FileCount;
        public int TotalBytes;
        public List<PdfXmlAttachment> Attachments;
        public HashSet<IToken> VisitedTrees;
    }
}
