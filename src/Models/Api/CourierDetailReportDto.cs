/*
 * One immutable record gathers a courier's report: totals, order and shift lines, login timestamps
 * and average durations between delivery stages.
 */
using System;
using System.Collections.Generic;

namespace ObreNia.Desktop.Models.Api;

/// <summary>
/// The login bounds and averages are nullable, and SalaryAmount defaults to zero when the caller
/// omits it.
/// </summary>
public sealed record CourierDetailReportDto(
    Guid CourierId,
    string CourierName,
    int DeliveredCount,
    decimal TotalKilometers,
    decimal TotalPayout,
    List<OrderLineReportDto> Orders,
    List<CourierShiftReportDto> Shifts,
    DateTimeOffset? FirstLoginAtUtc,
    DateTimeOffset? LastLoginAtUtc,
    int LoginCount,
    List<DateTimeOffset> Logins,
    double? AverageAcceptToArrivalMinutes,
    double? AverageArrivalToPickupMinutes,
    double? AveragePickupToDeliveryMinutes,
    double? AverageOpenToDeliveryMinutes,
    decimal SalaryAmount = 0);
