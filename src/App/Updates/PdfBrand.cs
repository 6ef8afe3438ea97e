namespace App.Updates;

/// <summary>The product's identity in its update feed.</summary>
internal static class PdfBrand
{
    /// <summary>Velopack package id: the feed's assets and the installed app carry it.</summary>
    internal const string AppInstanceId = "LANLARIO";

    /// <summary>Messages of the signed update source. Their table is not in the repository.</summary>
    internal static class CommercialMessages
    {
        internal static string ManifestGenerationRegressed => nameof(ManifestGenerationRegressed);
        internal static string ExactVerifiedAssetRequired => nameof(ExactVerifiedAssetRequired);
        internal static string SignedAssetSha256Mismatch => nameof(SignedAssetSha256Mismatch);
    }
}
