namespace App.Updates;

/// <summary>Requests Program.Main handles without a window.</summary>
internal static class ConsoleRequestRunner
{
    /// <summary>
    /// The uninstall request: removes the per-user workspace data (the report, output and archive
    /// paths of WorkspacePaths). The workers beside it belong to the installation and stay. Returns
    /// the exit code: 0 when nothing is left, 1 when a path could not be removed.
    /// </summary>
    internal static int ProcessRequest()
    {
        var paths = WorkspacePaths.CreateFromBaseDirectory();
        try
        {
            foreach (var path in new[] { paths.ReportFile, paths.OutputFolder, paths.ArchiveFolder })
            {
                if (File.Exists(path)) File.Delete(path);
                else if (Directory.Exists(path)) Directory.Delete(path, recursive: true);
            }
            return 0;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return 1;
        }
    }
}
