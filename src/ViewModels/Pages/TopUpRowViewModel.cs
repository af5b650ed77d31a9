/*
 * Wraps one top-up request as read-only display text and status flags for a table row. Every
 * property is recomputed from the DTO on each read. SearchText joins the reference, bank and
 * status labels for the table filter.
 */
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.ViewModels.Dialogs;

namespace ObreNia.Desktop.ViewModels.Pages;

/// <summary>
/// Bakiye yükleme talebi satırı.
/// </summary>
public sealed class TopUpRowViewModel
{
    public TopUpRowViewModel(TopUpDto topUp)
    {
        TopUp = topUp;
    }

    public TopUpDto TopUp { get; }

    public string Reference => TopUp.ReferenceCode;
    /// <summary>
    /// Thousands are grouped with N0 and any comma separators become dots, so 12345 under a
    /// comma-grouping culture reads 12.345.
    /// </summary>
    public string CreditText => TopUp.CreditCount.ToString("N0").Replace(',', '.');
    public string PriceText => Format.Money(TopUp.TotalPrice);
    public string BankText => TopUp.BankName ?? "—";
    public string DateText => Format.DateTime(TopUp.CreatedAtUtc);
    public string StatusText => TurkishLabels.TopUpStatus(TopUp.Status);
    public bool IsApproved => TopUp.Status == TopUpStatuses.Approved;
    public bool IsRejected => TopUp.Status == TopUpStatuses.Rejected;
    public bool IsPending => TopUp.Status == TopUpStatuses.AwaitingReview;
    /// <summary>
    /// Waiting-for-transfer and cancelled requests get the neutral style, while the other flags
    /// cover approved, rejected and awaiting review.
    /// </summary>
    public bool IsNeutral => TopUp.Status is TopUpStatuses.WaitingBankTransfer or TopUpStatuses.Cancelled;
    public string RejectText => IsRejected ? TurkishLabels.RejectReason(TopUp.RejectReason) : "";
    public bool HasReject => IsRejected;

    /// <summary>Talep açılabiliyor mu.</summary>
    public bool CanOpen => TopUp.Status is TopUpStatuses.WaitingBankTransfer or TopUpStatuses.Rejected;

    public bool HasReceipt => TopUp.HasReceipt;

    public string SearchText => string.Join(' ', Reference, BankText, StatusText);
}
