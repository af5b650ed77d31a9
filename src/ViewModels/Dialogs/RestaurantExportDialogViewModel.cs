using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>Tüm mağazalar mı, yoksa seçili mağaza mı?</summary>
public sealed record StoreOption(Guid Id, string Name)
{
    /// <summary>
    /// The dialog's list shows this text, so each option appears by its store name.
    /// </summary>
    public override string ToString() => Name;
}

/// <summary>
/// Restoran raporları Excel'e aktarma diyaloğu: "Tüm Mağazalar" veya seçili bir mağaza.
/// Kapatıldığında seçilen kapsam Id'sini döndürür (Guid.Empty = tümü).
/// </summary>
public sealed partial class RestaurantExportDialogViewModel : DialogViewModel
{
    public List<StoreOption> Options { get; }

    [ObservableProperty] private StoreOption? _selected;

    public RestaurantExportDialogViewModel(IReadOnlyList<(Guid Id, string Name)> stores)
    {
        Title         = "Excel'e Aktar";
        Subtitle      = "Seçili tarih aralığındaki rapor tüm mağazalar için ya da yalnız seçtiğiniz mağaza için indirilir.";
        PrimaryText   = "İndir";

        // The first entry carries Guid.Empty and means all stores; the real stores follow in the
        // order given.
        Options = [new StoreOption(Guid.Empty, "Tüm mağazalar"), .. stores.Select(x => new StoreOption(x.Id, x.Name))];
        Selected = Options[0];

        // A null selection is returned as Guid.Empty, the same as choosing all stores.
        PrimaryCommand = new RelayCommand(() => Close(Selected?.Id ?? Guid.Empty));
    }
}
