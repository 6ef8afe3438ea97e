namespace Localization;

/// <summary>
/// 75 of the window's two-letter accessors are qa.rh's getters (the same table), so Messages
/// reaches them through rh instead of repeating them.
/// </summary>
internal partial class Messages : qa.rh
{
}
