/*
 * Marks review input controls as modified or in error, lists the blocking validation issues as
 * buttons grouped by category, and steps the user through them. ShowValidationIssues drops
 * warnings and duplicates, writes summaries to ReferenceLabel and ReviewTextBlock, then calls
 * HighlightIssueControls, which resolves each issue to a control through FindControlForIssue and
 * records it in pendingTooltips. The stored validationIssues array and the IssueStepIndex counter
 * carry state between SelectNextIssue, NavigateToIssue and BringControlIntoView.
 * BringControlIntoView expands enclosing expanders, forces layout, re-applies highlights and
 * defers scrolling and focus to the dispatcher. Separate handlers fill the diagnostics panel and
 * start the tour.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.VisualTree;
using LANLARIO.Application;
using LANLARIO.Ocr;
using LANLARIO.Domain;
using LANLARIO.EInvoice;
using LANLARIO.Pdf;
using System.ComponentModel;
using System.Runtime.InteropServices;
using App.Updates;

namespace LANLARIO.App;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Both input boxes get OnReviewFieldEdited and their own TextBoxFocusHandler on LostFocus, so
    /// each handler instance knows which box it validates and which window owns it.
    /// </summary>
    private void HookInputEvents()
    {
        var textBoxes = new[] { PrimaryInputTextBox, SecondaryInputTextBox };
        foreach (var textBox in textBoxes)
        {
            textBox.LostFocus += OnReviewFieldEdited;
            textBox.LostFocus += new TextBoxFocusHandler { input = textBox, owner = this }.ValidateOnLostFocus;
        }

        // The final argument true (handledEventsToo) lets text and selection changes inside
        // line-item rows reach OnReviewFieldEdited even after inner controls mark them handled.
        LineItemsStackPanel.AddHandler(TextBox.TextChangedEvent, OnReviewFieldEdited, RoutingStrategies.Direct | RoutingStrategies.Bubble, true);
        LineItemsStackPanel.AddHandler(SelectingItemsControl.SelectionChangedEvent, OnReviewFieldEdited, RoutingStrategies.Direct | RoutingStrategies.Bubble, true);
        ReferenceLabel.PropertyChanged += OnSummaryPropertyChanged;
    }

    /// <summary>
    /// Compares every TextBox under LineItemsStackPanel with the cached original value for its row
    /// label and toggles the Modified class; the clear button is hidden only when the box is
    /// neither modified nor in error.
    /// </summary>
    private void UpdateInvalidHighlights()
    {
        // Without a review workspace originalFields is null, so no box is marked modified.
        var originalFields = ReviewWorkspace is not null ? analysisFieldCache.GetOrCreateValue(ReviewWorkspace.Document) : null;
        foreach (var control in LineItemsStackPanel.GetVisualDescendants().OfType<Control>().Where(static control => control is TextBox))
        {
            var field = GetRowLabel(control);
            // A box already in ValidationError never counts as changed, so error styling takes
            // precedence over Modified.
            var changed = originalFields is not null
                && field is not null
                && originalFields.TryGetValue(field, out var originalValue)
                && originalValue != GetControlText(control)
                && !control.Classes.Contains(ValidationError);
            control.Classes.Set(Modified, changed);
            if (changed)
            {
                ToggleClearButton(control, true);
            }
            else if (!control.Classes.Contains(ValidationError))
            {
                ToggleClearButton(control, false);
            }
        }
    }

    /// <summary>
    /// pendingTooltips is the record of what HighlightIssueControls marked, so only those controls
    /// are reset here; IssueStepIndex also returns to 0.
    /// </summary>
    private void ClearErrorHighlights()
    {
        foreach (var (control, message) in pendingTooltips)
        {
            control.Classes.Remove(ValidationError);
            ToggleClearButton(control, false);
            DataValidationErrors.ClearErrors(control);
        }

        pendingTooltips.Clear();
        IssueStepIndex = 0;
    }

    private void ShowValidationIssues(IReadOnlyList<ValidationIssue> issues)
    {
        ClearErrorHighlights();
        ReviewWrapPanel.Children.Clear();
        ConfirmButton.IsVisible = false;
        // Anything other than Warning counts as blocking; issues sharing code, field and message
        // collapse to one.
        var blockingIssues = issues.Where(static issue => issue.Severity != ValidationSeverity.Warning)
            .DistinctBy(static issue => (issue.Code, issue.Field, issue.Message))
            .ToArray();
        // With no blocking issues the full list, warnings included, is still stored for stepping,
        // and only the modified markers are refreshed.
        if (blockingIssues.Length == 0)
        {
            ReferenceLabel.Text = UiT.BlockingIssuesNone;
            validationIssues = issues.ToArray();
            UpdateInvalidHighlights();
            return;
        }

        ReferenceLabel.Text = string.Join(Environment.NewLine, blockingIssues.Select(static issue => issue.Message));
        HighlightIssueControls(blockingIssues);
        // The headline counts categories, not issues: two Seller issues and one line issue give "2
        // invoice issues".
        var groups = blockingIssues.GroupBy(GetIssueCategory).ToArray();
        ReviewTextBlock.Text = groups.Length == 1 ? "1 invoice issue" : $"{groups.Length} invoice issues";
        // Only Error severity is appended to the headline, although every non-warning severity is
        // counted.
        var firstIssue = blockingIssues.FirstOrDefault(static issue => issue.Severity == ValidationSeverity.Error);
        if (firstIssue is not null)
        {
            ReviewTextBlock.Text += $" · {firstIssue.Message}";
        }
        foreach (var group in groups)
        {
            var messageCount = group.Select(static issue => issue.Message).Distinct().Count();
            var location = group.Select(FormatIssueLocation).FirstOrDefault(static candidate => !string.IsNullOrWhiteSpace(candidate));
            var locate = new Button
            {
                Content = location is null
                    ? group.Key + " — " + messageCount + (messageCount == 1 ? " problem" : " problems")
                    : location + (messageCount <= 1 ? string.Empty : $" (+{messageCount - 1} more)"),
                FontSize = 12,
                MinHeight = 24,
                Margin = new Thickness(0, 0, 5, 3),
                Padding = new Thickness(7, 2)
            };
            // Each button jumps to the first issue of its own group.
            locate.Click += (_, _) => NavigateToIssue(group.First());
            ReviewWrapPanel.Children.Add(locate);
        }

        // Confirm is shown only if at least one issue resolved to a control.
        ConfirmButton.IsVisible = pendingTooltips.Count > 0;
        validationIssues = issues.ToArray();
    }

    /// <summary>
    /// Only the first issue resolving to a given control sets its error message; later issues for
    /// the same control are skipped.
    /// </summary>
    private void HighlightIssueControls(IEnumerable<ValidationIssue> issues)
    {
        // ClearErrorHighlights resets IssueStepIndex to 0, so the step position is saved and restored
        // here. Re-highlighting from BringControlIntoView then does not restart SelectNextIssue at
        // the first issue.
        var savedNavigationIndex = IssueStepIndex;
        ClearErrorHighlights();
        IssueStepIndex = savedNavigationIndex;
        // Warnings are filtered again because BringControlIntoView passes the full stored list.
        foreach (var issue in issues.Where(static issue => issue.Severity != ValidationSeverity.Warning))
        {
            if (FindControlForIssue(issue) is not { } control || pendingTooltips.Any(existing => existing.Item1 == control))
            {
                continue;
            }

            // Modified is removed first so a control never carries both classes.
            control.Classes.Remove(Modified);
            control.Classes.Add(ValidationError);
            ToggleClearButton(control, true);
            DataValidationErrors.SetErrors(control, [issue.Message]);
            pendingTooltips.Add((control, issue.Message));
        }

        // Refreshes the modified markers on controls that did not receive an error.
        UpdateInvalidHighlights();
    }

    /// <summary>
    /// Switches to the invoice tab only for line-item fields, the only ones FormatIssueLocation
    /// returns a location for.
    /// </summary>
    private void NavigateToIssue(ValidationIssue issue)
    {
        if (FormatIssueLocation(issue) is not null)
        {
            SelectTab(invoiceTabGroup);
        }

        if (FindControlForIssue(issue) is { } control)
        {
            BringControlIntoView(control);
        }
    }

    private void SelectNextIssue(object? sender, RoutedEventArgs e)
    {
        // Steps only through issues HasLinkedField accepts, one per field, falling back to the
        // message as key when Field is null.
        var blockingIssues = validationIssues?.Where(HasLinkedField)
            .DistinctBy(static issue => issue.Field ?? issue.Message)
            .ToArray();
        if (blockingIssues is not { Length: > 0 })
        {
            return;
        }

        // The post-increment plus modulo wraps around: with 3 issues and IssueStepIndex at 4, index
        // 1 is shown and IssueStepIndex becomes 5.
        var issue = blockingIssues[IssueStepIndex++ % blockingIssues.Length];
        var location = FormatIssueLocation(issue);
        if (location is not null)
        {
            SelectTab(invoiceTabGroup);
        }
        ReviewTextBlock.Text = (location is null ? string.Empty : location + " ↔ ") + issue.Message;
        if (FindControlForIssue(issue) is { } control)
        {
            BringControlIntoView(control);
        }
    }

    private void BringControlIntoView(Control control)
    {
        // The issue is looked up before re-highlighting so the control can be resolved again
        // afterwards.
        var issue = validationIssues?.FirstOrDefault(candidate => ReferenceEquals(FindControlForIssue(candidate), control));
        NavigateToTag(control);
        // Both logical and visual ancestor chains are searched; Distinct keeps an expander found
        // in both from being handled twice.
        foreach (var expander in control.GetLogicalAncestors().OfType<Expander>().Concat(control.GetVisualAncestors().OfType<Expander>()).Distinct())
        {
            expander.IsExpanded = true;
        }

        // Forces measure and arrange so newly expanded content exists as visual descendants before
        // FindControlForIssue searches them.
        UpdateLayout();
        var issues = validationIssues;
        if (issues is not null)
        {
            HighlightIssueControls(issues);
        }

        if (issue is not null)
        {
            // Uses whatever control the issue resolves to after layout, falling back to the one
            // passed in.
            control = FindControlForIssue(issue) ?? control;
        }

        // Posting at Loaded priority runs scrolling and focus after pending layout work has
        // finished.
        Dispatcher.UIThread.Post(() =>
        {
            control.BringIntoView();
            control.Focus();
        }, DispatcherPriority.Loaded);
    }

    private static string? FormatIssueLocation(ValidationIssue issue)
    {
        var match = System.Text.RegularExpressions.Regex.Match(issue.Field ?? string.Empty, "^Lines\\[(\\d+)\\]\\.(.+)$");
        return !match.Success || !int.TryParse(match.Groups[1].Value, out var lineIndex) ? null : $"Line {lineIndex + 1} · {match.Groups[2].Value switch { "Description" or "ItemName" => UiT.Description, "Quantity" => UiT.Qty, "UnitPrice" or "NetUnitPrice" => UiT.NetPrice, "LineNetAmount" => UiT.LineNet, "VatRate" => UiT.VatRateShort, "VatAmount" => UiT.LineVat, "LineGrossAmount" => UiT.LineGross, _ => match.Groups[2].Value }}";
    }

    /// <summary>
    /// Resolves in order: the fieldLabels map, the fixed name switch, the line-item patterns, then
    /// prefix fallbacks, else null.
    /// </summary>
    private Control? FindControlForIssue(ValidationIssue issue)
    {
        var field = issue.Field ?? string.Empty;
        if (fieldLabels.TryGetValue(field, out var mappedName))
        {
            return this.FindControl<Control>(mappedName);
        }

        var controlName = field switch
        {
            "BuyerCountry" => "BuyerCountryBox",
            "CurrencyCode" => "CurrencyCodeBox",
            "DocumentType" => "DocumentTypeBox",
            "InvoiceNumber" => "InvoiceNumberBox",
            "IssueDate" => "IssueDateBox",
            "PaymentDueDate" => "PaymentDueDateBox",
            "PaymentReference" => "PaymentReferenceBox",
            "PurchaseOrderNumber" => "PurchaseOrderNumberBox",
            "SellerCity" => "SellerCityBox",
            "SellerCountry" => "SellerCountryBox",
            "SellerName" => "SellerNameBox",
            "SellerTaxIdentifier" => "SellerTaxIdentifierBox",
            "SellerPostalCode" => "SellerPostalCodeBox",
            "SellerStreetAddress" => "SellerStreetBox",
            "BuyerCity" => "BuyerCityBox",
            "BuyerName" => "BuyerNameBox",
            "BuyerTaxIdentifier" => "BuyerTaxIdentifierBox",
            "BuyerPostalCode" => "BuyerPostalCodeBox",
            "BuyerStreetAddress" => "BuyerStreetBox",
            "ProjectReference" => "ProjectReferenceBox",
            "SaleOrderNumber" or "SaleOrderNumberAction" => "SaleOrderNumberBox",
            "VatCategoryCode" => "VatCategoryCodeBox",
            "VatExemptionReasonCode" => "VatExemptionReasonCodeBox",
            _ => null
        };
        if (controlName is not null)
        {
            return this.FindControl<Control>(controlName);
        }

        // Both patterns use a 100 ms timeout; exceeding it throws RegexMatchTimeoutException.
        var match = System.Text.RegularExpressions.Regex.Match(field, "^Lines\\[(\\d+)\\]\\.(.+)$", System.Text.RegularExpressions.RegexOptions.None, TimeSpan.FromMilliseconds(100));
        var rowMatch = System.Text.RegularExpressions.Regex.Match(issue.Message, "Invoice line (\\d+)\\.", System.Text.RegularExpressions.RegexOptions.None, TimeSpan.FromMilliseconds(100));
        if (match.Success || rowMatch.Success)
        {
            // A field path picks the n-th row by zero-based index, with null when out of range;
            // otherwise the first row MatchesLineNumber accepts is used.
            var row = match.Success
                ? invoiceLineRows.ElementAtOrDefault(int.Parse(match.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture))
                : invoiceLineRows.FirstOrDefault(new ControlLookupState { match = rowMatch }.MatchesLineNumber);
            // From a message like "...: Quantity must be positive" the first word after the last
            // colon is taken; NetUnitPrice maps to the UnitPrice tag and any other word except
            // Quantity to LineNetAmount.
            var rowField = match.Success ? match.Groups[2].Value : issue.Message.Split(':').Last().Trim().Split(' ')[0] switch { "Quantity" => "Quantity", "NetUnitPrice" => "UnitPrice", _ => "LineNetAmount" };
            // The cell is the descendant bound to that row whose string Tag names the field; if
            // none matches, the whole list is returned.
            return InvoiceLinesList.GetVisualDescendants().OfType<Control>().FirstOrDefault(control => ReferenceEquals(control.DataContext, row) && control.Tag as string == rowField) ?? InvoiceLinesList;
        }
        if (field.StartsWith("Seller", StringComparison.Ordinal))
        {
            return SellerPanel;
        }
        if (field.StartsWith("Buyer", StringComparison.Ordinal))
        {
            return BuyerNameBox;
        }
        // Reached only by fields starting with Line that are not in the Lines[n].Name form and
        // mention no line number.
        if (field.StartsWith("Line", StringComparison.Ordinal))
        {
            return InvoiceLinesPanel;
        }
        // An exact PurchaseOrderNumber already returned from the switch, so only longer field
        // names reach this check.
        if (field.StartsWith("PurchaseOrderNumber", StringComparison.Ordinal)) return ReviewItemsControl;
        if (field.StartsWith("PaymentReference", StringComparison.Ordinal)) return AdjustmentsList;
        if (field.StartsWith("DocumentTotals", StringComparison.Ordinal) || field.StartsWith("ValidationConsistency", StringComparison.Ordinal)) return SuggestionsItemsControl;
        return null;
    }

    private static string GetIssueCategory(ValidationIssue issue)
    {
        var field = issue.Field ?? string.Empty;
        // BuyerCountry is tested before the Buyer prefix, so it lands under invoice data rather
        // than buyer.
        if (field.StartsWith("Seller", StringComparison.Ordinal) || field == "BuyerCountry")
        {
            return UiT.BusinessPartiesInvoiceData;
        }

        if (field.StartsWith("Buyer", StringComparison.Ordinal) || field.StartsWith("CommercialReferences", StringComparison.Ordinal))
        {
            return UiT.BusinessPartiesBuyer;
        }

        if (field.StartsWith("Line", StringComparison.Ordinal) || field.StartsWith("VatSummaries", StringComparison.Ordinal))
        {
            return UiT.LinesVat;
        }

        if (field.StartsWith("PaymentTerms", StringComparison.Ordinal) || field.StartsWith("PaymentInstructions", StringComparison.Ordinal))
        {
            return UiT.PaymentTerms;
        }

        // ValidationConsistency must match exactly here, while FindControlForIssue accepts it as a
        // prefix.
        if (field.StartsWith("DocumentTotals", StringComparison.Ordinal) || field == "ValidationConsistency")
        {
            return UiT.TotalsAllowances;
        }

        // Fields matching no prefix, including a null field, fall into the global category.
        return UiT.GlobalIssues;
    }

    private void OnPrimaryActionClick(object? sender, RoutedEventArgs e)
    {
        // Ignored while busy.
        if (IsBusy)
        {
            return;
        }

        ShowMessage(UiT.DiagnosticCopied, UiT.DiagnosticCopyFailed, false, false);
    }

    private void OnCopyDiagnosticsClick(object? sender, RoutedEventArgs e)
    {
        if (IsBusy)
        {
            return;
        }

        ShowMessage(UiT.DiagnosticDetailsCopied, UiT.DiagnosticDetailsCopyFailed, false, false);
        // Lists app version, OS, process architecture, .NET runtime and a license word chosen by
        // TrialPolicy.IsExportLimitEnabled, each on its own line, followed by the startup timing
        // report.
        var diagnostic = $"Version: {GetAppVersion()}{Environment.NewLine}{Environment.OSVersion.VersionString}{Environment.NewLine}{RuntimeInformation.ProcessArchitecture}{Environment.NewLine}.NET {Environment.Version}{Environment.NewLine}{(TrialPolicy.IsExportLimitEnabled ? "licensed" : "trial")}{Environment.NewLine}";
        SeptenaryTextBox.Text = diagnostic + StartupTimingReporter.ReportText;
        OctonaryTextBlock.Text = string.Empty;
        SeptenaryStackPanel.IsVisible = true;
    }

    private void OnDismissClick(object? sender, RoutedEventArgs e)
    {
        // Dismissing starts the tour.
        StartTour();
    }
}
