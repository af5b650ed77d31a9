/*
 * Loads the bad-weather period report when the page activates, then fills a searchable table with
 * those periods, newest first. If a period is currently active, it also sets a banner text. Each
 * row is given ShowDetailAsync as its callback, which fetches that period's couriers and opens a
 * dialog.
 */
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.ViewModels.Dialogs;

namespace ObreNia.Desktop.ViewModels.Pages;

public sealed partial class WeatherReportViewModel : PageViewModel
{
    public WeatherReportViewModel(AppServices services) : base(services)
    {
        Table = new TableViewModel<WeatherPeriodRowViewModel>(r => r.SearchText, 10);
    }

    public override string Title => "Kötü Hava Raporu";
    public override string Description => "Kötü hava modu dönemleri ve kuryelere ödenen ilave ücretler";

    public TableViewModel<WeatherPeriodRowViewModel> Table { get; }
    [ObservableProperty] private string _activeText = "";
    public bool HasActive => !string.IsNullOrEmpty(ActiveText);

    /// <summary>
    /// HasActive is computed from ActiveText, so it must be re-announced on every change, or
    /// bindings to it would not refresh.
    /// </summary>
    partial void OnActiveTextChanged(string value) => OnPropertyChanged(nameof(HasActive));

    public override Task ActivateAsync()
    {
        return LoadAsync(async () =>
        {
            var outcome = await Services.Api.GetBadWeatherReportAsync();
            if (!outcome.IsSuccess)
            {
                // The lambda returns the error to report, and null marks success.
                return outcome.Error;
            }

            var periods = outcome.Value!;
            // Only the first active period feeds the banner; with none, ActiveText stays empty and
            // HasActive is false.
            var active = periods.FirstOrDefault(x => x.IsActive);
            ActiveText = active == null
                ? ""
                : $"Kötü hava modu şu anda aktif ({Format.DateTime(active.StartedAtUtc)} İstanbul saati itibarıyla açıldı). Bu döneme ait ödemeler raporda canlı birikir.";
            Table.SetItems(periods.OrderByDescending(x => x.StartedAtUtc).Select(x =>
                new WeatherPeriodRowViewModel(x, ShowDetailAsync)));
            return null;
        });
    }

    private async Task ShowDetailAsync(WeatherPeriodRowViewModel row)
    {
        var outcome = await Services.Api.GetBadWeatherCouriersAsync(row.Period.Id);
        // On failure, return without opening a dialog.
        if (!Check(outcome))
        {
            return;
        }

        await Services.Dialogs.ShowAsync(new WeatherPeriodDialogViewModel(row.StartText, outcome.Value!));
    }
}
