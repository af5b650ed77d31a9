/*
 * Builds, in code, the visual tree for a single import-history row and returns it as an untyped
 * object. The row is a Border with the "row" class. It holds a seven-column Grid whose children
 * bind by path to the row's inherited DataContext: when the import ran, the file, its format,
 * status and credit badges, the row count and the duration. The one exception is the details
 * button, which takes its command from the nearest ancestor UserControl's DataContext and passes
 * the row's own item as the parameter.
 */
namespace ObreNia.Desktop.Views.Pages
{
    using System;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Shapes;
    using Avalonia.Data;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Media;

    public partial class HomeView : UserControl
    {
        private partial class ImportRowBuilder
        {
            /// <summary>
            /// Each call creates a fresh, unshared control tree. None of the bindings set a Source,
            /// so they resolve only after the row is placed where it inherits a DataContext.
            /// </summary>
            public static object BuildImportRow(IServiceProvider serviceProvider)
            {
                var row = new Border();
                row.Classes.Add("row");

                // Columns 0, 3, 4 and 5 have fixed widths, and column 6 sizes to the button. The
                // two star columns split what remains in a 1.4 to 2 ratio, so 340 px left over
                // gives 140 px and 200 px. The six 12 px gaps take 72 px before that split.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions
                    {
                        new ColumnDefinition(new GridLength(92, GridUnitType.Pixel)),
                        new ColumnDefinition(new GridLength(1.4, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(2, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(120, GridUnitType.Pixel)),
                        new ColumnDefinition(new GridLength(110, GridUnitType.Pixel)),
                        new ColumnDefinition(new GridLength(120, GridUnitType.Pixel)),
                        new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                    },
                    ColumnSpacing = 12
                };
                row.Child = grid;

                // Column 0: date and time
                var whenPanel = new StackPanel { Spacing = 1 };
                // No Grid.SetColumn call is made here, so the panel stays in the default column 0.
                grid.Children.Add(whenPanel);

                var dateText = new TextBlock { FontWeight = FontWeight.SemiBold, FontSize = 13 };
                dateText.Bind(TextBlock.TextProperty, new Binding("DateDisplay"));
                whenPanel.Children.Add(dateText);

                var timeText = new TextBlock();
                timeText.Classes.Add("muted");
                timeText.Classes.Add("small");
                timeText.Bind(TextBlock.TextProperty, new Binding("TimeDisplay"));
                whenPanel.Children.Add(timeText);

                // Column 1: file
                var filePanel = new StackPanel { Spacing = 1 };
                Grid.SetColumn(filePanel, 1);
                grid.Children.Add(filePanel);

                // Ellipsis trimming matters because this text sits in a star column, which narrows
                // as the window shrinks instead of pushing the other columns out.
                var fileNameText = new TextBlock
                {
                    FontWeight = FontWeight.SemiBold,
                    FontSize = 13,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                // The dotted path reads FileName from the item's File object. The text tracks that
                // object rather than a value on the row item itself.
                fileNameText.Bind(TextBlock.TextProperty, new Binding("File.FileName"));
                filePanel.Children.Add(fileNameText);

                var fileSubtitleText = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
                fileSubtitleText.Classes.Add("muted");
                fileSubtitleText.Classes.Add("small");
                fileSubtitleText.Bind(TextBlock.TextProperty, new Binding("File.Subtitle"));
                filePanel.Children.Add(fileSubtitleText);

                // Column 2: format details
                var formatPanel = new StackPanel { Spacing = 1 };
                Grid.SetColumn(formatPanel, 2);
                grid.Children.Add(formatPanel);

                var formatText = new TextBlock
                {
                    FontSize = 12.5,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                formatText.Bind(TextBlock.TextProperty, new Binding("File.FormatName"));
                formatPanel.Children.Add(formatText);

                // This text mirrors the file subtitle's muted, small styling, so each star column
                // shows a primary line over a secondary one.
                var formatDetailText = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
                formatDetailText.Classes.Add("muted");
                formatDetailText.Classes.Add("small");
                formatDetailText.Bind(TextBlock.TextProperty, new Binding("File.FormatDetail"));
                formatPanel.Children.Add(formatDetailText);

                // Column 3: status badges
                var badgePanel = new StackPanel
                {
                    Spacing = 3,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                Grid.SetColumn(badgePanel, 3);
                grid.Children.Add(badgePanel);

                var statusBadge = new Border();
                statusBadge.Classes.Add("badge");
                // Each of the four classes is toggled on its own boolean. Nothing here makes them
                // exclusive, so if several flags are true the badge carries several classes and
                // the styles decide which one wins.
                statusBadge.BindClass("success", new Binding("IsSuccess"), null!);
                statusBadge.BindClass("danger", new Binding("IsDanger"), null!);
                statusBadge.BindClass("warning", new Binding("IsWarning"), null!);
                statusBadge.BindClass("info", new Binding("IsInfo"), null!);
                statusBadge.HorizontalAlignment = HorizontalAlignment.Left;
                var statusText = new TextBlock();
                statusText.Bind(TextBlock.TextProperty, new Binding("StatusText"));
                statusBadge.Child = statusText;
                badgePanel.Children.Add(statusBadge);

                var awaitingCreditBadge = new Border { HorizontalAlignment = HorizontalAlignment.Left };
                awaitingCreditBadge.Classes.Add("badge");
                awaitingCreditBadge.Classes.Add("danger");
                // This badge always carries the "danger" class. Only its visibility follows the
                // IsAwaitingCredit flag, and its label is fixed text.
                awaitingCreditBadge.Bind(Visual.IsVisibleProperty, new Binding("IsAwaitingCredit"));
                awaitingCreditBadge.Child = new TextBlock { Text = "Kontör bekliyor" };
                badgePanel.Children.Add(awaitingCreditBadge);

                var creditBadge = new Border { HorizontalAlignment = HorizontalAlignment.Left };
                creditBadge.Classes.Add("badge");
                creditBadge.Classes.Add("info");
                creditBadge.Bind(Visual.IsVisibleProperty, new Binding("HasCreditInfo"));
                // CreditTooltip is bound twice: once as the hover tip and once as the faded inline
                // text below. The same value therefore appears in the badge and again on hover.
                creditBadge.Bind(ToolTip.TipProperty, new Binding("CreditTooltip"));
                badgePanel.Children.Add(creditBadge);

                var creditPanel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 5
                };
                creditBadge.Child = creditPanel;

                var creditText = new TextBlock();
                creditText.Bind(TextBlock.TextProperty, new Binding("CreditDisplay"));
                creditPanel.Children.Add(creditText);

                var creditTooltipText = new TextBlock { Opacity = 0.7 };
                creditTooltipText.Bind(TextBlock.TextProperty, new Binding("CreditTooltip"));
                creditPanel.Children.Add(creditTooltipText);

                // Column 4
                var countText = new TextBlock
                {
                    FontWeight = FontWeight.SemiBold,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(countText, 4);
                // RowCount is bound straight to Text. Any non-string value is converted by the
                // binding, with no format applied here.
                countText.Bind(TextBlock.TextProperty, new Binding("RowCount"));
                grid.Children.Add(countText);

                // Column 5
                var durationText = new TextBlock
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    FontSize = 13
                };
                Grid.SetColumn(durationText, 5);
                durationText.Bind(TextBlock.TextProperty, new Binding("DurationDisplay"));
                grid.Children.Add(durationText);

                // Column 6: details button
                var detailsButton = new Button();
                Grid.SetColumn(detailsButton, 6);
                detailsButton.Classes.Add("iconbtn");
                ToolTip.SetTip(detailsButton, "Detaylar");
                // FindAncestor walks up the tree to the first UserControl it meets. The command
                // comes from that control's view model, not from the row item, so every row shares
                // one command.
                detailsButton.Bind(Button.CommandProperty, new Binding("DataContext.ShowDetailsCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(UserControl)
                    }
                });
                // A path-less Binding targets the DataContext itself, which hands the clicked
                // row's item to ShowDetailsCommand.
                detailsButton.Bind(Button.CommandParameterProperty, new Binding());
                grid.Children.Add(detailsButton);

                var eyeIcon = new Path();
                eyeIcon.Classes.Add("icon");
                // The icon geometry is looked up by resource key through the tree. Being dynamic,
                // it updates if the resource is replaced.
                eyeIcon.Bind(Path.DataProperty, new DynamicResourceExtension("IconEye"));
                detailsButton.Content = eyeIcon;

                // The caller receives the Border, which already contains every control built
                // above.
                return row;
            }
        }
    }
}
