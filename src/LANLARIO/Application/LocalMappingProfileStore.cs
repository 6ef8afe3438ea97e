/*
 * Keeps a list of mapping profiles in one JSON file inside the given directory. A single semaphore
 * lets only one load or update of this instance run at a time. Public methods take it and then
 * call LoadUnsafeAsync, which rejects oversized files, a wrong schema version, too many profiles,
 * and invalid or duplicate-id profiles. SaveAsync and DeleteAsync pass a transform to UpdateAsync,
 * which reloads the list, applies the transform, writes a temporary file and moves it over the
 * real one.
 */
using System.Text.Json;
using LANLARIO.Domain;

namespace LANLARIO.Application;

/// <summary>
/// Persists mapping profiles in a local directory. The store is scoped to the supplied directory,
/// enforces size and count limits, and writes atomically.
/// </summary>
public sealed class LocalMappingProfileStore(string directory)
{
    private string FilePath => Path.Combine(directory, qa.rh.id());
    /// <summary>
    /// 2 MiB, or 2,097,152 bytes; checked before reading and again after writing.
    /// </summary>
    private const long MaxFileBytes = 2L * 1024 * 1024;
    private readonly SemaphoreSlim gate = new(1, 1);

    /// <summary>Loads the validated profile file, or an empty list when none has been saved yet.</summary>
    public async Task<IReadOnlyList<LocalMappingProfile>> LoadAsync(
        CancellationToken cancellationToken = default)
    {
        await gate.WaitAsync(cancellationToken);
        try
        {
            return await LoadUnsafeAsync(cancellationToken);
        }
        finally
        {
            gate.Release();
        }
    }

    /// <summary>
    /// The caller must already hold gate. SemaphoreSlim is not reentrant, so UpdateAsync calls this
    /// directly, because calling LoadAsync would wait on itself forever.
    /// </summary>
    private async Task<IReadOnlyList<LocalMappingProfile>> LoadUnsafeAsync(CancellationToken cancellationToken)
    {
        // A missing file means nothing has been saved yet, so the first save starts from an empty
        // list.
        if (!File.Exists(FilePath)) return [];
        // The size is checked before opening, so an oversized file is never parsed.
        if (new FileInfo(FilePath).Length > MaxFileBytes) throw new InvalidDataException(qa.rh.Kp());
        await using var stream = File.OpenRead(FilePath);
        var file = await JsonSerializer.DeserializeAsync<MappingProfileFile>(
            stream, MappingProfileContext.Default.MappingProfileFile, cancellationToken);
        // One bad profile fails the whole file rather than being skipped. For the duplicate test,
        // three profiles where two share an id give 2 distinct ids against a count of 3.
        if (file is null || file.SchemaVersion != 1 ||
            file.Profiles is null || file.Profiles.Count > 100 ||
            file.Profiles.Any(profile => !IsValid(profile)) ||
            file.Profiles.Select(profile => profile.Id).Distinct().Count() != file.Profiles.Count)
            throw new InvalidDataException(qa.rh.KQ());
        return file.Profiles;
    }

    /// <summary>
    /// AnchorIndex must be 0 or 1 because every profile holds exactly two anchors. Field paths must
    /// be unique and match a known field.
    /// </summary>
    private static bool IsValid(LocalMappingProfile profile) =>
        profile is not null &&
        profile.Id != Guid.Empty &&
        !string.IsNullOrWhiteSpace(profile.Name) && profile.Name.Length <= 80 &&
        profile.Version > 0 &&
        profile.Anchors is { Count: 2 } &&
        profile.Anchors.All(anchor => anchor is not null &&
            anchor.PageNumber > 0 &&
            Enum.IsDefined(anchor.PageRole) &&
            IsValid(anchor.Bounds) &&
            anchor.TextHash is { Length: 64 } &&
            anchor.Text is { Length: >= 3 and <= 300 }) &&
        profile.Rules is { Count: > 0 and <= 100 } &&
        profile.Rules.All(rule => rule is not null &&
            rule.PageNumber > 0 &&
            Enum.IsDefined(rule.PageRole) &&
            Enum.IsDefined(rule.Part) &&
            IsValid(rule.Bounds) &&
            rule.AnchorIndex is >= 0 and <= 1 &&
            rule.Prefix is not null && rule.Suffix is not null &&
            rule.Prefix.Length + rule.Suffix.Length <= 4000 &&
            MappingProfileFields.All.Any(field => field.Path == rule.FieldPath)) &&
        profile.Rules.Select(rule => rule.FieldPath).Distinct().Count() == profile.Rules.Count &&
        profile.TrainingDocumentHash is { Length: 64 } &&
        profile.TrainingIdentityHash is { Length: 64 } &&
        profile.SafetyContext is { Length: <= 2000 };

    /// <summary>
    /// Coordinates are fractions of the page. The 1.001 limit allows rounding, so Left 0.6 with
    /// Width 0.4005 sums to 1.0005 and passes.
    /// </summary>
    private static bool IsValid(NormalizedBoundingBox bounds) =>
        double.IsFinite(bounds.Left) && double.IsFinite(bounds.Top) &&
        double.IsFinite(bounds.Width) && double.IsFinite(bounds.Height) &&
        bounds.Left >= 0d && bounds.Top >= 0d &&
        bounds.Width > 0d && bounds.Height > 0d &&
        bounds.Left + bounds.Width <= 1.001 &&
        bounds.Top + bounds.Height <= 1.001;

    /// <summary>Stores <paramref name="profile"/> by replacing an existing profile with the same id.</summary>
    public Task SaveAsync(LocalMappingProfile profile, CancellationToken cancellationToken = default)
    {
        // Validation runs before the lock is taken, so bad input fails without touching the file.
        if (!IsValid(profile)) throw new ArgumentException(qa.rh.iE());
        // Removing the old copy and then appending means a replaced profile moves to the end of
        // the list.
        return UpdateAsync(profiles => profiles
            .Where(existing => existing.Id != profile.Id).Append(profile).ToArray(), cancellationToken);
    }

    /// <summary>Removes the profile with <paramref name="id"/> if it exists.</summary>
    public Task DeleteAsync(Guid id, CancellationToken cancellationToken = default) =>
        UpdateAsync(profiles => profiles.Where(profile => profile.Id != id).ToArray(), cancellationToken);

    private async Task UpdateAsync(
        Func<IReadOnlyList<LocalMappingProfile>, IReadOnlyList<LocalMappingProfile>> update,
        CancellationToken cancellationToken)
    {
        await gate.WaitAsync(cancellationToken);
        // The new Guid keeps the name unique, so FileMode.CreateNew below does not collide with
        // another temporary file.
        var temporary = Path.Combine(
            directory, $"{qa.rh.KO()}{Guid.NewGuid():N}{qa.rh.KE()}");
        try
        {
            // The stored file is revalidated here, so a corrupt file also makes every save and
            // delete throw.
            var updated = update(await LoadUnsafeAsync(cancellationToken));
            // This is the same limit that loading enforces, so an addition that would make the
            // file unreadable is refused.
            if (updated.Count > 100) throw new InvalidOperationException(qa.rh.Ko());
            Directory.CreateDirectory(directory);
            // The JSON stream must close before cleanup can remove a temporary file on Windows.
            await using (var stream = new FileStream(temporary,
                FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                await JsonSerializer.SerializeAsync(stream,
                    new MappingProfileFile(1, updated),
                    MappingProfileContext.Default.MappingProfileFile, cancellationToken);
                await stream.FlushAsync(cancellationToken);
                // If this throws, the real file is untouched and the temporary file is deleted in
                // the finally block.
                if (stream.Length > MaxFileBytes)
                    throw new InvalidDataException(qa.rh.KP());
            }
            // This is the last cancellation point. Once the move completes, the new list is in
            // place.
            cancellationToken.ThrowIfCancellationRequested();
            File.Move(temporary, FilePath, overwrite: true);
        }
        finally
        {
            // The nested finally releases gate even when deleting the temporary file throws.
            try
            {
                if (File.Exists(temporary)) File.Delete(temporary);
            }
            finally
            {
                gate.Release();
            }
        }
    }
}

/// <summary>
/// SchemaVersion is written as 1, the only value that loading accepts.
/// </summary>
public sealed record MappingProfileFile(
    int SchemaVersion, IReadOnlyList<LocalMappingProfile> Profiles);
