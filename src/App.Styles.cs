/*
 * Builds the application's whole look in code: Initialize registers the Fluent theme, then three
 * groups of selector-based styles, then a resource dictionary that the styles read colours and
 * icons from. Most colour setters hold a DynamicResource reference to a key such as "Surface" or
 * "Brand" rather than a brush. Those keys live in a light and a dark theme dictionary, so
 * switching the theme variant re-resolves every such brush without rebuilding any style. Brushes
 * and icon geometries are added deferred and built from App.Palette's ThemeBrushes and Icons
 * tables when first looked up. Helpers such as CreateStyle, ButtonPresenter, FieldBorder and Tone
 * reduce each style to a selector plus setters.
 */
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
using Path = Avalonia.Controls.Shapes.Path;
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
    /// Avalonia calls Initialize once during startup, before any window is created, so every style,
    /// data template and resource built below already exists when the first view is templated.
    /// </summary>
    public override void Initialize()
    {
       InitializeThemeAndStyles();
    }

    /// <summary>
    /// The order of the Styles.Add calls matters: when two styles match the same control and set
    /// the same property, the one added later wins, so each group can override the groups added
    /// before it.
    /// </summary>
    private void InitializeThemeAndStyles()
    {
        // ThemeVariant.Default lets the variant follow the platform setting. Setting
        // RequestedThemeVariant to Light or Dark later makes every DynamicResource brush switch to
        // the matching theme dictionary from CreateResources.
        RequestedThemeVariant = ThemeVariant.Default;
        // The ViewLocator data template turns any content that is a ViewModelBase into its view,
        // so a view can be shown by placing its view model in a ContentControl.
        DataTemplates.Add(new ViewLocator());

        // The Fluent theme goes first and supplies the control templates, including the
        // PART_ContentPresenter, PART_BorderElement, PART_LayoutRoot and PART_HeaderPresenter
        // parts that the later template selectors reach into.
        Styles.Add(new FluentTheme());
        // Shared styles are added before CreateStyles. Where a shared style and a CreateStyles
        // style both set one property on the same element, the CreateStyles value applies.
        Styles.Add(CreateSharedStyles());
        foreach (var style in CreateStyles())
            Styles.Add(style);
        // Variant styles are added last so they can override the base styles, for example the
        // danger background of a primary button over its Brand background.
        foreach (var style in CreateVariantStyles())
            Styles.Add(style);

        // Assigning Resources replaces the application dictionary as a whole. Each key that a
        // ResourceSetting names must be reachable from what CreateResources returns for its setter
        // to take effect: either directly, in a theme dictionary, or in the merged shared icons.
        Resources = CreateResources();
    }

    /// <summary>
    /// Base styles for text, icons, cards, text fields, menus, lists, avatars, dots, badges and the
    /// button kinds. Each button kind follows one pattern: a style on Button with the class sets
    /// the resting look, and ButtonPresenter styles set state colours on the template's
    /// PART_ContentPresenter. This is needed because the Fluent Button template paints that part
    /// itself for :pointerover, :pressed and :disabled, which would otherwise cover the button's
    /// own Background. Classes without a colon, such as "on" and "active", are ordinary classes the
    /// views add; those with one are pseudo-classes.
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
    /// Builds the application dictionary in three layers. The shared icon geometries go in a merged
    /// dictionary. A light and a dark theme dictionary hold the colour brushes under the same keys.
    /// Top-level keys hold the Fluent accent colours and the eight header icons.
    /// </summary>
    private static ResourceDictionary CreateResources()
    {
        var resources = new ResourceDictionary();
        // Holds the 25 SharedIcons geometries from CreateSharedResources in a merged dictionary of
        // their own; none of their keys repeats a key added directly below.
        resources.MergedDictionaries.Add(CreateSharedResources());

        // Marks this dictionary as belonging to the Light variant; it is registered under the same
        // variant in ThemeDictionaries further down.
        var light = new ResourceDictionary();
        ((IThemeVariantProvider)light).Key = ThemeVariant.Light;
        // Each AddDeferred registers a factory that runs when the key is first looked up; the
        // discarded argument is the service provider Avalonia passes in. The light and dark
        // dictionaries add the same 28 keys in the same order, so any key a style uses resolves
        // under both variants.
        light.AddDeferred("Canvas", _ => CreateLightCanvas());
        // "Surface" is the background of cards, stat panels, toasts, dialogs, icon buttons and the
        // row and flyout menus. It is also the background a text field returns to when focused.
        light.AddDeferred("Surface", _ => CreateLightSurface());
        // "SurfaceAlt" backs resting text fields, combo boxes, panels, chip buttons, avatars,
        // badges, row heads and steps.
        light.AddDeferred("SurfaceAlt", _ => CreateLightSurfaceAlt());
        // "SurfaceHover" takes its colour from the palette's DividerBrush entry, so a change to
        // the divider colour also changes every pointer-over background that uses this key.
        light.AddDeferred("SurfaceHover", _ => CreateLightSurfaceHover());
        light.AddDeferred("Ink", _ => CreateLightInk());
        // "Muted" text reads TextSecondaryBrush and "Line" borders (373) read BorderBrush, through
        // the factories below.
        light.AddDeferred("Muted", _ => CreateLightMuted());
        light.AddDeferred("Line", _ => CreateLightLine());
        // "Brand" fills primary buttons, the active step and the progress bar, and colours the
        // focused field border, the wallet outline and the active pagetab underline. "BrandHover"
        // and "BrandPressed" appear only in the primary button's presenter states.
        light.AddDeferred("Brand", _ => CreateLightBrand());
        light.AddDeferred("BrandHover", _ => CreateLightBrandHover());
        light.AddDeferred("BrandPressed", _ => CreateLightBrandPressed());
        // "BrandDisabled", the presenter background of a disabled primary button, comes from
        // AccentSoftBorderBrush.
        light.AddDeferred("BrandDisabled", _ => CreateLightBrandDisabled());
        // "BrandSoft" is the shared highlight behind ghost and wallet hover, chips that are on,
        // selected row-menu and courier items, active nav buttons, selected soft and on stat
        // buttons, and statchip and chip borders.
        light.AddDeferred("BrandSoft", _ => CreateLightBrandSoft());
        light.AddDeferred("BrandText", _ => CreateLightBrandText());
        // The Busy keys read the palette's Warning entries and the Idle keys (383) its Success
        // entries. As a result the "busy" and "idle" classes and the "warning" and "success" tones
        // share those colours.
        light.AddDeferred("Busy", _ => CreateLightBusy());
        light.AddDeferred("BusySoft", _ => CreateLightBusySoft());
        light.AddDeferred("BusyText", _ => CreateLightBusyText());
        light.AddDeferred("Idle", _ => CreateLightIdle());
        light.AddDeferred("IdleSoft", _ => CreateLightIdleSoft());
        light.AddDeferred("IdleText", _ => CreateLightIdleText());
        // "Offline", the default fill of a "dot" ellipse, comes from MutedBrush, a different
        // palette entry from the TextSecondaryBrush behind "Muted".
        light.AddDeferred("Offline", _ => CreateLightOffline());
        light.AddDeferred("DangerSoft", _ => CreateLightDangerSoft());
        // "Danger" is a text colour read from DangerTextBrush, while "DangerSolid" (390) is the
        // filled colour from DangerBrush, used behind a danger primary button and the nav badge.
        light.AddDeferred("Danger", _ => CreateLightDanger());
        light.AddDeferred("MapOverlay", _ => CreateLightMapOverlay());
        light.AddDeferred("DangerSolid", _ => CreateLightDangerSolid());
        // The three Info keys feed the "info" tone of banners and badges.
        light.AddDeferred("Info", _ => CreateLightInfo());
        light.AddDeferred("InfoSoft", _ => CreateLightInfoSoft());
        light.AddDeferred("InfoText", _ => CreateLightInfoText());
        // "Scrim", the background of the "scrim" border, comes from OverlayBrush.
        light.AddDeferred("Scrim", _ => CreateLightScrim());
        // Registering under ThemeVariant.Light is what lets a DynamicResource for "Surface"
        // resolve to the light brush while the Light variant is active.
        resources.ThemeDictionaries.Add(ThemeVariant.Light, light);

        // Same keys in the same order as the light dictionary, each read from the palette's Dark
        // column; a key added to one dictionary needs adding to the other.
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
        resources.ThemeDictionaries.Add(ThemeVariant.Dark, dark);

        // These keys override the accent colour and its three darker and three lighter shades that
        // the Fluent theme reads for its own controls. They sit outside the theme dictionaries, so
        // both variants share them. Color.FromUInt32 reads the value as ARGB, with alpha in the
        // top byte.
        resources.Add("SystemAccentColor", Color.FromUInt32(0xFF2FA8BD));
        resources.Add("SystemAccentColorDark1", Color.FromUInt32(0xFF258FA2));
        resources.Add("SystemAccentColorDark2", Color.FromUInt32(0xFF1F7C8D));
        resources.Add("SystemAccentColorDark3", Color.FromUInt32(0xFF186676));
        resources.Add("SystemAccentColorLight1", Color.FromUInt32(0xFF4DBDD0));
        resources.Add("SystemAccentColorLight2", Color.FromUInt32(0xFF7FD6E4));
        resources.Add("SystemAccentColorLight3", Color.FromUInt32(0xFFA9E4EE));

        // The eight header icons come from App.Palette's Icons table through IconData, while the
        // other icons come from SharedIcons through the merged dictionary; both kinds are Geometry
        // values.
        resources.AddDeferred("IconSun", _ => CreateIconSun());
        resources.AddDeferred("IconMoon", _ => CreateIconMoon());
        resources.AddDeferred("IconMonitor", _ => CreateIconMonitor());
        resources.AddDeferred("IconWallet", _ => CreateIconWallet());
        resources.AddDeferred("IconLogout", _ => CreateIconLogout());
        resources.AddDeferred("IconUser", _ => CreateIconUser());
        resources.AddDeferred("IconRefresh", _ => CreateIconRefresh());
        resources.AddDeferred("IconChevronDown", _ => CreateIconChevronDown());

        return resources;
    }

    /// <summary>
    /// The Style constructor calls selector with null as the starting selector, so each lambda
    /// builds its chain from x, and x.OfType&lt;T&gt;() starts a fresh chain. Setters are added in
    /// the order given; a call with no setters gives a style that changes nothing.
    /// </summary>
    private static Style CreateStyle(Func<Selector?, Selector> selector, params SetterBase[] setters)
    {
        var style = new Style(selector);
        foreach (var setter in setters)
            style.Setters.Add(setter);
        return style;
    }

    /// <summary>
    /// A fixed value shared by every control the style matches, for example a brush from Brushes, a
    /// CornerRadius or a font size.
    /// </summary>
    private static Setter Setting(AvaloniaProperty property, object value) => new(property, value);

    /// <summary>
    /// Wraps the key in a DynamicResourceExtension, so the setter resolves the key against the
    /// resources visible to each matched control and follows later changes, including a theme
    /// switch. For example, ResourceSetting(TextBlock.ForegroundProperty, "Ink") gives a TextBlock
    /// the light TextPrimaryBrush colour under Light and the dark one under Dark.
    /// </summary>
    private static Setter ResourceSetting(AvaloniaProperty property, string key) =>
        new(property, new DynamicResourceExtension(key));

    /// <summary>
    /// Binds to the Foreground of the nearest ContentPresenter ancestor, the button's
    /// PART_ContentPresenter, so text and icons inside chip and menuitem buttons follow the colour
    /// the button's state styles set on it. Outside a presenter the binding finds no source.
    /// </summary>
    private static Setter AncestorForegroundSetting(AvaloniaProperty property) =>
        new(property, new Binding("Foreground")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ContentPresenter) }
        });

    /// <summary>
    /// Builds Button.&lt;class&gt;&lt;states&gt; /template/ ContentPresenter#PART_ContentPresenter.
    /// For example, ButtonPresenter("weather", "on", ":pointerover") selects the presenter of a
    /// button with classes weather and on while the pointer is over it. With no states it selects
    /// the presenter in every state, as the base weather and pagetab presenter styles do. The
    /// result is a function, so it is passed to CreateStyle as is, or called with x inside
    /// Selectors.Or.
    /// </summary>
    private static Func<Selector?, Selector> ButtonPresenter(string buttonClass, params string[] states) => x =>
    {
        var selector = x.OfType<Button>().Class(buttonClass);
        // Each state adds one more Class condition, so every listed state must hold at once for
        // the style to match.
        foreach (var state in states)
            selector = selector.Class(state);
        // Template() crosses into the button's control template, and the part name must match the
        // one in the Fluent Button template for the style to reach it.
        return selector.Template().OfType<ContentPresenter>().Name("PART_ContentPresenter");
    };

    /// <summary>
    /// Same shape for text fields, reaching the template's PART_BorderElement; Is&lt;TextBox&gt;
    /// also matches types derived from TextBox, unlike OfType. In CreateStyles the ":focus",
    /// ":pointerover" style comes after the single-state ones. A focused field under the pointer
    /// matches all three, and the last sets Surface again so the pointer-over SurfaceHover does not
    /// replace the focused background.
    /// </summary>
    private static Func<Selector?, Selector> FieldBorder(params string[] states) => x =>
    {
        var selector = x.Is<TextBox>().Class("field");
        foreach (var state in states)
            selector = selector.Class(state);
        return selector.Template().OfType<Border>().Name("PART_BorderElement");
    };

    /// <summary>
    /// Selects MenuItems anywhere inside a MenuFlyoutPresenter with the rowmenu class, in one
    /// state. CreateStyles calls it for ":pointerover" and ":selected" and joins both with
    /// Selectors.Or, so one style covers either state before reaching into PART_LayoutRoot or
    /// PART_HeaderPresenter.
    /// </summary>
    private static Selector RowMenuItem(Selector? previous, string state) =>
        previous.OfType<MenuFlyoutPresenter>().Class("rowmenu").Descendant().OfType<MenuItem>().Class(state);

    /// <summary>
    /// Classes the views use beyond those in CreateStyles: text sizes, panels, rows, banners,
    /// coloured badges, the sidebar nav, toasts, the dialog host and the smaller button kinds.
    /// </summary>
    private static Styles CreateSharedStyles()
    {
        // Collects these styles into one Styles collection so Initialize can add them as a single
        // entry ahead of CreateStyles.
        var styles = new Styles();
        // Several entries join selectors with Selectors.Or, so one set of setters serves two or
        // three classes, such as row and orderrow. ButtonPresenter(...)(x) calls the helper's
        // function at once to get a branch for that Or. A mapctl button matches both the
        // iconbtn/mapctl style and its own size style, and both apply because they set different
        // properties.
        foreach (var style in new[]
        {
            CreateStyle(x => x.OfType<TextBlock>().Class("small"), Setting(TextBlock.FontSizeProperty, 12d)),
            CreateStyle(x => x.OfType<TextBlock>().Class("h3"),
                Setting(TextBlock.FontSizeProperty, 16d),
                Setting(TextBlock.FontWeightProperty, FontWeight.SemiBold)),
            CreateStyle(x => x.OfType<TextBlock>().Class("mono"),
                Setting(TextBlock.FontFamilyProperty, new FontFamily("Consolas, Menlo, monospace"))),
            CreateStyle(x => x.OfType<TextBlock>().Class("navgroup"),
                Setting(TextBlock.FontSizeProperty, 11d),
                Setting(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                Setting(Layoutable.MarginProperty, new Thickness(22, 14, 20, 6)),
                ResourceSetting(TextBlock.ForegroundProperty, "Muted")),

            CreateStyle(x => x.OfType<Border>().Class("sep"),
                Setting(Layoutable.HeightProperty, 1d),
                ResourceSetting(Border.BackgroundProperty, "Line")),
            CreateStyle(x => x.OfType<Border>().Class("panel"),
                Setting(Border.CornerRadiusProperty, new CornerRadius(14)),
                Setting(Decorator.PaddingProperty, new Thickness(14)),
                ResourceSetting(Border.BackgroundProperty, "SurfaceAlt")),
            CreateStyle(x => x.OfType<Border>().Class("stat"),
                Setting(Border.CornerRadiusProperty, new CornerRadius(18)),
                Setting(Decorator.PaddingProperty, new Thickness(18)),
                ResourceSetting(Border.BackgroundProperty, "Surface")),
            CreateStyle(x => Selectors.Or(x.OfType<Border>().Class("statchip"), x.OfType<Border>().Class("chip")),
                Setting(Border.CornerRadiusProperty, new CornerRadius(12)),
                Setting(Decorator.PaddingProperty, new Thickness(10)),
                ResourceSetting(Border.BackgroundProperty, "BrandSoft")),
            CreateStyle(x => x.OfType<Border>().Class("rowhead"),
                Setting(Border.CornerRadiusProperty, new CornerRadius(10)),
                Setting(Decorator.PaddingProperty, new Thickness(14, 8)),
                ResourceSetting(Border.BackgroundProperty, "SurfaceAlt")),
            CreateStyle(x => x.OfType<Border>().Class("rowhead").Descendant().OfType<TextBlock>(),
                Setting(TextBlock.FontSizeProperty, 11.5),
                Setting(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                ResourceSetting(TextBlock.ForegroundProperty, "Muted")),
            CreateStyle(x => Selectors.Or(x.OfType<Border>().Class("row"), x.OfType<Border>().Class("orderrow")),
                Setting(Decorator.PaddingProperty, new Thickness(14, 10)),
                Setting(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 1)),
                ResourceSetting(Border.BorderBrushProperty, "Line")),
            CreateStyle(x => x.OfType<Border>().Class("step"),
                Setting(Layoutable.WidthProperty, 28d),
                Setting(Layoutable.HeightProperty, 28d),
                Setting(Border.CornerRadiusProperty, new CornerRadius(14)),
                ResourceSetting(Border.BackgroundProperty, "SurfaceAlt")),
            CreateStyle(x => x.OfType<Border>().Class("step").Child().OfType<TextBlock>(),
                Setting(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center),
                Setting(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                Setting(TextBlock.FontWeightProperty, FontWeight.Bold),
                ResourceSetting(TextBlock.ForegroundProperty, "Muted")),
            CreateStyle(x => x.OfType<Border>().Class("step").Class("on"), ResourceSetting(Border.BackgroundProperty, "Brand")),
            CreateStyle(x => x.OfType<Border>().Class("step").Class("done"), ResourceSetting(Border.BackgroundProperty, "Idle")),
            CreateStyle(x => Selectors.Or(x.OfType<Border>().Class("step").Class("on").Child().OfType<TextBlock>(),
                    x.OfType<Border>().Class("step").Class("done").Child().OfType<TextBlock>()),
                Setting(TextBlock.ForegroundProperty, Brushes.White)),

            CreateStyle(x => x.OfType<Border>().Class("banner"),
                Setting(Border.CornerRadiusProperty, new CornerRadius(12)),
                Setting(Decorator.PaddingProperty, new Thickness(14, 10))),
            Tone("banner", "danger", "DangerSoft", "Danger"),
            Tone("banner", "warning", "BusySoft", "BusyText"),
            Tone("banner", "info", "InfoSoft", "InfoText"),
            CreateStyle(x => x.OfType<Border>().Class("badge").Descendant().OfType<TextBlock>(),
                Setting(TextBlock.FontSizeProperty, 11.5),
                Setting(TextBlock.FontWeightProperty, FontWeight.SemiBold)),

            CreateStyle(x => x.OfType<Button>().Class("nav"),
                Setting(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(10)),
                Setting(TemplatedControl.PaddingProperty, new Thickness(12, 9)),
                Setting(Layoutable.MarginProperty, new Thickness(0, 1)),
                Setting(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                Setting(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
                Setting(TemplatedControl.FontWeightProperty, FontWeight.Medium)),
            CreateStyle(ButtonPresenter("nav", ":pointerover"), ResourceSetting(ContentPresenter.BackgroundProperty, "SurfaceHover")),
            CreateStyle(ButtonPresenter("nav", "active"), ResourceSetting(ContentPresenter.BackgroundProperty, "BrandSoft")),
            CreateStyle(x => x.OfType<Border>().Class("navbadge"),
                Setting(Border.CornerRadiusProperty, new CornerRadius(10)),
                Setting(Decorator.PaddingProperty, new Thickness(7, 1)),
                ResourceSetting(Border.BackgroundProperty, "DangerSolid")),

            CreateStyle(x => x.OfType<Button>().Class("soft"),
                ResourceSetting(TemplatedControl.BackgroundProperty, "SurfaceAlt"),
                ResourceSetting(TemplatedControl.ForegroundProperty, "Ink"),
                Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(12)),
                Setting(TemplatedControl.PaddingProperty, new Thickness(16, 0)),
                Setting(Layoutable.MinHeightProperty, 44d),
                Setting(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
                Setting(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center)),
            CreateStyle(ButtonPresenter("soft", ":pointerover"),
                ResourceSetting(ContentPresenter.BackgroundProperty, "SurfaceHover"),
                ResourceSetting(ContentPresenter.ForegroundProperty, "Ink")),
            CreateStyle(x => Selectors.Or(ButtonPresenter("soft", "selected")(x), ButtonPresenter("stat", "on")(x)),
                ResourceSetting(ContentPresenter.BackgroundProperty, "BrandSoft"),
                ResourceSetting(ContentPresenter.ForegroundProperty, "BrandText")),
            CreateStyle(x => x.OfType<Button>().Class("dangerghost"),
                Setting(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                ResourceSetting(TemplatedControl.ForegroundProperty, "Danger"),
                Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(12)),
                Setting(TemplatedControl.PaddingProperty, new Thickness(16, 0)),
                Setting(Layoutable.MinHeightProperty, 44d),
                Setting(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
                Setting(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center)),
            CreateStyle(ButtonPresenter("dangerghost", ":pointerover"),
                ResourceSetting(ContentPresenter.BackgroundProperty, "DangerSoft"),
                ResourceSetting(ContentPresenter.ForegroundProperty, "Danger")),
            CreateStyle(x => Selectors.Or(x.OfType<Button>().Class("iconbtn"), x.OfType<Button>().Class("mapctl")),
                Setting(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(10)),
                Setting(TemplatedControl.PaddingProperty, new Thickness(7)),
                Setting(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                Setting(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center)),
            CreateStyle(x => x.OfType<Button>().Class("mapctl"),
                Setting(Layoutable.WidthProperty, 38d),
                Setting(Layoutable.HeightProperty, 38d)),
            CreateStyle(x => Selectors.Or(ButtonPresenter("iconbtn", ":pointerover")(x), ButtonPresenter("mapctl", ":pointerover")(x)),
                ResourceSetting(ContentPresenter.BackgroundProperty, "SurfaceHover")),
            CreateStyle(x => x.OfType<Button>().Class("plain"),
                Setting(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                Setting(TemplatedControl.PaddingProperty, new Thickness(0)),
                Setting(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                Setting(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
                Setting(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Stretch)),
            CreateStyle(x => Selectors.Or(ButtonPresenter("plain", ":pointerover")(x), ButtonPresenter("plain", ":pressed")(x), ButtonPresenter("plain", ":disabled")(x)),
                Setting(ContentPresenter.BackgroundProperty, Brushes.Transparent)),
            CreateStyle(x => x.OfType<Button>().Class("stat"),
                Setting(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(12)),
                Setting(TemplatedControl.PaddingProperty, new Thickness(10, 8)),
                Setting(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                Setting(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Left)),
            CreateStyle(ButtonPresenter("stat", ":pointerover"), ResourceSetting(ContentPresenter.BackgroundProperty, "SurfaceHover")),

            CreateStyle(x => Selectors.Or(x.OfType<ComboBox>().Class("field"), x.OfType<CalendarDatePicker>().Class("field")),
                Setting(Layoutable.MinHeightProperty, 44d),
                Setting(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(12)),
                ResourceSetting(TemplatedControl.BackgroundProperty, "SurfaceAlt"),
                Setting(TemplatedControl.BorderBrushProperty, Brushes.Transparent)),
            CreateStyle(x => x.OfType<ProgressBar>().Class("bar"),
                Setting(Layoutable.MinHeightProperty, 6d),
                Setting(Layoutable.HeightProperty, 6d),
                Setting(TemplatedControl.CornerRadiusProperty, new CornerRadius(3)),
                ResourceSetting(TemplatedControl.BackgroundProperty, "SurfaceAlt"),
                ResourceSetting(TemplatedControl.ForegroundProperty, "Brand")),

            CreateStyle(x => x.OfType<Border>().Class("toast"),
                Setting(Border.CornerRadiusProperty, new CornerRadius(14)),
                Setting(Decorator.PaddingProperty, new Thickness(12)),
                Setting(Border.BorderThicknessProperty, new Thickness(1)),
                Setting(Border.BoxShadowProperty, BoxShadows.Parse("0 10 32 0 #26142238")),
                ResourceSetting(Border.BorderBrushProperty, "Line"),
                ResourceSetting(Border.BackgroundProperty, "Surface")),
            CreateStyle(x => x.OfType<Border>().Class("toastbar"),
                Setting(Layoutable.WidthProperty, 4d),
                Setting(Border.CornerRadiusProperty, new CornerRadius(2))),
            CreateStyle(x => x.OfType<Border>().Class("scrim"), ResourceSetting(Border.BackgroundProperty, "Scrim")),
            CreateStyle(x => x.OfType<Border>().Class("dialog"),
                Setting(Border.CornerRadiusProperty, new CornerRadius(20)),
                Setting(Border.BoxShadowProperty, BoxShadows.Parse("0 20 60 0 #33142238")),
                ResourceSetting(Border.BackgroundProperty, "Surface")),
        })
            styles.Add(style);
        return styles;
    }

    /// <summary>
    /// Variants of classes that CreateStyles defines (badge tones, a danger or compact primary,
    /// icons inside nav and icon buttons, a multi-line field). They are added after CreateStyles,
    /// because a later style wins over an earlier one on the same property; for the same reason the
    /// neutral badge comes before the tones that a binding adds on top of it.
    /// </summary>
    private static Style[] CreateVariantStyles() => new[]
    {
        Tone("badge", "neutral", "SurfaceAlt", "Muted"),
        Tone("badge", "success", "IdleSoft", "IdleText"),
        Tone("badge", "danger", "DangerSoft", "Danger"),
        Tone("badge", "warning", "BusySoft", "BusyText"),
        Tone("badge", "info", "InfoSoft", "InfoText"),
        CreateStyle(x => x.OfType<Button>().Class("nav").Descendant().OfType<Path>().Class("icon"),
            ResourceSetting(Shape.StrokeProperty, "Muted")),
        CreateStyle(x => x.OfType<Button>().Class("nav").Class("active").Descendant().OfType<Path>().Class("icon"),
            ResourceSetting(Shape.StrokeProperty, "BrandText")),
        CreateStyle(x => x.OfType<Button>().Class("nav").Class("active").Descendant().OfType<TextBlock>(),
            ResourceSetting(TextBlock.ForegroundProperty, "BrandText")),
        CreateStyle(x => x.OfType<Border>().Class("navbadge").Child().OfType<TextBlock>(),
            Setting(TextBlock.FontSizeProperty, 11d),
            Setting(TextBlock.FontWeightProperty, FontWeight.Bold),
            Setting(TextBlock.ForegroundProperty, Brushes.White)),
        CreateStyle(x => x.OfType<Button>().Class("compact"),
            Setting(Layoutable.MinHeightProperty, 36d),
            Setting(TemplatedControl.PaddingProperty, new Thickness(14, 0)),
            Setting(TemplatedControl.FontSizeProperty, 13d),
            Setting(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left)),
        CreateStyle(x => x.OfType<Button>().Class("primary").Class("danger"), ResourceSetting(TemplatedControl.BackgroundProperty, "DangerSolid")),
        CreateStyle(x => Selectors.Or(ButtonPresenter("primary", "danger", ":pointerover")(x), ButtonPresenter("primary", "danger", ":pressed")(x)),
            ResourceSetting(ContentPresenter.BackgroundProperty, "DangerSolid")),
        CreateStyle(x => x.OfType<Button>().Class("iconbtn").Descendant().OfType<Path>().Class("icon"),
            ResourceSetting(Shape.StrokeProperty, "Muted"),
            Setting(Layoutable.WidthProperty, 16d),
            Setting(Layoutable.HeightProperty, 16d)),
        CreateStyle(x => x.OfType<Button>().Class("iconbtn").Class("danger").Descendant().OfType<Path>().Class("icon"),
            ResourceSetting(Shape.StrokeProperty, "Danger")),
        CreateStyle(x => x.Is<TextBox>().Class("area"),
            Setting(TextBox.AcceptsReturnProperty, true),
            Setting(TextBox.TextWrappingProperty, TextWrapping.Wrap),
            Setting(Layoutable.MinHeightProperty, 96d),
            Setting(TemplatedControl.PaddingProperty, new Thickness(14, 10)),
            Setting(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Top))
    };

    /// <summary>A coloured variant of a banner or badge: its background and the colour of its text.</summary>
    private static Style Tone(string kind, string tone, string background, string text)
    {
        // The outer style matches a Border with both classes and sets its background. For example,
        // Tone("banner", "danger", "DangerSoft", "Danger") matches Border.banner.danger and gives
        // it the DangerSoft brush.
        var style = CreateStyle(x => x.OfType<Border>().Class(kind).Class(tone), ResourceSetting(Border.BackgroundProperty, background));
        // Nesting() stands for the parent selector, so the child style selects TextBlocks anywhere
        // inside such a border and gives them the text colour, Danger in that example.
        style.Children.Add(CreateStyle(x => x.Nesting().Descendant().OfType<TextBlock>(), ResourceSetting(TextBlock.ForegroundProperty, text)));
        return style;
    }

    /// <summary>
    /// Icons the pages and the sidebar use besides the eight in CreateResources, in the same
    /// 24-unit stroke style as App.Palette's Icons.
    /// </summary>
    private static readonly (string Key, string Data)[] SharedIcons =
    {
        ("IconBell", "M18 8a6 6 0 0 0-12 0c0 7-3 9-3 9h18s-3-2-3-9M13.73 21a2 2 0 0 1-3.46 0"),
        ("IconChart", "M18 20V10M12 20V4M6 20v-6"),
        ("IconHome", "M3 9l9-7 9 7v11a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2ZM9 22V12h6v10"),
        ("IconMegaphone", "M3 10v4l14 5V5L3 10ZM7 15.5v3a2 2 0 0 0 4 0v-1.8M20 9v6"),
        ("IconNavigation", "M3 11l19-9-9 19-2-8-8-2Z"),
        ("IconStore", "M3 9l2-5h14l2 5M3 9h18M4 9v11h16V9M9 20v-6h6v6"),
        ("IconClose", "M18 6L6 18M6 6l12 12"),
        ("IconCloudRain", "M16 13v8M8 13v8M12 15v8M20 16.58A5 5 0 0 0 18 7h-1.26A8 8 0 1 0 4 15.25"),
        ("IconCopy", "M9 9h13v13H9ZM5 15H4a2 2 0 0 1-2-2V4a2 2 0 0 1 2-2h9a2 2 0 0 1 2 2v1"),
        ("IconCredit", "M1 4h22v16H1ZM1 10h22M5 15h4"),
        ("IconDownload", "M21 15v4a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2v-4M7 10l5 5 5-5M12 15V3"),
        ("IconEdit", "M12 20h9M16.5 3.5a2.12 2.12 0 0 1 3 3L7 19l-4 1 1-4Z"),
        ("IconEye", "M1 12s4-8 11-8 11 8 11 8-4 8-11 8S1 12 1 12ZM12 15a3 3 0 1 0 0-6 3 3 0 0 0 0 6Z"),
        ("IconFile", "M14 2H6a2 2 0 0 0-2 2v16a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2V8ZM14 2v6h6M16 13H8M16 17H8"),
        ("IconImage", "M3 3h18v18H3ZM8.5 10a1.5 1.5 0 1 0 0-3 1.5 1.5 0 0 0 0 3ZM21 15l-5-5L5 21"),
        ("IconMapPin", "M21 10c0 7-9 13-9 13s-9-6-9-13a9 9 0 0 1 18 0ZM12 13a3 3 0 1 0 0-6 3 3 0 0 0 0 6Z"),
        ("IconMore", "M12 13a1 1 0 1 0 0-2 1 1 0 0 0 0 2ZM12 6a1 1 0 1 0 0-2 1 1 0 0 0 0 2ZM12 20a1 1 0 1 0 0-2 1 1 0 0 0 0 2Z"),
        ("IconPackage", "M21 16V8l-9-5-9 5v8l9 5 9-5ZM3.3 7L12 12l8.7-5M12 22V12"),
        ("IconPlus", "M12 5v14M5 12h14"),
        ("IconPower", "M18.36 6.64a9 9 0 1 1-12.73 0M12 2v10"),
        ("IconPrinter", "M6 9V2h12v7M6 18H4a2 2 0 0 1-2-2v-5a2 2 0 0 1 2-2h16a2 2 0 0 1 2 2v5a2 2 0 0 1-2 2h-2M6 14h12v8H6Z"),
        ("IconTrash", "M3 6h18M19 6l-1 14a2 2 0 0 1-2 2H8a2 2 0 0 1-2-2L5 6M10 11v6M14 11v6M9 6V3h6v3"),
        ("IconTruck", "M1 3h15v13H1ZM16 8h4l3 3v5h-7ZM5.5 21a2.5 2.5 0 1 0 0-5 2.5 2.5 0 0 0 0 5ZM18.5 21a2.5 2.5 0 1 0 0-5 2.5 2.5 0 0 0 0 5Z"),
        ("IconUpload", "M21 15v4a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2v-4M17 8l-5-5-5 5M12 3v12"),
        ("IconUsers", "M17 21v-2a4 4 0 0 0-4-4H5a4 4 0 0 0-4 4v2M9 11a4 4 0 1 0 0-8 4 4 0 0 0 0 8ZM23 21v-2a4 4 0 0 0-3-3.87M16 3.13a4 4 0 0 1 0 7.75"),
    };

    /// <summary>
    /// Registers each SharedIcons entry as a deferred geometry, so its path data is parsed at the
    /// first lookup of its key and a parse error surfaces then, not at startup.
    /// </summary>
    private static ResourceDictionary CreateSharedResources()
    {
        var resources = new ResourceDictionary();
        // The foreach variables are fresh on each iteration, so each lambda captures its own
        // entry's path data rather than the last one.
        foreach (var (key, data) in SharedIcons)
            resources.AddDeferred(key, _ => StreamGeometry.Parse(data));
        return resources;
    }

    // Colours come from App.Palette's ThemeBrushes table, each under the key of its entry there.
    private static IBrush Light(string key) => new SolidColorBrush(Color.FromUInt32(ThemeBrushes.First(b => b.Key == key).Light));
    /// <summary>
    /// Light and Dark look up the palette entry whose Key matches and wrap the chosen column's ARGB
    /// value in a new SolidColorBrush. First throws InvalidOperationException when no entry has the
    /// key. Because the theme entries are deferred, that happens at the first lookup of the
    /// resource, not at startup.
    /// </summary>
    private static IBrush Dark(string key) => new SolidColorBrush(Color.FromUInt32(ThemeBrushes.First(b => b.Key == key).Dark));
    /// <summary>
    /// Each factory maps a style key to a palette key whose name differs, so "Canvas" reads
    /// AppBackgroundBrush, "Ink" reads TextPrimaryBrush and "Brand" reads AccentBrush.
    /// </summary>
    private static IBrush CreateLightCanvas() => Light("AppBackgroundBrush");
    private static IBrush CreateLightSurface() => Light("SurfaceBrush");
    private static IBrush CreateLightSurfaceAlt() => Light("SurfaceAltBrush");
    private static IBrush CreateLightSurfaceHover() => Light("DividerBrush");
    private static IBrush CreateLightInk() => Light("TextPrimaryBrush");
    private static IBrush CreateLightMuted() => Light("TextSecondaryBrush");
    private static IBrush CreateLightLine() => Light("BorderBrush");
    private static IBrush CreateLightBrand() => Light("AccentBrush");
    private static IBrush CreateLightBrandHover() => Light("AccentHoverBrush");
    private static IBrush CreateLightBrandPressed() => Light("AccentPressedBrush");
    private static IBrush CreateLightBrandDisabled() => Light("AccentSoftBorderBrush");
    private static IBrush CreateLightBrandSoft() => Light("AccentSoftBrush");
    private static IBrush CreateLightBrandText() => Light("AccentTextBrush");
    private static IBrush CreateLightBusy() => Light("WarningBrush");
    private static IBrush CreateLightBusySoft() => Light("WarningSoftBrush");
    private static IBrush CreateLightBusyText() => Light("WarningTextBrush");
    private static IBrush CreateLightIdle() => Light("SuccessBrush");
    private static IBrush CreateLightIdleSoft() => Light("SuccessSoftBrush");
    private static IBrush CreateLightIdleText() => Light("SuccessTextBrush");
    private static IBrush CreateLightOffline() => Light("MutedBrush");
    private static IBrush CreateLightDangerSoft() => Light("DangerSoftBrush");
    private static IBrush CreateLightDanger() => Light("DangerTextBrush");
    private static IBrush CreateLightMapOverlay() => Light("GlassSurfaceBrush");
    private static IBrush CreateLightDangerSolid() => Light("DangerBrush");
    private static IBrush CreateLightInfo() => Light("InfoBrush");
    private static IBrush CreateLightInfoSoft() => Light("InfoSoftBrush");
    private static IBrush CreateLightInfoText() => Light("InfoTextBrush");
    private static IBrush CreateLightScrim() => Light("OverlayBrush");
    /// <summary>
    /// The dark factories mirror the light ones line for line with the same palette keys, so a
    /// mapping changed on one side needs the same change on the other.
    /// </summary>
    private static IBrush CreateDarkCanvas() => Dark("AppBackgroundBrush");
    private static IBrush CreateDarkSurface() => Dark("SurfaceBrush");
    private static IBrush CreateDarkSurfaceAlt() => Dark("SurfaceAltBrush");
    private static IBrush CreateDarkSurfaceHover() => Dark("DividerBrush");
    private static IBrush CreateDarkInk() => Dark("TextPrimaryBrush");
    private static IBrush CreateDarkMuted() => Dark("TextSecondaryBrush");
    private static IBrush CreateDarkLine() => Dark("BorderBrush");
    private static IBrush CreateDarkBrand() => Dark("AccentBrush");
    private static IBrush CreateDarkBrandHover() => Dark("AccentHoverBrush");
    private static IBrush CreateDarkBrandPressed() => Dark("AccentPressedBrush");
    private static IBrush CreateDarkBrandDisabled() => Dark("AccentSoftBorderBrush");
    private static IBrush CreateDarkBrandSoft() => Dark("AccentSoftBrush");
    private static IBrush CreateDarkBrandText() => Dark("AccentTextBrush");
    private static IBrush CreateDarkBusy() => Dark("WarningBrush");
    private static IBrush CreateDarkBusySoft() => Dark("WarningSoftBrush");
    private static IBrush CreateDarkBusyText() => Dark("WarningTextBrush");
    private static IBrush CreateDarkIdle() => Dark("SuccessBrush");
    private static IBrush CreateDarkIdleSoft() => Dark("SuccessSoftBrush");
    private static IBrush CreateDarkIdleText() => Dark("SuccessTextBrush");
    private static IBrush CreateDarkOffline() => Dark("MutedBrush");
    private static IBrush CreateDarkDangerSoft() => Dark("DangerSoftBrush");
    private static IBrush CreateDarkDanger() => Dark("DangerTextBrush");
    private static IBrush CreateDarkMapOverlay() => Dark("GlassSurfaceBrush");
    private static IBrush CreateDarkDangerSolid() => Dark("DangerBrush");
    private static IBrush CreateDarkInfo() => Dark("InfoBrush");
    private static IBrush CreateDarkInfoSoft() => Dark("InfoSoftBrush");
    private static IBrush CreateDarkInfoText() => Dark("InfoTextBrush");
    private static IBrush CreateDarkScrim() => Dark("OverlayBrush");

    // The eight header icons parse App.Palette's Icons path data.
    private static Geometry IconData(string key) => StreamGeometry.Parse(Icons.First(i => i.Key == key).Data);
    /// <summary>
    /// IconData finds the entry in App.Palette's Icons table by key and parses its path data. As
    /// with the brushes, a missing key makes First throw at the first lookup of the resource.
    /// </summary>
    private static Geometry CreateIconSun() => IconData("IconSun");
    private static Geometry CreateIconMoon() => IconData("IconMoon");
    private static Geometry CreateIconMonitor() => IconData("IconMonitor");
    private static Geometry CreateIconWallet() => IconData("IconWallet");
    private static Geometry CreateIconLogout() => IconData("IconLogout");
    private static Geometry CreateIconUser() => IconData("IconUser");
    private static Geometry CreateIconRefresh() => IconData("IconRefresh");
    private static Geometry CreateIconChevronDown() => IconData("IconChevronDown");
}
