/*
 * Serves a fake courier-company session and an in-memory fleet of eight simulated couriers without
 * any network calls. One fixed-seed Random feeds both the constructor and every tracking call, so
 * starting positions, phone suffixes and later movement repeat when calls arrive in the same
 * order. Each GetTrackingAsync call changes the shared Sim list by moving online couriers, then
 * returns a snapshot of every courier, offline ones included. Login, balance and photo calls
 * return fixed results.
 */
using ObreNia.Desktop.Models;

namespace ObreNia.Desktop.Services;

/// <summary>
/// Demo modu: sahte bir kurye firması oturumu ve sabit tohumla üretilen bir kurye filosu sunar;
/// gerçek bir API'ye istek gönderilmez.
/// </summary>
public sealed class DemoFleetApi
{
    /// <summary>
    /// Adding or removing any draw from this instance shifts every later value, both in
    /// construction and in tracking.
    /// </summary>
    private readonly Random _random = new(7);
    private readonly List<Sim> _couriers;
    /// <summary>
    /// Set once, to 18 minutes before construction, so the age shown for offline couriers keeps
    /// growing while the app runs.
    /// </summary>
    private readonly DateTimeOffset _staleAt;

    public bool IsDemo => true;

    public DemoFleetApi()
    {
        _staleAt = DateTimeOffset.UtcNow.AddMinutes(-18);
        _couriers = new List<Sim>
        {
            Make("Emre Kaya", "TT-48213", "Lezzet Durağı", 5, 1),
            Make("Ayşe Demir", "TT-48217", "Kebapçı Mahir", 8, 1),
            Make("Mert Yıldız", "TT-48220", "Pizza Atölyesi", 4, 2),
            Make("Selin Arslan", "TT-48224", "Ev Yemekleri Sofra", 5, 1),
            Make("Burak Çelik", null, null, null, 1),
            Make("Zeynep Aydın", null, null, null, 2),
            Make("Can Özkan", null, null, null, 1),
            Make("Hasan Şahin", null, null, null, 1, offline: true),
        };
    }

    /// <summary>
    /// NextDouble is in [0,1), so the offset falls in [-0.03, 0.03); a draw of 0.75 gives center +
    /// 0.015.
    /// </summary>
    private double Jitter(double center) => center + (_random.NextDouble() - 0.5) * 0.06;

    /// <summary>
    /// Initializer order fixes the draw order: phone first, then Lat, Lng, DestLat, DestLng.
    /// Next(10, 99) yields 10..98, always two digits. A null status marks an idle courier whose
    /// generated destination is never reported.
    /// </summary>
    private Sim Make(string name, string? orderNumber, string? restaurant, int? status, int vehicle, bool offline = false) => new()
    {
        Name = name,
        Phone = "0532 000 00 " + _random.Next(10, 99),
        Lat = Jitter(40.19), Lng = Jitter(29.06),
        DestLat = Jitter(40.19), DestLng = Jitter(29.06),
        OrderNumber = orderNumber, Restaurant = restaurant,
        Status = status, Vehicle = vehicle, Offline = offline,
    };

    private sealed class Sim
    {
        public required string Name { get; init; }
        public required string Phone { get; init; }
        /// <summary>
        /// A new Guid per construction, so ids differ between instances and runs.
        /// </summary>
        public Guid Id = Guid.NewGuid();
        public double Lat, Lng, DestLat, DestLng;
        public string? OrderNumber, Restaurant;
        public int? Status;
        public int Vehicle;
        public bool Offline;
    }

    public async Task<ApiOutcome<LoginSession>> LoginAsync(string phone, string password, CancellationToken ct = default)
    {
        // Credentials are ignored, so any input succeeds; cancelling during the delay throws
        // instead of returning an outcome.
        await Task.Delay(500, ct);
        return ApiOutcome<LoginSession>.Ok(
            new LoginSession(Guid.Empty, "Demo Kurye Firması", "CourierCompany", Guid.Empty),
            null);
    }

    public Task<ApiOutcome<decimal>> GetCreditBalanceAsync(CancellationToken ct = default) =>
        // Sabit demo bakiyesi: 1.248,50.
        Task.FromResult(ApiOutcome<decimal>.Ok(1248.50m));
    public Task<ApiOutcome<byte[]>> GetCompanyPhotoAsync(CancellationToken ct = default) =>
        // Demo firma fotoğrafı yok.
        Task.FromResult(ApiOutcome<byte[]>.Fail("Fotoğraf yok."));

    /// <summary>Siparişi olan kuryeler hedeflerine doğru yaklaşır, boştakiler bulundukları yerde biraz gezinir.</summary>
    public async Task<ApiOutcome<IReadOnlyList<CourierLocation>>> GetTrackingAsync(CancellationToken ct = default)
    {
        await Task.Delay(250, ct);
        foreach (var c in _couriers.Where(x => !x.Offline)) // çevrimdışı olanın konumuna dokunulmuyor
        {
            // Busy couriers head to their destination; idle ones pick a fresh random target within
            // 0.002 degrees of where they are on each call.
            double tLat = c.Status is null ? c.Lat + (_random.NextDouble() - 0.5) * 0.004 : c.DestLat;
            double tLng = c.Status is null ? c.Lng + (_random.NextDouble() - 0.5) * 0.004 : c.DestLng;
            // Each call closes 18% of the remaining gap, so a busy courier approaches but never
            // exactly reaches its destination: after 10 calls about 0.82^10 ≈ 0.14 of the original
            // gap remains.
            c.Lat += (tLat - c.Lat) * 0.18;
            c.Lng += (tLng - c.Lng) * 0.18;
        }
        // One timestamp shared by every online entry in this snapshot.
        var now = DateTimeOffset.UtcNow;
        // Offline couriers are still returned at their frozen position, with their stale timestamp.
        return ApiOutcome<IReadOnlyList<CourierLocation>>.Ok(_couriers.Select(c => new CourierLocation(
            c.Id, c.Name, c.Phone, c.Lat, c.Lng, c.Offline ? _staleAt : now,
            IsBusy: c.Status is not null, OrderStatus: c.Status, OrderNumber: c.OrderNumber, RestaurantName: c.Restaurant,
            VehicleType: c.Vehicle, DestinationLatitude: c.Status is null ? null : c.DestLat,
            DestinationLongitude: c.Status is null ? null : c.DestLng)).ToList());
    }
}
