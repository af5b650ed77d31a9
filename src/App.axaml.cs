/*
 * Startup once the framework is ready: it applies the saved theme, sends unhandled UI-thread
 * errors to the log, starts the update service, and, under a classic desktop lifetime, opens the
 * main window with its view model.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using ObreNia.Desktop.ViewModels;
using ObreNia.Desktop.Views;

namespace ObreNia.Desktop;

public partial class App : Application
{
    public override void OnFrameworkInitializationCompleted()
    {
        Avalonia.Data.Core.Plugins.BindingPlugins.DataValidators.Clear();

        // Kaydedilmiş temayı (Açık / Koyu / Sistem) başlangıçta uygula.
        ObreNia.Desktop.Services.ThemeService.LoadAndApply();

        // Yakalanmayan UI hatalarını kayıt defterine düşür (çökme yerine).
        Avalonia.Threading.Dispatcher.UIThread.UnhandledException += (_, e) =>
        {
            ObreNia.Desktop.Services.Logging.AppLog.Error("Arayüzde beklenmeyen hata.", "arayuz", e.Exception);
            // Marking the exception handled stops the dispatcher from rethrowing it, so the app
            // keeps running after logging.
            e.Handled = true;
        };
        ObreNia.Desktop.Services.Updates.UpdateService.Instance.Start();

        // Other lifetimes get no main window here.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var window = new MainWindow { DataContext = new MainWindowViewModel(null) };
            desktop.MainWindow = window;
        }

        base.OnFrameworkInitializationCompleted();
    }
}
