/*
 * Immutable record for one sent announcement, holding its id, title, body, an image flag instead
 * of the image itself, and its creation time. The constructor and the init accessors write the
 * same private fields, so a with-expression or object initializer replaces exactly what the
 * constructor set.
 */
using System;

namespace ObreNia.Desktop.Models.Api;

// shape odeslaneho oznameni (HasImage flag namisto samotneho obrazku).
public sealed record AnnouncementDto
{
    private readonly Guid _id;
    private readonly string _title;
    private readonly string _body;
    private readonly bool _hasImage;
    private readonly DateTimeOffset _createdAtUtc;

    /// <summary>
    /// No argument is checked, so a null title or body is stored as is.
    /// </summary>
    public AnnouncementDto(Guid Id, string Title, string Body, bool HasImage, DateTimeOffset CreatedAtUtc)
    {
        _id = Id;
        _title = Title;
        _body = Body;
        _hasImage = HasImage;
        _createdAtUtc = CreatedAtUtc;
    }
    public Guid Id { get => _id; init => _id = value; }
    public string Title { get => _title; init => _title = value; }
    public string Body { get => _body; init => _body = value; }
    public bool HasImage { get => _hasImage; init => _hasImage = value; }
    public DateTimeOffset CreatedAtUtc { get => _createdAtUtc; init => _createdAtUtc = value; }
}
