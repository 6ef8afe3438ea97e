/*
 * Nested helper classes of MainWindow each hold a few public fields (usually the owner window plus
 * a control, row or path) that are set before their methods run. The methods then serve as event
 * handlers, LINQ predicates or callbacks for async writers. The validation helpers match issues to
 * controls through owner.FindControlForIssue. The file helpers wrap byte writes as stream
 * callbacks for FileAccessor.WriteOutputFile. The activation dialog runs a two-step trial flow
 * through owner.CommercialAccess: request a code, then register with it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Updates;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using LANLARIO.Application;
using LANLARIO.Commercial;
using LANLARIO.Contracts;
using LANLARIO.Domain;
using LANLARIO.EInvoice;
using System.Text.RegularExpressions;
using Messages = global::Localization.Messages;

namespace LANLARIO.App;
public sealed partial class MainWindow : Window
{
    private sealed partial class AllocationEditFactory
    {
        /// <summary>
        /// Id, VAT category and the exemption fields are copied unchanged, and the four amounts go
        /// through Parser.AmountParser. Each amount gets a label built from the one-based discount
        /// position (Index + 1) and allocation position, so Index 0 with allocationIndex 2 yields a
        /// label naming discount 1, allocation 3.
        /// </summary>
        internal ReceivedPaymentAllocationEdit BuildAllocationEdit(ReceivedPaymentAllocationReviewRow row, int allocationIndex)
        {
            return new ReceivedPaymentAllocationEdit(
                row.Id,
                row.VatCategory,
                Parser.AmountParser(row.VatRate, $"{Messages.DiscountLabel()}{Index + 1}{Messages.AllocationLabel()}{allocationIndex + 1}{Messages.VatRateLabel()}"),
                Parser.AmountParser(row.NetAmount, $"{Messages.DiscountLabel()}{Index + 1}{Messages.AllocationLabel()}{allocationIndex + 1}{Messages.NetReductionLabel()}"),
                Parser.AmountParser(row.TaxAmount, $"{Messages.DiscountLabel()}{Index + 1}{Messages.AllocationLabel()}{allocationIndex + 1}{Messages.TaxLabel()}"),
                Parser.AmountParser(row.GrossAmount, $"{Messages.DiscountLabel()}{Index + 1}{Messages.AllocationLabel()}{allocationIndex + 1}{Messages.GrossLabel()}"),
                row.ExemptionReason,
                row.ExemptionReasonCode);
        }
    }

    private sealed class PageRenderContext
    {
        public MainWindow owner;
        public byte[] data;
        public int length;
        public CancellationTokenSource cancellationSource;

        /// <summary>
        /// The token comes from cancellationSource, so cancelling that source cancels this render;
        /// length is passed alongside data rather than derived from it.
        /// </summary>
        internal Task<DocumentAnalysisResult> ParseAsync()
        {
            return owner.PageRenderFunc(data, length, cancellationSource.Token);
        }
    }

    private sealed class ClearButtonState
    {
        public MainWindow owner;
        public Control control;

        /// <summary>
        /// Clicking re-runs validation for the one control this instance was created for.
        /// </summary>
        internal void OnClick(object sender, RoutedEventArgs e)
        {
            owner.ValidateField(control);
        }
    }

    private sealed class FieldValidationState
    {
        public MainWindow owner;
        public Control control;
        public bool noIssues;

        /// <summary>
        /// Only error-severity issues mapped to this control count. When none is found, noIssues
        /// becomes true and ReviewTextBlock keeps whatever text it already had.
        /// </summary>
        internal void ShowFirstIssue(IReadOnlyList<ValidationIssue> issues)
        {
            var issue = issues.FirstOrDefault(IsErrorForControl);
            noIssues = issue is null;
            if (issue is not null)
            {
                owner.ReviewTextBlock.Text = issue.Message;
            }
        }

        internal bool IsErrorForControl(ValidationIssue issue)
        {
            return issue.Severity == ValidationSeverity.Error && owner.FindControlForIssue(issue) == control;
        }

        /// <summary>
        /// Unlike IsErrorForControl, severity is ignored here; any issue mapped to a different
        /// control, or to none, returns true.
        /// </summary>
        internal bool IsNotForControl(ValidationIssue issue)
        {
            return !(owner.FindControlForIssue(issue) == control);
        }
    }

    private sealed class TextBoxFocusHandler
    {
        public TextBox input;
        public MainWindow owner;

        /// <summary>
        /// VatIdSyntax.Error returns null for valid text, and a null Text is replaced by the
        /// default text before checking.
        /// </summary>
        internal void ValidateOnLostFocus(object sender, FocusChangedEventArgs e)
        {
            string error = VatIdSyntax.Error(input.Text ?? Messages.DefaultText());
            if (error == null)
            {
                // The && order matters: the error class is removed, and errors cleared, only when
                // no pending tooltip targets this input. The styling is reset only if the class
                // was actually present, and the clear button then follows the highlight class.
                if (!owner.pendingTooltips.Any(IsSameControl) && input.Classes.Remove(Messages.ErrorClass()))
                {
                    DataValidationErrors.ClearErrors(input);
                    owner.ToggleClearButton(input, input.Classes.Contains(Messages.HighlightClass()));
                }
                return;
            }
            // Highlight is removed before the error class is added so the input never shows both
            // styles at once; the clear button is forced visible while the error stands.
            input.Classes.Remove(Messages.HighlightClass());
            input.Classes.Add(Messages.ErrorClass());
            DataValidationErrors.SetErrors(input, new[] { error });
            owner.ToggleClearButton(input, true);
            owner.ReviewTextBlock.Text = error;
        }

        /// <summary>
        /// Matches by control reference only; the string half of the tuple is ignored.
        /// </summary>
        internal bool IsSameControl((Control, string) entry)
        {
            return entry.Item1 == input;
        }
    }

    private sealed class IssueGroupHandler
    {
        public IGrouping<string, ValidationIssue> issueGroup;
        public MainWindow owner;

        internal void NavigateToIssue(object sender, RoutedEventArgs e)
        {
            // Prefers the first issue in the group that has a label and falls back to the first
            // issue otherwise; a group from GroupBy is never empty, so First does not throw.
            var issue = issueGroup.FirstOrDefault(DelegateCache.Instance.HasLabel) ?? issueGroup.First();
            // The issue tab is selected only when the issue has a formattable location.
            if (MainWindow.FormatIssueLocation(issue) != null)
            {
                owner.SelectTab(Messages.IssueTab());
            }
            var control = owner.FindControlForIssue(issue);
            if (control != null)
            {
                owner.BringControlIntoView(control);
                return;
            }
            // With no control to scroll to, expanding the log is the fallback so the issue is
            // still visible.
            owner.LogExpander.IsExpanded = true;
        }
    }

    private sealed class ControlMatchState
    {
        public Control control;

        internal bool Matches((Control, string) entry)
        {
            return entry.Item1 == control;
        }
    }

    private sealed class ControlFocuser
    {
        public MainWindow owner;
        public Control control;

        internal bool IsForControl(ValidationIssue issue)
        {
            return owner.FindControlForIssue(issue) == control;
        }

        internal void FocusControl()
        {
            // The control is scrolled into view before focusing so the focused field is on screen.
            control.BringIntoView();
            control.Focus();
        }
    }

    private sealed class ControlLookupState
    {
        public Match match;

        internal bool MatchesLineNumber(InvoiceLineReviewRow row)
        {
            return row.LineNumber.ToString() == match.Groups[1].Value;
        }
    }

    private sealed class ControlSearchState
    {
        public InvoiceLineReviewRow row;
        public string tag;

        internal bool MatchesRowTag(Control control)
        {
            // Reference equality: only the control bound to this exact row instance matches.
            return control.DataContext == row && control.Tag as string == tag;
        }
    }

    private sealed class ByteContentWriter
    {
        public byte[] content;

        internal Task WriteBytesAsync(Stream stream, CancellationToken cancellationToken)
        {
            // Writes the whole array; AsTask turns the ValueTask into the Task the writer callback
            // signature expects.
            return stream.WriteAsync(content, cancellationToken).AsTask();
        }
    }

    private sealed class FileEnsurer
    {
        public string path;

        internal bool PathExists()
        {
            return File.Exists(path);
        }

        internal void EnsureFileCreated()
        {
            // CreateDirectory builds any missing parent folders and does nothing if they exist.
            // OpenOrCreate leaves an existing file's content intact, and the empty using block
            // only makes sure the file exists before closing it.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (File.Open(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
            {
            }
        }
    }

    private sealed class ActivationDialog
    {
        public Window window;
        public Button requestButton;
        public MainWindow owner;
        public TextBox emailBox;
        public TextBox codeBox;
        public Button registerButton;
        public TextBlock statusText;

        internal void OnCancel(object sender, RoutedEventArgs e)
        {
            // A false result tells the caller the dialog was cancelled.
            window.Close(false);
        }

        internal async void OnRequestCode(object sender, RoutedEventArgs e)
        {
            // Disabling the button while the request runs prevents a second send; finally
            // re-enables it whether the call succeeded or threw.
            requestButton.IsEnabled = false;
            try
            {
                // The default token makes the request uncancellable from the dialog, and the email
                // is trimmed before sending.
                await owner.CommercialAccess.RequestTrialCodeAsync((emailBox.Text ?? Messages.DefaultText()).Trim(), default);
                // Showing the code box and register button is the second step of the flow, and it
                // is reached only after a successful request.
                codeBox.IsVisible = registerButton.IsVisible = true;
                statusText.Text = Messages.TrialCodeSent();
            }
            catch
            {
                // Every exception is caught and reported the same way, so the dialog stays open
                // for a retry.
                statusText.Text = Messages.TrialCodeFailed();
            }
            finally
            {
                requestButton.IsEnabled = true;
            }
        }

        internal async void OnRegister(object sender, RoutedEventArgs e)
        {
            // Both buttons are disabled so neither a new code request nor a second registration
            // can start mid-call.
            registerButton.IsEnabled = requestButton.IsEnabled = false;
            try
            {
                await owner.CommercialAccess.RegisterTrialAsync(
                    (emailBox.Text ?? Messages.DefaultText()).Trim(),
                    (codeBox.Text ?? Messages.DefaultText()).Trim(),
                    default);
                // Closing with true signals a completed registration; on failure the dialog stays
                // open with the error text.
                window.Close(true);
            }
            catch
            {
                statusText.Text = Messages.TrialRegisterFailed();
            }
            finally
            {
                registerButton.IsEnabled = requestButton.IsEnabled = true;
            }
        }
    }

    private sealed class SliderSetter
    {
        public int value;
        public MainWindow owner;

        internal void Apply()
        {
            // Only the progress bar value is set; the instance carries the value to assign when
            // Apply is invoked later.
            owner.QuaternaryProgressBar.Value = value;
        }
    }

    private sealed class InvoiceFileWriter
    {
        public string path;
        public GeneratedEInvoice invoice;

        internal Task SaveAsync(CancellationToken cancellationToken)
        {
            // WriteContentAsync is handed over as the callback, and FileAccessor.WriteOutputFile
            // supplies the stream it writes into.
            return FileAccessor.WriteOutputFile(path, WriteContentAsync, cancellationToken);
        }

        internal Task WriteContentAsync(Stream stream, CancellationToken cancellationToken)
        {
            return stream.WriteAsync(invoice.Content, cancellationToken).AsTask();
        }
    }

    private sealed class ExportContext
    {
        public MainWindow owner;
        public string outputPath;
        public WorkspacePaths paths;
        public string sellerName;
        public string archivePath;

        /// <summary>
        /// The steps run in order. The window's PDF bytes are written to outputPath before the
        /// worker is given that path, and that write uses CancellationToken.None, so cancellation
        /// cannot interrupt it. The worker then builds the e-invoice from the review workspace's
        /// invoice. Finally, the file it produced is copied into archivePath through
        /// WriteOutputFile.
        /// </summary>
        internal async Task ExportAsync(WorkerPermitIssuer permit, CancellationToken cancellationToken)
        {
            await File.WriteAllBytesAsync(outputPath, owner.PdfBytes, CancellationToken.None);
            var built = await new LocalZugferdWorkerClient(paths.GetJavaLauncher(), paths.GetEInvoiceWorker(), null, permit).GenerateAsync(owner.ReviewWorkspace.Invoice, outputPath, sellerName, cancellationToken);
            await FileAccessor.WriteOutputFile(archivePath, async (Stream stream, CancellationToken token) => { await using var source = File.OpenRead(built.FullPath); await source.CopyToAsync(stream, token); }, cancellationToken);
        }
    }

    private sealed class LineFieldFocuser
    {
        public MainWindow owner;
        public InvoiceLineReviewRow row;

        internal void FocusFirstField()
        {
            // The layout pass runs first so the visual tree holds this row's text boxes before the
            // search. If none matches, the null-conditional calls make this a no-op.
            owner.UpdateLayout();
            var field = owner.InvoiceLinesList.GetVisualDescendants().OfType<TextBox>().FirstOrDefault(IsFieldForRow);
            field?.BringIntoView();
            field?.Focus();
        }

        internal bool IsFieldForRow(TextBox box)
        {
            return box.DataContext == row && box.Tag as string == Messages.LineFieldTag();
        }
    }

    private sealed class LinePrefixMatcher
    {
        public InvoiceLineReviewRow line;

        internal bool StartsWithLinePrefix(string key)
        {
            return key.StartsWith($"{Messages.LinePrefix()}{line.LineNumber}{Messages.LineSuffix()}", StringComparison.Ordinal);
        }
    }

    private sealed partial class AdjustmentEditFactory
    {
        /// <summary>
        /// Shared list that AddIssue appends to; it must be assigned before any parse method runs.
        /// </summary>
        public List<ValidationIssue> issues;

        internal void AddIssue(string fieldPath, string message)
        {
            issues.Add(new ValidationIssue(Messages.ReviewIssueCode(), message, ValidationSeverity.Error, fieldPath));
        }

        internal DetectedField<decimal> ParseDetectedDecimal(DetectedField<decimal> field, string text, string label, string fieldPath, bool required = true)
        {
            // An optional field left blank counts as absent and adds no issue.
            if (!required && string.IsNullOrWhiteSpace(text))
            {
                return Detected.Missing<decimal>(null);
            }
            if (TryParseAmount(text, out decimal value))
            {
                // On success the user's value is applied to the existing detected field rather
                // than a new field being created.
                return field.WithUserValue(value);
            }
            // A blank required field is reported as missing, unparseable text as invalid. Both
            // cases return a missing field, so the issues list is the only way to tell them apart.
            AddIssue(fieldPath, string.IsNullOrWhiteSpace(text) ? label + Messages.MissingSuffix() : label + Messages.InvalidSuffix());
            return Detected.Missing<decimal>(null);
        }

        internal decimal? ParseNullableDecimal(string text, string label)
        {
            // Blank text means no value and raises no issue.
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            if (!TryParseAmount(text, out decimal value))
            {
                // The label serves as both the issue's field path and its message prefix.
                // Returning null here looks the same to the caller as blank input, so only the
                // recorded issue marks the failure.
                AddIssue(label, label + Messages.InvalidNumberSuffix());
                return null;
            }
            return value;
        }
    }
}
