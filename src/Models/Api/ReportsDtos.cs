/*
 * Immutable report records with value equality, one each for couriers, restaurants, order lines
 * and shifts.
 */
namespace ObreNia.Desktop.Models.Api;

/// <summary>
/// The last three values default to zero when the caller omits them.
/// </summary>
public sealed record CourierReportDto(
    Guid CourierId,
    string CourierName,
    int DeliveredCount,
    decimal GrossEarning,
    decimal BillableKilometers,
    decimal AverageBillableKilometers,
    decimal SalaryAccrued = 0,
    int SalaryPackageCount = 0,
    int PendingCount = 0);

/// <summary>
/// Opening and delivery times are required, while the intermediate steps, kilometers and fee may be
/// null.
/// </summary>
public sealed record OrderLineReportDto(
    Guid OrderId,
    string DeliveryAddress,
    DateTimeOffset OrderOpenedAtUtc,
    DateTimeOffset? AcceptedAtUtc,
    DateTimeOffset? ArrivedAtRestaurantAtUtc,
    DateTimeOffset? PickedUpAtUtc,
    DateTimeOffset DeliveredAtUtc,
    decimal? Kilometers,
    decimal? PackageFee);

/// <summary>
/// Orders is a List, so record equality compares it by reference, not by its contents.
/// </summary>
public sealed record RestaurantReportDto(
    Guid RestaurantId,
    string RestaurantName,
    string? Address,
    int DeliveredCount,
    decimal TotalKilometers,
    decimal TotalPayout,
    List<OrderLineReportDto> Orders,
    decimal ChargedAmount = 0);

public sealed record CourierShiftReportDto(
    DateOnly WorkDate,
    TimeOnly StartTime,
    TimeOnly EndTime,
    string Status,
    DateTimeOffset? CheckedInAtUtc);
