using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using LANLARIO.Domain;
using Velopack;
using Velopack.Logging;
using Velopack.Sources;

namespace App.Updates;

// Signed update source:
//   1. GET the channel's releases manifest and its detached .signature.
//   2. Verify a RAW (r||s) ECDSA-SHA256 signature over signing context + channel + manifest
//      body with the PINNED public key (DSASignatureFormat.IeeeP1363FixedFieldConcatenation --
//      DER-encoded signatures are rejected).
// Whatever fails is rejected WITHOUT parsing the feed as trusted data.
internal sealed class UpdateSource : IUpdateSource
{
    private readonly HttpClient _client;
    private readonly UpdateConfig _feed;
    // Detached-manifest freshness: generatedAt+expiresAt bound a replay of an old validly-signed
    // body to the 7-day manifest lifetime, and the sequence must never go backwards against the
    // locally persisted high-water mark.  Expiry is enforced again at download time.
    private readonly string? _freshnessPath;
    private DateTimeOffset _notExpiresAt = DateTimeOffset.MinValue; // this body's expiresAt (set by VerifyEmbeddedManifest)
    private long _highestGeneratedUnixSeconds;                      // persisted floor
    private Dictionary<string, VelopackAsset> _index;

    public UpdateSource(HttpClient client, UpdateConfig feed, string? freshnessPath = null)
    {
        _client = client; _feed = feed; _freshnessPath = freshnessPath;
        _index = new Dictionary<string, VelopackAsset>(StringComparer.Ordinal);
    }

    public async Task<VelopackAssetFeed> GetReleaseFeed(IVelopackLogger logger, string appId, string channel,
        Guid? stagingId = null, VelopackAsset? latestLocalRelease = null)
    {
        // Cross-upgrade consistency:
        //  (a) reset the exact-byte download index for EVERY feed query, so downloads only
        //      ever resolve against the LATEST verified feed (no stale manifest generation);
        //  (b) reject any query override that targets a different app id or a different
        //      channel than this source definition (no cross-app / cross-channel manifest);
        //  (c) the nupkg per-entry VelopackAsset.SHA256 (from this detached manifest) is then
        //      the package integrity anchor checked by DownloadReleaseEntry.
        _index.Clear();

        // A null appId is accepted and only the channel is compared.
        if (channel != _feed.Channel || (appId != null && appId != PdfBrand.AppInstanceId))
        {
            throw new InvalidDataException();
        }

        // This single 30-second budget covers both fetches.
        using var body = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        var manifestPath = "releases." + _feed.Channel + ".json";
        var manifestBytes = await FetchAsync(new Uri(_feed.Base, manifestPath), 2 * 1024 * 1024, body.Token);
        // A raw r||s signature is 64 bytes on P-256 and 96 on P-384, so both fit under 128.
        var signature = await FetchAsync(new Uri(_feed.Base, manifestPath + ".signature"), 128, body.Token);

        using var ecdsa = ECDsa.Create();
        ecdsa.ImportFromPem(_feed.PinnedPublicKeyPem.AsSpan());
        if (!ecdsa.VerifyData(Preimage(_feed.Channel, manifestBytes), signature, HashAlgorithmName.SHA256,
            DSASignatureFormat.IeeeP1363FixedFieldConcatenation))
        {
            throw new CryptographicException("manifest signature verification failed"); // reject before any packaging step
        }

        // Enforce expiry + replay freshness from the embedded `manifest` object of the verified body.
        _notExpiresAt = VerifyEmbeddedManifest(manifestBytes);
        var parsed = VelopackAssetFeed.FromJson(Encoding.UTF8.GetString(manifestBytes));
        // Bound the asset count from the now-verified feed.
        if (parsed.Assets.Length > 500) throw new InvalidDataException();
        // Assets are collected separately and swapped in only when all of them pass, so a bad
        // asset leaves the index empty.
        var fresh = new Dictionary<string, VelopackAsset>(StringComparer.Ordinal);
        foreach (var asset in parsed.Assets)
        {
            // asset.FileName is included in the SAME signed manifest; build the download
            // index from it only after signature + bound checks.
            if (asset.PackageId != PdfBrand.AppInstanceId || !IsSafeFileName(asset.FileName)
                || asset.Size <= 0 || asset.Size > 2L * 1024 * 1024 * 1024
                || asset.SHA256 is null || asset.SHA256.Length != 64 || !asset.SHA256.All(Uri.IsHexDigit)
                || !fresh.TryAdd(asset.FileName, asset)) // duplicate asset
            {
                throw new InvalidDataException("signed manifest contains an invalid or duplicate asset");
            }
        }

        _index = fresh;
        return parsed;
    }

    // Parse + ENFORCE the detached manifest's freshness/replay fields.  Returns the manifest
    // expiry, which DownloadReleaseEntry re-checks before fetching entries.
    private DateTimeOffset VerifyEmbeddedManifest(byte[] body)
    {
        using var doc = JsonDocument.Parse(body, new JsonDocumentOptions { MaxDepth = 16 });
        var manifest = doc.RootElement.GetProperty("manifest");
        // Canon field set must be EXACTLY {generatedAt, expiresAt, sequence}.
        var names = manifest.EnumerateObject().Select(p => p.Name).Distinct(StringComparer.Ordinal).ToArray();
        // Duplicate property names collapse under Distinct, so both counts must be 3. An unknown
        // name then means a canon name is missing, and GetProperty below throws for it.
        if (names.Length != 3 || manifest.EnumerateObject().Count() != 3)
        {
            throw new InvalidDataException("detached manifest fields are not the exact canon set");
        }
        var generatedAt = manifest.GetProperty("generatedAt").GetDateTimeOffset();
        var expiresAt = manifest.GetProperty("expiresAt").GetDateTimeOffset();
        var sequence = manifest.GetProperty("sequence").GetInt64();
        var now = DateTimeOffset.UtcNow;
        // Positive sequence + bounded freshness window (<= the 7-day lifetime), expiry not
        // passed, generatedAt not more than 5 minutes in the future.
        if (sequence <= 0 || generatedAt > now.AddMinutes(5) || expiresAt <= now
            || expiresAt <= generatedAt || (expiresAt - generatedAt) > TimeSpan.FromDays(7))
        {
            throw new InvalidDataException("detached manifest freshness out of bounds");
        }

        // Load the persisted high-water mark and reject a sequence regression.
        if (_freshnessPath is not null && File.Exists(_freshnessPath))
        {
            // A long is at most 20 characters with its sign, so anything over 64 bytes is rejected
            // before it is read.
            if (new FileInfo(_freshnessPath).Length > 64 || !long.TryParse(File.ReadAllText(_freshnessPath), out var persisted)
                || persisted < 0)
            {
                throw new InvalidDataException("invalid freshness high-water mark");
            }
            // Max keeps a higher in-memory mark if the file holds a lower one.
            _highestGeneratedUnixSeconds = Math.Max(_highestGeneratedUnixSeconds, persisted);
        }
        // Equal sequences pass, so re-fetching the same signed manifest still works; only a
        // strictly lower sequence counts as a replay.
        if (sequence < _highestGeneratedUnixSeconds)
        {
            throw new InvalidDataException(PdfBrand.CommercialMessages.ManifestGenerationRegressed);
        }

        _highestGeneratedUnixSeconds = sequence;
        // Atomic persist of the sequence high-water mark (temp file + replace).
        if (_freshnessPath is not null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_freshnessPath)!);
            // A unique temp name keeps concurrent writers apart; the finally removes the temp file
            // if Move fails.
            var tmp = _freshnessPath + ".tmp." + Guid.NewGuid().ToString("N");
            try
            {
                File.WriteAllText(tmp, sequence.ToString(System.Globalization.CultureInfo.InvariantCulture));
                File.Move(tmp, _freshnessPath, overwrite: true);
            }
            finally { if (File.Exists(tmp)) { File.Delete(tmp); } }
        }
        return expiresAt;
    }

    /// <summary>
    /// The ":" separates the channel from the body. A body signed for another channel yields
    /// different bytes here and fails verification.
    /// </summary>
    internal static byte[] Preimage(string channel, byte[] manifestBytes) =>
        Encoding.UTF8.GetBytes(UpdateConfig.SigningContext + channel + ":").Concat(manifestBytes).ToArray();

    internal static bool IsSafeFileName(string fileName) =>
        fileName.Length > 7 && fileName.Length < 180
        && fileName.EndsWith(".nupkg", StringComparison.Ordinal)
        && !fileName.Contains("..", StringComparison.Ordinal)                 // no traversal segment
        && fileName.All(c => char.IsAsciiLetterOrDigit(c) || c == '-' || c == '.' || c == '_');
        // no separators (/ or \), no drive/device names, no ':' alternate streams, no control chars

    private async Task<byte[]> FetchAsync(Uri uri, int maxBytes, CancellationToken ct)
    {
        using var response = await _client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, ct);
        response.EnsureSuccessStatusCode();
        var length = response.Content.Headers.ContentLength;
        // A missing or zero Content-Length is not trusted; the read loop enforces the cap instead.
        if (length is > 0 && length > maxBytes) throw new InvalidDataException();
        await using var stream = await response.Content.ReadAsStreamAsync(ct);
        using var buffer = new MemoryStream();
        var chunk = new byte[8192];
        int read;
        while ((read = await stream.ReadAsync(chunk, ct)) > 0)
        {
            // The cap is checked before writing, so the buffer never holds more than maxBytes.
            if (buffer.Length + read > maxBytes) throw new InvalidDataException(); // bounded, not Content.ReadAsStringAsync
            buffer.Write(chunk, 0, read);
        }
        return buffer.ToArray();
    }

    // Exact signed-asset download only: resolve against the verified per-generation
    // index, bounded size/time, and the downloaded stream's SHA256 must equal the signed
    // per-entry hash.
    public async Task DownloadReleaseEntry(IVelopackLogger logger, VelopackAsset releaseEntry, string localFile,
        Action<int> progress, CancellationToken cancelToken = default)
    {
        // _notExpiresAt starts at MinValue, so nothing downloads before a feed has been verified.
        // ReferenceEquals demands the exact object from the latest feed; an equal-valued entry
        // from an earlier query is refused because the index is rebuilt on every query.
        if (DateTimeOffset.UtcNow >= _notExpiresAt
            || !_index.TryGetValue(releaseEntry.FileName, out var pinned) || !ReferenceEquals(pinned, releaseEntry))
        {
            throw new InvalidDataException(PdfBrand.CommercialMessages.ExactVerifiedAssetRequired);
        }

        using var body = CancellationTokenSource.CreateLinkedTokenSource(cancelToken);
        // A 30-minute limit on each package download, combined with the caller's token.
        body.CancelAfter(TimeSpan.FromMinutes(30));
        var ct = body.Token;
        try
        {
            using var response = await _client.GetAsync(new Uri(_feed.Base, releaseEntry.FileName),
                HttpCompletionOption.ResponseHeadersRead, ct);
            response.EnsureSuccessStatusCode();
            // A missing Content-Length is allowed; the loop and the final byte count still enforce
            // Size.
            if (response.Content.Headers.ContentLength is not null && response.Content.Headers.ContentLength != releaseEntry.Size)
            {
                throw new InvalidDataException();
            }
            await using var source = await response.Content.ReadAsStreamAsync(ct);
            await using var target = new FileStream(localFile, FileMode.Create, FileAccess.Write, FileShare.None, 81920, useAsync: true);
            using var hasher = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            var buffer = new byte[81920];
            long written = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, ct)) > 0)
            {
                written += read;
                // The check runs before hashing and writing, so the file never grows past Size.
                if (written > releaseEntry.Size) throw new InvalidDataException();
                hasher.AppendData(buffer, 0, read);
                await target.WriteAsync(buffer.AsMemory(0, read), ct);
                // Size is at least 1 and at most 2 GiB, so this never divides by zero or
                // overflows. For example, 50 MB of 200 MB reports 25.
                progress((int)(written * 100 / releaseEntry.Size));
            }
            // A stream that ends early fails the byte-count check even when its hash would
            // otherwise be checked.
            if (written != releaseEntry.Size || !Convert.ToHexString(hasher.GetHashAndReset())
                .Equals(releaseEntry.SHA256, StringComparison.OrdinalIgnoreCase))
            {
                throw new CryptographicException(PdfBrand.CommercialMessages.SignedAssetSha256Mismatch);
            }
        }
        catch
        {
            // This runs on every failure, including cancellation. An IOException from Delete is
            // swallowed so the original exception is rethrown.
            try { File.Delete(localFile); } catch (IOException) { }
            throw;
        }
    }
}
