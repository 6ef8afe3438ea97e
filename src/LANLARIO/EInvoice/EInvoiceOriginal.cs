/*
 * Keeps a private copy of an e-invoice file's bytes, between one byte and MaximumFileBytes long,
 * along with its bare file name. ReadLimitedAsync buffers a stream under the same cap, and
 * WriteToAsync writes the stored copy out to a stream.
 */
namespace LANLARIO.EInvoice;

/// <summary>Holds the bytes of an original e-invoice file up to a fixed size limit.</summary>
public sealed class EInvoiceOriginal
{
    /// <summary>
    /// 50 * 1024 * 1024 is 52,428,800 bytes; content of exactly that size is accepted.
    /// </summary>
    public const int MaximumFileBytes = 50 * 1024 * 1024;
    private readonly byte[] content;

    public EInvoiceOriginal(string fileName, ReadOnlyMemory<byte> content)
    {
        // Empty content is rejected too, so every instance holds at least one byte.
        if (content.Length == 0 || content.Length > MaximumFileBytes)
            throw new InvalidDataException("La prise en charge se limite aux fichiers e-invoice de 50 Mo au plus.");
        // Path.GetFileName drops any directory part and keeps only the last segment.
        FileName = Path.GetFileName(fileName);
        // ToArray copies, so later changes to the caller's memory don't reach this instance.
        this.content = content.ToArray();
    }

    public string FileName { get; }
    /// <summary>
    /// Returns a clone so callers cannot alter the stored bytes.
    /// </summary>
    public byte[] CopyBytes() => (byte[])content.Clone();

    public static async Task<byte[]> ReadLimitedAsync(Stream input, CancellationToken cancellationToken = default)
    {
        using var output = new MemoryStream();
        var buffer = new byte[64 * 1024];
        while (true)
        {
            var read = await input.ReadAsync(buffer.AsMemory(), cancellationToken).ConfigureAwait(false);
            if (read == 0) break;
            // The check runs before writing, so the buffer never grows past the limit; a stream of
            // exactly the limit still passes.
            if (output.Length + read > MaximumFileBytes)
                throw new InvalidDataException("La prise en charge se limite aux fichiers e-invoice de 50 Mo au plus.");
            await output.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
        }
        // An empty stream yields an empty array, which the constructor then rejects.
        return output.ToArray();
    }

    public async Task WriteToAsync(Stream destination, CancellationToken cancellationToken = default)
    {
        // Seekable targets are rewound and truncated so no older, longer content remains;
        // non-seekable ones are written from their current position.
        if (destination.CanSeek) { destination.Position = 0; destination.SetLength(0); }
        await destination.WriteAsync(content, cancellationToken).ConfigureAwait(false);
    }
}
