/*
 * Writes a file by streaming a caller's payload into a uniquely named hidden file beside the
 * destination, forcing it to disk and then moving it over the destination, so the target is
 * replaced only after a complete write. An optional publish callback replaces the default
 * overwriting move, and an optional predicate can keep the staged file instead of deleting it.
 */
using System.Runtime.ExceptionServices;

namespace LANLARIO.Application;

public static class AtomicFileWriter
{
    public static async Task SaveAsync(
        string destination,
        Func<Stream, CancellationToken, Task> write,
        CancellationToken cancellationToken = default,
        Action<string, string>? publish = null,
        Func<string, bool>? preserveStage = null)
    {
        ArgumentNullException.ThrowIfNull(write);
        cancellationToken.ThrowIfCancellationRequested();

        var target = Path.GetFullPath(destination);
        var directory = Path.GetDirectoryName(target);
        // Staging in the destination's own directory keeps the final move on the same volume.
        var stage = Path.Combine(
            directory!,
            $".lanlario-{Guid.NewGuid():N}.partial");

        try
        {
            // CreateNew fails rather than overwriting if a file with this staged name already
            // exists.
            var output = new FileStream(
                stage,
                FileMode.CreateNew,
                FileAccess.Write,
                FileShare.None,
                bufferSize: 81920,
                FileOptions.Asynchronous);

            Exception? failure = null;
            try
            {
                await write(output, cancellationToken).ConfigureAwait(false);
                if (publish is not null && output.Length == 0)
                {
                    // A zero-byte PDF is never a valid conversion result, so treat
                    // an empty payload as a producer defect and let it roll back
                    // before publication.
                    throw new IOException("Producer returned a zero-byte converted file.");
                }
                await output.FlushAsync(cancellationToken).ConfigureAwait(false);
                // flushToDisk asks the operating system to write its buffers to the device before
                // the file is moved into place.
                output.Flush(flushToDisk: true);
            }
            catch (Exception exception)
            {
                // The failure is held until the stream is disposed, so no open handle is left on
                // the staged file when it is rethrown.
                failure = exception;
            }
            await output.DisposeAsync().ConfigureAwait(false);
            if (failure is not null)
            {
                // Capture rethrows with the original stack trace intact.
                ExceptionDispatchInfo.Capture(failure).Throw();
            }

            cancellationToken.ThrowIfCancellationRequested();
            if (publish is not null)
            {
                publish(stage, target);
            }
            else
            {
                File.Move(stage, target, overwrite: true);
            }
        }
        finally
        {
            // This also runs after success, where a completed move leaves nothing at the stage
            // path; a leftover staged file is deleted unless preserveStage returns true.
            if (File.Exists(stage) && preserveStage?.Invoke(stage) != true)
            {
                File.Delete(stage);
            }
        }
    }
}
