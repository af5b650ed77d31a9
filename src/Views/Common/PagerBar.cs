using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;

namespace ObreNia.Desktop.Views.Common;

/// <summary>
/// Paging strip under a table: count on the left, previous / page text / next on the right.
/// Its DataContext is the table (an <see cref="ViewModels.Common.ITablePager"/>); it hides while
/// everything fits on one page.
/// </summary>
public sealed class PagerBar : UserControl
{
    public PagerBar()
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Margin = new(0, 10, 0, 0) };
        grid.Bind(IsVisibleProperty, new Binding("ShowPager"));

        var count = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Classes = { "muted", "small" } };
        count.Bind(TextBlock.TextProperty, new Binding("CountText"));
        grid.Children.Add(count);

        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var previous = new Button { Content = "‹ Önceki", Classes = { "soft", "compact" } };
        previous.Bind(Button.CommandProperty, new Binding("PreviousPageCommand"));
        var page = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Classes = { "small" } };
        page.Bind(TextBlock.TextProperty, new Binding("PageText"));
        var next = new Button { Content = "Sonraki ›", Classes = { "soft", "compact" } };
        next.Bind(Button.CommandProperty, new Binding("NextPageCommand"));
        buttons.Children.AddRange([previous, page, next]);
        Grid.SetColumn(buttons, 1);
        grid.Children.Add(buttons);

        Content = grid;
    }
}
