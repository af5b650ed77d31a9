/*
 * One piece of footer text with optional emphasis and status styling flags.
 */
namespace ObreNia.Desktop.ViewModels.Common;

public sealed record FooterSegment(string Text, bool Strong = false, bool Success = false, bool Warning = false);
