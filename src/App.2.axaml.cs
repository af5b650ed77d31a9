using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Core.Plugins;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;
using Microsoft.AspNetCore.SignalR.Client;
using ObreNia.Desktop.Views;
using Velopack;


namespace ObreNia.Desktop;

public partial class App : Application
{
    /// <summary>
    /// Builds the theme, styles and resources from code, so they all exist before the first window
    /// is created in OnFrameworkInitializationCompleted.
    /// </summary>
    public override void Initialize()
    {
       InitializeLayout();
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // Removes every binding data validator, so bindings report no validation errors from data
        // annotations, thrown exceptions or INotifyDataErrorInfo unless a validator is added back.
        BindingPlugins.DataValidators.Clear();

        // Only a classic desktop lifetime gets a main window; under any other lifetime no window
        // is created here.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Created after Initialize has run, so every style and DynamicResource key below is
            // already in place when the window first looks them up.
            desktop.MainWindow = new ObreniaWindow();
        }

        // The base call stays last so the lifetime sees the main window set above.
        base.OnFrameworkInitializationCompleted();
    }

    private void InitializeLayout()
    {
        // Default follows the operating system setting, which picks the Light or Dark dictionary
        // in CreateResources at runtime.
        RequestedThemeVariant = ThemeVariant.Default;
        // Makes ViewLocator build a control for any ViewModelBase that is used as content.
        DataTemplates.Add(new ViewLocator());

        // The Fluent theme goes first because styles added later win over it when selectors are
        // equally specific.
        Styles.Add(new FluentTheme());
        // Shared styles sit between Fluent and the styles below, so the styles in CreateStyles
        // override them on a tie.
        Styles.Add(CreateSharedStyles());
        // Added one at a time in array order, so a later style overrides an earlier one of equal
        // specificity.
        foreach (var style in CreateStyles())
            Styles.Add(style);

        // Assigned after the styles, but every colour setter is a DynamicResource, so the brushes
        // resolve when the controls are styled, not when the style is built.
        Resources = CreateResources();
    }

    /// <summary>
    /// Order matters in this array: for equal specificity the later entry wins. For example, a
    /// focused text field under the pointer matches both ":focus" and ":pointerover", and the
    /// combined FieldBorder(":focus", ":pointerover") entry, placed after them, brings back the
    /// Surface background. Colours come from DynamicResource keys only, so a key used here needs an
    /// entry in both the light and the dark dictionary, or the setter resolves to nothing. Button
    /// states are styled on the template's PART_ContentPresenter, because the Fluent button
    /// template paints that presenter itself in its pointer-over, pressed and disabled states. A
    /// setter on the Button alone would not show through in those states.
    /// </summary>
    private static Style[] CreateStyles() => new[]
    {
        CreateStyle(x => x.OfType<TextBlock>(),
            ResourceSetting(TextBlock.ForegroundProperty, "Ink")),
        CreateStyle(x => x.OfType<TextBlock>().Class("muted"),
            ResourceSetting(TextBlock.ForegroundProperty, "Muted")),
        CreateStyle(x => x.OfType<TextBlock>().Class("h1"),
            Setting(TextBlock.FontSizeProperty, 28d),
            Setting(TextBlock.FontWeightProperty, FontWeight.Bold)),
        CreateStyle(x => x.OfType<TextBlock>().Class("h2"),
            Setting(TextBlock.FontSizeProperty, 20d),
            Setting(TextBlock.FontWeightProperty, FontWeight.SemiBold)),
        CreateStyle(x => x.OfType<TextBlock>().Class("label"),
            Setting(TextBlock.FontSizeProperty, 12d),
            Setting(TextBlock.FontWeightProperty, FontWeight.SemiBold),
            ResourceSetting(TextBlock.ForegroundProperty, "Muted")),
        CreateStyle(x => x.OfType<Path>().Class("icon"),
            ResourceSetting(Shape.StrokeProperty, "Ink"),
            Setting(Shape.StrokeThicknessProperty, 2d),
            Setting(Shape.StrokeLineCapProperty, PenLineCap.Round),
            Setting(Shape.StrokeJoinProperty, PenLineJoin.Round),
            Setting(Shape.StretchProperty, Stretch.Uniform),
            Setting(Layoutable.WidthProperty, 18d),
            Setting(Layoutable.HeightProperty, 18d)),
        CreateStyle(x => x.OfType<Border>().Class("card"),
            ResourceSetting(Border.BackgroundProperty, "Surface"),
            Setting(Border.CornerRadiusProperty, new CornerRadius(20)),
            Setting(Border.BoxShadowProperty, BoxShadows.Parse("0 10 32 0 #14142238"))),

        CreateStyle(x => x.Is<TextBox>().Class("field"),
            Setting(Layoutable.MinHeightProperty, 48d),
            Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(12)),
            Setting(TemplatedControl.PaddingProperty, new Thickness(14, 0)),
            Setting(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center),
            ResourceSetting(TemplatedControl.BackgroundProperty, "SurfaceAlt"),
            ResourceSetting(TemplatedControl.ForegroundProperty, "Ink"),
            Setting(TemplatedControl.BorderBrushProperty, Brushes.Transparent),
            Setting(TemplatedControl.BorderThicknessProperty, new Thickness(1.5)),
            Setting(TemplatedControl.FontSizeProperty, 14d)),
        CreateStyle(FieldBorder(":focus"),
            ResourceSetting(Border.BackgroundProperty, "Surface"),
            ResourceSetting(Border.BorderBrushProperty, "Brand")),
        CreateStyle(FieldBorder(":pointerover"),
            ResourceSetting(Border.BackgroundProperty, "SurfaceHover")),
        CreateStyle(FieldBorder(":focus", ":pointerover"),
            ResourceSetting(Border.BackgroundProperty, "Surface")),

        CreateStyle(x => x.OfType<Button>().Class("primary"),
            ResourceSetting(TemplatedControl.BackgroundProperty, "Brand"),
            Setting(TemplatedControl.ForegroundProperty, Brushes.White),
            Setting(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
            Setting(TemplatedControl.FontSizeProperty, 14d),
            Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(12)),
            Setting(Layoutable.MinHeightProperty, 48d),
            Setting(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
            Setting(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
            Setting(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center)),
        CreateStyle(ButtonPresenter("primary", ":pointerover"),
            ResourceSetting(ContentPresenter.BackgroundProperty, "BrandHover"),
            Setting(ContentPresenter.ForegroundProperty, Brushes.White)),
        CreateStyle(ButtonPresenter("primary", ":pressed"),
            ResourceSetting(ContentPresenter.BackgroundProperty, "BrandPressed"),
            Setting(ContentPresenter.ForegroundProperty, Brushes.White)),
        CreateStyle(ButtonPresenter("primary", ":disabled"),
            ResourceSetting(ContentPresenter.BackgroundProperty, "BrandDisabled"),
            Setting(ContentPresenter.ForegroundProperty, Brushes.White)),

        CreateStyle(x => x.OfType<Button>().Class("ghost"),
            Setting(TemplatedControl.BackgroundProperty, Brushes.Transparent),
            ResourceSetting(TemplatedControl.ForegroundProperty, "BrandText"),
            Setting(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
            Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(12)),
            Setting(Layoutable.MinHeightProperty, 44d),
            Setting(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
            Setting(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
            Setting(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center)),
        CreateStyle(ButtonPresenter("ghost", ":pointerover"),
            ResourceSetting(ContentPresenter.BackgroundProperty, "BrandSoft"),
            ResourceSetting(ContentPresenter.ForegroundProperty, "BrandText")),

        CreateStyle(x => x.OfType<Button>().Class("icon"),
            ResourceSetting(TemplatedControl.BackgroundProperty, "Surface"),
            ResourceSetting(TemplatedControl.ForegroundProperty, "Ink"),
            Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(12)),
            Setting(TemplatedControl.PaddingProperty, new Thickness(14, 9)),
            Setting(TemplatedControl.FontWeightProperty, FontWeight.Medium),
            Setting(TemplatedControl.FontSizeProperty, 13d)),
        CreateStyle(ButtonPresenter("icon", ":pointerover"),
            ResourceSetting(ContentPresenter.BackgroundProperty, "SurfaceHover"),
            ResourceSetting(ContentPresenter.ForegroundProperty, "Ink")),

        CreateStyle(x => x.OfType<Button>().Class("chip"),
            ResourceSetting(TemplatedControl.BackgroundProperty, "SurfaceAlt"),
            ResourceSetting(TemplatedControl.ForegroundProperty, "Muted"),
            Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(20)),
            Setting(TemplatedControl.PaddingProperty, new Thickness(10, 7)),
            Setting(TemplatedControl.FontSizeProperty, 12.5),
            Setting(TemplatedControl.FontWeightProperty, FontWeight.SemiBold)),
        CreateStyle(ButtonPresenter("chip", ":pointerover"),
            ResourceSetting(ContentPresenter.BackgroundProperty, "SurfaceHover"),
            ResourceSetting(ContentPresenter.ForegroundProperty, "Ink")),
        CreateStyle(ButtonPresenter("chip", "on"),
            ResourceSetting(ContentPresenter.BackgroundProperty, "BrandSoft"),
            ResourceSetting(ContentPresenter.ForegroundProperty, "BrandText")),
        CreateStyle(x => x.OfType<Button>().Class("chip").Descendant().OfType<TextBlock>(),
            AncestorForegroundSetting(TextBlock.ForegroundProperty)),

        CreateStyle(x => x.OfType<Button>().Class("seg"),
            Setting(TemplatedControl.BackgroundProperty, Brushes.Transparent),
            Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(10)),
            Setting(TemplatedControl.PaddingProperty, new Thickness(9))),
        CreateStyle(ButtonPresenter("seg", ":pointerover"),
            ResourceSetting(ContentPresenter.BackgroundProperty, "SurfaceHover")),
        CreateStyle(ButtonPresenter("seg", "on"),
            ResourceSetting(ContentPresenter.BackgroundProperty, "Surface")),
        CreateStyle(x => x.OfType<Button>().Class("seg").Descendant().OfType<Path>().Class("icon"),
            ResourceSetting(Shape.StrokeProperty, "Muted")),
        CreateStyle(x => x.OfType<Button>().Class("seg").Class("on").Descendant().OfType<Path>().Class("icon"),
            ResourceSetting(Shape.StrokeProperty, "BrandText")),

        CreateStyle(x => x.OfType<Button>().Class("wallet"),
            Setting(TemplatedControl.BackgroundProperty, Brushes.Transparent),
            ResourceSetting(TemplatedControl.ForegroundProperty, "BrandText"),
            ResourceSetting(TemplatedControl.BorderBrushProperty, "Brand"),
            Setting(TemplatedControl.BorderThicknessProperty, new Thickness(1.5)),
            Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(20)),
            Setting(TemplatedControl.PaddingProperty, new Thickness(11, 5)),
            Setting(TemplatedControl.FontWeightProperty, FontWeight.Bold),
            Setting(TemplatedControl.FontSizeProperty, 11.5)),
        CreateStyle(ButtonPresenter("wallet", ":pointerover"),
            ResourceSetting(ContentPresenter.BackgroundProperty, "BrandSoft"),
            ResourceSetting(ContentPresenter.ForegroundProperty, "BrandText"),
            ResourceSetting(ContentPresenter.BorderBrushProperty, "Brand")),
        CreateStyle(x => x.OfType<Button>().Class("wallet").Descendant().OfType<Path>().Class("icon"),
            ResourceSetting(Shape.StrokeProperty, "BrandText"),
            Setting(Layoutable.WidthProperty, 14d),
            Setting(Layoutable.HeightProperty, 14d)),
        CreateStyle(x => x.OfType<Button>().Class("wallet").Descendant().OfType<TextBlock>(),
            ResourceSetting(TextBlock.ForegroundProperty, "BrandText")),

        CreateStyle(x => x.OfType<Button>().Class("weather"),
            Setting(TemplatedControl.BackgroundProperty, Brushes.Transparent),
            ResourceSetting(TemplatedControl.BorderBrushProperty, "Line"),
            Setting(TemplatedControl.BorderThicknessProperty, new Thickness(1.5)),
            Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(20)),
            Setting(TemplatedControl.PaddingProperty, new Thickness(11, 5)),
            Setting(TemplatedControl.FontWeightProperty, FontWeight.Bold),
            Setting(TemplatedControl.FontSizeProperty, 11.5)),
        CreateStyle(ButtonPresenter("weather"),
            Setting(ContentPresenter.BackgroundProperty, Brushes.Transparent),
            ResourceSetting(ContentPresenter.BorderBrushProperty, "Line")),
        CreateStyle(ButtonPresenter("weather", ":pointerover"),
            ResourceSetting(ContentPresenter.BackgroundProperty, "SurfaceAlt")),
        CreateStyle(x => x.OfType<Button>().Class("weather").Descendant().OfType<Path>().Class("icon"),
            ResourceSetting(Shape.StrokeProperty, "Muted"),
            Setting(Layoutable.WidthProperty, 14d),
            Setting(Layoutable.HeightProperty, 14d)),
        CreateStyle(x => x.OfType<Button>().Class("weather").Descendant().OfType<TextBlock>(),
            ResourceSetting(TextBlock.ForegroundProperty, "Muted")),
        CreateStyle(ButtonPresenter("weather", "on"),
            ResourceSetting(ContentPresenter.BackgroundProperty, "BusySoft"),
            ResourceSetting(ContentPresenter.BorderBrushProperty, "Busy")),
        CreateStyle(ButtonPresenter("weather", "on", ":pointerover"),
            ResourceSetting(ContentPresenter.BackgroundProperty, "BusySoft"),
            ResourceSetting(ContentPresenter.BorderBrushProperty, "Busy")),
        CreateStyle(x => x.OfType<Button>().Class("weather").Class("on").Descendant().OfType<Path>().Class("icon"),
            ResourceSetting(Shape.StrokeProperty, "BusyText")),
        CreateStyle(x => x.OfType<Button>().Class("weather").Class("on").Descendant().OfType<TextBlock>(),
            ResourceSetting(TextBlock.ForegroundProperty, "BusyText")),

        CreateStyle(x => x.OfType<Button>().Class("pagetab"),
            Setting(TemplatedControl.BackgroundProperty, Brushes.Transparent),
            Setting(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 2)),
            Setting(TemplatedControl.BorderBrushProperty, Brushes.Transparent),
            Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(0)),
            Setting(TemplatedControl.PaddingProperty, new Thickness(4, 10)),
            Setting(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
            Setting(TemplatedControl.FontSizeProperty, 14d)),
        CreateStyle(ButtonPresenter("pagetab"),
            Setting(ContentPresenter.BackgroundProperty, Brushes.Transparent),
            Setting(ContentPresenter.BorderBrushProperty, Brushes.Transparent)),
        CreateStyle(x => x.OfType<Button>().Class("pagetab").Descendant().OfType<TextBlock>(),
            ResourceSetting(TextBlock.ForegroundProperty, "Muted")),
        CreateStyle(x => x.OfType<Button>().Class("pagetab").Class(":pointerover").Descendant().OfType<TextBlock>(),
            ResourceSetting(TextBlock.ForegroundProperty, "Ink")),
        CreateStyle(ButtonPresenter("pagetab", "active"),
            ResourceSetting(ContentPresenter.BorderBrushProperty, "Brand")),
        CreateStyle(ButtonPresenter("pagetab", "active", ":pointerover"),
            ResourceSetting(ContentPresenter.BorderBrushProperty, "Brand")),
        CreateStyle(x => x.OfType<Button>().Class("pagetab").Class("active").Descendant().OfType<TextBlock>(),
            ResourceSetting(TextBlock.ForegroundProperty, "BrandText")),

        CreateStyle(x => x.OfType<Button>().Class("profile"),
            Setting(TemplatedControl.BackgroundProperty, Brushes.Transparent),
            Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(24)),
            Setting(TemplatedControl.PaddingProperty, new Thickness(4, 4, 10, 4))),
        CreateStyle(ButtonPresenter("profile", ":pointerover"),
            ResourceSetting(ContentPresenter.BackgroundProperty, "SurfaceHover")),

        CreateStyle(x => x.OfType<Button>().Class("menuitem"),
            Setting(TemplatedControl.BackgroundProperty, Brushes.Transparent),
            ResourceSetting(TemplatedControl.ForegroundProperty, "Ink"),
            Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(10)),
            Setting(TemplatedControl.PaddingProperty, new Thickness(12, 10)),
            Setting(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
            Setting(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Left),
            Setting(TemplatedControl.FontWeightProperty, FontWeight.Medium)),
        CreateStyle(ButtonPresenter("menuitem", ":pointerover"),
            ResourceSetting(ContentPresenter.BackgroundProperty, "SurfaceHover"),
            ResourceSetting(ContentPresenter.ForegroundProperty, "Ink")),
        CreateStyle(ButtonPresenter("menuitem", ":disabled"),
            Setting(ContentPresenter.BackgroundProperty, Brushes.Transparent),
            ResourceSetting(ContentPresenter.ForegroundProperty, "Muted")),
        CreateStyle(x => x.OfType<Button>().Class("menuitem").Descendant().OfType<TextBlock>(),
            AncestorForegroundSetting(TextBlock.ForegroundProperty)),
        CreateStyle(x => x.OfType<Button>().Class("menuitem").Descendant().OfType<Path>().Class("icon"),
            AncestorForegroundSetting(Shape.StrokeProperty)),

        CreateStyle(x => x.OfType<MenuFlyoutPresenter>().Class("rowmenu"),
            ResourceSetting(TemplatedControl.BackgroundProperty, "Surface"),
            ResourceSetting(TemplatedControl.BorderBrushProperty, "Line"),
            Setting(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
            Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(14)),
            Setting(TemplatedControl.PaddingProperty, new Thickness(6)),
            Setting(Layoutable.MinWidthProperty, 230d)),
        CreateStyle(x => x.OfType<MenuFlyoutPresenter>().Class("rowmenu").Descendant().OfType<MenuItem>(),
            Setting(TemplatedControl.PaddingProperty, new Thickness(10, 9)),
            Setting(Layoutable.MarginProperty, new Thickness(0, 1)),
            Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(10)),
            Setting(TemplatedControl.FontSizeProperty, 13.5),
            Setting(TemplatedControl.FontWeightProperty, FontWeight.Medium),
            ResourceSetting(TemplatedControl.ForegroundProperty, "Ink")),
        CreateStyle(x => Selectors.Or(
                RowMenuItem(x, ":pointerover").Template().OfType<Border>().Name("PART_LayoutRoot"),
                RowMenuItem(x, ":selected").Template().OfType<Border>().Name("PART_LayoutRoot")),
            ResourceSetting(Border.BackgroundProperty, "BrandSoft")),
        CreateStyle(x => Selectors.Or(
                RowMenuItem(x, ":pointerover").Template().OfType<ContentPresenter>().Name("PART_HeaderPresenter"),
                RowMenuItem(x, ":selected").Template().OfType<ContentPresenter>().Name("PART_HeaderPresenter")),
            ResourceSetting(ContentPresenter.ForegroundProperty, "BrandText")),

        CreateStyle(x => x.OfType<FlyoutPresenter>().Class("menu"),
            Setting(TemplatedControl.PaddingProperty, new Thickness(0)),
            ResourceSetting(TemplatedControl.BackgroundProperty, "Surface"),
            ResourceSetting(TemplatedControl.BorderBrushProperty, "Line"),
            Setting(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
            Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(16)),
            Setting(Layoutable.MinWidthProperty, 0d)),

        CreateStyle(x => x.OfType<ListBox>().Class("couriers"),
            Setting(TemplatedControl.BackgroundProperty, Brushes.Transparent),
            Setting(TemplatedControl.PaddingProperty, new Thickness(0)),
            Setting(TemplatedControl.BorderThicknessProperty, new Thickness(0))),
        CreateStyle(x => x.OfType<ListBox>().Class("couriers").Child().OfType<ListBoxItem>(),
            Setting(TemplatedControl.PaddingProperty, new Thickness(0)),
            Setting(Layoutable.MarginProperty, new Thickness(0, 0, 0, 4)),
            Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(14))),
        CreateStyle(x => x.OfType<ListBox>().Class("couriers").Child().OfType<ListBoxItem>().Class(":pointerover")
                .Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"),
            ResourceSetting(ContentPresenter.BackgroundProperty, "SurfaceHover")),
        CreateStyle(x => x.OfType<ListBox>().Class("couriers").Child().OfType<ListBoxItem>().Class(":selected")
                .Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"),
            ResourceSetting(ContentPresenter.BackgroundProperty, "BrandSoft")),

        CreateStyle(x => x.OfType<Border>().Class("avatar"),
            Setting(Layoutable.WidthProperty, 42d),
            Setting(Layoutable.HeightProperty, 42d),
            Setting(Border.CornerRadiusProperty, new CornerRadius(21)),
            ResourceSetting(Border.BackgroundProperty, "SurfaceAlt")),
        CreateStyle(x => x.OfType<Border>().Class("avatar").Child().OfType<TextBlock>(),
            Setting(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center),
            Setting(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
            Setting(TextBlock.FontWeightProperty, FontWeight.Bold),
            Setting(TextBlock.FontSizeProperty, 14d),
            ResourceSetting(TextBlock.ForegroundProperty, "Muted")),
        CreateStyle(x => x.OfType<Border>().Class("avatar").Class("busy"),
            ResourceSetting(Border.BackgroundProperty, "BusySoft")),
        CreateStyle(x => x.OfType<Border>().Class("avatar").Class("busy").Child().OfType<TextBlock>(),
            ResourceSetting(TextBlock.ForegroundProperty, "BusyText")),
        CreateStyle(x => x.OfType<Border>().Class("avatar").Class("idle"),
            ResourceSetting(Border.BackgroundProperty, "IdleSoft")),
        CreateStyle(x => x.OfType<Border>().Class("avatar").Class("idle").Child().OfType<TextBlock>(),
            ResourceSetting(TextBlock.ForegroundProperty, "IdleText")),

        CreateStyle(x => x.OfType<Ellipse>().Class("dot"),
            Setting(Layoutable.WidthProperty, 8d),
            Setting(Layoutable.HeightProperty, 8d),
            ResourceSetting(Shape.FillProperty, "Offline")),
        CreateStyle(x => x.OfType<Ellipse>().Class("dot").Class("busy"),
            ResourceSetting(Shape.FillProperty, "Busy")),
        CreateStyle(x => x.OfType<Ellipse>().Class("dot").Class("idle"),
            ResourceSetting(Shape.FillProperty, "Idle")),

        CreateStyle(x => x.OfType<Border>().Class("badge"),
            Setting(Border.CornerRadiusProperty, new CornerRadius(20)),
            Setting(Decorator.PaddingProperty, new Thickness(10, 4)),
            ResourceSetting(Border.BackgroundProperty, "SurfaceAlt")),
        CreateStyle(x => x.OfType<Border>().Class("badge").Class("busy"),
            ResourceSetting(Border.BackgroundProperty, "BusySoft")),
        CreateStyle(x => x.OfType<Border>().Class("badge").Class("idle"),
            ResourceSetting(Border.BackgroundProperty, "IdleSoft")),
        CreateStyle(x => x.OfType<Border>().Class("badge").Class("busy").Descendant().OfType<TextBlock>(),
            ResourceSetting(TextBlock.ForegroundProperty, "BusyText")),
        CreateStyle(x => x.OfType<Border>().Class("badge").Class("idle").Descendant().OfType<TextBlock>(),
            ResourceSetting(TextBlock.ForegroundProperty, "IdleText")),
    };

    /// <summary>
    /// Builds one resource tree. Theme-dependent brushes live in the Light and Dark
    /// ThemeDictionaries, and accent colours and icons are shared by both variants.
    /// </summary>
    private static ResourceDictionary CreateResources()
    {
        var resources = new ResourceDictionary();
        // Shared resources are merged in, so any key also defined directly in this dictionary or
        // in its theme dictionaries is found there first.
        resources.MergedDictionaries.Add(CreateSharedResources());

        // Every key added to the light dictionary must also be added to the dark one. A
        // DynamicResource looks up the key in the active variant, so a key present in only one
        // variant leaves the property unset in the other.
        var light = new ResourceDictionary();
        ((IThemeVariantProvider)light).Key = ThemeVariant.Light;
        // AddDeferred runs the factory on the first lookup only, so a brush is built just for the
        // variant actually shown.
        light.AddDeferred("Canvas", _ => CreateLightCanvas());
        light.AddDeferred("Surface", _ => CreateLightSurface());
        light.AddDeferred("SurfaceAlt", _ => CreateLightSurfaceAlt());
        light.AddDeferred("SurfaceHover", _ => CreateLightSurfaceHover());
        light.AddDeferred("Ink", _ => CreateLightInk());
        light.AddDeferred("Muted", _ => CreateLightMuted());
        light.AddDeferred("Line", _ => CreateLightLine());
        light.AddDeferred("Brand", _ => CreateLightBrand());
        light.AddDeferred("BrandHover", _ => CreateLightBrandHover());
        light.AddDeferred("BrandPressed", _ => CreateLightBrandPressed());
        light.AddDeferred("BrandDisabled", _ => CreateLightBrandDisabled());
        light.AddDeferred("BrandSoft", _ => CreateLightBrandSoft());
        light.AddDeferred("BrandText", _ => CreateLightBrandText());
        light.AddDeferred("Busy", _ => CreateLightBusy());
        light.AddDeferred("BusySoft", _ => CreateLightBusySoft());
        light.AddDeferred("BusyText", _ => CreateLightBusyText());
        light.AddDeferred("Idle", _ => CreateLightIdle());
        light.AddDeferred("IdleSoft", _ => CreateLightIdleSoft());
        light.AddDeferred("IdleText", _ => CreateLightIdleText());
        light.AddDeferred("Offline", _ => CreateLightOffline());
        light.AddDeferred("DangerSoft", _ => CreateLightDangerSoft());
        light.AddDeferred("Danger", _ => CreateLightDanger());
        light.AddDeferred("MapOverlay", _ => CreateLightMapOverlay());
        light.AddDeferred("DangerSolid", _ => CreateLightDangerSolid());
        light.AddDeferred("Info", _ => CreateLightInfo());
        light.AddDeferred("InfoSoft", _ => CreateLightInfoSoft());
        light.AddDeferred("InfoText", _ => CreateLightInfoText());
        light.AddDeferred("Scrim", _ => CreateLightScrim());
        // Registered under ThemeVariant.Light, the key a DynamicResource lookup uses while the
        // light variant is active.
        resources.ThemeDictionaries.Add(ThemeVariant.Light, light);

        // Mirrors the light dictionary key for key. A key added to one must be added to the other.
        var dark = new ResourceDictionary();
        ((IThemeVariantProvider)dark).Key = ThemeVariant.Dark;
        dark.AddDeferred("Canvas", _ => CreateDarkCanvas());
        dark.AddDeferred("Surface", _ => CreateDarkSurface());
        dark.AddDeferred("SurfaceAlt", _ => CreateDarkSurfaceAlt());
        dark.AddDeferred("SurfaceHover", _ => CreateDarkSurfaceHover());
        dark.AddDeferred("Ink", _ => CreateDarkInk());
        dark.AddDeferred("Muted", _ => CreateDarkMuted());
        dark.AddDeferred("Line", _ => CreateDarkLine());
        dark.AddDeferred("Brand", _ => CreateDarkBrand());
        dark.AddDeferred("BrandHover", _ => CreateDarkBrandHover());
        dark.AddDeferred("BrandPressed", _ => CreateDarkBrandPressed());
        dark.AddDeferred("BrandDisabled", _ => CreateDarkBrandDisabled());
        dark.AddDeferred("BrandSoft", _ => CreateDarkBrandSoft());
        dark.AddDeferred("BrandText", _ => CreateDarkBrandText());
        dark.AddDeferred("Busy", _ => CreateDarkBusy());
        dark.AddDeferred("BusySoft", _ => CreateDarkBusySoft());
        dark.AddDeferred("BusyText", _ => CreateDarkBusyText());
        dark.AddDeferred("Idle", _ => CreateDarkIdle());
        dark.AddDeferred("IdleSoft", _ => CreateDarkIdleSoft());
        dark.AddDeferred("IdleText", _ => CreateDarkIdleText());
        dark.AddDeferred("Offline", _ => CreateDarkOffline());
        dark.AddDeferred("DangerSoft", _ => CreateDarkDangerSoft());
        dark.AddDeferred("Danger", _ => CreateDarkDanger());
        dark.AddDeferred("MapOverlay", _ => CreateDarkMapOverlay());
        dark.AddDeferred("DangerSolid", _ => CreateDarkDangerSolid());
        dark.AddDeferred("Info", _ => CreateDarkInfo());
        dark.AddDeferred("InfoSoft", _ => CreateDarkInfoSoft());
        dark.AddDeferred("InfoText", _ => CreateDarkInfoText());
        dark.AddDeferred("Scrim", _ => CreateDarkScrim());
        // Registered under ThemeVariant.Dark. When the system or user switches variant, every
        // DynamicResource above re-resolves against this dictionary.
        resources.ThemeDictionaries.Add(ThemeVariant.Dark, dark);

        // These keys override the Fluent accent palette, so Fluent controls that are not styled
        // here still use the app's accent. Values are ARGB, with the FF alpha byte fully opaque.
        resources.Add("SystemAccentColor", Color.FromUInt32(0xFF2FA8BD));
        resources.Add("SystemAccentColorDark1", Color.FromUInt32(0xFF258FA2));
        resources.Add("SystemAccentColorDark2", Color.FromUInt32(0xFF1F7C8D));
        resources.Add("SystemAccentColorDark3", Color.FromUInt32(0xFF186676));
        resources.Add("SystemAccentColorLight1", Color.FromUInt32(0xFF4DBDD0));
        resources.Add("SystemAccentColorLight2", Color.FromUInt32(0xFF7FD6E4));
        resources.Add("SystemAccentColorLight3", Color.FromUInt32(0xFFA9E4EE));

        // Icons are outside the theme dictionaries, so one geometry is shared by both variants.
        // Their colour comes from the "icon" Path style, which binds Stroke to a themed key.
        resources.AddDeferred("IconSun", _ => CreateIconSun());
        resources.AddDeferred("IconMoon", _ => CreateIconMoon());
        resources.AddDeferred("IconMonitor", _ => CreateIconMonitor());
        resources.AddDeferred("IconWallet", _ => CreateIconWallet());
        resources.AddDeferred("IconLogout", _ => CreateIconLogout());
        resources.AddDeferred("IconUser", _ => CreateIconUser());
        resources.AddDeferred("IconRefresh", _ => CreateIconRefresh());
        resources.AddDeferred("IconChevronDown", _ => CreateIconChevronDown());

        // The caller assigns the result to Application.Resources, replacing any resources declared
        // in XAML.
        return resources;
    }

    /// <summary>
    /// Wraps a selector and a list of setters in a Style. The setters are added in the order given,
    /// so a later setter for the same property replaces an earlier one.
    /// </summary>
    private static Style CreateStyle(Func<Selector?, Selector> selector, params SetterBase[] setters)
    {
        var style = new Style(selector);
        foreach (var setter in setters)
            style.Setters.Add(setter);
        return style;
    }

    /// <summary>
    /// A fixed value that stays the same when the theme changes.
    /// </summary>
    private static Setter Setting(AvaloniaProperty property, object value) => new(property, value);

    /// <summary>
    /// A DynamicResource rather than a fixed brush, so the value is looked up again whenever the
    /// theme variant changes.
    /// </summary>
    private static Setter ResourceSetting(AvaloniaProperty property, string key) =>
        new(property, new DynamicResourceExtension(key));

    /// <summary>
    /// Binds to the Foreground of the nearest Button ancestor, so text and icons inside chip and
    /// menuitem buttons follow the colour the button's own state styles set. Outside a Button the
    /// binding finds no source.
    /// </summary>
    private static Setter AncestorForegroundSetting(AvaloniaProperty property) =>
        new(property, new Binding("Foreground")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Button) }
        });

    /// <summary>
    /// Builds a selector such as ButtonPresenter("weather", "on", ":pointerover"), which becomes
    /// Button.weather.on:pointerover /template/ ContentPresenter#PART_ContentPresenter. States are
    /// applied in the order given. With no states, the selector matches the button's presenter in
    /// every state.
    /// </summary>
    private static Func<Selector?, Selector> ButtonPresenter(string buttonClass, params string[] states) => x =>
    {
        var selector = x.OfType<Button>().Class(buttonClass);
        foreach (var state in states)
            selector = selector.Class(state);
        // PART_ContentPresenter is the name in the Fluent Button template. If a template has no
        // part with this name, the style matches nothing.
        return selector.Template().OfType<ContentPresenter>().Name("PART_ContentPresenter");
    };

    /// <summary>
    /// Same pattern for text fields: TextBox.field plus the given states, through the template,
    /// down to Border#PART_BorderElement. Is&lt;TextBox&gt; also matches subclasses of TextBox.
    /// </summary>
    private static Func<Selector?, Selector> FieldBorder(params string[] states) => x =>
    {
        var selector = x.Is<TextBox>().Class("field");
        foreach (var state in states)
            selector = selector.Class(state);
        return selector.Template().OfType<Border>().Name("PART_BorderElement");
    };

    /// <summary>
    /// Menu items inside a "rowmenu" flyout, filtered by one state, such as ":pointerover" or
    /// ":selected".
    /// </summary>
    private static Selector RowMenuItem(Selector? previous, string state) =>
        previous.OfType<MenuFlyoutPresenter>().Class("rowmenu").Descendant().OfType<MenuItem>().Class(state);
}
