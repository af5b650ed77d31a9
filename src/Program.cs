/*
 * Starts the desktop app. It runs Velopack's startup handling first, then sets up logging and
 * process-wide error logging, then runs the Avalonia classic desktop lifetime until the app exits.
 */
using Avalonia;
using ObreNia.Desktop.Services.Logging;

namespace ObreNia.Desktop;

internal static class Program
{
    [System.STAThread]
    public static void Main(string[] args)
    {
        Velopack.VelopackApp.Build().Run();
        // Logging is initialised before the handlers below subscribe, because both handlers write
        // through AppLog.
        AppLog.Initialize();
        System.AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            AppLog.Error("Beklenmeyen kritik hata" + (e.IsTerminating ? " (uygulama kapanıyor)." : "."), "kritik", e.ExceptionObject as System.Exception);
        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            AppLog.Error("Gözlemlenmeyen arka plan görevi hatası.", "gorev", e.Exception);
            // Marking the exception observed stops the runtime treating it as unhandled once it
            // has been logged.
            e.SetObserved();
        };
        BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
