/*
 * Parses, checks and formats payment months held as zero-padded yyyy.MM strings. It also validates
 * a received payment's month against its field status, reviewer confirmation, payment date and
 * invoice issue date. Every issue is an error filed under path plus ".paymentMonth".
 */
using System.Globalization;
using System.Text.RegularExpressions;
using LANLARIO.Domain;

namespace LANLARIO.Application;

public static class InvoiceReceiptTiming
{
    /// <summary>
    /// The regex fixes the shape and the month range, and the parse rejects year zero. For example,
    /// "0000.05" matches the pattern but fails because y is 0.
    /// </summary>
    public static bool IsMonth(string value) =>
        Regex.IsMatch(value, @"^\d{4}\.(0[1-9]|1[0-2])$", RegexOptions.CultureInvariant)
        && int.TryParse(value.AsSpan(0, 4), out var y) && y is >= 1 and <= 9999
        && int.TryParse(value.AsSpan(5, 2), out var m) && m is >= 1 and <= 12;

    /// <summary>
    /// Input is trimmed. "03.2024" is reordered to "2024.03", while any other text is tested as it
    /// stands.
    /// </summary>
    public static bool TryInputMonth(string value, out string month)
    { value = value.Trim(); month = value; if (Regex.IsMatch(value, @"^(0[1-9]|1[0-2])\.\d{4}$", RegexOptions.CultureInvariant)) { var parts = value.Split('.'); month = $"{parts[1]}.{parts[0].PadLeft(2,'0')}"; } return IsMonth(month); }

    /// <summary>
    /// "2024.03" is shown as "03.2024". Text that is not a valid month is returned unchanged.
    /// </summary>
    public static string DisplayMonth(string value) => IsMonth(value) ? $"{value[5..]}.{value[..4]}" : value;

    public static IReadOnlyList<ValidationIssue> Validate(ReceivedPayment payment, DateOnly? invoiceDate, string path)
    {
        var issues = new List<ValidationIssue>();
        var month = payment.PaymentMonth;
        // A month that was never detected is simply absent (the date may stand alone); only one
        // under review asks for a check.
        if (month.Status is FieldStatus.Ambiguous) AddMonth("RCV_MONTH_REQUIRED", "입금월을 확인해주세요.");
        // The month is flagged when its format is wrong, when it is unconfirmed, or when its
        // status is anything but high confidence. For example, "2024.13" fails IsMonth.
        if (month.HasValue && (!IsMonth(month.Value!) || !month.UserConfirmed || month.Status != FieldStatus.ExtractedWithHighConfidence)) AddMonth("RCV_MONTH_INVALID", "입금월은 YYYY.MM 형식이며 검토에서 확인되어야 합니다.");
        // Having both a date and a month is flagged even when the two agree.
        if (month.HasValue && payment.PaymentDate.HasValue) AddMonth("RCV_MONTH_DATE_CONFLICT", "입금일과 입금월이 함께 지정돼 있습니다. 확실하지 않으면 입금월을 비워주세요.");
        // Ordinal comparison orders months correctly because both strings are fixed-width yyyy.MM.
        // For example, "2024.03" sorts before "2024.10".
        if (month.HasValue && IsMonth(month.Value!) && invoiceDate is { } issueDate && string.CompareOrdinal(month.Value, issueDate.ToString("yyyy.MM", CultureInfo.InvariantCulture)) > 0) AddMonth("RCV_MONTH_BEFORE_INVOICE", "입금월이 원본 문서 작성월보다 이릅니다.");
        return issues;
        void AddMonth(string c, string m) => issues.Add(new(c, m, ValidationSeverity.Error, path + ".paymentMonth"));
    }
}
