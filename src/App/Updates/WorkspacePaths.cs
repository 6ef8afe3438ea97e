/*
 * Builds eight tool, configuration and user paths under a product folder beside the application
 * and reports which of them are absent on disk. CreateFromBaseDirectory is the usual way to get an
 * instance. Each check returns the absent paths in argument order, and an empty list when all of
 * them exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Localization;

namespace App.Updates;

internal sealed record WorkspacePaths(
    string JavaLauncher,
    string ValidatorWorker,
    string ValidatorScenarios,
    string EInvoiceWorker,
    string PageRendererWorker,
    string ReportFile,
    string OutputFolder,
    string ArchiveFolder)
{
    public string ReportOutputPath
    {
        // Recomputed on each read from the folder holding ReportFile plus two localized folder
        // names; a ReportFile that is a bare root path has no such folder.
        get => Path.Combine(Path.GetDirectoryName(ReportFile)!, Messages.EInvoiceRootFolderName, Messages.EInvoiceOutputFolderName);
    }

    // The window and the page renderer read the paths through these.
    public string GetJavaLauncher() => JavaLauncher;
    public string GetValidatorWorker() => ValidatorWorker;
    public string GetValidatorScenarios() => ValidatorScenarios;
    public string GetEInvoiceWorker() => EInvoiceWorker;
    public string GetPageRendererWorker() => PageRendererWorker;

    public static WorkspacePaths CreateFromBaseDirectory()
    {
        var productDirectory = Path.Combine(AppContext.BaseDirectory, Messages.ProductFolderName);
        // Arguments bind to the record parameters by position, so these eight Combine calls must
        // stay in declaration order or the paths swap silently.
        return new WorkspacePaths(
            Path.Combine(productDirectory, Messages.InputFolderName, Messages.QueueFolderName, Messages.PdfFolderName),
            Path.Combine(productDirectory, Messages.ConfigFolderName, Messages.RuleFolderName),
            Path.Combine(productDirectory, Messages.ConfigFolderName, Messages.ProfileFolderName, Messages.ProfileFileName),
            Path.Combine(productDirectory, Messages.OutputFolderName, Messages.PdfReviewOutputFolderName),
            Path.Combine(productDirectory, Messages.DataFolderName, Messages.SpecFolderName),
            Path.Combine(productDirectory, Messages.UserFolderName, Messages.ExportFolderName),
            Path.Combine(productDirectory, Messages.UserFolderName, Messages.WorkspaceFolderName, Messages.ProductCacheFileName),
            Path.Combine(productDirectory, Messages.UserFolderName, Messages.WorkspaceFolderName, Messages.WorkspaceFileName));
    }

    /// <summary>
    /// JavaLauncher is checked here and in the e-invoice check, so a missing launcher shows up in
    /// both lists.
    /// </summary>
    public IReadOnlyList<string> GetMissingValidatorFiles() =>
        GetMissingFiles(JavaLauncher, ValidatorWorker, ValidatorScenarios);

    public IReadOnlyList<string> GetMissingEInvoiceWorkerFiles() =>
        GetMissingFiles(JavaLauncher, EInvoiceWorker);

    public IReadOnlyList<string> GetPendingPaths()
    {
        // Files come first, then folders; for example, with only ArchiveFolder absent the result
        // holds just ArchiveFolder.
        var paths = GetMissingFiles(PageRendererWorker, ReportFile).ToList();
        if (!Directory.Exists(OutputFolder))
        {
            paths.Add(OutputFolder);
        }

        if (!Directory.Exists(ArchiveFolder))
        {
            paths.Add(ArchiveFolder);
        }

        return paths;
    }

    /// <summary>
    /// File.Exists also reports false for a directory, an empty path or one it cannot access, so
    /// such paths count as missing.
    /// </summary>
    private static IReadOnlyList<string> GetMissingFiles(params string[] paths) =>
        paths.Where(path => !File.Exists(path)).ToArray();
}
