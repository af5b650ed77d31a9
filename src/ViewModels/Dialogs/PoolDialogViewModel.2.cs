namespace ObreNia.Desktop.ViewModels.Dialogs;

using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.ViewModels.Common;

public sealed class PoolDialogViewModel : DialogContentBase {
    // Sekme
    public bool StoresTab { get; set; }
    public IRelayCommand ShowStoresCommand { get; }
    public string StoresTabText { get; private set; } = string.Empty;

    /// <summary>
    /// Unlike StoresTab, this can be switched only from inside this class.
    /// </summary>
    public bool DistrictsTab { get; private set; }
    public IRelayCommand ShowDistrictsCommand { get; }
    public string DistrictsTabText { get; set; } = string.Empty;
}
