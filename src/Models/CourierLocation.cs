namespace ObreNia.Desktop.Models;

/// <summary>
/// A courier's last position from the tracking feed, with its current order, if any.
/// RoutePolyline is an encoded polyline (see PolylineDecoder).
/// </summary>
public sealed record CourierLocation(Guid CourierId, string CourierName, string? Phone,
    double Latitude, double Longitude, DateTimeOffset RecordedAtUtc, bool IsBusy, int? OrderStatus,
    string? OrderNumber, string? RestaurantName, int VehicleType, string? RoutePolyline = null,
    double? DestinationLatitude = null, double? DestinationLongitude = null);
