using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace ObreNia.Desktop.Views.Dialogs
{
    public partial class PricingRuleDialogView : UserControl
    {
        private partial class XamlClosure_12
        {
            /// <summary>
            /// Builds one pricing tier row: upper distance limit (or "above" label), price and remove button.
            /// </summary>
            public static object Build_2(IServiceProvider serviceProvider)
            {
                // Columns hold limit, unit label, price and remove button. The two star columns
                // split leftover width evenly, and the auto columns size to the label and the
                // 30-pixel button.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions
                    {
                        new ColumnDefinition(new GridLength(1D, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(0D, GridUnitType.Auto)),
                        new ColumnDefinition(new GridLength(1D, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(0D, GridUnitType.Auto))
                    },
                    ColumnSpacing = 10D,
                    Margin = new Thickness(0D, 0D, 10D, 6D)
                };

                // Both the limit box and the "Üzeri" label sit in this one panel in column 0.
                // Exactly one should show, so IsNotLast and IsLast must stay opposites or the two
                // overlap or leave the cell empty.
                var limitPanel = new Panel();
                grid.Children.Add(limitPanel);

                var limitBox = new TextBox
                {
                    Classes = { "field" },
                    Height = 32D,
                    MinHeight = 0D,
                    Padding = new Thickness(12D, 0D, 12D, 0D),
                    FontSize = 13D
                };
                // The limit is bound as text, so any parsing to kilometres and rejection of bad
                // input happens in the row's bound object, not here.
                limitBox.Bind(TextBox.TextProperty, new Binding("MaxRadiusText"));
                limitBox.Watermark = "Üst sınır (km)";
                // The open-ended last tier has no upper limit, so its limit box is hidden instead
                // of left empty.
                limitBox.Bind(Visual.IsVisibleProperty, new Binding("IsNotLast"));
                limitPanel.Children.Add(limitBox);

                var aboveText = new TextBlock
                {
                    Text = "Üzeri",
                    FontWeight = FontWeight.SemiBold,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(12D, 0D, 12D, 0D)
                };
                aboveText.Bind(Visual.IsVisibleProperty, new Binding("IsLast"));
                limitPanel.Children.Add(aboveText);

                var untilText = new TextBlock
                {
                    Classes = { "muted", "small" },
                    VerticalAlignment = VerticalAlignment.Center,
                    Text = "km'ye kadar"
                };
                Grid.SetColumn(untilText, 1);
                // This label is hidden on the last row along with the limit box, since "km'ye
                // kadar" makes no sense for an open-ended tier.
                untilText.Bind(Visual.IsVisibleProperty, new Binding("IsNotLast"));
                grid.Children.Add(untilText);

                var priceBox = new TextBox
                {
                    Classes = { "field" },
                    Height = 32D,
                    MinHeight = 0D,
                    Padding = new Thickness(12D, 0D, 12D, 0D),
                    FontSize = 13D
                };
                Grid.SetColumn(priceBox, 2);
                priceBox.Bind(TextBox.TextProperty, new Binding("PriceText"));
                priceBox.Watermark = "Ücret (₺)";
                grid.Children.Add(priceBox);

                var removeButton = new Button
                {
                    Classes = { "iconbtn", "danger" },
                    Width = 30D,
                    Height = 30D,
                    MinHeight = 0D,
                    MinWidth = 0D,
                    Padding = new Thickness(0D, 0D, 0D, 0D)
                };
                Grid.SetColumn(removeButton, 3);
                // The remove button binds to the row's own command, so each row removes itself.
                // The last row shows the button too.
                removeButton.Bind(Button.CommandProperty, new Binding("RemoveCommand"));

                var trashIcon = new Path
                {
                    Classes = { "icon" }
                };
                // A dynamic resource lets the icon geometry follow resource or theme changes at
                // runtime.
                trashIcon.Bind(Path.DataProperty, new DynamicResourceExtension("IconTrash"));
                trashIcon.Width = 14D;
                trashIcon.Height = 14D;
                removeButton.Content = trashIcon;
                grid.Children.Add(removeButton);

                return grid;
            }
        }
    }
}
