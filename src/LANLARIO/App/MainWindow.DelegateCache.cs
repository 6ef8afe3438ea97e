/*
 * Collects small helpers that MainWindow uses as delegate targets and as state holders for
 * callbacks. A singleton offers stateless predicates, projections and process launchers over
 * validation issues, document pages, storage files, review sessions and controls. Small classes
 * carry public fields that must be set before one of their methods is handed out as a callback.
 * Document loading runs ReadDocument on the thread pool through a loader object. Learning loads
 * the stored mapping profiles, applies them, runs a learner, then saves the renamed result. The
 * amount calculator parses dates and months from review rows and reports each bad value through a
 * callback instead of throwing.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using App.Updates;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using LANLARIO.Application;
using LANLARIO.Commercial;
using LANLARIO.Contracts;
using LANLARIO.Domain;
using Messages = Localization.Messages;

namespace LANLARIO.App;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Pairs a control with a name and tag; the Get methods just return the positional properties
    /// so they can be used as method groups.
    /// </summary>
    private sealed record ControlEntry(Control Control, string Name, string Tag)
    {
        public Control GetControl() => Control;
        public string GetName() => Name;
        public string GetTag() => Tag;
    }

    [Serializable]
    private sealed class DelegateCache
    {
        /// <summary>
        /// Nullable static slots whose signatures match the instance methods below; each starts
        /// null and nothing in this class assigns them.
        /// </summary>
        public static Action<ProcessStartInfo>? StartProcessAction;
        public static Func<string, byte[], Task<DocumentResult>>? LoadDocumentTask;
        public static Func<Uri, bool>? OpenUriPredicate;
        public static Action<ProcessStartInfo>? StartProcessAlternate;
        public static Func<string, byte[], Task<DocumentResult>>? LoadDocumentTaskAlternate;
        public static Func<Uri, bool>? OpenUriPredicateAlt;
        public static Func<ValidationIssue, bool>? IsErrorIssue;
        public static Func<ValidationIssue, bool>? IsErrorIssueAlt;
        public static Func<DocumentPage, string>? PageText2;
        public static Func<TaxBreakdown, bool>? IsOrdinaryCategory2;
        public static Func<ExtractionReviewNote, bool>? MatchesReviewCode2;
        public static Func<DocumentPage, bool>? UsedOcr2;
        public static Func<DocumentPage, int>? ElementCount2;
        public static Func<EvidenceReference, string>? FormatEvidence2;
        public static Func<string, string>? WithPrefix2;
        public static Func<ValidationIssue, bool>? IsErrorIssueSecond;
        public static Func<ValidationIssue, (string, string)>? CodeAndField2;
        public static Func<ValidationIssue, bool>? IsErrorIssueThird;
        public static Func<IStorageFile, bool>? IsSupportedFile2;
        public static Func<IStorageFile, StreamSource>? ToSourceFile2;
        public static Func<ReviewSession, long>? GetContentLength2;
        public static Func<ReviewSession, bool>? HasContent2;
        public static Func<Control, bool>? HasSuffixName2;
        public static Func<Control, bool>? IsTextInput2;
        public static Func<ValidationIssue, bool>? HasIssueCode2;
        public static Func<ValidationIssue, (string, string, string)>? CodeFieldMessage2;
        public static Func<ValidationIssue, string>? IssueLabel2;
        public static Func<ValidationIssue, bool>? HasSecondaryCode2;
        public static Func<ValidationIssue, string>? FieldOrMessage2;
        public static Func<string, bool>? IsNotNull2;
        public static Func<ValidationIssue, bool>? IsErrorIssueFourth;
        public static Func<ValidationIssue, bool>? HasLabel2;
        public static Func<ValidationIssue, string>? DescribeIssue;
        public static Func<ControlEntry, bool>? IsControlVisible2;
        /// <summary>
        /// Single shared instance; the class has no instance state, so one object serves every
        /// call.
        /// </summary>
        public static readonly DelegateCache Instance = new DelegateCache();

        /// <summary>
        /// Process.Start may return null, and the using block disposes the returned handle at once;
        /// the started process keeps running.
        /// </summary>
        internal void StartProcess(ProcessStartInfo startInfo)
        {
            using (Process.Start(startInfo))
            {
            }
        }

        /// <summary>
        /// Task.Run moves ReadDocument off the calling thread, so parsing a large file does not
        /// block the UI while the task is awaited.
        /// </summary>
        internal Task<DocumentResult> LoadDocumentAsync(string fileName, byte[] content)
        {
            return Task.Run(new AnalysisLoader { FileName = fileName, Content = content }.CreateDocument);
        }

        internal bool OpenUriInBrowser(Uri uri)
        {
            // UseShellExecute lets the operating system open the absolute URI with its default
            // handler, such as a browser for http links.
            ProcessStartInfo startInfo = new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true };
            using (Process.Start(startInfo))
            {
                // Returns true whenever Process.Start does not throw, even if it returned null.
                return true;
            }
        }

        internal void StartProcessDirect(ProcessStartInfo startInfo)
        {
            using (Process.Start(startInfo))
            {
            }
        }

        internal Task<DocumentResult> LoadDocumentFromBytesAsync(string fileName, byte[] content)
        {
            // Same path as LoadDocumentAsync, only through FileAnalysisLoader; both loaders end in
            // ReadDocument.
            return Task.Run(new FileAnalysisLoader { FileName = fileName, Content = content }.CreateDocument);
        }

        internal bool OpenUriExternally(Uri uri)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true };
            using (Process.Start(startInfo))
            {
                return true;
            }
        }

        internal bool IsErrorSeverity(ValidationIssue issue) => issue.Severity == ValidationSeverity.Error;

        internal bool IsErrorSeverityCheck(ValidationIssue issue) => issue.Severity == ValidationSeverity.Error;

        internal string PageText(DocumentPage page) => page.Text;

        internal bool IsOrdinaryCategory(TaxBreakdown breakdown)
        {
            // True only when the category differs from both localized strings; a null category
            // also counts as ordinary.
            string category = breakdown.Category;
            return category != Messages.bP() && category != Messages.bR();
        }

        internal bool MatchesReviewCode(ExtractionReviewNote note) => note.Code == Messages.Lj();

        internal bool UsedOcr(DocumentPage page) => page.OcrUsed;

        internal int ElementCount(DocumentPage page) => page.Elements.Count;

        /// <summary>
        /// Builds localized prefix, page number, separator, then the evidence text; for page 3 it
        /// is prefix + "3" + separator + text.
        /// </summary>
        internal string FormatEvidence(EvidenceReference evidence)
            => $"{Messages.LK()}{evidence.PageNumber}{Messages.ca()}{evidence.Text}";

        internal string WithPrefix(string text) => Messages.Lk() + text;

        internal bool IsErrorLevel(ValidationIssue issue) => issue.Severity == ValidationSeverity.Error;

        internal (string, string) CodeAndField(ValidationIssue issue) => (issue.Code, issue.Field);

        internal bool HasIssueCode(ValidationIssue issue) => issue.Code == Messages.LL();

        internal bool IsSupportedFile(IStorageFile file) => IsSupportedFileExtension(file.Name);

        internal StreamSource ToSourceFile(IStorageFile file) => new StreamSource(file.Name, file.OpenReadAsync);

        /// <summary>
        /// Yields 0 when GetPdfBytes returns null, so callers can compare lengths without a null
        /// check.
        /// </summary>
        internal long GetContentLength(ReviewSession session) => session.GetPdfBytes()?.Length ?? 0;

        internal bool HasStatusMessage(ReviewSession session) => session.GetStatusMessage() != null;

        /// <summary>
        /// Ordinal match against the localized suffix; a control with no name gives false.
        /// </summary>
        internal bool HasSuffixName(Control control)
            => control.Name?.EndsWith(Messages.az(), StringComparison.Ordinal) ?? false;

        /// <summary>
        /// Only TextBox and ComboBox count; other editable controls are excluded.
        /// </summary>
        internal bool IsTextInput(Control control) => control is TextBox || control is ComboBox;

        internal bool IsErrorSeverityRule(ValidationIssue issue) => issue.Severity == ValidationSeverity.Error;

        internal (string, string, string) CodeFieldMessage(ValidationIssue issue) => (issue.Code, issue.Field, issue.Message);

        /// <summary>
        /// With a location the result is prefix + location + separator + message; without one, a
        /// different localized text replaces location and separator.
        /// </summary>
        internal string DescribeIssue2(ValidationIssue issue)
        {
            string prefix = Messages.Lk();
            string? location = FormatIssueLocation(issue);
            return prefix + (location != null ? location + Messages.en() : Messages.cK()) + issue.Message;
        }

        internal bool HasSecondaryCode(ValidationIssue issue) => issue.Code == Messages.Ll();

        /// <summary>
        /// Falls back in order: formatted location, then Field, then Message.
        /// </summary>
        internal string IssueLabel(ValidationIssue issue) => FormatIssueLocation(issue) ?? issue.Field ?? issue.Message;

        internal bool IsNotNull(string? text) => text != null;

        internal bool HasLabel(ValidationIssue issue) => FormatIssueLocation(issue) != null;

        internal bool IsErrorSeverityFlag(ValidationIssue issue) => issue.Severity == ValidationSeverity.Error;

        internal string FieldOrMessage(ValidationIssue issue) => issue.Field ?? issue.Message;

        internal bool IsControlVisible(ControlEntry entry) => entry.Control.IsEffectivelyVisible;
    }

    /// <summary>
    /// TagValue must be set before MatchesTag is used as a predicate.
    /// </summary>
    private sealed class TagFilter
    {
        public string? TagValue;

        /// <summary>
        /// A control whose Tag is not a string reads as null, so it matches when TagValue is null.
        /// </summary>
        internal bool MatchesTag(Control control) => control.Tag as string == TagValue;
    }

    private sealed class CommercialActivation
    {
        public MainWindow Owner = null!;
        public string ActivationKey = null!;

        /// <summary>
        /// Passes the default token, so this activation cannot be cancelled from here.
        /// </summary>
        internal Task<CommercialStatus> ActivateAsync()
            => Owner.CommercialAccess.ActivateAsync(ActivationKey, default);
    }

    private sealed class ProfileIdMatcher
    {
        /// <summary>
        /// With ProfileId null, MatchesProfileId finds no profile; MatchesSelectedProfile reads the
        /// window's current workspace on each call.
        /// </summary>
        public Guid? ProfileId;
        public MainWindow Owner = null!;

        internal bool MatchesProfileId(LocalMappingProfile profile) => profile.Id == ProfileId;

        internal bool MatchesSelectedProfile(LocalMappingProfile profile)
            => profile.Id == Owner.ReviewWorkspace?.MappingProfile?.ProfileId;
    }

    private sealed class LearningContext
    {
        public CancellationTokenSource CancellationSource = null!;
        public MainWindow Owner = null!;
        public string ProfileName = null!;
        public DocumentAnalysis Analysis = null!;
        public Invoice Invoice = null!;

        /// <summary>
        /// Owner, Analysis, Invoice, ProfileName and CancellationSource must all be set first; the
        /// token stops loading, applying, learning and saving.
        /// </summary>
        internal async Task<(AutomaticLearningResult, LocalMappingProfile?)> RunLearningAsync()
        {
            CancellationToken cancellationToken = CancellationSource.Token;
            IReadOnlyList<LocalMappingProfile> profiles = await Owner.MappingProfileStore.LoadAsync(cancellationToken);
            LocalMappingProfileService profileService = new LocalMappingProfileService();
            ProfileApplication appliedProfile = profileService.Apply(Analysis, Invoice, profiles, cancellationToken);
            // If no profile was applied but more than one enabled profile applies on its own to
            // its own id, the match is ambiguous and an ArgumentException is thrown.
            if (!appliedProfile.ProfileId.HasValue
                && profiles.Count(profile => profile.Enabled
                    && profileService.Apply(Analysis, Invoice, new[] { profile }, cancellationToken).ProfileId == profile.Id) > 1)
                throw new ArgumentException(Messages.Nw());

            // Null when no profile was applied, since no Id equals a missing ProfileId.
            LocalMappingProfile? selectedProfile = profiles.FirstOrDefault(profile => profile.Id == appliedProfile.ProfileId);
            var learner = Owner.AutomaticLearner;
            // A learner set on the window takes priority; otherwise the built-in
            // AutomaticMappingLearning runs synchronously.
            AutomaticLearningResult learningResult = learner != null
                ? await learner(Analysis, Invoice, selectedProfile!, cancellationToken)
                : new AutomaticMappingLearning().Learn(Analysis, Invoice, selectedProfile!, cancellationToken);
            // Checked after learning so a cancelled run never reaches the name check or the save.
            cancellationToken.ThrowIfCancellationRequested();
            // Name clash is case-insensitive and ignores the learned profile's own id, so a
            // profile can keep its current name.
            if (profiles.Any(profile => profile.Id != learningResult.Profile.Id
                && string.Equals(profile.Name, ProfileName, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException(Messages.NX());

            // Records are copied with the chosen name; the learner's name is replaced before
            // saving.
            learningResult = learningResult with { Profile = learningResult.Profile with { Name = ProfileName } };
            await Owner.MappingProfileStore.SaveAsync(learningResult.Profile, cancellationToken);
            return (learningResult, selectedProfile);
        }
    }

    private sealed class ProfileDraft
    {
        public LocalMappingProfile Reference = null!;
        public string Name = null!;

        internal bool MatchesId(LocalMappingProfile profile) => profile.Id == Reference.Id;
    }

    private sealed class DuplicateNameMatcher
    {
        public LocalMappingProfile Reference = null!;
        public ProfileDraft IdMatcher = null!;

        /// <summary>
        /// Skips the profile being edited and compares against the draft name ignoring case, so
        /// "Main" and "main" clash.
        /// </summary>
        internal bool IsDuplicateName(LocalMappingProfile profile)
            => profile.Id != Reference.Id && string.Equals(profile.Name, IdMatcher.Name, StringComparison.OrdinalIgnoreCase);
    }

    private sealed class AnalysisLoader
    {
        public string FileName = null!;
        public byte[] Content = null!;

        /// <summary>
        /// Used as the work item for Task.Run; FileName and Content must be set before the call.
        /// </summary>
        internal DocumentResult CreateDocument() => ReadDocument(FileName, Content);
    }

    private sealed class MetadataPairMatcher
    {
        public IReadOnlyDictionary<string, string> Expected = null!;

        /// <summary>
        /// A key missing from Expected gives false; values are compared with ordinal string
        /// equality.
        /// </summary>
        internal bool MatchesEntry(KeyValuePair<string, string> entry)
            => Expected.TryGetValue(entry.Key, out string? value) && entry.Value == value;
    }

    private sealed class FileAnalysisLoader
    {
        public string FileName = null!;
        public byte[] Content = null!;

        internal DocumentResult CreateDocument() => ReadDocument(FileName, Content);
    }

    private sealed class AmountCalculator
    {
        public Action<string, string> InvalidInputReporter = null!;
        public Func<string, string, decimal?> AmountParser = null!;

        /// <summary>
        /// Blank or whitespace input means no date and is not reported; only text that TryParseDate
        /// rejects is reported.
        /// </summary>
        internal DateOnly? ParseDate(string text, string label)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            if (!TryParseDate(text, out DateOnly date))
            {
                InvalidInputReporter(label, label + Messages.CP());
                return null;
            }
            return date;
        }

        internal DateOnly? ParseDateWithPattern(string text, string label)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            // Trimmed text matching the localized pattern is rejected with its own message before
            // any date parsing is tried.
            if (Regex.IsMatch(text.Trim(), Messages.LM()))
            {
                InvalidInputReporter(label, label + Messages.Lm());
                return null;
            }
            return ParseDate(text, label);
        }

        internal string? ParseMonth(string text, string label)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            // A rejected month is reported under the given label and yields null.
            if (!InvoiceReceiptTiming.TryInputMonth(text, out string month))
            {
                InvalidInputReporter(label, label + Messages.LN());
                return null;
            }
            return month;
        }

        internal ReceivedPaymentEdit BuildReceivedPaymentEdit(ReceivedPaymentReviewRow row, int index)
        {
            AllocationEditFactory allocationFactory = new AllocationEditFactory { Parser = this, Index = index };
            // Labels use Index + 1 so users see 1-based row numbers; index 0 is labelled as row 1.
            // Arguments are evaluated in order, so invoice date errors are reported before payment
            // date errors.
            ReceivedPaymentEdit edit = new ReceivedPaymentEdit(
                row.Id,
                row.Received,
                row.InvoiceNumber,
                ParseDate(row.InvoiceDate, $"{Messages.FH()}{allocationFactory.Index + 1}{Messages.Ln()}"),
                ParseDateWithPattern(row.PaymentDate, $"{Messages.FH()}{allocationFactory.Index + 1}{Messages.LO()}"),
                row.ReceiptReference,
                row.Allocations.Select<ReceivedPaymentAllocationReviewRow, ReceivedPaymentAllocationEdit>(allocationFactory.BuildAllocationEdit).ToArray());
            // Payment month is parsed last and set on a copy, so its error follows those of the
            // two dates.
            edit = edit with { PaymentMonth = ParseMonth(row.PaymentMonth, $"{Messages.FH()}{allocationFactory.Index + 1}{Messages.Lo()}") };
            return edit;
        }
    }

    private sealed partial class AllocationEditFactory
    {
        /// <summary>
        /// Index is the zero-based payment row position; Parser is the calculator that built this
        /// factory.
        /// </summary>
        public int Index;
        public AmountCalculator Parser = null!;
    }
}
