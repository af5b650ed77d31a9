using System;

namespace ObreNia.Desktop.Models.Api;

/// <summary>
/// Kurye top-up bakiye yükleme kaydı.
/// Backend: GET /api/top-up/* (TopUpResponse).
/// </summary>
public sealed record TopUpDto(
    Guid Id,
    Guid CourierCompanyId,
    string CourierCompanyName,
    string? ReferenceCode,
    int CreditCount,
    decimal TotalPrice,
    Guid BankAccountId,
    string? BankName,
    string? AccountHolder,
    string? MaskedIban,
    string SenderName,
    DateOnly? TransferDate,
    string? TransferTime,
    string? UserNote,
    string? BankTransactionRef,
    bool HasReceipt,
    int Status,
    int? RejectReason,
    string StatusText,
    string? RejectReasonText,
    string? RejectNote,
    string? ReviewedByAdminName,
    DateTimeOffset CreatedAtUtc,
    DateTimeOffset? ReviewedAtUtc);
