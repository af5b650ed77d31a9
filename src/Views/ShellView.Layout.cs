/*
 * Builds the shell's whole visual tree in code: a two-column grid holding the sidebar and the main
 * area, with a toast list and a modal dialog host laid over it in the same root cell. Most
 * controls are wired through two helpers. BindPath makes a binding against the inherited
 * DataContext, and BindResource makes a dynamic resource lookup so that brushes and icons follow
 * the active theme. The sidebar, header and page bind to shell view-model members such as
 * NavGroups, CurrentPage and OpenWalletCommand. The overlays bind under Services, and every dialog
 * control reads from the object at Services.Dialogs.Current. Nav buttons reach back to the shell's
 * NavigateCommand through an ancestor binding, because their own DataContext is the nav item.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using ObreNia.Desktop.Converters;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.ViewModels.Common;
using ShapePath = Avalonia.Controls.Shapes.Path;

namespace ObreNia.Desktop.Views
{
    public partial class ShellView : UserControl
    {
        /// <summary>
        /// Prefix for every dialog binding. Because the path ends at Current, the dialog controls
        /// follow whichever dialog object the service exposes there, and a new object there rebinds
        /// the whole dialog at once.
        /// </summary>
        private const string DialogPath = "Services.Dialogs.Current";

        /// <summary>
        /// Entry point that replaces Content with a new root grid and fills it.
        /// </summary>
        private void BuildLayout()
        {
            // Children of this grid share one cell, so later children paint on top. The layout is
            // drawn first, the toasts above it, and the dialog host above both, so its scrim also
            // covers the toasts. Changing the order of the Add calls below changes this stacking.
            var root = new Grid();
            Content = root;

            // The Auto column sizes to the sidebar's fixed 262 width, and the star column gives
            // the main area all of the remaining width.
            var layout = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
            root.Children.Add(layout);
            layout.Children.Add(BuildSidebar());
            layout.Children.Add(BuildMainArea());

            root.Children.Add(BuildToastHost());
            root.Children.Add(BuildDialogHost());
        }

        private Control BuildSidebar()
        {
            // A right-only border of 1 draws the divider line between the sidebar and the main
            // area.
            var sidebar = new Border { Width = 262, BorderThickness = new Thickness(0, 0, 1, 0) };
            Grid.SetColumn(sidebar, 0);
            BindResource(sidebar, Border.BackgroundProperty, "Surface");
            BindResource(sidebar, Border.BorderBrushProperty, "Line");

            // Rows: the brand sits at the top, the nav list takes the remaining height and
            // scrolls, and the version footer stays at the bottom instead of being pushed off by a
            // long menu.
            var grid = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
            sidebar.Child = grid;

            var brand = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 12,
                Margin = new Thickness(22, 22, 20, 8)
            };
            grid.Children.Add(brand);
            // The logo tile is a white rounded square with a fixed size, padding and shadow. The
            // bitmap is read from the application's embedded assets when this method runs.
            brand.Children.Add(new Border
            {
                Width = 40,
                Height = 40,
                CornerRadius = new CornerRadius(12),
                Background = Brushes.White,
                Padding = new Thickness(7),
                BoxShadow = BoxShadows.Parse("0 6 18 0 #14142238"),
                Child = new Image
                {
                    Source = new Bitmap(AssetLoader.Open(new Uri("avares://ObreNia.Desktop/Assets/logo-icon.png")))
                }
            });

            var brandText = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 0 };
            brand.Children.Add(brandText);
            brandText.Children.Add(new TextBlock { Text = "TalneTia", FontSize = 17, FontWeight = FontWeight.Bold });
            brandText.Children.Add(new TextBlock { Classes = { "muted", "small" }, Text = "Kurye Firma Paneli" });

            var navScroll = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Margin = new Thickness(0, 6, 0, 0)
            };
            Grid.SetRow(navScroll, 1);
            grid.Children.Add(navScroll);

            // Each NavGroup is rendered by BuildNavGroupItem. The generated control's DataContext
            // is the group, so the group builder's relative paths Title and Items resolve against
            // that group.
            var nav = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<NavGroup>((group, _) => BuildNavGroupItem(group))
            };
            BindPath(nav, ItemsControl.ItemsSourceProperty, "NavGroups");
            navScroll.Content = nav;

            // The footer has no fixed text; VersionText from the shell view model fills it.
            var footer = new TextBlock { Classes = { "muted", "small" }, Margin = new Thickness(22, 10, 20, 18) };
            Grid.SetRow(footer, 2);
            BindPath(footer, TextBlock.TextProperty, "VersionText");
            grid.Children.Add(footer);

            return sidebar;
        }

        private Control BuildMainArea()
        {
            // Rows: header, credit banner, page. The banner row is Auto, so while the banner is
            // hidden it takes no height and the page moves up to fill the space.
            var main = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*") };
            Grid.SetColumn(main, 1);

            main.Children.Add(BuildHeader());

            // The banner reuses the same banner/danger style classes as the error strip of the
            // dialog.
            var banner = new Border { Classes = { "banner", "danger" }, Margin = new Thickness(28, 0, 28, 12) };
            Grid.SetRow(banner, 1);
            BindPath(banner, Visual.IsVisibleProperty, "IsCreditWarningVisible");
            main.Children.Add(banner);

            // The text wraps inside the star column, while the top-up button keeps its natural
            // width at the right.
            var bannerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 12 };
            banner.Child = bannerGrid;

            var bannerText = new TextBlock { TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
            BindPath(bannerText, TextBlock.TextProperty, "CreditWarningText");
            bannerGrid.Children.Add(bannerText);

            // The top-up button shares OpenWalletCommand with the wallet button in the header.
            var topUp = new Button { Content = "Kontör Yükle", VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(topUp, 1);
            BindPath(topUp, Button.CommandProperty, "OpenWalletCommand");
            bannerGrid.Children.Add(topUp);

            // CurrentPage is a view-model object shown through whatever data template applies to
            // it. Setting a different CurrentPage swaps the visible page.
            var page = new ContentControl();
            Grid.SetRow(page, 2);
            BindPath(page, ContentControl.ContentProperty, "CurrentPage");
            main.Children.Add(page);

            return main;
        }

        private Control BuildHeader()
        {
            // The titles take the star column and the action buttons take the Auto column, so the
            // actions keep their width and the titles shrink first.
            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Margin = new Thickness(28, 18, 28, 12)
            };
            Grid.SetRow(header, 0);

            var titles = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 2 };
            header.Children.Add(titles);

            var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
            titles.Children.Add(titleRow);

            var title = new TextBlock { Classes = { "h2" }, VerticalAlignment = VerticalAlignment.Center };
            BindPath(title, TextBlock.TextProperty, "PageTitle");
            titleRow.Children.Add(title);

            // The badge text is fixed, and IsDemo only decides whether the badge is shown.
            var demoBadge = new Border
            {
                Classes = { "badge", "warning" },
                VerticalAlignment = VerticalAlignment.Center,
                Padding = new Thickness(9, 2, 9, 2),
                Child = new TextBlock { Text = "Demo verisi" }
            };
            BindPath(demoBadge, Visual.IsVisibleProperty, "IsDemo");
            titleRow.Children.Add(demoBadge);

            // With a MaxWidth of 640 and character ellipsis, a long description is cut to a single
            // line instead of crowding the action buttons.
            var subtitle = new TextBlock
            {
                Classes = { "muted" },
                FontSize = 12.5,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 640
            };
            BindPath(subtitle, TextBlock.TextProperty, "PageDescription");
            titles.Children.Add(subtitle);

            // Actions appear left to right in the order they are added: weather, wallet, theme
            // switch, profile.
            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 12,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(actions, 1);
            header.Children.Add(actions);

            var weather = new Button { Classes = { "weather" } };
            // The "on" class follows BadWeatherActive, so the styling reflects the view model state
            // rather than the last click.
            weather.BindClass("on", new Binding("BadWeatherActive"), null!);
            BindPath(weather, Button.CommandProperty, "OpenBadWeatherCommand");
            ToolTip.SetTip(weather, "Kötü hava modunu aç/kapat");
            var weatherContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 7 };
            // Icon returns a new Path on each call. A control can have only one parent, so each
            // place that shows an icon needs its own instance.
            var weatherIcon = Icon("IconCloudRain");
            weatherIcon.VerticalAlignment = VerticalAlignment.Center;
            weatherContent.Children.Add(weatherIcon);
            var weatherText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            BindPath(weatherText, TextBlock.TextProperty, "BadWeatherText");
            weatherContent.Children.Add(weatherText);
            weather.Content = weatherContent;
            actions.Children.Add(weather);

            var wallet = new Button { Classes = { "wallet" } };
            // The wallet can be hidden while the low-credit banner is shown. The two use separate
            // flags, HasBalance and IsCreditWarningVisible.
            BindPath(wallet, Visual.IsVisibleProperty, "HasBalance");
            BindPath(wallet, Button.CommandProperty, "OpenWalletCommand");
            ToolTip.SetTip(wallet, "Kontörlerim");
            var walletContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            var walletIcon = Icon("IconWallet");
            walletIcon.VerticalAlignment = VerticalAlignment.Center;
            walletContent.Children.Add(walletIcon);
            var walletText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            BindPath(walletText, TextBlock.TextProperty, "BalanceText");
            walletContent.Children.Add(walletText);
            wallet.Content = walletContent;
            actions.Children.Add(wallet);

            // The switch is a rounded tray holding three segment buttons. The padding of 3 lets
            // the SurfaceAlt background show around them as a frame.
            var themeSwitch = new Border { CornerRadius = new CornerRadius(13), Padding = new Thickness(3) };
            BindResource(themeSwitch, Border.BackgroundProperty, "SurfaceAlt");
            var themeButtons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2 };
            // Each segment passes its own ThemeMode to the shared SetThemeCommand, and the string
            // path names the flag that highlights it.
            themeButtons.Children.Add(ThemeButton(ThemeMode.Light, "IsLight", "Açık tema", "IconSun"));
            themeButtons.Children.Add(ThemeButton(ThemeMode.Dark, "IsDark", "Koyu tema", "IconMoon"));
            themeButtons.Children.Add(ThemeButton(ThemeMode.System, "IsSystem", "Sistem teması", "IconMonitor"));
            themeSwitch.Child = themeButtons;
            actions.Children.Add(themeSwitch);

            actions.Children.Add(BuildProfileButton());

            return header;
        }

        /// <summary>
        /// Builds the header's profile button. Clicking it opens a flyout menu with a profile card
        /// and two command items.
        /// </summary>
        private Control BuildProfileButton()
        {
            var profile = new Button { Classes = { "profile" } };

            // The menu opens below the button, aligned to its right edge, so it extends leftward
            // from the header's right side.
            var menu = new Flyout { Placement = PlacementMode.BottomEdgeAlignedRight };
            menu.FlyoutPresenterClasses.Add("menu");
            var menuPanel = new StackPanel { Width = 290, Margin = new Thickness(8) };
            menu.Content = menuPanel;

            var card = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 14,
                Margin = new Thickness(10, 12, 10, 12)
            };
            menuPanel.Children.Add(card);
            // The card and the button face each create their own AvatarView, at 52 and 38 in size,
            // because one control cannot sit in both places.
            card.Children.Add(new AvatarView { Width = 52, Height = 52 });

            var cardText = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 2 };
            card.Children.Add(cardText);

            // The name is capped at 190 with ellipsis, so a long display name cannot widen the
            // 290-wide menu panel.
            var name = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 15,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 190
            };
            BindPath(name, TextBlock.TextProperty, "DisplayName");
            cardText.Children.Add(name);

            var detail = new TextBlock { Classes = { "muted" }, FontSize = 12.5 };
            BindPath(detail, TextBlock.TextProperty, "RoleText");
            cardText.Children.Add(detail);

            // The separator is added after the card and before the command items. The loop below
            // only picks up Button children, so this Border and the card are not wired to close
            // the menu.
            menuPanel.Children.Add(new Border { Classes = { "sep" }, Margin = new Thickness(0, 2, 0, 6) });
            menuPanel.Children.Add(ProfileMenuButton("IconUser", "Profilim", "OpenProfileCommand"));
            menuPanel.Children.Add(ProfileMenuButton("IconLogout", "Çıkış yap", "LogoutCommand"));
            // The menu closes once a choice is made; posted, so the command still runs first.
            foreach (var item in menuPanel.Children.OfType<Button>())
                item.Click += (_, _) => Avalonia.Threading.Dispatcher.UIThread.Post(menu.Hide);

            // Assigning Flyout makes a click on the button open the menu. The menu is built here
            // once, not on each click.
            profile.Flyout = menu;

            var profileContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
            profileContent.Children.Add(new AvatarView { Width = 38, Height = 38 });

            // The header name is capped at 170 with ellipsis, so a long name does not push the
            // other header actions aside.
            var profileName = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                FontSize = 13.5,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 170
            };
            BindPath(profileName, TextBlock.TextProperty, "DisplayName");
            profileContent.Children.Add(profileName);

            var chevron = Icon("IconChevronDown");
            chevron.Width = 14;
            chevron.Height = 14;
            chevron.VerticalAlignment = VerticalAlignment.Center;
            profileContent.Children.Add(chevron);

            profile.Content = profileContent;
            return profile;
        }

        /// <summary>
        /// The toast list is anchored top-right at a fixed width of 380. Because it is not
        /// stretched, it covers only the area of its cards and leaves the rest of the window free.
        /// </summary>
        private Control BuildToastHost()
        {
            var toasts = new ItemsControl
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 22, 22, 0),
                Width = 380,
                ItemTemplate = new FuncDataTemplate<ToastViewModel>((toast, _) => BuildToastItem(toast))
            };
            // The dotted path walks from the shell's DataContext through Services to the toast
            // list. Each item is a ToastViewModel rendered by BuildToastItem.
            BindPath(toasts, ItemsControl.ItemsSourceProperty, "Services.Toasts.Items");
            return toasts;
        }

        /// <summary>
        /// The whole overlay is shown or hidden by Services.Dialogs.IsOpen. The scrim fills the
        /// root cell and the dialog card is centred on top of it.
        /// </summary>
        private Control BuildDialogHost()
        {
            var host = new Grid();
            BindPath(host, Visual.IsVisibleProperty, "Services.Dialogs.IsOpen");
            // The scrim is added first so that it draws behind the dialog card. It stretches over
            // the full window area.
            host.Children.Add(new Border { Classes = { "scrim" } });

            var dialog = new Border
            {
                Classes = { "dialog" },
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(24)
            };
            // The 540 fallback applies while the binding cannot resolve, for example when Current
            // is null. The d suffix makes it a double to match the Width property.
            dialog.Bind(Layoutable.WidthProperty, new Binding(DialogPath + ".DialogWidth") { FallbackValue = 540d });
            dialog.MaxHeight = 760;
            host.Children.Add(dialog);

            // All four rows (header, body, error, footer) are Auto. The body's height is therefore
            // limited by its own MaxHeight binding rather than shared out by the grid.
            var layout = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto") };
            dialog.Child = layout;

            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Margin = new Thickness(26, 22, 18, 8)
            };
            Grid.SetRow(header, 0);
            layout.Children.Add(header);

            var headerText = new StackPanel { Spacing = 3 };
            header.Children.Add(headerText);

            // A WrapPanel lets the badge move under the title when a long title leaves no room
            // beside it.
            var titleLine = new WrapPanel { ItemSpacing = 10, LineSpacing = 4 };
            headerText.Children.Add(titleLine);

            var title = new TextBlock
            {
                Classes = { "h2" },
                FontSize = 18,
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center
            };
            BindPath(title, TextBlock.TextProperty, DialogPath + ".Title");
            titleLine.Children.Add(title);

            // The badge always uses the success style. TitleBadge supplies its text and
            // HasTitleBadge decides whether it appears.
            var badge = new Border { Classes = { "badge", "success" }, VerticalAlignment = VerticalAlignment.Center };
            BindPath(badge, Visual.IsVisibleProperty, DialogPath + ".HasTitleBadge");
            var badgeText = new TextBlock { FontSize = 11.5, FontWeight = FontWeight.SemiBold };
            BindPath(badgeText, TextBlock.TextProperty, DialogPath + ".TitleBadge");
            badge.Child = badgeText;
            titleLine.Children.Add(badge);

            var subtitle = new TextBlock { Classes = { "muted" }, FontSize = 12.5, TextWrapping = TextWrapping.Wrap };
            BindPath(subtitle, TextBlock.TextProperty, DialogPath + ".Subtitle");
            BindPath(subtitle, Visual.IsVisibleProperty, DialogPath + ".HasSubtitle");
            headerText.Children.Add(subtitle);

            // The close button runs the dialog's CancelCommand. It is the only footer-style action
            // here with no IsNotBusy binding.
            var close = new Button
            {
                Classes = { "iconbtn" },
                VerticalAlignment = VerticalAlignment.Top,
                Content = Icon("IconClose")
            };
            Grid.SetColumn(close, 1);
            BindPath(close, Button.CommandProperty, DialogPath + ".CancelCommand");
            ToolTip.SetTip(close, "Kapat");
            header.Children.Add(close);

            // The top separator shares row 0 with the header and is aligned to its bottom edge, so
            // it draws under the header without needing its own row.
            var topSeparator = new Border { Classes = { "sep" }, VerticalAlignment = VerticalAlignment.Bottom };
            Grid.SetRow(topSeparator, 0);
            BindPath(topSeparator, Visual.IsVisibleProperty, DialogPath + ".ShowSeparators");
            layout.Children.Add(topSeparator);

            var body = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Margin = new Thickness(26, 6, 26, 6)
            };
            Grid.SetRow(body, 1);
            // 560 caps the scrolling body when the dialog gives no BodyMaxHeight. The dialog
            // border itself is capped at 760, which leaves room for the header, error banner and
            // footer.
            body.Bind(Layoutable.MaxHeightProperty, new Binding(DialogPath + ".BodyMaxHeight") { FallbackValue = 560d });
            // The right margin of 14 keeps the body content clear of the vertical scroll bar when
            // one appears.
            var bodyContent = new ContentControl { Margin = new Thickness(0, 0, 14, 0) };
            // Binding to DialogPath itself makes the dialog object the body content, so its data
            // template supplies the form shown inside the card.
            BindPath(bodyContent, ContentControl.ContentProperty, DialogPath);
            body.Content = bodyContent;
            layout.Children.Add(body);

            var error = new Border { Classes = { "banner", "danger" }, Margin = new Thickness(26, 4, 26, 0) };
            Grid.SetRow(error, 2);
            // The error strip collapses when HasError is false, because its row is Auto.
            BindPath(error, Visual.IsVisibleProperty, DialogPath + ".HasError");
            var errorText = new TextBlock { FontSize = 12.5, TextWrapping = TextWrapping.Wrap };
            BindPath(errorText, TextBlock.TextProperty, DialogPath + ".Error");
            error.Child = errorText;
            layout.Children.Add(error);

            // The footer grid has a single cell, so the bottom separator and the button bar
            // overlap, with the separator drawn along the top edge.
            var footer = new Grid();
            Grid.SetRow(footer, 3);
            layout.Children.Add(footer);

            var bottomSeparator = new Border { Classes = { "sep" }, VerticalAlignment = VerticalAlignment.Top };
            BindPath(bottomSeparator, Visual.IsVisibleProperty, DialogPath + ".ShowSeparators");
            footer.Children.Add(bottomSeparator);

            // Column 0 holds the secondary button, column 1 takes the remaining width for the
            // footer segments, and the tertiary and primary buttons stay at the right edge.
            var footerBar = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"),
                Margin = new Thickness(26, 16, 26, 22)
            };
            footer.Children.Add(footerBar);

            // This button and the plain tertiary button below share column 2, the same command
            // and the same text. TertiaryIsDanger decides which one appears.
            var dangerTertiary = new Button { Classes = { "dangerghost" }, Margin = new Thickness(0, 0, 10, 0) };
            Grid.SetColumn(dangerTertiary, 2);
            BindPath(dangerTertiary, Visual.IsVisibleProperty, DialogPath + ".HasTertiaryDanger");
            BindPath(dangerTertiary, InputElement.IsEnabledProperty, DialogPath + ".IsNotBusy");
            BindPath(dangerTertiary, Button.CommandProperty, DialogPath + ".TertiaryCommand");
            BindPath(dangerTertiary, ContentControl.ContentProperty, DialogPath + ".TertiaryText");
            footerBar.Children.Add(dangerTertiary);

            var secondary = new Button { Classes = { "soft" } };
            BindPath(secondary, Visual.IsVisibleProperty, DialogPath + ".HasSecondary");
            // IsNotBusy disables this button, the tertiary buttons and the primary button while the
            // dialog is busy, so a command cannot be started twice.
            BindPath(secondary, InputElement.IsEnabledProperty, DialogPath + ".IsNotBusy");
            BindPath(secondary, Button.CommandProperty, DialogPath + ".SecondaryCommand");
            BindPath(secondary, ContentControl.ContentProperty, DialogPath + ".SecondaryText");
            footerBar.Children.Add(secondary);

            // The segments use a WrapPanel, so they wrap onto more lines inside column 1 instead
            // of pushing the buttons on the right.
            var segments = new ItemsControl
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4, 0, 12, 0),
                ItemsPanel = new FuncTemplate<Panel?>(BuildFooterItemsPanel),
                ItemTemplate = new FuncDataTemplate<FooterSegment>((segment, _) => BuildFooterSegmentItem(segment))
            };
            Grid.SetColumn(segments, 1);
            BindPath(segments, ItemsControl.ItemsSourceProperty, DialogPath + ".FooterSegments");
            footerBar.Children.Add(segments);

            // This plain tertiary button is the second of the pair. HasTertiaryNeutral controls
            // it, while HasTertiaryDanger controls the danger variant.
            var tertiary = new Button { Classes = { "soft" }, Margin = new Thickness(0, 0, 10, 0) };
            Grid.SetColumn(tertiary, 2);
            BindPath(tertiary, Visual.IsVisibleProperty, DialogPath + ".HasTertiaryNeutral");
            BindPath(tertiary, InputElement.IsEnabledProperty, DialogPath + ".IsNotBusy");
            BindPath(tertiary, Button.CommandProperty, DialogPath + ".TertiaryCommand");
            BindPath(tertiary, ContentControl.ContentProperty, DialogPath + ".TertiaryText");
            footerBar.Children.Add(tertiary);

            var primary = new Button { Classes = { "primary" } };
            Grid.SetColumn(primary, 3);
            // BindClass adds the "danger" style class while PrimaryIsDanger is true and removes it
            // when it is false. The null anchor is accepted here.
            primary.BindClass("danger", new Binding(DialogPath + ".PrimaryIsDanger"), null!);
            // Right alignment keeps the primary button flush with the right edge of its Auto
            // column.
            primary.HorizontalAlignment = HorizontalAlignment.Right;
            primary.Padding = new Thickness(22, 0, 22, 0);
            BindPath(primary, Visual.IsVisibleProperty, DialogPath + ".HasPrimary");
            BindPath(primary, InputElement.IsEnabledProperty, DialogPath + ".IsNotBusy");
            BindPath(primary, Button.CommandProperty, DialogPath + ".PrimaryCommand");
            BindPath(primary, ContentControl.ContentProperty, DialogPath + ".PrimaryText");
            footerBar.Children.Add(primary);

            return host;
        }

        /// <summary>
        /// One sidebar group: its header, then a nav button per item. Each button runs the
        /// shell's NavigateCommand with the item's key and takes the "active" class from IsActive.
        /// </summary>
        private Control BuildNavGroupItem(NavGroup group)
        {
            // The bindings here read from the group the template receives as DataContext, and the
            // group parameter is not used.
            var panel = new StackPanel();
            var header = new TextBlock { Classes = { "navgroup" } };
            BindPath(header, TextBlock.TextProperty, "Title");
            panel.Children.Add(header);

            // BuildNavItem takes no argument, because every binding it sets resolves against the
            // NavItem that becomes the button's DataContext.
            var items = new ItemsControl
            {
                Margin = new Thickness(10, 0, 10, 0),
                ItemTemplate = new FuncDataTemplate<NavItem>((_, _) => BuildNavItem())
            };
            BindPath(items, ItemsControl.ItemsSourceProperty, "Items");
            panel.Children.Add(items);
            return panel;
        }

        /// <summary>
        /// Builds one nav button showing an icon, a title and an optional count badge, all bound to
        /// the NavItem in its DataContext.
        /// </summary>
        private static Control BuildNavItem()
        {
            var button = new Button { Classes = { "nav" } };
            button.BindClass("active", new Binding("IsActive"), null!);
            // The button's DataContext is the NavItem, so the binding walks up to the nearest
            // ShellView and reads NavigateCommand from that view's DataContext.
            button.Bind(Button.CommandProperty, new Binding("DataContext.NavigateCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ShellView) }
            });
            // The item's Key becomes the CommandParameter, so one shared NavigateCommand can tell
            // which item was clicked.
            BindPath(button, Button.CommandParameterProperty, "Key");

            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
            var icon = new ShapePath { Classes = { "icon" } };
            // IconKey is turned into path geometry by IconConverter. This differs from the Icon
            // helper, which looks the key up as a resource.
            icon.Bind(ShapePath.DataProperty, new Binding("IconKey") { Converter = IconConverter.Instance });
            grid.Children.Add(icon);

            var label = new TextBlock { Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(label, 1);
            BindPath(label, TextBlock.TextProperty, "Title");
            grid.Children.Add(label);

            var badgeText = new TextBlock();
            BindPath(badgeText, TextBlock.TextProperty, "BadgeText");
            // The badge sits in the Auto column at the right and collapses when HasBadge is false,
            // so the title keeps the full width.
            var badge = new Border { Classes = { "navbadge" }, VerticalAlignment = VerticalAlignment.Center, Child = badgeText };
            Grid.SetColumn(badge, 2);
            BindPath(badge, Visual.IsVisibleProperty, "HasBadge");
            grid.Children.Add(badge);

            button.Content = grid;
            return button;
        }

        /// <summary>The toast card of ShellViewBuilder; its bindings resolve against the toast.</summary>
        private static Control BuildToastItem(ToastViewModel toast) => ShellViewBuilder.BuildToastCard();

        /// <summary>
        /// The template factory builds a new WrapPanel each time it is applied. ItemSpacing puts 14
        /// between neighbouring segments.
        /// </summary>
        private static Panel? BuildFooterItemsPanel() => new WrapPanel { ItemSpacing = 14, VerticalAlignment = VerticalAlignment.Center };

        /// <summary>A footer segment is fixed text: Strong makes it bold, Success and Warning colour it.</summary>
        private static Control BuildFooterSegmentItem(FooterSegment segment)
        {
            // Values are read once, when the item is built. A null segment gives an empty text
            // block in the Muted colour.
            var text = new TextBlock { Text = segment?.Text, FontSize = 12.5, VerticalAlignment = VerticalAlignment.Center };
            if (segment?.Strong == true) text.FontWeight = FontWeight.SemiBold;
            // Success is checked before Warning. A segment with both set to true gets IdleText,
            // one with only Warning gets BusyText, and one with neither gets Muted.
            BindResource(text, TextBlock.ForegroundProperty,
                segment?.Success == true ? "IdleText" : segment?.Warning == true ? "BusyText" : "Muted");
            return text;
        }

        /// <summary>
        /// Builds one theme segment that runs SetThemeCommand with its mode and highlights itself
        /// from the flag named by activePath.
        /// </summary>
        private static Button ThemeButton(ThemeMode mode, string activePath, string tip, string iconKey)
        {
            var button = new Button { Classes = { "seg" } };
            // Each segment highlights itself from its own IsLight/IsDark/IsSystem flag. Exactly one should be
            // true for the switch to read as a single choice.
            button.BindClass("on", new Binding(activePath), null!);
            BindPath(button, Button.CommandProperty, "SetThemeCommand");
            // The mode is assigned directly as a fixed value rather than bound, because each
            // segment always sets the same theme.
            button.CommandParameter = mode;
            ToolTip.SetTip(button, tip);
            button.Content = Icon(iconKey);
            return button;
        }

        /// <summary>
        /// Builds a profile menu item showing an icon and fixed text. The commandPath binds against
        /// the inherited shell DataContext.
        /// </summary>
        private static Button ProfileMenuButton(string iconKey, string text, string commandPath)
        {
            var button = new Button { Classes = { "menuitem" } };
            BindPath(button, Button.CommandProperty, commandPath);
            var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
            content.Children.Add(Icon(iconKey));
            content.Children.Add(new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center });
            button.Content = content;
            return button;
        }

        /// <summary>
        /// Builds a Path with the "icon" style class whose geometry comes from the resource with
        /// the given key, looked up dynamically.
        /// </summary>
        private static ShapePath Icon(string resourceKey)
        {
            var icon = new ShapePath();
            icon.Classes.Add("icon");
            BindResource(icon, ShapePath.DataProperty, resourceKey);
            return icon;
        }

        private static void BindPath(AvaloniaObject target, AvaloniaProperty property, string path)
        {
            // The path resolves against the inherited DataContext.
            target.Bind(property, new Binding(path));
        }

        /// <summary>
        /// DynamicResourceExtension resolves the key from the target's resource scope once the
        /// target is in the tree, and applies the new value again when the resources change, for
        /// example after a theme switch.
        /// </summary>
        private static void BindResource(AvaloniaObject target, AvaloniaProperty property, string resourceKey)
        {
            target.Bind(property, new DynamicResourceExtension(resourceKey));
        }
    }
}
