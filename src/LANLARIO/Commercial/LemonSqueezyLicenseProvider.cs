/*
 * Wraps the LemonSqueezy license API: activation, validation and deactivation each post a
 * form-encoded body through PostAsync and parse the JSON reply with ReadAsync, and activation and
 * validation then pass it through Map to build a ProviderLicenseSnapshot. Unreachable service,
 * timeouts, 429 and 5xx replies become LicenseProviderUnavailableException, while other rejections
 * and malformed replies become LicenseProviderException. The store ID and variant catalog fixed at
 * construction are the shared state, and Map checks every mapped reply against them, so a key from
 * another store or for an unlisted variant is refused.
 */
#nullable enable

using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;

namespace LANLARIO.Commercial;

/// <summary>Converts provider-specific license responses into LANLARIO's provider contract.</summary>
public sealed class LemonSqueezyLicenseProvider : ILicenseProvider
{
    /// <summary>
    /// The trailing slash matters: relative endpoints such as "activate" are appended after
    /// "licenses/" instead of replacing that segment.
    /// </summary>
    private static readonly Uri api = new("https://api.lemonsqueezy.com/v1/licenses/");
    private readonly HttpClient httpClient;
    private readonly long storeId;
    /// <summary>
    /// Keyed by the provider's variant_id; only variants listed here can produce a snapshot.
    /// </summary>
    private readonly IReadOnlyDictionary<long, LicenseVariant> variants;

    /// <summary>Creates a provider client for one LemonSqueezy store and immutable server-side variant catalog.</summary>
    public LemonSqueezyLicenseProvider(HttpClient httpClient, long expectedStoreId, IReadOnlyDictionary<long, LicenseVariant> variants)
    {
        this.httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        if (expectedStoreId <= 0) throw new ArgumentOutOfRangeException(nameof(expectedStoreId));
        storeId = expectedStoreId;
        this.variants = variants ?? throw new ArgumentNullException(nameof(variants));
        // A caller-supplied base address is kept, and only an unset one gets the default; the
        // Accept headers below are reset on the shared client either way.
        if (this.httpClient.BaseAddress is null) this.httpClient.BaseAddress = api;
        this.httpClient.DefaultRequestHeaders.Accept.Clear();
        this.httpClient.DefaultRequestHeaders.Accept.Add(new("application/json"));
    }

    /// <summary>Activates a license key and the named local installation as a LemonSqueezy instance.</summary>
    public async Task<ProviderLicenseSnapshot> ActivateAsync(
        string licenseKey, string instanceName, CancellationToken cancellationToken = default)
    {
        var key = Required(licenseKey, nameof(licenseKey));
        var instance = Required(instanceName, nameof(instanceName));
        using var response = await PostAsync("activate", new Dictionary<string, string>
        {
            ["license_key"] = key,
            ["instance_name"] = instance,
        }, cancellationToken).ConfigureAwait(false);
        using var document = await ReadAsync(response, cancellationToken).ConfigureAwait(false);
        // Bool returns false for a missing or non-boolean field, so only a literal true counts as
        // confirmation.
        if (!Bool(document.RootElement, "activated"))
            throw ProviderFailure(document.RootElement, "Provider did not confirm activation.");
        return Map(document.RootElement);
    }

    /// <summary>Validates the current offer state for a stored key and provider-assigned instance ID.</summary>
    public async Task<ProviderLicenseSnapshot> ValidateAsync(
        string licenseKey, string instanceId, CancellationToken cancellationToken = default)
    {
        var key = Required(licenseKey, nameof(licenseKey));
        var instance = Required(instanceId, nameof(instanceId));
        using var response = await PostAsync("validate", new Dictionary<string, string>
        {
            ["license_key"] = key,
            ["instance_id"] = instance,
        }, cancellationToken).ConfigureAwait(false);
        using var document = await ReadAsync(response, cancellationToken).ConfigureAwait(false);
        var root = document.RootElement;
        var snapshot = Map(root);
        // An invalid result keeps Expired or Disabled so callers can tell why, and any other state
        // is downgraded; for example status "active" with valid false yields Invalid.
        return Bool(root, "valid")
            ? snapshot
            : snapshot with
            {
                State = snapshot.State is LicenseState.Expired or LicenseState.Disabled
                    ? snapshot.State
                    : LicenseState.Invalid,
            };
    }

    /// <summary>Releases one installation instance without cancelling the customer's access period.</summary>
    public async Task DeactivateAsync(
        string licenseKey, string instanceId, CancellationToken cancellationToken = default)
    {
        var key = Required(licenseKey, nameof(licenseKey));
        var instance = Required(instanceId, nameof(instanceId));
        using var response = await PostAsync("deactivate", new Dictionary<string, string>
        {
            ["license_key"] = key,
            ["instance_id"] = instance,
        }, cancellationToken).ConfigureAwait(false);
        using var document = await ReadAsync(response, cancellationToken).ConfigureAwait(false);
        if (!Bool(document.RootElement, "deactivated"))
            throw ProviderFailure(document.RootElement, "Provider did not confirm deactivation.");
    }

    private async Task<HttpResponseMessage> PostAsync(
        string endpoint, IReadOnlyDictionary<string, string> values, CancellationToken cancellationToken)
    {
        using var content = new FormUrlEncodedContent(values);
        HttpResponseMessage response;
        try
        {
            response = await httpClient.PostAsync(endpoint, content, cancellationToken).ConfigureAwait(false);
        }
        catch (HttpRequestException exception)
        {
            throw new LicenseProviderUnavailableException("The license service could not be reached.", exception);
        }
        catch (OperationCanceledException exception) when (!cancellationToken.IsCancellationRequested)
        {
            throw new LicenseProviderUnavailableException("The license service timed out.", exception);
        }
        // Rate limiting and server errors are reported as temporary unavailability, without
        // reading the body, so callers can retry later.
        if (response.StatusCode == HttpStatusCode.TooManyRequests || (int)response.StatusCode >= 500)
        {
            var statusCode = (int)response.StatusCode;
            // Disposed here because the response is never returned on this path.
            response.Dispose();
            throw new LicenseProviderUnavailableException(
                $"The license service is temporarily unavailable ({statusCode}).");
        }
        if (!response.IsSuccessStatusCode)
        {
            // Other non-success codes, such as 400 or 404, are reported using the provider's
            // "error" text when the body has one.
            using (response)
            {
                using var failure = await ReadAsync(response, cancellationToken).ConfigureAwait(false);
                throw ProviderFailure(
                    failure.RootElement, $"The license service rejected the request ({(int)response.StatusCode}).");
            }
        }
        // The caller owns the returned response and must dispose it, as every public method does
        // with using.
        return response;
    }

    private ProviderLicenseSnapshot Map(JsonElement root)
    {
        // All three objects are required, so a reply without an instance object cannot be mapped.
        var license = Object(root, "license_key");
        var meta = Object(root, "meta");
        var instance = Object(root, "instance");
        // Rejects a license issued by any store other than the one given to the constructor.
        if (Integer(meta, "store_id") != storeId)
            throw new LicenseProviderException("The license does not belong to the expected publisher store.");
        var variantId = Integer(meta, "variant_id");
        if (!variants.TryGetValue(variantId, out var variant))
            throw new LicenseProviderException("The license does not match a known trial or Lifetime offer.");
        // The numeric license ID is formatted invariantly, so 42 always becomes "42" regardless of
        // the current culture.
        var licenseId = Integer(license, "id")
            .ToString(CultureInfo.InvariantCulture);
        var instanceId = String(instance, "id");
        var status = StringOrNull(license, "status");
        var expiresAt = ParseDate(StringOrNull(license, "expires_at"));
        // Billing interval is forced to None for any license type other than Subscription,
        // whatever the catalog entry holds.
        return new(
            licenseId, instanceId, variant.Edition, variant.Type, State(status), expiresAt, variant.Features,
            variant.Type == LicenseType.Subscription ? variant.BillingInterval : BillingInterval.None);
    }

    /// <summary>
    /// Matching ignores case, and "trialing" counts as Active; a null or unrecognised status
    /// becomes Invalid.
    /// </summary>
    private static LicenseState State(string? status) => status?.ToLowerInvariant() switch
    {
        "active" or "trialing" => LicenseState.Active,
        "expired" => LicenseState.Expired,
        "disabled" => LicenseState.Disabled,
        _ => LicenseState.Invalid
    };

    private static async Task<JsonDocument> ReadAsync(
        HttpResponseMessage response, CancellationToken cancellationToken)
    {
        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        return await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The provider's own error message wins over the fallback unless it is missing, blank or not a
    /// string.
    /// </summary>
    private static LicenseProviderException ProviderFailure(JsonElement root, string fallback)
    {
        var error = StringOrNull(root, "error");
        return new(string.IsNullOrWhiteSpace(error) ? fallback : error);
    }

    private static JsonElement Object(JsonElement parent, string name)
    {
        if (!parent.TryGetProperty(name, out var value) || value.ValueKind != JsonValueKind.Object)
            throw new LicenseProviderException($"Provider license response is missing {name}.");
        return value;
    }

    private static long Integer(JsonElement parent, string name)
    {
        // A missing property, or a number that does not fit a long (such as 1.5), is reported as
        // missing.
        if (!parent.TryGetProperty(name, out var value) || !value.TryGetInt64(out var number))
            throw new LicenseProviderException($"Provider license response is missing {name}.");
        return number;
    }

    private static string String(JsonElement parent, string name)
    {
        var value = StringOrNull(parent, name);
        // An empty string is treated the same as a missing property.
        return string.IsNullOrEmpty(value)
            ? throw new LicenseProviderException($"Provider license response is missing {name}.")
            : value;
    }

    private static string? StringOrNull(JsonElement parent, string name) =>
        parent.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString() : null;

    private static bool Bool(JsonElement root, string name) =>
        root.TryGetProperty(name, out var value) &&
        (value.ValueKind is JsonValueKind.True or JsonValueKind.False) && value.GetBoolean();

    /// <summary>
    /// A null or unparseable value yields null, and a timestamp without an offset is read as UTC.
    /// </summary>
    private static DateTimeOffset? ParseDate(string? value) =>
        DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date)
            ? date : null;

    /// <summary>
    /// Returns the trimmed value, so "  abc " becomes "abc"; null, empty or whitespace-only input
    /// throws with the parameter name.
    /// </summary>
    private static string Required(string? value, string name) =>
        !string.IsNullOrWhiteSpace(value) ? value.Trim() :
        throw new ArgumentException("Value is required.", name);
}
