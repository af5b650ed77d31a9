/*
 * Models navigation entries that carry an active flag and a count badge, and groups them under a
 * titled section.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ObreNia.Desktop.ViewModels.Common;

public sealed partial class NavItem : ViewModelBase
{
    public string Key { get; }
    public string Title { get; }
    public string IconKey { get; }

    [ObservableProperty] public partial bool IsActive { get; set; }
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasBadge), nameof(BadgeText))] public partial int Badge { get; set; }
    public bool HasBadge => Badge > 0;
    /// <summary>
    /// Counts above nine show as "9+", so 12 gives "9+" and 7 gives "7". A zero or negative count
    /// hides the badge through HasBadge.
    /// </summary>
    public string BadgeText => Badge > 9 ? "9+" : Badge.ToString();

    public NavItem(string key, string title, string iconKey)
    {
        Key = key;
        Title = title;
        IconKey = iconKey;
    }
}

public sealed class NavGroup
{
    public string Title { get; }
    public IReadOnlyList<NavItem> Items { get; }
    public NavGroup(string title, IReadOnlyList<NavItem> items)
    {
        Title = title;
        Items = items;
    }
}
