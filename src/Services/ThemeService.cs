/*
 * Keeps the light, dark or system theme choice in a JSON settings file under the user's
 * application data folder and applies it to the running Avalonia application. LoadAndApply reads
 * the saved choice at startup and applies it without writing back. Apply sets Current and the
 * app's theme variant and, unless save is false, rewrites the file.
 */
using System.Text.Json;
using Avalonia;using Avalonia.Styling;

namespace ObreNia.Desktop.Services;

/// <summary>Açık/koyu/sistem teması; tercih yerel ayarlara yazılır.</summary>
public static class ThemeService
{
    static readonly string SettingsPath=Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),"ObreNia.Desktop","settings.json");

    public static ThemeMode Current{get;private set;}=ThemeMode.System;

    public static void LoadAndApply()
    {
        var mode=ThemeMode.System;
        try
        {
            if(File.Exists(SettingsPath))
            {
                using var doc=JsonDocument.Parse(File.ReadAllText(SettingsPath));
                // Parsing ignores case, so a saved "dark" matches Dark; a missing, non-string or
                // unknown value keeps System.
                if(doc.RootElement.TryGetProperty("theme",out var t)&&Enum.TryParse<ThemeMode>(t.GetString(),true,out var parsed))mode=parsed;
            }
        }
        catch(Exception ex) when(ex is IOException or UnauthorizedAccessException or JsonException){}
        Apply(mode,save:false);
    }

    public static void Apply(ThemeMode mode,bool save=true)
    {
        Current=mode;
        // Before an Application exists only Current changes, and the variant is not set.
        if(Application.Current is {} app)
        {
            app.RequestedThemeVariant=mode switch
            {
                ThemeMode.Light=>ThemeVariant.Light,
                ThemeMode.Dark=>ThemeVariant.Dark,
                _=>ThemeVariant.Default // sistem
            };
        }
        if(!save)return;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
            // Stored in lower case, for example {"theme":"light"}.
            File.WriteAllText(SettingsPath,JsonSerializer.Serialize(new{theme=mode.ToString().ToLowerInvariant()}));
        }
        catch(Exception ex) when(ex is IOException or UnauthorizedAccessException){}
    }
}
