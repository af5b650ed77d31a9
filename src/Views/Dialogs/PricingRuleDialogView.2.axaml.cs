namespace ObreNia.Desktop.Views.Dialogs;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

public partial class PricingRuleDialogView : UserControl
{
    /// <summary>
    /// Builds one fee-tier row whose bindings all resolve against the row's DataContext, so the
    /// caller must set it to an item exposing UpperKmText, HasUpperLimit, IsOpenEnded, FeeText and
    /// RemoveCommand.
    /// </summary>
    private static Control BuildPricingRuleRow()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,*,Auto"),
            ColumnSpacing = 10.0,
            Margin = new Thickness(0.0, 0.0, 0.0, 6.0)
        };

        // The km box and the open-ended label share this single cell; only the visibility bindings
        // keep them from overlapping, so HasUpperLimit and IsOpenEnded are expected to be
        // opposites.
        var limitPanel = new Panel();
        grid.Children.Add(limitPanel);

        var upperKmBox = new TextBox
        {
            Height = 34.0,
            MinHeight = 0.0,
            Padding = new Thickness(12.0, 0.0, 12.0, 0.0),
            FontSize = 13.0,
            Watermark = "Üst sınır (km)"
        };
        upperKmBox.Classes.Add("field");
        upperKmBox.Bind(TextBox.TextProperty, new Binding("UpperKmText"));
        upperKmBox.Bind(Visual.IsVisibleProperty, new Binding("HasUpperLimit"));
        limitPanel.Children.Add(upperKmBox);

        var openEndedText = new TextBlock
        {
            Text = "Üzeri",
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12.0, 0.0, 12.0, 0.0)
        };
        openEndedText.Bind(Visual.IsVisibleProperty, new Binding("IsOpenEnded"));
        limitPanel.Children.Add(openEndedText);

        var untilText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Text = "km'ye kadar"
        };
        Grid.SetColumn(untilText, 1);
        untilText.Classes.Add("muted");
        untilText.Classes.Add("small");
        // Hidden together with the km box so an open-ended top tier shows no unit suffix.
        untilText.Bind(Visual.IsVisibleProperty, new Binding("HasUpperLimit"));
        grid.Children.Add(untilText);

        var feeBox = new TextBox
        {
            Height = 34.0,
            MinHeight = 0.0,
            Padding = new Thickness(12.0, 0.0, 12.0, 0.0),
            FontSize = 13.0,
            Watermark = "Ücret (₺)"
        };
        Grid.SetColumn(feeBox, 2);
        feeBox.Classes.Add("field");
        feeBox.Bind(TextBox.TextProperty, new Binding("FeeText"));
        grid.Children.Add(feeBox);

        var removeButton = new Button
        {
            Width = 30.0,
            Height = 30.0,
            MinHeight = 0.0,
            MinWidth = 0.0,
            Padding = new Thickness(0.0, 0.0, 0.0, 0.0)
        };
        Grid.SetColumn(removeButton, 3);
        removeButton.Classes.Add("iconbtn");
        removeButton.Classes.Add("danger");
        removeButton.Bind(Button.CommandProperty, new Binding("RemoveCommand"));

        var icon = new Avalonia.Controls.Shapes.Path
        {
            Width = 14.0,
            Height = 14.0
        };
        icon.Classes.Add("icon");
        // Dynamic lookup lets the trash geometry follow theme resource changes at runtime.
        icon.Bind(Avalonia.Controls.Shapes.Path.DataProperty, new DynamicResourceExtension("IconTrash"));
        removeButton.Content = icon;
        grid.Children.Add(removeButton);

        return grid;
    }
}
