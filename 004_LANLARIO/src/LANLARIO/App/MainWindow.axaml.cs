using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using App.Updates;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;
using LANLARIO.Application;
using LANLARIO.Commercial;
using LANLARIO.Contracts;
using LANLARIO.Domain;

namespace LANLARIO.App;

public sealed partial class MainWindow : Window
{
    private readonly InvoiceProcessingCoordinator Coordinator;
    private readonly CommercialAccessService CommercialAccess;
    private readonly Uri DocumentUri = new("https://shop.example/pages/premium.html#account");
    private ReviewWorkspace? ReviewWorkspace;
    private byte[]? PdfBytes;
    private IReadOnlyDictionary<string, string>? Translations;
    /// <summary>
    /// The `new` modifier hides the inherited Avalonia member of the same name. Access through a
    /// `Window` or base-typed reference reaches the base member, not this field.
    /// </summary>
    private new IReadOnlyDictionary<string, string>? Resources;
    private string SourcePath = "DE";
    private bool IsBusy;
    private string? StatusText;
    private string? ErrorText;
    internal const int MaxPreviewPages = 50;
    /// <summary>
    /// Caps the accepted file size at 256 × 1024 × 1024 = 268,435,456 bytes. The `L` suffix keeps
    /// the product a `long`.
    /// </summary>
    internal const long MaxFileSizeBytes = 256L * 1024 * 1024;
    private ReviewSession? RenderState;
    /// <summary>
    /// This also hides the inherited member, so base-typed code never sees this flag.
    /// </summary>
    private new bool IsLoaded;
    private bool IsDirty;
    private Func<Stream, Task<ReviewWorkspace>>? OpenWorkspaceFunc;
    private readonly LocalMappingProfileStore MappingProfileStore;
    private string? ProfileName;
    private CancellationTokenSource? AnalysisCancellation;
    private Func<DocumentAnalysis, Invoice, LocalMappingProfile, CancellationToken, Task<AutomaticLearningResult>>? LearnFromInvoiceFunc;
    private const string OriginalComparisonConfirmedText = "Originalvergleich für diese Rechnung bestätigt.";
    private ReviewSnapshot2? ComparisonState;
    private bool IsComparisonConfirmed;
    private Func<Invoice, string, CancellationToken, Task<Invoice>>? ApplyCorrectionFunc;
    private CancellationTokenSource? UpdateCancellation;
    private Bitmap? PreviewBitmap;
    private int CurrentPageIndex;
    private int PageCount;
    private int ZoomLevel;
    /// <summary>
    /// Starts as an empty array rather than null.
    /// </summary>
    private IReadOnlyList<ValidationIssue> validationIssues = Array.Empty<ValidationIssue>();
    private int SelectedIssueIndex;
    private bool IsUpdateCheckRunning;
    private IUpdateService? ExtractionModel;
    private UpdateCheckResult? ExportOptions;
    private bool ShowOverlay;
    /// <summary>
    /// This hides the inherited member as well.
    /// </summary>
    private new bool IsInitialized;
    private CancellationTokenSource? cancellationSource;
    private const string CheckForUpdatesText = "Nach Updates suchen …";
    /// <summary>
    /// Static, so one value is shared by every window instance.
    /// </summary>
    private static Action<object>? UiDispatchAction;
}
