/*
 * Builds the app's light and dark colour resources and its icon geometries when App is
 * constructed, and defines two small classes: an event hub and a bag of shared services. The
 * constructor turns each ThemeBrushes row into one brush per variant and stores them in the Light
 * and Dark theme dictionaries, so a resource key resolves to the brush for the active theme. Icons
 * go into the shared resources because they don't vary by theme. AppServices gathers the API
 * client, session, UI helpers and one AppEvents instance that all holders of it share.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using System.Runtime.InteropServices;

namespace ObreNia.Desktop;

public partial class App : Application
{
    /// <summary>
    /// Each row is a resource key with an ARGB colour for light and for dark. The top byte is
    /// alpha, so rows whose top byte is below 0xFF give translucent brushes. Adding a row makes the
    /// key available in both variants.
    /// </summary>
    private static readonly (string Key, uint Light, uint Dark)[] ThemeBrushes =
    {
        ("AppBackgroundBrush", 0xFFF3F6F9, 0xFF0B1220),
        ("SurfaceBrush", 0xFFFFFFFF, 0xFF131C2E),
        ("SurfaceAltBrush", 0xFFF1F4F7, 0xFF1B2740),
        ("BorderBrush", 0xFFE6EBF0, 0xFF243352),
        ("TextPrimaryBrush", 0xFF0F172A, 0xFFE7EDF7),
        ("TextSecondaryBrush", 0xFF64748B, 0xFF93A1B8),
        ("DividerBrush", 0xFFE2E8F0, 0xFF26334F),
        ("AccentBrush", 0xFF2FA8BD, 0xFF2FA8BD),
        ("AccentHoverBrush", 0xFF258FA2, 0xFF3DB9CE),
        ("AccentPressedBrush", 0xFF1F7C8D, 0xFF258FA2),
        ("AccentSoftBorderBrush", 0xFFA9D9E2, 0xFF27505A),
        ("AccentSoftBrush", 0xFFE3F4F7, 0xFF12343C),
        ("AccentTextBrush", 0xFF1F8196, 0xFF7FD6E4),
        ("WarningBrush", 0xFFF59E0B, 0xFFF59E0B),
        ("WarningSoftBrush", 0xFFFEF3C7, 0xFF3A2A08),
        ("WarningTextBrush", 0xFFB45309, 0xFFFBBF24),
        ("SuccessBrush", 0xFF22C55E, 0xFF22C55E),
        ("SuccessSoftBrush", 0xFFD1FAE5, 0xFF0B3326),
        ("SuccessTextBrush", 0xFF047857, 0xFF34D399),
        ("MutedBrush", 0xFF94A3B8, 0xFF94A3B8),
        ("DangerSoftBrush", 0xFFFEE2E2, 0xFF3B1414),
        ("DangerTextBrush", 0xFFB91C1C, 0xFFFCA5A5),
        ("GlassSurfaceBrush", 0xF2FFFFFF, 0xEB131C2E),
        ("DangerBrush", 0xFFDC2626, 0xFFEF4444),
        ("InfoBrush", 0xFF3B82F6, 0xFF60A5FA),
        ("InfoSoftBrush", 0xFFDBEAFE, 0xFF10233F),
        ("InfoTextBrush", 0xFF1D4ED8, 0xFF93C5FD),
        ("OverlayBrush", 0x660F172A, 0x99000000),
    };

    /// <summary>
    /// Path strings in SVG path syntax, parsed once at startup into StreamGeometry resources under
    /// these keys.
    /// </summary>
    private static readonly (string Key, string Data)[] Icons =
    {
        ("IconSun", "M12 17a5 5 0 1 0 0-10 5 5 0 0 0 0 10ZM12 1v2M12 21v2M4.22 4.22l1.42 1.42M18.36 18.36l1.42 1.42M1 12h2M21 12h2M4.22 19.78l1.42-1.42M18.36 5.64l1.42-1.42"),
        ("IconMoon", "M21 12.79A9 9 0 1 1 11.21 3 7 7 0 0 0 21 12.79Z"),
        ("IconMonitor", "M2 3h20v14H2ZM8 21h8M12 17v4"),
        ("IconWallet", "M20 12V8H6a2 2 0 0 1-2-2c0-1.1.9-2 2-2h12v4M4 6v12c0 1.1.9 2 2 2h14v-4M18 12a2 2 0 0 0 0 4h4v-4Z"),
        ("IconLogout", "M9 21H5a2 2 0 0 1-2-2V5a2 2 0 0 1 2-2h4M16 17l5-5-5-5M21 12H9"),
        ("IconUser", "M20 21v-2a4 4 0 0 0-4-4H8a4 4 0 0 0-4 4v2M12 11a4 4 0 1 0 0-8 4 4 0 0 0 0 8Z"),
        ("IconRefresh", "M23 4v6h-6M1 20v-6h6M3.51 9a9 9 0 0 1 14.85-3.36L23 10M1 14l4.64 4.36A9 9 0 0 0 20.49 15"),
        ("IconChevronDown", "M6 9l6 6 6-6"),
    };

    public App()
    {
        var light = new ResourceDictionary();
        var dark = new ResourceDictionary();
        // A duplicate key would not throw, because the indexer overwrites and the later row wins.
        foreach (var (key, lightColor, darkColor) in ThemeBrushes)
        {
            light[key] = new SolidColorBrush(Color.FromUInt32(lightColor));
            dark[key] = new SolidColorBrush(Color.FromUInt32(darkColor));
        }
        // Registering whole dictionaries per ThemeVariant lets dynamic lookups of these keys
        // switch brushes when the theme variant changes.
        Resources.ThemeDictionaries[ThemeVariant.Light] = light;
        Resources.ThemeDictionaries[ThemeVariant.Dark] = dark;

        // Icons go straight into the root Resources, so they are the same in both themes.
        foreach (var (key, data) in Icons)
            Resources[key] = StreamGeometry.Parse(data);
    }
}

public sealed class AppEvents
{
    public event System.Action<string, string>? OrderCreated;
    public event System.Action<System.Guid>? OrderUpdated;
    public event System.Action<int>? UnreadNotificationsChanged;
    public event System.Action<decimal>? BalanceChanged;
    public event System.Action? CouriersChanged;
    public event System.Action? PhotoChanged;
    public event System.Action? BadWeatherChanged;

    /// <summary>
    /// Each Raise method runs the handlers synchronously on the caller's thread. With no
    /// subscribers, the null-conditional call does nothing.
    /// </summary>
    public void RaiseOrderCreated(string restaurant, string orderNumber) => OrderCreated?.Invoke(restaurant, orderNumber);
    public void RaiseOrderUpdated(System.Guid orderId) => OrderUpdated?.Invoke(orderId);
    public void RaiseUnreadNotifications(int count) => UnreadNotificationsChanged?.Invoke(count);
    public void RaiseBalance(decimal credit) => BalanceChanged?.Invoke(credit);
    public void RaiseCouriersChanged() => CouriersChanged?.Invoke();
    public void RaisePhotoChanged() => PhotoChanged?.Invoke();

    public void RaiseBadWeatherChanged() => BadWeatherChanged?.Invoke();
}

public sealed class AppServices
{
    /// <summary>
    /// Because these members are required and init-only, an AppServices can't be created without an
    /// API client and a session set in the object initializer.
    /// </summary>
    public required ObreNia.Desktop.Services.Api.IPanelApi Api { get; init; }
    public required ObreNia.Desktop.Models.LoginSession Session { get; init; }
    /// <summary>
    /// Stays settable after construction and may be null, so a caller has to allow for it being
    /// unset.
    /// </summary>
    public System.Action<string>? NavigateTo { get; set; }
    public ObreNia.Desktop.Services.UI.ToastService Toasts { get; } = new();
    public ObreNia.Desktop.Services.UI.DialogService Dialogs { get; } = new();
    /// <summary>
    /// Files can be replaced at construction. Toasts, Dialogs, Events and Reports are created fresh
    /// for each AppServices and can't be replaced.
    /// </summary>
    public ObreNia.Desktop.Services.UI.FilePickerService Files { get; init; } = new();
    public AppEvents Events { get; } = new();
    public ObreNia.Desktop.Services.ReportBuilder Reports { get; } = new();
}
