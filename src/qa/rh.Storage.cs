namespace qa {
    internal partial class rh {
/// <summary>
/// The table's data block is not in the project. This is its placeholder: one filler byte repeated
/// to the end of the last slot, Kq at 30761 + 72 = 30833, so each getter returns filler text of its
/// slot's length.
/// </summary>
internal static byte[] sd = System.Linq.Enumerable.Repeat ( ( byte ) '_', 30833 ).ToArray ( );
/// <summary>
/// One slot per index, 0 through 1073; a null slot has not been read from sd yet.
/// </summary>
internal static string[] sh = new string [1074];
/// <summary>
/// Neutral placeholders where the program parses a slot: the display culture (773) is the
/// invariant culture, the help URI (802) is blank, and the invoice type box's codes (774 to 796,
/// every second slot, after Messages.an's "0") hold InvoiceType's numbers 1 to 12 in order.
/// </summary>
static rh ( ) { sh [773] = ""; sh [802] = "about:blank"; for ( int number = 1; number <= 12; number++ ) sh [772 + 2 * number] = number.ToString ( ); }
/// <summary>
/// Cuts one entry out of sd (offset and length count bytes) and keeps it in slot index.
/// </summary>
private static string si ( int index, int offset, int length ) { string text = System.Text.Encoding.UTF8.GetString ( sd, offset, length ); sh [index] = text; return text; }
    }
}
