/*
 * Two immutable positional records hold bad-weather period data and per-courier delivery counts
 * with surcharge totals.
 */
using System;

namespace ObreNia.Desktop.Models.Api;

/// <summary>
/// EndedAtUtc may be null, unlike StartedAtUtc.
/// </summary>
public sealed record BadWeatherPeriodDto(
    Guid Id,
    DateTimeOffset StartedAtUtc,
    DateTimeOffset? EndedAtUtc,
    bool IsActive,
    int DeliveredOrderCount,
    decimal TotalSurcharge);

public sealed record BadWeatherCourierDto(
    Guid CourierId,
    string CourierName,
    int DeliveredCount,
    decimal TotalSurcharge);
