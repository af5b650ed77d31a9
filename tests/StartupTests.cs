using Avalonia.Headless.XUnit;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.ViewModels;

namespace ObreNia.Desktop.Tests;

public class StartupTests
{
    [AvaloniaFact]
    public async Task Demo_button_signs_in_to_the_shell_of_the_demo_session()
    {
        using var main = new MainWindowViewModel(a => a());
        var login = Assert.IsType<LoginViewModel>(main.Current);

        await login.DemoCommand.ExecuteAsync(null);

        var shell = Assert.IsType<ShellViewModel>(main.Current);
        Assert.True(shell.IsDemo);
        Assert.IsType<DemoPanelApi>(shell.Services.Api);
        Assert.Equal("Demo Kurye Firması", shell.DisplayName);
        shell.Dispose();
    }
}
