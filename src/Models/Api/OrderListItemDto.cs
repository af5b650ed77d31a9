/*
 * Holds one order's summary as an immutable positional record, with restaurant, courier, customer
 * and dispatch details flattened into plain values.
 */
using System;

namespace ObreNia.Desktop.Models.Api;

/// <summary>
/// The last four parameters have defaults, so construction can omit them; record equality compares
/// every field by value.
/// </summary>
public sealed record OrderListItemDto(
    Guid OrderId,
    string OrderNumber,
    string RestaurantName,
    int Status,
    int Provider,
    decimal OrderTotal,
    Guid? AssignedCourierId,
    string CourierName,
    bool DispatchReady,
    DateTimeOffset CreatedAtUtc,
    string CustomerName,
    string DeliveryAddressText,
    string ProductsText,
    bool RestaurantPrepared,
    Guid RestaurantId,
    bool HasLogo,
    DateTimeOffset? DispatchNotBeforeUtc = null,
    Guid? OrderGroupId = null,
    int? OrderGroupStatus = null,
    bool AwaitingCredit = false
);
