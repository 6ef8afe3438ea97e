/*
 * Builds and reads the JSON messages of a versioned offline license exchange, and checks signed
 * licenses against a public key. A request carries the protocol version, a trimmed installation
 * id, the public edition and the app version, all written through one shared JSON context.
 * Verification unwraps an envelope holding a base64 payload and signature. It checks an ECDSA
 * SHA-256 signature over the raw payload bytes and parses the payload only after that passes. It
 * then checks version, edition, installation id and expiry before returning an active local
 * license. Most format and check failures are raised as OfflineLicenseException.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using LicenseRecords;

namespace LANLARIO.Commercial;

/// <summary>
/// Canonical offline-license codec.
/// </summary>
public static class OfflineLicenseCodec {
    /// <summary>
    /// The verifier rejects any envelope or payload whose version is not exactly this string.
    /// </summary>
    public const String ProtocolVersion = "1";

    public static Byte[] CreatePublicRequest(String installationId, String appVersion) {
        var request = new OfflineLicenseRequest(
            ProtocolVersion,
            RequireValue(installationId, nameof(installationId)),
            ProductEdition.Public,
            RequireValue(appVersion, nameof(appVersion)));
        // Serializer metadata comes from the shared context instance, so writing and reading use
        // the same JSON shape.
        return JsonSerializer.SerializeToUtf8Bytes(request, LicenseJsonContext.GetInstance().RequestTypeInfo);
    }

    public static OfflineLicenseRequest ReadRequest(ReadOnlySpan<Byte> content) {
        var request = JsonSerializer.Deserialize(content, LicenseJsonContext.GetInstance().RequestTypeInfo);
        // A JSON literal null deserializes to null and is reported as an empty request; malformed
        // JSON still throws JsonException from the deserializer.
        return request ?? throw new OfflineLicenseException(ResourceStrings.OFFLINE_REQUEST_BODY_IS_EMPTY());
    }

    public static Byte[] SerializePayload(OfflineLicensePayload payload)
        => JsonSerializer.SerializeToUtf8Bytes(payload, LicenseJsonContext.GetInstance().PayloadTypeInfo);

    public static Byte[] SerializeEnvelope(SignedOfflineLicenseEnvelope envelope)
        => JsonSerializer.SerializeToUtf8Bytes(envelope, LicenseJsonContext.GetInstance().EnvelopeTypeInfo);

    /// <summary>
    /// Rejects null, empty or whitespace-only input and returns the value trimmed, so " abc "
    /// becomes "abc".
    /// </summary>
    private static String RequireValue(String value, String parameterName) {
        if (!String.IsNullOrWhiteSpace(value)) {
            return value.Trim();
        }
        throw new ArgumentException(ResourceStrings.VALUE_IS_REQUIRED(), parameterName);
    }

}//OfflineLicenseProtocol

/// <summary>
/// Verifies offline licenses with only a public key.
/// </summary>
public sealed class OfflinePublicLicenseVerifier {
    private readonly String publicKeyPem;
    private readonly TimeProvider timeProvider;

    /// <summary>
    /// Only checks that the key text is not blank; the PEM is parsed on each Verify call. A null
    /// time provider falls back to the system clock.
    /// </summary>
    public OfflinePublicLicenseVerifier(String publicKeyPem, TimeProvider timeProvider = null) {
        this.publicKeyPem = String.IsNullOrWhiteSpace(publicKeyPem)
            ? throw new ArgumentException(ResourceStrings.PUBLIC_KEY_IS_REQUIRED(), nameof(publicKeyPem))
            : publicKeyPem;
        this.timeProvider = timeProvider ?? TimeProvider.System;
    }//constructor

    public LocalLicense Verify(ReadOnlySpan<Byte> content, String expectedInstallationId) {
        // Trimmed the same way as the request's id, so surrounding spaces do not cause a mismatch
        // with the signed id.
        var installationId = String.IsNullOrWhiteSpace(expectedInstallationId)
            ? throw new ArgumentException(ResourceStrings.INSTALLATION_ID_IS_REQUIRED(), nameof(expectedInstallationId))
            : expectedInstallationId.Trim();

        Byte[] payloadBytes, signature;
        try {
            var envelope = JsonSerializer.Deserialize(content, LicenseJsonContext.GetInstance().EnvelopeTypeInfo);
            if (envelope is null) {
                throw new OfflineLicenseException(ResourceStrings.SIGNED_LICENSE_ENVELOPE_IS_DAMAGED());
            }
            if (envelope.Version != OfflineLicenseCodec.ProtocolVersion) {
                throw new OfflineLicenseException(ResourceStrings.ONLY_VERSION_1_OFFLINE_LICENSES_ARE_SUPPORTED());
            }
            // Bad base64 in either field raises FormatException, which the catch below maps to the
            // base64 message.
            payloadBytes = Convert.FromBase64String(envelope.Payload);
            signature = Convert.FromBase64String(envelope.Signature);
        } catch (FormatException ex) {
            throw new OfflineLicenseException(ResourceStrings.SIGNED_CONTENT_IS_NOT_VALID_BASE64(), ex);
        } catch (JsonException ex) {
            throw new OfflineLicenseException(ResourceStrings.SIGNED_LICENSE_ENVELOPE_IS_DAMAGED(), ex);
        }

        // A new key object is built for each call and disposed when the method ends.
        using var ecdsa = ECDsa.Create();
        try {
            ecdsa.ImportFromPem(this.publicKeyPem.AsSpan());
        } catch (CryptographicException ex) {
            throw new OfflineLicenseException(ResourceStrings.PUBLIC_KEY_IS_INVALID(), ex);
        }
        // The key must be 256 bits, and the signature must be in fixed-width r||s form, which is
        // 64 bytes at this size. The signature covers the exact payload bytes, so any edit to them
        // fails here.
        if (ecdsa.KeySize != 256 || !ecdsa.VerifyData(payloadBytes, signature, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation)) {
            throw new OfflineLicenseException(ResourceStrings.SIGNATURE_IS_INVALID());
        }

        OfflineLicensePayload payload;
        try {
            payload = JsonSerializer.Deserialize(payloadBytes, LicenseJsonContext.GetInstance().PayloadTypeInfo)
                      ?? throw new OfflineLicenseException(ResourceStrings.SIGNED_LICENSE_PAYLOAD_IS_DAMAGED());
        } catch (JsonException ex) {
            throw new OfflineLicenseException(ResourceStrings.SIGNED_LICENSE_PAYLOAD_IS_DAMAGED(), ex);
        }

        if (payload.Version != OfflineLicenseCodec.ProtocolVersion || payload.Edition != ProductEdition.Public) {
            throw new OfflineLicenseException(ResourceStrings.OFFLINE_LICENSE_PAYLOAD_DOES_NOT_MATCH_THIS_PRODUCT());
        }
        // Compares the UTF-8 bytes in time that does not depend on where they first differ; arrays
        // of different lengths give false.
        if (!CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(payload.InstallationId), Encoding.UTF8.GetBytes(installationId))) {
            throw new OfflineLicenseException(ResourceStrings.INSTALLATION_ID_DOES_NOT_MATCH_THIS_DEVICE());
        }
        var now = this.timeProvider.GetUtcNow();
        // A null expiry means no end date; the license counts as expired from the exact expiry
        // instant onward.
        if (payload.ExpiresAt is { } expiresAt && now >= expiresAt) {
            throw new OfflineLicenseException(ResourceStrings.OFFLINE_LICENSE_HAS_EXPIRED());
        }

        // The feature list is copied into a set, so duplicate features collapse to one entry.
        return new LocalLicense(
            LicenseId: payload.LicenseId,
            Edition: ProductEdition.Public,
            Type: LicenseType.Coupon,
            State: LicenseState.Active,
            ActivatedAt: payload.IssuedAt,
            LastVerifiedAt: null,
            ExpiresAt: payload.ExpiresAt,
            GraceUntil: null,
            Features: new HashSet<ProductFeature>(payload.Features),
            BillingInterval: BillingInterval.Unspecified);
    }//Verify()
}//OfflinePublicLicenseVerifier

/// <summary>
/// The message comes from the resource strings; when present, the inner exception is the underlying
/// JSON, base64 or crypto error.
/// </summary>
public sealed class OfflineLicenseException : Exception {
    public OfflineLicenseException(String message) : base(message) {
    }

    public OfflineLicenseException(String message, Exception innerException) : base(message, innerException) {
    }
}
