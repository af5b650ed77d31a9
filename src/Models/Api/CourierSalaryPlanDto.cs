/*
 * Links one courier id to a decimal amount and an integer period.
 */
namespace ObreNia.Desktop.Models.Api;

public sealed record CourierSalaryPlanDto(System.Guid CourierId, int Period, decimal Amount);
