/*
 * Fills in a missing country code on a postal address and trims a trailing country suffix from the
 * city. The country is inferred when the city ends in one of three accepted suffixes, or when the
 * postcode and city form a known pair. Known pairs come from an embedded gzip resource that is
 * loaded once and matched case-insensitively.
 */
using System.IO.Compression;
using App.Strings;
using LANLARIO.Domain;

namespace DateParsing;

internal static class CityCountryFixer
{
    /// <summary>
    /// Lazy, so the resource is read and decompressed only on the first postcode lookup rather than
    /// when the class loads.
    /// </summary>
    private static readonly Lazy<HashSet<string>> PostcodeLocalityPairs = new(LoadPostcodeLocalityPairs);

    // 这里对同一种地址模式给出统一的细化结果，而不是按版式拆出平行规则。
    internal static PostalAddress FixCityCountry(PostalAddress address, string? businessTermId = null)
    {
        DetectedField<string> city = address.City;
        DetectedField<string> country = address.CountryCode;
        // Leaves the address alone when there is no city, when either field is user-confirmed,
        // when the country was rejected, or when a country other than GetText146's value is
        // already set.
        if (!city.HasValue || city.UserConfirmed || country.UserConfirmed || country.Status == FieldStatus.Rejected || (country.HasValue && !string.Equals(country.Value, StringTable.GetText146(), StringComparison.OrdinalIgnoreCase)))
        {
            return address;
        }

        string cityText = city.Value.Trim();
        // Requiring commaIndex > 0 means a leading comma splits off no suffix.
        int commaIndex = cityText.LastIndexOf(',');
        string suffix = commaIndex > 0 ? cityText[(commaIndex + 1)..].Trim() : StringTable.GetText156();
        bool hasCountrySuffix = suffix.Equals(StringTable.GetText146(), StringComparison.OrdinalIgnoreCase) || suffix.Equals(StringTable.GetText235(), StringComparison.OrdinalIgnoreCase) || suffix.Equals(StringTable.GetText236(), StringComparison.OrdinalIgnoreCase);
        if (hasCountrySuffix)
        {
            cityText = cityText[..commaIndex].TrimEnd();
            // A city made up only of the suffix is kept as it was rather than emptied.
            if (cityText.Length == 0)
            {
                return address;
            }

            city = new DetectedField<string>(cityText, city.Confidence, city.Status, city.DetectionMethod, city.OriginalText, city.Evidence, false, city.BusinessTermId);
        }

        if (country.HasValue)
        {
            // An existing matching country is kept, and only the city loses its suffix.
            return hasCountrySuffix ? address with { City = city } : address;
        }

        // Without a suffix, the country is inferred only if the trimmed postcode, joined to the
        // city by StringSlot377, is in the pair set.
        if (!hasCountrySuffix && !(address.PostalCode.HasValue && PostcodeLocalityPairs.Value.Contains(address.PostalCode.Value.Trim() + StringTable.StringSlot377() + cityText)))
        {
            return address;
        }

        IReadOnlyList<EvidenceReference> evidence = hasCountrySuffix
            ? city.Evidence
            : city.Evidence.Concat(address.PostalCode.Evidence).Distinct().ToArray();
        string originalText = hasCountrySuffix
            ? (address.City.OriginalText ?? address.City.Value)
            : address.PostalCode.Value + StringTable.GetText115() + cityText;
        // Suffix-based inference keeps the city's confidence, while a postcode match uses a fixed
        // 0.84.
        country = new DetectedField<string>(StringTable.GetText146(), hasCountrySuffix ? city.Confidence : 0.84, FieldStatus.Inferred, city.DetectionMethod, originalText, evidence, false, country.BusinessTermId ?? businessTermId);
        return address with { City = city, CountryCode = country };
    }

    private static HashSet<string> LoadPostcodeLocalityPairs()
    {
        using Stream stream = typeof(CityCountryFixer).Assembly.GetManifestResourceStream(StringTable.StringSlot378()) ?? throw new InvalidDataException(StringTable.StringSlot379());
        using GZipStream zipped = new(stream, CompressionMode.Decompress);
        using StreamReader reader = new(zipped);
        var pairs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Each decompressed line is one pair, and duplicate lines collapse in the set.
        while (reader.ReadLine() is { } pair)
        {
            pairs.Add(pair);
        }

        return pairs;
    }
}
