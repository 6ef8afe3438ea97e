namespace LANLARIO.EInvoice;

/// <summary>
/// The Leitweg-ID that routes an invoice to a German public buyer: coarse addressing (2 to 12
/// digits), optional fine addressing (up to 30 letters or digits) and two check digits, joined by
/// hyphens.
/// </summary>
public static class LeitwegId
{
    /// <summary>
    /// Checks the form and the check digits (ISO/IEC 7064 MOD 97-10 over the parts without hyphens,
    /// letters counted as 10 to 35).
    /// </summary>
    public static bool IsValid(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return false;
        var parts = value.Trim().Split('-');
        if (parts.Length is < 2 or > 3) return false;
        var coarse = parts[0];
        var fine = parts.Length == 3 ? parts[1] : string.Empty;
        var check = parts[^1];
        if (coarse.Length is < 2 or > 12 || !coarse.All(char.IsAsciiDigit)) return false;
        if ((parts.Length == 3 && fine.Length == 0) || fine.Length > 30 || !fine.All(char.IsAsciiLetterOrDigit)) return false;
        if (check.Length != 2 || !check.All(char.IsAsciiDigit)) return false;
        var remainder = 0;
        foreach (var c in (coarse + fine + check).ToUpperInvariant())
        {
            var number = char.IsAsciiDigit(c) ? c - '0' : c - 'A' + 10;
            remainder = (remainder * (number < 10 ? 10 : 100) + number) % 97;
        }
        return remainder == 1;
    }
}
