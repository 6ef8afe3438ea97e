/*
 * Checks that the running executable, the entry assembly and a companion file match hashes listed
 * in an RSA-signed contract. Authorize derives the expected paths from the process path and loads
 * a public key from an embedded resource. It passes both to VerifyBinding, which checks sizes,
 * signature, contract shape and file hashes through ComputeFileHash. Any failure inside Authorize
 * surfaces as one InvalidOperationException with a fixed message.
 */
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace LANLARIO.Commercial;

public static class ReleaseCallerGuard {
    public static void Authorize() {
        // The executable name is compared case-insensitively, and the entry assembly must sit in
        // the executable's own directory.
        try { using Stream source = typeof(ReleaseCallerGuard).Assembly.GetManifestResourceStream(ResourceStrings.Be()) ?? throw new InvalidDataException(); using MemoryStream publicKey = new(); source.CopyTo(publicKey); string executable = Environment.ProcessPath ?? throw new InvalidDataException(), assembly = Assembly.GetEntryAssembly()?.Location ?? throw new InvalidDataException(); if (!string.Equals(Path.GetFileName(executable), ResourceStrings.BF(), StringComparison.OrdinalIgnoreCase) || !string.Equals(Path.GetFullPath(assembly), Path.Combine(Path.GetDirectoryName(executable)!, ResourceStrings.Bf()), StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException(); VerifyBinding(Path.Combine(Path.GetDirectoryName(executable)!, ResourceStrings.BG(), ResourceStrings.Bg()), executable, assembly, publicKey.ToArray()); } catch (Exception) { throw new InvalidOperationException(ResourceStrings.BH()); }
    }
    /// <summary>
    /// The size caps run before reading, and a missing file throws from FileInfo.Length. The key
    /// import must consume every byte. Hashes compare ordinally, so the contract must hold
    /// lowercase hex.
    /// </summary>
    public static void VerifyBinding(string directory, string executable, string assembly, byte[] publicKey) { string contractPath = Path.Combine(directory, ResourceStrings.Bh()), signaturePath = Path.Combine(directory, ResourceStrings.BI()); if (new FileInfo(contractPath).Length > 4096 || new FileInfo(signaturePath).Length > 1024) throw new InvalidDataException(); byte[] contract = File.ReadAllBytes(contractPath); using RSA rsa = RSA.Create(); rsa.ImportSubjectPublicKeyInfo(publicKey, out int read); if (read != publicKey.Length || !rsa.VerifyData(contract, File.ReadAllBytes(signaturePath), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)) throw new InvalidDataException(); using JsonDocument document = JsonDocument.Parse(contract); JsonElement root = document.RootElement; if (root.EnumerateObject().Count() != 4 || root.GetProperty(ResourceStrings.Bi()).GetInt32() != 2 || ComputeFileHash(Path.Combine(Path.GetDirectoryName(executable)!, ResourceStrings.BJ())) != root.GetProperty(ResourceStrings.Bj()).GetString() || ComputeFileHash(executable) != root.GetProperty(ResourceStrings.BK()).GetString() || ComputeFileHash(assembly) != root.GetProperty(ResourceStrings.Bk()).GetString()) throw new InvalidDataException(); }
    /// <summary>
    /// Returns 64 lowercase hex characters of SHA-256 over the file's full contents.
    /// </summary>
    private static string ComputeFileHash(string value) { using FileStream stream = File.OpenRead(value); return Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant(); }
}
