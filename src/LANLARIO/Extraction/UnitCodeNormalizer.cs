/*
 * Converts free-text unit strings into canonical unit codes and converts those codes into display
 * labels. Normalize first cleans the input, then tests it against alias sets in order. Each set
 * returns one of the code slots that Display compares against. One set keeps the input itself in
 * upper case. Input that is blank or matches no set gives null, which LineItemExtractor records as
 * a missing unit.
 */
using App.Strings;

namespace LANLARIO.Extraction;

public static class UnitCodeNormalizer
{
    /// <summary>
    /// The input is compared, upper-cased invariantly, by ordinal equality against the code slots.
    /// A code with no label comes back exactly as passed in, with its original casing rather than
    /// the upper-cased form.
    /// </summary>
    public static string Display(string code) => code
        .ToUpperInvariant()
        switch
    {
        var c when c == StringTable.StringSlot588() => StringTable.StringSlot599(),
        var c when c == StringTable.StringSlot589() => StringTable.StringSlot600(),
        var c when c == StringTable.StringSlot592() => StringTable.StringSlot601(),
        var c when c == StringTable.StringSlot593() => StringTable.StringSlot602(),
        var c when c == StringTable.StringSlot594() => StringTable.StringSlot603(),
        var c when c == StringTable.StringSlot590() => StringTable.StringSlot604(),
        var c when c == StringTable.StringSlot595() => StringTable.StringSlot605(),
        var c when c == StringTable.StringSlot596() => StringTable.StringSlot606(),
        var c when c == StringTable.StringSlot597() => StringTable.StringSlot607(),
        var c when c == StringTable.StringSlot591() => StringTable.StringSlot608(),
        var c when c == StringTable.StringSlot598() => StringTable.StringSlot609(),
        _ => code
    };

    public static string? Normalize(string? raw)
    {
        // Null, empty and whitespace-only input all give null.
        if (string.IsNullOrWhiteSpace(raw)) return null;
        // Matching uses the trimmed, invariant-lowercased input with every occurrence of
        // StringSlot610 removed. The comparisons below are ordinal on that form.
        var s = raw.Trim().ToLowerInvariant().Replace(StringTable.StringSlot610(), string.Empty, StringComparison.Ordinal);
        // Arms are tried top to bottom, so an alias listed in two sets maps to the earlier one.
        // The literals "h", "m" and "l" are checked alongside the table aliases. Several slots
        // that Display returns as labels (603, 605, 606, 607) also appear here as aliases of the
        // codes they label.
        return s switch
        {
            var k when k is "h" || k == StringTable.StringSlot611() || k == StringTable.StringSlot624()
                || k == StringTable.StringSlot629() => StringTable.StringSlot589(),
            var k when k == StringTable.StringSlot612() || k == StringTable.StringSlot625() || k == StringTable.StringSlot626()
                || k == StringTable.GetText111() || k == StringTable.StringSlot633() || k == StringTable.StringSlot634()
                || k == StringTable.StringSlot640() => StringTable.StringSlot588(),
            var k when k == StringTable.StringSlot614() || k == StringTable.GetText282() || k == StringTable.StringSlot641()
                || k == StringTable.StringSlot642() => StringTable.StringSlot592(),
            var k when k == StringTable.StringSlot627() || k == StringTable.StringSlot628() || k == StringTable.StringSlot637()
                || k == StringTable.GetText280() => StringTable.StringSlot593(),
            var k when k == StringTable.StringSlot603() || k == StringTable.StringSlot643() => StringTable.StringSlot594(),
            var k when k is "m" || k == StringTable.StringSlot635() || k == StringTable.StringSlot638() => StringTable.StringSlot590(),
            var k when k == StringTable.StringSlot605() || k == StringTable.StringSlot644() => StringTable.StringSlot595(),
            var k when k == StringTable.StringSlot630() || k == StringTable.StringSlot631() || k == StringTable.StringSlot606()
                || k == StringTable.StringSlot645() => StringTable.StringSlot596(),
            var k when k == StringTable.StringSlot632() || k == StringTable.StringSlot607() || k == StringTable.StringSlot646() => StringTable.StringSlot597(),
            var k when k is "l" || k == StringTable.StringSlot636() || k == StringTable.StringSlot639() => StringTable.StringSlot591(),
            var k when k == StringTable.GetText327() => StringTable.StringSlot598(),
            var k when k == StringTable.StringSlot613() || k == StringTable.StringSlot615() || k == StringTable.StringSlot616()
                || k == StringTable.StringSlot617() || k == StringTable.StringSlot618() || k == StringTable.StringSlot619()
                || k == StringTable.StringSlot620() || k == StringTable.StringSlot621() || k == StringTable.StringSlot622()
                || k == StringTable.StringSlot623() => s.ToUpperInvariant(),
            _ => null
        };
    }
}
