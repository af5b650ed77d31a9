using System;

namespace ObreNia.Desktop.Models.Api;

/// <summary>
/// Kurye top-up ödemesi için platforma ait havale hesabı.
/// Backend: GET /api/bank-accounts/my-list (BankAccountResponse).
/// </summary>
public sealed record BankAccountDto(
    Guid Id,
    string BankName,
    string AccountHolder,
    string MaskedIban,
    string? FullIban,
    string? Title,
    bool IsActive);
