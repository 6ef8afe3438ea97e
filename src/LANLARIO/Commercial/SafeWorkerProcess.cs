using System.Diagnostics;
using System.Text;
using System.Text.Json;

namespace LANLARIO.Commercial;

/// <summary>
/// Issues a signed permit for a worker's challenge and request hash.
/// </summary>
public delegate Task<JsonElement> WorkerPermitIssuer(string challenge, string requestHash, CancellationToken cancellationToken);

/// <summary>
/// A worker process whose output is read with a cap, so a worker can't make the caller hold
/// unbounded text.
/// </summary>
public sealed class SafeWorkerProcess : Process
{
    /// <summary>
    /// Reads the reader to its end; more than <paramref name="maxChars"/> characters throws
    /// InvalidDataException.
    /// </summary>
    public async Task<string> ReadBoundedAsync(StreamReader reader, int maxChars, CancellationToken cancellationToken)
    {
        var text = new StringBuilder();
        var buffer = new char[8192];
        int read;
        while ((read = await reader.ReadAsync(buffer.AsMemory(), cancellationToken).ConfigureAwait(false)) > 0)
        {
            if (text.Length + read > maxChars)
            {
                throw new InvalidDataException($"Worker output exceeds {maxChars} characters.");
            }

            text.Append(buffer, 0, read);
        }

        return text.ToString();
    }
}
