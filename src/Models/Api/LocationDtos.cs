/*
 * Option records pairing an identifier with a display name for selection.
 */
namespace ObreNia.Desktop.Models.Api;

public sealed record LocationOptionDto(int Id, string Name, int? ParentCode = null, string Type = "");
public sealed record ActivityOptionDto(Guid Id, string Name);
