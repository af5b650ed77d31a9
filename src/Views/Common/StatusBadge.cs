using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;

namespace ObreNia.Desktop.Views.Common;

/// <summary>
/// An order's status as a coloured badge. Its DataContext is the order row; the row's
/// IsSuccess / IsDanger / IsWarning / IsInfo flags pick the badge class and StatusText its text.
/// </summary>
public sealed class StatusBadge : UserControl
{
    public StatusBadge()
    {
        var badge = new Border { HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Classes = { "badge" } };
        foreach (var (flag, cls) in new[] { ("IsSuccess", "success"), ("IsDanger", "danger"), ("IsWarning", "warning"), ("IsInfo", "info") })
            badge.BindClass(cls, new Binding(flag), null!);
        var text = new TextBlock { Classes = { "small" } };
        text.Bind(TextBlock.TextProperty, new Binding("StatusText"));
        badge.Child = text;
        Content = badge;
    }
}
