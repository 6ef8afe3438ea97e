/*
 * Offers seventy-nine parameterless accessors, Text01 to Text79, each returning its own method
 * name through nameof, so Text05() yields "Text05". The strings are fixed at compile time; there
 * is no lookup, no shared state and no culture handling, so calls can come from any thread.
 */
namespace Resources;

/// <summary>
/// Hidden strings of the business validator. The table itself is not in the project; each
/// accessor returns its own name as a visible placeholder.
/// </summary>
internal static class StringTable
{
    /// <summary>
    /// Because the result is nameof, renaming a method changes the string it returns and every
    /// comparison made against that string, such as a stored issue code.
    /// </summary>
    public static string Text01() => nameof(Text01);
    public static string Text02() => nameof(Text02);
    public static string Text03() => nameof(Text03);
    public static string Text04() => nameof(Text04);
    public static string Text05() => nameof(Text05);
    public static string Text06() => nameof(Text06);
    public static string Text07() => nameof(Text07);
    public static string Text08() => nameof(Text08);
    public static string Text09() => nameof(Text09);
    /// <summary>
    /// Yields "Text10", the issue code the application test expects after the invoice number is
    /// blanked.
    /// </summary>
    public static string Text10() => nameof(Text10);
    public static string Text11() => nameof(Text11);
    public static string Text12() => nameof(Text12);
    public static string Text13() => nameof(Text13);
    public static string Text14() => nameof(Text14);
    public static string Text15() => nameof(Text15);
    public static string Text16() => nameof(Text16);
    /// <summary>
    /// Two-digit suffixes keep the leading zero in the result: Text07 returns "Text07", never
    /// "Text7".
    /// </summary>
    public static string Text17() => nameof(Text17);
    public static string Text18() => nameof(Text18);
    public static string Text19() => nameof(Text19);
    public static string Text20() => nameof(Text20);
    public static string Text21() => nameof(Text21);
    public static string Text22() => nameof(Text22);
    public static string Text23() => nameof(Text23);
    public static string Text24() => nameof(Text24);
    public static string Text25() => nameof(Text25);
    public static string Text26() => nameof(Text26);
    public static string Text27() => nameof(Text27);
    public static string Text28() => nameof(Text28);
    public static string Text29() => nameof(Text29);
    public static string Text30() => nameof(Text30);
    public static string Text31() => nameof(Text31);
    public static string Text32() => nameof(Text32);
    public static string Text33() => nameof(Text33);
    public static string Text34() => nameof(Text34);
    public static string Text35() => nameof(Text35);
    public static string Text36() => nameof(Text36);
    /// <summary>
    /// A method call is not a constant expression, so these results cannot serve as case labels or
    /// attribute arguments, unlike the nameof inside them.
    /// </summary>
    public static string Text37() => nameof(Text37);
    public static string Text38() => nameof(Text38);
    public static string Text39() => nameof(Text39);
    public static string Text40() => nameof(Text40);
    public static string Text41() => nameof(Text41);
    public static string Text42() => nameof(Text42);
    public static string Text43() => nameof(Text43);
    public static string Text44() => nameof(Text44);
    public static string Text45() => nameof(Text45);
    public static string Text46() => nameof(Text46);
    public static string Text47() => nameof(Text47);
    public static string Text48() => nameof(Text48);
    public static string Text49() => nameof(Text49);
    public static string Text50() => nameof(Text50);
    public static string Text51() => nameof(Text51);
    public static string Text52() => nameof(Text52);
    public static string Text53() => nameof(Text53);
    public static string Text54() => nameof(Text54);
    public static string Text55() => nameof(Text55);
    public static string Text56() => nameof(Text56);
    /// <summary>
    /// No two accessors return the same string, since each returns its own name and the names are
    /// unique within the class.
    /// </summary>
    public static string Text57() => nameof(Text57);
    public static string Text58() => nameof(Text58);
    public static string Text59() => nameof(Text59);
    public static string Text60() => nameof(Text60);
    public static string Text61() => nameof(Text61);
    public static string Text62() => nameof(Text62);
    public static string Text63() => nameof(Text63);
    public static string Text64() => nameof(Text64);
    public static string Text65() => nameof(Text65);
    public static string Text66() => nameof(Text66);
    /// <summary>
    /// The class is internal, so only this assembly, or one granted access to its internals, can
    /// call these accessors.
    /// </summary>
    public static string Text67() => nameof(Text67);
    public static string Text68() => nameof(Text68);
    public static string Text69() => nameof(Text69);
    public static string Text70() => nameof(Text70);
    public static string Text71() => nameof(Text71);
    public static string Text72() => nameof(Text72);
    public static string Text73() => nameof(Text73);
    public static string Text74() => nameof(Text74);
    public static string Text75() => nameof(Text75);
    public static string Text76() => nameof(Text76);
    public static string Text77() => nameof(Text77);
    public static string Text78() => nameof(Text78);
    /// <summary>
    /// Text79 is the last entry; adding a text means adding a method, since no accessor takes an
    /// index.
    /// </summary>
    public static string Text79() => nameof(Text79);
}
