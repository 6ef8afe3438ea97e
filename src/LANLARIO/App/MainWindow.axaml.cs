/*
 * Holds the main window's shared state: its services, the open document and its review data, busy
 * and update flags, import limits, and cancellation sources for analysis, preview and download.
 * The export, import and download handlers in the other partial files read and set these fields.
 * Each of those handlers checks IsBusy first, sets it while it runs and clears it in its finally
 * block, so only one of them runs at a time. The closing block of expression-bodied properties
 * gives the review code stable names for controls declared in the window markup. Several of those
 * names resolve to the same control.
 */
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
    /// <summary>
    /// Used for the entitlement check before an export, for saving both kinds of export, and for
    /// the license status shown afterwards. Callers catch a failed status query, so it never
    /// replaces the export's own message.
    /// </summary>
    private readonly CommercialAccessService CommercialAccess;
    private readonly Uri DocumentUri = new("https://shop.example/pages/premium.html#account");
    /// <summary>
    /// Null means no document is open. CreateAsync and ConvertFile_Click then show a message and
    /// return. Its BusinessIssues entries with Error severity block both exports before any file
    /// picker opens.
    /// </summary>
    private ReviewWorkspace? ReviewWorkspace;
    /// <summary>
    /// ConvertFile_Click needs both this and ReviewWorkspace to be non-null. The XML export in
    /// CreateAsync checks only the workspace.
    /// </summary>
    private byte[]? PdfBytes;
    private IReadOnlyDictionary<string, string>? ReviewedFormValues;
    /// <summary>
    /// The `new` modifier hides the inherited Avalonia member of the same name. Access through a
    /// `Window` or base-typed reference reaches the base member, not this field.
    /// </summary>
    private IReadOnlyDictionary<string, string>? FailedFormValues;
    private string FailedStatusText = "DE";
    /// <summary>
    /// Checked and set without awaiting in between, so a second click that arrives while an
    /// operation is awaiting returns at once instead of starting an overlapping run.
    /// </summary>
    private bool IsBusy;
    private string? SavedFilePath;
    private string? DiagnosticsText;
    /// <summary>
    /// The whole drop is rejected when the open count plus the dropped count exceeds this value.
    /// For example, 48 open plus 3 dropped is 51 and is refused, while 48 plus 2 is 50 and is
    /// accepted.
    /// </summary>
    internal const int MaxOpenDocuments = 50;
    /// <summary>
    /// Caps the accepted file size at 256 × 1024 × 1024 = 268,435,456 bytes. The `L` suffix keeps
    /// the product a `long`.
    /// </summary>
    internal const long MaxFileSizeBytes = 256L * 1024 * 1024;
    private ReviewSession? CurrentSession;
    /// <summary>
    /// This also hides the inherited member, so base-typed code never sees this flag.
    /// </summary>
    private bool IsSyncingSessionSelection;
    /// <summary>
    /// Read only at the head of each loop pass, so a file already being read or analysed finishes
    /// loading before the import stops.
    /// </summary>
    private bool ImportCancelRequested;
    private Func<Stream, Task<ReviewWorkspace>>? OpenWorkspaceFunc;
    private readonly LocalMappingProfileStore MappingProfileStore;
    private string? ShownDocumentSha256;
    private CancellationTokenSource? AnalysisCancellation;
    private Func<DocumentAnalysis, Invoice, LocalMappingProfile, CancellationToken, Task<AutomaticLearningResult>>? LearnFromInvoiceFunc;
    private const string OriginalComparisonConfirmedText = "Originalvergleich für diese Rechnung bestätigt.";
    private ReviewSnapshot2? ComparisonState;
    private bool IsSettingConfirmation;
    private Func<Invoice, string, CancellationToken, Task<Invoice>>? ApplyCorrectionFunc;
    private CancellationTokenSource? PreviewRenderCancellation;
    private Bitmap? PreviewBitmap;
    private int CurrentPageIndex;
    private int PageCount;
    private int IssueStepIndex;
    /// <summary>
    /// Starts as an empty array rather than null.
    /// </summary>
    private IReadOnlyList<ValidationIssue> validationIssues = Array.Empty<ValidationIssue>();
    private int TourStepIndex;
    private bool IsUpdateCheckRunning;
    /// <summary>
    /// DownloadUpdateAsync does nothing while this or AvailableUpdate is null.
    /// </summary>
    private IUpdateService? UpdateService;
    private UpdateCheckResult? AvailableUpdate;
    /// <summary>
    /// Set and cleared together with IsBusy by DownloadUpdateAsync, so a running download also
    /// blocks exports and imports, because those check IsBusy.
    /// </summary>
    private bool IsUpdateOperationRunning;
    /// <summary>
    /// This hides the inherited member as well.
    /// </summary>
    private bool IsUpdateDownloaded;
    /// <summary>
    /// Its token is passed to UpdateService.DownloadAsync. An OperationCanceledException from that
    /// call shows the cancel message rather than the failure message.
    /// </summary>
    private CancellationTokenSource? cancellationSource;
    private const string CheckForUpdatesText = "Nach Updates suchen …";
    /// <summary>
    /// Static, so one value is shared by every window instance.
    /// </summary>
    private static Action<object>? UiDispatchAction;

    // One control per review field: PopulateReview writes and CollectFormValues reads these
    // names, and each pair denotes the same control of MainWindow.axaml.
    private TextBox ProjectNameText => OriginatorDocumentReferenceTextBox;
    private TextBox SellerNameText => SellerNameBox;
    /// <summary>
    /// Both names return SellerNameBox, so text written through one is what the other reads.
    /// Changing one of them to point at another control splits the two fields.
    /// </summary>
    private TextBox SellerLegalEntityDescriptionTextBox => SellerNameBox;
    private TextBox SellerStreetText => SellerStreetBox;
    private TextBox SellerPostalAddressTextBox => SellerStreetBox;
    private CheckBox SellerLargeAddressCheckBox => SellerOrderReferenceToggle;
    private TextBox SellerPostalCodeText => SellerPostalCodeBox;
    private TextBox SellerLegalIdentifierTypeTextBox => SellerPostalCodeBox;
    private TextBox SellerCityText => SellerCityBox;
    private TextBox SellerLegalSeatTextBox => SellerCityBox;
    private TextBox SellerCountryText => SellerCountryBox;
    private TextBox ReceiverTaxRegionalCodeTextBox => SellerCountryBox;
    private TextBox SellerVatIdText => SellerTaxIdentifierBox;
    private TextBox ReceiverTaxRegistrationRoleTextBox => SellerTaxIdentifierBox;
    /// <summary>
    /// Three names share SellerTaxIdentifierBox, and each access returns that same control
    /// instance.
    /// </summary>
    private TextBox PrimaryInputTextBox => SellerTaxIdentifierBox;
    private TextBox SellerTaxNumberText => ReceiverTaxNameTextBox;
    private TextBox SellerLegalRegistrationText => SellerLegalIdentifierTextBox;
    private TextBox SellerAddressText => TransactionTypesTextBox;
    private TextBox SellerAddressSchemeText => OmissionIdentifierTextBox;
    private TextBox SellerContactText => ReceiverContactNameTextBox;
    private TextBox SellerEmailText => ReceiverContactEmailTextBox;
    private TextBox SellerPhoneText => ReceiverContactTelephoneTextBox;
    private TextBox BuyerStreetText => BuyerStreetBox;
    private TextBox ReceiverPostalAddressTextBox => BuyerStreetBox;
    private CheckBox BuyerLargeAddressCheckBox => ReceiverIntermediaryIdentificationToggle;
    private TextBox BuyerPostalCodeText => BuyerPostalCodeBox;
    private TextBox ReceiverTaxPostalAddressTextBox => BuyerPostalCodeBox;
    private TextBox BuyerCityText => BuyerCityBox;
    private TextBox ReceiverLegalSeatTextBox => BuyerCityBox;
    private TextBox BuyerCountryText => BuyerCountryBox;
    private TextBox ReceiverTaxRegisteredInTextBox => BuyerCountryBox;
    private TextBox BuyerVatIdText => BuyerTaxIdentifierBox;
    private TextBox ReceiverTaxCompanyIdTextBox => BuyerTaxIdentifierBox;
    private TextBox SecondaryInputTextBox => BuyerTaxIdentifierBox;
    private TextBox BuyerIdentifierText => ReceiverLegalIdentifierTypeTextBox;
    private TextBox BuyerLegalRegistrationText => ReceiverLegalIdentifierTextBox;
    private TextBox BuyerAddressText => ReceiverElectronicAddressIdentifierTextBox;
    private TextBox BuyerAddressSchemeText => ReceiverElectronicAddressIdentifierTypeTextBox;
    /// <summary>
    /// Property and control names need not match: PaymentIbanText returns PaymentMeansCodeTextBox.
    /// Any change has to follow the pairing written here, not the names.
    /// </summary>
    private TextBox PaymentIbanText => PaymentMeansCodeTextBox;
    private TextBox PaymentMandateText => ContractReferenceIdTextBox;
    private TextBox CreditorIdentifierText => InvoiceTypeTextBox;
    private TextBox PaymentDebtorIbanText => SellerOrderReferenceTextBox;
    private TextBox PaymentBicText => ReceiverLegalEntityRegistrationTypeTextBox;
    private TextBox PaymentAccountText => ReceiverLegalEntityDescriptionTextBox;
    private TextBox PaymentReferenceText => PaymentReferenceBox;
    private TextBox TaxRegimeCodesTextBox => PaymentReferenceBox;
    private TextBox PaymentDueText => PaymentDueDateBox;
    private TextBox ContractReferenceDateTextBox => PaymentDueDateBox;
    private TextBox PaymentTermsText => DeliveryDateTextBox;
    private TextBox TaxExclusiveText => TotalNetAmountTextBox;
    private TextBox TaxAmountText => TotalTaxAmountTextBox;
    private TextBox TaxInclusiveText => TotalGrossAmountTextBox;
    private TextBox PayableAmountText => PayableAmountTextBox;
    private TextBox PrepaidAmountText => ServicePeriodStartTextBox;
    /// <summary>
    /// As with every alias here, the control is looked up on each access. Renaming a control in the
    /// markup breaks only the matching line in this block.
    /// </summary>
    private TextBox RoundingAmountText => ServicePeriodEndTextBox;
}
