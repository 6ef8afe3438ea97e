/*
 * Holds the main window's static lookup tables and a set of small event handlers. The tables are a
 * display culture, two lists of review choices, a help address and a label dictionary keyed by
 * field name. The handlers close reader windows and cancel work on shutdown, and they restore the
 * drop-zone border after a drag. Any edit to review text or to a row collection discards the
 * current snapshot. A summary text change resets the review panel, and download progress is handed
 * to the UI thread before touching the slider.
 */
using App.Updates;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Localization;
using LANLARIO.Application;
using LANLARIO.Commercial;
using LANLARIO.Domain;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;

namespace LANLARIO.App;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Resolved once when the type initializes. An unknown culture name throws there, so the whole
    /// window type would then fail to load.
    /// </summary>
    private static readonly CultureInfo displayCulture = CultureInfo.GetCultureInfo(Messages.Hw());

    /// <summary>
    /// Each choice pairs two message strings. The thirteen entries keep their declared order.
    /// </summary>
    private static readonly ReviewChoice[] InvoiceTypeChoices =
    [
        new(Messages.an(), Messages.dH()),
        new(Messages.HX(), Messages.Hx()),
        new(Messages.HY(), Messages.Hy()),
        new(Messages.HZ(), Messages.Hz()),
        new(Messages.hA(), Messages.ha()),
        new(Messages.hB(), Messages.hb()),
        new(Messages.hC(), Messages.hc()),
        new(Messages.hD(), Messages.hd()),
        new(Messages.hE(), Messages.he()),
        new(Messages.hF(), Messages.hf()),
        new(Messages.hG(), Messages.hg()),
        new(Messages.hH(), Messages.hh()),
        new(Messages.hI(), Messages.hi())
    ];

    /// <summary>
    /// Three choices, kept in declared order like the invoice type list.
    /// </summary>
    private static readonly ReviewChoice[] PaymentMeansChoices =
    [
        new(Messages.cK(), Messages.hJ()),
        new(Messages.Cs(), Messages.hj()),
        new(Messages.hK(), Messages.hk())
    ];

    /// <summary>
    /// The single-string Uri constructor throws UriFormatException for a relative or malformed
    /// string, so this must resolve to an absolute address.
    /// </summary>
    private static readonly Uri helpUri = new(Messages.hL());

    /// <summary>
    /// Ordinal comparison makes lookups case-sensitive and independent of culture. Two keys share
    /// one label. Indexer initializers overwrite on a repeated key instead of throwing.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> fieldLabels =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            [Messages.hl()] = Messages.GH(),
            [Messages.CM()] = Messages.Gh(),
            [Messages.Cr()] = Messages.eG(),
            [Messages.hM()] = Messages.GI(),
            [Messages.hm()] = Messages.Gi(),
            [Messages.hN()] = Messages.GJ(),
            [Messages.hn()] = Messages.ey(),
            [Messages.hO()] = Messages.Gr(),
            [Messages.ho()] = Messages.Gs(),
            [Messages.hP()] = Messages.GT(),
            [Messages.hp()] = Messages.Gt(),
            [Messages.hQ()] = Messages.GU(),
            [Messages.hq()] = Messages.Gu(),
            [Messages.hR()] = Messages.GV(),
            [Messages.hr()] = Messages.GW(),
            [Messages.hS()] = Messages.ez(),
            [Messages.hs()] = Messages.Gw(),
            [Messages.hT()] = Messages.GX(),
            [Messages.ht()] = Messages.eZ(),
            [Messages.hU()] = Messages.Gy(),
            [Messages.hu()] = Messages.Gz(),
            [Messages.hV()] = Messages.gA(),
            [Messages.hv()] = Messages.ga(),
            [Messages.hW()] = Messages.gB(),
            [Messages.hw()] = Messages.gb(),
            [Messages.hX()] = Messages.gc(),
            [Messages.hx()] = Messages.GO(),
            [Messages.hY()] = Messages.GO(),
            [Messages.hy()] = Messages.GP(),
            [Messages.hZ()] = Messages.Go(),
            [Messages.hz()] = Messages.Gp(),
            [Messages.IA()] = Messages.GQ(),
            [Messages.Ia()] = Messages.gf(),
            [Messages.IB()] = Messages.gg(),
            [Messages.Ib()] = Messages.gG(),
            [Messages.CT()] = Messages.gH(),
            [Messages.IC()] = Messages.gh(),
            [Messages.Ic()] = Messages.gI(),
            [Messages.ID()] = Messages.gi(),
            [Messages.Id()] = Messages.gJ(),
            [Messages.IE()] = Messages.gj(),
            [Messages.Cu()] = Messages.Fd(),
            [Messages.Cv()] = Messages.gd(),
            [Messages.Cw()] = Messages.gE(),
            [Messages.Cx()] = Messages.ge()
        };

    private void CancelAndDispose(object? sender, EventArgs e)
    {
        // Cancellation runs before disposal, and both steps are skipped quietly when their target
        // is null or not disposable.
        cancellationSource?.Cancel();
        (UpdateService as IDisposable)?.Dispose();
    }

    private void OnDragLeave(object? sender, DragEventArgs e)
    {
        // The brush string is parsed again on every drag-leave.
        IssuesBorder.BorderBrush = Brush.Parse(Messages.dP());
    }

    private void CloseDocuments(object? sender, EventArgs e)
    {
        // Sessions without a reader window are skipped by the null-conditional call.
        foreach (var session in openDocuments)
        {
            session.GetReaderWindow()?.Close();
        }
    }

    internal static void ReplaceAll<T>(ObservableCollection<T> target, IEnumerable<T> values)
    {
        // Clear raises one Reset notification, then each value raises its own Add. For example,
        // target [a, b] with values [c] ends as [c]. If values enumerates target itself, Clear
        // empties it first and the result is empty.
        target.Clear();
        foreach (var value in values)
        {
            target.Add(value);
        }
    }

    private bool ContainsPanelChild(Control control)
    {
        // Only direct children of the panel are checked, not controls nested deeper.
        return LineItemsStackPanel.Children.Contains(control);
    }

    private Task<CommercialStatus> GetStatusAsync()
    {
        // These three wrappers pass the default value as their only argument and return the
        // commercial call's task unchanged.
        return CommercialAccess.StatusAsync(default);
    }

    private Task<CommercialStatus> RefreshStatusAsync()
    {
        return CommercialAccess.RefreshAsync(default);
    }

    private Task<CommercialStatus> DeactivateAsync()
    {
        return CommercialAccess.DeactivateAsync(default);
    }

    private bool IsActiveProfile(LocalMappingProfile profile)
    {
        // Without a workspace or mapping profile, the right side is null.
        return profile.Id == ReviewWorkspace?.MappingProfile?.ProfileId;
    }

    private bool IsSelectedProfile(LocalMappingProfile profile)
    {
        return profile.Id == ReviewWorkspace?.MappingProfile?.ProfileId;
    }

    private void OnReviewTextChanging(object? sender, TextChangingEventArgs e)
    {
        // Any change to review text makes the stored snapshot stale, as do the row-collection
        // handlers below.
        ClearSnapshot();
    }

    private void OnInvoiceLineRowsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        ClearSnapshot();
    }

    private void OnTaxExemptionRowsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        ClearSnapshot();
    }

    private void OnPrecedingInvoiceRowsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        ClearSnapshot();
    }

    private void OnAdjustmentRowsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        ClearSnapshot();
    }

    private void OnReceivedPaymentRowsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        ClearSnapshot();
    }

    private void OnSupportingDocumentRowsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        ClearSnapshot();
    }

    internal static string FormatDate(DetectedField<DateOnly> field)
    {
        // A field without a value shows as empty text rather than a default date.
        if (!field.HasValue)
        {
            return string.Empty;
        }

        // Uses the fixed display culture, so the output does not follow the machine's current
        // culture.
        return field.Value.ToString(Messages.cf(), displayCulture);
    }

    private void OnLoadedReset(object? sender, EventArgs e)
    {
        ResetPagePreview();
    }

    private void OnReviewFieldEdited(object? sender, RoutedEventArgs e)
    {
        // Acts only on controls carrying the marker class, and only while a workspace is loaded.
        if (e.Source is Control control && control.Classes.Contains(Messages.eI()) && ReviewWorkspace is not null)
        {
            var label = GetRowLabel(control);
            // The row label keys the document's cached values. Text equal to the cached value
            // leaves the marking unchanged.
            if (label is not null
                && analysisFieldCache.GetOrCreateValue(ReviewWorkspace.Document).TryGetValue(label, out var value)
                && value != GetControlText(control))
            {
                // The cache entry is removed and the class swapped, so later edits of the same
                // field no longer match this branch.
                analysisFieldCache.GetOrCreateValue(ReviewWorkspace.Document).Remove(label);
                control.Classes.Remove(Messages.eI());
                control.Classes.Add(Messages.eh());
                ToggleClearButton(control, true);
            }
        }
    }

    private void OnSummaryPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Any property other than Text leaves the review panel as it is.
        if (e.Property != TextBlock.TextProperty)
        {
            return;
        }

        // Clears earlier validation results and their displayed issues, hides confirmation and
        // collapses the log.
        validationIssues = null;
        ReviewWrapPanel.Children.Clear();
        ConfirmButton.IsVisible = false;
        LogExpander.IsExpanded = false;
        var text = ReferenceLabel.Text ?? string.Empty;
        // Split always returns at least one element, so index zero is valid even for empty text.
        // For example, "A\nB" shows "A".
        ReviewTextBlock.Text = text.Split('\n')[0];
    }

    private bool HasLinkedField(ValidationIssue issue)
    {
        // Warnings never count, even when a matching control exists.
        return issue.Severity == ValidationSeverity.Error && FindControlForIssue(issue) is not null;
    }

    private void ReportDownloadProgress(int value)
    {
        // The owner and value are captured in a helper so that Apply can run later on the UI
        // thread. Post queues the work and returns without waiting.
        var setter = new SliderSetter();
        setter.owner = this;
        setter.value = value;
        Dispatcher.UIThread.Post(setter.Apply, default(DispatcherPriority));
    }
}
