/*
 * Collects a bank transfer notice for one top-up and posts it with an optional receipt file. The
 * constructor prefills the sender with the company name and the date with today. The receipt is
 * chosen through the file service and kept in _receipt, while ReceiptName and HasReceipt mirror it
 * for the view. SubmitAsync checks the fields in a fixed order and stops at the first failure. It
 * then asks for confirmation and builds a TransferNotifyForm with trimmed values, turning blank
 * optional fields into null. It sends the form, then shows a toast and closes on success.
 */
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>Havale bildirimi.</summary>
public sealed partial class NotifyTransferDialogViewModel : DialogViewModel
{
    /// <summary>
    /// This is 10,000,000 bytes, the limit the 10 MB message in PickReceiptAsync refers to.
    /// </summary>
    private const long MaxReceiptBytes = 10_000_000;

    private readonly AppServices _services;
    private readonly TopUpDto _topUp;
    /// <summary>
    /// This is a plain field, so every change to it must raise HasReceipt by hand.
    /// </summary>
    private UploadFile? _receipt;

    /// <summary>
    /// Matches 24-hour HH:mm with two-digit hours: "09:30" and "23:59" pass, while "9:30" and
    /// "24:00" fail.
    /// </summary>
    private static readonly Regex TimePattern = new(@"^([01]\d|2[0-3]):[0-5]\d$");

    public NotifyTransferDialogViewModel(AppServices services, TopUpDto topUp, string companyName)
    {
        _services = services;
        _topUp = topUp;

        Title = "Havale Bildirimi";
        Subtitle = "Transferi gerçekleştirdikten sonra bu formu doldurun. Bildirim ödemenizi otomatik onaylamaz.";
        PrimaryText = "Havale Yaptım";
        PrimaryCommand = new AsyncRelayCommand(SubmitAsync);
        SenderName = companyName;
        TransferDate = DateTime.Today;
    }

    public override double DialogWidth => 600;

    public string ReferenceCode => _topUp.ReferenceCode;
    public string AmountText => $"{Format.Money(_topUp.TotalPrice)} · {Format.Number(_topUp.CreditCount)} kontör";
    public DateTime MaxDate => DateTime.Today;

    [ObservableProperty]
    private string _senderName = "";

    [ObservableProperty]
    private DateTime? _transferDate;

    [ObservableProperty]
    private string _transferTime = "";

    [ObservableProperty]
    private string _bankRef = "";

    [ObservableProperty]
    private string _userNote = "";

    [ObservableProperty]
    private string _receiptName = "";

    public bool HasReceipt => _receipt is not null;

    [RelayCommand]
    private async Task PickReceiptAsync()
    {
        var (picked, reason) = await _services.Files.PickAsync(
            "Dekont seçin", MaxReceiptBytes, ["pdf", "jpg", "jpeg", "png"]);

        // A non-null reason means the picker rejected the file; the unsupported-type text is
        // swapped for one naming the allowed formats and size, and any other reason is shown as
        // given.
        if (reason is not null) { Error = reason.Replace("Dosya türü desteklenmiyor.",
            "Dekont PDF, JPG veya PNG biçiminde ve en fazla 10 MB olmalıdır."); return; }
        // With no file and no reason nothing changes, and an earlier receipt is kept.
        if (picked is null) return;

        Error = null;
        _receipt = picked;
        ReceiptName = picked.FileName;
        // HasReceipt is computed from _receipt, so the view only refreshes it through this
        // explicit notification.
        OnPropertyChanged(nameof(HasReceipt));
    }

    [RelayCommand]
    private void RemoveReceipt()
    {
        _receipt = null;
        ReceiptName = "";
        OnPropertyChanged(nameof(HasReceipt));
    }

    private async Task SubmitAsync()
    {
        Error = null;

        if (string.IsNullOrWhiteSpace(SenderName))
        { Error = "Gönderici adı zorunludur."; return; }

        // The length is measured after trimming, so surrounding spaces do not count, unlike the
        // raw-length checks on BankRef and UserNote below.
        if (SenderName.Trim().Length > 200)
        { Error = "Gönderici adı en fazla 200 karakter olabilir."; return; }

        if (TransferDate is not { } date)
        { Error = "Ödeme tarihi zorunludur."; return; }

        // Only the date part is compared with today in Istanbul; if it is the 5th there, picking
        // the 6th is rejected.
        if (DateOnly.FromDateTime(date) > Clock.IstanbulToday)
        { Error = "Ödeme tarihi bugünden sonra olamaz."; return; }

        // The time is optional: a blank value skips the check, and a filled one is trimmed before
        // matching.
        if (!string.IsNullOrWhiteSpace(TransferTime) && !TimePattern.IsMatch(TransferTime.Trim()))
        { Error = "Ödeme saati HH:mm biçiminde olmalıdır."; return; }

        if (BankRef.Length > 100)
        { Error = "İşlem numarası en fazla 100 karakter olabilir."; return; }

        if (UserNote.Length > 1000)
        { Error = "Açıklama en fazla 1000 karakter olabilir."; return; }

        // The confirmation comes after validation and before IsBusy, so cancelling returns with
        // the form unchanged and nothing sent.
        if (!await _services.Dialogs.ConfirmAsync(
                "Transferi gerçekleştirdiniz mi?",
                "Bankanız üzerinden transfer işlemini gerçekleştirdiğinizi doğruluyor musunuz? " +
                "Bu işlem ödemenizi otomatik olarak onaylamaz. Ödemeniz kontrol edildikten sonra onaylanacaktır.",
                "Evet, havaleyi yaptım", "Vazgeç", false))
            return;

        IsBusy = true;
        try
        {
            var form = new TransferNotifyForm
            {
                SenderName = SenderName.Trim(),
                TransferDate = DateOnly.FromDateTime(date),
                TransferTime = string.IsNullOrWhiteSpace(TransferTime) ? null : TransferTime.Trim(),
                UserNote = string.IsNullOrWhiteSpace(UserNote) ? null : UserNote.Trim(),
                BankTransactionRef = string.IsNullOrWhiteSpace(BankRef) ? null : BankRef.Trim(),
                Receipt = _receipt
            };

            var outcome = await _services.Api.NotifyTransferAsync(_topUp.Id, form);
            if (!outcome.IsSuccess)
            {
                // A fallback text is used when the failed outcome carries no message.
                Error = outcome.Error ?? "Bildirim gönderilemedi.";
                return;
            }

            _services.Toasts.Success("Bildirim alındı",
                outcome.Message ?? "Ödemeniz kontrol edildikten sonra onaylanacaktır.");
            Close(true);
        }
        finally { IsBusy = false; }
    }
}
