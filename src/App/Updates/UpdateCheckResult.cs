using Velopack;

namespace App.Updates;

/// <summary>An update the feed offers.</summary>
internal sealed record UpdateCheckResult(UpdateInfo Info)
{
    /// <summary>Version of the offered release.</summary>
    internal string Version() => Info.TargetFullRelease.Version.ToString();
    /// <summary>Size of the offered package in bytes.</summary>
    internal long PackageSize() => Info.TargetFullRelease.Size;
    /// <summary>Release notes.</summary>
    internal string? ReleaseNotes() => Info.TargetFullRelease.NotesMarkdown;
    /// <summary>True when the offered release is older than the installed one.</summary>
    internal bool IsDowngrade() => Info.IsDowngrade;
}
