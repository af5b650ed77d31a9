using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace ObreNia.Desktop.Views.Dialogs;

public partial class PricingRuleDialogView : UserControl
{
    /// <summary>
    /// Builds one fee-tier row; every binding path is relative, so the row's DataContext must be
    /// the tier item (TierRowViewModel: UpToText, HasUpperBound, IsLast, FeeText and RemoveCommand).
    /// </summary>
    private static Control BuildTierRow()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,*,Auto"),
            ColumnSpacing = 10,
            Margin = new Thickness(0, 0, 10, 8)
        };

        // The limit box and the open-ended label share this single-cell panel, so only one should
        // be visible at a time; HasUpperBound is the opposite of IsLast.
        var limitPanel = new Panel();
        grid.Children.Add(limitPanel);

        var limitBox = new TextBox
        {
            Height = 38,
            MinHeight = 0,
            Padding = new Thickness(12, 0, 12, 0),
            FontSize = 13,
            Watermark = "Üst sınır (km)"
        };
        limitBox.Classes.Add("field");
        // Default binding mode for TextBox.Text is two-way, so typed limits flow back to the tier
        // item.
        limitBox.Bind(TextBox.TextProperty, new Binding("UpToText"));
        limitBox.Bind(Visual.IsVisibleProperty, new Binding("HasUpperBound"));
        limitPanel.Children.Add(limitBox);

        var openEndedText = new TextBlock
        {
            Text = "Üzeri",
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0)
        };
        openEndedText.Bind(Visual.IsVisibleProperty, new Binding("IsLast"));
        limitPanel.Children.Add(openEndedText);

        var unitText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Text = "km'ye kadar"
        };
        Grid.SetColumn(unitText, 1);
        unitText.Classes.Add("muted");
        unitText.Classes.Add("small");
        // Hidden together with the limit box so an open-ended tier shows no unit text.
        unitText.Bind(Visual.IsVisibleProperty, new Binding("HasUpperBound"));
        grid.Children.Add(unitText);

        var feeBox = new TextBox
        {
            Height = 38,
            MinHeight = 0,
            Padding = new Thickness(12, 0, 12, 0),
            FontSize = 13,
            Watermark = "Ücret (₺)"
        };
        Grid.SetColumn(feeBox, 2);
        feeBox.Classes.Add("field");
        feeBox.Bind(TextBox.TextProperty, new Binding("FeeText"));
        grid.Children.Add(feeBox);

        var removeButton = new Button
        {
            Width = 32,
            Height = 32,
            MinHeight = 0,
            MinWidth = 0,
            Padding = new Thickness(0)
        };
        Grid.SetColumn(removeButton, 3);
        removeButton.Classes.Add("iconbtn");
        removeButton.Classes.Add("danger");
        removeButton.Bind(Button.CommandProperty, new Binding("RemoveCommand"));

        var icon = new Path
        {
            Width = 14,
            Height = 14
        };
        icon.Classes.Add("icon");
        // DynamicResource lets the trash icon follow theme changes, and the row still builds if
        // IconTrash is defined later.
        icon.Bind(Path.DataProperty, new DynamicResourceExtension("IconTrash"));
        removeButton.Content = icon;

        grid.Children.Add(removeButton);

        return grid;
    }
}
