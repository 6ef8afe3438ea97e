using LicenseRecords;

namespace LANLARIO.Commercial;

/// <summary>
/// Small helper for callers that stage the output file before committing it.
/// </summary>
public static class TrialFilePublication
{
    /// <summary>
    /// Moves a staged output over the destination.
    /// </summary>
    public static void Move(string stagingFile, string destination)
        => PublicationJournal.PublishFile(stagingFile, destination);

    /// <summary>True when a staging file and durable trial consumption need recovery.</summary>
    public static bool NeedsRecovery(string stagingFile)
        => PublicationJournal.NeedsRecovery(stagingFile);
}
