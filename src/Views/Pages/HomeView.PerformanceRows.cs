/*
 * Builds, in code, the row template for the home page's store and courier performance lists. Both
 * public builders return the same layout from one private method. Each row binds its three texts
 * and its progress bar to PerfItem property names. The values therefore come from whatever data
 * context the row receives at runtime.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.ViewModels.Pages;

namespace ObreNia.Desktop.Views.Pages;

public partial class HomeView : UserControl
{
    private class HomeViewBuilders
    {
        /// <summary>
        /// Store and courier rows share one layout, so any change to BuildPerformanceRow alters
        /// both lists.
        /// </summary>
        public static Control BuildStoreRow() => BuildPerformanceRow();

        public static Control BuildCourierRow() => BuildPerformanceRow();

        /// <summary>
        /// One compact two-line row: bold title, supporting line and percentage on top,
        /// full-width progress bar underneath.
        /// </summary>
        private static Control BuildPerformanceRow()
        {
            var title = new TextBlock
            {
                FontWeight = Avalonia.Media.FontWeight.SemiBold,
                FontSize = 12.5,
                TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis,
            };
            // The nameof check ties the binding path to PerfItem, but the path is resolved against
            // the row's inherited data context.
            title.Bind(TextBlock.TextProperty, new Avalonia.Data.Binding(nameof(PerfItem.Name)));

            var meta = new TextBlock { Classes = { "muted", "small" } };
            Grid.SetColumn(meta, 1);
            meta.Bind(TextBlock.TextProperty, new Avalonia.Data.Binding(nameof(PerfItem.PrimaryText)));

            var percent = new TextBlock { FontSize = 12, FontWeight = Avalonia.Media.FontWeight.SemiBold };
            Grid.SetColumn(percent, 2);
            percent.Bind(TextBlock.TextProperty, new Avalonia.Data.Binding(nameof(PerfItem.SecondaryText)));

            // With a 0–1 range, Fraction must be a ratio: 0.75 fills three quarters of the bar.
            var bar = new ProgressBar { Classes = { "bar" }, Minimum = 0, Maximum = 1 };
            bar.Bind(ProgressBar.ValueProperty, new Avalonia.Data.Binding(nameof(PerfItem.Fraction)));

            return new StackPanel
            {
                Spacing = 4,
                Margin = new Avalonia.Thickness(0, 0, 0, 10),
                Children =
                {
                    new Grid
                    {
                        // The star column gives the title the leftover width, so a long name is
                        // trimmed with an ellipsis while meta and percent keep their full natural
                        // width.
                        ColumnDefinitions =
                        {
                            new ColumnDefinition(GridLength.Star),
                            new ColumnDefinition(GridLength.Auto),
                            new ColumnDefinition(GridLength.Auto),
                        },
                        ColumnSpacing = 10,
                        Children = { title, meta, percent },
                    },
                    bar,
                },
            };
        }
    }
}
