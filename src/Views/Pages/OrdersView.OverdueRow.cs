/*
 * Builds, in code, the Avalonia visual tree for one row of the overdue-orders card. A static
 * builder creates a Border that holds a seven-column Grid, then fills columns 0 to 6 in turn:
 * selection box, order identity, status badge, delivery details, courier, courier location and
 * action buttons. Every changing value comes from a binding against the row's DataContext, which
 * the caller must supply. Colours and sizes come from style classes and dynamic theme resources.
 * Paired visibility flags swap alternative content inside the same cell without rebuilding the
 * tree.
 */
namespace ObreNia.Desktop.Views.Pages
{
    using System;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Documents;
    using Avalonia.Controls.Primitives;
    using Avalonia.Data;
    using Avalonia.Data.Converters;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Media;

    public partial class OrdersView : 
        global::Avalonia.Controls.UserControl
    {
        /// <summary>A row of the overdue card; the row's own view model is its DataContext.</summary>
        private static Control CreateOverdueRow(ViewModels.Common.OverdueRowViewModel row) =>
            DataTemplateClosure.BuildOverdueRow();

        private partial class DataTemplateClosure
        {
            /// <summary>
            /// Builds the visual tree for one overdue-order row. Every binding resolves against the
            /// row's DataContext, and nothing here sets it.
            /// </summary>
            public static Control BuildOverdueRow()
            {
                // The Border is the root that gets returned, and its "row" class lets style
                // selectors give every overdue row the same frame. It sets no DataContext itself,
                // so the bindings below resolve against whatever DataContext is set on it or
                // inherited from an ancestor.
                var row = new Border();
                row.Classes.Add("row");

                // The four star columns split what is left in the ratio 1.6:1.8:1.5:1.7 (6.6 in
                // all). With 660 px left they get 160, 180, 150 and 170 px. That space comes after
                // the 26 px and 118 px columns (the latter holds "Kurye Havuzunda"), the Auto column
                // and six 12 px gaps (72 px).
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions
                    {
                        new ColumnDefinition(new GridLength(26, GridUnitType.Pixel)),
                        new ColumnDefinition(new GridLength(1.6, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(118, GridUnitType.Pixel)),
                        new ColumnDefinition(new GridLength(1.8, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(1.5, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(1.7, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
                    },
                    ColumnSpacing = 12
                };
                // A Border holds only one child, so all seven cells are placed in this grid rather
                // than directly in the row.
                row.Child = grid;

                // Selection
                var selection = new CheckBox
                {
                    [!ToggleButton.IsCheckedProperty] = new Binding("IsSelected"),
                    VerticalAlignment = VerticalAlignment.Center,
                    MinWidth = 0
                };
                // With no Grid.SetColumn call the checkbox stays in the default column 0, the 26
                // px one. MinWidth 0 lets it fit that narrow width. ToggleButton.IsChecked binds
                // two-way by default, so ticking the box writes IsSelected back to the row's view
                // model.
                grid.Children.Add(selection);

                // Avatar, order number, store and customer; the texts fill the rest of the column,
                // so they are trimmed there instead of running under the status badge.
                var orderPanel = new DockPanel
                {
                    HorizontalSpacing = 10,
                    VerticalAlignment = VerticalAlignment.Center
                };
                // Column 1 is the 1.6-star column, the narrowest of the star columns.
                Grid.SetColumn(orderPanel, 1);
                grid.Children.Add(orderPanel);

                // DockPanel docks children to the left unless told otherwise. The avatar therefore
                // sits at the left edge, and orderTexts, added last, takes the remaining width.
                var avatar = new Border
                {
                    Width = 30,
                    Height = 30,
                    CornerRadius = new CornerRadius(9, 9, 9, 9),
                    [!Border.BackgroundProperty] = new DynamicResourceExtension("BrandSoft"),
                    Child = new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("RestaurantInitial"),
                        FontWeight = FontWeight.Bold,
                        FontSize = 12,
                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("BrandText"),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                };
                // The avatar has a fixed 30 × 30 size with 9 px corners. Its brushes are looked up
                // as dynamic resources, so they follow theme changes while the row is alive.
                orderPanel.Children.Add(avatar);

                var orderTexts = new StackPanel { Spacing = 1 };
                // Because this panel fills the leftover width, its children get a bounded width,
                // and that bound is what lets the TextTrimming below take effect.
                orderPanel.Children.Add(orderTexts);

                // Order.OrderNumber is a nested path: it reads OrderNumber from the Order property
                // of the DataContext.
                orderTexts.Children.Add(new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("Order.OrderNumber"),
                    FontWeight = FontWeight.SemiBold,
                    FontSize = 13,
                    TextTrimming = TextTrimming.CharacterEllipsis
                });

                var storeAndCustomer = new TextBlock
                {
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                // Three runs make one line. For a restaurant "A" and a customer "B" the text reads
                // "A · B". Keeping them in one TextBlock lets the whole line be trimmed with a
                // single ellipsis.
                storeAndCustomer.Inlines!.Add(new Run { [!Run.TextProperty] = new Binding("Order.RestaurantName") });
                storeAndCustomer.Inlines.Add(new Run(" · "));
                storeAndCustomer.Inlines.Add(new Run { [!Run.TextProperty] = new Binding("Order.CustomerName") });
                // Its colour and size come from the "muted" and "small" style classes, not from
                // local values.
                storeAndCustomer.Classes.Add("muted");
                storeAndCustomer.Classes.Add("small");
                orderTexts.Children.Add(storeAndCustomer);

                // Status
                var statusBadge = new Border
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Child = new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("StatusText")
                    }
                };
                // The badge goes in the fixed 118 px column. Left alignment sizes the badge to its
                // text instead of stretching it across the column.
                Grid.SetColumn(statusBadge, 2);
                statusBadge.Classes.Add("badge");
                // The "badge" class gives the badge its shape and "danger" its colour, and the
                // same pairing is reused further down.
                statusBadge.Classes.Add("danger");
                grid.Children.Add(statusBadge);

                // Address and time over the limit
                var deliveryPanel = new StackPanel
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    Spacing = 1
                };
                // Column 3, the 1.8-star column and the widest share of the star space, holds the
                // address, the overdue duration and two optional badges.
                Grid.SetColumn(deliveryPanel, 3);
                grid.Children.Add(deliveryPanel);

                deliveryPanel.Children.Add(new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("Order.DeliveryAddressText"),
                    FontSize = 12.5,
                    TextTrimming = TextTrimming.CharacterEllipsis
                });

                // DurationText shows how far the order is over its limit, styled like the store
                // and customer line.
                var durationText = new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("DurationText")
                };
                durationText.Classes.Add("muted");
                durationText.Classes.Add("small");
                deliveryPanel.Children.Add(durationText);

                // The badge is shown only while AwaitingCredit is true. A hidden child takes no
                // space in the StackPanel, so no gap is left when it is off.
                var creditBadge = new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    [!Visual.IsVisibleProperty] = new Binding("AwaitingCredit"),
                    Child = new TextBlock { Text = "Kontör bekliyor" }
                };
                creditBadge.Classes.Add("badge");
                creditBadge.Classes.Add("danger");
                deliveryPanel.Children.Add(creditBadge);

                // The multi-order badge of the order list's row. The group label also goes into the
                // tooltip, because the inline copy is dimmed and can be crowded out by the column width.
                var groupBadge = new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    [!Visual.IsVisibleProperty] = new Binding("AsRow.HasGroupBadge"),
                    [!ToolTip.TipProperty] = new Binding("AsRow.GroupLabel"),
                    Child = new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 5,
                        Children =
                        {
                            new TextBlock
                            {
                                // The count text and the dimmed label sit side by side with 5 px
                                // between them.
                                [!TextBlock.TextProperty] = new Binding("AsRow.GroupBadgeText")
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("AsRow.GroupLabel"),
                                Opacity = 0.7
                            }
                        }
                    }
                };
                // The "info" class sets this badge apart from the danger badges in the same
                // column.
                groupBadge.Classes.Add("badge");
                groupBadge.Classes.Add("info");
                deliveryPanel.Children.Add(groupBadge);

                // Courier
                var courierPanel = new StackPanel
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    Spacing = 1
                };
                // Column 4 is the 1.5-star column.
                Grid.SetColumn(courierPanel, 4);
                grid.Children.Add(courierPanel);

                // Name and phone follow HasCourier, the missing-courier badge NoCourier, its
                // opposite, so exactly one of the two parts shows.
                courierPanel.Children.Add(new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("CourierName"),
                    FontWeight = FontWeight.SemiBold,
                    FontSize = 13,
                    [!Visual.IsVisibleProperty] = new Binding("HasCourier")
                });

                // The phone shares the HasCourier condition with the name, so the two always
                // appear or disappear together.
                var courierPhone = new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("CourierPhone"),
                    [!Visual.IsVisibleProperty] = new Binding("HasCourier")
                };
                courierPhone.Classes.Add("muted");
                courierPhone.Classes.Add("small");
                courierPanel.Children.Add(courierPhone);

                // The "warning" class styles this badge differently from the red "danger" badges
                // used for status and credit.
                var noCourierBadge = new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    [!Visual.IsVisibleProperty] = new Binding("NoCourier"),
                    Child = new TextBlock { Text = "Kurye atanmadı" }
                };
                noCourierBadge.Classes.Add("badge");
                noCourierBadge.Classes.Add("warning");
                courierPanel.Children.Add(noCourierBadge);

                // Courier location and its age
                var locationPanel = new StackPanel
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    Spacing = 1,
                    [!Visual.IsVisibleProperty] = new Binding("HasCourier")
                };
                // The whole panel is hidden when HasCourier is false, so the location text and
                // both age lines vanish together. Column 5 still keeps its star share of the
                // width, so the other columns do not shift.
                Grid.SetColumn(locationPanel, 5);
                grid.Children.Add(locationPanel);

                locationPanel.Children.Add(new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("LocationText"),
                    FontSize = 12.5,
                    TextTrimming = TextTrimming.CharacterEllipsis
                });

                // This and the next TextBlock share LocationAge and use opposite LocationStale
                // conditions, so exactly one shows: muted when fresh, danger-coloured when stale.
                var freshLocationAge = new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("LocationAge"),
                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("Muted"),
                    [!Visual.IsVisibleProperty] = new Binding("LocationStale") { Converter = BoolConverters.Not }
                };
                // Only the "small" class is added here, because the colour comes from the Muted
                // resource on the line above.
                freshLocationAge.Classes.Add("small");
                locationPanel.Children.Add(freshLocationAge);

                var staleLocationAge = new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("LocationAge"),
                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("Danger"),
                    [!Visual.IsVisibleProperty] = new Binding("LocationStale")
                };
                // This line mirrors freshLocationAge, but its brush comes from the Danger
                // resource.
                staleLocationAge.Classes.Add("small");
                locationPanel.Children.Add(staleLocationAge);

                // Actions
                var actionsPanel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 6,
                    VerticalAlignment = VerticalAlignment.Center
                };
                // Column 6 is the Auto column, so its width is the visible buttons plus the 6 px
                // spacing. That width is taken before the star columns share what is left.
                Grid.SetColumn(actionsPanel, 6);
                grid.Children.Add(actionsPanel);

                // The button appears only when a courier is present. Without one, the Auto column
                // shrinks to the assign button alone, and the star columns gain that width.
                var deliveredButton = new Button
                {
                    [!Button.CommandProperty] = new Binding("DeliverCommand"),
                    [!Visual.IsVisibleProperty] = new Binding("HasCourier"),
                    Content = "Teslim Edildi"
                };
                deliveredButton.Classes.Add("chip");
                actionsPanel.Children.Add(deliveredButton);

                // This button has no visibility binding, so it shows in every row. Its label comes
                // from AssignText, so the same button can read differently from row to row.
                var assignButton = new Button
                {
                    [!Button.CommandProperty] = new Binding("AssignCommand"),
                    [!ContentControl.ContentProperty] = new Binding("AssignText")
                };
                assignButton.Classes.Add("chip");
                actionsPanel.Children.Add(assignButton);

                // The caller receives the root Border and is responsible for the DataContext that
                // all the bindings above read from.
                return row;
            }
        }
    }
}
