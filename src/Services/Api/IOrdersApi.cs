/*
 * Declares order listing and dispatch actions. These cover listing by an optional date range with
 * a limit, the overdue lookup, reassigning one or many orders to a courier, grouping and
 * ungrouping orders, marking an order prepared, cancelling with a reason id, advancing by a step
 * name and bulk delivery.
 */
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;

namespace ObreNia.Desktop.Services.Api;

public interface IOrdersApi
{
    Task<ApiOutcome<List<OrderListItemDto>>> ListOrdersAsync(DateOnly? from, DateOnly? to, int limit, CancellationToken ct = default);

    Task<ApiOutcome<List<OverdueOrderDto>>> GetOverdueAsync(CancellationToken ct = default);

    Task<ApiOutcome<bool>> ReassignAsync(Guid orderId, Guid courierId, bool allowOverCapacity = false, CancellationToken ct = default);

    Task<ApiOutcome<bool>> ReassignManyAsync(Guid courierId, IReadOnlyList<Guid> orderIds, bool allowOverCapacity = false, CancellationToken ct = default);

    /// <summary>
    /// force and allowOverCapacity are separate flags, and both stay false unless the caller sets
    /// them.
    /// </summary>
    Task<ApiOutcome<bool>> CreateMultiOrderAsync(Guid courierId, IReadOnlyList<Guid> orderIds, bool force = false, bool allowOverCapacity = false, CancellationToken ct = default);

    Task<ApiOutcome<bool>> CreateOrderGroupAsync(IReadOnlyList<Guid> orderIds, CancellationToken ct = default);

    Task<ApiOutcome<bool>> DissolveOrderGroupAsync(Guid groupId, CancellationToken ct = default);

    Task<ApiOutcome<bool>> MarkPreparedAsync(Guid orderId, CancellationToken ct = default);

    Task<ApiOutcome<bool>> CancelOrderAsync(Guid orderId, int reasonId, CancellationToken ct = default);

    /// <summary>
    /// step is a plain string, so this signature does not enforce valid step names.
    /// </summary>
    Task<ApiOutcome<bool>> AdvanceAsync(Guid orderId, string step, CancellationToken ct = default);

    Task<ApiOutcome<bool>> DeliverManyAsync(IReadOnlyList<Guid> orderIds, CancellationToken ct = default);
}
