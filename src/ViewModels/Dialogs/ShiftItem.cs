/*
 * Immutable record bundling a shift's date, hours, status and check-in text with two flags.
 */
namespace ObreNia.Desktop.ViewModels.Dialogs;

public sealed record ShiftItem(string Date, string Hours, string Status, string CheckIn, bool IsOk, bool IsMissed);
