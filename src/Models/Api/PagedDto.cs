/*
 * Generic record holding one page of items together with paging counts.
 */
namespace ObreNia.Desktop.Models.Api;

public sealed record PagedDto<T>(List<T> Items, int Page, int PageSize, int TotalCount);
