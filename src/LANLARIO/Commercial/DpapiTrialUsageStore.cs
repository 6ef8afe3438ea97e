/*
 * Keeps a count of successful exports for the current Windows user, encrypted with DPAPI under a
 * fixed entropy, in a file and optionally in a binary registry value under HKCU. Saving encrypts
 * one JSON record and writes the same ciphertext to the registry first, then to the file through a
 * temporary file that is moved over the target. Loading decrypts both copies and returns the
 * larger count, so deleting or rolling back one copy alone does not lower it. Unreadable,
 * oversized or undecryptable copies raise InvalidDataException rather than being treated as zero.
 */
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text.Json;
using LicenseRecords;

namespace LANLARIO.Commercial;

/// <summary>
/// 使用 CurrentUser DPAPI 保存轻量试用状态。注册表保存用户级备用密文副本。
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class DpapiTrialUsageStore : ITrialUsageStore
{
    /// <summary>
    /// Passed to both Protect and Unprotect; data protected with different entropy fails to decrypt
    /// and surfaces as InvalidDataException.
    /// </summary>
    private static readonly byte[] Entropy = "LANLARIO-Trial-v1"u8.ToArray();

    private readonly string _path;
    private readonly string? _registryAnchor;

    public DpapiTrialUsageStore(string path, string? registryAnchor = null)
    {
        _registryAnchor = registryAnchor;
        _path = !string.IsNullOrWhiteSpace(path)
            ? path
            : throw new ArgumentException("Trial state path cannot be empty.", nameof(path));
        // Resolved once at construction, so a relative path is fixed against the current directory
        // at that moment.
        _path = Path.GetFullPath(_path);
    }

    public async Task<int> LoadSuccessfulExportsAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Read before the file check, so a bad registry copy throws even when the file is missing.
        var registryCount = LoadRegistryCount();
        if (!File.Exists(_path))
        {
            // Without a file the registry copy alone decides, and with neither the count is 0.
            return registryCount ?? 0;
        }

        // 从未超过上限的文件中读取。若被攻击者塞入巨大文件，避免分配后再错误修复。
        var fileLength = new FileInfo(_path).Length;
        // The limit is 16 × 1024 = 16384 bytes, checked from metadata before any bytes are read.
        if (fileLength > 16 * 1024)
        {
            throw new InvalidDataException("Trial state file is unexpectedly large.");
        }

        var encrypted = await File.ReadAllBytesAsync(_path, cancellationToken)
            .ConfigureAwait(false);
        byte[]? decrypted = null;
        try
        {
            decrypted = ProtectedData.Unprotect(encrypted, Entropy, DataProtectionScope.CurrentUser);
            var state = JsonSerializer.Deserialize(decrypted,
                TrialUsageJsonContext.Default.RecordTypeInfo);
            if (state is null)
            {
                throw new InvalidDataException("Trial state payload was empty.");
            }
            if (state.ExportCount < 0)
            {
                throw new InvalidDataException("Negative export counts are invalid.");
            }
            // 在没有可信服务器验证前，取文件和注册表中的可用较大值，防止用户直接修改 JSON 文件重置。
            return Math.Max(state.ExportCount, registryCount ?? 0);
        }
        catch (CryptographicException ex)
        {
            throw new InvalidDataException("Unable to decrypt the current user's trial state.", ex);
        }
        finally
        {
            if (decrypted is not null)
            {
                // Plaintext is wiped on every path, including parse and validation failures.
                CryptographicOperations.ZeroMemory(decrypted);
            }
        }
    }

    public async Task SaveSuccessfulExportsAsync(int count, CancellationToken cancellationToken = default)
    {
        if (count < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(count));
        }

        var directory = Path.GetDirectoryName(_path)
            ?? throw new InvalidOperationException("Trial state path must include a directory.");
        // Created before encrypting so the temporary file can be written next to the target.
        Directory.CreateDirectory(directory);

        var plainBytes = JsonSerializer.SerializeToUtf8Bytes(
            new TrialUsageRecord(count, true),
            TrialUsageJsonContext.Default.RecordTypeInfo);
        try
        {
            var encrypted = ProtectedData.Protect(
                plainBytes,
                Entropy,
                DataProtectionScope.CurrentUser);
            // The registry copy is written before the file, so a registry failure leaves the file
            // untouched.
            if (_registryAnchor is not null)
            {
                using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(_registryAnchor, true);
                key.SetValue("state", encrypted, Microsoft.Win32.RegistryValueKind.Binary);
                key.Flush();
            }

            // 使用同目录临时文件替换目标，保证进程崩溃时旧状态仍然完整。
            var temporaryPath = _path + ".tmp-" + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                await File.WriteAllBytesAsync(temporaryPath, encrypted, cancellationToken).ConfigureAwait(false);
                // Overwriting replaces the old state in one move; a crash before this leaves the
                // previous file intact.
                File.Move(temporaryPath, _path, overwrite: true);
            }
            finally
            {
                // After a successful move the temporary file no longer exists, so this only
                // removes leftovers from a failed write or move.
                CleanupTempFile(temporaryPath);
                CryptographicOperations.ZeroMemory(encrypted);
            }
        }
        finally
        {
            CryptographicOperations.ZeroMemory(plainBytes);
        }
    }

    /// <summary>
    /// Returns null when no anchor, subkey or value exists; a value that is present but not binary,
    /// over 16384 bytes, undecryptable or negative throws instead.
    /// </summary>
    private int? LoadRegistryCount()
    {
        if (_registryAnchor is null)
        {
            return null;
        }
        using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(_registryAnchor);
        var value = key?.GetValue("state");
        if (value is null)
        {
            return null;
        }
        if (value is not byte[] encrypted || encrypted.Length > 16 * 1024)
        {
            throw new InvalidDataException("Trial registry state is unreadable.");
        }

        byte[]? decrypted = null;
        try
        {
            decrypted = ProtectedData.Unprotect(encrypted, Entropy, DataProtectionScope.CurrentUser);
            var state = JsonSerializer.Deserialize(decrypted,
                TrialUsageJsonContext.Default.RecordTypeInfo);
            if (state is null || state.ExportCount < 0)
            {
                throw new InvalidDataException("Trial registry state is malformed.");
            }
            return state.ExportCount;
        }
        catch (CryptographicException ex)
        {
            throw new InvalidDataException("Unable to decrypt the trial registry state.", ex);
        }
        finally
        {
            if (decrypted is not null)
            {
                CryptographicOperations.ZeroMemory(decrypted);
            }
        }
    }

    /// <summary>
    /// IO and access errors are ignored so cleanup cannot replace the exception or outcome of the
    /// save.
    /// </summary>
    private static void CleanupTempFile(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
