using System.Globalization;
using System.Text.RegularExpressions;

namespace LANLARIO.Application;

/// <summary>
/// Offline VIES/<c>vat-syntax</c> syntax gate (EN16931 BR-CL-119 / BR-DE-*): shared top-level VAT
/// vocabulary and per-national-standard number syntax, no registry access.
/// </summary>
public static class VatIdSyntax
{
    /// <summary>
    /// Null when <paramref name="raw"/> is a valid VIES VAT syntax with a country prefix;
    /// else a human-readable reason. Trims/uppercases first; <c>null</c>/blank input is not an error.
    /// </summary>
    public static string? Error(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }
        // Measured before trimming, so leading or trailing whitespace counts toward the
        // 64-character limit.
        if (raw.Length > 64)
        {
            return "exceeds the 64-character BT-31 field maximum";
        }
        string value = raw.Trim().ToUpperInvariant();
        // At least one character must follow the prefix. For example, " de123456789 " becomes
        // "DE123456789", with prefix DE and number part "123456789".
        if (value.Length < 3 || !char.IsAsciiLetterUpper(value[0]) || !char.IsAsciiLetterUpper(value[1]))
        {
            return "does not begin with a two-letter country prefix";
        }

        string prefix = value[..2];
        // A null pattern means the value is always rejected. That covers GR and any unrecognised
        // region code. Each pattern is wrapped as ^(?:...)$, so alternatives like the GB/XI ones
        // must match the whole number part.
        string? pattern = prefix switch
        {
            "AT" => @"U\d{8}",
            "BE" => @"[01]\d{9}",
            "BG" => @"\d{9,10}",
            "CY" => @"\d{8}[A-Z]",
            "CZ" => @"\d{8,10}",
            "DE" or "EE" or "EL" or "PT" => @"\d{9}",
            _ when prefix == "DK" || prefix == "FI" || prefix == "HU" || prefix == "LU" || prefix == "MT" || prefix == "SI" => @"\d{8}",
            "FR" => @"[A-Z0-9]{2}\d{9}",
            "GR" => null,
            "ES" => @"[0-9A-Z]\d{7}[0-9A-Z]",
            "SE" => @"\d{12}",
            "GB" or "XI" => @"\d{9}|\d{12}|GD\d{3}|HA\d{3}",
            "RO" => @"\d{2,10}",
            "IE" => @"[A-Z0-9+*]{8,12}",
            "HR" or "IT" or "LV" => @"\d{11}",
            "LT" => @"(\d{9}|\d{12})",
            "NL" => @"\d{9}B\d{2}",
            "PL" or "SK" => @"\d{10}",
            _ => IsIso3166Alpha2(prefix) ? @"[A-Z0-9]{2,12}" : null,
        };
        // Treatability: an unknown prefix is only accepted when it is a real ISO country code (a
        // future national standard VIES supports); otherwise it is rejected here rather than sent.
        if (pattern is not null && Regex.IsMatch(value[2..], "^(?:" + pattern + ")$", RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(100)))
        {
            return null;
        }

        // This is reached both on a pattern mismatch and on a null pattern, which is how GR gets
        // its explanatory message.
        return prefix switch
        {
            "DE" => "is not valid VAT syntax for the DE prefix: expected 9 digits",
            "NL" => "is not valid VAT syntax for the NL prefix: expected 9 digits, B and 2 digits",
            "GR" => "is not valid VAT syntax for the GR prefix: EL is the VAT prefix, not GR",
            _ => $"is not valid VAT syntax for the {prefix} prefix",
        };
    }

    private static bool IsIso3166Alpha2(string prefix)
    {
        try
        {
            // A prefix only counts if the region's own two-letter code matches it exactly. Unknown
            // names throw ArgumentException.
            return new RegionInfo(prefix).TwoLetterISORegionName == prefix;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }
}
