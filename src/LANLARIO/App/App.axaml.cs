using App.Updates;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using LANLARIO.Application;
using LANLARIO.Commercial;
using LANLARIO.Extraction;
using LANLARIO.Ocr;
using LANLARIO.Pdf;
using LANLARIO.Validation;
using Localization;

namespace LANLARIO.App;

/// <summary>
/// The Avalonia application and the program's composition root: it builds the coordinator, the
/// commercial services and the profile store, and opens the main window with them.
/// </summary>
public partial class App : Avalonia.Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
        // The window's style class names are hidden strings, so their styles are added here.
        Styles.Add(new Style(x => x.Class(Messages.ErrorClass())) { Setters = { new Setter(TemplatedControl.BorderBrushProperty, Brushes.Red) } });
        Styles.Add(new Style(x => x.Class(Messages.HighlightClass())) { Setters = { new Setter(TemplatedControl.BorderBrushProperty, Brushes.Orange) } });
        Styles.Add(new Style(x => x.Class(Messages.SelectedClass())) { Setters = { new Setter(TemplatedControl.FontWeightProperty, FontWeight.Bold) } });
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var window = CreateMainWindow();
            desktop.MainWindow = window;
            StartupTimingReporter.MarkReportStart();
            window.Opened += (_, _) => StartupTimingReporter.PostReport();
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>Builds the coordinator with its analyzer, extractor, validator, OCR engine and profile store, and the window.</summary>
    internal static MainWindow CreateMainWindow()
    {
        var profiles = new LocalMappingProfileStore(Path.Combine(AppDataDirectory, "profiles"));
        var coordinator = new InvoiceProcessingCoordinator(
            new PdfPigAnalyzer(),
            new SourceGroundedInvoiceExtractor(new LocalMappingWorkerClient(WorkerAssetLocations.Python, WorkerAssetLocations.MappingWorker), new RuleBasedInvoiceExtractor()),
            new InvoiceBusinessValidator(),
            new PaddleOcrWorkerClient(WorkerAssetLocations.Python, WorkerAssetLocations.OcrWorker, WorkerAssetLocations.OcrModels, WorkerAssetLocations.OcrModels),
            profiles);
        return new MainWindow(coordinator, CreateCommercialAccess(), new Uri("https://shop.example/pages/premium.html#account"), profiles);
    }

    private static string AppDataDirectory =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), PdfBrand.AppInstanceId);

    /// <summary>
    /// Online activation is configured only where the setting LANLARIO.LicenceServer names a
    /// server; the trial counts locally; an offline licence needs the release's public key.
    /// </summary>
    private static CommercialAccessService CreateCommercialAccess()
    {
        var identity = new InstallationIdentityStore(Path.Combine(AppDataDirectory, "installation-id"));
        var server = AppContext.GetData("LANLARIO.LicenceServer") as string;
        var manager = server is null ? null : new LicenseManager(
            new LemonSqueezyLicenseProvider(new HttpClient { BaseAddress = new Uri(server) }, 1, new Dictionary<long, LicenseVariant>()),
            new DpapiLicenseStore(Path.Combine(AppDataDirectory, "license.bin")),
            LicensePolicyOptions.RecommendedDefaults);
        var trial = new TrialService(
            new DpapiTrialUsageStore(Path.Combine(AppDataDirectory, "trial.bin")),
            TrialPolicy.ApplyTrialPolicy(TrialPolicyOptions.RecommendedDefaults));
        OfflineLicenseFileStore? offline = null;
        try
        {
            offline = new OfflineLicenseFileStore(Path.Combine(AppDataDirectory, "offline-license"), identity, new OfflinePublicLicenseVerifier(SignedLicenseAuthority.InstalledPublicKey()));
        }
        catch (InvalidDataException)
        {
            // A build from source has no pinned public key: offline activation stays off.
        }

        return new CommercialAccessService(manager!, trial, identity, offline);
    }
}
