/*
 * Wraps one announcement list item as a read-only row and derives its display strings and a
 * combined search string from the wrapped item each time they are read.
 */
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;

namespace ObreNia.Desktop.ViewModels.Pages;

/// <summary>Bir duyurunun listesindeki salt okunur satırı.</summary>
public sealed class AnnouncementRowViewModel
{
    public AnnouncementRowViewModel(AnnouncementListItemDto item)
    {
        Item = item;
    }

    public AnnouncementListItemDto Item { get; }

    public string Title => Item.Title;

    /// <summary>Satırda gösterilen gövde önizlemesi (140 karakter).</summary>
    public string BodyPreview => Item.Body.Length <= 140 ? Item.Body : Item.Body[..140] + "…";

    public bool HasImage => Item.HasImage;

    /// <summary>
    /// A missing target summary shows as a dash, so this never returns null despite its nullable
    /// type.
    /// </summary>
    public string? Target => Item.TargetSummary ?? "—";

    /// <summary>
    /// For example, 3 seen out of 10 recipients reads "3 / 10".
    /// </summary>
    public string SeenText => $"{Item.SeenCount} / {Item.RecipientCount}";

    public string DateText => Format.DateTime(Item.CreatedAtUtc);

    /// <summary>Başlık + gövde + hedef — istemci tarafı arama için.</summary>
    public string SearchText => string.Join(' ', Item.Title, Item.Body, Item.TargetSummary);
}
