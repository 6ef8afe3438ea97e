namespace App.Updates;

/// <summary>
/// Atualização da aplicação.
/// </summary>
internal interface IUpdateService
{
    bool IsInstalled { get; }
    /// <summary>
    /// Callers must handle a null check result.
    /// </summary>
    Task<UpdateCheckResult?> CheckAsync();
    Task DownloadAsync(Action<int> progress, CancellationToken token);
    /// <summary>Substitui o exe e reinicia.</summary>
    void ApplyAndRestart();
}
