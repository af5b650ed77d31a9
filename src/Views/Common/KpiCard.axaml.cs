/*
 * Shows a card with three nullable string styled properties (label, value and caption) that the
 * markup loaded by InitializeComponent can bind to, and that callers set like any other Avalonia
 * property.
 */
namespace ObreNia.Desktop.Views.Common;

using Avalonia;
using Avalonia.Controls;

/// <summary>Stat card: label + value + optional caption.</summary>
public partial class KpiCard : UserControl
{
    public KpiCard()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Registered against KpiCard so that styles, bindings and XAML attributes can target it. Its
    /// default value is null.
    /// </summary>
    public static readonly StyledProperty<string?> LabelProperty =
        AvaloniaProperty.Register<KpiCard, string?>(nameof(Label));

    public string? Label
    {
        get => GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public static readonly StyledProperty<string?> ValueProperty =
        AvaloniaProperty.Register<KpiCard, string?>(nameof(Value));

    public string? Value
    {
        get => GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public static readonly StyledProperty<string?> CaptionProperty =
        AvaloniaProperty.Register<KpiCard, string?>(nameof(Caption));

    public string? Caption
    {
        get => GetValue(CaptionProperty);
        set => SetValue(CaptionProperty, value);
    }
}
