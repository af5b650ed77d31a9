/*
 * Builds one toast notification card in code, binding every part to properties of whatever
 * DataContext the card receives. A three-column grid holds a colour bar for the toast kind on the
 * left, the title, message and an optional action in the middle, and a close button on the right.
 * The colour comes from four stacked bars, each shown only when its own boolean flag is true.
 * Brushes and the close icon are looked up as resources, so they resolve from the tree the card is
 * attached to.
 */
using System;
using System.IO;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using Mapsui;
using Mapsui.Styles;
using Mapsui.UI.Avalonia;
using Mapsui.Layers;
using NetTopologySuite.Geometries;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.ViewModels;

namespace ObreNia.Desktop.Views;

public partial class ShellView : UserControl
{
    private class ShellViewBuilder
    {
        public static Control BuildToastCard()
        {
            var card = new Border { Margin = new Thickness(0, 0, 0, 10) };
            card.Classes.Add("toast");

            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
            card.Child = grid;

            // The host sizes the kind bar and keeps a 12-unit gap before the text column.
            var barHost = new Border { Margin = new Thickness(0, 0, 12, 0) };
            barHost.Classes.Add("toastbar");
            var barPanel = new Panel();
            barHost.Child = barPanel;
            // The four bars overlap in one Panel. If several flags were true at once, all would
            // show, and the last one added would be drawn on top.
            barPanel.Children.Add(CreateKindBar("Idle", "IsSuccess"));
            barPanel.Children.Add(CreateKindBar("DangerSolid", "IsError"));
            barPanel.Children.Add(CreateKindBar("Busy", "IsWarning"));
            barPanel.Children.Add(CreateKindBar("Info", "IsInfo"));
            grid.Children.Add(barHost);

            var textStack = new StackPanel { Spacing = 3 };
            Grid.SetColumn(textStack, 1);

            var title = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 14,
                TextWrapping = TextWrapping.Wrap
            };
            title.Bind(TextBlock.TextProperty, new Binding("Title"));
            textStack.Children.Add(title);

            var message = new TextBlock { FontSize = 12.5, TextWrapping = TextWrapping.Wrap };
            message.Classes.Add("muted");
            message.Bind(TextBlock.TextProperty, new Binding("Message"));
            // Hiding the message when HasMessage is false keeps an empty line from taking up the
            // stack's 3-unit spacing.
            message.Bind(Visual.IsVisibleProperty, new Binding("HasMessage"));
            textStack.Children.Add(message);

            var action = new Button
            {
                MinHeight = 32,
                Padding = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            action.Classes.Add("ghost");
            action.Bind(Visual.IsVisibleProperty, new Binding("HasAction"));
            // The same Button serves whatever action the toast carries, so its command, label and
            // visibility all come from the DataContext.
            action.Bind(Button.CommandProperty, new Binding("RunActionCommand"));
            action.Bind(ContentControl.ContentProperty, new Binding("ActionText"));
            textStack.Children.Add(action);
            grid.Children.Add(textStack);

            var close = new Button
            {
                VerticalAlignment = VerticalAlignment.Top,
                Width = 28,
                Height = 28
            };
            Grid.SetColumn(close, 2);
            close.Classes.Add("iconbtn");
            close.Bind(Button.CommandProperty, new Binding("CloseCommand"));

            var closeIcon = new Avalonia.Controls.Shapes.Path { Width = 13, Height = 13 };
            closeIcon.Classes.Add("icon");
            // A resource observable, rather than a one-off lookup, lets the icon geometry follow
            // later resource changes.
            closeIcon.Bind(Avalonia.Controls.Shapes.Path.DataProperty, closeIcon.GetResourceObservable("IconClose"));
            close.Content = closeIcon;
            grid.Children.Add(close);

            return card;
        }

        /// <summary>
        /// Makes one bar whose background is the brush resource named by brushKey and whose
        /// visibility is bound to visibilityPath on the card's DataContext.
        /// </summary>
        private static Border CreateKindBar(string brushKey, string visibilityPath)
        {
            var bar = new Border();
            bar.Classes.Add("toastbar");
            bar.Bind(Border.BackgroundProperty, bar.GetResourceObservable(brushKey));
            bar.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
            return bar;
        }
    }
}
