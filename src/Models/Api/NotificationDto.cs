/*
 * Immutable record for one entry in the admin notification inbox. It holds the courier's id and
 * name, the title, the body, the creation time and an optional order id, and each value is stored
 * once in a private readonly field reached through the constructor or the init accessors.
 */
using System;

namespace ObreNia.Desktop.Models.Api;

// shape notifikace pro admin notification inbox (kuryr, text, volitelne objednavka).
public sealed record NotificationDto
{
    private readonly Guid _id;
    private readonly Guid _courierId;
    private readonly string _courierName;
    private readonly string _title;
    private readonly string _body;
    private readonly DateTimeOffset _createdAtUtc;
    /// <summary>
    /// Null when the notification is not tied to an order; the Guid? type keeps that case distinct
    /// from Guid.Empty.
    /// </summary>
    private readonly Guid? _orderId;

    public NotificationDto(Guid Id, Guid CourierId, string CourierName, string Title, string Body, DateTimeOffset CreatedAtUtc, Guid? OrderId)
    {
        _id = Id;
        _courierId = CourierId;
        _courierName = CourierName;
        _title = Title;
        _body = Body;
        _createdAtUtc = CreatedAtUtc;
        _orderId = OrderId;
    }
    public Guid Id { get => _id; init => _id = value; }
    public Guid CourierId { get => _courierId; init => _courierId = value; }
    public string CourierName { get => _courierName; init => _courierName = value; }
    public string Title { get => _title; init => _title = value; }
    public string Body { get => _body; init => _body = value; }
    public DateTimeOffset CreatedAtUtc { get => _createdAtUtc; init => _createdAtUtc = value; }
    public Guid? OrderId { get => _orderId; init => _orderId = value; }
}
