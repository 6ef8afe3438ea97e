/*
 * Keeps the review form's received-payment and supporting-document rows in step with an Invoice,
 * and allows submission only after a confirmed comparison snapshot. LoadInvoiceIntoReview fills
 * the row collections from an invoice, WriteReviewToDictionary flattens them into indexed keys,
 * and ApplyReviewToInvoice writes them back through reviewEditor. Ticking ConfirmCheckBox captures
 * a ReviewSnapshot2 of the current document and form values. Edits under LineItemsStackPanel drop
 * that snapshot once the values stop matching, and adding or removing an allocation drops it
 * outright. EnsureReadyToProceed accepts only a checked snapshot that still matches. The
 * IsSettingConfirmation flag lets code set the checkbox without re-running the comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Updates;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using LANLARIO.Application;
using LANLARIO.Contracts;
using LANLARIO.Domain;
using Messages = Localization.Messages;

namespace LANLARIO.App;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Shows the version dialog, built from the localized prefix, the app version and the suffix,
    /// unless an operation is in progress.
    /// </summary>
    private void OnPrimaryActionClicked(object? sender, RoutedEventArgs e)
    {
        if (IsBusy)
            return;

        ShowMessage(Messages.VersionDialogTitle(), Messages.VersionDialogPrefix() + GetAppVersion() + Messages.VersionDialogSuffix(), false, false);
    }

    /// <summary>
    /// Shows the profile detail panel only while a LocalMappingProfile is selected, and fills the
    /// name box and enable-toggle label from it. It falls back to default text when nothing is
    /// selected and hides the sixth panel on every change. It does nothing until
    /// DenaryStackPanelFifth exists.
    /// </summary>
    private void OnProfileSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (DenaryStackPanelFifth is null) return;
        var selected = DenaryComboBox.SelectedItem as LocalMappingProfile;
        DenaryStackPanelFifth.IsVisible = selected is not null;
        DenaryTextBoxSecond.Text = selected?.Name ?? Messages.DefaultText();
        DenaryButtonNinth.Content = selected?.Enabled == true ? Messages.ProfileEnabledText() : Messages.ProfileDisabledText();
        DenaryStackPanelSixth.IsVisible = false;
    }

    /// <summary>
    /// Reveals the sixth panel only when no operation is running and the combo box holds a profile.
    /// </summary>
    private void OnProfileSelectionUpdated(object? sender, RoutedEventArgs e)
    {
        if (!IsBusy && DenaryComboBox.SelectedItem is LocalMappingProfile)
            DenaryStackPanelSixth.IsVisible = true;
    }

    private void WireEventHandlers()
    {
        // The final true argument subscribes even to events a child control has already marked
        // handled, so every text, selection and toggle change inside LineItemsStackPanel reaches
        // these handlers.
        const RoutingStrategies strategies = RoutingStrategies.Direct | RoutingStrategies.Bubble;
        LineItemsStackPanel.AddHandler<TextChangingEventArgs>(TextBox.TextChangingEvent, OnReviewTextChanging, strategies, true);
        LineItemsStackPanel.AddHandler<TextChangedEventArgs>(TextBox.TextChangedEvent, OnReconciliationChanged, strategies, true);
        LineItemsStackPanel.AddHandler<SelectionChangedEventArgs>(SelectingItemsControl.SelectionChangedEvent, OnReconciliationChanged, strategies, true);
        LineItemsStackPanel.AddHandler<RoutedEventArgs>(ToggleButton.IsCheckedChangedEvent, OnReconciliationChanged, strategies, true);
        invoiceLineRows.CollectionChanged += OnInvoiceLineRowsChanged;
        taxExemptionRows.CollectionChanged += OnTaxExemptionRowsChanged;
        precedingInvoiceRows.CollectionChanged += OnPrecedingInvoiceRowsChanged;
        adjustmentRows.CollectionChanged += OnAdjustmentRowsChanged;
        receivedPaymentRows.CollectionChanged += OnReceivedPaymentRowsChanged;
        supportingDocumentRows.CollectionChanged += OnSupportingDocumentRowsChanged;
    }

    /// <summary>
    /// Drops the comparison snapshot as soon as any form edit makes it stale. An edit that restores
    /// the compared values keeps the snapshot.
    /// </summary>
    private void OnReconciliationChanged(object? sender, RoutedEventArgs e)
    {
        if (ComparisonState is not null && !IsSnapshotCurrent())
            ClearSnapshot();
    }

    /// <summary>
    /// True only when a workspace is loaded, the snapshot was taken on the very same document
    /// instance (reference comparison), and the current form values equal the stored ones.
    /// </summary>
    private bool IsSnapshotCurrent()
    {
        if (ReviewWorkspace is not null)
        {
            var snapshot = ComparisonState;
            if (snapshot is not null && ReferenceEquals(ReviewWorkspace.Document, snapshot.GetDocument()))
                return AreDictionariesEqual(CollectFormValues(), snapshot.GetValues());
        }
        return false;
    }

    /// <summary>
    /// Compares counts first, then tests every left entry with the matcher whose Expected is the
    /// right dictionary. Two empty dictionaries are therefore equal.
    /// </summary>
    private static bool AreDictionariesEqual(IReadOnlyDictionary<string, string> left, IReadOnlyDictionary<string, string> right)
    {
        var matcher = new MetadataPairMatcher { Expected = right };
        return left.Count == matcher.Expected.Count && left.All(matcher.MatchesEntry);
    }

    private void SetReviewPanelActive(bool active)
    {
        ConfirmBorder.Classes.Set(Messages.AttentionClass(), active);
        ConfirmTextBlock.IsVisible = active;
    }

    /// <summary>
    /// Unchecking the box here raises OnMatchToggleChanged. Its unchecked branch only clears
    /// ComparisonState again and updates the label, so the call does not recurse further.
    /// </summary>
    private void ClearSnapshot()
    {
        ComparisonState = null;
        ConfirmCheckBox.IsChecked = false;
        SetReviewPanelActive(false);
    }

    /// <summary>
    /// Handles the user ticking or unticking the confirmation box. Ticking runs validation and
    /// submission preparation, then freezes the current document and form values as the comparison
    /// snapshot.
    /// </summary>
    private void OnMatchToggleChanged(object? sender, RoutedEventArgs e)
    {
        // Set while this window itself changes IsChecked, so those programmatic changes do not
        // start another comparison.
        if (IsSettingConfirmation)
            return;

        // Unticking discards the snapshot. The currency label reverts only if it currently shows
        // the compared text, and any other text is left alone.
        if (!ConfirmCheckBox.IsChecked.GetValueOrDefault())
        {
            ComparisonState = null;
            if (CurrencyLabel.Text == Messages.ComparedText())
                CurrencyLabel.Text = Messages.NotComparedText();
            return;
        }

        // The guard covers ClearSnapshot's unchecking and the explicit re-check below, both of
        // which raise this handler again.
        IsSettingConfirmation = true;
        try
        {
            // Any failure (busy, invalid form or failed preparation) leaves the box unchecked and
            // highlights the review panel with the failure text.
            if (IsBusy || !ValidateForm() || !TryPrepareSubmission())
            {
                ClearSnapshot();
                ConfirmTextBlock.Text = Messages.ComparisonFailedText();
                SetReviewPanelActive(true);
                return;
            }

            // The snapshot pairs the workspace document reference with a copy of CollectFormValues
            // taken now. Later checks compare against both.
            ComparisonState = new ReviewSnapshot2(ReviewWorkspace.Document, CollectFormValues());
            ConfirmCheckBox.IsChecked = true;
            SetReviewPanelActive(false);
            CurrencyLabel.Text = Messages.ComparedText();
        }
        finally
        {
            IsSettingConfirmation = false;
        }
    }

    /// <summary>
    /// Gate before proceeding. A stale snapshot is cleared first, so the final check passes only if
    /// the box is still ticked and nothing changed since the comparison. Otherwise the status and
    /// hint ask for a new comparison and focus moves to the checkbox.
    /// </summary>
    private bool EnsureReadyToProceed()
    {
        if (!IsSnapshotCurrent())
            ClearSnapshot();
        // Preparation runs even when no valid snapshot exists, so its own failures are reported
        // before the comparison requirement.
        if (!TryPrepareSubmission())
            return false;
        if (ConfirmCheckBox.IsChecked.GetValueOrDefault() && IsSnapshotCurrent())
            return true;

        ReferenceLabel.Text = Messages.ComparisonRequiredStatus();
        ConfirmTextBlock.Text = Messages.ComparisonRequiredHint();
        SetReviewPanelActive(true);
        ConfirmCheckBox.Focus();
        return false;
    }

    /// <summary>
    /// Reinstates a saved snapshot, but only if it still matches the loaded document and current
    /// form values. A mismatch leaves everything cleared.
    /// </summary>
    private void RestoreSnapshot(ReviewSnapshot2 snapshot)
    {
        SetReviewPanelActive(false);
        ComparisonState = snapshot;
        if (!IsSnapshotCurrent())
        {
            ClearSnapshot();
            return;
        }

        // Ticks the box without triggering OnMatchToggleChanged, which would otherwise rebuild the
        // snapshot just restored.
        IsSettingConfirmation = true;
        try
        {
            ConfirmCheckBox.IsChecked = true;
        }
        finally
        {
            IsSettingConfirmation = false;
        }
    }

    private void BindCollections()
    {
        SuggestionsItemsControl.ItemsSource = receivedPaymentRows;
        MappingItemsControl.ItemsSource = supportingDocumentRows;
        // Only the item templates of the invoice-line and adjustment lists are set here. Their
        // ItemsSource is not assigned in this method.
        InvoiceLinesList.ItemTemplate = ContentBuilder.Template<InvoiceLineReviewRow>(this, ContentBuilder.Build2);
        AdjustmentsList.ItemTemplate = ContentBuilder.Template<InvoiceAdjustmentReviewRow>(this, ContentBuilder.BuildAdjustmentCard);
        SuggestionsItemsControl.ItemTemplate = ContentBuilder.Template<ReceivedPaymentReviewRow>(this, ContentBuilder.BuildPaymentCard);
        // The supporting-document template ignores its row argument and builds the same panel for
        // every item, with this window passed in.
        MappingItemsControl.ItemTemplate = new FuncDataTemplate<SupportingDocumentReviewRow>((_, _) => ContentBuilder.BuildSupportingDocumentPanel(this));
    }

    /// <summary>
    /// A new payment needs a loaded document and always starts with one empty allocation row.
    /// </summary>
    private void OnAddPaymentClicked(object? sender, RoutedEventArgs e)
    {
        if (ReviewWorkspace is null)
        {
            ReferenceLabel.Text = Messages.NoDocumentLoadedText();
            return;
        }

        var row = new ReceivedPaymentReviewRow();
        row.Allocations.Add(new ReceivedPaymentAllocationReviewRow());
        receivedPaymentRows.Add(row);
    }

    private void OnRemovePaymentClicked(object? sender, RoutedEventArgs e)
    {
        if (sender is Button { DataContext: ReceivedPaymentReviewRow row })
            receivedPaymentRows.Remove(row);
    }

    /// <summary>
    /// Allocation lists are not among the collections subscribed in WireEventHandlers, so the
    /// snapshot is cleared explicitly before the change.
    /// </summary>
    private void OnAddAllocationClicked(object? sender, RoutedEventArgs e)
    {
        if (sender is Button { DataContext: ReceivedPaymentReviewRow row })
        {
            ClearSnapshot();
            row.Allocations.Add(new ReceivedPaymentAllocationReviewRow());
        }
    }

    /// <summary>
    /// The clicked allocation is removed from the first payment that contains it, and the search
    /// stops there.
    /// </summary>
    private void OnRemoveAllocationClicked(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: ReceivedPaymentAllocationReviewRow allocation })
            return;

        ClearSnapshot();
        foreach (var payment in receivedPaymentRows)
        {
            if (payment.Allocations.Remove(allocation))
                return;
        }
    }

    private void OnRemoveSupportingDocumentClicked(object? sender, RoutedEventArgs e)
    {
        if (sender is Button { DataContext: SupportingDocumentReviewRow row })
            supportingDocumentRows.Remove(row);
    }

    /// <summary>
    /// Exposes ApplyCorrectionFunc under this name, so reading or replacing it affects the same
    /// delegate.
    /// </summary>
    internal Func<Invoice, string, CancellationToken, Task<Invoice>> InvoiceSaveFunc
    {
        get => ApplyCorrectionFunc;
        set => ApplyCorrectionFunc = value;
    }

    private static SupportingDocumentEdit ToSupportingDocumentEdit(SupportingDocumentReviewRow row)
        => new(row.Id, row.Reference, row.Description, row.FileName, row.MimeType, row.Content);

    /// <summary>
    /// Replaces received payments first and then supporting documents, with the second call
    /// building on the invoice returned by the first. The calculator turns each payment row into an
    /// edit using the given parser and reports bad input through reportInvalid.
    /// </summary>
    private Invoice ApplyReviewToInvoice(Invoice invoice, Func<string, string, decimal?> parseAmount, Action<string, string> reportInvalid)
    {
        var calculator = new AmountCalculator { InvalidInputReporter = reportInvalid, AmountParser = parseAmount };
        invoice = reviewEditor.SetReceivedPayments(invoice, receivedPaymentRows.Select(calculator.BuildReceivedPaymentEdit).ToArray());
        return reviewEditor.SetSupportingDocuments(invoice, supportingDocumentRows.Select(ToSupportingDocumentEdit).ToArray());
    }

    /// <summary>
    /// Rebuilds both row collections from the invoice. Clearing first keeps rows from a previous
    /// document from accumulating. Each row's SourceHint joins the evidence of all its fields into
    /// one text.
    /// </summary>
    private void LoadInvoiceIntoReview(Invoice invoice)
    {
        receivedPaymentRows.Clear();
        foreach (var payment in invoice.ReceivedPayments)
        {
            var row = new ReceivedPaymentReviewRow { Id = payment.Id };
            row.Received = payment.Received.HasValue ? payment.Received.Value : null;
            row.InvoiceNumber = FormatText(payment.InvoiceNumber);
            row.InvoiceDate = FormatDate(payment.InvoiceDate);
            row.PaymentDate = FormatDate(payment.PaymentDate);
            // A missing payment month becomes an empty string rather than a formatted value.
            row.PaymentMonth = payment.PaymentMonth.HasValue ? InvoiceReceiptTiming.DisplayMonth(payment.PaymentMonth.Value) : string.Empty;
            row.ReceiptReference = FormatText(payment.ReceiptReference);
            row.SourceHint = JoinEvidenceText(payment.Received.Evidence
                .Concat(payment.InvoiceNumber.Evidence)
                .Concat(payment.InvoiceDate.Evidence)
                .Concat(payment.PaymentDate.Evidence)
                .Concat(payment.PaymentMonth.Evidence)
                .Concat(payment.ReceiptReference.Evidence));

            foreach (var allocation in payment.Allocations)
            {
                row.Allocations.Add(new ReceivedPaymentAllocationReviewRow
                {
                    Id = allocation.Id,
                    VatCategory = FormatText(allocation.VatCategory),
                    VatRate = FormatPlainDecimal(allocation.VatRate),
                    NetAmount = FormatAmount(allocation.NetAmount),
                    TaxAmount = FormatAmount(allocation.TaxAmount),
                    GrossAmount = FormatAmount(allocation.GrossAmount),
                    ExemptionReason = FormatText(allocation.ExemptionReason),
                    ExemptionReasonCode = FormatText(allocation.ExemptionReasonCode),
                    SourceHint = JoinEvidenceText(allocation.NetAmount.Evidence
                        .Concat(allocation.TaxAmount.Evidence)
                        .Concat(allocation.GrossAmount.Evidence))
                });
            }

            receivedPaymentRows.Add(row);
        }

        supportingDocumentRows.Clear();
        foreach (var document in invoice.SupportingDocuments)
        {
            supportingDocumentRows.Add(new SupportingDocumentReviewRow(document.Id, document.Content)
            {
                Reference = FormatText(document.Reference),
                Description = FormatText(document.Description),
                FileName = FormatText(document.FileName),
                MimeType = FormatText(document.MimeType),
                SourceHint = JoinEvidenceText(document.Reference.Evidence
                    .Concat(document.FileName.Evidence)
                    .Concat(document.Description.Evidence))
            });
        }
    }

    /// <summary>
    /// Flattens the rows into keys of the form prefix, 1-based index, suffix, field key. For the
    /// second payment's first allocation the key is PaymentKeyPrefix, 2, the suffix,
    /// AllocationKeyPrefix, 1, the suffix and then the field key. Keys follow row position, so
    /// reordering rows yields different keys. Existing entries with the same key are overwritten.
    /// </summary>
    private void WriteReviewToDictionary(IDictionary<string, string> values)
    {
        for (var i = 0; i < receivedPaymentRows.Count; i++)
        {
            var payment = receivedPaymentRows[i];
            var prefix = $"{Messages.PaymentKeyPrefix()}{i + 1}{Messages.KeyIndexSuffix()}";
            values[prefix + Messages.IdKey()] = payment.Id;
            // A null received flag is stored as an empty string so the entry always exists.
            values[prefix + Messages.ReceivedKey()] = payment.Received?.ToString() ?? string.Empty;
            values[prefix + Messages.InvoiceNumberKey()] = payment.InvoiceNumber;
            values[prefix + Messages.InvoiceDateKey()] = payment.InvoiceDate;
            values[prefix + Messages.PaymentMonthKey()] = payment.PaymentMonth;
            values[prefix + Messages.PaymentDateKey()] = payment.PaymentDate;
            values[prefix + Messages.ReceiptReferenceKey()] = payment.ReceiptReference;

            for (var j = 0; j < payment.Allocations.Count; j++)
            {
                var allocation = payment.Allocations[j];
                var allocationPrefix = prefix + $"{Messages.AllocationKeyPrefix()}{j + 1}{Messages.KeyIndexSuffix()}";
                values[allocationPrefix + Messages.IdKey()] = allocation.Id;
                values[allocationPrefix + Messages.VatCategoryKey()] = allocation.VatCategory;
                values[allocationPrefix + Messages.VatRateKey()] = allocation.VatRate;
                values[allocationPrefix + Messages.NetAmountKey()] = allocation.NetAmount;
                values[allocationPrefix + Messages.TaxAmountKey()] = allocation.TaxAmount;
                values[allocationPrefix + Messages.GrossAmountKey()] = allocation.GrossAmount;
                values[allocationPrefix + Messages.ExemptionReasonKey()] = allocation.ExemptionReason;
                values[allocationPrefix + Messages.ExemptionReasonCodeKey()] = allocation.ExemptionReasonCode;
            }
        }

        for (var i = 0; i < supportingDocumentRows.Count; i++)
        {
            var document = supportingDocumentRows[i];
            var prefix = $"{Messages.SupportingDocumentKeyPrefix()}{i + 1}{Messages.KeyIndexSuffix()}";
            values[prefix + Messages.IdKey()] = document.Id;
            values[prefix + Messages.ReferenceKey()] = document.Reference;
            values[prefix + Messages.DescriptionKey()] = document.Description;
            values[prefix + Messages.FileNameKey()] = document.FileName;
            values[prefix + Messages.MimeTypeKey()] = document.MimeType;
            // Documents are represented by their content fingerprint, not by the content bytes.
            values[prefix + Messages.ContentFingerprintKey()] = document.ContentFingerprint;
        }
    }

    /// <summary>
    /// Internal so the page render step can be replaced. It reads and writes pageRenderFunc.
    /// </summary>
    internal Func<byte[], int, CancellationToken, Task<DocumentAnalysisResult>> PageRenderFunc
    {
        get => pageRenderFunc;
        set => pageRenderFunc = value;
    }

    private void HookClosedEvent()
    {
        // Subscribes OnLoadedReset to the window's Closed event.
        Closed += OnLoadedReset;
    }

    /// <summary>
    /// Cancels any running page render before dropping its token, and detaches the bitmap from
    /// PreviewImage before disposing it. It then resets the page counters, navigation buttons and
    /// labels, and hides the preview.
    /// </summary>
    private void ResetPagePreview()
    {
        PreviewRenderCancellation?.Cancel();
        PreviewRenderCancellation = null;
        PreviewImage.Source = null;
        PreviewBitmap?.Dispose();
        PreviewBitmap = null;
        PageCount = 0;
        CurrentPageIndex = 0;
        ZoomOutButton.IsEnabled = false;
        CloseButton.IsEnabled = false;
        ZoomLabel.Text = Messages.DefaultText();
        HeaderText.Text = Messages.DefaultText();
        ProgressIndicator.IsVisible = false;
        SetPreviewState(false);
    }

    /// <summary>
    /// Switches between preview mode (toolbar shown) and normal mode (AmountTextBox shown). The
    /// active class moves between PreviousPageButton and ZoomInButton accordingly.
    /// </summary>
    private void SetPreviewState(bool visible)
    {
        ToolbarGrid.IsVisible = visible;
        AmountTextBox.IsVisible = !visible;
        PreviousPageButton.Classes.Set(Messages.ActiveClass(), visible);
        ZoomInButton.Classes.Set(Messages.ActiveClass(), !visible);
    }

    private void OnPreviewClosed(object? sender, RoutedEventArgs e)
    {
        isAutoValidationEnabled = false;
        SetPreviewState(false);
    }

    /// <summary>
    /// Controls inside an invoice-line row with a string Tag get a key built from the line number
    /// and the tag, such as LineKeyPrefix, 3, separator, tag. Any other control falls back to its
    /// Name, which may be null.
    /// </summary>
    private static string? GetRowLabel(Control control)
    {
        if (control.DataContext is InvoiceLineReviewRow row && control.Tag is string tag)
            return $"{Messages.LineKeyPrefix()}{row.LineNumber}{Messages.LineKeySeparator()}{tag}";

        return control.Name;
    }

    /// <summary>
    /// Only text boxes and combo boxes yield text. Other controls return null.
    /// </summary>
    private static string? GetControlText(Control control)
    {
        return control switch
        {
            TextBox textBox => textBox.Text,
            ComboBox comboBox => comboBox.SelectedItem?.ToString(),
            _ => null
        };
    }

    /// <summary>
    /// True only when the cached fields of the analysis contain an invoice date that parses and
    /// equals the given date.
    /// </summary>
    private bool HasMatchingDate(DocumentAnalysis analysis, DateOnly date)
    {
        return analysisFieldCache.GetOrCreateValue(analysis).TryGetValue(Messages.InvoiceDateFieldKey(), out var text)
            && TryParseDate(text, out var parsed)
            && parsed == date;
    }

    /// <summary>
    /// Adds or removes a clear button on a TextBox (through InnerRightContent) or a ComboBox
    /// (through its adorner). Any other control is ignored.
    /// </summary>
    private void ToggleClearButton(Control control, bool show)
    {
        var state = new ClearButtonState { owner = this, control = control };
        if (state.control is not (TextBox or ComboBox))
            return;

        object? current = state.control is TextBox currentTextBox
            ? currentTextBox.InnerRightContent
            : state.control.GetValue(AdornerLayer.AdornerProperty);
        // Returns early when the control is already in the wanted state: a button present when
        // showing, or nothing present when hiding.
        if (show && current is Button || !show && current is null)
            return;

        Button? button = null;
        if (show)
        {
            button = new Button
            {
                Content = Messages.ClearButtonText(),
                FontSize = 14,
                MinHeight = 22,
                Padding = new Thickness(5, 0),
                Foreground = Brushes.DarkGreen,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        if (button is not null)
        {
            ToolTip.SetTip(button, Messages.ClearButtonToolTip());
            AutomationProperties.SetName(button, Messages.ClearButtonToolTip());
            button.Click += state.OnClick;
        }

        // For a TextBox, a null button removes the inner content.
        if (state.control is TextBox textBox)
        {
            textBox.InnerRightContent = button;
            return;
        }

        // The combo-box button is pushed 24 units in from the right edge, and the adorner is set
        // at local-value priority.
        if (button is not null)
            button.Margin = new Thickness(0, 0, 24, 0);
        state.control.SetValue(AdornerLayer.AdornerProperty, button, BindingPriority.LocalValue);
    }

    /// <summary>
    /// Tries an edited value. It writes the control's text into the cached fields of the current
    /// document under the control's row key, then re-runs review validation.
    /// </summary>
    private void ValidateField(Control control)
    {
        var state = new FieldValidationState { owner = this, control = control };
        if (ReviewWorkspace is null)
            return;
        var key = GetRowLabel(state.control);
        if (key is null)
            return;

        var text = GetControlText(state.control) ?? string.Empty;
        var fields = analysisFieldCache.GetOrCreateValue(ReviewWorkspace.Document);
        fields[key] = text;
        // ValidateReview receives state.ShowFirstIssue. Unless noIssues is true afterwards, the
        // tentative value is removed again so the cache keeps no rejected edit.
        state.noIssues = false;
        ValidateReview(state.ShowFirstIssue);
        if (!state.noIssues)
        {
            fields.Remove(key);
            return;
        }

        // On success, remaining issues are redisplayed without those belonging to this control.
        // The control is then switched from the error style to the corrected style and given a
        // clear button.
        var issues = validationIssues;
        if (issues is not null)
            ShowValidationIssues(issues.Where(state.IsNotForControl).ToArray());

        state.control.Classes.Remove(Messages.ErrorClass());
        DataValidationErrors.ClearErrors(state.control);
        state.control.Classes.Add(Messages.CorrectedClass());
        ToggleClearButton(state.control, true);
        ReviewTextBlock.Text = Messages.FieldCorrectedText();
    }
}
