/*
 * Drives the wallet page: it shows the credit balance, a searchable table of bank-transfer top-up
 * requests, and one highlighted request with its matching bank account. Activation subscribes to
 * balance-change events and reloads. Each balance event also triggers a silent reload. A reload
 * fetches four API results in parallel, refreshes the cached accounts, company name and table,
 * then picks the highlight. The id of the chosen request is kept across reloads so the selection
 * does not jump. Each command acts on the current highlight and then reloads. The second class is
 * a display row for one bad-weather period and passes its detail action to a callback it was
 * given.
 */
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.ViewModels.Dialogs;

namespace ObreNia.Desktop.ViewModels.Pages;

/// <summary>Kontör cüzdanı — bakiye, havale/EFT yükleme ve talep listesi.</summary>
public sealed partial class WalletViewModel : PageViewModel
{
    /// <summary>
    /// Replaced only by a successful accounts fetch and used to find the highlight's bank by
    /// BankAccountId. If it is empty or has no matching id, HighlightBank stays null and NoBank is
    /// true.
    /// </summary>
    private System.Collections.Generic.List<BankAccountDto> _accounts = [];
    // Talep listesi yenilendiğinde vurgulanan talep otomatik değişmesin diye (örn. diyalog
    // kapandıktan sonra): yenilemeler son vurgulanan kimlikle yapılır.
    private System.Guid? _highlightId;
    private System.Collections.Generic.List<TopUpDto> _topUps = [];
    /// <summary>
    /// Handed to the notify dialog. It stays empty until a company fetch succeeds.
    /// </summary>
    private string _companyName = "";

    /// <summary>
    /// Shows the dash until the first successful balance fetch or balance event.
    /// </summary>
    [ObservableProperty] private string _balanceText = "—";
    [ObservableProperty] private TopUpDto? _highlight;
    [ObservableProperty] private BankAccountDto? _highlightBank;

    public WalletViewModel(AppServices services) : base(services)
    {
        // Search matches against each row's SearchText.
        Table = new TableViewModel<TopUpRowViewModel>(r => r.SearchText, 10);
    }

    public override string Title => "Cüzdan";
    public override string Description => "Kontör bakiyenizi görüntüleyin ve havale/EFT ile kontör yükleyin";

    public TableViewModel<TopUpRowViewModel> Table { get; }

    public bool HasHighlight => Highlight is not null;
    public bool HighlightRejected => Highlight?.Status == TopUpStatuses.Rejected;
    public string HighlightRejectText => Highlight is { Status: TopUpStatuses.Rejected } t
        ? "Ödeme bildiriminiz reddedildi: " + TurkishLabels.RejectReason(t.RejectReason) +
          ". Düzeltmeleri yapıp yeniden bildirim gönderebilirsiniz."
        : "";
    public string HighlightStatusText => Highlight is null ? "" : TurkishLabels.TopUpStatus(Highlight.Status);
    /// <summary>
    /// N0 adds culture-specific group separators, and commas are then turned into dots. Under a
    /// comma-grouping culture, 12345 becomes "12,345" and then "12.345".
    /// </summary>
    public string HighlightCredits => Highlight?.CreditCount.ToString("N0").Replace(',', '.') ?? "";
    public string HighlightPrice => Highlight is null ? "" : Format.Money(Highlight.TotalPrice);
    public bool NoBank => HighlightBank is null;
    public bool HasBank => HighlightBank is not null;

    partial void OnHighlightChanged(TopUpDto? value)
    {
        // These highlight properties are computed from Highlight and have no generated
        // notifications, so each one is raised by hand whenever Highlight changes.
        foreach (string name in new[]
                 {
                     nameof(HasHighlight), nameof(HighlightRejected), nameof(HighlightRejectText),
                     nameof(HighlightStatusText), nameof(HighlightCredits), nameof(HighlightPrice)
                 })
        {
            OnPropertyChanged(name);
        }

        // The bank is looked up in the cached account list, so a reload that fails to fetch
        // accounts keeps the previous lookup source.
        HighlightBank = value is null ? null : _accounts.FirstOrDefault(x => x.Id == value.BankAccountId);
    }

    partial void OnHighlightBankChanged(BankAccountDto? value)
    {
        OnPropertyChanged(nameof(NoBank));
        OnPropertyChanged(nameof(HasBank));
    }

    public override async System.Threading.Tasks.Task ActivateAsync()
    {
        // Removing the handler before adding it keeps repeated activations from registering it
        // twice, which would double every balance reload.
        Services.Events.BalanceChanged -= OnBalance;
        Services.Events.BalanceChanged += OnBalance;
        await ReloadAsync();
    }

    /// <summary>
    /// Detaching here stops balance events from reloading a page that is no longer active.
    /// </summary>
    public override void Deactivate() => Services.Events.BalanceChanged -= OnBalance;

    private void OnBalance(decimal credit)
    {
        // The event value is shown at once. The reload runs without being awaited, so the handler
        // returns immediately.
        BalanceText = Format.Decimal2(credit);
        // Tablo satırlarındaki durum rozetleri de hemen güncellensin (sessiz yenileme).
        _ = ReloadAsync(silent: true);
    }

    /// <summary>Bakiye, hesaplar, şirket adı ve talep listesi çekilir.</summary>
    private System.Threading.Tasks.Task ReloadAsync(bool silent = false) => LoadAsync(async () =>
    {
        // All four requests are started before any is awaited, so they run concurrently. Reading
        // Result after WhenAll does not block.
        var balanceTask = Services.Api.GetBalanceAsync();
        var accountsTask = Services.Api.GetBankAccountsAsync();
        var topUpsTask = Services.Api.GetTopUpsAsync(1);
        var companyTask = Services.Api.GetCompanyAsync();
        await System.Threading.Tasks.Task.WhenAll(balanceTask, accountsTask, topUpsTask, companyTask);

        if (balanceTask.Result.IsSuccess)
        {
            BalanceText = Format.Decimal2(balanceTask.Result.Value.CreditCount);
        }
        else if (!silent)
        {
            // A non-silent reload stops here on a balance error, leaving the accounts, company and
            // table untouched. A silent reload carries on with the old balance text.
            return balanceTask.Result.Error;
        }

        // A failed accounts or company fetch keeps the previously cached value.
        if (accountsTask.Result.IsSuccess)
        {
            _accounts = accountsTask.Result.Value;
        }

        if (companyTask.Result.IsSuccess)
        {
            _companyName = companyTask.Result.Value.Name;
        }

        if (!topUpsTask.Result.IsSuccess)
        {
            // A silent reload swallows a list error and keeps the old table and highlight.
            return silent ? null : topUpsTask.Result.Error;
        }

        // Sorted newest first, so the fallback highlight picks the newest request that is waiting
        // or rejected.
        _topUps = [.. topUpsTask.Result.Value.Items.OrderByDescending(x => x.CreatedAtUtc)];
        Table.SetItems(_topUps.Select(x => new TopUpRowViewModel(x)));

        // Kalıcı vurguyu yansıt: takip (ödeme bildirilmemiş/reddedilmiş) kalın; aksi halde en
        // yeni takip talebi varsa o vurgulanır.
        TopUpDto? keep = (_highlightId is { } id ? _topUps.FirstOrDefault(x => x.Id == id && x.Status is TopUpStatuses.WaitingBankTransfer or TopUpStatuses.Rejected) : null)
            ?? _topUps.FirstOrDefault(x => x.Status is TopUpStatuses.WaitingBankTransfer or TopUpStatuses.Rejected);
        // A remembered request that was paid or cancelled elsewhere gives way to the fallback on
        // the next reload; with no request waiting or rejected nothing is highlighted.
        Highlight = keep is { Status: TopUpStatuses.WaitingBankTransfer or TopUpStatuses.Rejected } ? keep : null;
        // Returning null reports no error. As an example, if the remembered id now points at a
        // paid request, the first lookup finds nothing. The newest waiting or rejected request is
        // then highlighted, or nothing if none exists.
        return null;
    });

    [RelayCommand]
    private async System.Threading.Tasks.Task StartAsync()
    {
        // The dialog yields the new request's id, or null if it was closed without creating one.
        var created = await Services.Dialogs.ShowAsync<System.Guid?>(new StartTopUpDialogViewModel(Services));
        if (created is { } id)
        {
            // Remembering the id makes the reload highlight the request just created.
            _highlightId = id;
            await ReloadAsync();
        }
    }

    [RelayCommand]
    private async System.Threading.Tasks.Task NotifyAsync()
    {
        if (Highlight is null)
        {
            return;
        }

        // Diyaloğa en güncel talep verisiyle geç (bayat durumda işlem yaptırma).
        var fresh = await Services.Api.GetTopUpAsync(Highlight.Id);
        // Stops when the fresh fetch outcome is not accepted.
        if (!Check(fresh, silentNotFound: true))
        {
            return;
        }

        // The status may have changed elsewhere since the list was loaded. Only waiting or
        // rejected requests accept a notification, and the reload replaces the stale highlight.
        if (fresh.Value.Status is not (TopUpStatuses.WaitingBankTransfer or TopUpStatuses.Rejected))
        {
            Services.Toasts.Warning("İşlem yapılamaz", "Bu talep için bildirim gönderilemez.");
            await ReloadAsync();
            return;
        }

        // The dialog receives the freshly fetched request, not the possibly stale Highlight.
        var sent = await Services.Dialogs.ShowAsync<bool?>(
            new NotifyTransferDialogViewModel(Services, fresh.Value, _companyName));
        if (sent is true)
        {
            await ReloadAsync();
        }
    }

    [RelayCommand]
    private async System.Threading.Tasks.Task CancelTopUpAsync()
    {
        // Captured before the confirmation await, so the id that gets cancelled is the one the
        // user saw.
        TopUpDto? topUp = Highlight;
        if (topUp is null)
        {
            return;
        }

        bool confirmed = await Services.Dialogs.ConfirmAsync(
            "Kontör yükleme talebi iptal edilsin mi?", "Referans kodu geçersiz hale gelecek.",
            "Evet, iptal et", "Vazgeç", destructive: true);
        if (!confirmed)
        {
            return;
        }

        ApiOutcome<TopUpDto> result = await Services.Api.CancelTopUpAsync(topUp.Id);
        if (!Check(result, silentNotFound: true))
        {
            return;
        }

        Services.Toasts.Success("Başarılı", result.Message ?? "Kontör yükleme talebi iptal edildi.");
        // Clearing the remembered id lets the reload fall back to the newest waiting or rejected
        // request.
        _highlightId = null;
        await ReloadAsync();
    }

    [RelayCommand]
    private async System.Threading.Tasks.Task CopyReferenceAsync()
    {
        if (Highlight is null)
        {
            return;
        }

        await Services.Files.CopyAsync(Highlight.ReferenceCode);
        Services.Toasts.Success("Kopyalandı", "Referans kodu panoya kopyalandı.");
    }

    [RelayCommand]
    private async System.Threading.Tasks.Task CopyIbanAsync()
    {
        if (HighlightBank is null)
        {
            return;
        }

        await Services.Files.CopyAsync(HighlightBank.FullIban);
        Services.Toasts.Success("Kopyalandı", "IBAN panoya kopyalandı.");
    }

    [RelayCommand]
    private void OpenDetail(TopUpRowViewModel? row)
    {
        // Rows that report they cannot open are ignored.
        if (row is null || !row.CanOpen)
        {
            return;
        }

        // Listeden açılanı kalıcı olarak vurgula; yenilemelerde otomatik değişmesin.
        _highlightId = row.TopUp.Id;
        // Setting this also resolves the bank through OnHighlightChanged.
        Highlight = row.TopUp;
    }

    [RelayCommand]
    private async System.Threading.Tasks.Task OpenReceiptAsync(TopUpRowViewModel? row)
    {
        if (row is null)
        {
            return;
        }

        ApiOutcome<Services.Api.DownloadedFile> result = await Services.Api.DownloadReceiptAsync(row.TopUp.Id);
        if (!Check(result, silentNotFound: true))
        {
            return;
        }

        // A null result from OpenTemp is treated as failure. The file name is prefixed with the
        // row's reference.
        if (Services.Files.OpenTemp(result.Value, prefix: "dekont-" + row.Reference) is null)
        {
            Services.Toasts.Error("Dekont açılamadı", "Dosya varsayılan uygulamayla açılamadı.");
        }
    }
}

/// <summary>Kötü hava dönemlerinden biri: durum, başlangıç/bitiş ve teslim edilen sipariş sayısı.</summary>
public sealed partial class WeatherPeriodRowViewModel
{
    /// <summary>
    /// Supplied by the owning page. The Detail command passes this row to it.
    /// </summary>
    private readonly System.Func<WeatherPeriodRowViewModel, System.Threading.Tasks.Task> _showDetail;

    public WeatherPeriodRowViewModel(
        BadWeatherPeriodDto period,
        System.Func<WeatherPeriodRowViewModel, System.Threading.Tasks.Task> showDetail)
    {
        _showDetail = showDetail;
        Period = period;
    }

    public BadWeatherPeriodDto Period { get; }

    public bool IsActive => Period.IsActive;
    public string StatusText => IsActive ? "Aktif" : "Kapalı";
    public string StartText => Format.DateTime(Period.StartedAtUtc);
    /// <summary>
    /// A period with no end time shows a dash.
    /// </summary>
    public string EndText => Period.EndedAtUtc is { } e ? Format.DateTime(e) : "—";
    public int Count => Period.DeliveredOrderCount;
    public string SurchargeText => Format.Money(Period.TotalSurcharge);
    /// <summary>
    /// Only status and dates are searchable. The count and surcharge are not included.
    /// </summary>
    public string SearchText => $"{StatusText} {StartText} {EndText}";

    [RelayCommand]
    private System.Threading.Tasks.Task Detail() => _showDetail(this);
}
