using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using ObreNia.Desktop.ViewModels.Pages;
namespace ObreNia.Desktop.Views.Pages;
public partial class RegionsView : UserControl
{
    private static Control BuildRegionRow(DistrictRowViewModel row) => RegionsViewXamlBuilder.CreateRegionRow();

    private partial class RegionsViewXamlBuilder
    {
        /// <summary>
        /// Builds one region row; every item binding resolves against the row's DataContext.
        /// </summary>
        public static Control CreateRegionRow()
        {
            var row = new Border();
            row.Classes.Add("row");

            // With a 1000 px row, the Auto column takes the 370 px action panel and three 12 px
            // gaps take 36 px, leaving 594 px. At 132 px per star that gives 184.8, 237.6 and
            // 171.6 px, before any padding from the "row" style.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1.4, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1.8, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1.3, GridUnitType.Star)),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 12
            };
            row.Child = grid;

            // Name and subtitle
            var titlePanel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 1
            };
            grid.Children.Add(titlePanel);

            var titleText = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                FontSize = 15
            };
            titleText.Bind(TextBlock.TextProperty, ItemBinding("District"));
            titlePanel.Children.Add(titleText);

            var subtitleText = new TextBlock();
            subtitleText.Classes.Add("muted");
            subtitleText.Classes.Add("small");
            subtitleText.Bind(TextBlock.TextProperty, ItemBinding("Province"));
            titlePanel.Children.Add(subtitleText);

            // Details and optional note
            var detailPanel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 2
            };
            Grid.SetColumn(detailPanel, 1);
            grid.Children.Add(detailPanel);

            var detailText = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                FontSize = 13
            };
            detailText.Bind(TextBlock.TextProperty, ItemBinding("ScopeText"));
            detailPanel.Children.Add(detailText);

            var noteText = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap
            };
            noteText.Classes.Add("muted");
            noteText.Classes.Add("small");
            noteText.Bind(TextBlock.TextProperty, ItemBinding("ScopeHint"));
            // When this flag is false the note takes no space, leaving only the detail line.
            noteText.Bind(Visual.IsVisibleProperty, ItemBinding("HasScopeHint"));
            detailPanel.Children.Add(noteText);

            // Status badge
            var badge = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(badge, 2);
            badge.Classes.Add("badge");
            // Each class is applied only while its bound value is true; with both false the badge
            // keeps only the base "badge" style.
            badge.BindClass("success", ItemBinding("IsOpen"), null);
            badge.BindClass("danger", ItemBinding("IsClosed"), null);
            grid.Children.Add(badge);

            var badgeText = new TextBlock();
            badgeText.Bind(TextBlock.TextProperty, ItemBinding("PoolText"));
            badge.Child = badgeText;

            // Actions
            var actionPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                VerticalAlignment = VerticalAlignment.Center,
                Width = 370,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            Grid.SetColumn(actionPanel, 3);
            grid.Children.Add(actionPanel);

            var selectNeighborhoodsButton = CreateActionButton("SelectNeighborhoodsCommand");
            selectNeighborhoodsButton.Content = "Mahalleleri Seç";
            actionPanel.Children.Add(selectNeighborhoodsButton);

            var toggleIntakeButton = CreateActionButton("ToggleIntakeCommand");
            toggleIntakeButton.Bind(ContentControl.ContentProperty, ItemBinding("IntakeActionText"));
            actionPanel.Children.Add(toggleIntakeButton);

            var removeButton = CreateActionButton("RemoveCommand");
            removeButton.Content = "Çıkar";
            actionPanel.Children.Add(removeButton);

            return row;
        }

        private static Button CreateActionButton(string commandProperty)
        {
            var button = new Button();
            button.Classes.Add("soft");
            button.Classes.Add("compact");
            button.Bind(Button.CommandProperty, CommandBinding(commandProperty));
            // A path-less binding targets the row's DataContext, so each command receives the
            // region item whose button was clicked.
            button.Bind(Button.CommandParameterProperty, new Binding());
            return button;
        }

        private static Binding CommandBinding(string commandProperty)
        {
            // Commands are read from the nearest UserControl ancestor's DataContext (the page's
            // RegionsViewModel), not from the row item, so the row's own DataContext never has to
            // expose them.
            return new Binding("DataContext." + commandProperty)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
            };
        }
    }
}
