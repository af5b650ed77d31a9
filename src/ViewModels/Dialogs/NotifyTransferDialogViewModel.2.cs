namespace ObreNia.Desktop.ViewModels.Dialogs;

using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.Input;

public sealed class NotifyTransferDialogViewModel : DialogContentBase {
    public string ReferenceCode { get; init; } = string.Empty;
    public string AmountText { get; init; } = string.Empty;
    public string? SenderName { get; set; }
    public DateTime? TransferDate { get; set; }
    /// <summary>
    /// Read once when the dialog is created, so a dialog left open past midnight keeps the earlier
    /// day as its limit.
    /// </summary>
    public DateTime MaxDate { get; } = DateTime.Today;
    public string? TransferTime { get; set; }
    public string? BankRef { get; set; }
    public IAsyncRelayCommand PickReceiptCommand { get; }
    public string? ReceiptName { get; set; }
    public IRelayCommand RemoveReceiptCommand { get; }
    /// <summary>
    /// Private setter, so only this class decides whether a receipt counts as attached.
    /// </summary>
    public bool HasReceipt { get; private set; }
    public string? UserNote { get; set; }
}
