/*
 * Activates, validates and deactivates a single license key on one installation against a remote
 * HTTP licensing API. Each public call normalizes its inputs and sends a JSON POST through
 * PostAsync. PostAsync applies a timeout, maps status codes and transport failures to unavailable
 * or rejected exceptions, and returns a size-limited JSON object with no duplicate names.
 * ReadSnapshot then checks organization, benefit, key, status, activation limit and expiry against
 * the one monthly subscription variant fixed by the constructor. The activation id returned by
 * ActivateAsync is the instance id that ValidateAsync and DeactivateAsync later expect.
 */
using System.Text.Json;
using System.Net;
using System.Net.Http.Json;

namespace LANLARIO.Commercial;

public sealed class PolarLicenseProvider : ILicenseProvider {
    public const string ApiVersion = "2026-10";
    private readonly HttpClient httpClient;
    private readonly Guid organizationId;
    /// <summary>
    /// Holds exactly one entry, so ValidateAsync can send its key through Single() without failing.
    /// </summary>
    private readonly IReadOnlyDictionary<Guid, LicenseVariant> benefitVariants;
    private readonly Uri baseUri;
    /// <summary>
    /// When set, the label of every activation must equal this value, and a mismatch is refused.
    /// </summary>
    private readonly string? installationLabel;
    /// <summary>
    /// Accepts only one benefit, with a non-empty id and a monthly subscription variant. A client
    /// that already carries a default Authorization header is refused.
    /// </summary>
    public PolarLicenseProvider(HttpClient client,Guid organization,IReadOnlyDictionary<Guid,LicenseVariant>benefits,bool sandbox=false,string? expectedInstallationLabel=null){httpClient=client??throw new ArgumentNullException(ResourceStrings.CV());if(organization==Guid.Empty)throw new ArgumentException(ResourceStrings.Cv(),ResourceStrings.CW());if(benefits.Count!=1||benefits.Any(c=>c.Key==Guid.Empty||c.Value.Type!=LicenseType.Subscription||c.Value.BillingInterval!=BillingInterval.Monthly))throw new ArgumentException(ResourceStrings.Cw(),ResourceStrings.CX());
        // Each variant is copied with a fresh feature set, so later changes to the caller's sets
        // are not seen here. A BaseAddress on the client takes precedence over the sandbox switch.
        organizationId=organization;installationLabel=expectedInstallationLabel;benefitVariants=benefits.ToDictionary(c=>c.Key,c=>{LicenseVariant value=c.Value with{Features=c.Value.Features.ToHashSet()};return value;});baseUri=httpClient.BaseAddress??new Uri(sandbox?ResourceStrings.CY():ResourceStrings.Cx());if(httpClient.DefaultRequestHeaders.Authorization!=null)throw new ArgumentException(ResourceStrings.Cy(),ResourceStrings.CV());
    }
    /// <summary>
    /// The nested instance object is read as the snapshot, and the top-level id becomes the
    /// instance id. The top-level license reference and label must then match that snapshot and the
    /// label that was sent.
    /// </summary>
    public async Task<ProviderLicenseSnapshot>ActivateAsync(string licenseKey,string instanceName,CancellationToken cancellationToken=default){string key=NormalizeInput(licenseKey),label=NormalizeInput(instanceName);if(installationLabel!=null&&label!=installationLabel)throw InvalidResponse();using JsonDocument document=await PostAsync(ResourceStrings.ci(),new{key,organization_id=organizationId,label},cancellationToken);JsonElement root=document.RootElement;Guid identifier=GetGuid(root,ResourceStrings.Cm());if(!root.TryGetProperty(ResourceStrings.CJ(),out JsonElement instance))throw InvalidResponse();var result=ReadSnapshot(instance,key,identifier.ToString());if(GetGuid(root,ResourceStrings.DF()).ToString()!=result.ProviderLicenseId||GetString(root,ResourceStrings.Df())!=label)throw InvalidResponse();return result;
    }
    /// <summary>
    /// Unlike activation, the license fields sit at the root here. The nested activation must echo
    /// the same instance id and license id. A label mismatch is reported with its own rejection
    /// message, not as a malformed response.
    /// </summary>
    public async Task<ProviderLicenseSnapshot>ValidateAsync(string licenseKey,string instanceId,CancellationToken cancellationToken=default){string key=NormalizeInput(licenseKey);if(!Guid.TryParse(instanceId,out Guid instance)||instance==Guid.Empty)throw InvalidResponse();using JsonDocument document=await PostAsync(ResourceStrings.cJ(),new{key,organization_id=organizationId,activation_id=instance,benefit_id=benefitVariants.Keys.Single()},cancellationToken);JsonElement root=document.RootElement;var result=ReadSnapshot(root,key,instance.ToString());if(!root.TryGetProperty(ResourceStrings.Dj(),out JsonElement activation)||activation.ValueKind!=JsonValueKind.Object||GetGuid(activation,ResourceStrings.Cm())!=instance||GetGuid(activation,ResourceStrings.DF()).ToString()!=result.ProviderLicenseId)throw InvalidResponse();if(installationLabel!=null&&GetString(activation,ResourceStrings.Df())!=installationLabel)throw new LicenseRejectedException(ResourceStrings.DK());return result;
    }
    /// <summary>
    /// PostAsync returns null for this endpoint after a 204, so there is nothing to read.
    /// </summary>
    public async Task DeactivateAsync(string licenseKey,string instanceId,CancellationToken cancellationToken=default){if(!Guid.TryParse(instanceId,out Guid instance)||instance==Guid.Empty)throw InvalidResponse();await PostAsync(ResourceStrings.cj(),new{key=NormalizeInput(licenseKey),organization_id=organizationId,activation_id=instance},cancellationToken);
    }
    /// <summary>
    /// The linked source puts a 15-second limit on the whole exchange while still honouring the
    /// caller's token.
    /// </summary>
    private async Task<JsonDocument>PostAsync(string endpoint,object body,CancellationToken cancellationToken){cancellationToken.ThrowIfCancellationRequested();using CancellationTokenSource cancellationTokenSource=CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(15));CancellationToken requestToken=cancellationTokenSource.Token;using HttpRequestMessage message=new(HttpMethod.Post,new Uri(baseUri,endpoint));message.Headers.Add(ResourceStrings.DG(),ResourceStrings.Dg());message.Headers.Accept.ParseAdd(ResourceStrings.Ci());message.Content=JsonContent.Create(body);
        // Status 429, 408 and 5xx count as temporary unavailability, and other non-success codes
        // count as rejection. Deactivation must answer exactly 204, and the other endpoints must
        // answer exactly 200. The body is buffered up to 131072 bytes, and a larger body raises
        // HttpRequestException, which the catches turn into unavailable. A timeout becomes
        // unavailable, while the caller's own cancellation propagates unchanged.
        try{using HttpResponseMessage response=await httpClient.SendAsync(message,HttpCompletionOption.ResponseHeadersRead,requestToken).ConfigureAwait(false);requestToken.ThrowIfCancellationRequested();int status=(int)response.StatusCode;if(status==429||status>=500||response.StatusCode==HttpStatusCode.RequestTimeout)throw new LicenseProviderUnavailableException(ResourceStrings.DH());if(!response.IsSuccessStatusCode)throw new LicenseRejectedException(endpoint==ResourceStrings.ci()?ResourceStrings.DI():ResourceStrings.Dh());if(endpoint==ResourceStrings.cj()){if(response.StatusCode!=HttpStatusCode.NoContent)throw InvalidResponse();return null!;}if(response.StatusCode!=HttpStatusCode.OK)throw InvalidResponse();await response.Content.LoadIntoBufferAsync(131072,requestToken).ConfigureAwait(false);var result=JsonDocument.Parse(await response.Content.ReadAsByteArrayAsync(requestToken).ConfigureAwait(false),new JsonDocumentOptions{MaxDepth=24});if(result.RootElement.ValueKind!=JsonValueKind.Object||HasDuplicateProperties(result.RootElement)){result.Dispose();throw InvalidResponse();}return result;}
    catch(HttpRequestException){throw new LicenseProviderUnavailableException(ResourceStrings.Di());}catch(IOException){throw new LicenseProviderUnavailableException(ResourceStrings.DJ());}catch(OperationCanceledException)when(!cancellationToken.IsCancellationRequested){throw new LicenseProviderUnavailableException(ResourceStrings.cI());}catch(JsonException){throw InvalidResponse();}
    }
    /// <summary>
    /// Walks every object and array at any depth and compares names ordinally, so {"a":1,"a":2}
    /// returns true. JsonDocument accepts such repeats on its own.
    /// </summary>
    private static bool HasDuplicateProperties(JsonElement c){if(c.ValueKind==JsonValueKind.Object){HashSet<string>d=new(StringComparer.Ordinal);foreach(JsonProperty value in c.EnumerateObject())if(!d.Add(value.Name)||HasDuplicateProperties(value.Value))return true;}else if(c.ValueKind==JsonValueKind.Array)foreach(JsonElement value in c.EnumerateArray())if(HasDuplicateProperties(value))return true;return false;}
    /// <summary>
    /// Length is checked before trimming: 510 characters of key plus 3 spaces is refused, while "
    /// abc " yields "abc".
    /// </summary>
    private static string NormalizeInput(string c){if(string.IsNullOrWhiteSpace(c)||c.Length>512)throw new LicenseRejectedException(ResourceStrings.cd());return c.Trim();}
    /// <summary>
    /// c is the object that holds the license fields, d is the normalized key and e becomes the
    /// snapshot's instance id.
    /// </summary>
    private ProviderLicenseSnapshot ReadSnapshot(JsonElement c, string d, string e) {
        // The echoed key must match the normalized key exactly, and the benefit id must be the
        // configured one.
        if (GetGuid(c, ResourceStrings.CZ()) != organizationId || !benefitVariants.TryGetValue(GetGuid(c, ResourceStrings.Cz()), out LicenseVariant variant) || GetString(c, ResourceStrings.cA()) != d)
            throw new LicenseRejectedException(ResourceStrings.ca());
        // Only one exact status string is accepted, and any other value rejects the license.
        if (GetString(c, ResourceStrings.CN()) != ResourceStrings.cB())
            throw new LicenseRejectedException(ResourceStrings.cb());
        // The limit must be a JSON number that fits Int32 and equals 1, so 1.0 or "1" are refused.
        if (!c.TryGetProperty(ResourceStrings.cC(), out JsonElement limit) || limit.ValueKind != JsonValueKind.Number || !limit.TryGetInt32(out int activations) || activations != 1)
            throw new LicenseRejectedException(ResourceStrings.cc());
        // The expiry property must be present. JSON null means no expiry, and a date at or before
        // the current UTC time rejects the license.
        DateTimeOffset? expiry = null; if (!c.TryGetProperty(ResourceStrings.Cn(), out JsonElement expires)) throw InvalidResponse(); if (expires.ValueKind != JsonValueKind.Null) { if (expires.ValueKind != JsonValueKind.String || !expires.TryGetDateTimeOffset(out DateTimeOffset parsed)) throw InvalidResponse(); expiry = parsed; if (parsed <= DateTimeOffset.UtcNow) throw new LicenseRejectedException(ResourceStrings.cD()); }
        // The state is always Active, because every failing case has already thrown.
        return new ProviderLicenseSnapshot(GetGuid(c, ResourceStrings.Cm()).ToString(), e, variant.Edition, variant.Type, LicenseState.Active, expiry, variant.Features, variant.BillingInterval);
    }
    /// <summary>
    /// Throws the generic malformed-response rejection when the element is not an object or the
    /// property is missing or not a string.
    /// </summary>
    private static string GetString(JsonElement c, string d) {
        if (c.ValueKind != JsonValueKind.Object || !c.TryGetProperty(d, out JsonElement value) || value.ValueKind != JsonValueKind.String)
            throw InvalidResponse();
        return value.GetString()!;
    }
    /// <summary>
    /// An all-zero GUID is treated like an unparsable one.
    /// </summary>
    private static Guid GetGuid(JsonElement c, string d)=>Guid.TryParse(GetString(c, d), out Guid value)&&value!=Guid.Empty?value:throw InvalidResponse();
    /// <summary>
    /// Returns the exception instead of throwing it, so callers write throw InvalidResponse() and
    /// share one message.
    /// </summary>
    private static LicenseRejectedException InvalidResponse()=>new(ResourceStrings.cE());
}
