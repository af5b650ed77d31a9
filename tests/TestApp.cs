using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(ObreNia.Desktop.Tests.TestApp))]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ObreNia.Desktop.Tests;

/// <summary>Runs the [AvaloniaFact] tests on a headless UI thread, with the program's own App (theme, styles, resources).</summary>
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
