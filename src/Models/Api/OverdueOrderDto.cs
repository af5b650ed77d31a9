/*
 * Immutable record of one overdue order, with restaurant, customer, delivery and nullable courier
 * details.
 */
using System;

namespace ObreNia.Desktop.Models.Api;

/// <summary>
/// The last three parameters are optional, defaulting to false and null when callers omit them.
/// </summary>
public sealed record OverdueOrderDto(
    Guid OrderId,
    string OrderNumber,
    string RestaurantName,
    int Status,
    DateTimeOffset CreatedAtUtc,
    int OverdueMinutes,
    string DeliveryAddressText,
    string CustomerName,
    Guid? CourierId,
    string? CourierName,
    string? CourierPhone,
    string? CourierLocationText,
    DateTimeOffset? CourierLocationAtUtc,
    string? CourierLocationMapUrl,
    Guid RestaurantId,
    bool HasLogo,
    bool AwaitingCredit = false,
    Guid? OrderGroupId = null,
    int? OrderGroupStatus = null);
