/*
 * Immutable record for one row of the broadcast history. Besides the announcement content, it
 * holds the sender, a target summary string, the recipient and seen counts, and the creation time.
 * Each value passes through the constructor or an init accessor into one private readonly field,
 * and record equality compares those fields.
 */
using System;

namespace ObreNia.Desktop.Models.Api;

// historie broadcastu pro evidenci odeslanych zprav (odesilatel, cil, pocty prijemcu a precteni).
public sealed record AnnouncementListItemDto
{
    private readonly Guid _id;
    private readonly string _title;
    private readonly string _body;
    private readonly bool _hasImage;
    private readonly string _sender;
    private readonly string _targetSummary;
    /// <summary>
    /// Both counts are stored as given with no range check, so nothing here keeps them non-negative
    /// or keeps SeenCount at or below RecipientCount.
    /// </summary>
    private readonly int _recipientCount;
    private readonly int _seenCount;
    private readonly DateTimeOffset _createdAtUtc;

    public AnnouncementListItemDto(Guid Id, string Title, string Body, bool HasImage, string Sender, string TargetSummary, int RecipientCount, int SeenCount, DateTimeOffset CreatedAtUtc)
    {
        _id = Id;
        _title = Title;
        _body = Body;
        _hasImage = HasImage;
        _sender = Sender;
        _targetSummary = TargetSummary;
        _recipientCount = RecipientCount;
        _seenCount = SeenCount;
        _createdAtUtc = CreatedAtUtc;
    }
    public Guid Id { get => _id; init => _id = value; }
    public string Title { get => _title; init => _title = value; }
    public string Body { get => _body; init => _body = value; }
    public bool HasImage { get => _hasImage; init => _hasImage = value; }
    public string Sender { get => _sender; init => _sender = value; }
    public string TargetSummary { get => _targetSummary; init => _targetSummary = value; }
    public int RecipientCount { get => _recipientCount; init => _recipientCount = value; }
    public int SeenCount { get => _seenCount; init => _seenCount = value; }
    public DateTimeOffset CreatedAtUtc { get => _createdAtUtc; init => _createdAtUtc = value; }
}
