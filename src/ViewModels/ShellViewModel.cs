/*
 * Drives the main window after sign-in: it builds the sidebar navigation, switches between lazily
 * created page view models, and keeps header data current, such as credit balance, unread badge,
 * profile photo, bad-weather state and theme. A ten-second timer polls balance and unread count,
 * and every sixth tick also polls bad-weather state. Shared events on Services.Events let other
 * code push balance, photo, weather and order changes back in. When the API is the HTTP client, a
 * realtime connection, a log uploader and (with token auth) a token-refresh timer are added. One
 * cancellation source serves every API call and is cancelled in Dispose, which also stops timers
 * and watchers and disposes every cached page.
 */
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.Services.Logging;
using ObreNia.Desktop.Services.Realtime;
using ObreNia.Desktop.Services.Updates;
using ObreNia.Desktop.Services.UI;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.ViewModels.Dialogs;
using ObreNia.Desktop.ViewModels.Pages;
using ToastKind = ObreNia.Desktop.ViewModels.Common.ToastKind;

namespace ObreNia.Desktop.ViewModels;

public sealed partial class ShellViewModel : ViewModelBase, IDisposable
{
    private static readonly CultureInfo Turkish = CultureInfo.GetCultureInfo("tr-TR");

    private readonly IPanelApi _api;
    /// <summary>
    /// Invoked both on manual logout and when a token refresh fails.
    /// </summary>
    private readonly Action _onLogout;
    /// <summary>
    /// Its token is passed to every API call, and it is cancelled in Dispose. The refresh methods
    /// swallow the resulting OperationCanceledException.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    private readonly DispatcherTimer _statusTimer;
    private readonly AnnouncementWatcher _announcements;
    private readonly RealtimeService? _realtime;
    private readonly OrderWatcher _orderWatcher;
    /// <summary>
    /// Page view models by navigation key. Each is created on first visit and reused afterwards, so
    /// a page keeps its state while the user is elsewhere.
    /// </summary>
    private readonly Dictionary<string, PageViewModel> _pages = new();
    /// <summary>
    /// Filled by Item while NavGroups is built. Navigate uses it both to reject unknown keys and to
    /// set each item's active flag.
    /// </summary>
    private readonly Dictionary<string, NavItem> _navByKey = new();
    private readonly LogUploader? _logUploader;
    private readonly DispatcherTimer? _tokenTimer;
    /// <summary>
    /// -1 means no unread count has been seen yet, so the first count only sets a baseline and
    /// never raises a toast.
    /// </summary>
    private int _lastUnread = -1;
    /// <summary>
    /// Id of the last decided top-up seen in a balance response. It is compared on the next poll to
    /// detect a new approval or rejection.
    /// </summary>
    private Guid? _lastDecidedTopUp;
    /// <summary>
    /// Stays false until the first successful balance load, so a decision that already existed at
    /// sign-in shows no toast.
    /// </summary>
    private bool _balanceBaseline;
    /// <summary>
    /// Null until the first load, so the first balance always raises the balance event.
    /// </summary>
    private decimal? _lastCredit;
    /// <summary>
    /// Credit thresholds whose popup has already shown since the balance was last above them.
    /// </summary>
    private readonly HashSet<int> _shownCreditThresholds = [];

    [ObservableProperty] private PageViewModel? _currentPage;
    [ObservableProperty] private IImage? _photo;
    [ObservableProperty] private ThemeMode _theme;
    [ObservableProperty] private string? _creditWarningText;
    [ObservableProperty] private bool _badWeatherActive;
    [ObservableProperty] private string _balanceText = "";

    public AppServices Services { get; }
    public IReadOnlyList<NavGroup> NavGroups { get; }
    public string DisplayName { get; }
    public string RoleText => "Kurye Firma Yetkilisi";
    public string Initials { get; }
    public bool IsDemo { get; }
    public bool IsCreditWarningVisible => !string.IsNullOrEmpty(CreditWarningText);

    /// <summary>Popup açma tetikleyicisi; her otomatik kontör uyarısı popup'ında bir artırılır.</summary>
    public int CreditWarningPopupCount { get; private set; }

    /// <summary>
    /// Services must exist before the first Navigate call, because PageFactory builds pages from
    /// it.
    /// </summary>
    public ShellViewModel(IPanelApi api, LoginSession session, Action onLogout)
    {
        _api = api;
        _onLogout = onLogout;
        Services = new AppServices
        {
            Api = api,
            Session = session,
            NavigateTo = Navigate
        };
        DisplayName = session.DisplayName;
        Initials = CourierItemViewModel.MakeInitials(session.DisplayName);
        IsDemo = api.IsDemo;
        _theme = ThemeService.Current;

        // Item also registers each key in _navByKey as a side effect. This therefore has to run
        // before the Navigate call below, which ignores keys it does not know.
        NavGroups =
        [
            Group("Genel",
                Item("home", "Anasayfa", "IconHome")),
            Group("Kurye Yönetimi",
                Item("couriers", "Kuryelerim", "IconUsers"),
                Item("regions", "Çalışma Planım", "IconMapPin")),
            Group("Mağaza Yönetimi",
                Item("restaurants", "Mağazalarım", "IconStore"),
                Item("orders", "Siparişler", "IconPackage")),
            Group("Operasyon",
                Item("tracking", "Kurye Takip", "IconNavigation")),
            Group("Raporlamalar",
                Item("report-earnings", "Kazanç Raporu", "IconChart"),
                Item("report-restaurants", "Mağaza Raporu", "IconStore"),
                Item("report-couriers", "Kurye Raporu", "IconUsers"),
                Item("report-weather", "Kötü Hava Raporu", "IconCloudRain")),
            Group("Kontör Cüzdanı",
                Item("wallet", "Cüzdan", "IconCredit")),
            Group("Duyuru Yönetimi",
                Item("announcements", "Duyurular", "IconMegaphone")),
            Group("Uyarılar",
                Item("notifications", "Bildirimler", "IconBell"))
        ];

        _statusTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(10) };
        // Captured by the tick handler. With a 10-second interval, bad weather is refreshed on
        // ticks 6, 12, 18 and so on, about once a minute.
        int statusTicks = 0;
        _statusTimer.Tick += async (_, _) =>
        {
            await RefreshStatusAsync();
            if (++statusTicks % 6 == 0) await RefreshBadWeatherAsync();
        };
        _statusTimer.Start();
        // Keeps the header in sync when a page reports a new balance, without another API call.
        Services.Events.BalanceChanged += credit => BalanceText = Format.Credit(credit);
        Services.Events.PhotoChanged += () => LoadPhotoAsync();
        Services.Events.BadWeatherChanged += () => RefreshBadWeatherAsync();
        Services.Events.UnreadNotificationsChanged += SetUnread;
        // Demo sessions open on the tracking page instead of home.
        Navigate(api.IsDemo ? "tracking" : "home");
        // These loads start without being awaited, so the constructor returns at once and the
        // values fill in when each call completes.
        RefreshBalanceAsync();
        LoadPhotoAsync();
        RefreshStatusAsync();
        RefreshBadWeatherAsync();
        _announcements = new AnnouncementWatcher(Services);
        _announcements.Start();
        if (api is HttpPanelApi httpApi)
        {
            _logUploader = new LogUploader(httpApi);
            // Jeton 30 dakikada bir yenilenir; yenilenemezse giriş ekranına dönülür.
            if (httpApi.Client.UsesToken)
            {
                _tokenTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(30) };
                _tokenTimer.Tick += async (_, _) =>
                {
                    var outcome = await httpApi.RefreshTokenAsync();
                    // On success the timer keeps running for the next 30-minute refresh.
                    if (outcome.IsSuccess) return;
                    AppLog.Warning("Oturum yenilenemedi, giriş ekranına dönülüyor.", "oturum");
                    // Stopped before logging out, so a failed refresh leads to logout once rather
                    // than on every later tick.
                    _tokenTimer.Stop();
                    Services.Toasts.Warning("Oturum süresi doldu", "Lütfen yeniden giriş yapın.");
                    _onLogout();
                };
                _tokenTimer.Start();
            }
        }
        UpdateService.Instance.UpdateReady += OnUpdateReady;
        // An update that finished downloading before this shell existed would not raise the event
        // again, so it is announced here straight away.
        if (UpdateService.Instance.ReadyVersion is { } ready) OnUpdateReady(ready);
        if (api is HttpPanelApi live)
        {
            _realtime = new RealtimeService(live.Client, live.CompanyId, Services.Events);
            _realtime.Start();
        }
        // The watcher gets a live check of realtime connectivity, which is false whenever no
        // realtime service was created.
        _orderWatcher = new OrderWatcher(Services, () => _realtime?.IsConnected ?? false);
        _orderWatcher.Start();
        // Subscribed last, after the watchers have started.
        Services.Events.OrderCreated += OnOrderCreated;
    }

    private NavItem Item(string key, string title, string icon)
    {
        var item = new NavItem(key, title, icon);
        _navByKey[key] = item;
        return item;
    }

    private static NavGroup Group(string title, params NavItem[] items) => new(title, items);

    [RelayCommand]
    private void Navigate(string key)
    {
        // Bilinmeyen anahtar geçerli sayfayı bozmasın.
        if (!_navByKey.ContainsKey(key) && key is not "profile") return;
        // The previous page is deactivated first. Navigating to the current key deactivates and
        // then reactivates that same page.
        CurrentPage?.Deactivate();
        // "profile" matches no item, so every sidebar item becomes inactive on the profile page.
        foreach (var nav in _navByKey.Values) nav.IsActive = nav.Key == key;
        if (!_pages.TryGetValue(key, out var page))
        {
            page = PageFactory.Create(key, Services);
            _pages[key] = page;
        }
        CurrentPage = page;
        // Activation is not awaited; the page is shown at once and loads its data itself.
        page.ActivateAsync();
    }

    [RelayCommand]
    private void SetTheme(ThemeMode mode)
    {
        ThemeService.Apply(mode, true);
        Theme = mode;
    }

    [RelayCommand]
    private Task RefreshBalanceAsync() => LoadBalanceAsync();

    [RelayCommand]
    private void OpenWallet() => Navigate("wallet");

    public string BadWeatherText => BadWeatherActive ? "Kötü Hava: Aktif" : "Kötü Hava";

    [RelayCommand]
    private async Task OpenBadWeatherAsync()
    {
        // The bad-weather state is refreshed only after the dialog closes, so the header reflects
        // any change made inside it.
        await Services.Dialogs.ShowAsync(new BadWeatherDialogViewModel(Services));
        await RefreshBadWeatherAsync();
        // Kapatıldıktan sonra çalışma planı sayfası açıksa yeniden yüklenir.
        if (CurrentPage is RegionsViewModel) await CurrentPage.ActivateAsync();
    }

    private async Task RefreshBadWeatherAsync()
    {
        try
        {
            var outcome = await _api.GetBadWeatherStateAsync(_cts.Token);
            // A failed outcome leaves the previous state in place.
            if (outcome.IsSuccess) BadWeatherActive = outcome.Value.IsActive;
        }
        catch (OperationCanceledException) { }
    }

    [RelayCommand]
    private void OpenProfile() => Navigate("profile");

    [RelayCommand]
    private void Logout()
    {
        // Only the status timer is stopped here; the other timers, watchers and the API are
        // released in Dispose.
        _statusTimer.Stop();
        _onLogout();
    }

    private async Task RefreshStatusAsync()
    {
        await LoadBalanceAsync();
        try
        {
            var unread = await _api.GetUnreadCountAsync(_cts.Token);
            // Raised as a shared event rather than setting the badge directly. SetUnread receives
            // it through the constructor subscription, and so does any other subscriber.
            if (unread.IsSuccess) Services.Events.RaiseUnreadNotifications(unread.Value);
        }
        catch (OperationCanceledException) { }
    }

    private void SetUnread(int count)
    {
        if (_navByKey.TryGetValue("notifications", out var item))
            item.Badge = count;
        // A toast appears only when the count rises above a known value. For example, 2 then 3
        // shows one, while 3 then 1, or a first value after -1, shows none.
        if (_lastUnread >= 0 && count > _lastUnread)
            ShowLatestNotificationAsync();
        _lastUnread = count;
    }

    private async Task ShowLatestNotificationAsync()
    {
        // The sound plays before the fetch. A failed fetch or no unread item falls back to a
        // generic toast.
        NotificationSound.Play();
        var latest = await _api.GetLatestUnreadAsync(_cts.Token);
        if (latest.IsSuccess && latest.Value is { } n)
            Services.Toasts.Warning(n.Title, n.Body);
        else
            Services.Toasts.Warning("Yeni bildirim", "Ayrıntı için Bildirimler sayfasını açın.");
    }

    /// <summary>Yeni sipariş bildirimi: kullanıcı Siparişler sayfasında değilse bildirime Siparişler sayfasına götüren bir aksiyon butonu eklenir.</summary>
    private void OnOrderCreated(string? restaurant, string? orderNumber)
    {
        bool onOrders = CurrentPage is OrdersViewModel;
        // On the orders page, the action text and callback are null, so the toast has no button.
        Services.Toasts.Info("Yeni sipariş alındı",
            (string.IsNullOrWhiteSpace(restaurant) ? "Bağlı mağazalarınız" : restaurant) + " mağazasından yeni sipariş geldi.",
            onOrders ? null : "Siparişleri Görüntüle",
            onOrders ? null : () => Navigate("orders"));
    }

    private async Task LoadBalanceAsync()
    {
        // Stops polling after Dispose has cancelled the token.
        if (_cts.IsCancellationRequested) return;
        try
        {
            var outcome = await _api.GetBalanceAsync(_cts.Token);
            if (!outcome.IsSuccess) return;
            var dto = outcome.Value;
            BalanceText = Format.Credit(dto.CreditCount);
            // The event fires only when the count actually changes, so unchanged polls do not
            // notify subscribers. BalanceText is still reassigned every time.
            if (_lastCredit != dto.CreditCount)
            {
                _lastCredit = dto.CreditCount;
                Services.Events.RaiseBalance(dto.CreditCount);
            }
            UpdateCreditWarning(dto);

            // Havale sonucu popup'ı: ilk yüklemede baz alınır, sonraki tazelemelerde yeni bir karar oluştu mu denetlenir.
            if (_balanceBaseline && dto.LastDecidedTopUpId is { } lastId && lastId != _lastDecidedTopUp &&
                dto.LastDecidedStatus is TopUpStatuses.Approved or TopUpStatuses.Rejected)
            {
                if (dto.LastDecidedStatus == TopUpStatuses.Approved)
                    Services.Toasts.Show(ToastKind.Success, "Havaleniz onaylandı!", "Kontörler bakiyenize yansıtıldı.",
                        "Cüzdanı Görüntüle", () => Navigate("wallet"), 15);
                else
                    Services.Toasts.Show(ToastKind.Error, "Havale bildiriminiz reddedildi",
                        string.IsNullOrWhiteSpace(dto.LastRejectReasonText) ? "Detay için Cüzdan sayfasına bakın." : dto.LastRejectReasonText,
                        "Cüzdanı Görüntüle", () => Navigate("wallet"), 15);
            }
            // Recorded whatever the status, so a decision with another status is not announced on
            // a later poll either.
            _lastDecidedTopUp = dto.LastDecidedTopUpId;
            _balanceBaseline = true;
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>Kontör eşiği uyarı bandı ve popup'ı. Eşiğin altına düşüldüğünde popup bir kez açılır, kontör yüklendiğinde yeniden tetiklenebilir.</summary>
    private void UpdateCreditWarning(CreditBalanceDto dto)
    {
        // The banner text comes from the shared policy; null or empty hides the banner through
        // IsCreditWarningVisible.
        CreditWarningText = ObreNia.Shared.Presentation.CreditWarningPolicy.BannerText(dto.CreditCount, dto.LowCreditThreshold, dto.CreditWaitingOrderCount);

        // Bakiyenin artık üzerinde olduğu eşikler kümeden çıkarılır ki sonraki düşüşte yeniden tetiklenebilsin; 0 eşiği bakiye en az 1 olunca sıfırlanır.
        _shownCreditThresholds.RemoveWhere(t => t == 0
            ? dto.CreditCount >= 1m
            : dto.CreditCount > t);

        // No popup when the policy finds no threshold still to announce.
        if (ObreNia.Shared.Presentation.CreditWarningPolicy.ThresholdToAnnounce(dto.CreditCount, dto.LowCreditThreshold, _shownCreditThresholds) is not { } threshold)
            return;

        // Aynı düşüşte birden fazla eşik geçilebilir; ilgili eşiklerin hepsi gösterilmiş olarak işaretlenir.
        foreach (var markShown in ObreNia.Shared.Presentation.CreditWarningPolicy.ThresholdsToMarkShown(threshold, dto.LowCreditThreshold))
            _shownCreditThresholds.Add(markShown);

        // Raised on every automatic popup so that views watching the counter can react, as its
        // summary notes.
        CreditWarningPopupCount++;
        ShowCreditPopupAsync(CreditWarningText ?? "");
    }

    private async Task ShowCreditPopupAsync(string text)
    {
        // The confirm button's answer leads to the wallet page; closing stays on the current page.
        if (await Services.Dialogs.ConfirmAsync("Kontör uyarısı", text, "Kontör Yükle", "Kapat", false))
            Navigate("wallet");
    }

    private async Task LoadPhotoAsync()
    {
        try
        {
            var fetch = await _api.GetPhotoAsync(_cts.Token);
            // A failed fetch or an empty byte array clears the photo, so the views fall back to
            // HasNoPhoto.
            if (!fetch.IsSuccess || fetch.Value is not { Length: > 0 } photo)
            {
                Photo = null;
                return;
            }
            using var stream = new MemoryStream(photo);
            Photo = new Bitmap(stream);
        }
        catch (Exception error) when (error is OperationCanceledException or ArgumentException or InvalidOperationException)
        {
        }
    }

    /// <summary>Sürüm bandı metni.</summary>
    public string VersionText => "TalneTia Kurye · v" + AppInfo.Version;

    /// <summary>
    /// The toast's button applies the downloaded update and restarts the app.
    /// </summary>
    private void OnUpdateReady(string version) =>
        Services.Toasts.Show(ToastKind.Info, "Yeni sürüm hazır",
            "TalneTia Kurye " + version + " indirildi. Güncellemek için uygulama yeniden başlatılır.",
            "Şimdi güncelle", () => UpdateService.Instance.ApplyAndRestart(), 30);

    public bool HasPhoto => Photo is not null;
    public bool HasNoPhoto => Photo is null;
    public bool HasBalance => !string.IsNullOrEmpty(BalanceText);

    /// <summary>
    /// Computed properties raise no change notifications of their own, so these generated change
    /// hooks announce them whenever their source property changes.
    /// </summary>
    partial void OnCreditWarningTextChanged(string? value) => OnPropertyChanged(nameof(IsCreditWarningVisible));
    partial void OnBadWeatherActiveChanged(bool value) => OnPropertyChanged(nameof(BadWeatherText));
    public bool IsLight => Theme == ThemeMode.Light;
    public bool IsDark => Theme == ThemeMode.Dark;
    public bool IsSystem => Theme == ThemeMode.System;

    /// <summary>
    /// Empty when no page is shown, so the title binding never receives null.
    /// </summary>
    public string PageTitle => CurrentPage?.Title ?? "";
    public string? PageDescription => CurrentPage?.Description;

    partial void OnCurrentPageChanged(PageViewModel? value)
    {
        OnPropertyChanged(nameof(PageTitle));
        OnPropertyChanged(nameof(PageDescription));
    }

    partial void OnPhotoChanged(IImage? value)
    {
        OnPropertyChanged(nameof(HasPhoto));
        OnPropertyChanged(nameof(HasNoPhoto));
    }

    partial void OnBalanceTextChanged(string value) => OnPropertyChanged(nameof(HasBalance));

    partial void OnThemeChanged(ThemeMode value)
    {
        OnPropertyChanged(nameof(IsLight));
        OnPropertyChanged(nameof(IsDark));
        OnPropertyChanged(nameof(IsSystem));
    }

    public bool IsDisposed { get; private set; }

    public void Dispose()
    {
        // Set first, so code holding this instance can see it is shutting down.
        IsDisposed = true;
        // UpdateService.Instance is a shared singleton, so without unsubscribing it would keep
        // calling into this shell after logout.
        UpdateService.Instance.UpdateReady -= OnUpdateReady;
        _logUploader?.Dispose();
        _tokenTimer?.Stop();
        _statusTimer.Stop();
        _announcements.Dispose();
        _orderWatcher.Dispose();
        // The realtime disposal task is discarded, so Dispose does not wait for the connection to
        // close.
        _ = _realtime?.DisposeAsync();
        Services.Events.OrderCreated -= OnOrderCreated;
        // Cancelled only after the timers and watchers have stopped, so no new poll starts with a
        // live token. Requests still in flight then end through their cancellation handlers.
        _cts.Cancel();
        // Each page is deactivated before being disposed, mirroring what Navigate does when
        // leaving a page.
        foreach (var page in _pages.Values)
        {
            page.Deactivate();
            page.Dispose();
        }
        _cts.Dispose();
        // The API is disposed last, after every component that calls it has been stopped or
        // disposed.
        _api.Dispose();
    }
}
