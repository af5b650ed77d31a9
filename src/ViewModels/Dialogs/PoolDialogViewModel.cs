/*
 * Lists stores and districts and lets the user switch order dispatch ("sipariş havuzu") on or off
 * for each one. The constructor starts LoadAsync, which fills both lists from the API. Each list
 * item carries its own Apply delegate, and ToggleAsync calls it after the user confirms. Both tabs
 * share the Error and IsBusy state, and RaiseCounts keeps the computed tab labels and empty flags
 * current.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>
/// Sipariş Havuzu: tüm mağaza ve ilçelere tek tıkla, "yalnız kurye ata" kipinde sipariş
/// düşürmeyi açıp kapatır. Her satır canlıdır; kapatılanların mobilde düşmesi durur,
/// yalnız kurye atanarak teslim edilebilen siparişler zaten yönetim uygulamasından
/// yönetilir.
/// </summary>
public sealed partial class PoolDialogViewModel : DialogViewModel
{
    private readonly AppServices _services;

    public PoolDialogViewModel(AppServices services)
    {
        _services = services;
        Title = "Sipariş Havuzu";
        Subtitle =
            "Kapalı havuzdaki siparişler kurye mobil uygulamasına hiç düşmez; bu siparişleri yalnız Siparişler ekranından kurye atayarak yönetirsiniz.";
        SecondaryText = "Kapat";
        // Loading starts in the constructor, and its task is kept in LoadTask so a caller can
        // await it. API failures appear through Error; they are not thrown from here.
        LoadTask = LoadAsync();
    }

    public override double DialogWidth => 640;

    public Task LoadTask { get; }

    public ObservableCollection<PoolItemViewModel> Stores { get; } = [];
    public ObservableCollection<PoolItemViewModel> Districts { get; } = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DistrictsTab))]
    private bool _storesTab = true;

    public bool DistrictsTab => !StoresTab;
    /// <summary>
    /// These labels and flags are computed on every read, so the view only sees new values when
    /// RaiseCounts announces them.
    /// </summary>
    public string StoresTabText => $"Mağazalar ({Stores.Count(x => x.IsClosed)} kapalı)";
    public string DistrictsTabText => $"Bölgeler ({Districts.Count(x => x.IsClosed)} kapalı)";
    public bool NoStores => Stores.Count == 0;
    public bool NoDistricts => Districts.Count == 0;

    [RelayCommand]
    private void ShowStores() => StoresTab = true;

    [RelayCommand]
    private void ShowDistricts() => StoresTab = false;

    private async Task LoadAsync()
    {
        // Mağazalar tam listeden; ilçeler fiyatlandırma matrisinden okunur.
        var restaurants = _services.Api.ListRestaurantsAsync();
        var regions = _services.Api.GetRegionsAsync();
        // Both requests are already running before this await, so they overlap. A failure in
        // either one stops the load with that error before either list is touched.
        await Task.WhenAll(restaurants, regions);

        if (!restaurants.Result.IsSuccess)
        {
            Error = restaurants.Result.Error!;
            return;
        }

        if (!regions.Result.IsSuccess)
        {
            Error = regions.Result.Error!;
            return;
        }

        // Case-insensitive comparison under Turkish culture rules, so names with letters such as
        // dotted and dotless i sort in Turkish order.
        var turkishComparer = StringComparer.Create(
            System.Globalization.CultureInfo.GetCultureInfo("tr-TR"),
            ignoreCase: true);

        Stores.Clear();
        // Only restaurants whose Status is 2 or 4 are listed, ordered by business name.
        foreach (var restaurant in restaurants.Result.Value!
            .Where(x => x.Status is 2 or 4)
            .OrderBy(x => x.BusinessName, turkishComparer))
        {
            var id = restaurant.Id;
            // The subtitle joins city and district with a slash and skips blank parts. City İzmir
            // with an empty district gives just İzmir.
            Stores.Add(
                new PoolItemViewModel(
                    restaurant.BusinessName,
                    string.Join(" / ", new[] { restaurant.City, restaurant.District }
                        .Where(x => !string.IsNullOrWhiteSpace(x))),
                    restaurant.AutoDispatchEnabled,
                    open => _services.Api.SetAutoDispatchAsync(id, open)));
        }

        Districts.Clear();
        // Pricing rows are grouped by province and district, so one line can stand for several
        // rows. The line counts as open when any of its rows still has order intake open.
        foreach (var district in regions.Result.Value!
            .GroupBy(x => (x.Province, x.District))
            .OrderBy(g => g.Key.Province, turkishComparer)
            .ThenBy(g => g.Key.District, turkishComparer))
        {
            var rows = district.ToList();
            Districts.Add(
                new PoolItemViewModel(
                    district.Key.District,
                    district.Key.Province,
                    rows.Any(x => !x.OrderIntakeClosed),
                    async open =>
                    {
                        // Rows are updated one at a time, and the first failure is returned at
                        // once. Rows switched before that failure keep their new state.
                        foreach (var row in rows)
                        {
                            // An open pool means intake is not closed, so the flag is negated.
                            var result = await _services.Api.SetOrderIntakeAsync(row.Id, !open);
                            if (!result.IsSuccess)
                            {
                                return result;
                            }
                        }

                        return new ApiOutcome<bool>(true, true);
                    }));
        }

        RaiseCounts();
    }

    private void RaiseCounts()
    {
        OnPropertyChanged(nameof(StoresTabText));
        OnPropertyChanged(nameof(DistrictsTabText));
        OnPropertyChanged(nameof(NoStores));
        OnPropertyChanged(nameof(NoDistricts));
    }

    [RelayCommand]
    private async Task ToggleAsync(PoolItemViewModel? item)
    {
        // Ignores a null item and any click while another toggle is running.
        if (item is null || IsBusy)
        {
            return;
        }

        Error = null;
        var open = !item.IsOpen;
        // The wording follows the active tab, not the kind of item.
        var scope = StoresTab ? "mağazasının" : "ilçesindeki mağazaların";
        var confirmed = await _services.Dialogs.ConfirmAsync(
            open ? "Sipariş havuzu açılsın mı?" : "Sipariş havuzu kapatılsın mı?",
            open
                ? $"{item.Name} {scope} siparişleri, hazırlandıktan 3 dakika sonra kurye mobil uygulamasına düşer."
                : $"{item.Name} {scope} siparişleri kurye mobil uygulamasına hiç düşmez; yalnız kurye atayarak yönetirsiniz.",
            open ? "Evet, aç" : "Evet, kapat",
            "Vazgeç",
            !open);
        if (!confirmed)
        {
            return;
        }

        IsBusy = true;
        try
        {
            var result = await item.Apply(open);
            if (!result.IsSuccess)
            {
                Error = result.Error ?? "İşlem yapılamadı.";
                return;
            }

            // The item state and counts change only after the API call succeeds, so a declined or
            // failed toggle leaves the row as it was.
            item.IsOpen = open;
            _services.Toasts.Success(
                "Başarılı",
                open ? $"{item.Name} için sipariş havuzu açıldı." : $"{item.Name} için sipariş havuzu kapatıldı.");
            RaiseCounts();
        }
        finally
        {
            // Cleared in finally so that an exception does not leave the dialog busy.
            IsBusy = false;
        }
    }
}
