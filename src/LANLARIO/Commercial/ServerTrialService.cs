/*
 * Runs a server-backed trial of three validated exports. Every status reply from the license
 * authority passes through ParseStatus, which checks the reply and caches whether the user is
 * registered. Status checks and exports run through a PublicationJournal. The journal is also
 * given a callback that posts a suffix and code to the authority and parses the reply.
 * SaveWithPermit lets one export request a worker permit tied to the journal's session id.
 */
using System.Net.Http.Json;
using System.Text.Json;
using LicenseRecords;

namespace LANLARIO.Commercial;

public sealed class ServerTrialService : ITrialService {
  readonly SignedLicenseAuthority licenseAuthority;
  readonly PublicationJournal journal;
  /// <summary>
  /// False until ParseStatus reads a registered flag, so RequiresRegistration reports true before
  /// any status reply has been parsed.
  /// </summary>
  bool isRegistered;

  public ServerTrialService(SignedLicenseAuthority authority, string? journalPath = null) {
    licenseAuthority = authority;
    // Without an explicit path, the journal file sits under the local application-data folder.
    journal = new PublicationJournal(journalPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ResourceStrings.cL(), ResourceStrings.cl(), ResourceStrings.cM()), async (suffix, code, token) => {
      var response = await licenseAuthority.SendAsync($"{ResourceStrings.Dp()}{suffix}", ResourceStrings.bO(), ResourceStrings.bO(), token, ResourceStrings.bO(), ResourceStrings.bO(), null, null, code).ConfigureAwait(false); return ParseStatus(response);
    });
  }

  public bool RequiresRegistration => !isRegistered;

  public async Task RequestCodeAsync(string email, CancellationToken token = default) => _ = await licenseAuthority.SendAsync(ResourceStrings.Dl(), ResourceStrings.bO(), ResourceStrings.bO(), token, email, ResourceStrings.bO(), null, null, null).ConfigureAwait(false);
  /// <summary>
  /// The parsed status is discarded, but parsing still validates the reply and updates
  /// isRegistered.
  /// </summary>
  public async Task RegisterAsync(string email, string code, CancellationToken token = default) => ParseStatus(await licenseAuthority.SendAsync(ResourceStrings.DL(), ResourceStrings.bO(), ResourceStrings.bO(), token, email, code, null, null, null).ConfigureAwait(false));

  public async Task<TrialStatus> GetStatusAsync(CancellationToken cancellationToken = default) => await journal.RunExportAsync(ResolveStatusAsync, cancellationToken).ConfigureAwait(false);
  /// <summary>
  /// Always throws, so exports must be counted through SaveValidatedExportAsync or SaveWithPermit.
  /// </summary>
  public Task<TrialStatus> RecordSuccessfulValidatedExportAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException(ResourceStrings.cm());
  public async Task<TrialStatus> SaveValidatedExportAsync(Func<CancellationToken, Task> save, CancellationToken cancellationToken = default) {
    ArgumentNullException.ThrowIfNull(save, ResourceStrings.Ca()); return await journal.RunExportAsync((_, token) => save(token), cancellationToken).ConfigureAwait(false);
  }

  internal Task<TrialStatus> SaveWithPermit(Func<WorkerPermitIssuer, CancellationToken, Task> save, CancellationToken cancellationToken) => journal.RunExportAsync(async (sessionId, token) => {
    // claimed guards the permit request: Interlocked.Exchange lets the first call through and
    // makes any later call throw. After save finishes, a flag still at zero throws, so each save
    // must request exactly one permit.
    var claimed = 0; async Task<JsonElement> SendPermitRequestAsync(string email, string code, CancellationToken requestToken) {
      if (Interlocked.Exchange(ref claimed, 1) != 0) throw new InvalidOperationException(ResourceStrings.Do());
      var response = await licenseAuthority.SendAsync(ResourceStrings.DP(), ResourceStrings.bO(), ResourceStrings.bO(), requestToken, ResourceStrings.bO(), ResourceStrings.bO(), email, code, sessionId).ConfigureAwait(false);
      return response.GetProperty(ResourceStrings.bz());
    }
    await save(new WorkerPermitIssuer(SendPermitRequestAsync), token).ConfigureAwait(false); if (claimed != 1) throw new InvalidOperationException(ResourceStrings.Cb());
  }, cancellationToken);
  internal TrialStatus ParseStatus(JsonElement status) {
    var used = status.GetProperty(ResourceStrings.cN()).GetInt32();
    // Rejects replies whose limit field is not 3 or whose used count lies outside 0 to 3.
    if (status.GetProperty(ResourceStrings.cn()).GetInt32() != 3 || used is < 0 or > 3) throw new LicenseRejectedException(ResourceStrings.cO());
    isRegistered = status.GetProperty(ResourceStrings.co()).GetBoolean();
    // Remaining is 3 minus used, so used 2 gives 1. The fourth value is true only while the user
    // is registered and used is below 3.
    return new TrialStatus(used, 3, 3 - used, isRegistered && used < 3, false);
  }

  async Task<TrialStatus> ResolveStatusAsync(CancellationToken token) {
    var response = await licenseAuthority.SendAsync(ResourceStrings.Dk(), ResourceStrings.bO(), ResourceStrings.bO(), token, ResourceStrings.bO(), ResourceStrings.bO(), null, null, null).ConfigureAwait(false);
    return ParseStatus(response);
  }
}
