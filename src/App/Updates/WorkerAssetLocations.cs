namespace App.Updates;

/// <summary>
/// Where the page renderer finds its decoder and names its files. DecoderExe is a setting
/// (runtimeconfig "LANLARIO.DecoderExe"); an absolute path replaces the payload folder.
/// </summary>
internal static class WorkerAssetLocations
{
    internal static string DecoderExe => AppContext.GetData("LANLARIO.DecoderExe") as string ?? "decoder";
    internal const string BinaryImage = "source.pdf";
    // The python workers the composition root starts (runtimeconfig settings; stubs/ on this machine).
    internal static string Python => AppContext.GetData("LANLARIO.Python") as string ?? "python3";
    internal static string OcrWorker => AppContext.GetData("LANLARIO.OcrWorker") as string ?? "ocr_worker.py";
    internal static string OcrModels => AppContext.GetData("LANLARIO.OcrModels") as string ?? "models";
    internal static string MappingWorker => AppContext.GetData("LANLARIO.MappingWorker") as string ?? "mapping_worker.py";
    internal const string DecodedOutput = "page.png";
}

/// <summary>Folder names of the runtime payload and of the renderer's temporary files.</summary>
internal static class AppRuntimePaths
{
    internal const string ExtractedDirectory = "extracted";
    internal const string TempRootName = "LANLARIO";
    internal const string BinaryDecodeTempSubdirectory = "decode";
}

/// <summary>The payload folder beside the program.</summary>
internal static class ArtifactsPolicy
{
    internal const string PayloadPath = "payload";
}

/// <summary>Literals the program passes to its workers.</summary>
internal static class AppIdentityLiterals
{
    /// <summary>Guid format of work-folder names: 32 digits.</summary>
    internal const string Format = "N";
    /// <summary>First argument of the page renderer worker.</summary>
    internal const string WorkerBinaryDecodeArgument = "--binary-decode";
}

/// <summary>Error messages of the page renderer. Their table is not in the repository.</summary>
internal static class WorkerErrorMessages
{
    internal static string DecoderNotInstalled => nameof(DecoderNotInstalled);
    internal static string BinaryDecodeFailed => nameof(BinaryDecodeFailed);
}

internal static class GuiWorkerErrorMessages
{
    internal static string ProcessStartFailed => nameof(ProcessStartFailed);
}
