/*
 * Loads the bad-weather mode state from the API and fills the dialog with a status line and one
 * row per province and district. It also points the primary button at deactivate or activate,
 * depending on that state. The primary command asks for confirmation, calls the matching API
 * action, shows a toast and then reloads. The reload updates the button text, danger style and
 * rows to match the new mode. The first load is started from the constructor without awaiting, so
 * the primary command is only set once that call succeeds.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>
/// Kötü hava modunu aç/kapat ve ilçe ilave ücretlerini göster.
/// </summary>
public sealed partial class BadWeatherDialogViewModel : DialogViewModel
{
    private readonly AppServices _services;

    [ObservableProperty] private bool _isActive;

    public ObservableCollection<DistrictSurchargeRowViewModel> Rows { get; } = [];

    [ObservableProperty] private string _statusText = "";

    public BadWeatherDialogViewModel(AppServices services)
    {
        _services = services;
        Title = "Kötü Hava Modu";
        Subtitle = "İlave ücret tanımlı ilçelerdeki teslimatlarda kurye ödemesine ilave ücret eklenir ve kuryelerinize mobil duyuru gönderilir.";
        SecondaryText = "Kapat";
        // The task is discarded, so the constructor returns at once and the dialog fills in when
        // the call completes; on failure only Error is set and no primary command is assigned.
        _ = LoadAsync();
    }

    public override double DialogWidth => 640;

    public bool HasRows => Rows.Count > 0;
    public bool NoRows => Rows.Count == 0;

    private async System.Threading.Tasks.Task LoadAsync()
    {
        var result = await _services.Api.GetBadWeatherStateAsync();
        if (!result.IsSuccess) { Error = result.Error; return; }

        var state = result.Value!;
        IsActive = state.IsActive;
        StatusText = state.IsActive
            ? $"Kötü hava modu aktif. Açılış: {(state.StartedAtUtc is { } startedAt ? Format.DateTime(startedAt) : "—")} (İstanbul saati)."
            : "Kötü hava modu kapalı. İlave ücretleri tanımladıktan sonra modu aktifleştirebilirsiniz.";

        Rows.Clear();
        // Entries with the same Province and District go into one row, ordered by province and
        // then district; for example, two entries for the same district yield one row holding a
        // list of two.
        foreach (var g in state.Regions
                     .GroupBy(x => (x.Province, x.District))
                     .OrderBy(g => g.Key.Province)
                     .ThenBy(g => g.Key.District))
            Rows.Add(new DistrictSurchargeRowViewModel(g.Key.Province, g.Key.District, g.ToList()));
        // Changing Rows does not raise change notifications for these computed properties, so both
        // are raised by hand after the refill.
        OnPropertyChanged(nameof(HasRows));
        OnPropertyChanged(nameof(NoRows));

        PrimaryText = state.IsActive ? "Kötü Hava Modunu Kapat" : "Aktif Hale Getir";
        PrimaryIsDanger = state.IsActive;
        // A new command is created on each load; ToggleAsync reads IsActive when it runs, so the
        // branch follows the latest loaded state.
        PrimaryCommand = new AsyncRelayCommand(ToggleAsync);
    }

    private async System.Threading.Tasks.Task ToggleAsync()
    {
        Error = null;
        // The state is captured before any await, so the confirmation shown and the API call
        // chosen both match the mode at the time of the click.
        var wasActive = IsActive;

        if (wasActive)
        {
            var ok = await _services.Dialogs.ConfirmAsync(
                "Kötü hava modu kapatılsın mı?",
                "Yeni teslimatlarda ilave ücret eklenmez; açık dönem kaydı kapatılır.",
                "Evet, kapat", "Vazgeç", true);
            if (!ok) return;

            await RunAsync(() => _services.Api.DeactivateBadWeatherAsync(), "Kötü hava modu kapatıldı.");
        }
        else
        {
            var ok = await _services.Dialogs.ConfirmAsync(
                "Kötü hava modu aktifleştirilsin mi?",
                "İlave ücret tanımlı ilçelerdeki teslimatlarda kurye ödemesine ilave ücret eklenir ve kuryelerinize mobil duyuru gönderilir.",
                "Evet, aktifleştir", "Vazgeç", false);
            if (!ok) return;

            await RunAsync(() => _services.Api.ActivateBadWeatherAsync(), "Kötü hava modu aktifleştirildi ve kuryelere duyuru gönderildi.");
        }
    }

    private async System.Threading.Tasks.Task RunAsync(
        Func<System.Threading.Tasks.Task<ApiOutcome<bool>>> action, string fallback)
    {
        // The finally block resets IsBusy even if the action or the reload throws.
        IsBusy = true;
        try
        {
            var res = await action();
            if (!res.IsSuccess) { Error = res.Error; return; }
            _services.Toasts.Success("Başarılı", res.Message ?? fallback);
            // The state is reloaded only after success; on failure the previous rows, status and
            // button stay as they were.
            await LoadAsync();
        }
        finally { IsBusy = false; }
    }
}
