/*
 * Collects Stopwatch timestamps for startup stages, builds a text report from them once the UI
 * thread is idle, and writes it to a logs folder under local application data. The expected order
 * is SetTimestamps, then MarkReportStart, then PostReport; PostReport does nothing if no nonzero
 * start was supplied. The report runs as a Background-priority dispatcher job and publishes its
 * text through ReportText. Disk writing is handed to a thread-pool task, so the UI thread does no
 * file I/O.
 */
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using IO = System.IO;
using SealVerifier = LANLARIO.Commercial.RuntimeSealVerifier;

namespace App.Updates;

/// <summary>Records loader, database open and window timing beside the user's local settings.</summary>
internal static class StartupTimingReporter
{
    /// <summary>
    /// Raw Stopwatch.GetTimestamp ticks, zero until set. They are plain statics with no locking.
    /// </summary>
    private static long StartedAt;
    private static long OperationalDatabaseOpenedAt;
    private static long QualityReviewDatabaseOpenedAt;
    private static long WindowShownAt;

    /// <summary>
    /// Stays "local" until a report is built, then holds the full report text.
    /// </summary>
    internal static string ReportText { get; private set; } = "local";

    internal static void SetTimestamps(long startedAt, long operationalDatabaseOpenedAt, long qualityReviewDatabaseOpenedAt)
    {
        StartedAt = startedAt;
        OperationalDatabaseOpenedAt = operationalDatabaseOpenedAt;
        QualityReviewDatabaseOpenedAt = qualityReviewDatabaseOpenedAt;
    }

    internal static void MarkReportStart() => WindowShownAt = Stopwatch.GetTimestamp();

    /// <summary>Logs the first measurement after Avalonia has had an opportunity to present the window.</summary>
    internal static void PostReport()
    {
        // A zero start means SetTimestamps has not supplied timings, so no report is made.
        if (StartedAt == 0) return;
        long startTicks = Stopwatch.GetTimestamp();
        // startTicks is taken now, and the second timestamp only when the Background-priority job
        // runs. The gap between them measures how long queued UI work delayed the job.
        Avalonia.Threading.Dispatcher.UIThread.Post(() => BuildReport(startTicks, Stopwatch.GetTimestamp()), Avalonia.Threading.DispatcherPriority.Background);
    }

    private static void BuildReport(long startTicks, long endTicks)
    {
        string version = typeof(StartupTimingReporter).Assembly.GetName().Version?.ToString() ?? "unknown";
        StringBuilder reportBuilder = new StringBuilder()
            .AppendLine($"Startup, version: {version}")
            .AppendLine($"Generated UTC: {DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}");

        // Prints milliseconds with at most one decimal in invariant culture. For example, a 12.34
        // ms gap prints as "12.3 ms" and exactly 5 ms prints as "5 ms".
        void AppendTiming(string label, long from, long to) =>
            reportBuilder.AppendLine($"{label} {Stopwatch.GetElapsedTime(from, to).TotalMilliseconds.ToString("0.#", CultureInfo.InvariantCulture)} ms");

        long firstMark = StartedAt;
        // The export is looked up in the main program image. When it is absent, firstMark stays
        // StartedAt and the totals start at the managed start.
        if (OperatingSystem.IsWindows()
            && NativeLibrary.TryGetExport(NativeLibrary.GetMainProgramHandle(), "LANLARIO_GetClockMarks", out nint export))
        {
            NativeTimestampFn readMark = Marshal.GetDelegateForFunctionPointer<NativeTimestampFn>(export);
            long processCreated = readMark(0), sealStarted = readMark(1), sealVerified = readMark(2);
            // The native marks are used only if they are positive and in order up to StartedAt.
            // For example, if sealStarted is later than sealVerified, all of them are ignored.
            if (0 < processCreated && processCreated <= sealStarted && sealStarted <= sealVerified && sealVerified <= StartedAt)
            {
                firstMark = processCreated;
                AppendTiming("Process creation", processCreated, sealStarted);
                AppendTiming("Seal verification", sealStarted, sealVerified);
                long beforeMain = readMark(3), runtimeProperty = readMark(4), firstClassUse = readMark(5);
                // These three are timed from zero, so each prints its raw timestamp converted to
                // milliseconds. They appear only when at least one of them is nonzero.
                if (beforeMain > 0 || runtimeProperty > 0 || firstClassUse > 0)
                {
                    AppendTiming("Before main entry", 0, beforeMain);
                    AppendTiming("Runtime property", 0, runtimeProperty);
                    AppendTiming("First class use", 0, firstClassUse);
                }
                AppendTiming(".NET startup", sealVerified, StartedAt);
            }
        }
        // True when the export was missing or its marks failed the order check.
        if (firstMark == StartedAt) reportBuilder.AppendLine("Clock marks: unavailable");
        AppendTiming("Interface settings", StartedAt, OperationalDatabaseOpenedAt);
        AppendTiming("Quality-review database", OperationalDatabaseOpenedAt, QualityReviewDatabaseOpenedAt);
        SealVerifier.Timings timings = SealVerifier.InstalledTimings;
        if (timings is not null)
        {
            reportBuilder.AppendLine($"Catalogue {timings.Catalogue.TotalMilliseconds:0.#} ms");
            reportBuilder.AppendLine($"Rules {timings.Files.TotalMilliseconds:0.#} ms for {timings.FileCount} files, {timings.Bytes} bytes, {timings.WorkerCount} worker(s)");
            reportBuilder.AppendLine($"Folder scan {timings.DirectoryScan.TotalMilliseconds:0.#} ms");
            reportBuilder.AppendLine($"Metadata {timings.MetadataWork.TotalMilliseconds:0.#} ms; open {timings.OpenWork.TotalMilliseconds:0.#} ms; read {timings.ReadWork.TotalMilliseconds:0.#} ms; hash {timings.HashWork.TotalMilliseconds:0.#} ms");
        }
        // WindowShownAt stays zero unless MarkReportStart ran before this job. In that case this
        // timing and the next one are measured from zero.
        AppendTiming("Manifest and release list", QualityReviewDatabaseOpenedAt, WindowShownAt);
        AppendTiming("Window presentation", WindowShownAt, startTicks);
        AppendTiming("OfflineOut database handles in process", startTicks, endTicks);
        AppendTiming("Total to window", firstMark, endTicks);
        string reportContent = reportBuilder.ToString().TrimEnd();
        ReportText = reportContent;
        // The file is written on the thread pool. The report text is already published above,
        // whether or not saving succeeds.
        Task.Run(() => SaveReport(version, reportContent));
    }

    private static void SaveReport(string version, string content)
    {
        try
        {
            string directory = IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LANLARIO", "logs");
            IO.Directory.CreateDirectory(directory);
            // The versioned file keeps the first report written for that version, while
            // startup-latest.log is replaced on every run.
            string versionedPath = IO.Path.Combine(directory, "startup-" + version + ".log");
            string latestPath = IO.Path.Combine(directory, "startup-latest.log");
            // Content goes to a uniquely named temp file and is then moved, so neither target is
            // ever seen half-written.
            string tempPath = IO.Path.Combine(directory, $"{Guid.NewGuid():N}.log");
            try
            {
                IO.File.WriteAllText(tempPath, content);
                if (!IO.File.Exists(versionedPath))
                {
                    // If another process created the versioned file between the check and the
                    // move, the IOException is ignored and the existing file is kept.
                    try { IO.File.Move(tempPath, versionedPath); }
                    catch (IO.IOException) when (IO.File.Exists(versionedPath)) { }
                    // A successful move used up the temp file, so it is written again for the
                    // latest copy.
                    if (!IO.File.Exists(tempPath))
                        IO.File.WriteAllText(tempPath, content);
                }
                IO.File.Move(tempPath, latestPath, true);
            }
            finally { IO.File.Delete(tempPath); }
        }
        catch (Exception exception) when (exception is IO.IOException or UnauthorizedAccessException or SecurityException) { }
    }

    /// <summary>
    /// Takes a mark index and returns a timestamp that is compared directly with Stopwatch ticks
    /// such as StartedAt.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate long NativeTimestampFn(uint mark);
}
