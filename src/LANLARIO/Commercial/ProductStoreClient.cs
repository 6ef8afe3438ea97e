/*
 * Signs device requests with a per-machine ECDSA P-256 key kept in the Windows software key
 * storage provider, and wraps each payload in a JSON envelope. The proof class opens the named key
 * or creates it when absent, rejects it unless it is non-exportable P-256, and exposes its public
 * key. The envelope signs a domain-prefixed copy of the payload through any IDeviceRequestProof.
 */
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Net.Http.Headers;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LANLARIO.Commercial;

public interface IDeviceRequestProof
{
    string PublicKey { get; }

    byte[] Sign(byte[] payload);
}

public sealed class WindowsDeviceRequestProof : IDeviceRequestProof, IDisposable
{
    private readonly ECDsaCng _key;

    [SupportedOSPlatform("windows")]
    public WindowsDeviceRequestProof()
    {
        if (!OperatingSystem.IsWindows())
            throw new PlatformNotSupportedException();

        var provider = CngProvider.MicrosoftSoftwareKeyStorageProvider;
        CngKey existing;

        try
        {
            // Opening first reuses the same key across runs, so the public key stays the same for
            // this device.
            existing = CngKey.Open(WindowsDeviceStableIdentityProvider.DeviceRequestKeyName, provider);
        }
        catch (CryptographicException)
        {
            try
            {
                existing = CngKey.Create(
                    CngAlgorithm.ECDsaP256,
                    WindowsDeviceStableIdentityProvider.DeviceRequestKeyName,
                    new CngKeyCreationParameters
                    {
                        Provider = provider,
                        ExportPolicy = CngExportPolicies.None,
                        KeyUsage = CngKeyUsages.Signing
                    });
            }
            catch (CryptographicException)
            {
                // Creation can fail if another process created the key after the first open
                // failed; reopening then picks up that key.
                existing = CngKey.Open(WindowsDeviceStableIdentityProvider.DeviceRequestKeyName, provider);
            }
        }

        using (existing)
        {
            // An existing key under this name that is exportable or uses another algorithm is
            // refused rather than used.
            if (existing.ExportPolicy != CngExportPolicies.None
                || existing.Algorithm != CngAlgorithm.ECDsaP256)
            {
                throw new CryptographicException(
                    WindowsDeviceStableIdentityProvider.DeviceRequestKeyName);
            }

            _key = new ECDsaCng(existing);
        }
    }

    /// <summary>
    /// Base64 of the DER SubjectPublicKeyInfo, exported again on each read.
    /// </summary>
    public string PublicKey =>
        Convert.ToBase64String(_key.ExportSubjectPublicKeyInfo());

    /// <summary>
    /// Signing is atomic within this process because ECDsaCng is not safe for
    /// concurrent use.
    /// </summary>
    public byte[] Sign(byte[] payload)
    {
        lock (_key)
            return _key.SignData(payload, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
    }

    public void Dispose() => _key.Dispose();
}

public static class DeviceRequestEnvelope
{
    public static byte[] Create(byte[] payload, IDeviceRequestProof proof)
    {
        var domain = System.Text.Encoding.UTF8.GetBytes("LANLARIO.DeviceRequest/v1\n");
        // The domain prefix ties the signature to this request format, so a signature over the
        // bare payload bytes does not match.
        var signed = domain.Concat(payload).ToArray();
        // Only the bare payload is sent, so a verifier must prepend the same prefix before
        // checking the signature.
        return JsonSerializer.SerializeToUtf8Bytes(new
        {
            payload = Convert.ToBase64String(payload),
            signature = Convert.ToBase64String(proof.Sign(signed))
        });
    }
}
