namespace ObreNia.Desktop.ViewModels.Dialogs;

public sealed class OverdraftDialogViewModel : DialogContentBase {
    // Mevcut durum (readonly)
    public string BalanceText { get; init; } = string.Empty;
    public string DebtText { get; init; } = string.Empty;

    // Kullanıcı girdisi
    public string LimitText { get; set; } = "0";
    public bool FreeService { get; set; }
}
