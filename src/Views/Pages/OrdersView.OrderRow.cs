/*
 * Builds in code the visual tree for one order row, which CreateOrderRowTemplate hands to a
 * FuncDataTemplate so every row of the order lists gets a fresh copy. BuildOrderRow lays out an
 * eight-column grid: a selection checkbox, a clickable title with details, the store, status
 * badges, price, courier, creation time and an actions button with a flyout menu. No value is set
 * from the order directly. Every text, visibility and command is a binding resolved against the
 * row's data context, so the row follows the view model as it changes. BoundRun and
 * CreateMenuEntry are the two helpers that create bound inline runs and bound menu buttons.
 */
using System;

using Avalonia;

using Avalonia.Controls;

using Avalonia.Controls.Documents;

using Avalonia.Controls.Primitives;

using Avalonia.Controls.Shapes;
using Path = Avalonia.Controls.Shapes.Path;

using Avalonia.Controls.Templates;

using Avalonia.Data;

using Avalonia.Layout;

using Avalonia.Media;


namespace ObreNia.Desktop.Views.Pages;

public partial class OrdersView : UserControl
{
    /// <summary>The row of the three order lists, over an <see cref="ViewModels.Common.OrderRowViewModel"/>.</summary>
    private static IDataTemplate CreateOrderRowTemplate() =>
        new FuncDataTemplate<ViewModels.Common.OrderRowViewModel>((_, _) => DataTemplateClosure.BuildOrderRow());

    private partial class DataTemplateClosure
    {
        /// <summary>
        /// The template ignores its arguments and calls this for each row, so nothing here may be
        /// shared between rows: each call creates its own controls, bindings and flyout.
        /// </summary>
        public static Control BuildOrderRow()
        {
            // The Border is the root that gets returned, and its "row" class is the styling hook
            // for the whole row.
            var row = new Border();
            row.Classes.Add("row");

            // The first column is a fixed 26 px for the checkbox. Two star columns share the free
            // width 2.4:1.6, so with 500 px left the title gets 300 px and the store 200 px. The
            // seven gaps of 12 take 84 px.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("26,2.4*,1.6*,128,96,104,96,Auto"),
                ColumnSpacing = 12
            };
            row.Child = grid;

            // Selection checkbox, only on rows that can still get a courier (the new orders)
            var selectionBox = new CheckBox { VerticalAlignment = VerticalAlignment.Center, MinWidth = 0 };
            // IsChecked binds two-way by default, so ticking the box writes back to IsSelected.
            selectionBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected"));
            selectionBox.Bind(Visual.IsVisibleProperty, new Binding("CanAssign"));
            // No Grid.SetColumn call is made, so the checkbox sits in column 0. That column is a
            // fixed width, so hiding the box leaves the other columns where they are.
            grid.Children.Add(selectionBox);

            // Order number and details; a click on them opens the order's detail
            var titlePanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 1 };
            // Stretching the button makes the whole title column clickable, not just the text
            // width.
            var titleButton = new Button { Classes = { "plain" }, Content = titlePanel, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Left };
            titleButton.Bind(Button.CommandProperty, new Binding("DetailCommand"));
            Grid.SetColumn(titleButton, 1);
            grid.Children.Add(titleButton);

            var orderNumber = new TextBlock
            {
                FontSize = 13,
                FontWeight = FontWeight.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            orderNumber.Bind(TextBlock.TextProperty, new Binding("Order.OrderNumber"));
            titlePanel.Children.Add(orderNumber);

            // Both classes are added. Trimming applies to the combined line of runs, so a long
            // address can push the later parts out of view.
            var details = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
            details.Classes.Add("muted");
            details.Classes.Add("small");
            // The runs are joined with " · ": address, customer, marketplace.
            details.Inlines!.Add(BoundRun("Order.DeliveryAddressText"));
            details.Inlines.Add(new Run(" · "));
            details.Inlines.Add(BoundRun("Order.CustomerName"));
            details.Inlines.Add(new Run(" · "));
            details.Inlines.Add(BoundRun("ProviderText"));
            titlePanel.Children.Add(details);

            // Store
            var storePanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(storePanel, 2);
            grid.Children.Add(storePanel);

            var avatar = new Border { Width = 30, Height = 30, CornerRadius = new CornerRadius(9) };
            // Binding to the resource observable, not a fixed brush, lets the avatar colour follow
            // resource changes.
            avatar.Bind(Border.BackgroundProperty, avatar.GetResourceObservable("BrandSoft"));
            storePanel.Children.Add(avatar);

            var initial = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 12,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            initial.Bind(TextBlock.TextProperty, new Binding("RestaurantInitial"));
            initial.Bind(TextBlock.ForegroundProperty, initial.GetResourceObservable("BrandText"));
            avatar.Child = initial;

            var storeName = new TextBlock
            {
                FontSize = 13,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center,
                MaxWidth = 120
            };
            storeName.Bind(TextBlock.TextProperty, new Binding("Order.RestaurantName"));
            storePanel.Children.Add(storeName);

            // Status badges
            var statusPanel = new StackPanel
            {
                Spacing = 3,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            Grid.SetColumn(statusPanel, 3);
            grid.Children.Add(statusPanel);

            var statusBadge = new Border { HorizontalAlignment = HorizontalAlignment.Left };
            statusBadge.Classes.Add("badge");
            // The "badge" class is always present. Each severity class is present only while its
            // flag is true, and if several flags are true at once, all the matching classes apply
            // together.
            statusBadge.BindClass("success", new Binding("IsSuccess"), null);
            statusBadge.BindClass("danger", new Binding("IsDanger"), null);
            statusBadge.BindClass("warning", new Binding("IsWarning"), null);
            statusBadge.BindClass("info", new Binding("IsInfo"), null);
            var statusLabel = new TextBlock();
            statusLabel.Bind(TextBlock.TextProperty, new Binding("StatusText"));
            statusBadge.Child = statusLabel;
            statusPanel.Children.Add(statusBadge);

            // The danger class is fixed here, so this badge's colour never changes. Only its
            // visibility is bound.
            var creditBadge = new Border { HorizontalAlignment = HorizontalAlignment.Left };
            creditBadge.Classes.Add("badge");
            creditBadge.Classes.Add("danger");
            creditBadge.Bind(Visual.IsVisibleProperty, new Binding("AwaitingCredit"));
            creditBadge.Child = new TextBlock { Text = "Kontör bekliyor" };
            statusPanel.Children.Add(creditBadge);

            var groupBadge = new Border { HorizontalAlignment = HorizontalAlignment.Left };
            groupBadge.Classes.Add("badge");
            groupBadge.Classes.Add("info");
            groupBadge.Bind(Visual.IsVisibleProperty, new Binding("HasGroupBadge"));
            // The multi-order badge; the tooltip shows the same text as its dimmed group label.
            groupBadge.Bind(ToolTip.TipProperty, new Binding("GroupLabel"));
            // The badge text and the dimmed group label sit side by side inside the same badge.
            var groupPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
            var groupBadgeText = new TextBlock();
            groupBadgeText.Bind(TextBlock.TextProperty, new Binding("GroupBadgeText"));
            groupPanel.Children.Add(groupBadgeText);
            var groupLabel = new TextBlock { Opacity = 0.7 };
            groupLabel.Bind(TextBlock.TextProperty, new Binding("GroupLabel"));
            groupPanel.Children.Add(groupLabel);
            groupBadge.Child = groupPanel;
            statusPanel.Children.Add(groupBadge);

            // Price and courier
            var price = new TextBlock { FontWeight = FontWeight.SemiBold, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(price, 4);
            price.Bind(TextBlock.TextProperty, new Binding("TotalText"));
            grid.Children.Add(price);

            var courier = new TextBlock { FontSize = 13, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(courier, 5);
            courier.Bind(TextBlock.TextProperty, new Binding("CourierShort"));
            grid.Children.Add(courier);

            // Created time
            var createdPanel = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 1 };
            Grid.SetColumn(createdPanel, 6);
            grid.Children.Add(createdPanel);

            var created = new TextBlock { FontSize = 13 };
            created.Bind(TextBlock.TextProperty, new Binding("DateText"));
            createdPanel.Children.Add(created);

            var createdTime = new TextBlock();
            createdTime.Classes.Add("muted");
            createdTime.Classes.Add("small");
            createdTime.Bind(TextBlock.TextProperty, new Binding("TimeText"));
            createdPanel.Children.Add(createdTime);

            // Actions
            var actionsPanel = new Panel { VerticalAlignment = VerticalAlignment.Center, Width = 40 };
            Grid.SetColumn(actionsPanel, 7);
            grid.Children.Add(actionsPanel);

            var noAction = new TextBlock { Text = "—", HorizontalAlignment = HorizontalAlignment.Center };
            noAction.Classes.Add("muted");
            noAction.Bind(Visual.IsVisibleProperty, new Binding("NoActions"));
            actionsPanel.Children.Add(noAction);

            // The button shows only an icon, so the tooltip is the only text that names it.
            var actionsButton = new Button();
            actionsButton.Classes.Add("iconbtn");
            actionsButton.Bind(Visual.IsVisibleProperty, new Binding("HasActions"));
            ToolTip.SetTip(actionsButton, "İşlemler");
            actionsPanel.Children.Add(actionsButton);

            // The menu opens below the button, aligned to its right edge.
            var flyout = new Flyout { Placement = PlacementMode.BottomEdgeAlignedRight };
            flyout.FlyoutPresenterClasses.Add("menu");
            var menu = new StackPanel { Width = 230, Margin = new Thickness(8) };
            flyout.Content = menu;
            // A chosen entry closes the menu before the row is rebuilt, so it does not stay open
            // over the dialog it starts. The menu takes the row from the button, not from the
            // popup, so its commands stay bound while the popup closes.
            menu.Bind(StyledElement.DataContextProperty, new Binding("DataContext") { Source = actionsButton });
            // One handler on the panel catches Click as it bubbles up from any entry, so the
            // entries need no handlers of their own.
            menu.AddHandler(Button.ClickEvent, (_, _) => flyout.Hide());

            // Every entry is shown or hidden by its own flag. Hidden buttons take no space in the
            // StackPanel, so the menu shrinks to the entries that apply.
            var assignItem = CreateMenuEntry("AssignCommand", "ShowAssign");
            // This is the only entry whose label is bound rather than fixed.
            assignItem.Bind(ContentControl.ContentProperty, new Binding("AssignText"));
            menu.Children.Add(assignItem);

            var preparedItem = CreateMenuEntry("MarkPreparedCommand", "CanMarkPrepared");
            preparedItem.Content = "Hazırlandı";
            menu.Children.Add(preparedItem);

            var arrivedItem = CreateMenuEntry("ArrivedCommand", "CanArrive");
            arrivedItem.Content = "Mağazaya Vardım";
            menu.Children.Add(arrivedItem);

            var pickedUpItem = CreateMenuEntry("PickedUpCommand", "CanPickUp");
            pickedUpItem.Content = "Teslim Aldım";
            menu.Children.Add(pickedUpItem);

            var deliveredItem = CreateMenuEntry("DeliveredCommand", "CanDeliver");
            deliveredItem.Content = "Teslim Edildi";
            menu.Children.Add(deliveredItem);

            var dissolveGroupItem = CreateMenuEntry("DissolveGroupCommand", "ShowDissolveGroup");
            dissolveGroupItem.Content = "Çoklu siparişi çöz";
            menu.Children.Add(dissolveGroupItem);

            var cancelItem = CreateMenuEntry("CancelCommand", "CanCancel");
            // The Danger resource colours this entry's text, marking it apart from the other
            // entries.
            cancelItem.Bind(TemplatedControl.ForegroundProperty, cancelItem.GetResourceObservable("Danger"));
            cancelItem.Content = "İptal Et";
            menu.Children.Add(cancelItem);

            actionsButton.Flyout = flyout;

            var icon = new Path();
            icon.Classes.Add("icon");
            // The icon geometry comes from the IconMore resource through the same observable
            // lookup used for the brushes.
            icon.Bind(Path.DataProperty, icon.GetResourceObservable("IconMore"));
            actionsButton.Content = icon;

            // No control is kept outside the returned tree. The flyout lives on only through the
            // button and the closure in the click handler.
            return row;
        }

        /// <summary>
        /// The path is resolved against the data context the run inherits, which is the row's view
        /// model, and the run's text updates whenever that property changes.
        /// </summary>
        private static Run BoundRun(string path)
        {
            var run = new Run();
            run.Bind(Run.TextProperty, new Binding(path));
            return run;
        }

        /// <summary>
        /// Both paths are resolved against the entry's data context, which for menu entries is the
        /// one the menu takes from the actions button. A command and its visibility flag therefore
        /// always come from the same row.
        /// </summary>
        private static Button CreateMenuEntry(string commandPath, string visibilityPath)
        {
            var item = new Button();
            item.Classes.Add("menuitem");
            item.Bind(Button.CommandProperty, new Binding(commandPath));
            item.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
            return item;
        }
    }
}
