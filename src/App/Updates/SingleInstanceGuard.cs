/*
 * Holds a named mutex in the session's Local namespace so that only one process owns it at a time.
 * TryAcquire tests it without waiting. On success the returned guard owns the mutex until Dispose
 * releases and closes it. On failure it returns null, after optionally showing a Windows message
 * box; on other platforms it returns null with no message.
 */
using System.Runtime.InteropServices;
using System.Threading;

namespace App.Updates;

/// <summary>Keeps a second copy of the application from running in the same session.</summary>
internal sealed class SingleInstanceGuard : IDisposable
{
    private const uint MB_ICONERROR = 0x10;
    private const uint MB_ICONINFORMATION = 0x40;

    private readonly Mutex mutex;
    private bool owned;

    [DllImport("user32.dll", EntryPoint = "MessageBoxW", CharSet = CharSet.Unicode)]
    private static extern int MessageBoxW(nint hWnd, string text, string caption, uint type);

    private SingleInstanceGuard(Mutex mutex, bool owned)
    {
        this.mutex = mutex;
        this.owned = owned;
    }

    internal static SingleInstanceGuard? TryAcquire(bool showMessage = true)
    {
        if (!OperatingSystem.IsWindows()) return null;
        Mutex? mutex = null;
        try
        {
            mutex = new Mutex(false, @"Local\LANLARIO.UserStorage");
            bool acquired;
            // A zero timeout makes this a non-blocking test. An abandoned mutex still passes
            // ownership to this thread, so that case counts as acquired.
            try { acquired = mutex.WaitOne(0); }
            catch (AbandonedMutexException) { acquired = true; }
            if (acquired) return new SingleInstanceGuard(mutex, true);
        }
        catch (UnauthorizedAccessException) { }
        // Reached when another process holds the mutex or access was denied. The handle is closed
        // here because no guard will keep it.
        mutex?.Dispose();

        if (showMessage) MessageBoxW(nint.Zero,
            "LANLARIO already owns the configured user data folder. Close the running copy before opening licence, backup or update folders.",
            "LANLARIO",
            MB_ICONINFORMATION);
        return null;
    }

    internal static void ShowAlreadyRunningMessage()
    {
        if (OperatingSystem.IsWindows()) MessageBoxW(nint.Zero,
            "The updater launched before this application closed. Close LANLARIO and run the update again.",
            "LANLARIO 17.503 XI",
            MB_ICONERROR);
    }

    /// <summary>
    /// A Mutex belongs to the thread that acquired it, so Dispose must run on that thread for
    /// ReleaseMutex to succeed. Clearing owned keeps a second Dispose from releasing again.
    /// </summary>
    public void Dispose()
    {
        if (owned)
        {
            mutex.ReleaseMutex();
            owned = false;
        }
        mutex.Dispose();
    }
}
