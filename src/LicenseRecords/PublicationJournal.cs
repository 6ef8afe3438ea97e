/*
 * Wraps one export in a crash-recoverable record: a journal file on disk holds an intent id, a
 * state, the staged file's SHA-256 before it is moved over the destination, and the outcome, while
 * a caller-supplied callback records consumption under that intent id. RunExportAsync serializes
 * runs with a semaphore and an exclusive lock file, replays any leftover journal through
 * RecoverAsync, then makes a first consumption call, runs the export and commits. The export
 * reaches this instance through an AsyncLocal, so the static PublishFile and NeedsRecovery act on
 * the running journal in the same async flow; outside a run they fall back to a plain move or
 * false.
 */
namespace LicenseRecords;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LANLARIO.Commercial;

internal sealed class PublicationJournal
{
    private string journalPath=null!;
    private readonly Func<string, string, CancellationToken, Task<TrialStatus>> recordConsumption;
    private readonly SemaphoreSlim gate=new(1, 1);
    private string? currentIntentId;
    /// <summary>
    /// Set by RunExportAsync and seen by awaited export code in the same flow; the finally block
    /// restores the previous value.
    /// </summary>
    private static readonly AsyncLocal<PublicationJournal?> current=new();
    /// <summary>
    /// Set only by PublishFile after its move succeeds; RunExportAsync clears it per run and throws
    /// if the export left it false.
    /// </summary>
    private bool published;

    public PublicationJournal(string path,Func<string,string,CancellationToken,Task<TrialStatus>> record){journalPath=path;recordConsumption=record;}

    private string JournalPath => journalPath;

    /// <summary>
    /// FileShare.None on a sidecar file beside the journal makes a second process's open fail while
    /// a run holds it; the semaphore only serializes callers of this instance.
    /// </summary>
    private FileStream OpenLock()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(journalPath)!);
        return new FileStream(journalPath+ResourceStrings.bl(),FileMode.OpenOrCreate,FileAccess.ReadWrite,FileShare.None);
    }

    /// <summary>
    /// Writes five length-prefixed strings to a temporary path, flushes them to disk, then moves
    /// that file over the journal, so a reader sees one whole record, old or new.
    /// </summary>
    private void WriteJournal(string intentId,string state,string stagingFile="",string destination="",string hash="")
    {
        using(FileStream stream=new(journalPath+ResourceStrings.bM(),FileMode.Create,FileAccess.Write,FileShare.None))
        using(BinaryWriter writer=new(stream,Encoding.UTF8,true)){writer.Write(intentId);writer.Write(state);writer.Write(stagingFile);writer.Write(destination);writer.Write(hash);writer.Flush();stream.Flush(true);}
        File.Move(journalPath+ResourceStrings.bM(),journalPath,true);
    }

    /// <summary>
    /// The hash is stored before the move so recovery can tell a finished move from an unfinished
    /// one. A failed move rewrites the state used for a fresh intent and rethrows; a failed final
    /// write is ignored because the destination is already replaced and published is true.
    /// </summary>
    public static void PublishFile(string stagingFile,string destination)
    {
        PublicationJournal? journal=current.Value;
        if(journal is null){File.Move(stagingFile,destination,true);return;}
        journal.WriteJournal(journal.currentIntentId!,ResourceStrings.bN(),stagingFile,destination,ComputeHash(stagingFile));
        try{File.Move(stagingFile,destination,true);}
        catch{journal.WriteJournal(journal.currentIntentId!,ResourceStrings.bn(),ResourceStrings.bO(),ResourceStrings.bO(),ResourceStrings.bO());throw;}
        journal.published=true;
        try{journal.WriteJournal(journal.currentIntentId!,ResourceStrings.bo(),ResourceStrings.bO(),ResourceStrings.bO(),ResourceStrings.bO());}catch(Exception ex)when(ex is IOException or UnauthorizedAccessException){}
    }

    /// <summary>
    /// True only when the journal still names this intent, the pre-move state and this staging
    /// file, or when reading it raises an IOException.
    /// </summary>
    public static bool NeedsRecovery(string stagingFile)
    {
        PublicationJournal? journal=current.Value;
        if(journal is null||journal.published)return false;
        try
        {
            using FileStream stream=File.OpenRead(journal.JournalPath);
            using BinaryReader reader=new(stream);
            return reader.ReadString()==journal.currentIntentId&&reader.ReadString()==ResourceStrings.bN()&&reader.ReadString()==stagingFile;
        }
        catch(IOException){return true;}
    }

    /// <summary>
    /// If the consumption call throws, the journal is not deleted and the next run's recovery
    /// settles it.
    /// </summary>
    private async Task<TrialStatus> CommitAsync(string intentId)
    {
        TrialStatus status=await recordConsumption(ResourceStrings.cP(),intentId,CancellationToken.None).ConfigureAwait(false);
        File.Delete(journalPath);
        return status;
    }

    /// <summary>
    /// A missing journal means nothing is pending. The record is rejected unless the id parses in
    /// the same GUID format used for new intents and no bytes follow the five fields.
    /// </summary>
    private async Task RecoverAsync(CancellationToken token)
    {
        string intentId,state,stagingFile,destination,hash;
        try
        {
            using FileStream stream=File.OpenRead(journalPath);using BinaryReader reader=new(stream);
            intentId=reader.ReadString();state=reader.ReadString();stagingFile=reader.ReadString();destination=reader.ReadString();hash=reader.ReadString();
            if(!Guid.TryParseExact(intentId,ResourceStrings.CU(),out _)||stream.Position!=stream.Length)
                throw new InvalidDataException(ResourceStrings.cp());
        }catch(FileNotFoundException){return;}
        // Fresh-intent state means not committed, the state written after publishing means
        // committed, and the pre-move state is decided from the files; any other state throws.
        bool committed=state==ResourceStrings.bn()?false:state==ResourceStrings.bo()?true:state==ResourceStrings.bN()?IsPublished(stagingFile,destination,hash):throw new InvalidDataException(ResourceStrings.cQ());
        await recordConsumption(committed?ResourceStrings.cP():ResourceStrings.cq(),intentId,token).ConfigureAwait(false);
        File.Delete(journalPath);
    }

    private static string ComputeHash(string path)
    {
        using FileStream stream=File.OpenRead(path);return Convert.ToHexString(SHA256.HashData(stream));
    }

    /// <summary>
    /// A staging file that still exists means the move never happened; if it is gone, the
    /// destination must carry the recorded hash, and a mismatch throws rather than guessing.
    /// </summary>
    private static bool IsPublished(string stagingFile,string destination,string expectedHash)
    {
        try{_=File.GetAttributes(stagingFile);return false;}
        catch(FileNotFoundException){if(ComputeHash(destination)==expectedHash)return true;throw new IOException(ResourceStrings.bm());}
    }

    /// <summary>
    /// Same gate, lock and recovery as the journaled overload, but the action runs without writing
    /// an intent.
    /// </summary>
    public async Task<TrialStatus> RunExportAsync(Func<CancellationToken,Task<TrialStatus>> action,CancellationToken token)
    {
        await gate.WaitAsync(token).ConfigureAwait(false);
        try
        {
            using FileStream lockStream=OpenLock();
            await RecoverAsync(token).ConfigureAwait(false);
            return await action(token).ConfigureAwait(false);
        }
        finally{gate.Release();}
    }

    public async Task<TrialStatus> RunExportAsync(Func<string,CancellationToken,Task> export,CancellationToken token)
    {
        await gate.WaitAsync(token).ConfigureAwait(false);
        try
        {
            using FileStream lockStream=OpenLock();
            await RecoverAsync(token).ConfigureAwait(false);
            string intentId=Guid.NewGuid().ToString(ResourceStrings.CU());
            WriteJournal(intentId,ResourceStrings.bn(),ResourceStrings.bO(),ResourceStrings.bO(),ResourceStrings.bO());
            PublicationJournal? previous=current.Value;
            current.Value=this;
            currentIntentId=intentId;
            published=false;
            try
            {
                try
                {
                    // A rejected status throws before anything is exported.
                    TrialStatus status=await recordConsumption(ResourceStrings.cR(),intentId,token).ConfigureAwait(false);
                    if(!status.CanExport)
                        throw new LicenseRejectedException(ResourceStrings.cr());
                    await export(intentId,token).ConfigureAwait(false);
                    // The export must have published through PublishFile in this flow.
                    if(!published)
                        throw new IOException(ResourceStrings.cS());
                    try
                    {
                        WriteJournal(intentId,ResourceStrings.bo(),ResourceStrings.bO(),ResourceStrings.bO(),ResourceStrings.bO());
                        return await CommitAsync(intentId).ConfigureAwait(false);
                    }
                    catch(Exception ex)when(ex is IOException or UnauthorizedAccessException or LicenseProviderException or OperationCanceledException)
                    {
                        // Commit failed after publishing, so the status is derived locally and the
                        // journal stays for recovery: 1 prior export with limit 3 gives 2 exports,
                        // 1 remaining, still allowed.
                        int exports=status.SuccessfulValidatedExports+1;
                        return new TrialStatus(exports,status.Limit,status.Limit-exports,exports<status.Limit,false);
                    }
                }
                catch
                {
                    // Any other failure is settled at once without cancellation; recovery errors
                    // are swallowed so the original exception propagates.
                    try{await RecoverAsync(CancellationToken.None).ConfigureAwait(false);}
                    catch(Exception ex)when(ex is IOException or UnauthorizedAccessException or LicenseProviderException or OperationCanceledException){}
                    throw;
                }
            }
            finally
            {
                current.Value=previous;
                currentIntentId=null;
            }
        }
        finally{gate.Release();}
    }
}
