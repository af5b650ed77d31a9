/*
 * Wraps a CourierDto with three nullable strings: masked TCKN, masked IBAN and the full IBAN.
 */
namespace ObreNia.Desktop.Models.Api;

public sealed record CourierDetailDto(
   CourierDto Courier,
   string? MaskedTckn,
   string? MaskedIban,
   string? Iban);
