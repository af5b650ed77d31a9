/*
 * Loads the company's restaurant list into a paged, searchable table sorted by business name, then
 * downloads each restaurant's logo in the background so rows appear before their images. A
 * four-slot semaphore caps how many logo downloads run at once. Every row command follows the same
 * shape: ignore a null row, confirm or open a dialog, call the API, and on success reload the
 * whole page through ActivateAsync so the table shows server state. A reload disposes the bitmaps
 * of the replaced rows before swapping in the new items. The two bulk pool commands share
 * SetAllAsync, which sends one request covering all restaurants.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.ViewModels.Dialogs;

namespace ObreNia.Desktop.ViewModels.Pages;

/// <summary>
/// Kendi firmanın alt mağazaları. Aktiflik buradan, mağaza kendi paneliyle
/// açıp kapatmasından bağımsız yönetilir; kayıt anında aktif açılır.
/// </summary>
public sealed partial class RestaurantsViewModel : PageViewModel
{
    // Birkaç yüz mağazalık listede her satır logosunu aynı anda indirmez —
    // eşzamanlılık sınırlanır, küçük logolar olduğundan süre de kısa kalır.
    private readonly SemaphoreSlim _logoGate = new(4);

    public RestaurantsViewModel(AppServices services)
        : base(services)
    {
        // Rows are matched against the table filter by their SearchText.
        Table = new TableViewModel<RestaurantRowViewModel>(r => r.SearchText, 10);
    }

    public override string Title => "Mağazalarım";

    public override string Description =>
        "Firmanıza bağlı mağazaları yönetin; kayıt anında aktif açılır ve giriş hesabı oluşturulur";

    public TableViewModel<RestaurantRowViewModel> Table { get; }

    /// <summary>
    /// The list call's error is handed back to LoadAsync, and null is returned only once the new
    /// rows are in place.
    /// </summary>
    public override Task ActivateAsync() => LoadAsync(async () =>
    {
        var outcome = await Services.Api.ListRestaurantsAsync();
        if (!outcome.IsSuccess)
        {
            return outcome.Error;
        }

        // Sorting uses Turkish culture and ignores case, so names starting with Ç, Ş or İ fall in
        // Turkish alphabet order rather than after Z.
        var rows = outcome.Value!.OrderBy(x => x.BusinessName, StringComparer.Create(CultureInfo.GetCultureInfo("tr-TR"), true))
                                 .Select(x => new RestaurantRowViewModel(x))
                        .ToList();
        // The rows being replaced give back their logos' image memory.
        foreach (var old in Table.All) (old.Logo as IDisposable)?.Dispose();
        Table.SetItems(rows);

        // Logolar satırları bloklamadan, sonradan tek tek gelir.
        foreach (var row in rows.Where(r => r.Restaurant.HasLogo))
        {
            // The task is discarded, so ActivateAsync returns as soon as the rows are shown. The
            // semaphore, not this loop, limits concurrency: with 40 logos, only 4 downloads are in
            // flight at a time.
            _ = LoadLogoAsync(row);
        }
        return null;
    });

    private async Task LoadLogoAsync(RestaurantRowViewModel row)
    {
        // The wait happens before try, so the Release in finally runs only for a slot that was
        // actually taken.
        await _logoGate.WaitAsync();
        try
        {
            var file = await Services.Api.DownloadLogoAsync(row.Id);
            // A failed download leaves Logo unset and shows no error, and finally still frees the
            // slot.
            if (!file.IsSuccess)
            {
                return;
            }

            using var stream = new MemoryStream(file.Value!.Bytes);
            // An ArgumentException raised while building the bitmap is caught below and ignored,
            // so the row simply keeps no logo.
            row.Logo = new Avalonia.Media.Imaging.Bitmap(stream);
        }
        catch (ArgumentException)
        {
        }
        finally
        {
            _logoGate.Release();
        }
    }

    [RelayCommand]
    private async Task AddAsync()
    {
        // Null edit data means a new record. Only an explicit true result reloads the page; false
        // or null (cancel) leaves the table untouched.
        var added = await Services.Dialogs.ShowAsync<bool?>(new RestaurantFormDialogViewModel(Services, null));
        if (added == true)
        {
            await ActivateAsync();
        }
    }

    [RelayCommand]
    private async Task EditAsync(RestaurantRowViewModel? row)
    {
        if (row is null)
        {
            return;
        }

        // Edit data is fetched fresh from the server rather than built from the row, and if Check
        // rejects the outcome the dialog never opens.
        var outcome = await Services.Api.GetRestaurantEditAsync(row.Id);
        if (!Check(outcome))
        {
            return;
        }

        var changed = await Services.Dialogs.ShowAsync<bool?>(new RestaurantFormDialogViewModel(Services, outcome.Value!));
        if (changed == true)
        {
            await ActivateAsync();
        }
    }

    [RelayCommand]
    private async Task OverdraftAsync(RestaurantRowViewModel? row)
    {
        if (row is null)
        {
            return;
        }

        var outcome = await Services.Api.GetOverdraftAsync(row.Id);
        if (!Check(outcome))
        {
            return;
        }

        // The overdraft dialog's result is not inspected, so no reload follows it.
        await Services.Dialogs.ShowAsync(new OverdraftDialogViewModel(Services, row.Id, outcome.Value!));
    }

    [RelayCommand]
    private async Task FeeAsync(RestaurantRowViewModel? row)
    {
        if (row is null)
        {
            return;
        }

        // The dialog is seeded with the row's current company fee, and a true result triggers a
        // reload so the saved fee appears.
        var saved = await Services.Dialogs.ShowAsync<bool?>(new RestaurantFeeDialogViewModel(Services, row.Id, row.Name, row.Restaurant.CompanyFeeAmount));
        if (saved == true)
        {
            await ActivateAsync();
        }
    }

    [RelayCommand]
    private async Task ToggleActiveAsync(RestaurantRowViewModel? row)
    {
        if (row is null)
        {
            return;
        }

        // deactivate mirrors the current state, and the API receives its negation: an active row
        // sends false, while a passive row sends true. Only deactivation is styled as destructive.
        var deactivate = row.IsActive;
        var confirmed = await Services.Dialogs.ConfirmAsync(
            deactivate ? "Mağaza pasife alınsın mı?" : "Mağaza aktifleştirilsin mi?",
            deactivate
                ? $"{row.Name} mağazasının yetkili girişi kapanır. Kayıt, geçmiş siparişler ve bakiye korunur; istediğiniz zaman yeniden aktifleştirebilirsiniz."
                : $"{row.Name} mağazası ve yetkili girişi yeniden açılır.",
            deactivate ? "Evet, pasife al" : "Evet, aktifleştir",
            "Vazgeç",
            destructive: deactivate);
        if (!confirmed)
        {
            return;
        }

        var outcome = await Services.Api.SetRestaurantActiveAsync(row.Id, !deactivate);
        if (!Check(outcome))
        {
            return;
        }

        // The server's message is shown when present, with the local text as a fallback. The
        // reload afterwards refreshes IsActive instead of editing the row in place.
        Services.Toasts.Success("Başarılı", outcome.Message ?? (deactivate ? "Mağaza pasife alındı." : "Mağaza aktifleştirildi."));
        await ActivateAsync();
    }

    /// <summary>
    /// Kendi kurye kullanma izni. Kapatılınca mağaza yeni kendi kuryesi ekleyemez
    /// ve kendi kuryesiyle teslim edemez; kayıtlar silinmez. Kapatma onayı
    /// yıkıcı işlem olarak sorulur.
    /// </summary>
    [RelayCommand]
    private async Task ToggleOwnCourierAsync(RestaurantRowViewModel? row)
    {
        if (row is null)
        {
            return;
        }

        // allow is the requested new state, the inverse of the current one; only turning the
        // permission off is marked destructive.
        var allow = !row.OwnCourierAllowed;
        var confirmed = await Services.Dialogs.ConfirmAsync(
            allow ? "Kendi kurye kullanımına izin verilsin mi?" : "Kendi kurye kullanımı kapatılsın mı?",
            allow
                ? $"{row.Name} kendi kuryelerini tanımlayabilir ve siparişleri kendi kuryesiyle teslim edebilir."
                : $"{row.Name} yeni kendi kuryesi ekleyemez ve siparişi kendi kuryesiyle teslim edemez; teslimat sistem kuryeleriyle yapılır. Mevcut kuryelerinin kaydı silinmez.",
            allow ? "Evet, izin ver" : "Evet, kapat",
            "Vazgeç",
            destructive: !allow);
        if (!confirmed)
        {
            return;
        }

        var outcome = await Services.Api.SetRestaurantOwnCourierAsync(row.Id, allow);
        if (!Check(outcome))
        {
            return;
        }

        Services.Toasts.Success("Başarılı", outcome.Message ?? (allow ? "Kendi kurye kullanımı açıldı." : "Kendi kurye kullanımı kapatıldı."));
        await ActivateAsync();
    }

    [RelayCommand]
    private async Task ToggleAutoDispatchAsync(RestaurantRowViewModel? row)
    {
        if (row is null)
        {
            return;
        }

        // enable is the inverse of the row's AutoDispatch, and only closing the pool is marked
        // destructive.
        var enable = !row.AutoDispatch;
        var confirmed = await Services.Dialogs.ConfirmAsync(
            enable ? "Sipariş havuzu açılsın mı?" : "Sipariş havuzu kapatılsın mı?",
            enable
                ? $"{row.Name} mağazasının siparişleri hazırlandıktan 3 dakika sonra kurye mobil uygulamasına teklif ve havuz olarak düşer."
                : $"{row.Name} mağazasının siparişleri kurye mobil uygulamasına hiç düşmez; yalnız Siparişler ekranından kurye atayarak yönetirsiniz. Havuzda bekleyen siparişler kuryelere kapatılır.",
            enable ? "Evet, aç" : "Evet, kapat",
            "Vazgeç",
            destructive: !enable);
        if (!confirmed)
        {
            return;
        }

        var outcome = await Services.Api.SetAutoDispatchAsync(row.Id, enable);
        if (!Check(outcome))
        {
            return;
        }

        Services.Toasts.Success("Başarılı", outcome.Message ?? (enable ? "Sipariş havuzu açıldı." : "Sipariş havuzu kapatıldı."));
        await ActivateAsync();
    }

    /// <summary>
    /// Sipariş havuzunu tüm mağazalarda toplu aç/kapat. Toplu işlemlerde onay zorunludur;
    /// Aktif/Pasif mantığı değişmez — mağaza girişi kapatılmaz.
    /// </summary>
    [RelayCommand]
    private Task EnableAllAsync() => SetAllAsync(true);

    [RelayCommand]
    private Task DisableAllAsync() => SetAllAsync(false);

    /// <summary>
    /// Both bulk commands land here, and a single SetAllAutoDispatchAsync request covers every
    /// restaurant with no per-row calls.
    /// </summary>
    private async Task SetAllAsync(bool enable)
    {
        var confirmed = await Services.Dialogs.ConfirmAsync(
            enable ? "Sipariş havuzu tüm mağazalarda açılsın mı?" : "Sipariş havuzu tüm mağazalarda kapatılsın mı?",
            enable
                ? "Firmanıza bağlı tüm mağazaların siparişleri hazırlandıktan 3 dakika sonra kurye mobil uygulamasına düşer."
                : "Firmanıza bağlı tüm mağazaların siparişleri kurye mobil uygulamasına hiç düşmez; yalnız kurye atayarak yönetirsiniz.",
            enable ? "Evet, tümünde aç" : "Evet, tümünde kapat",
            "Vazgeç",
            destructive: !enable);
        if (!confirmed)
        {
            return;
        }

        var outcome = await Services.Api.SetAllAutoDispatchAsync(enable);
        if (!Check(outcome))
        {
            return;
        }

        Services.Toasts.Success("Başarılı", outcome.Message ?? (enable ? "Tüm mağazalarda sipariş havuzu açıldı." : "Tüm mağazalarda sipariş havuzu kapatıldı."));
        // Reload so every row's AutoDispatch reflects the bulk change.
        await ActivateAsync();
    }
}
