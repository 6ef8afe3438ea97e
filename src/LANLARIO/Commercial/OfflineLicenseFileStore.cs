namespace LANLARIO.Commercial;

/// <summary>Keeps an imported offline licence file, verified against this installation on every load.</summary>
public sealed class OfflineLicenseFileStore
{
    private readonly string path;
    private readonly InstallationIdentityStore identityStore;
    private readonly OfflinePublicLicenseVerifier verifier;

    public OfflineLicenseFileStore(string path, InstallationIdentityStore identityStore, OfflinePublicLicenseVerifier verifier)
    {
        if (string.IsNullOrWhiteSpace(path)) throw new ArgumentException("Offline licence path is required.", nameof(path));
        this.path = Path.GetFullPath(path);
        this.identityStore = identityStore ?? throw new ArgumentNullException(nameof(identityStore));
        this.verifier = verifier ?? throw new ArgumentNullException(nameof(verifier));
    }

    /// <summary>Returns the stored licence, or null when none was imported.</summary>
    public async Task<LocalLicense?> LoadAsync(CancellationToken cancellationToken = default)
    {
        if (!File.Exists(path)) return null;
        var content = await File.ReadAllBytesAsync(path, cancellationToken).ConfigureAwait(false);
        var installationId = await identityStore.GetOrCreateAsync(cancellationToken).ConfigureAwait(false);
        return verifier.Verify(content, installationId);
    }

    /// <summary>Creates the request file content for this installation.</summary>
    public async Task<byte[]> CreateRequestAsync(string appVersion, CancellationToken cancellationToken = default) =>
        OfflineLicenseCodec.CreatePublicRequest(await identityStore.GetOrCreateAsync(cancellationToken).ConfigureAwait(false), appVersion);

    /// <summary>
    /// Verifies the licence before anything is written; the file is replaced only once the new
    /// content is fully written.
    /// </summary>
    public async Task<LocalLicense> ImportAsync(ReadOnlyMemory<byte> content, CancellationToken cancellationToken = default)
    {
        var installationId = await identityStore.GetOrCreateAsync(cancellationToken).ConfigureAwait(false);
        var license = verifier.Verify(content.Span, installationId);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        var temporaryPath = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            await File.WriteAllBytesAsync(temporaryPath, content.ToArray(), cancellationToken).ConfigureAwait(false);
            File.Move(temporaryPath, path, overwrite: true);
        }
        finally
        {
            if (File.Exists(temporaryPath)) File.Delete(temporaryPath);
        }

        return license;
    }
}
