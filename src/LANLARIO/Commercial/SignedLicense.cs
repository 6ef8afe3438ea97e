/*
 * Sends license requests to a remote service and accepts only replies signed by a pinned 256-bit
 * ECDSA key that echo the exact request. SignedLicenseAuthority builds a JSON request with a
 * random nonce, the issue time and the device proof's public key, wraps it with
 * DeviceRequestEnvelope, posts it, and hands the raw reply to Verify. Verify checks the signature,
 * rejects duplicate JSON names, and matches action, device, nonce, request hash and a short
 * validity window before returning one inner element. SignedPolarTransport is an
 * HttpMessageHandler that lets HttpClient-based callers reach the same path by reading the key and
 * instance from the outgoing body.
 */
using System.Security.Cryptography;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace LANLARIO.Commercial;
public sealed class SignedLicenseAuthority
{
    /// <summary>
    /// Used only when the injected client has no BaseAddress.
    /// </summary>
    private static Uri Endpoint => new(ResourceStrings.bL());
    private HttpClient client;
    private string serverKey, deviceId, trialDeviceId;
    /// <summary>
    /// Created on first use, so constructing on any OS succeeds; without an injected proof, sending
    /// off Windows throws PlatformNotSupportedException from Create.
    /// </summary>
    private readonly Lazy<IDeviceRequestProof> proof;
    public SignedLicenseAuthority(HttpClient http, string publicKey, string device, string trialDevice, IDeviceRequestProof? deviceProof = null)
    {
        client = http;
        serverKey = publicKey;
        deviceId = device;
        trialDeviceId = trialDevice;
        proof = new Lazy<IDeviceRequestProof>(() => deviceProof ?? Create());
    }
    private static IDeviceRequestProof Create()
    {
        if (!OperatingSystem.IsWindows()) throw new PlatformNotSupportedException();
        return new WindowsDeviceRequestProof();
    }
    /// <summary>
    /// Reads the embedded PEM and imports it only to confirm that it parses as an ECDSA key. It
    /// rejects a key that is not 256-bit or text containing the resource-named marker. It returns
    /// the PEM text unchanged, in the form the constructor and Verify take, and throws
    /// InvalidDataException if the resource is missing.
    /// </summary>
    public static string InstalledPublicKey()
    {
        using var stream = typeof(SignedLicenseAuthority).Assembly.GetManifestResourceStream(ResourceStrings.bE()) ?? throw new InvalidDataException(ResourceStrings.be());
        using var reader = new StreamReader(stream);
        var result = reader.ReadToEnd();
        using var key = ECDsa.Create();
        key.ImportFromPem(result.AsSpan());
        if (key.KeySize != 256 || result.Contains(ResourceStrings.bF(), StringComparison.Ordinal)) throw new InvalidDataException();
        return result;
    }
    public async Task<JsonElement> SendAsync(string action, string key = "", string instance = "", CancellationToken token = default, string email = "", string code = "", string? challenge = null, string? requestHash = null, string? exportId = null)
    {
        // Actions starting with the resource-defined prefix are sent under the trial device id;
        // all others use the regular id.
        var device = action.StartsWith(ResourceStrings.CA(), StringComparison.Ordinal) ? trialDeviceId : deviceId;
        // 32 random bytes give 64 lowercase hex characters, and Verify requires the reply to echo
        // them, so a reply to a different request fails.
        var nonce = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
        var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var attestation = proof.Value.PublicKey;
        // Four anonymous shapes omit challenge, requestHash and exportId entirely rather than
        // sending nulls; requestHash is dropped whenever challenge is null.
        var request = exportId != null
            ? challenge == null
                ? JsonSerializer.SerializeToUtf8Bytes(new { action, device, nonce, key, instance, issuedAt = now, publicKey = attestation, email, code, exportId })
                : JsonSerializer.SerializeToUtf8Bytes(new { action, device, nonce, key, instance, issuedAt = now, publicKey = attestation, email, code, challenge, requestHash, exportId })
            : challenge == null
                ? JsonSerializer.SerializeToUtf8Bytes(new { action, device, nonce, key, instance, issuedAt = now, publicKey = attestation, email, code })
                : JsonSerializer.SerializeToUtf8Bytes(new { action, device, nonce, key, instance, issuedAt = now, publicKey = attestation, email, code, challenge, requestHash });
        // From here request holds the enveloped bytes, and Verify hashes these exact bytes, so
        // this must stay before the send.
        request = DeviceRequestEnvelope.Create(request, proof.Value);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(token);
        // The 15-second limit covers headers and body reading together.
        linked.CancelAfter(TimeSpan.FromSeconds(15));
        using var message = new HttpRequestMessage(HttpMethod.Post, client.BaseAddress ?? Endpoint) { Content = new ByteArrayContent(request) };
        message.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(ResourceStrings.Ci());
        // HTTP and IO failures become LicenseProviderUnavailableException, as does a timeout from
        // the linked source; cancellation by the caller's own token still surfaces as
        // OperationCanceledException.
        try
        {
            using var response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, linked.Token).ConfigureAwait(false);
            // 403 means the service refused the license, while 429 and any other non-200 status
            // are treated as the provider being unavailable.
            if (response.StatusCode == System.Net.HttpStatusCode.Forbidden) throw new LicenseRejectedException(ResourceStrings.cG());
            if (response.StatusCode == System.Net.HttpStatusCode.TooManyRequests) throw new LicenseProviderUnavailableException(ResourceStrings.cg());
            if (response.StatusCode != System.Net.HttpStatusCode.OK) throw new LicenseProviderUnavailableException(ResourceStrings.cH());
            // Headers were read first, so the status is checked before the body is buffered, up to
            // the 196608-byte limit that Verify also enforces.
            await response.Content.LoadIntoBufferAsync(196608, linked.Token).ConfigureAwait(false);
            var envelope = await response.Content.ReadAsByteArrayAsync(linked.Token).ConfigureAwait(false);
            linked.Token.ThrowIfCancellationRequested();
            return Verify(envelope, serverKey, action, device, nonce, request, DateTimeOffset.UtcNow);
        }
        catch (Exception exception) when (exception is HttpRequestException or IOException) { throw new LicenseProviderUnavailableException(ResourceStrings.ch()); }
        catch (OperationCanceledException) when (!token.IsCancellationRequested) { throw new LicenseProviderUnavailableException(ResourceStrings.cI()); }
    }
    /// <summary>
    /// The envelope holds two base64 strings, payload and signature. Any parse, base64,
    /// missing-property, wrong-kind, range or crypto error is rethrown as LicenseRejectedException,
    /// so callers see one failure type.
    /// </summary>
    public static JsonElement Verify(byte[] envelope, string publicKey, string action, string device, string nonce, byte[] request, DateTimeOffset now)
    {
        try
        {
            if (envelope.Length > 196608) throw new InvalidDataException();
            using var document = JsonDocument.Parse(envelope, new JsonDocumentOptions { MaxDepth = 8 });
            EnsureUniqueObjectNames(document.RootElement);
            var value = document.RootElement.GetProperty(ResourceStrings.bf()).GetString();
            var payload = Convert.FromBase64String(value!);
            var signature = Convert.FromBase64String(document.RootElement.GetProperty(ResourceStrings.bG()).GetString()!);
            using var key = ECDsa.Create();
            key.ImportFromPem(publicKey);
            if (key.KeySize != 256) throw new CryptographicException();
            // The signed bytes are the UTF-8 resource prefix followed by the payload, so a
            // signature over the bare payload does not verify.
            if (!key.VerifyData(Encoding.UTF8.GetBytes(ResourceStrings.bg()).Concat(payload).ToArray(), signature, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence)) throw new CryptographicException();
            using var values = JsonDocument.Parse(payload, new JsonDocumentOptions { MaxDepth = 24 });
            var root = values.RootElement;
            EnsureUniqueObjectNames(root);
            var issued = root.GetProperty(ResourceStrings.bH()).GetInt64();
            var expires = root.GetProperty(ResourceStrings.bh()).GetInt64();
            // The version must be 1, and the request hash is the lowercase hex SHA-256 of the
            // enveloped bytes. With now = 1000, issued must lie in 910..1030, and expires must
            // exceed 1000 and issued by at most 60. Issued 950 with expires 1005 passes, but
            // expires 1011 fails (61 > 60).
            if (root.GetProperty(ResourceStrings.Bi()).GetInt32() != 1 || root.GetProperty(ResourceStrings.bI()).GetString() != action || root.GetProperty(ResourceStrings.bi()).GetString() != device || root.GetProperty(ResourceStrings.bJ()).GetString() != nonce || root.GetProperty(ResourceStrings.bj()).GetString() != Convert.ToHexString(SHA256.HashData(request)).ToLowerInvariant() || issued > now.ToUnixTimeSeconds() + 30 || issued < now.ToUnixTimeSeconds() - 90 || expires <= now.ToUnixTimeSeconds() || expires <= issued || expires - issued > 60) throw new InvalidDataException();
           // Cloned so the element stays valid after the using declaration disposes the document.
           return root.GetProperty(ResourceStrings.bK()).Clone();
        }
        catch (Exception exception) when (exception is JsonException or CryptographicException or InvalidDataException or FormatException or InvalidOperationException or KeyNotFoundException or ArgumentException or OverflowException) { throw new LicenseRejectedException(ResourceStrings.bk()); }
    }
    /// <summary>
    /// Walks the whole tree recursively and throws on any repeated name. The comparison is ordinal,
    /// so names that differ only by case count as distinct. Recursion depth is bounded by the
    /// MaxDepth used when parsing.
    /// </summary>
    private static void EnsureUniqueObjectNames(JsonElement element)
    {
        if (element.ValueKind == JsonValueKind.Object)
        {
            var names = new HashSet<string>(StringComparer.Ordinal);
            foreach (var property in element.EnumerateObject())
            {
                if (!names.Add(property.Name)) throw new InvalidDataException();
                EnsureUniqueObjectNames(property.Value);
            }
        }
        else if (element.ValueKind == JsonValueKind.Array) foreach (var item in element.EnumerateArray()) EnsureUniqueObjectNames(item);
    }
}
public sealed class SignedPolarTransport : HttpMessageHandler
{
    private SignedLicenseAuthority authority;
    public SignedPolarTransport(SignedLicenseAuthority authority) { this.authority = authority; }
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
    {
        // The last URI segment becomes the action. Only three resource-named segments are
        // accepted, and a missing URI or body is rejected.
        var path = request.RequestUri?.Segments.Last();
        if ((path != ResourceStrings.ci() && path != ResourceStrings.cJ() && path != ResourceStrings.cj()) || request.Content == null) throw new LicenseRejectedException(ResourceStrings.cK());
        var body = await request.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
        using var document = JsonDocument.Parse(body);
        // The key is required. If it is absent, the KeyNotFoundException propagates, because this
        // method does not wrap it.
        var key = document.RootElement.GetProperty(ResourceStrings.cA()).GetString()!;
        // The instance is optional and defaults to the same resource string later passed as email
        // and code.
        var instance = document.RootElement.TryGetProperty(ResourceStrings.ck(), out var value) ? value.GetString()! : ResourceStrings.bO();
       var result = await authority.SendAsync(path!, key, instance, token, ResourceStrings.bO(), ResourceStrings.bO()).ConfigureAwait(false);
        // For this action the verified result is discarded and an empty 204 is returned; the other
        // actions get the verified JSON as a 200 body.
        if (path == ResourceStrings.cj()) return new HttpResponseMessage(System.Net.HttpStatusCode.NoContent);
        return new HttpResponseMessage(System.Net.HttpStatusCode.OK) { Content = new StringContent(result.GetRawText(), Encoding.UTF8, ResourceStrings.Ci()) };
    }
}
