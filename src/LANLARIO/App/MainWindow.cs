/*
 * Hosts the invoice review screen: row collections bound to list controls mirror an invoice held
 * in the ReviewWorkspace record, which handlers replace with `with` copies rather than mutating.
 * The add, move and remove handlers first get a new invoice from InvoiceReviewEditor, store it in
 * the workspace, and then apply the same change to the matching row collection so that both keep
 * the same order. Line edits renumber the rows and discard earlier validation results. Validation
 * clears highlights, runs the checks, and keeps a snapshot of the form values and status text when
 * the checks fail.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using LANLARIO.Application;
using LANLARIO.Commercial;
using LANLARIO.Contracts;
using LANLARIO.Domain;
using App.Updates;
using Localization;

namespace LANLARIO.App;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Returns new invoice values for add, move and remove; every result is written back into
    /// ReviewWorkspace by the caller.
    /// </summary>
    private readonly InvoiceReviewEditor reviewEditor = new InvoiceReviewEditor();
    /// <summary>
    /// Bound to InvoiceLinesList; its order and DisplayNumber values are kept in step with the
    /// invoice lines by the line handlers.
    /// </summary>
    private readonly ObservableCollection<InvoiceLineReviewRow> invoiceLineRows = new ObservableCollection<InvoiceLineReviewRow>();
    private readonly ObservableCollection<TaxExemptionReviewRow> taxExemptionRows = new ObservableCollection<TaxExemptionReviewRow>();
    private readonly ObservableCollection<PrecedingInvoiceReviewRow> precedingInvoiceRows = new ObservableCollection<PrecedingInvoiceReviewRow>();
    private readonly ObservableCollection<InvoiceAdjustmentReviewRow> adjustmentRows = new ObservableCollection<InvoiceAdjustmentReviewRow>();
    /// <summary>
    /// Not readonly, unlike the collections, so it can be reassigned after construction.
    /// </summary>
    private Action<ProcessStartInfo> processStartHandler = DelegateCache.Instance.StartProcess;
    private readonly ObservableCollection<ReviewSession> openDocuments = new ObservableCollection<ReviewSession>();
    private Func<string, byte[], Task<DocumentResult>> documentReader = DelegateCache.Instance.LoadDocumentAsync;
    private string activeTabTag = Messages.InitialStatus();
    private Func<Uri, bool> purchaseUriValidator = DelegateCache.Instance.OpenUriInBrowser;
    private IReadOnlyList<LocalMappingProfile> mappingProfiles = Array.Empty<LocalMappingProfile>();
    private TimeSpan operationTimeout = TimeSpan.FromSeconds(20);
    private readonly ObservableCollection<ReceivedPaymentReviewRow> receivedPaymentRows = new ObservableCollection<ReceivedPaymentReviewRow>();
    private readonly ObservableCollection<SupportingDocumentReviewRow> supportingDocumentRows = new ObservableCollection<SupportingDocumentReviewRow>();
    private bool isAutoValidationEnabled = true;
    private Func<byte[], int, CancellationToken, Task<DocumentAnalysisResult>> pageRenderFunc = PageRenderer.RenderPageAsync;
    private readonly List<(Control, string)> pendingTooltips = new List<(Control, string)>();
    /// <summary>
    /// Entries live only while their DocumentAnalysis key is reachable; GetOrCreateValue adds an
    /// empty dictionary on first access.
    /// </summary>
    private readonly ConditionalWeakTable<DocumentAnalysis, Dictionary<string, string>> analysisFieldCache = new ConditionalWeakTable<DocumentAnalysis, Dictionary<string, string>>();
    private ControlEntry[] tourSteps = Array.Empty<ControlEntry>();

    /// <summary>
    /// Leaves Coordinator and CommercialAccess null and skips the update service, the Closed
    /// handler and the purchase and offline button visibility settings.
    /// </summary>
    public MainWindow()
    {
        Coordinator = null;
        CommercialAccess = null;
        InitializeComponent();
        Title = Messages.WindowTitlePrefix() + GetAppVersion() + Messages.WindowTitleSuffix();
        InvoiceLinesList.ItemsSource = invoiceLineRows;
        ReviewItemsControl.ItemsSource = taxExemptionRows;
        ExemptionReasonBox.ItemsSource = PaymentMeansChoices;
        DocumentTypeBox.ItemsSource = InvoiceTypeChoices;
        PrecedingInvoicesList.ItemsSource = precedingInvoiceRows;
        AdjustmentsList.ItemsSource = adjustmentRows;
        BindCollections();
        NoOp();
        HookInputEvents();
        WireUpEvents();
        HookClosedEvent();
        WireEventHandlers();
    }

    /// <summary>
    /// Throws ArgumentNullException for a null coordinator or commercial service; purchaseUri and
    /// profiles may be null.
    /// </summary>
    public MainWindow(InvoiceProcessingCoordinator coordinator, CommercialAccessService commercial, Uri? purchaseUri, LocalMappingProfileStore? profiles = null)
    {
        Coordinator = coordinator ?? throw new ArgumentNullException(nameof(coordinator));
        CommercialAccess = commercial ?? throw new ArgumentNullException(nameof(commercial));
        DocumentUri = purchaseUri;
        MappingProfileStore = profiles;
        InitializeComponent();
        Title = Messages.WindowTitlePrefix() + GetAppVersion() + Messages.WindowTitleSuffix();
        InvoiceLinesList.ItemsSource = invoiceLineRows;
        ReviewItemsControl.ItemsSource = taxExemptionRows;
        ExemptionReasonBox.ItemsSource = PaymentMeansChoices;
        DocumentTypeBox.ItemsSource = InvoiceTypeChoices;
        PrecedingInvoicesList.ItemsSource = precedingInvoiceRows;
        AdjustmentsList.ItemsSource = adjustmentRows;
        BindCollections();
        NoOp();
        HookInputEvents();
        WireUpEvents();
        HookClosedEvent();
        WireEventHandlers();
        UpdateService = AppUpdater.TryLoad();
        Closed += CancelAndDispose;
        // The purchase button only shows when a URI was given, which matches the null check in
        // OpenPurchasePage.
        DenaryButtonSecond.IsVisible = purchaseUri is not null;
        DenaryButtonSeventh.IsVisible = commercial.OfflineActivationConfigured;
        DenaryButtonEighth.IsVisible = commercial.OfflineActivationConfigured;
    }

    private void OpenPurchasePage(object? _, RoutedEventArgs a)
    {
        // Does nothing when no purchase URI was supplied.
        if (DocumentUri is not null) OpenUri(DocumentUri);
    }

    private void OnAddLineClicked(object? _, RoutedEventArgs a)
    {
        if (ReviewWorkspace is null)
        {
            ReferenceLabel.Text = Messages.SelectDocumentFirst();
            return;
        }
        // AddEmptyLine returns a new invoice, and the row links to it through the last line's
        // number, e.g. with three rows the new row gets DisplayNumber 4, computed before Add.
        var invoice = reviewEditor.AddEmptyLine(ReviewWorkspace.Invoice);
        ReviewWorkspace = ReviewWorkspace with { Invoice = invoice };
        invoiceLineRows.Add(new InvoiceLineReviewRow
        {
            DisplayNumber = invoiceLineRows.Count + 1,
            LineNumber = invoice.Lines[^1].LineNumber
        });
        SelectTab(Messages.LineItemsTab());
        ScrollRowIntoView(invoiceLineRows[^1]);
        ReferenceLabel.Text = Messages.LineAdded();
    }

    private void ScrollRowIntoView(InvoiceLineReviewRow row)
    {
        var focuser = new LineFieldFocuser { owner = this, row = row };
        // Posting at Loaded priority runs the focus after this handler returns and pending layout
        // work finishes, so the new row's controls exist.
        Dispatcher.UIThread.Post(focuser.FocusFirstField, DispatcherPriority.Loaded);
    }

    private void OnMoveLineClicked(object? sender, RoutedEventArgs _)
    {
        if (ReviewWorkspace is null || sender is not Button { DataContext: InvoiceLineReviewRow row } button)
            return;
        var from = invoiceLineRows.IndexOf(row);
        // A Tag equal to MoveUpTag gives -1; any other Tag, including null, moves the line down.
        var delta = button.Tag as string == Messages.MoveUpTag() ? -1 : 1;
        // Out-of-range moves leave everything unchanged, e.g. moving up from index 0 gives -1, and
        // moving down from the last row gives Count.
        if (from + delta < 0 || from + delta >= invoiceLineRows.Count)
            return;
        // The invoice is changed by line number while the rows move by index; after both steps
        // they share the same order.
        ReviewWorkspace = ReviewWorkspace with { Invoice = reviewEditor.MoveLine(ReviewWorkspace.Invoice, row.LineNumber, delta) };
        invoiceLineRows.Move(from, from + delta);
        RenumberLines();
        ScrollRowIntoView(row);
    }

    private void RenumberLines()
    {
        // DisplayNumber is the 1-based position in the list, not the invoice LineNumber.
        for (var index = 0; index < invoiceLineRows.Count; index++)
        {
            invoiceLineRows[index].DisplayNumber = index + 1;
        }
        // Any structural edit invalidates earlier validation, so highlights are cleared and
        // validationIssues is reset.
        ClearErrorHighlights();
        validationIssues = null;
        ReferenceLabel.Text = Messages.ReviewChanged();
    }

    private void OnRemoveLineClicked(object? sender, RoutedEventArgs _)
    {
        if (ReviewWorkspace is null || sender is not Button { DataContext: InvoiceLineReviewRow row })
            return;
        var matcher = new LinePrefixMatcher { line = row };
        ReviewWorkspace = ReviewWorkspace with { Invoice = reviewEditor.RemoveLine(ReviewWorkspace.Invoice, row.LineNumber) };
        // Uses the analysis of the current document and creates an empty dictionary if it has
        // none.
        var values = analysisFieldCache.GetOrCreateValue(ReviewWorkspace.Document);
        // ToArray snapshots the matching keys first, because removing from a Dictionary while
        // enumerating its Keys throws.
        foreach (var key in values.Keys.Where(matcher.StartsWithLinePrefix).ToArray())
            values.Remove(key);
        invoiceLineRows.Remove(row);
        // Closes the gap, e.g. removing the second of three rows makes the third display 2.
        RenumberLines();
        ReferenceLabel.Text = Messages.LineRemoved();
    }

    private void OnAddPrecedingInvoiceClicked(object? _, RoutedEventArgs a)
    {
        if (ReviewWorkspace is null)
        {
            ReferenceLabel.Text = Messages.SelectDocumentFirst();
            return;
        }
        // Only adds an empty row to the collection; the workspace invoice is not changed here.
        precedingInvoiceRows.Add(new PrecedingInvoiceReviewRow());
        SelectTab(Messages.AdditionalDetailsTab());
    }

    private void OnRemovePrecedingInvoiceClicked(object? sender, RoutedEventArgs _)
    {
        // Has no workspace check and only touches the row collection.
        if (sender is Button { DataContext: PrecedingInvoiceReviewRow row })
            precedingInvoiceRows.Remove(row);
    }

    private void OnAddAdjustmentClicked(object? _, RoutedEventArgs a)
    {
        if (ReviewWorkspace is null)
        {
            ReferenceLabel.Text = Messages.SelectDocumentFirst();
            return;
        }
        adjustmentRows.Add(new InvoiceAdjustmentReviewRow());
        SelectTab(Messages.AdditionalDetailsTab());
    }

    private void OnRemoveAdjustmentClicked(object? sender, RoutedEventArgs _)
    {
        if (sender is Button { DataContext: InvoiceAdjustmentReviewRow row })
            adjustmentRows.Remove(row);
    }

    private void OnClearAdjustmentsClicked(object? _, RoutedEventArgs a)
    {
        // Returns silently, unlike the add handlers, which show a message.
        if (ReviewWorkspace is null)
            return;
        adjustmentRows.Clear();
        // Clears both the rows and the invoice adjustments; the allowance and charge totals become
        // Missing with a reason rather than zero.
        ReviewWorkspace = ReviewWorkspace with
        {
            Invoice = ReviewWorkspace.Invoice with
            {
                Adjustments = Array.Empty<InvoiceAdjustment>(),
                Totals = ReviewWorkspace.Invoice.Totals with
                {
                    AllowanceTotal = Detected.Missing<decimal>(Messages.AllowancesRemovedReason()),
                    ChargeTotal = Detected.Missing<decimal>(Messages.ChargesRemovedReason())
                }
            }
        };
        AdjustmentNoticeText.Text = Messages.AdjustmentsCleared();
    }

    private void OnValidationRequested(object? _, RoutedEventArgs a)
    {
        // Requests made while IsBusy are ignored.
        if (!IsBusy)
            ValidateForm();
    }

    private bool ValidateForm()
    {
        ClearErrorHighlights();
        var valid = RunValidation(null);
        // On failure this keeps the form values and the status label text as it stands after
        // RunValidation; on success both are reset to null.
        FailedFormValues = valid ? null : CollectFormValues();
        FailedStatusText = valid ? null : ReferenceLabel.Text;
        return valid;
    }
}
