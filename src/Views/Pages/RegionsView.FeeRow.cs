/*
 * Builds, in code, one row of the district fee list: a bordered five-column grid with the district
 * and province, a rule badge with an optional hint, two fee figures and two action buttons.
 * Display values bind to the row's own DataContext through ItemBinding. Button state and commands
 * bind to the DataContext of the nearest enclosing UserControl through ViewModelBinding. Each
 * button passes the row's DataContext as its command parameter, so the page-level command knows
 * which district it acts on.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using ObreNia.Desktop.ViewModels.Pages;

namespace ObreNia.Desktop.Views.Pages;

public partial class RegionsView : UserControl
{
    /// <summary>
    /// The returned control takes all its values from bindings, so they resolve against whatever
    /// DataContext the hosting list assigns to the row.
    /// </summary>
    private static Control BuildFeeRow(DistrictRowViewModel row) => RegionsViewXamlBuilder.CreateFeeRow();

    private partial class RegionsViewXamlBuilder
    {
        public static Control CreateFeeRow()
        {
            var row = new Border();
            row.Classes.Add("row");

            // The four star columns split the width left after the Auto column and four 12-pixel
            // gaps in the ratio 1.6 : 2 : 1.4 : 1.2. For example, 620 px of star space gives 160,
            // 200, 140 and 120 px.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1.6, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(2, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1.4, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1.2, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
                },
                ColumnSpacing = 12
            };
            row.Child = grid;

            // Column 0: name and secondary line
            var titlePanel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 1
            };
            // No column is set here, so the title panel sits in the default column 0.
            grid.Children.Add(titlePanel);

            var nameText = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                FontSize = 15
            };
            nameText.Bind(TextBlock.TextProperty, ItemBinding("District"));
            titlePanel.Children.Add(nameText);

            var subtitleText = new TextBlock();
            subtitleText.Classes.Add("muted");
            subtitleText.Classes.Add("small");
            subtitleText.Bind(TextBlock.TextProperty, ItemBinding("Province"));
            titlePanel.Children.Add(subtitleText);

            // Column 1: status badge and note
            var statusPanel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 3
            };
            Grid.SetColumn(statusPanel, 1);
            grid.Children.Add(statusPanel);

            var badge = new Border();
            badge.Classes.Add("badge");
            // The success and warning classes follow two separate boolean properties, so the
            // badge's look depends on which of HasRule and NoRule is true.
            badge.BindClass("success", ItemBinding("HasRule"), null);
            badge.BindClass("warning", ItemBinding("NoRule"), null);
            badge.HorizontalAlignment = HorizontalAlignment.Left;
            statusPanel.Children.Add(badge);

            var badgeText = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap
            };
            badgeText.Bind(TextBlock.TextProperty, ItemBinding("RuleText"));
            badge.Child = badgeText;

            var noteText = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap
            };
            noteText.Classes.Add("muted");
            noteText.Classes.Add("small");
            noteText.Bind(TextBlock.TextProperty, ItemBinding("RuleHint"));
            // When HasRuleHint is false the note is hidden and takes no space in the status panel.
            noteText.Bind(Visual.IsVisibleProperty, ItemBinding("HasRuleHint"));
            statusPanel.Children.Add(noteText);

            // Columns 2 and 3: figures
            var restaurantFeeText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 13
            };
            Grid.SetColumn(restaurantFeeText, 2);
            restaurantFeeText.Bind(TextBlock.TextProperty, ItemBinding("RestaurantFeeText"));
            grid.Children.Add(restaurantFeeText);

            var surchargeText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 13
            };
            Grid.SetColumn(surchargeText, 3);
            surchargeText.Bind(TextBlock.TextProperty, ItemBinding("SurchargeText"));
            grid.Children.Add(surchargeText);

            // Column 4: actions
            var actionsPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                VerticalAlignment = VerticalAlignment.Center,
                Width = 230,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            Grid.SetColumn(actionsPanel, 4);
            grid.Children.Add(actionsPanel);

            var editFeesButton = new Button();
            editFeesButton.Classes.Add("soft");
            editFeesButton.Classes.Add("compact");
            // Enabling is driven by a page-level flag rather than a per-row one.
            editFeesButton.Bind(InputElement.IsEnabledProperty, ViewModelBinding("CanEditDistrictPrices"));
            editFeesButton.Bind(Button.CommandProperty, ViewModelBinding("EditPricesCommand"));
            // An empty Binding passes the row's DataContext itself as the parameter to the page
            // command.
            editFeesButton.Bind(Button.CommandParameterProperty, new Binding());
            editFeesButton.Content = "Ücretleri Düzenle";
            actionsPanel.Children.Add(editFeesButton);

            var badWeatherButton = new Button();
            badWeatherButton.Classes.Add("iconbtn");
            ToolTip.SetTip(badWeatherButton, "Kötü hava ilavesi");
            badWeatherButton.Bind(Button.CommandProperty, ViewModelBinding("EditSurchargeCommand"));
            badWeatherButton.Bind(Button.CommandParameterProperty, new Binding());
            actionsPanel.Children.Add(badWeatherButton);

            var icon = new Avalonia.Controls.Shapes.Path();
            icon.Classes.Add("icon");
            // The icon geometry comes from a resource observable, which resolves once the icon is
            // in the tree and updates if the resource changes.
            icon.Bind(Avalonia.Controls.Shapes.Path.DataProperty, icon.GetResourceObservable("IconCloudRain"));
            badWeatherButton.Content = icon;

            return row;
        }

        /// <summary>
        /// The path is relative to the row's own DataContext.
        /// </summary>
        private static Binding ItemBinding(string property) => new(property);

        /// <summary>
        /// This walks up to the nearest UserControl ancestor and reads its DataContext, so commands
        /// come from the page view model and not from the row item. If the row sits inside another
        /// UserControl nested within the page, that closer control is the one found.
        /// </summary>
        private static Binding ViewModelBinding(string property) =>
            new("DataContext." + property)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
            };
    }
}
