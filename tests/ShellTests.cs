/*
 * Drives the main window headlessly through the demo sign-in and checks the shell that replaces
 * the login page: sidebar navigation, theme switching, closing a toast with real pointer input,
 * logout, and a busy dialog's footer. Each test opens its own MainWindow bound to a new
 * MainWindowViewModel. It signs in with the login view model's demo command and then works on the
 * ShellViewModel that becomes main.Current. Settle has to run between changing view-model state
 * and reading visuals, because bindings, templates and layout only catch up once queued dispatcher
 * jobs have run. Every test closes the window and disposes the main view model at the end.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.ViewModels;
using ObreNia.Desktop.ViewModels.Pages;
using ObreNia.Desktop.Views;

namespace ObreNia.Desktop.Tests;

public class ShellTests
{
    private static (MainWindow Window, MainWindowViewModel Main) Open()
    {
        // The constructor argument invokes each action it is handed straight away, on the calling
        // thread.
        var main = new MainWindowViewModel(a => a());
        var window = new MainWindow { DataContext = main };
        window.Show();
        return (window, main);
    }

    private static void Settle(Window window)
    {
        // Draining the dispatcher first lets pending binding and property updates land, so
        // UpdateLayout measures the tree as it now stands.
        Dispatcher.UIThread.RunJobs();
        window.UpdateLayout();
    }

    private static T Find<T>(Window window) where T : Visual
    {
        Settle(window);
        // First throws when no visual of that type exists, so Find doubles as an assertion that
        // the view was realised.
        return window.GetVisualDescendants().OfType<T>().First();
    }

    private static async Task<ShellViewModel> SignInDemo(Window window, MainWindowViewModel main)
    {
        // The cast only holds while the login page is current, so this must run directly after
        // Open. Afterwards the Find call requires a ShellView in the tree, and the return cast
        // fails if sign-in did not put a shell in Current.
        await ((LoginViewModel)main.Current).DemoCommand.ExecuteAsync(null);
        Find<ShellView>(window);
        return (ShellViewModel)main.Current;
    }

    [AvaloniaFact]
    public async Task Demo_sign_in_builds_the_shell_whose_sidebar_navigates()
    {
        var (window, main) = Open();
        var shell = await SignInDemo(window, main);

        // Sidebar buttons are recognised by the "nav" style class, and there must be exactly one
        // per item across all nav groups.
        var nav = window.GetVisualDescendants().OfType<Button>().Where(b => b.Classes.Contains("nav")).ToList();
        Assert.Equal(shell.NavGroups.Sum(g => g.Items.Count), nav.Count);
        var home = nav.Single(b => Equals(b.CommandParameter, "home"));
        // Runs the button's command with its own parameter, as a click would, but without pointer
        // input.
        home.Command!.Execute(home.CommandParameter);

        Assert.IsType<HomeViewModel>(shell.CurrentPage);
        Assert.Equal("Anasayfa", shell.PageTitle);
        // The "active" class reaches the button only after navigation has flowed through bindings,
        // hence the settle before checking it.
        Settle(window);
        Assert.Contains("active", home.Classes);
        window.Close();
        main.Dispose();
    }

    [AvaloniaFact]
    public async Task Theme_switch_recolours_the_window()
    {
        var (window, main) = Open();
        var shell = await SignInDemo(window, main);

        shell.SetThemeCommand.Execute(ThemeMode.Dark);
        Settle(window);
        Assert.Equal(ThemeVariant.Dark, window.ActualThemeVariant);
        // Reading the brush colour checks that the window's background resource followed the
        // variant, not just ActualThemeVariant.
        Assert.Equal(Color.FromUInt32(0xFF0B1220), ((ISolidColorBrush)window.Background!).Color);
        Assert.True(shell.IsDark);

        shell.SetThemeCommand.Execute(ThemeMode.Light);
        Settle(window);
        Assert.Equal(Color.FromUInt32(0xFFF3F6F9), ((ISolidColorBrush)window.Background!).Color);
        shell.SetThemeCommand.Execute(ThemeMode.System);
        window.Close();
        main.Dispose();
    }

    [AvaloniaFact]
    public async Task Closing_a_toast_with_the_mouse_leaves_the_next_click_working()
    {
        var (window, main) = Open();
        var shell = await SignInDemo(window, main);
        // Sends a real left press and release at the button's centre, converted to window
        // coordinates, so hit testing and pointer handling run as they would for a user.
        void Click(Button button)
        {
            var point = button.TranslatePoint(new Point(button.Bounds.Width / 2, button.Bounds.Height / 2), window)!.Value;
            window.MouseDown(point, MouseButton.Left);
            window.MouseUp(point, MouseButton.Left);
            Settle(window);
        }

        // The announcement is closed first so that only the toast and the sidebar are involved in
        // the clicks.
        shell.Services.Dialogs.Current!.PrimaryCommand!.Execute(null); // the demo's announcement
        shell.Services.Toasts.Info("Bilgi", "Kapatılacak");
        var toast = shell.Services.Toasts.Items.Single();
        Settle(window);
        // The close button is matched by its command, and Single fails if none or several are
        // bound to it. The following nav click then has to change the page after the toast is
        // gone.
        Click(window.GetVisualDescendants().OfType<Button>().Single(b => b.Command == toast.CloseCommand));
        Assert.Empty(shell.Services.Toasts.Items);
        Click(window.GetVisualDescendants().OfType<Button>().Single(b => b.Classes.Contains("nav") && Equals(b.CommandParameter, "couriers")));

        Assert.IsType<CouriersViewModel>(shell.CurrentPage);
        window.Close();
        main.Dispose();
    }

    [AvaloniaFact]
    public async Task Logout_returns_to_the_login_view()
    {
        var (window, main) = Open();
        var shell = await SignInDemo(window, main);

        // Logout must dispose the shell and put a login view model back, and the Find call also
        // requires a LoginView in the visual tree.
        shell.LogoutCommand.Execute(null);

        Assert.True(shell.IsDisposed);
        Assert.IsType<LoginViewModel>(Find<LoginView>(window).DataContext);
        window.Close();
        main.Dispose();
    }

    [AvaloniaFact]
    public async Task A_busy_dialog_keeps_its_footer_buttons_disabled()
    {
        var (window, main) = Open();
        var shell = await SignInDemo(window, main);
        shell.Services.Dialogs.Current!.PrimaryCommand!.Execute(null); // the demo's announcement
        shell.NavigateCommand.Execute("regions");
        var page = (RegionsViewModel)shell.CurrentPage!;
        await page.ActivateAsync();

        // The command is left running and its task discarded, since it stays pending while the
        // dialog it opened is shown.
        _ = page.GeneralRuleCommand.ExecuteAsync(null);
        var dialog = shell.Services.Dialogs.Current!;
        // Setting IsBusy directly puts the dialog into its busy state without running any of its
        // actions.
        dialog.IsBusy = true;
        Settle(window);

        // Only visible buttons bound to the dialog's primary or tertiary command are checked. The
        // "dangerghost" assertion also guarantees the list is not empty, so Assert.All cannot pass
        // vacuously.
        var buttons = window.GetVisualDescendants().OfType<Button>().Where(b => b.IsEffectivelyVisible
            && (b.Command == dialog.PrimaryCommand || b.Command == dialog.TertiaryCommand)).ToList();
        Assert.Contains(buttons, b => b.Classes.Contains("dangerghost"));
        Assert.All(buttons, b => Assert.False(b.IsEffectivelyEnabled));
        window.Close();
        main.Dispose();
    }
}
