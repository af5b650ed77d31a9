/*
 * Builds the orders page entirely in code for the OrdersView user control. Build creates the two
 * shared order templates and stores them in the view's resources. It then fills a scrolling column
 * with cards: an error banner, a date range filter, an overdue section and three paged order
 * lists. The helpers below each create one control or section and wire it to the DataContext by
 * binding path, so the page keeps no state of its own. The three paged lists come from the same
 * helper and differ only in their path prefix and empty text, so each list view model must expose
 * the same member names and also serve as its pager's DataContext.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.Views.Common;

namespace ObreNia.Desktop.Views.Pages
{
    public partial class OrdersView : UserControl
    {
        /// <summary>
        /// Builds the whole orders page in code and sets it as the content of view. Every
        /// binding path below is relative to the inherited DataContext, so the page shows nothing
        /// useful until a view model exposing these names is assigned.
        /// </summary>
        private static void Build(OrdersView view)
        {
            // Both templates are created once and passed to every AddPagedList call, so the new,
            // assigned and delivered lists share one header layout and one row layout.
            IDataTemplate orderRow = CreateOrderRowTemplate();
            IDataTemplate orderHead = CreateOrderHeadTemplate();
            // Storing them under these keys as well lets anything in this view that looks up
            // OrderRow or OrderHead by resource key get these same instances.
            view.Resources["OrderRow"] = orderRow;
            view.Resources["OrderHead"] = orderHead;

            var page = new StackPanel { Margin = new Thickness(28, 0, 28, 28), Spacing = 16 };
            // The ScrollViewer lets the stacked cards scroll when they are taller than the view,
            // and with Auto the scrollbar is hidden whenever everything fits.
            view.Content = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Content = page
            };

            // Error banner
            var bannerText = new TextBlock { TextWrapping = TextWrapping.Wrap };
            bannerText.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));
            var banner = new Border { Classes = { "banner", "danger" }, Child = bannerText };
            // The banner is hidden while HasError is false, so ErrorMessage can keep stale text
            // without it showing.
            banner.Bind(Visual.IsVisibleProperty, new Binding("HasError"));
            page.Children.Add(banner);

            // Date range filter
            var filterGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"), ColumnSpacing = 16 };
            page.Children.Add(new Border
            {
                Classes = { "card" },
                Padding = new Thickness(20, 16, 20, 16),
                Child = filterGrid
            });

            // The chips sit in the first Auto column, and the WrapPanel moves chips to a further
            // line when that column is narrow.
            var chips = new WrapPanel { ItemSpacing = 8, LineSpacing = 8, VerticalAlignment = VerticalAlignment.Center };
            chips.Children.Add(CreateRangeChip("IsToday", "today", "Bugün"));
            chips.Children.Add(CreateRangeChip("Is7Days", "7d", "Son 7 gün"));
            chips.Children.Add(CreateRangeChip("Is30Days", "30d", "Son 30 gün"));
            chips.Children.Add(CreateRangeChip("IsCustom", "custom", "Özel aralık"));
            filterGrid.Children.Add(chips);

            var customRange = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
            // Column 1 is the star column, so the custom range takes whatever width the chips and
            // the clear button leave.
            Grid.SetColumn(customRange, 1);
            // The custom date pickers and the apply button only appear while the custom range is
            // active, so FromDate and ToDate are edited only in that mode.
            customRange.Bind(Visual.IsVisibleProperty, new Binding("IsCustom"));
            customRange.Children.Add(CreateDatePicker("FromDate", "Başlangıç"));
            customRange.Children.Add(CreateDatePicker("ToDate", "Bitiş"));
            var applyFilter = new Button { Classes = { "primary", "compact" }, Content = "Filtrele" };
            // The button passes no CommandParameter, so any range ApplyCustomCommand uses has to
            // come from view model state such as the bound FromDate and ToDate.
            applyFilter.Bind(Button.CommandProperty, new Binding("ApplyCustomCommand"));
            customRange.Children.Add(applyFilter);
            filterGrid.Children.Add(customRange);

            var clearFilter = new Button { Classes = { "soft" }, Content = "Temizle" };
            // Column 2 is the last Auto column, which keeps the clear button at the right edge of
            // the filter card.
            Grid.SetColumn(clearFilter, 2);
            clearFilter.Bind(Button.CommandProperty, new Binding("ClearFilterCommand"));
            filterGrid.Children.Add(clearFilter);

            // Overdue orders
            var overduePanel = new StackPanel { Spacing = 12 };
            var overdueCard = new Border
            {
                Classes = { "card" },
                Padding = new Thickness(22, 20, 22, 20),
                Child = overduePanel
            };
            // The whole overdue card, header and list included, disappears while HasOverdue is
            // false.
            overdueCard.Bind(Visual.IsVisibleProperty, new Binding("HasOverdue"));
            page.Children.Add(overdueCard);

            var overdueHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"), ColumnSpacing = 10 };
            overduePanel.Children.Add(overdueHeader);

            var overdueTitle = new StackPanel { Spacing = 2 };
            var overdueTitleRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
            overdueTitleRow.Children.Add(new TextBlock { Classes = { "h3" }, Text = "Geciken Siparişler" });
            var overdueCount = new TextBlock();
            // Overdue.Count reads the count of the same collection the overdue list binds to
            // below, so the badge tracks the rows shown.
            overdueCount.Bind(TextBlock.TextProperty, new Binding("Overdue.Count"));
            overdueTitleRow.Children.Add(new Border
            {
                Classes = { "badge", "danger" },
                Padding = new Thickness(9, 1, 9, 1),
                Child = overdueCount
            });
            overdueTitle.Children.Add(overdueTitleRow);
            var overdueSummary = new TextBlock { Classes = { "muted", "small" } };
            overdueSummary.Bind(TextBlock.TextProperty, new Binding("OverdueSubtitle"));
            overdueTitle.Children.Add(overdueSummary);
            overdueHeader.Children.Add(overdueTitle);

            var selectAllOverdue = new Button { Classes = { "soft" }, Content = "Tümünü Seç" };
            Grid.SetColumn(selectAllOverdue, 1);
            selectAllOverdue.Bind(Button.CommandProperty, new Binding("ToggleAllOverdueCommand"));
            overdueHeader.Children.Add(selectAllOverdue);

            // This button has no command and only opens its flyout. While HasOverdueSelection is
            // false it stays disabled, so the bulk menu cannot open with nothing selected, and its
            // label comes from BulkOverdueText.
            var overdueActions = new Button { Classes = { "primary", "compact" } };
            Grid.SetColumn(overdueActions, 2);
            overdueActions.Bind(InputElement.IsEnabledProperty, new Binding("HasOverdueSelection"));
            overdueActions.Bind(ContentControl.ContentProperty, new Binding("BulkOverdueText"));

            // The fixed width gives both menu entries the same width whatever their text length.
            var overdueMenu = new StackPanel { Width = 290, Margin = new Thickness(8) };
            var markDelivered = new Button { Classes = { "menuitem" }, Content = "Seçilenleri Teslim Edildi İşaretle" };
            markDelivered.Bind(Button.CommandProperty, new Binding("BulkDeliverOverdueCommand"));
            overdueMenu.Children.Add(markDelivered);
            var assignCourier = new Button { Classes = { "menuitem" }, Content = "Seçilenlere Kurye Ata / Değiştir" };
            assignCourier.Bind(Button.CommandProperty, new Binding("BulkAssignOverdueCommand"));
            overdueMenu.Children.Add(assignCourier);

            // The button sits in the rightmost header column, so the menu opens below it with its
            // right edge aligned to the button, keeping it inside the card.
            var overdueFlyout = new Flyout { Placement = PlacementMode.BottomEdgeAlignedRight, Content = overdueMenu };
            overdueFlyout.FlyoutPresenterClasses.Add("menu");
            overdueActions.Flyout = overdueFlyout;
            // A chosen entry closes the menu once its command has run, so the menu does not stay
            // open over the dialog it starts (hiding it first would unbind the command).
            overdueMenu.AddHandler(Button.ClickEvent, (_, _) => Avalonia.Threading.Dispatcher.UIThread.Post(overdueFlyout.Hide));
            overdueHeader.Children.Add(overdueActions);

            var overdueList = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<OverdueRowViewModel>((row, _) => CreateOverdueRow(row))
            };
            overdueList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Overdue"));
            overduePanel.Children.Add(overdueList);

            // New orders
            var newPanel = AddCard(page);
            // There are four columns: title, search box, bulk create and assign.
            // CreateSectionTitle leaves its panel in column 0 by default, and CreateSearchBox sets
            // column 1 itself.
            var newHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto"), ColumnSpacing = 10 };
            newPanel.Children.Add(newHeader);
            newHeader.Children.Add(CreateSectionTitle("Yeni Siparişler", "NewOrders"));
            newHeader.Children.Add(CreateSearchBox("NewOrders"));

            var bulkCreate = new Button { Classes = { "soft", "compact" }, Content = "Çoklu Sipariş Oluştur" };
            Grid.SetColumn(bulkCreate, 2);
            // Bulk creation is enabled only while HasMultiSelection is true, independently of the
            // assign button's HasNewSelection flag.
            bulkCreate.Bind(InputElement.IsEnabledProperty, new Binding("HasMultiSelection"));
            bulkCreate.Bind(Button.CommandProperty, new Binding("BulkMultiOrderCommand"));
            newHeader.Children.Add(bulkCreate);

            var assignNew = new Button { Classes = { "primary", "compact" } };
            Grid.SetColumn(assignNew, 3);
            assignNew.Bind(InputElement.IsEnabledProperty, new Binding("HasNewSelection"));
            assignNew.Bind(Button.CommandProperty, new Binding("BulkAssignNewCommand"));
            assignNew.Bind(ContentControl.ContentProperty, new Binding("BulkNewText"));
            newHeader.Children.Add(assignNew);

            AddPagedList(newPanel, "NewOrders", "Bu dönemde kurye bekleyen sipariş yok.", orderHead, orderRow);

            // Orders with a courier
            var assignedPanel = AddCard(page);
            // Two columns are enough here because CreateSearchBox places itself in column 1.
            var assignedHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            assignedPanel.Children.Add(assignedHeader);
            assignedHeader.Children.Add(CreateSectionTitle("Kurye Atanan Siparişler", "Assigned"));
            assignedHeader.Children.Add(CreateSearchBox("Assigned"));
            AddPagedList(assignedPanel, "Assigned", "Bu dönemde kurye atanmış aktif sipariş yok.", orderHead, orderRow);

            // Delivered orders
            var deliveredPanel = AddCard(page);
            var deliveredHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            deliveredPanel.Children.Add(deliveredHeader);
            deliveredHeader.Children.Add(CreateSectionTitle("Teslim Edilenler", "Delivered"));
            deliveredHeader.Children.Add(CreateSearchBox("Delivered"));
            AddPagedList(deliveredPanel, "Delivered", "Bu dönemde teslim edilmiş sipariş yok.", orderHead, orderRow);
        }

        private static Button CreateRangeChip(string isOnPath, string parameter, string text)
        {
            var chip = new Button { Classes = { "chip" } };
            // BindClass adds the "on" class while the watched flag is true and removes it
            // otherwise, which is how the active range chip is marked.
            chip.BindClass("on", new Binding(isOnPath), null);
            chip.Bind(Button.CommandProperty, new Binding("SetPeriodCommand"));
            // The parameter string is the only thing that tells SetPeriodCommand which range was
            // chosen; the four chips differ only here and in the flag they watch.
            chip.CommandParameter = parameter;
            chip.Content = text;
            return chip;
        }

        private static CalendarDatePicker CreateDatePicker(string datePath, string watermark)
        {
            var picker = new CalendarDatePicker { Classes = { "field" }, Width = 170 };
            picker.Bind(CalendarDatePicker.SelectedDateProperty, new Binding(datePath));
            // With the custom format, a selected date is shown as day and month padded to two
            // digits and a four-digit year, separated by dots.
            picker.SelectedDateFormat = CalendarDatePickerFormat.Custom;
            picker.CustomDateFormatString = "dd.MM.yyyy";
            // The watermark shows only while the bound date is null.
            picker.Watermark = watermark;
            return picker;
        }

        /// <summary>
        /// The card is added to the page at once and the inner panel is returned, so sections
        /// appear in the order AddCard is called and callers add content straight to the panel.
        /// </summary>
        private static StackPanel AddCard(StackPanel page)
        {
            var content = new StackPanel { Spacing = 12 };
            page.Children.Add(new Border
            {
                Classes = { "card" },
                Padding = new Thickness(22, 20, 22, 20),
                Child = content
            });
            return content;
        }

        private static StackPanel CreateSectionTitle(string title, string listPath)
        {
            var panel = new StackPanel { Spacing = 2 };
            panel.Children.Add(new TextBlock { Classes = { "h3" }, Text = title });
            var summary = new TextBlock { Classes = { "muted", "small" } };
            // The path is built by prefixing, so for example "NewOrders" binds to
            // "NewOrders.CountText" on the page view model.
            summary.Bind(TextBlock.TextProperty, new Binding(listPath + ".CountText"));
            panel.Children.Add(summary);
            return panel;
        }

        private static TextBox CreateSearchBox(string listPath)
        {
            var search = new TextBox { Classes = { "field" }, Width = 240 };
            // Because the box sets column 1 itself, every header grid it goes into needs at least
            // two column definitions.
            Grid.SetColumn(search, 1);
            search.Bind(TextBox.TextProperty, new Binding(listPath + ".Search"));
            search.Watermark = "Ara";
            return search;
        }

        private static void AddPagedList(StackPanel panel, string listPath, string emptyText, IDataTemplate orderHead, IDataTemplate orderRow)
        {
            // The empty text and the header row bind to IsEmpty and HasRows respectively, so at
            // most one of them shows when the list keeps those flags consistent.
            var empty = new TextBlock { Classes = { "muted" }, FontSize = 13 };
            empty.Bind(Visual.IsVisibleProperty, new Binding(listPath + ".IsEmpty"));
            empty.Text = emptyText;
            panel.Children.Add(empty);

            var head = new ContentControl { ContentTemplate = orderHead };
            // An empty Binding binds Content to the inherited DataContext itself, so the head
            // template receives the page view model rather than the list view model.
            head.Bind(ContentControl.ContentProperty, new Binding());
            head.Bind(Visual.IsVisibleProperty, new Binding(listPath + ".HasRows"));
            panel.Children.Add(head);

            var list = new ItemsControl();
            // Rows is read from the list view model named by the prefix, and each item is rendered
            // with the shared row template.
            list.Bind(ItemsControl.ItemsSourceProperty, new Binding(listPath + ".Rows"));
            list.ItemTemplate = orderRow;
            panel.Children.Add(list);

            var pager = new PagerBar();
            // Setting the pager's DataContext to the list view model makes any bindings inside
            // PagerBar resolve against that list rather than against the page.
            pager.Bind(StyledElement.DataContextProperty, new Binding(listPath));
            panel.Children.Add(pager);
        }
    }
}
