/*
 * Produces a 64-character lowercase hex identifier for the installation. In file mode,
 * GetOrCreateAsync returns the stored value when the file holds exactly 64 hex digits after
 * trimming. Otherwise it generates 32 random bytes, writes them as hex and returns them. In
 * Windows-bound mode it skips the file and hashes the registry MachineGuid plus the current user's
 * SID with SHA-256. TrialDeviceIdentity hashes only the machine GUID under another prefix, so
 * every account on the device gets the same value.
 */
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace LANLARIO.Commercial;

/// <summary>Creates and stores a highly random identifier for this installation.</summary>
public sealed class InstallationIdentityStore
{
    private readonly string identityFile;
    private readonly bool bindToWindowsDevice;

    /// <summary>Initializes a store at the supplied identity file path.</summary>
    public InstallationIdentityStore(string path, bool bindToWindowsDevice = false)
    {
        this.bindToWindowsDevice = bindToWindowsDevice;
        if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("Installation identity path is required.", nameof(path));
        identityFile = Path.GetFullPath(path);
    }

    /// <summary>Returns the persisted identity, generating one on the first run.</summary>
    public async Task<string> GetOrCreateAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (bindToWindowsDevice)
        {
            if (!OperatingSystem.IsWindows()) throw new PlatformNotSupportedException("A Windows device identity is only available on Windows.");
            return DeviceIdentity();
        }

        if (File.Exists(identityFile))
        {
            string existing = (await File.ReadAllTextAsync(identityFile, cancellationToken).ConfigureAwait(false)).Trim();
            // 32 random bytes encode to 64 hex digits, so an empty, truncated or edited file fails
            // this check and is overwritten below with a new identity.
            if (existing.Length == 64 && existing.All(Uri.IsHexDigit))
            {
                return existing.ToLowerInvariant();
            }
        }

        string identity = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
        // A root path has no parent, so it fails here before any write.
        Directory.CreateDirectory(Path.GetDirectoryName(identityFile) ?? throw new InvalidOperationException("The identity path has no parent directory."));
        await File.WriteAllTextAsync(identityFile, identity, cancellationToken).ConfigureAwait(false);
        return identity;
    }

    /// <summary>Creates a stable trial identity bound to the Windows device.</summary>
    [SupportedOSPlatform("windows")]
    public static string TrialDeviceIdentity() => DeviceIdentity(bindToWindowsDevice: true);

    [SupportedOSPlatform("windows")]
    private static string DeviceIdentity(bool bindToWindowsDevice = false)
    {
        using RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        using RegistryKey? cryptography = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
        string? machineGuid = cryptography?.GetValue("MachineGuid") as string;
        using System.Security.Principal.WindowsIdentity current = System.Security.Principal.WindowsIdentity.GetCurrent();
        string? account = current.User?.Value;
        // The SID is required even for the trial hash, which never uses it.
        if (!Guid.TryParse(machineGuid, out Guid machine) || string.IsNullOrWhiteSpace(account)) throw new InvalidDataException("The Windows machine identity is unavailable.");

        // Formatting with "D" normalises the GUID to lowercase hyphenated text, so case or brace
        // variants in the registry hash alike.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
            bindToWindowsDevice ? "lanlario-trial-device-v1:" + machine.ToString("D") : "lanlario-device-v1:" + machine.ToString("D") + "|" + account)))
            .ToLowerInvariant();
    }
}
