namespace App.Updates;

/// <summary>
/// The update feed: its channel, base address and the pinned public key its manifests are signed
/// with. Read from the program's settings (runtimeconfig "LANLARIO.UpdateFeed",
/// "LANLARIO.UpdateChannel", "LANLARIO.UpdateKeyFile").
/// </summary>
internal sealed record UpdateConfig(string Channel, Uri Base, string PinnedPublicKeyPem)
{
    /// <summary>Prefix of every signed preimage, so a signature made for anything else never verifies.</summary>
    internal const string SigningContext = "LANLARIO-update-manifest-v1:";

    /// <summary>Null when a setting is missing or the key file can't be read.</summary>
    internal static UpdateConfig? Load()
    {
        if (AppContext.GetData("LANLARIO.UpdateFeed") is not string feed || AppContext.GetData("LANLARIO.UpdateChannel") is not string channel
            || AppContext.GetData("LANLARIO.UpdateKeyFile") is not string keyFile || !File.Exists(keyFile)
            || !Uri.TryCreate(feed.EndsWith('/') ? feed : feed + "/", UriKind.Absolute, out var baseUri))
            return null;
        return new UpdateConfig(channel, baseUri, File.ReadAllText(keyFile));
    }
}
