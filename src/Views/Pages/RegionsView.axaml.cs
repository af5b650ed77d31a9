/*
 * Builds the regions and fees page entirely in code as one scrolling stack: error and bad-weather
 * banners, a courier capacity editor, a two-tab bar, an empty-plan card and two district tables.
 * The view keeps no state of its own. Visibility, text, enabled state and commands come from
 * string-path bindings such as HasError, RegionsTab, PricesTab and Districts, resolved against
 * whatever DataContext is set. Three helpers (Bound, WithClasses, WithResource) return the element
 * they change, so construction can stay nested in expressions. Both tab panels share
 * BuildDistrictTable and BuildPlanWarningBanner and differ only in columns, titles and row
 * templates.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using ObreNia.Desktop.ViewModels.Pages;

namespace ObreNia.Desktop.Views.Pages;

/// <summary>
/// Bölgeler + Ücretler — çalışma planı (ilçeler), kurye kapasitesi ve kötü hava modu.
/// </summary>
public partial class RegionsView : UserControl
{
    /// <summary>
    /// The visual tree is created once, here. Its bindings resolve only when a DataContext arrives,
    /// so the view can be built before its view model exists.
    /// </summary>
    public RegionsView()
    {
        BuildLayout();
    }

    private void BuildLayout()
    {
        // The order of the children is the on-screen order from top to bottom. Both tab panels are
        // always added; only one is shown, through their RegionsTab and PricesTab bindings.
        var root = new StackPanel { Margin = new Thickness(28, 0, 28, 28), Spacing = 16 };

        root.Children.Add(BuildErrorBanner());
        root.Children.Add(BuildBadWeatherBanner());
        root.Children.Add(BuildCapacityCard());
        root.Children.Add(BuildTabBar());
        root.Children.Add(BuildEmptyPlanCard());
        root.Children.Add(BuildRegionsPanel());
        root.Children.Add(BuildFeesPanel());

        // A StackPanel measures its children with unbounded height. Without this ScrollViewer,
        // content taller than the window would be cut off instead of scrolling.
        Content = new ScrollViewer
        {
            VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto,
            Content = root
        };
    }

    private static Control BuildErrorBanner()
    {
        var banner = WithClasses(new Border(), "banner", "danger");
        // The error text and its visibility come from two separate properties, HasError and
        // ErrorMessage. The banner stays hidden whenever HasError is false, whatever the message
        // holds.
        Bound(banner, Visual.IsVisibleProperty, "HasError");
        banner.Child = Bound(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "ErrorMessage");
        return banner;
    }

    private static Control BuildBadWeatherBanner()
    {
        var banner = WithClasses(new Border(), "banner", "warning");
        // Only visibility is bound here; the warning text is fixed.
        Bound(banner, Visual.IsVisibleProperty, "BadWeatherActive");
        banner.Child = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Text = "Kötü hava modu aktif. İlave ücret tanımlı ilçelerdeki teslimatlarda kurye ödemesine ilave ücret eklenir."
        };
        return banner;
    }

    private static Control BuildCapacityCard()
    {
        // The info column takes all remaining width. The editor and the save button each size to
        // their content in the two Auto columns.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"), ColumnSpacing = 12 };

        var info = new StackPanel { Spacing = 2, VerticalAlignment = VerticalAlignment.Center };
        info.Children.Add(new TextBlock { Text = "Kurye kapasitesi", FontWeight = FontWeight.SemiBold, FontSize = 15 });

        var hint = WithClasses(new TextBlock { TextWrapping = TextWrapping.Wrap }, "muted", "small");
        Bound(hint, TextBlock.TextProperty, "CapacityHint");
        // The hint and the failure text follow two independent flags, CapacityLoaded and
        // CapacityLoadFailed. While both are false, for example before loading finishes, neither
        // line shows.
        Bound(hint, Visual.IsVisibleProperty, "CapacityLoaded");
        info.Children.Add(hint);

        var loadFailed = WithClasses(new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Text = "Kurye kapasitesi okunamadı. Sayfayı yenileyin."
        }, "small");
        // WithResource follows the Danger resource rather than copying it once, so the colour
        // changes with the theme.
        WithResource(loadFailed, TextBlock.ForegroundProperty, "Danger");
        Bound(loadFailed, Visual.IsVisibleProperty, "CapacityLoadFailed");
        info.Children.Add(loadFailed);
        grid.Children.Add(info);

        var editor = new StackPanel
        {
            [Grid.ColumnProperty] = 1,
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 4, 0, 0)
        };
        // Capacity is limited to whole numbers from 1 to 12; integer parsing and the "0" format
        // keep fractional input out of the editor. The range is left to the save command, which
        // names it: a Minimum/Maximum here would keep a typed 15 in the box while saving the old value.
        var capacity = new NumericUpDown
        {
            Width = 130,
            Increment = 1,
            FormatString = "0",
            ParsingNumberStyle = System.Globalization.NumberStyles.Integer
        };
        Bound(capacity, NumericUpDown.ValueProperty, "CapacityInput");
        // The editor stays disabled until CapacityLoaded is true. This keeps input out of the box
        // before the stored value has arrived.
        Bound(capacity, InputElement.IsEnabledProperty, "CapacityLoaded");
        AutomationProperties.SetName(capacity, "Kurye kapasitesi");
        editor.Children.Add(capacity);

        var capacityError = WithClasses(new TextBlock { Width = 130, TextWrapping = TextWrapping.Wrap }, "small");
        WithResource(capacityError, TextBlock.ForegroundProperty, "Danger");
        Bound(capacityError, TextBlock.TextProperty, "CapacityError");
        Bound(capacityError, Visual.IsVisibleProperty, "HasCapacityError");
        editor.Children.Add(capacityError);
        grid.Children.Add(editor);

        var save = WithClasses(new Button
        {
            [Grid.ColumnProperty] = 2,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 4, 0, 0),
            Content = new TextBlock { Text = "Kaydet", Foreground = Brushes.White }
        }, "primary", "compact");
        // The save button has no enabled binding of its own. Whether saving can run is left to
        // SaveCapacityCommand.
        Bound(save, Button.CommandProperty, "SaveCapacityCommand");
        grid.Children.Add(save);

        return WithClasses(new Border { Padding = new Thickness(20, 16, 20, 16), Child = grid }, "card");
    }

    private static Control BuildTabBar()
    {
        var tabs = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 24 };
        // Each tab takes its title, the boolean property that marks it active and the command that
        // switches to it.
        tabs.Children.Add(BuildTab("Bölgeler", "RegionsTab", "ShowRegionsCommand"));
        tabs.Children.Add(BuildTab("Ücretler", "PricesTab", "ShowPricesCommand"));

        var bar = new Border { BorderThickness = new Thickness(0, 0, 0, 1), Child = tabs };
        WithResource(bar, Border.BorderBrushProperty, "Line");
        return bar;
    }

    private static Button BuildTab(string title, string activePath, string commandPath)
    {
        var tab = WithClasses(new Button { Content = new TextBlock { Text = title } }, "pagetab");
        // BindClass adds or removes the "active" style class as the bound boolean changes. No
        // anchor is passed.
        tab.BindClass("active", new Binding(activePath), null);
        Bound(tab, Button.CommandProperty, commandPath);
        return tab;
    }

    private static Control BuildEmptyPlanCard()
    {
        var card = WithClasses(new Border
        {
            Padding = new Thickness(26),
            Child = WithClasses(new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Text = "Henüz çalışma planınızda ilçe yok. Bölgeler sekmesindeki Yeni Bölge düğmesiyle il ve ilçe seçerek başlayın."
            }, "muted")
        }, "card");
        // The empty-plan card is bound to IsEmpty, not to a tab flag. It therefore shows under the
        // tab bar whichever tab is active.
        Bound(card, Visual.IsVisibleProperty, "IsEmpty");
        return card;
    }

    private Control BuildRegionsPanel()
    {
        var panel = new StackPanel { Spacing = 16 };
        // The whole regions panel is bound to RegionsTab; the fees panel uses PricesTab the same
        // way.
        Bound(panel, Visual.IsVisibleProperty, "RegionsTab");

        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 10 };
        header.Children.Add(WithClasses(new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            Text = "Hizmet verdiğiniz ilçeler. İlçenin tamamına ya da yalnız seçtiğiniz mahallelere hizmet verebilirsiniz; ücretleri Ücretler sekmesinde girersiniz."
        }, "muted"));

        var addRegion = WithClasses(new Button
        {
            [Grid.ColumnProperty] = 1,
            Content = BuildIconLabel("IconPlus", new TextBlock { Text = "Yeni Bölge", Foreground = Brushes.White })
        }, "primary", "compact");
        Bound(addRegion, Button.CommandProperty, "AddRegionCommand");
        header.Children.Add(addRegion);
        panel.Children.Add(header);

        panel.Children.Add(BuildPlanWarningBanner());

        // Four column sizes match the four titles. The last, Auto column holds the actions header,
        // which is fixed at 370 pixels wide.
        panel.Children.Add(BuildDistrictTable(
            "1.4*,1.8*,1.3*,Auto",
            new[] { "İLÇE", "HİZMET VERİLEN MAHALLELER", "SİPARİŞ ALIMI", "İŞLEMLER" },
            370,
            new FuncDataTemplate<DistrictRowViewModel>((row, _) => BuildRegionRow(row))));

        return panel;
    }

    private Control BuildFeesPanel()
    {
        var panel = new StackPanel { Spacing = 16 };
        Bound(panel, Visual.IsVisibleProperty, "PricesTab");

        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), ColumnSpacing = 10 };
        header.Children.Add(WithClasses(new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            Text = "Ücret türü firma genelinde tektir (Toplu Fiyat Kuralı); tutarları ilçeye göre değiştirebilirsiniz. Mağazaya özel restoran ücretini Mağazalarım'dan girersiniz."
        }, "muted"));

        var actions = new StackPanel { [Grid.ColumnProperty] = 1, Orientation = Orientation.Horizontal, Spacing = 10 };

        var bulkPricing = WithClasses(new Button
        {
            Content = BuildIconLabel("IconPlus", new TextBlock { Text = "Toplu Fiyat Kuralı", Foreground = Brushes.White })
        }, "primary", "compact");
        Bound(bulkPricing, Button.CommandProperty, "GeneralRuleCommand");
        // Bulk pricing is disabled while HasRows is false, so no rule can be opened without
        // districts.
        Bound(bulkPricing, InputElement.IsEnabledProperty, "HasRows");
        actions.Children.Add(bulkPricing);

        var badge = WithClasses(new Border
        {
            Padding = new Thickness(8, 1, 8, 1),
            Child = Bound(new TextBlock(), TextBlock.TextProperty, "BadWeatherBadge")
        }, "badge");
        // The badge turns red through the "danger" class only while bad-weather mode is active;
        // its text comes separately from BadWeatherBadge.
        badge.BindClass("danger", new Binding("BadWeatherActive"), null);

        // BuildIconLabel returns a horizontal StackPanel, so the badge added next sits after the
        // icon and the label.
        var badWeatherContent = BuildIconLabel("IconCloudRain", new TextBlock { Text = "Kötü Hava Modu" });
        badWeatherContent.Children.Add(badge);
        var badWeather = WithClasses(new Button { Content = badWeatherContent }, "soft");
        Bound(badWeather, Button.CommandProperty, "OpenBadWeatherCommand");
        actions.Children.Add(badWeather);

        header.Children.Add(actions);
        panel.Children.Add(header);

        var infoBanner = WithClasses(new Border(), "banner", "info");
        // The firm-wide rule text shows only while there are rows to apply it to.
        Bound(infoBanner, Visual.IsVisibleProperty, "HasRows");
        infoBanner.Child = Bound(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "FirmRuleText");
        panel.Children.Add(infoBanner);

        // A control can have only one parent, so each panel builds its own warning banner instead
        // of sharing one instance.
        panel.Children.Add(BuildPlanWarningBanner());

        // Five columns with five titles. Here the actions header is 230 pixels wide; the regions
        // table uses 370.
        panel.Children.Add(BuildDistrictTable(
            "1.6*,2*,1.4*,1.2*,Auto",
            new[] { "İLÇE", "KURYE ÜCRETİ", "RESTORANDAN ALINAN", "KÖTÜ HAVA İLAVESİ", "İŞLEMLER" },
            230,
            new FuncDataTemplate<DistrictRowViewModel>((row, _) => BuildFeeRow(row))));

        return panel;
    }

    private static Control BuildPlanWarningBanner()
    {
        var banner = WithClasses(new Border(), "banner", "warning");
        // Shown only while HasMissingRules is true; the text comes from MissingRulesText.
        Bound(banner, Visual.IsVisibleProperty, "HasMissingRules");
        banner.Child = Bound(new TextBlock { TextWrapping = TextWrapping.Wrap }, TextBlock.TextProperty, "MissingRulesText");
        return banner;
    }

    private static Control BuildDistrictTable(string columns, string[] titles, double actionsWidth, IDataTemplate rowTemplate)
    {
        var headGrid = new Grid { ColumnDefinitions = new ColumnDefinitions(columns), ColumnSpacing = 12 };
        // Each title goes into the column with the same index, so titles should not outnumber the
        // column definitions. Index 0 is already a Grid's default column, so SetColumn is skipped
        // for it. For the four regions titles, "İŞLEMLER" at index 3 gets the actionsWidth of 370.
        for (var i = 0; i < titles.Length; i++)
        {
            var title = new TextBlock { Text = titles[i] };
            if (i > 0)
                Grid.SetColumn(title, i);
            if (i == titles.Length - 1)
                title.Width = actionsWidth;
            headGrid.Children.Add(title);
        }

        // This first row holds only the column titles. The district rows follow it in the
        // ItemsControl below.
        var head = WithClasses(new Border { Child = headGrid }, "rowhead");
        // The header row also binds HasRows, so it stays hidden even if the card were shown
        // some other way.
        Bound(head, Visual.IsVisibleProperty, "HasRows");

        // Each item of Districts is rendered through rowTemplate. The callers build this from a
        // FuncDataTemplate typed to DistrictRowViewModel.
        var rows = new ItemsControl { ItemTemplate = rowTemplate };
        Bound(rows, ItemsControl.ItemsSourceProperty, "Districts");

        var body = new StackPanel();
        body.Children.Add(head);
        body.Children.Add(rows);

        var card = WithClasses(new Border { Padding = new Thickness(8, 8, 8, 12), Child = body }, "card");
        // The whole card, header included, disappears when there are no rows. This leaves room for
        // the empty-plan card.
        Bound(card, Visual.IsVisibleProperty, "HasRows");
        return card;
    }

    private static StackPanel BuildIconLabel(string iconKey, TextBlock label)
    {
        // The icon shape comes from the resource named by iconKey, through the same live resource
        // binding as the colours.
        var icon = WithClasses(new Path { Width = 16, Height = 16 }, "icon");
        WithResource(icon, Path.DataProperty, iconKey);

        var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        content.Children.Add(icon);
        content.Children.Add(label);
        return content;
    }

    /// <summary>
    /// Creates a plain Binding on the path, in the property's default mode, resolved against the
    /// target's DataContext. It returns the target so the call can sit inline inside object
    /// initialisers.
    /// </summary>
    private static T Bound<T>(T target, AvaloniaProperty property, string path) where T : AvaloniaObject
    {
        target.Bind(property, new Binding(path));
        return target;
    }

    private static T WithClasses<T>(T element, params string[] classes) where T : StyledElement
    {
        // The classes are added in the given order; these names are what the styles match on, for
        // example "banner" with "danger" or "warning".
        element.Classes.AddRange(classes);
        return element;
    }

    private static T WithResource<T>(T control, AvaloniaProperty property, string key) where T : Control
    {
        // GetResourceObservable yields the resource's current value and yields again whenever the
        // resource changes. The property therefore tracks theme or resource-dictionary switches.
        control.Bind(property, control.GetResourceObservable(key));
        return control;
    }
}
