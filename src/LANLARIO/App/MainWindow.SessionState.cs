/*
 * Holds the per-document session state of the main window. SubmitReview stores the current
 * session's review state on that session as a ReviewSnapshot: copies of the row collections, form
 * values and labels, plus callbacks that put back field values, banner flags, the active tab and
 * the scroll position. ApplyReviewState loads such a snapshot back into the window. Clearing and
 * removing documents go through ResetWorkspace, and tabs are switched by showing the
 * LineItemsStackPanel child whose Tag matches. Also renders license status, the profile banner,
 * and a modal message overlay that disables MainGrid and MainMenu until it is dismissed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Updates;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.VisualTree;
using LANLARIO.Application;
using LANLARIO.Commercial;
using LANLARIO.Contracts;
using LANLARIO.Domain;
using LANLARIO.EInvoice;
using Messages = Localization.Messages;

namespace LANLARIO.App;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Saves the visible review state into CurrentSession so it can be restored later; callers such
    /// as OnClearClicked run it before wiping the window.
    /// </summary>
    private void SubmitReview()
    {
        // Without both a session and a workspace there is nothing to attach a snapshot to.
        if (CurrentSession is null || ReviewWorkspace is null)
            return;

        // A snapshot that is no longer current is dropped before the new state is captured.
        if (!IsSnapshotCurrent())
            ClearSnapshot();

        // Each callback closes over a value read now, so running them later restores this moment's
        // state even after the controls change.
        var callbacks = new List<Action>();
        // Only controls whose Name ends with the review field suffix are captured, searched across
        // all logical descendants of ContentGrid.
        foreach (var control in ContentGrid.GetLogicalDescendants().OfType<Control>()
                     .Where(control => control.Name?.EndsWith(Messages.ReviewFieldSuffix(), StringComparison.Ordinal) == true))
        {
            switch (control)
            {
                // Locals are declared fresh on each loop iteration, so each lambda keeps its own
                // control's value rather than the last one seen.
                case TextBox textBox:
                    var text = textBox.Text;
                    callbacks.Add(() => textBox.Text = text);
                    break;
                case CheckBox checkBox:
                    var isChecked = checkBox.IsChecked;
                    callbacks.Add(() => checkBox.IsChecked = isChecked);
                    break;
                case ComboBox comboBox:
                    // ItemsSource is put back before SelectedItem, so the selection refers to an
                    // item in the restored list.
                    var items = comboBox.ItemsSource;
                    var selectedItem = comboBox.SelectedItem;
                    callbacks.Add(() =>
                    {
                        comboBox.ItemsSource = items;
                        comboBox.SelectedItem = selectedItem;
                    });
                    break;
            }
        }

        // Banner, notice, details and export visibility are captured together so the profile
        // banner reappears exactly as left.
        var statusText = AdjustmentStatusText.Text;
        var background = HeaderSeparatorBorder.Background;
        var showBanner = HeaderSeparatorBorder.IsVisible;
        var showNotice = NoticeText.IsVisible;
        var showDetails = DetailsBorder.IsVisible;
        var showExport = ExportButton.IsVisible;
        var scrollOffset = LineItemsScrollViewer.Offset;
        var activeTag = activeTabTag;
        callbacks.Add(() =>
        {
            AdjustmentStatusText.Text = statusText;
            HeaderSeparatorBorder.Background = background;
            HeaderSeparatorBorder.IsVisible = showBanner;
            NoticeText.IsVisible = showNotice;
            DetailsBorder.IsVisible = showDetails;
            ExportButton.IsVisible = showExport;
            // SelectTab ignores a tag that no longer matches any panel child, so a null or stale
            // tag leaves the tab unchanged.
            if (activeTag is not null)
                SelectTab(activeTag);
            // The offset is restored after SelectTab because SelectTab zeroes the offset whenever
            // the tag changes.
            LineItemsScrollViewer.Offset = scrollOffset;
        });

        // Row collections are copied with ToArray so later Clear calls on the live collections do
        // not empty the stored snapshot.
        CurrentSession.SetWorkspace(ReviewWorkspace);
        CurrentSession.SetReviewStatus(new ReviewSnapshot(
            () =>
            {
                foreach (var callback in callbacks)
                    callback();
            },
            invoiceLineRows.ToArray(),
            taxExemptionRows.ToArray(),
            precedingInvoiceRows.ToArray(),
            adjustmentRows.ToArray(),
            receivedPaymentRows.ToArray(),
            supportingDocumentRows.ToArray(),
            ReviewedFormValues,
            FailedFormValues,
            FailedStatusText,
            validationIssues,
            ReferenceLabel.Text,
            CurrencyLabel.Text,
            DiagnosticsText,
            ComparisonState));

        // Status reads as pending when nothing was reviewed, the field counts differ, or any key
        // is missing or has another value; for example reviewed {A:1} against current {A:2} is
        // pending.
        var values = CollectFormValues();
        CurrentSession.StatusText = ReviewedFormValues is null || values.Count != ReviewedFormValues.Count ||
            values.Any(pair => !ReviewedFormValues.TryGetValue(pair.Key, out var value) || value != pair.Value)
            ? Messages.ProfileChangesPending()
            : Messages.ProfileUpToDate();
    }

    /// <summary>
    /// Restores a snapshot made by SubmitReview: rows first, then the stored restore callback, then
    /// form values and labels.
    /// </summary>
    private void ApplyReviewState(ReviewSnapshot snapshot)
    {
        ReplaceAll(invoiceLineRows, snapshot.GetInvoiceLineRows());
        ReplaceAll(taxExemptionRows, snapshot.GetTaxExemptionRows());
        ReplaceAll(precedingInvoiceRows, snapshot.GetPrecedingInvoiceRows());
        ReplaceAll(adjustmentRows, snapshot.GetAdjustmentRows());
        ReplaceAll(receivedPaymentRows, snapshot.GetReceivedPaymentRows());
        ReplaceAll(supportingDocumentRows, snapshot.GetSupportingDocumentRows());
        // Runs the completion callback held by the snapshot, which puts back control values and
        // layout captured at submit time.
        snapshot.GetOnComplete()();
        ReviewedFormValues = snapshot.ReviewedValues;
        FailedFormValues = snapshot.FailedValues;
        FailedStatusText = snapshot.FailedMessage;
        CurrencyLabel.Text = snapshot.Status;
        var issues = snapshot.Issues;
        // When issues exist they are shown through ShowValidationIssues; only otherwise does
        // ReferenceLabel receive the plain validation message.
        if (issues is not null)
            ShowValidationIssues(issues);
        else
            ReferenceLabel.Text = snapshot.ValidationMessage;
        // The original confirmation is restored last, after rows and fields are in place.
        RestoreSnapshot(snapshot.OriginalConfirmation);
    }

    /// <summary>
    /// Opens the e-invoice viewer only when the session has an e-invoice, its XML and its PDF, and
    /// no operation is running.
    /// </summary>
    private void OpenEInvoiceReader(object? sender, RoutedEventArgs e)
    {
        var session = CurrentSession;
        if (IsBusy || session is null ||
            session.GetEInvoice() is not { } einvoice ||
            session.GetXmlBytes() is not { } xml ||
            session.GetPdfBytes() is not { } pdf)
            return;

        // One reader per session: an open reader is brought to the front instead of opening a
        // second one.
        var existing = session.GetReaderWindow();
        if (existing is not null)
        {
            existing.Activate();
            return;
        }

        var readerWindow = new EInvoiceReaderWindow(new EInvoiceOriginal(session.Name, pdf), einvoice, xml);
        session.SetReaderWindow(readerWindow);
        // Clearing the reference on close lets the next click create a fresh reader.
        readerWindow.Closed += (_, _) => session.SetReaderWindow(null);
        readerWindow.Show(this);
    }

    /// <summary>
    /// SubmitReview runs first so the session keeps its review state after the window is wiped.
    /// </summary>
    private void OnClearClicked(object? sender, RoutedEventArgs e)
    {
        if (IsBusy)
            return;

        SubmitReview();
        ResetWorkspace();
        InvoiceNumberLabel.Text = Messages.WorkspaceCleared();
    }

    /// <summary>
    /// Returns the window to its no-document state: session references, snapshot, highlights,
    /// banner, rows, field values, tab and labels.
    /// </summary>
    private void ResetWorkspace()
    {
        // The flag is raised only around the programmatic deselection, marking that selection
        // change as one the window made itself.
        IsSyncingSessionSelection = true;
        ProfileComboBox.SelectedIndex = -1;
        IsSyncingSessionSelection = false;
        CurrentSession = null;
        ReviewWorkspace = null;
        PdfBytes = null;
        ResetPagePreview();
        ClearSnapshot();
        ClearErrorHighlights();
        ResetProfileBanner();
        ReviewedFormValues = null;
        FailedFormValues = null;
        FailedStatusText = null;
        validationIssues = null;
        DiagnosticsText = null;
        invoiceLineRows.Clear();
        taxExemptionRows.Clear();
        adjustmentRows.Clear();
        precedingInvoiceRows.Clear();
        receivedPaymentRows.Clear();
        supportingDocumentRows.Clear();

        // Only review fields under LineItemsStackPanel are blanked here, while SubmitReview
        // captures from the wider ContentGrid.
        foreach (var control in LineItemsStackPanel.GetLogicalDescendants().OfType<Control>())
        {
            if (control.Name?.EndsWith(Messages.ReviewFieldSuffix(), StringComparison.Ordinal) != true)
                continue;

            switch (control)
            {
                case TextBox textBox:
                    textBox.Text = Messages.Empty();
                    break;
                case ComboBox comboBox:
                    comboBox.SelectedIndex = -1;
                    break;
                case CheckBox checkBox:
                    checkBox.IsChecked = false;
                    break;
            }
        }

        SelectTab(Messages.DefaultTab());
        ReviewWrapPanel.Children.Clear();
        ConfirmButton.IsVisible = false;
        // ReferenceLabel and ReviewTextBlock both get the no-review text through a chained
        // assignment.
        ReferenceLabel.Text = ReviewTextBlock.Text = Messages.NoReview();
        string emptyText;
        // The chain stores the empty message in DueDateLabel, emptyText and DueDateTextBox, and
        // emptyText is reused for the amount and tax fields.
        DueDateTextBox.Text = emptyText = DueDateLabel.Text = Messages.Empty();
        AmountTextBox.Text = TaxLabel.Text = emptyText;
        PageLabel.Text = Messages.NoPages();
        CurrencyLabel.Text = Messages.InitialStatus();
        ActionButton.IsEnabled = RejectButton.IsEnabled = false;
        ActionStackPanel.IsVisible = ActionBorder.IsVisible = false;
        CopyButton.IsEnabled = false;
        LogExpander.IsExpanded = AdvancedExpander.IsExpanded = false;
        // Content and status areas are made visible so the empty workspace is shown rather than
        // hidden.
        ContentGrid.IsVisible = StatusBorder.IsVisible = true;
    }

    /// <summary>
    /// Hover actions appear only while a document is loaded and the window is idle.
    /// </summary>
    private void OnPanelEntered(object? sender, RoutedEventArgs e)
    {
        if (!IsBusy && CurrentSession is not null)
            ActionStackPanel.IsVisible = true;
    }

    private void OnPanelLeft(object? sender, RoutedEventArgs e)
    {
        ActionStackPanel.IsVisible = false;
    }

    /// <summary>
    /// Drops the current document from the open list, closes its reader and selects the next
    /// document, without saving its review state first.
    /// </summary>
    private void OnRemoveClicked(object? sender, RoutedEventArgs e)
    {
        var session = CurrentSession;
        if (IsBusy || session is null)
            return;

        // The flag brackets the removal, as around the deselection in ResetWorkspace.
        IsSyncingSessionSelection = true;
        openDocuments.Remove(session);
        IsSyncingSessionSelection = false;
        session.GetReaderWindow()?.Close();
        ResetPagePreview();
        ClearSnapshot();
        CurrentSession = null;
        ReviewWorkspace = null;
        PdfBytes = null;
        ReviewedFormValues = null;
        FailedFormValues = null;
        FailedStatusText = null;
        ClearErrorHighlights();
        ActionStackPanel.IsVisible = false;

        // Falls back to the first remaining document; with none left the window is fully reset.
        var next = openDocuments.FirstOrDefault();
        if (next is not null)
            SelectItem(next);
        else
            ResetWorkspace();
        InvoiceNumberLabel.Text = Messages.DocumentRemoved();
    }

    private void OnTagButtonClick(object? sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: string tag })
            SelectTab(tag);
    }

    /// <summary>
    /// Shows only the LineItemsStackPanel child whose Tag equals tag and marks the matching tag
    /// button as selected.
    /// </summary>
    private void SelectTab(string tag)
    {
        // An unknown tag is a no-op, so the previous tab stays visible.
        if (!LineItemsStackPanel.Children.Any(child => child.Tag as string == tag))
            return;

        var tagChanged = activeTabTag != tag;
        activeTabTag = tag;
        foreach (var child in LineItemsStackPanel.Children)
            child.IsVisible = child.Tag as string == tag;
        foreach (var button in TagsWrapPanel.Children.OfType<Button>())
            button.Classes.Set(Messages.SelectedClass(), button.Tag as string == tag);
        // Scroll resets only on a real tab change, so reselecting the same tab keeps its position.
        if (tagChanged)
            LineItemsScrollViewer.Offset = default;
        // Layout is forced so newly visible controls are laid out before validation highlights are
        // applied to them.
        UpdateLayout();
        var issues = validationIssues;
        if (issues is not null)
            HighlightIssueControls(issues);
    }

    /// <summary>
    /// Finds the tab holding a control by checking the control itself, then its logical ancestors,
    /// then its visual ancestors, and using the first match's Tag.
    /// </summary>
    private void NavigateToTag(Control control)
    {
        var tag = control.GetLogicalAncestors().OfType<Control>()
            .Concat(control.GetVisualAncestors().OfType<Control>())
            .Prepend(control)
            .FirstOrDefault(ContainsPanelChild)?.Tag as string;
        if (tag is not null)
            SelectTab(tag);
    }

    /// <summary>
    /// Yields the help page only when DocumentUri's host equals one of the two configured hosts;
    /// otherwise, or with no DocumentUri, it is null.
    /// </summary>
    private Uri? HelpUri
    {
        get
        {
            var host = DocumentUri?.Host;
            if (host != Messages.TrustedHostPrimary() && host != Messages.TrustedHostSecondary())
                return null;
            return new Uri(Messages.HelpPageUrl());
        }
    }

    private void OnHelpClicked(object? sender, RoutedEventArgs e)
    {
        var uri = HelpUri;
        if (uri is not null)
            OpenUri(uri);
    }

    private void OnHomeClicked(object? sender, RoutedEventArgs e)
    {
        OpenUri(helpUri);
    }

    /// <summary>
    /// Passes the link to purchaseUriValidator; a false result or any exception falls back to
    /// showing the full address for manual opening.
    /// </summary>
    private void OpenUri(Uri uri)
    {
        if (IsBusy)
            return;

        try
        {
            if (!purchaseUriValidator(uri))
                throw new InvalidOperationException();
            DenaryTextBlockSecond.Text = Messages.BrowserOpened();
        }
        catch (Exception)
        {
            DenaryTextBlockSecond.Text = Messages.OpenLinkManually() + uri.AbsoluteUri;
        }
    }

    /// <summary>
    /// Puts the license panel back to its placeholder texts.
    /// </summary>
    private void ClearStatusText()
    {
        NonaryTextBlock.Text = Messages.LicenseStatusPlaceholder();
        NonaryTextBlockSecond.Text = Messages.LicenseDetailsPlaceholder();
        NonaryTextBlockThird.Text = string.Empty;
    }

    /// <summary>
    /// The hint panel shows on hover only while idle; ShowMessage also hides it.
    /// </summary>
    private void OnHintEntered(object? sender, RoutedEventArgs e)
    {
        if (!IsBusy)
            DenaryStackPanelThird.IsVisible = true;
    }

    private void OnHintLeft(object? sender, RoutedEventArgs e)
    {
        DenaryStackPanelThird.IsVisible = false;
    }

    /// <summary>
    /// Fills the license panel from a CommercialStatus: summary line, detail lines, notice and
    /// which activation buttons are shown.
    /// </summary>
    private void ShowLicenseStatus(CommercialStatus status)
    {
        string summary;
        // Unlimited preview wins over trial, which wins over a regular edition; a trial with 2
        // exports left and no limit set reads with 2 and a default limit of 3.
        if (status.IsUnlimitedPreview)
            summary = Messages.UnlimitedPreview();
        else if (status.IsTrial)
            summary = status.TrialExportsRemaining > 0
                ? $"{Messages.TrialRemainingPrefix()}{status.TrialExportsRemaining}{Messages.TrialRemainingMiddle()}{status.TrialExportLimit.GetValueOrDefault(3)}{Messages.TrialRemainingSuffix()}"
                : Messages.TrialExhausted();
        else
            summary = $"{Messages.EditionPrefix()}{status.Edition}{Messages.EditionSeparator()}{DescribeLicenseState(status.LicenseState)}";
        NonaryTextBlock.Text = summary;

        // Subscriptions are worded by billing interval, and an unknown interval falls back to the
        // generic subscription text.
        var licenseType = status.Type switch
        {
            LicenseType.Subscription => status.BillingInterval switch
            {
                BillingInterval.Monthly => Messages.MonthlySubscription(),
                BillingInterval.Yearly => Messages.YearlySubscription(),
                _ => Messages.Subscription()
            },
            LicenseType.Perpetual => Messages.PerpetualLicense(),
            LicenseType.Managed => Messages.ManagedLicense(),
            _ => Messages.NoLicense()
        };

        string details;
        if (status.IsUnlimitedPreview)
        {
            details = Messages.PreviewDetails();
        }
        else if (status.IsTrial)
        {
            details = Messages.TrialDetails();
        }
        else
        {
            // Expiry and last-verified times are converted to local time and formatted; without an
            // expiry, subscriptions and other types get different wording.
            var expiry = status.ExpiresAt is { } expiresAt
                ? $"{Messages.ExpiresPrefix()}{expiresAt.ToLocalTime().ToString(Messages.DateFormat())}{Messages.LineBreak()}"
                : status.Type == LicenseType.Subscription ? Messages.SubscriptionNoExpiry() : Messages.NoExpiry();
            var lastVerified = status.LastVerifiedAt is { } verifiedAt
                ? $"{Messages.LastVerifiedPrefix()}{verifiedAt.ToLocalTime().ToString(Messages.DateFormat())}{Messages.LineBreak()}"
                : Messages.Empty();
            // Renewal wording applies only to subscriptions, and says the interval is unknown when
            // BillingInterval is None.
            var renewal = status.Type == LicenseType.Subscription
                ? status.BillingInterval == BillingInterval.None ? Messages.BillingIntervalUnknown() : Messages.RenewsAutomatically()
                : Messages.Empty();
            details = string.Concat(Messages.LicenseTypePrefix(), licenseType, Messages.LineBreak(), expiry, lastVerified, renewal);
        }
        NonaryTextBlockSecond.Text = details;

        NonaryTextBlockThird.Text = status.IsUnlimitedPreview ? Messages.PreviewNotice() : Messages.LicenseNotice();
        var onlineActivation = CommercialAccess?.OnlineActivationConfigured ?? false;
        // Online activation is offered only when configured and the license is not managed.
        DenaryStackPanelSecond.IsEnabled = onlineActivation && status.Type != LicenseType.Managed;
        NonaryTextBlockFourth.Text = !onlineActivation
            ? Messages.OnlineActivationUnavailable()
            : status.Type == LicenseType.Managed ? Messages.ManagedActivationHint() : Messages.ActivationHint();
        DenaryButtonSecond.IsVisible = DocumentUri is not null;
        DenaryButtonThird.IsVisible = HelpUri is not null;
        DenaryButtonSeventh.IsVisible = CommercialAccess?.OfflineActivationConfigured ?? false;
        DenaryButtonEighth.IsVisible = CommercialAccess?.OfflineActivationConfigured ?? false;
        // The sixth button needs online activation, a non-trial status and an unmanaged license.
        DenaryButtonSixth.IsVisible = onlineActivation && !status.IsTrial && status.Type != LicenseType.Managed;
    }

    /// <summary>
    /// Get and set access to operationTimeout for other code in the assembly.
    /// </summary>
    internal TimeSpan GetDelay() => operationTimeout;

    internal void SetDelay(TimeSpan value) => operationTimeout = value;

    /// <summary>
    /// Exposes LearnFromInvoiceFunc so the learning step can be replaced from within the assembly.
    /// </summary>
    internal Func<DocumentAnalysis, Invoice, LocalMappingProfile, CancellationToken, Task<AutomaticLearningResult>> AutomaticLearner
    {
        get => LearnFromInvoiceFunc;
        set => LearnFromInvoiceFunc = value;
    }

    /// <summary>
    /// Only requests cancellation; the running analysis must observe the token, and the save button
    /// stays disabled meanwhile.
    /// </summary>
    private void OnCancelClicked(object? sender, RoutedEventArgs e)
    {
        AnalysisCancellation?.Cancel();
        HeaderTitle.Text = Messages.Cancelling();
        SaveButton.IsEnabled = false;
    }

    private void NoOp()
    {
    }

    /// <summary>
    /// Clearing ShownDocumentSha256 makes the next ShowWorkspace treat its document as new.
    /// </summary>
    private void ResetProfileBanner()
    {
        ShownDocumentSha256 = null;
        AdjustmentStatusText.Text = Messages.Empty();
        HeaderSeparatorBorder.IsVisible = false;
        NoticeText.IsVisible = true;
        DetailsBorder.IsVisible = false;
        ExportButton.IsVisible = false;
    }

    /// <summary>
    /// The banner is reset only when the document hash changes, so refreshing the same document
    /// keeps its banner.
    /// </summary>
    private void ShowWorkspace(ReviewWorkspace workspace)
    {
        if (ShownDocumentSha256 != workspace.Document.Sha256)
        {
            ResetProfileBanner();
            ShownDocumentSha256 = workspace.Document.Sha256;
        }

        // Copying needs a profile store, so the button is disabled without one.
        CopyButton.IsEnabled = MappingProfileStore is not null;
        var profile = workspace.MappingProfile;
        BicLabel.Text = profile?.ProfileId is null
            ? Messages.Empty()
            : $"{Messages.ProfileAppliedPrefix()}{profile.AppliedFields.Count}{Messages.ProfileAppliedSuffix()}";
        if (profile?.SuspendedFields.Count > 0)
            BicLabel.Text += Messages.ProfileFieldsSuspended();

        // Each mapped field's textbox gets a tooltip listing its evidence, read from the first
        // value (index 0); fields without evidence keep their tooltip.
        foreach (var (fieldKey, controlName) in fieldLabels)
        {
            var value = MappingProfileFields.Get(workspace.Invoice, fieldKey, 0);
            IReadOnlyList<EvidenceReference> evidence = value switch
            {
                DetectedField<string> text => text.Evidence,
                DetectedField<DateOnly> date => date.Evidence,
                DetectedField<decimal> amount => amount.Evidence,
                _ => Array.Empty<EvidenceReference>()
            };
            // FindControl may find no control by that name, in which case the field is skipped.
            var textBox = this.FindControl<TextBox>(controlName);
            if (textBox is not null && evidence.Any())
                ToolTip.SetTip(textBox, JoinEvidenceText(evidence));
        }
    }

    /// <summary>
    /// Shows the banner text with a warning or info background brush parsed from the message
    /// resources.
    /// </summary>
    private void ShowBanner(string text, bool isWarning = false)
    {
        AdjustmentStatusText.Text = text;
        HeaderSeparatorBorder.Background = Brush.Parse(isWarning ? Messages.WarningBrush() : Messages.InfoBrush());
        HeaderSeparatorBorder.IsVisible = true;
    }

    /// <summary>
    /// Proposes a profile name: the active profile's name, or else the seller name with a suffix,
    /// cut to 80 characters, so a 95-character name keeps its first 80.
    /// </summary>
    private void OnSuggestNameClicked(object? sender, RoutedEventArgs e)
    {
        if (IsBusy)
            return;

        if (ReviewWorkspace is null || MappingProfileStore is null)
        {
            ShowBanner(Messages.LoadDocumentFirst(), false);
            return;
        }

        // Validation must pass before a name is suggested, so a profile is never named from
        // invalid form data.
        if (!ValidateForm())
        {
            ShowBanner(Messages.FixValidationFirst(), false);
            return;
        }

        var name = mappingProfiles.FirstOrDefault(IsActiveProfile)?.Name
            ?? ReviewWorkspace.Invoice.Seller.Name.Value + Messages.ProfileNameSuffix();
        DetailsTextBox.Text = name.Length > 80 ? name.Substring(0, 80) : name;
        DetailsBorder.IsVisible = true;
        // Focus and select-all let the proposed name be overwritten by typing.
        DetailsTextBox.Focus(NavigationMethod.Unspecified, KeyModifiers.None);
        DetailsTextBox.SelectAll();
    }

    private void OnRenameCancelled(object? sender, RoutedEventArgs e)
    {
        DetailsBorder.IsVisible = false;
    }

    private void OnCloseClicked(object? sender, RoutedEventArgs e)
    {
        if (!IsBusy)
            Close();
    }

    /// <summary>
    /// Hides the message overlay and re-enables the main grid and menu that ShowMessage disabled.
    /// </summary>
    private void OnErrorDismissed(object? sender, RoutedEventArgs e)
    {
        if (IsBusy)
            return;

        DenaryTextBox.Text = string.Empty;
        SecondaryBorder.IsVisible = false;
        MainGrid.IsEnabled = true;
        MainMenu.IsEnabled = true;
    }

    /// <summary>
    /// Shows a modal overlay: main grid and menu are disabled until OnErrorDismissed, other panels
    /// are hidden, and the message line is hidden when empty.
    /// </summary>
    private void ShowMessage(string title, string message, bool showActions = false, bool showLinks = false)
    {
        SecondaryTextBlock.Text = title;
        TertiaryTextBlock.Text = message;
        TertiaryTextBlock.IsVisible = message.Length > 0;
        SeptenaryStackPanel.IsVisible = false;
        TertiaryStackPanel.IsVisible = false;
        DenaryStackPanelFourth.IsVisible = showActions;
        OctonaryStackPanel.IsVisible = showLinks;
        if (showLinks)
        {
            // Link buttons follow the same HelpUri and DocumentUri rules as in ShowLicenseStatus.
            DenaryButtonThird.IsVisible = HelpUri is not null;
            DenaryButtonSecond.IsVisible = DocumentUri is not null;
        }
        DenaryStackPanelThird.IsVisible = false;
        DenaryStackPanelSixth.IsVisible = false;
        SecondaryBorder.IsVisible = true;
        MainGrid.IsEnabled = false;
        MainMenu.IsEnabled = false;
    }

    /// <summary>
    /// Shows the upgrade notice without action or link panels.
    /// </summary>
    private void OnUpgradeClicked(object? sender, RoutedEventArgs e)
    {
        if (IsBusy)
            return;

        ShowMessage(Messages.UpgradeTitle(), Messages.UpgradeMessage(), false, false);
    }
}
