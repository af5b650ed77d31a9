/*
 * Answers every panel API call from in-memory sample data, so the desktop panel runs without a
 * server. The constructor seeds couriers, stores, orders, top-ups, notifications and
 * announcements, and each method reads those lists or replaces entries in them. The records are
 * immutable, so a change finds the entry's index and swaps in a `with` copy; order changes go
 * through the shared Update helper. Results are wrapped by Ok and Fail into already-completed
 * tasks. Several reads depend on shared state: the credit balance drives the awaiting-credit flag
 * on orders, saved identity and store forms feed the masked values in edit views, and bad-weather
 * mode feeds its report.
 */
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;
using ObreNia.Shared;
using ObreNia.Shared.DTOs.Integrations;

namespace ObreNia.Desktop.Services.Api;

/// <summary>
/// In-memory panel API for the offline demo. Seeded with sample couriers, stores, orders, regions,
/// top-up requests, notifications and announcements; every call is answered locally and changes
/// only the in-memory lists.
/// </summary>
public sealed class DemoPanelApi : IPanelApi, IAuthApi, ICompanyApi, ITrackingApi, INotificationsApi, IAnnouncementsApi,
    ICouriersApi, IRestaurantsApi, ILocationsApi, IOrdersApi, IPricingApi, IWalletApi, IReportsApi, IDisposable
{
    /// <summary>
    /// Live courier positions come from this separate demo object; GetTrackingAsync forwards to it
    /// unchanged.
    /// </summary>
    private readonly DemoFleetApi _fleet = new DemoFleetApi();

    public bool IsDemo => true;

    public void Dispose()
    {
    }

    /// <summary>
    /// Field initializers run before this body wherever they sit in the class, so _banks, _topUps,
    /// _regions and _announcements already exist when it runs. The assignments inside must keep
    /// their order, because orders read _couriers and _restaurants, and notifications read
    /// _orders[3]. The credit argument sets the opening balance, and SetCredit can change it later.
    /// </summary>
    public DemoPanelApi(decimal credit = 1248.50m)
    {
        _credit = credit;
        (string First, string Last)[] names =
            [("Emre", "Kaya"), ("Ayşe", "Demir"), ("Mert", "Yıldız"), ("Selin", "Arslan"), ("Burak", "Çelik"), ("Zeynep", "Aydın")];
        // One courier per name pair, with values in the order ToDto uses. The phone is "+90532000"
        // plus the two-digit index plus 10 + index, so index 0 gives +905320000010. Vehicle type
        // is 2 for indexes 2 and 5 and 1 for the rest, and blood group is 1 + index % 8 except
        // index 3, which has none. Only even indexes get a criminal-record file type. Every sample
        // courier starts active and not deleted, with a licence valid for two years from today.
        _couriers = names.Select((n, i) => new CourierDto(
            Guid.NewGuid(), n.First, n.Last, n.First.ToLowerInvariant() + "@ornek.com",
            $"+90532000{i:00}{10 + i}", i % 3 == 2 ? 2 : 1, i == 3 ? null : (int?)(1 + i % 8),
            "image/jpeg", 2 + i, "TR" + (1000 + i), "A2,B", DateOnly.FromDateTime(DateTime.Today.AddYears(2)),
            "image/jpeg", "image/jpeg", i % 2 == 0 ? "application/pdf" : null, (int)CourierStatus.Active, false)).ToList();
        // The seventh value is the store status that SetRestaurantActiveAsync switches between 4
        // (active) and 2 (passive), so the fourth store starts passive.
        _restaurants =
        [
            new(Guid.NewGuid(), "Lezzet Durağı", "+905321110011", "Bursa", "Nilüfer", "Özlüce", 4, true, true, null, true),
            new(Guid.NewGuid(), "Kebapçı Mahir", "+905321110022", "Bursa", "Osmangazi", "Çekirge", 4, true, false, null, true),
            new(Guid.NewGuid(), "Pizza Atölyesi", "+905321110033", "Bursa", "Nilüfer", "Görükle", 4, false, true, null, true),
            new(Guid.NewGuid(), "Ev Yemekleri Sofra", "+905321110044", "Bursa", "Yıldırım", "Mimar Sinan", 2, true, false, null, true),
            new(Guid.NewGuid(), "Burger Dükkanı", "+905321110055", "Bursa", "Mudanya", "Halitpaşa", 4, true, false, null, true),
        ];
        // One order per entry, and each value is that order's status. In this class, 4 is what
        // assignment sets, and AdvanceAsync sets 8 for arrived, 5 for picked up and 6 for
        // delivered. CancelOrderAsync sets 7. Orders in 2 and 3 get no courier in the seed.
        int[] statuses = [2, 3, 3, 4, 4, 5, 5, 8, 6, 6, 6, 3, 2, 6];
        _orders = statuses.Select((status, i) =>
        {
            // Stores are taken round-robin, so order index 5 goes back to the first store.
            CompanyRestaurantDto restaurant = _restaurants[i % _restaurants.Count];
            // Only statuses 4, 5, 6 and 8 carry a courier, chosen by index modulo six; for
            // example, index 7 (status 8) goes to courier index 1.
            CourierDto? courier = status is 4 or 5 or 6 or 8 ? _couriers[i % _couriers.Count] : null;
            // Order numbers run upward from TT-48200. Creation times step back 11 minutes per
            // index from 15 minutes ago, so index 13 is 158 minutes old. At startup, index 5 (70
            // minutes) is the first past the 60-minute overdue mark used by GetOverdueAsync.
            return new OrderListItemDto(Guid.NewGuid(), $"TT-{48200 + i}", restaurant.BusinessName, status, 1 + i % 4,
                85m + i * 17.5m, courier?.Id, courier?.FullName, status != 2,
                DateTimeOffset.UtcNow.AddMinutes(-(15 + i * 11)), $"Müşteri {i + 1}",
                $"{restaurant.District} Mah. {10 + i}. Sokak No:{i + 2}, {restaurant.District}",
                "1x Köfte Menü, 2x Ayran", status != 2 && i % 3 == 0, restaurant.Id, false, null, null, null, false);
        }).ToList();
        // Orders 1 and 2 (both status 3) share one group in group status 1, the only status
        // DissolveOrderGroupAsync accepts, so the demo opens with a group that can still be split.
        // The fields set here are the same ones CreateOrderGroupAsync sets.
        Guid groupId = Guid.NewGuid();
        int[] grouped = [1, 2];
        foreach (int index in grouped)
        {
            _orders[index] = _orders[index] with
            {
                OrderGroupId = groupId,
                OrderGroupStatus = 1,
                DispatchReady = true,
                DispatchNotBeforeUtc = DateTimeOffset.UtcNow.AddMinutes(2),
            };
        }
        // Three current requests, one per stage. MakeTopUp derives the price, the sender fields
        // and the request's age from the status passed in.
        _topUps.Add(MakeTopUp(2000, TopUpStatuses.Approved, "KC-A1B2C3D4"));
        _topUps.Add(MakeTopUp(1000, TopUpStatuses.AwaitingReview, "KC-E5F6G7H8"));
        _topUps.Add(MakeTopUp(3000, TopUpStatuses.WaitingBankTransfer, "KC-J9K0L1M2"));
        // Older settled requests, so the history runs past one page.
        for (int i = 0; i < 9; i++)
            _topUps.Add(MakeTopUp(1000 * (1 + i % 3), i == 1 ? TopUpStatuses.Rejected : TopUpStatuses.Approved, $"KC-00{i}DEMO") with { CreatedAtUtc = DateTimeOffset.UtcNow.AddDays(-8 - 6 * i) });
        // Two notifications, matching the opening value of _unread. The second links to order
        // index 3, whose number is TT-48203. The first is 20 minutes old and so is also the
        // newest, which keeps GetLatestUnreadAsync's index 0 consistent with the sorted list.
        _notifications =
        [
            new(Guid.NewGuid(), _couriers[0].Id, _couriers[0].FullName, "Kaza bildirimi",
                "Kurye kaza bildiriminde bulundu. Çalışmaya devam et diyene kadar sipariş atanmaz.",
                DateTimeOffset.UtcNow.AddMinutes(-20), null),
            new(Guid.NewGuid(), _couriers[2].Id, _couriers[2].FullName, "Geciken sipariş",
                "TT-48203 numaralı sipariş 60 dakikayı aştı.", DateTimeOffset.UtcNow.AddHours(-3), _orders[3].OrderId),
        ];
        // Only the exact value "1" starts the demo with no pending announcement; any other value,
        // or an unset variable, seeds one.
        if (Environment.GetEnvironmentVariable("OBRENIA_DEMO_NO_ANNOUNCEMENT") == "1")
        {
            _pending = [];
        }
        else
        {
            _pending =
            [
                new(Guid.NewGuid(), "Sistem bakımı", "Bu gece 03:00-04:00 arasında kısa bir bakım yapılacaktır.",
                    false, DateTimeOffset.UtcNow.AddHours(-1)),
            ];
        }
        // The sent-announcements list starts with one entry, and CreateAnnouncementAsync appends
        // more.
        _announcements.Add(new AnnouncementListItemDto(Guid.NewGuid(), "Hafta sonu kampanyası",
            "Cumartesi ve pazar günleri paket başı ek ücret uygulanacaktır.", false, "Firma", "Tüm kuryeler", 6, 4,
            DateTimeOffset.UtcNow.AddDays(-2)));
    }

    /// <summary>
    /// Credit balance. GetBalanceAsync compares it with DemoLowCreditThreshold, and
    /// IsAwaitingCredit compares it with one credit.
    /// </summary>
    private decimal _credit;
    /// <summary>
    /// Entries are replaced whole on every change. The capacity rule in OverCapacity treats
    /// whichever courier sits at index 0 as full, so deleting the first courier moves that rule to
    /// the next one.
    /// </summary>
    private readonly List<CourierDto> _couriers;
    private readonly List<CompanyRestaurantDto> _restaurants;
    private readonly List<OrderListItemDto> _orders;
    /// <summary>
    /// Rows with the same province and district form one district. An empty neighbourhood marks the
    /// row that covers the whole district, and non-empty ones are per-neighbourhood rows; the
    /// region methods below keep to this split.
    /// </summary>
    private readonly List<RegionPricingDto> _regions = new()
    {
        new(Guid.NewGuid(), "Bursa", "Nilüfer", 1, 65, 10, 1, false, null, "", 0, 12),
        new(Guid.NewGuid(), "Bursa", "Osmangazi", 2, 14, 15, 2, false, [new(3, 55), new(6, 75), new(null, 95)], "", 0, 10),
        new(Guid.NewGuid(), "Bursa", "Yıldırım", 2, 2.5m, 20, 1, true, null, "", 70, 0),
        new(Guid.NewGuid(), "Bursa", "Mudanya", null, null, 0, 1, false, null, "", 0, 0),
    };
    /// <summary>
    /// The first account is the default in MakeTopUp, and also the fallback when CreateTopUpAsync
    /// is given an unknown account id.
    /// </summary>
    private readonly List<BankAccountDto> _banks =
    [
        new(Guid.NewGuid(), "Ziraat Bankası", "Örnek Yazılım A.Ş.", "TR12 **** **** **** **** **12", "TR120001000000000000000012", "Kurumsal hesap", true),
        new(Guid.NewGuid(), "İş Bankası", "Örnek Yazılım A.Ş.", "TR34 **** **** **** **** **34", "TR340006400000000000000034", "TL hesabı", true),
    ];
    /// <summary>
    /// Kept in insertion order; newest-first ordering happens on each read.
    /// </summary>
    private readonly List<TopUpDto> _topUps = [];
    /// <summary>
    /// Receipts sent with transfer notifications, keyed by top-up id; a later notification with a
    /// receipt replaces the earlier one.
    /// </summary>
    private readonly Dictionary<Guid, UploadFile> _receipts = [];
    private readonly List<NotificationDto> _notifications;
    private readonly List<AnnouncementListItemDto> _announcements = [];
    /// <summary>
    /// Announcements still to be shown to the user; MarkSeenAsync removes them by id.
    /// </summary>
    private readonly List<AnnouncementDto> _pending;
    /// <summary>
    /// Starts at two to match the seeded notifications. Only MarkAllSeenAsync writes it, setting it
    /// to zero.
    /// </summary>
    private int _unread = 2;
    /// <summary>
    /// Package limit per courier. SetCapacityAsync keeps it between 1 and 12, and the over-capacity
    /// message quotes it.
    /// </summary>
    private int _capacity = 3;
    /// <summary>
    /// At most one plan per courier; a null period in SetSalaryPlansAsync removes the plan.
    /// </summary>
    private readonly Dictionary<Guid, CourierSalaryPlanDto> _salaryPlans = [];
    /// <summary>
    /// Either null or "+90" followed by ten digits, as SetSupportPhoneAsync stores it.
    /// </summary>
    private string? _supportPhone;
    /// <summary>
    /// _hasPhoto and _photo change together in the upload and remove methods, so the flag in
    /// GetCompanyAsync matches whether GetPhotoAsync finds bytes.
    /// </summary>
    private bool _hasPhoto;
    private byte[]? _photo;
    /// <summary>Files uploaded through the courier form, by courier and document kind.</summary>
    private readonly Dictionary<(Guid, string), UploadFile> _documents = [];
    /// <summary>
    /// Turning the mode off leaves the start time in place, so readers check the flag before using
    /// the time.
    /// </summary>
    private bool _badWeatherActive;
    private DateTimeOffset? _badWeatherStarted;
    /// <summary>
    /// Balances at or below this count as low.
    /// </summary>
    private const int DemoLowCreditThreshold = 50;
    private readonly Random _random = new(11);

    /// <summary>
    /// Builds a request paid to the first bank. The status number also sets the age in days, so
    /// status s dates the request s days back; callers override CreatedAtUtc when they need another
    /// time. Sender name and transfer date are filled only when the status number is at least
    /// AwaitingReview, and only a rejected request carries 4 in the field after the status. When
    /// the price helper returns null, the total is zero.
    /// </summary>
    private TopUpDto MakeTopUp(int credits, int status, string reference)
    {
        BankAccountDto bank = _banks[0];
        decimal total = CourierCompanyCreditOptions.ComputeTotalPrice(credits) ?? 0m;
        return new TopUpDto(Guid.NewGuid(), Guid.Empty, "Demo Kurye Firması", reference,
            credits, total, bank.Id, bank.BankName, bank.AccountHolder, bank.MaskedIban,
            status >= TopUpStatuses.AwaitingReview ? "Demo Kurye Firması" : null,
            status >= TopUpStatuses.AwaitingReview ? DateOnly.FromDateTime(DateTime.Today) : default(DateOnly?),
            null, null, null, false, status, status == TopUpStatuses.Rejected ? 4 : default(int?),
            TurkishLabels.TopUpStatus(status), null, null, null,
            DateTimeOffset.UtcNow.AddDays(-status), null);
    }

    /// <summary>
    /// Wraps a value in an already-completed task, so callers await it like a network call.
    /// </summary>
    private static Task<ApiOutcome<T>> Ok<T>(T value, string? message = null) =>
        Task.FromResult(ApiOutcome<T>.Ok(value, message));

    private static Task<ApiOutcome<T>> Fail<T>(string error) =>
        Task.FromResult(ApiOutcome<T>.Fail(error));

    /// <summary>
    /// Accepts any phone and password and returns a fresh session with new ids on every call.
    /// </summary>
    public Task<ApiOutcome<LoginSession>> LoginAsync(string phone, string password, CancellationToken ct = default) =>
        Ok(new LoginSession(Guid.NewGuid(), "Demo Kurye Firması", "CourierCompany", Guid.NewGuid()));

    /// <summary>
    /// Reduces the input to digits and accepts a ten-digit national number that does not start with
    /// 0, then stores it as "+90" plus the ten digits. For example, "0(532) 123 45 67" gives
    /// 05321234567, eleven digits with a leading 0; that is cut to 5321234567 and stored as
    /// +905321234567. Null input, or input with no digits, clears the number and still succeeds.
    /// </summary>
    public Task<ApiOutcome<string?>> SetSupportPhoneAsync(string phone, CancellationToken ct = default)
    {
        string digits = new((phone ?? "").Where(char.IsDigit).ToArray());
        if (digits.Length == 0)
        {
            _supportPhone = null;
            return Ok<string?>(null, "Destek numarası kaldırıldı.");
        }
        // Each prefix is cut only at its exact length, so a 12-digit number that does not start
        // with 90 stays 12 digits and fails the check below.
        if (digits.StartsWith("90") && digits.Length == 12) digits = digits[2..];
        else if (digits.StartsWith('0') && digits.Length == 11) digits = digits[1..];
        if (digits.Length != 10 || digits[0] == '0')
            return Fail<string?>("Geçerli bir telefon numarası girin (örn. 0850 123 45 67 veya 0(532) 123 45 67).");
        _supportPhone = "+90" + digits;
        return Ok<string?>(_supportPhone, "Destek numarası güncellendi.");
    }

    /// <summary>
    /// Built fresh on each call from the current credit, the size of the courier list, the photo
    /// flag and the support phone.
    /// </summary>
    public Task<ApiOutcome<CompanyDto>> GetCompanyAsync(CancellationToken ct = default) =>
        Ok(new CompanyDto(Guid.Empty, "Demo Kurye Firması", "Ahmet", "Yılmaz", "+905320000000", _credit, true,
                          _couriers.Count, new List<RegionDto>(), _hasPhoto, _supportPhone));

    /// <summary>
    /// Fails with a message whenever no photo has been uploaded since the last removal.
    /// </summary>
    public Task<ApiOutcome<byte[]>> GetPhotoAsync(CancellationToken ct = default) =>
        _photo is { } photo ? Ok(photo) : Task.FromResult(ApiOutcome<byte[]>.Fail("Fotoğraf yok."));

    /// <summary>
    /// Keeps file.Bytes for GetPhotoAsync and sets the flag that GetCompanyAsync reports.
    /// </summary>
    public Task<ApiOutcome<bool>> UploadPhotoAsync(UploadFile file, CancellationToken ct = default)
    {
        _hasPhoto = true;
        _photo = file.Bytes;
        return Ok(true, "Firma fotoğrafı güncellendi.");
    }

    public Task<ApiOutcome<bool>> RemovePhotoAsync(CancellationToken ct = default)
    {
        _hasPhoto = false;
        _photo = null;
        return Ok(true, "Firma fotoğrafı kaldırıldı.");
    }

    /// <summary>
    /// Sets the balance directly. Below one credit, unassigned orders in status 2 or 3 start
    /// reporting as awaiting credit in the order and balance reads.
    /// </summary>
    public void SetCredit(decimal credit) => _credit = credit;

    /// <summary>An order without a courier that waits while the balance is below one credit.</summary>
    private bool IsAwaitingCredit(OrderListItemDto o)
    {
        // An order waits only while the balance is under one credit, only when it holds no
        // courier, and only in status 2 or 3. For example, after SetCredit(0.5m) the seed's five
        // unassigned orders (indexes 0, 1, 2, 11 and 12) count.
        return _credit < 1m && o.AssignedCourierId == null && o.Status is 2 or 3;
    }

    /// <summary>
    /// The same constant feeds both the low flag and the reported threshold, so the two always
    /// agree. The waiting count is zero whenever the balance is at least one credit.
    /// </summary>
    public Task<ApiOutcome<CreditBalanceDto>> GetBalanceAsync(CancellationToken ct = default) =>
        Ok(new CreditBalanceDto(_credit, null, null, null, "", IsLow: _credit <= DemoLowCreditThreshold,
            LowCreditThreshold: DemoLowCreditThreshold,
            CreditWaitingOrderCount: _orders.Count(IsAwaitingCredit)));

    /// <summary>
    /// Fixed figures, not counted from orders. The first five stores get counts of 60, 51, 42, 33
    /// and 24, and earnings of 7.25 per count (435 for the first). The second list holds the same
    /// entries ordered by earnings, highest first, and days is echoed back.
    /// </summary>
    public Task<ApiOutcome<RestaurantMetricsDto>> GetRestaurantMetricsAsync(int days, CancellationToken ct = default)
    {
        var metrics = _restaurants.Take(5).Select((r, i) => new RestaurantMetricDto(
            r.Id, r.BusinessName, 60 - i * 9, (60 - i * 9) * 7.25m)).ToList();
        return Ok(new RestaurantMetricsDto(days, metrics, metrics.OrderByDescending(x => x.Earning).ToList()));
    }

    public Task<ApiOutcome<IReadOnlyList<CourierLocation>>> GetTrackingAsync(CancellationToken ct = default) =>
        _fleet.GetTrackingAsync(ct);

    /// <summary>
    /// Newest first in the result; the stored list keeps its seeded order.
    /// </summary>
    public Task<ApiOutcome<List<NotificationDto>>> ListNotificationsAsync(CancellationToken ct = default) =>
        Ok(_notifications.OrderByDescending(x => x.CreatedAtUtc).ToList());

    public Task<ApiOutcome<int>> GetUnreadCountAsync(CancellationToken ct = default) => Ok(_unread);

    /// <summary>
    /// While anything is unread, returns the first seeded notification, which is also the newer of
    /// the two.
    /// </summary>
    public Task<ApiOutcome<NotificationDto?>> GetLatestUnreadAsync(CancellationToken ct = default) =>
        Ok(_unread > 0 ? _notifications[0] : null);

    public Task<ApiOutcome<bool>> MarkAllSeenAsync(CancellationToken ct = default)
    {
        _unread = 0;
        return Ok(true);
    }

    /// <summary>
    /// Returns a copy, so a later MarkSeenAsync does not change a list the caller already holds.
    /// </summary>
    public Task<ApiOutcome<List<AnnouncementDto>>> GetPendingAsync(CancellationToken ct = default) =>
        Ok(_pending.ToList());

    /// <summary>
    /// Removes the given ids from the pending list so GetPendingAsync stops returning them; ids
    /// that are not pending change nothing.
    /// </summary>
    public Task<ApiOutcome<bool>> MarkSeenAsync(IReadOnlyList<Guid> ids, CancellationToken ct = default)
    {
        _pending.RemoveAll(x => ids.Contains(x.Id));
        return Ok(true);
    }

    public Task<ApiOutcome<DownloadedFile>> DownloadImageAsync(Guid id, CancellationToken ct = default) =>
        Fail<DownloadedFile>("Görsel yok.");

    /// <summary>
    /// The whole sent list comes back newest first, labelled page 1 with a page size of 20 and the
    /// full count as total.
    /// </summary>
    public Task<ApiOutcome<PagedDto<AnnouncementListItemDto>>> ListAnnouncementsAsync(
        int page, CancellationToken ct = default) =>
        Ok(new PagedDto<AnnouncementListItemDto>(
            _announcements.OrderByDescending(x => x.CreatedAtUtc).ToList(), 1, 20, _announcements.Count));

    /// <summary>
    /// With allCouriers, the recipient count is the courier list size and the audience label is
    /// fixed; otherwise the count is the number of ids given. The image only sets the has-image
    /// flag, since its bytes are not stored, and the value after the recipient count starts at 0.
    /// </summary>
    public Task<ApiOutcome<bool>> CreateAnnouncementAsync(string title, string body, bool allCouriers,
        IReadOnlyList<Guid> courierIds, UploadFile? image, CancellationToken ct = default)
    {
        int count = allCouriers ? _couriers.Count : courierIds.Count;
        _announcements.Add(new AnnouncementListItemDto(
            Guid.NewGuid(), title, body, image != null, "Firma",
            allCouriers ? "Tüm kuryeler" : $"{count} kurye", count, 0, DateTimeOffset.UtcNow));
        return Ok(true, "Duyuru gönderildi.");
    }

    public Task<ApiOutcome<List<CourierSalaryPlanDto>>> ListSalaryPlansAsync(CancellationToken ct = default) =>
        Ok(_salaryPlans.Values.ToList());

    /// <summary>
    /// An empty id list targets every courier not marked deleted. A null period removes each
    /// target's plan, even where none exists; otherwise the plan is set or replaced. The returned
    /// count is the number of targets, not of plans that changed.
    /// </summary>
    public Task<ApiOutcome<int>> SetSalaryPlansAsync(IReadOnlyList<Guid> courierIds, int? period, decimal amount,
        CancellationToken ct = default)
    {
        var targets = courierIds.Count > 0 ? courierIds : [.. _couriers.Where(x => !x.IsDeleted).Select(x => x.Id)];
        foreach (var courierId in targets)
        {
            if (period == null) _salaryPlans.Remove(courierId);
            else _salaryPlans[courierId] = new CourierSalaryPlanDto(courierId, period.Value, amount);
        }
        return Ok(targets.Count, period == null
            ? $"{targets.Count} kuryenin maaş planı kaldırıldı."
            : $"{targets.Count} kuryeye maaş planı tanımlandı.");
    }

    public Task<ApiOutcome<List<CourierDto>>> ListCouriersAsync(CancellationToken ct = default) =>
        Ok(_couriers.Where(x => !x.IsDeleted).ToList());

    /// <summary>
    /// Searches the full list, including couriers marked deleted. The identity number comes back
    /// masked to its first three and last two characters, and the IBAN comes back both masked and
    /// in full. A sample courier's stored number is already "123*****45", and masking it again
    /// yields the same text.
    /// </summary>
    public Task<ApiOutcome<CourierDetailDto>> GetCourierDetailAsync(Guid id, CancellationToken ct = default)
    {
        var courier = _couriers.FirstOrDefault(x => x.Id == id);
        var (tckn, iban) = Identity(id);
        return courier is null
            ? Fail<CourierDetailDto>("Kurye bulunamadı.")
            : Ok(new CourierDetailDto(courier, tckn is null ? null : $"{tckn[..3]}*****{tckn[^2..]}",
                iban is null ? null : MaskIban(iban), iban));
    }

    /// <summary>The identity number and IBAN the courier form saved, by courier.</summary>
    private readonly Dictionary<Guid, (string? Tckn, string? Iban)> _identities = [];
    /// <summary>
    /// Used both for sample couriers and for stores with no saved form, so both edit views show the
    /// same masked IBAN.
    /// </summary>
    private const string SampleIban = "TR360001000000000000000012";

    /// <summary>What the form saved; a sample courier has a masked sample number and the sample IBAN.</summary>
    private (string? Tckn, string? Iban) Identity(Guid id) =>
        _identities.TryGetValue(id, out var saved) ? saved : ("123*****45", SampleIban);

    /// <summary>
    /// Keeps the first four characters and the last two. The sample IBAN becomes "TR36 **** ****
    /// **** **** **12". Needs at least four characters.
    /// </summary>
    private static string MaskIban(string iban) => $"{iban[..4]} **** **** **** **** **{iban[^2..]}";

    /// <summary>A value sent back masked is the one on record, kept as it was.</summary>
    private static string? Kept(string? sent, string? stored) =>
        Validation.TurkishValidators.IsMasked(sent) ? stored : sent;

    /// <summary>
    /// Maps the form to the list record in the positional order the seeded couriers use. A missing
    /// vehicle type becomes 1, each file field holds only the attached file's content type, and
    /// licence classes are joined with commas. The new record is active and not deleted.
    /// </summary>
    private static CourierDto ToDto(Guid id, CourierForm f) => new(id,
        f.FirstName, f.LastName, f.Email, f.Phone, f.VehicleType ?? 1, f.BloodGroup,
        f.Photo?.ContentType, f.ExperienceYears, f.DriverLicenseNumber,
        string.Join(",", f.DriverLicenseClasses), f.DriverLicenseExpiresOn,
        f.DriverLicenseFront?.ContentType, f.DriverLicenseBack?.ContentType, f.CriminalRecord?.ContentType, (int)CourierStatus.Active, false);

    /// <summary>
    /// The identity number and IBAN are stored unmasked beside the record, and attached files go to
    /// the document store, where DownloadDocumentAsync finds them.
    /// </summary>
    public Task<ApiOutcome<Guid>> CreateCourierAsync(CourierForm form, CancellationToken ct = default)
    {
        var dto = ToDto(Guid.NewGuid(), form);
        _couriers.Add(dto);
        _identities[dto.Id] = (form.Tckn, form.Iban);
        KeepDocuments(dto.Id, form);
        return Ok(dto.Id, "Kurye kaydedildi. Mobil uygulama girişine hazır.");
    }

    /// <summary>
    /// Every text field takes the form's value. Afterwards the identity values are merged through
    /// Kept: a masked value sent back from the edit view leaves the stored one unchanged, while a
    /// new plain value replaces it.
    /// </summary>
    public Task<ApiOutcome<Guid>> UpdateCourierAsync(Guid id, CourierForm form, CancellationToken ct = default)
    {
        int i = _couriers.FindIndex(x => x.Id == id);
        if (i < 0) return Fail<Guid>("Kurye bulunamadı.");
        // A file left out of the form keeps the one on record, and the status stays as it was.
        var old = _couriers[i];
        _couriers[i] = ToDto(id, form) with
        {
            PhotoContentType = form.Photo?.ContentType ?? old.PhotoContentType,
            DriverLicenseFrontContentType = form.DriverLicenseFront?.ContentType ?? old.DriverLicenseFrontContentType,
            DriverLicenseBackContentType = form.DriverLicenseBack?.ContentType ?? old.DriverLicenseBackContentType,
            CriminalRecordContentType = form.CriminalRecord?.ContentType ?? old.CriminalRecordContentType,
            Status = old.Status,
        };
        // For a courier never saved through the form, Identity returns the sample pair, so a
        // masked value sent back turns into the sample value on record.
        var (tckn, iban) = Identity(id);
        _identities[id] = (Kept(form.Tckn, tckn), Kept(form.Iban, iban));
        KeepDocuments(id, form);
        return Ok(id, "Kurye bilgileri güncellendi.");
    }

    public Task<ApiOutcome<bool>> SetCourierActiveAsync(Guid id, bool active, CancellationToken ct = default)
    {
        int i = _couriers.FindIndex(x => x.Id == id);
        if (i < 0) return Fail<bool>("Kurye bulunamadı.");
        // Deactivation is refused while the courier holds an order in status 4, 5 or 8. Delivered
        // (6) and cancelled (7) orders do not block it, and activation is never refused. The
        // passive state is stored as the Ready status.
        if (!active && _orders.Any(o => o.AssignedCourierId == id && o.Status is 4 or 5 or 8))
            return Fail<bool>("Kuryenin aktif paketi var. Önce teslimatın tamamlanmasını bekleyin.");
        _couriers[i] = _couriers[i] with { Status = active ? (int)CourierStatus.Active : (int)CourierStatus.Ready };
        return Ok(true, active ? "Kurye aktifleştirildi." : "Kurye pasife alındı.");
    }

    public Task<ApiOutcome<bool>> SetRestaurantActiveAsync(Guid id, bool active, CancellationToken ct = default)
    {
        int i = _restaurants.FindIndex(x => x.Id == id);
        if (i < 0) return Fail<bool>("Mağaza bulunamadı.");
        // For stores, status 4 is active and 2 is passive; the seeded fourth store starts at 2.
        _restaurants[i] = _restaurants[i] with { Status = active ? 4 : 2 };
        return Ok(true, active ? "Mağaza aktifleştirildi." : "Mağaza pasife alındı.");
    }

    /// <summary>
    /// Changes only the own-courier flag, leaving status and the other store fields as they were.
    /// </summary>
    public Task<ApiOutcome<bool>> SetRestaurantOwnCourierAsync(Guid id, bool allowed, CancellationToken ct = default)
    {
        int i = _restaurants.FindIndex(x => x.Id == id);
        if (i < 0) return Fail<bool>("Mağaza bulunamadı.");
        _restaurants[i] = _restaurants[i] with { OwnCourierAllowed = allowed };
        return Ok(true, allowed
            ? "Mağaza artık kendi kuryelerini kullanabilir."
            : "Kendi kurye kullanımı kapatıldı; teslimat sistem kuryeleriyle yapılır.");
    }

    /// <summary>
    /// The same active-order rule as deactivation applies. On success the entry leaves the list
    /// entirely, so the courier drops out of every lookup here, while orders that named it keep its
    /// id and name.
    /// </summary>
    public Task<ApiOutcome<bool>> DeleteCourierAsync(Guid id, CancellationToken ct = default)
    {
        int i = _couriers.FindIndex(x => x.Id == id);
        if (i < 0) return Fail<bool>("Kurye bulunamadı.");
        if (_orders.Any(o => o.AssignedCourierId == id && o.Status is 4 or 5 or 8))
            return Fail<bool>("Kuryenin aktif paketi var. Önce teslimatın tamamlanmasını bekleyin.");
        _couriers.RemoveAt(i);
        return Ok(true, "Kurye silindi.");
    }

    /// <summary>
    /// Stores each attached file under the courier id and a fixed kind key, replacing an earlier
    /// file of that kind. Files left out of the form leave the stored ones alone. The keys are the
    /// kind strings DownloadDocumentAsync looks up.
    /// </summary>
    private void KeepDocuments(Guid id, CourierForm form)
    {
        foreach (var (kind, file) in new[] { ("photo", form.Photo), ("license-front", form.DriverLicenseFront),
                     ("license-back", form.DriverLicenseBack), ("criminal-record", form.CriminalRecord) })
            if (file is not null) _documents[(id, kind)] = file;
    }

    /// <summary>
    /// An uploaded file comes back as it was sent. The sample couriers' documents come back as a one-page
    /// sample PDF; their photos have no file.
    /// </summary>
    public Task<ApiOutcome<DownloadedFile>> DownloadDocumentAsync(Guid id, string kind, CancellationToken ct = default)
    {
        // A file uploaded through the form takes priority over the sample PDF.
        if (_documents.TryGetValue((id, kind), out var file))
            return Ok(new DownloadedFile(file.Bytes, file.ContentType, file.FileName));
        var courier = _couriers.FirstOrDefault(x => x.Id == id);
        // Photos and unknown kinds map to false, so without an upload they fail.
        bool has = kind switch
        {
            "license-front" => courier?.HasLicenseFront == true,
            "license-back" => courier?.HasLicenseBack == true,
            "criminal-record" => courier?.HasCriminalRecord == true,
            _ => false,
        };
        return has
            ? Ok(new DownloadedFile(SamplePdf($"Demo document: {kind}"), "application/pdf", kind + ".pdf"))
            : Fail<DownloadedFile>("Örnek veride belge dosyası yok.");
    }

    /// <summary>
    /// Builds a one-page PDF by hand. Five numbered objects (catalog, page tree, page, content
    /// stream, font) are appended, recording each byte offset, followed by a cross-reference table
    /// and a trailer that points back to the table. Offsets and the stream length count characters,
    /// which equal bytes only because the output is ASCII. The text goes into a PDF string literal
    /// unescaped, so it must not hold backslashes or unbalanced parentheses.
    /// </summary>
    private static byte[] SamplePdf(string text)
    {
        string content = $"BT /F1 18 Tf 40 100 Td ({text}) Tj ET";
        string[] objects =
        [
            "<</Type/Catalog/Pages 2 0 R>>",
            "<</Type/Pages/Kids[3 0 R]/Count 1>>",
            "<</Type/Page/Parent 2 0 R/MediaBox[0 0 420 200]/Contents 4 0 R/Resources<</Font<</F1 5 0 R>>>>>>",
            $"<</Length {content.Length}>>stream\n{content}\nendstream",
            "<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>",
        ];
        var pdf = new System.Text.StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int i = 0; i < objects.Length; i++)
        {
            // Recorded before appending, so each offset points at the object's own header line.
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        int xref = pdf.Length;
        // The entry count is the number of objects plus one for the required free entry 0. Every
        // entry is exactly 20 bytes: ten digits, a space, five digits, a space, a letter, a space
        // and a newline.
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (int offset in offsets) pdf.Append($"{offset:D10} 00000 n \n");
        // Size equals the cross-reference entry count (6 here), and startxref gives the table
        // offset taken before the table was written.
        pdf.Append($"trailer\n<</Size {objects.Length + 1}/Root 1 0 R>>\nstartxref\n{xref}\n%%EOF\n");
        return System.Text.Encoding.ASCII.GetBytes(pdf.ToString());
    }

    public Task<ApiOutcome<List<CompanyRestaurantDto>>> ListRestaurantsAsync(CancellationToken ct = default) =>
        Ok(_restaurants.ToList());

    /// <summary>
    /// A store saved through the form returns that form, with its IBAN both masked and in full.
    /// Otherwise a sample form is built from the list record, with fixed tax, contact and address
    /// values, the first activity and the sample IBAN.
    /// </summary>
    public Task<ApiOutcome<RestaurantEditDto>> GetRestaurantEditAsync(Guid id, CancellationToken ct = default)
    {
        CompanyRestaurantDto? restaurant = _restaurants.FirstOrDefault(x => x.Id == id);
        if (restaurant is null) return Fail<RestaurantEditDto>("Mağaza bulunamadı.");
        // A saved form takes the logo flag from the list record, while the sample path below
        // always reports a logo.
        if (_restaurantForms.TryGetValue(id, out var saved))
            return Ok(new RestaurantEditDto(saved, [], restaurant.HasLogo, saved.Iban is null ? null : MaskIban(saved.Iban), saved.Iban));
        var edit = new RestaurantRequest
        {
            Id = restaurant.Id,
            BusinessName = restaurant.BusinessName,
            TaxIdentityType = 1,
            TaxIdentityNumber = "1234567890",
            ContactFirstName = "Yetkili",
            ContactLastName = "Kişi",
            ContactEmail = "yetkili@ornek.com",
            ContactPhone = restaurant.ContactPhone ?? "",
            ActivityIds = [Activities[0].Id],
            Address = new AddressDto
            {
                City = restaurant.City ?? "",
                District = restaurant.District ?? "",
                Neighborhood = restaurant.Neighborhood ?? "",
                AddressLine = "Örnek Cad. No:1",
                Latitude = 40.19m,
                Longitude = 29.06m,
            },
        };
        return Ok(new RestaurantEditDto(edit, [], true, "TR36 **** **** **** **** **12",
                                        SampleIban));
    }

    /// <summary>The store form as last saved, by store; the password is not kept.</summary>
    private readonly Dictionary<Guid, RestaurantRequest> _restaurantForms = [];

    /// <summary>
    /// The list record starts active (4). The caller's request object itself is stored after its Id
    /// is set and its password cleared, so the caller sees both changes.
    /// </summary>
    public Task<ApiOutcome<Guid>> CreateRestaurantAsync(RestaurantRequest request, CancellationToken ct = default)
    {
        var id = Guid.NewGuid();
        _restaurants.Add(new CompanyRestaurantDto(id, request.BusinessName, request.ContactPhone,
            request.Address.City, request.Address.District, request.Address.Neighborhood, 4, false, false, null, true));
        request.Id = id;
        request.Password = null;
        _restaurantForms[id] = request;
        return Ok(id, "Mağaza kaydedildi.");
    }

    /// <summary>
    /// Only the name, phone and address fields are copied from the request; the record's status,
    /// flags and fee keep their values.
    /// </summary>
    public Task<ApiOutcome<Guid>> UpdateRestaurantAsync(RestaurantRequest request, CancellationToken ct = default)
    {
        int i = _restaurants.FindIndex(x => x.Id == request.Id);
        if (i < 0) return Fail<Guid>("Mağaza bulunamadı.");
        CompanyRestaurantDto old = _restaurants[i];
        _restaurants[i] = old with
        {
            BusinessName = request.BusinessName,
            ContactPhone = request.ContactPhone,
            City = request.Address.City,
            District = request.Address.District,
            Neighborhood = request.Address.Neighborhood,
        };
        // An IBAN sent back masked keeps the last saved one, or the sample IBAN for a store never
        // saved through the form. Then the whole request replaces any saved form.
        request.Iban = Kept(request.Iban, _restaurantForms.TryGetValue(request.Id, out var before) ? before.Iban : SampleIban);
        _restaurantForms[request.Id] = request;
        return Ok(request.Id, "Mağaza güncellendi.");
    }

    /// <summary>
    /// The second value is fixed at 320. When nothing has been stored for the id, TryGetValue
    /// leaves the tuple at its default, so the limit falls back to 500 and the free flag is false.
    /// </summary>
    public Task<ApiOutcome<OverdraftDto>> GetOverdraftAsync(Guid id, CancellationToken ct = default)
    {
        CompanyRestaurantDto? restaurant = _restaurants.FirstOrDefault(x => x.Id == id);
        return restaurant is null
            ? Fail<OverdraftDto>("Mağaza bulunamadı.")
            : Ok(new OverdraftDto(restaurant.BusinessName, 320, _overdrafts.TryGetValue(id, out var overdraft) ? overdraft.Limit : 500,
                OverdraftDebt: 0m, overdraft.Free));
    }

    /// <summary>
    /// A null amount clears the store's own fee, and the message reports a fall back to the
    /// district default. The amount is formatted with two decimals in the current culture.
    /// </summary>
    public Task<ApiOutcome<decimal?>> SetRestaurantFeeAsync(Guid id, decimal? amount, CancellationToken ct = default)
    {
        int i = _restaurants.FindIndex(x => x.Id == id);
        if (i < 0) return Fail<decimal?>("Mağaza bulunamadı.");
        _restaurants[i] = _restaurants[i] with { CompanyFeeAmount = amount };
        return Ok(amount, amount is null
            ? "İlçe varsayılan ücreti kullanılacak."
            : $"Mağazadan teslim başına {amount:N2} ₺ ücret alınacak.");
    }

    /// <summary>
    /// Stores the limit and free flag by id, for GetOverdraftAsync to read back.
    /// </summary>
    public Task<ApiOutcome<bool>> SetOverdraftAsync(Guid id, decimal limit, bool freeService,
        CancellationToken ct = default)
    {
        _overdrafts[id] = (limit, freeService);
        return Ok(true, freeService
            ? "Veresiye ayarları güncellendi. Bu mağaza için ücretsiz hizmet etkin; paket bedeli tahsil edilmez."
            : "Veresiye ayarları güncellendi.");
    }

    private readonly Dictionary<Guid, (decimal Limit, bool Free)> _overdrafts = [];

    /// <summary>
    /// The message names the store from its updated record.
    /// </summary>
    public Task<ApiOutcome<bool>> SetAutoDispatchAsync(Guid id, bool enabled, CancellationToken ct = default)
    {
        int i = _restaurants.FindIndex(x => x.Id == id);
        if (i < 0) return Fail<bool>("Mağaza bulunamadı.");
        _restaurants[i] = _restaurants[i] with { AutoDispatchEnabled = enabled };
        return Ok(true, enabled
            ? $"{_restaurants[i].BusinessName} için otomatik atama açıldı. Bekleyen siparişler kuryelere bildirilecek."
            : $"{_restaurants[i].BusinessName} için otomatik atama kapatıldı. Yeni siparişler için manuel kurye ataması yapacaksınız.");
    }

    /// <summary>
    /// Applies to every store in the list, passive ones included.
    /// </summary>
    public Task<ApiOutcome<bool>> SetAllAutoDispatchAsync(bool enabled, CancellationToken ct = default)
    {
        for (int i = 0; i < _restaurants.Count; i++)
            _restaurants[i] = _restaurants[i] with { AutoDispatchEnabled = enabled };
        return Ok(true, enabled
            ? "Tüm mağazalarda otomatik atama açıldı."
            : "Tüm mağazalarda otomatik atama kapatıldı.");
    }

    /// <summary>
    /// Every store with the logo flag gets the same embedded image. A store without the flag, or an
    /// unknown id, fails.
    /// </summary>
    public Task<ApiOutcome<DownloadedFile>> DownloadLogoAsync(Guid id, CancellationToken ct = default) =>
        _restaurants.Any(x => x.Id == id && x.HasLogo)
            ? Ok(new DownloadedFile(Convert.FromBase64String(DemoLogoPng), "image/png", "logo.png"))
            : Fail<DownloadedFile>("Logo yok.");

    /// <summary>A 32x32 placeholder logo (an orange disc in a white ring) for the demo's stores.</summary>
    private const string DemoLogoPng =
        "iVBORw0KGgoAAAANSUhEUgAAACAAAAAgCAMAAABEpIrGAAAACVBMVEX/9OboXQT///9kNU/GAAAAT0lEQVR42mNgGGyACQzwy+JWw8SEXwVYmBEMsKpASMOU4JPHVIEuj6ECQx6sggQFWORRVQwJBZSHA+GgJhhZhKObcIIhnOQIJ1rCyX7AAAAsawKB/nx58QAAAABJRU5ErkJggg==";

    /// <summary>
    /// GetDistrictsAsync switches on these codes, and its district codes are the province code
    /// followed by two digits.
    /// </summary>
    private static readonly List<LocationOptionDto> Provinces =
    [
        new(16, "Bursa"),
        new(34, "İstanbul"),
        new(6, "Ankara"),
    ];

    public Task<ApiOutcome<List<LocationOptionDto>>> GetProvincesAsync(CancellationToken ct = default) =>
        Ok(Provinces.ToList());

    /// <summary>
    /// Any id other than 16 or 34 returns the Ankara list, whose parent code is 6 whichever id was
    /// asked.
    /// </summary>
    public Task<ApiOutcome<List<LocationOptionDto>>> GetDistrictsAsync(int provinceId, CancellationToken ct = default)
    {
        var list = provinceId switch
        {
            16 => new List<LocationOptionDto>
            {
                new(1601, "Nilüfer", ParentCode: 16),
                new(1602, "Osmangazi", ParentCode: 16),
                new(1603, "Yıldırım", ParentCode: 16),
                new(1604, "Mudanya", ParentCode: 16),
            },
            34 => new List<LocationOptionDto>
            {
                new(3401, "Kadıköy", ParentCode: 34),
                new(3402, "Beşiktaş", ParentCode: 34),
            },
            _ => new List<LocationOptionDto>
            {
                new(601, "Çankaya", ParentCode: 6),
                new(602, "Keçiören", ParentCode: 6),
            },
        };
        return Ok(list);
    }

    public Task<ApiOutcome<List<LocationOptionDto>>> GetLocalitiesAsync(int districtId, CancellationToken ct = default)
    {
        // Yıldırım gets its full list of localities; other districts get a small representative set.
        if (districtId == 1603)
        {
            // Codes run from 16030 for the first name to 16041 for the twelfth.
            string[] names = ["Mevlana", "Millet", "Mimarsinan", "Yavuzselim", "Yeşil", "Güllük",
                              "Vaktif", "Hamitler", "Çavuşbey", "Ulus", "Bağlarbaşı", "Davutkadı"];
            return Ok(names.Select((n, i) =>
                new LocationOptionDto(16030 + i, n + " Mahallesi", ParentCode: 1603)).ToList());
        }
        // Other districts get three entries coded as the district id times ten plus 1 to 3; for
        // example, 1601 gives 16011, 16012 and 16013.
        return Ok(new List<LocationOptionDto>
        {
            new(districtId * 10 + 1, "Merkez Mahallesi", ParentCode: districtId),
            new(districtId * 10 + 2, "Yeni Mahalle", ParentCode: districtId),
            new(districtId * 10 + 3, "Cumhuriyet Mahallesi", ParentCode: districtId),
        });
    }

    public Task<ApiOutcome<List<ActivityOptionDto>>> GetActivitiesAsync(CancellationToken ct = default) =>
        Ok(Activities.ToList());

    /// <summary>
    /// The ids are created once per process, so they stay the same across calls within a run; the
    /// sample store form uses the first one.
    /// </summary>
    private static readonly List<ActivityOptionDto> Activities = new()
        {
            new(Guid.NewGuid(), "Restoran"),
            new(Guid.NewGuid(), "Pastane"),
            new(Guid.NewGuid(), "Kafe"),
            new(Guid.NewGuid(), "Market"),
        };

    /// <summary>
    /// Filters by creation day in Istanbul time, inclusive at both ends, with a null bound left
    /// open. The result is newest first, capped at limit. The awaiting-credit flag is set only on
    /// the returned copies, so the stored orders never carry it and it follows the current balance
    /// on each call.
    /// </summary>
    public Task<ApiOutcome<List<OrderListItemDto>>> ListOrdersAsync(DateOnly? from, DateOnly? to, int limit,
        CancellationToken ct = default) =>
        Ok(_orders.Where(o => DateOnly.FromDateTime(Clock.ToIstanbul(o.CreatedAtUtc).DateTime) is var day
                              && (from is null || day >= from) && (to is null || day <= to))
            .OrderByDescending(x => x.CreatedAtUtc).Take(limit)
            .Select(o => IsAwaitingCredit(o) ? o with { AwaitingCredit = true } : o)
            .ToList());

    /// <summary>
    /// An order is overdue in any status except 6 or 7 once it is more than 60 minutes old. At
    /// startup that is indexes 5, 6, 7, 11 and 12, and more qualify as time passes. Minutes are
    /// truncated, and the courier location fields are fixed sample values.
    /// </summary>
    public Task<ApiOutcome<List<OverdueOrderDto>>> GetOverdueAsync(CancellationToken ct = default) =>
        Ok(_orders.Where(o => o.Status is not (6 or 7)
                              && DateTimeOffset.UtcNow - o.CreatedAtUtc > TimeSpan.FromMinutes(60))
            .Select(o => new OverdueOrderDto(o.OrderId, o.OrderNumber, o.RestaurantName, o.Status, o.CreatedAtUtc,
                (int)(DateTimeOffset.UtcNow - o.CreatedAtUtc).TotalMinutes,
                o.DeliveryAddressText, o.CustomerName, o.AssignedCourierId, o.CourierName,
                CourierPhone: _couriers.FirstOrDefault(c => c.Id == o.AssignedCourierId)?.Phone,
                CourierLocationText: "Nilüfer civarı",
                CourierLocationAtUtc: DateTimeOffset.UtcNow.AddMinutes(-3),
                CourierLocationMapUrl: null, o.RestaurantId, HasLogo: false,
                AwaitingCredit: IsAwaitingCredit(o), o.OrderGroupId, o.OrderGroupStatus)).ToList());

    /// <summary>
    /// Replaces the order with that id by the changed copy. When no order has the id, it returns
    /// false without calling change.
    /// </summary>
    private bool Update(Guid orderId, Func<OrderListItemDto, OrderListItemDto> change)
    {
        int i = _orders.FindIndex(x => x.OrderId == orderId);
        if (i < 0) return false;
        _orders[i] = change(_orders[i]);
        return true;
    }

    /// <summary>
    /// Returns null when no confirmation is needed; callers test the result with an is-pattern
    /// before changing anything. Only the courier at index 0 is treated as full, and only until the
    /// caller retries with allowOverCapacity. The 409 failure carries the code capacity_exceeded
    /// and asks whether to assign anyway.
    /// </summary>
    private Task<ApiOutcome<bool>> OverCapacity(CourierDto courier, bool allowOverCapacity)
    {
        if (courier.Id != _couriers[0].Id || allowOverCapacity) return null!;
        return Task.FromResult(ApiOutcome<bool>.Fail(
            $"Kurye şu an {_capacity} paket taşıyor (sınır {_capacity}). Yine de atansın mı?",
            409, "capacity_exceeded"));
    }

    /// <summary>
    /// The capacity check runs before the order lookup, so an unknown order with the first courier
    /// still gets the capacity question first. Assignment sets status 4 whatever the previous
    /// status was.
    /// </summary>
    public Task<ApiOutcome<bool>> ReassignAsync(Guid orderId, Guid courierId, bool allowOverCapacity = false, CancellationToken ct = default)
    {
        var courier = _couriers.FirstOrDefault(x => x.Id == courierId);
        if (courier is null) return Fail<bool>("Kurye bulunamadı veya aktif değil.");
        if (OverCapacity(courier, allowOverCapacity) is { } capacityOffer) return capacityOffer;
        if (!Update(orderId, o => o with
        {
            AssignedCourierId = courier.Id,
            CourierName = courier.FullName,
            Status = 4,
        })) return Fail<bool>("Sipariş bulunamadı.");
        return Ok(true, "Sipariş yeni kuryeye atandı.");
    }

    /// <summary>
    /// Unknown order ids are skipped, and the message counts the ids sent rather than the orders
    /// changed.
    /// </summary>
    public Task<ApiOutcome<bool>> ReassignManyAsync(Guid courierId, IReadOnlyList<Guid> orderIds,
        bool allowOverCapacity = false, CancellationToken ct = default)
    {
        var courier = _couriers.FirstOrDefault(x => x.Id == courierId);
        if (courier is null) return Fail<bool>("Kurye bulunamadı veya aktif değil.");
        if (OverCapacity(courier, allowOverCapacity) is { } capacityOffer) return capacityOffer;
        foreach (var orderId in orderIds)
            Update(orderId, o => o with
            {
                AssignedCourierId = courier.Id,
                CourierName = courier.FullName,
                Status = 4,
            });
        return Ok(true, $"{orderIds.Count} sipariş {courier.FullName} kuryesine atandı.");
    }

    /// <summary>
    /// Checks run in a fixed order: courier, at least two orders, route, then capacity. Three or
    /// more orders draw the route question unless force is set, so a caller may need two retries.
    /// For example, three orders for the first courier fail with route_incompatible; with force
    /// they fail with capacity_exceeded; with both flags all three move to status 4. No group id is
    /// set here.
    /// </summary>
    public Task<ApiOutcome<bool>> CreateMultiOrderAsync(Guid courierId, IReadOnlyList<Guid> orderIds,
        bool force = false, bool allowOverCapacity = false, CancellationToken ct = default)
    {
        var courier = _couriers.FirstOrDefault(x => x.Id == courierId);
        if (courier is null) return Fail<bool>("Kurye bulunamadı veya aktif değil.");
        if (orderIds.Count < 2) return Fail<bool>("Çoklu sipariş en az 2 sipariş içermelidir.");
        if (!force && orderIds.Count >= 3)
            return Task.FromResult(ApiOutcome<bool>.Fail(
                "Seçilen siparişlerin teslimat adresleri aynı rotada değil. Yine de çoklu sipariş yapılsın mı?",
                409, "route_incompatible"));
        if (OverCapacity(courier, allowOverCapacity) is { } capacityOffer) return capacityOffer;
        foreach (var orderId in orderIds)
            Update(orderId, o => o with
            {
                AssignedCourierId = courier.Id,
                CourierName = courier.FullName,
                Status = 4,
            });
        return Ok(true, $"{orderIds.Count} sipariş çoklu sipariş olarak {courier.FullName} kuryesine atandı.");
    }

    /// <summary>
    /// The two-order minimum counts the ids given, and ids with no order are skipped. Each order
    /// found gets group status 1, dispatch ready and a two-minute hold.
    /// </summary>
    public Task<ApiOutcome<bool>> CreateOrderGroupAsync(IReadOnlyList<Guid> orderIds,
        CancellationToken ct = default)
    {
        if (orderIds.Count < 2) return Fail<bool>("Çoklu sipariş en az 2 sipariş içermelidir.");
        Guid groupId = Guid.NewGuid();
        foreach (var orderId in orderIds)
            Update(orderId, o => o with
            {
                OrderGroupId = groupId,
                OrderGroupStatus = 1,
                DispatchReady = true,
                DispatchNotBeforeUtc = DateTimeOffset.UtcNow.AddMinutes(2),
            });
        return Ok(true, "Siparişler çoklu sipariş olarak birleştirildi.");
    }

    /// <summary>
    /// Fails with 404 when no order has the group id. Dissolving clears only the two group fields;
    /// the dispatch flag and hold time set at grouping stay on the orders.
    /// </summary>
    public Task<ApiOutcome<bool>> DissolveOrderGroupAsync(Guid groupId, CancellationToken ct = default)
    {
        List<OrderListItemDto> members = _orders.Where(o => o.OrderGroupId == groupId).ToList();
        if (members.Count == 0) return Task.FromResult(ApiOutcome<bool>.Fail("Çoklu sipariş bulunamadı.", 404));
        if (members.Any(o => o.OrderGroupStatus == 2)) // Sent: an offer is out — wait for its result
            return Task.FromResult(ApiOutcome<bool>.Fail(
                "Çoklu sipariş şu an bir kuryeye teklif ediliyor; teklif sonuçlanınca çözebilirsiniz.", 422));
        if (members.Any(o => o.OrderGroupStatus != 1)) // only Offering can still be unbound
            return Task.FromResult(ApiOutcome<bool>.Fail("Çoklu sipariş artık çözülemez.", 422));
        foreach (OrderListItemDto o in members)
            Update(o.OrderId, x => x with { OrderGroupId = null, OrderGroupStatus = null });
        return Ok(true, "Çoklu sipariş çözüldü. Siparişler artık tekli rotada.");
    }

    /// <summary>
    /// Moves the order back to status 2 even if a courier was assigned. The courier stays on the
    /// order, and dispatch is held for three minutes.
    /// </summary>
    public Task<ApiOutcome<bool>> MarkPreparedAsync(Guid orderId, CancellationToken ct = default)
    {
        if (!Update(orderId, o => o with
            {
                RestaurantPrepared = true,
                DispatchReady = true,
                Status = 2,
                DispatchNotBeforeUtc = DateTimeOffset.UtcNow.AddMinutes(3),
            })) return Fail<bool>("Sipariş bulunamadı.");
        return Ok(true, "Sipariş hazır olarak işaretlendi. Hazır olduğunda teslimat süresi başlayacak.");
    }

    /// <summary>
    /// The reason is checked before the order lookup, so an invalid reason is reported even for an
    /// unknown order. Orders picked up (5) or delivered (6) cannot be cancelled; any other order
    /// goes to 7 and loses its courier.
    /// </summary>
    public Task<ApiOutcome<bool>> CancelOrderAsync(Guid orderId, int reasonId, CancellationToken ct = default)
    {
        if (!TrendyolCancelReason.IsValid(reasonId))
            return Fail<bool>("Geçerli bir iptal nedeni seçin.");
        OrderListItemDto? order = _orders.FirstOrDefault(o => o.OrderId == orderId);
        if (order is null) return Fail<bool>("Sipariş bulunamadı.");
        if (order.Status is 5 or 6) return Fail<bool>("Kurye siparişi teslim aldıktan sonra iptal edilemez.");
        Update(orderId, o => o with { Status = 7, AssignedCourierId = null, CourierName = null });
        return Ok(true, "Sipariş iptal edildi.");
    }

    /// <summary>
    /// Maps a step name to a status and applies it whatever the current status, so steps are not
    /// forced into order. An unknown name fails before any lookup.
    /// </summary>
    public Task<ApiOutcome<bool>> AdvanceAsync(Guid orderId, string step, CancellationToken ct = default)
    {
        int status = step switch { "arrived" => 8, "picked-up" => 5, "delivered" => 6, _ => 0 };
        if (status == 0) return Fail<bool>("Geçersiz sipariş adımı.");
        if (!Update(orderId, o => o with { Status = status })) return Fail<bool>("Sipariş bulunamadı.");
        return Ok(true);
    }

    /// <summary>
    /// Only orders holding a courier are marked delivered. The call succeeds even when none
    /// qualify, and the message reports how many changed.
    /// </summary>
    public Task<ApiOutcome<bool>> DeliverManyAsync(IReadOnlyList<Guid> orderIds, CancellationToken ct = default)
    {
        int delivered = 0;
        foreach (var orderId in orderIds)
            if (_orders.Any(o => o.OrderId == orderId && o.AssignedCourierId != null))
                delivered += Update(orderId, o => o with { Status = 6 }) ? 1 : 0;
        return Ok(true, $"{delivered} sipariş teslim edildi olarak işaretlendi.");
    }

    public Task<ApiOutcome<List<RegionPricingDto>>> GetRegionsAsync(CancellationToken ct = default) =>
        Ok(_regions.ToList());

    public Task<ApiOutcome<int>> GetCapacityAsync(CancellationToken ct = default) => Ok(_capacity);

    /// <summary>
    /// Values outside 1 to 12 fail and leave the limit unchanged; a limit of 1 gets its own
    /// single-order message.
    /// </summary>
    public Task<ApiOutcome<int>> SetCapacityAsync(int maxActivePackages, CancellationToken ct = default)
    {
        if (maxActivePackages is < 1 or > 12) return Fail<int>("Kurye kapasitesi 1 ile 12 arasında olmalıdır.");
        _capacity = maxActivePackages;
        return Ok(_capacity, _capacity == 1 ? "Kurye arkadaşı tek sipariş alacak." : $"Kurye arkadaşı paket sınırı {_capacity} olarak güncellendi.");
    }

    /// <summary>
    /// Any existing row in the district counts as already added, whether it covers the whole
    /// district or one neighbourhood. The match is exact, so names that differ only in case or
    /// letters are treated as new. The new entry is a whole-district row.
    /// </summary>
    public Task<ApiOutcome<RegionDto>> AddRegionAsync(string province, string district, CancellationToken ct = default)
    {
        if (_regions.Any(x => x.Province == province && x.District == district))
            return Fail<RegionDto>("Bu bölge zaten ekli.");
        var region = new RegionPricingDto(Guid.NewGuid(), province, district, null, null, 0, 1, false, null, "", 0, 0);
        _regions.Add(region);
        return Ok(new RegionDto(region.Id, province, district), "Bölge eklendi.");
    }

    /// <summary>Normalises a place name for duplicate checks: trims, folds Turkish letters to ASCII
    /// and keeps only letters and digits.</summary>
    private static string FoldKey(string value)
    {
        // All four forms of i are mapped to plain i before lowering, so dotted and dotless
        // spellings match. For example, "Çekirge Mah." becomes "cekirgemah".
        string folded = (value ?? "").Trim()
            .Replace('İ', 'i').Replace('I', 'i').Replace('ı', 'i').ToLowerInvariant()
            .Replace('ş', 's').Replace('ğ', 'g').Replace('ü', 'u').Replace('ö', 'o').Replace('ç', 'c');
        return new string(folded.Where(char.IsLetterOrDigit).ToArray());
    }

    /// <summary>
    /// Names are trimmed, blanks are dropped, and names that match under FoldKey are reduced to the
    /// first spelling, so "Özlüce" and " ozluce" count once. A name that fold-matches an existing
    /// row of the district is skipped. Each new row copies the whole-district row when there is
    /// one, and otherwise starts with blank pricing.
    /// </summary>
    public Task<ApiOutcome<int>> AddRegionNeighborhoodsAsync(string province, string district,
        IReadOnlyList<string> neighborhoods, CancellationToken ct = default)
    {
        var names = neighborhoods.Select(x => x.Trim()).Where(x => x.Length > 0)
            .GroupBy(FoldKey).Select(g => g.First()).ToList();
        if (names.Count == 0) return Fail<int>("En az bir mahalle seçilmelidir.");
        int added = 0;
        // The whole-district row's pricing and surcharge go on to the new rows, as in SetRegionNeighborhoodsAsync.
        RegionPricingDto? whole = _regions.FirstOrDefault(x => x.Province == province && x.District == district && x.Neighborhood.Length == 0);
        foreach (string name in names)
        {
            if (_regions.Any(x => x.Province == province && x.District == district
                                  && FoldKey(x.Neighborhood) == FoldKey(name))) continue;
            _regions.Add(whole is not null ? whole with { Id = Guid.NewGuid(), Neighborhood = name }
                : new RegionPricingDto(Guid.NewGuid(), province, district, null, null, 0, 1, false, null, name, 0, 0));
            added++;
        }
        // Eklenen mahalleler ayrı bölge kayıtları olarak tutuluyor; ilçenin tamamını temsil
        // eden eski ilçe satırı artık gerekmiyor, varsa kaldırılır (fiyatı yeni satırlarda kalır).
        _regions.RemoveAll(x => x.Province == province && x.District == district && x.Neighborhood.Length == 0);
        return Ok(added, added == 0 ? "Seçilen mahalleler zaten hizmet bölgelerinizde." : $"{added} mahalle eklendi.");
    }

    /// <summary>
    /// Replaces every row of the district. The anchor is copied under a new id for each name, or
    /// into one whole-district row when the list is empty, so all rows of the district carry one
    /// pricing rule. The copies share the anchor's tier list object, since `with` copies
    /// references.
    /// </summary>
    public Task<ApiOutcome<int>> SetRegionNeighborhoodsAsync(string province, string district,
        IReadOnlyList<string> neighborhoods, CancellationToken ct = default)
    {
        var names = neighborhoods.Select(x => x.Trim()).Where(x => x.Length > 0)
            .GroupBy(FoldKey).Select(g => g.First()).ToList();
        // Mevcut fiyat kuralı korunur: fiyat modeli tanımlı (tercihen ilçe) satırı yeni satırlara kopyalanır.
        RegionPricingDto? anchor = _regions
            .Where(x => x.Province == province && x.District == district).ToList()
            .OrderBy(x => x.PricingModel is null).ThenBy(x => x.Neighborhood.Length).FirstOrDefault();
        // A district with no rows yet gets a blank anchor, so this call can also add a district.
        anchor ??= new RegionPricingDto(Guid.NewGuid(), province, district, null, null, 0, 1, false, null, "", 0, 0);
        _regions.RemoveAll(x => x.Province == province && x.District == district);
        if (names.Count == 0)
            _regions.Add(anchor with { Id = Guid.NewGuid(), Neighborhood = "" });
        else
            foreach (string name in names)
                _regions.Add(anchor with { Id = Guid.NewGuid(), Neighborhood = name });
        return Ok(names.Count, names.Count == 0
            ? $"{district} ilçesinin tamamı hizmet bölgenizde."
            : $"{district} için {names.Count} mahalle hizmet bölgenizde.");
    }

    /// <summary>
    /// Removing the only row of a district takes the whole district out of service. For
    /// neighbourhood rows the message shows the district and neighbourhood joined by a slash.
    /// </summary>
    public Task<ApiOutcome<bool>> RemoveRegionAsync(Guid regionId, CancellationToken ct = default)
    {
        int index = _regions.FindIndex(x => x.Id == regionId);
        if (index < 0) return Fail<bool>("Bölge bulunamadı.");
        RegionPricingDto removed = _regions[index];
        _regions.RemoveAt(index);
        return Ok(true, $"{removed.District}{(removed.Neighborhood.Length > 0 ? "/" + removed.Neighborhood : "")} hizmet bölgelerinizden kaldırıldı.");
    }

    /// <summary>
    /// A given restaurant fee is written first and survives even when the rule is cleared. Tiers
    /// apply only for kilometre pricing 2 with model 2, and then the flat fee is dropped; the base
    /// fee is kept only for model 2 without tiers. For example, model 2 with kilometre pricing 1,
    /// fee 14 and base 15 stores both amounts, while the same call with kilometre pricing 2 stores
    /// the tiers, no fee and a base of 0. A null model clears the rule and resets kilometre pricing
    /// to 1.
    /// </summary>
    public Task<ApiOutcome<bool>> SetRuleAsync(Guid regionId, int? pricingModel, decimal feeAmount, int kilometerPricing,
        IReadOnlyList<PricingTierDto>? tiers, decimal baseFeeAmount = 0m, decimal? restaurantFeeAmount = null, CancellationToken ct = default)
    {
        int index = _regions.FindIndex(x => x.Id == regionId);
        if (index < 0) return Fail<bool>("Bölge bulunamadı.");
        RegionPricingDto old = _regions[index];
        if (restaurantFeeAmount is { } restaurantFee) old = old with { RestaurantFeeAmount = restaurantFee };
        bool tiered = kilometerPricing == 2 && pricingModel == 2;
        _regions[index] = pricingModel is not null
            ? old with
            {
                PricingModel = pricingModel,
                FeeAmount = tiered ? null : feeAmount,
                KilometerPricing = kilometerPricing,
                Tiers = tiered ? tiers?.ToList() : null,
                BaseFeeAmount = pricingModel == 2 && kilometerPricing != 2 ? baseFeeAmount : 0m,
            }
            : old with { PricingModel = null, FeeAmount = null, Tiers = null, KilometerPricing = 1, BaseFeeAmount = 0m };
        return Ok(true, pricingModel is null
            ? "Fiyatlandırma kuralı temizlendi."
            : $"{old.Province}/{old.District} fiyatlandırma kuralı kaydedildi.");
    }

    /// <summary>
    /// Changes the intake flag on this one row only; other rows of the same district keep theirs.
    /// </summary>
    public Task<ApiOutcome<bool>> SetOrderIntakeAsync(Guid regionId, bool closed, CancellationToken ct = default)
    {
        int i = _regions.FindIndex(r => r.Id == regionId);
        if (i < 0) return Fail<bool>("Bölge bulunamadı.");
        _regions[i] = _regions[i] with { OrderIntakeClosed = closed };
        return Ok<bool>(true);
    }

    /// <summary>
    /// Lists every region row with its pricing and surcharge, together with the mode flag and the
    /// last start time.
    /// </summary>
    public Task<ApiOutcome<BadWeatherStateDto>> GetBadWeatherStateAsync(CancellationToken ct = default) =>
        Ok(new BadWeatherStateDto(_badWeatherActive, _badWeatherStarted,
            _regions.Select(r => new BadWeatherRegionDto(r.Id, r.Province, r.District, r.PricingModel, r.FeeAmount, r.BadWeatherSurcharge, r.Neighborhood)).ToList()));

    public Task<ApiOutcome<bool>> SetSurchargeAsync(Guid regionId, decimal surcharge, CancellationToken ct = default)
    {
        int index = _regions.FindIndex(x => x.Id == regionId);
        if (index < 0) return Fail<bool>("Bölge bulunamadı.");
        _regions[index] = _regions[index] with { BadWeatherSurcharge = surcharge };
        return Ok(true, surcharge > 0 ? "Kötü hava ilave ücreti kaydedildi." : "Kötü hava ilave ücreti kaldırıldı.");
    }

    /// <summary>
    /// Needs at least one row with a positive surcharge. Each activation restarts the open period
    /// at the current time.
    /// </summary>
    public Task<ApiOutcome<bool>> ActivateBadWeatherAsync(CancellationToken ct = default)
    {
        if (!_regions.Any(x => x.BadWeatherSurcharge > 0)) return Fail<bool>("İlave ücret tanımlanmış en az bir bölge gerekir.");
        _badWeatherActive = true;
        _badWeatherStarted = DateTimeOffset.UtcNow;
        return Ok(true, "Kötü hava fiyatlandırması açıldı. Sadece ilave ücreti tanımlı bölgelerde ek tutar uygulanacak.");
    }

    /// <summary>
    /// The start time is kept, and GetBadWeatherReportAsync shows an open period only while the
    /// flag is set.
    /// </summary>
    public Task<ApiOutcome<bool>> DeactivateBadWeatherAsync(CancellationToken ct = default)
    {
        _badWeatherActive = false;
        return Ok(true, "Kötü hava fiyatlandırması kapatıldı.");
    }

    public Task<ApiOutcome<List<BankAccountDto>>> GetBankAccountsAsync(CancellationToken ct = default) =>
        Ok(_banks.ToList());

    /// <summary>
    /// The whole list comes back newest first, labelled page 1 with a page size of 20 and the full
    /// count as total.
    /// </summary>
    public Task<ApiOutcome<PagedDto<TopUpDto>>> GetTopUpsAsync(int page, CancellationToken ct = default) =>
        Ok(new PagedDto<TopUpDto>(_topUps.OrderByDescending(x => x.CreatedAtUtc).ToList(), 1, 20, _topUps.Count));

    public Task<ApiOutcome<TopUpDto>> GetTopUpAsync(Guid id, CancellationToken ct = default)
    {
        TopUpDto? topUp = _topUps.FirstOrDefault(x => x.Id == id);
        return topUp is not null ? Ok(topUp) : Fail<TopUpDto>("Talep bulunamadı.");
    }

    /// <summary>
    /// An unknown bank id falls back to the first bank. The reference is the prefix plus the first
    /// characters of a new GUID's 32-digit hex form, upper-cased. The request starts waiting for
    /// the bank transfer and is dated now rather than by its status.
    /// </summary>
    public Task<ApiOutcome<TopUpDto>> CreateTopUpAsync(int creditCount, Guid bankAccountId, CancellationToken ct = default)
    {
        BankAccountDto bank = _banks.FirstOrDefault(x => x.Id == bankAccountId) ?? _banks[0];
        var topUp = MakeTopUp(creditCount, TopUpStatuses.WaitingBankTransfer, CourierCompanyCreditOptions.ReferencePrefix + Guid.NewGuid().ToString("N")[..CourierCompanyCreditOptions.ReferenceCodeLength].ToUpperInvariant()) with
        {
            BankAccountId = bank.Id,
            BankName = bank.BankName,
            AccountHolder = bank.AccountHolder,
            MaskedIban = bank.MaskedIban,
            CreatedAtUtc = DateTimeOffset.UtcNow,
        };
        _topUps.Add(topUp);
        return Ok(topUp, "Ödeme talebiniz alındı. Havale/EFT yapılıp bildirilmesi beklenmektedir.");
    }

    /// <summary>
    /// Moves the request to AwaitingReview whatever its current status, taking the sender and
    /// transfer date from the form. HasReceipt reflects whether this notification carried a file.
    /// </summary>
    public Task<ApiOutcome<TopUpDto>> NotifyTransferAsync(Guid id, TransferNotifyForm form, CancellationToken ct = default)
    {
        int index = _topUps.FindIndex(x => x.Id == id);
        if (index < 0) return Fail<TopUpDto>("Talep bulunamadı.");
        if (form.Receipt is not null) _receipts[id] = form.Receipt;
        _topUps[index] = _topUps[index] with
        {
            Status = TopUpStatuses.AwaitingReview, StatusText = TurkishLabels.TopUpStatus(TopUpStatuses.AwaitingReview), SenderName = form.SenderName,
            TransferDate = form.TransferDate, HasReceipt = form.Receipt is not null,
        };
        return Ok(_topUps[index], "Bildiriminiz alındı. Ödemeniz kontrol edildikten sonra onaylanacaktır.");
    }

    /// <summary>
    /// Sets Cancelled and refreshes the status text to match.
    /// </summary>
    public Task<ApiOutcome<TopUpDto>> CancelTopUpAsync(Guid id, CancellationToken ct = default)
    {
        int index = _topUps.FindIndex(x => x.Id == id);
        if (index < 0) return Fail<TopUpDto>("Talep bulunamadı.");
        _topUps[index] = _topUps[index] with { Status = TopUpStatuses.Cancelled, StatusText = TurkishLabels.TopUpStatus(TopUpStatuses.Cancelled) };
        return Ok(_topUps[index], "Kontör yükleme talebi iptal edildi.");
    }

    /// <summary>
    /// Only receipts sent through NotifyTransferAsync exist, so the seeded requests have none.
    /// </summary>
    public Task<ApiOutcome<DownloadedFile>> DownloadReceiptAsync(Guid id, CancellationToken ct = default) =>
        _receipts.TryGetValue(id, out UploadFile? receipt)
            ? Ok(new DownloadedFile(receipt.Bytes, receipt.ContentType, receipt.FileName))
            : Fail<DownloadedFile>("Örnek veride dekont yok.");

    /// <summary>Sample report lines, only those delivered on an Istanbul day within the range.</summary>
    private static List<OrderLineReportDto> Lines(int count, int seed, DateOnly from, DateOnly to)
    {
        return Enumerable.Range(0, count).Select(i =>
        {
            DateTimeOffset created = DateTimeOffset.UtcNow.AddHours(-(i + seed) * 3);
            return new OrderLineReportDto(Guid.NewGuid(), $"Örnek Mah. {i + 1}. Sk. No:{seed + i}",
                created, created.AddMinutes(2), created.AddMinutes(9),
                created.AddMinutes(14), created.AddMinutes(32),
                PackageFee: i % 5 == 4 ? null : 2.4m + i * 0.60m,
                Kilometers: i % 5 == 4 ? null : 62m + i * 4m);
        }).Where(x => DateOnly.FromDateTime(Clock.ToIstanbul(x.DeliveredAtUtc).DateTime) is var day
                      && day >= from && day <= to).ToList();
    }

    public Task<ApiOutcome<List<CourierReportDto>>> GetCouriersAsync(DateOnly from, DateOnly to,
        CancellationToken ct = default)
    {
        // The earnings rows carry no dates: they are today's work, so a range without today has none.
        if (Clock.IstanbulToday < from || Clock.IstanbulToday > to) return Ok(new List<CourierReportDto>());
        // The second courier gets a fixed row. The others get a first count of 18 − 2i and an
        // amount of that count times 68 (1224 for the first), and only the first courier has 2 in
        // the last value.
        return Ok(_couriers.Select((c, i) => i == 1 ? new CourierReportDto(c.Id, c.FullName, 14, 0m, 43.4m, 3.1m, 1500m, 14, 0)
           : new CourierReportDto(c.Id, c.FullName, 18 - i * 2, (18 - i * 2) * 68m, (18 - i * 2) * 3.1m, 3.1m, 0m, 0, i == 0 ? 2 : 0)).ToList());
    }

    /// <summary>
    /// The first three stores get 4, 5 and 6 lines, seeded 1, 2 and 3. Totals sum distance and fee,
    /// treating missing values as zero, and stores left with no line in the range are dropped.
    /// </summary>
    public Task<ApiOutcome<List<RestaurantReportDto>>> GetRestaurantsAsync(DateOnly from, DateOnly to,
        CancellationToken ct = default) =>
        Ok(_restaurants.Take(3).Select((r, i) =>
        {
            List<OrderLineReportDto> lines = Lines(4 + i, i + 1, from, to);
            return new RestaurantReportDto(r.Id, r.BusinessName, r.District + " / " + r.City,
                lines.Count, lines.Sum(x => x.Kilometers ?? 0m), lines.Sum(x => x.PackageFee ?? 0m), lines,
                2400m + i * 100);
        }).Where(x => x.Orders.Count > 0).ToList());

    /// <summary>
    /// The first three couriers get 3, 4 and 5 lines, seeded 2, 3 and 4, each with one 10:00 to
    /// 16:00 shift today and fixed figures. Couriers left with no line in the range are dropped, so
    /// a range ending more than a day back returns an empty list.
    /// </summary>
    public Task<ApiOutcome<List<CourierDetailReportDto>>> GetCourierDetailAsync(DateOnly from, DateOnly to,
        CancellationToken ct = default) =>
        Ok(_couriers.Take(3).Select((c, i) =>
        {
            List<OrderLineReportDto> orders = Lines(3 + i, i + 2, from, to);
            return new CourierDetailReportDto(c.Id, c.FullName, orders.Count, orders.Sum(x => x.Kilometers ?? 0m), orders.Sum(x => x.PackageFee ?? 0m),
                orders,
                new List<CourierShiftReportDto> { new(DateOnly.FromDateTime(DateTime.Today), new TimeOnly(10, 0), new TimeOnly(16, 0), "Giriş yapıldı", DateTimeOffset.UtcNow.AddHours(-5)) },
                DateTimeOffset.UtcNow.AddDays(-3),
                DateTimeOffset.UtcNow.AddHours(-2),
                6,
                new List<DateTimeOffset> { DateTimeOffset.UtcNow.AddHours(-2), DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(-2) },
                7.5,
                4.2,
                18.3,
                31.0,
                0m);
        }).Where(x => x.Orders.Count > 0).ToList());

    /// <summary>
    /// One fixed closed period nine days ago, lasting five hours; while the mode is on, an open
    /// period is put in front of it.
    /// </summary>
    public Task<ApiOutcome<List<BadWeatherPeriodDto>>> GetBadWeatherReportAsync(CancellationToken ct = default)
    {
        var periods = new List<BadWeatherPeriodDto>
        {
            new(Guid.NewGuid(), DateTimeOffset.UtcNow.AddDays(-9), DateTimeOffset.UtcNow.AddDays(-9).AddHours(5),
                false, 34, 510m),
        };
        // The mode that is on is an open period: active since it was turned on, no end yet.
        if (_badWeatherActive && _badWeatherStarted is { } started)
            periods.Insert(0, new(Guid.NewGuid(), started, null, true, 0, 0m));
        return Ok(periods);
    }

    /// <summary>
    /// The first three couriers get counts of 12, 9 and 6, each times 15 (180, 135 and 90).
    /// </summary>
    public Task<ApiOutcome<List<BadWeatherCourierDto>>> GetBadWeatherCouriersAsync(Guid periodId,
        CancellationToken ct = default) =>
        Ok(_couriers.Take(3).Select((c, i) => new BadWeatherCourierDto(c.Id, c.FullName, 12 - i * 3, (12 - i * 3) * 15m)).ToList());
}
