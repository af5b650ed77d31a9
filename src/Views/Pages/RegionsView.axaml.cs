using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using CompiledAvaloniaXaml;
using ObreNia.Desktop.Models.Operations;
using ObreNia.Desktop.ViewModels.Pages;
namespace ObreNia.Desktop.Views.Pages;
public partial class RegionsView : UserControl
{
    private partial class RegionsViewXamlBuilder
    {
        /// <summary>
        /// Builds one region row; every item binding resolves against the row's DataContext.
        /// </summary>
        public static object BuildVisualTree(IServiceProvider serviceProvider)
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
            titleText.Bind(TextBlock.TextProperty, ItemBinding(XamlIlHelpers.gnr()));
            titlePanel.Children.Add(titleText);

            var subtitleText = new TextBlock();
            subtitleText.Classes.Add("muted");
            subtitleText.Classes.Add("small");
            subtitleText.Bind(TextBlock.TextProperty, ItemBinding(XamlIlHelpers.gnt()));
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
            detailText.Bind(TextBlock.TextProperty, ItemBinding(XamlIlHelpers.gnv()));
            detailPanel.Children.Add(detailText);

            var noteText = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap
            };
            noteText.Classes.Add("muted");
            noteText.Classes.Add("small");
            noteText.Bind(TextBlock.TextProperty, ItemBinding(XamlIlHelpers.gnx()));
            // When this flag is false the note takes no space, leaving only the detail line.
            noteText.Bind(Visual.IsVisibleProperty, ItemBinding(XamlIlHelpers.gnz()));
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
            badge.BindClass("success", ItemBinding(XamlIlHelpers.gob()), null);
            badge.BindClass("danger", ItemBinding(XamlIlHelpers.god()), null);
            grid.Children.Add(badge);

            var badgeText = new TextBlock();
            badgeText.Bind(TextBlock.TextProperty, ItemBinding(XamlIlHelpers.gof()));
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

            var selectNeighborhoodsButton = CreateActionButton(XamlIlHelpers.goh());
            selectNeighborhoodsButton.Content = "Mahalleleri Seç";
            actionPanel.Children.Add(selectNeighborhoodsButton);

            var toggleButton = CreateActionButton(XamlIlHelpers.goj());
            toggleButton.Bind(ContentControl.ContentProperty, ItemBinding(XamlIlHelpers.gol()));
            actionPanel.Children.Add(toggleButton);

            var removeButton = CreateActionButton(XamlIlHelpers.gon());
            removeButton.Content = "Çıkar";
            actionPanel.Children.Add(removeButton);

            return row;
        }

        private static Button CreateActionButton(IPropertyInfo commandProperty)
        {
            var button = new Button();
            button.Classes.Add("soft");
            button.Classes.Add("compact");
            button.Bind(Button.CommandProperty, CommandBinding(commandProperty));
            // A path-less binding targets the row's DataContext, so each command receives the
            // region item whose button was clicked.
            button.Bind(Button.CommandParameterProperty, new CompiledBindingExtension());
            return button;
        }

        private static CompiledBindingExtension ItemBinding(IPropertyInfo property)
        {
            // The INPC accessor lets the bound text and flags follow PropertyChanged raised by the
            // row item.
            return new CompiledBindingExtension(
                new CompiledBindingPathBuilder(1)
                    .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
        }

        private static CompiledBindingExtension CommandBinding(IPropertyInfo commandProperty)
        {
            // Commands are read from the nearest UserControl ancestor's DataContext cast to
            // RegionsViewModel, not from the row item, so the row's own DataContext never has to
            // expose them.
            return new CompiledBindingExtension(
                new CompiledBindingPathBuilder(1)
                    .Ancestor(typeof(UserControl), 0)
                    .Property((IPropertyInfo)StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                    .TypeCast<RegionsViewModel>()
                    .Property(commandProperty, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
        }
    }
}
