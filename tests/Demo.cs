using ObreNia.Desktop.Models;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.ViewModels;

namespace ObreNia.Desktop.Tests;

/// <summary>The program's own joins over a fresh demo (or the given api), as the login screen's demo button builds them.</summary>
public static class Demo
{
    public static readonly LoginSession Session = new(Guid.NewGuid(), "Demo Kurye Firması", "CourierCompany", Guid.NewGuid());

    public static AppServices Services(IPanelApi? api = null) => new() { Api = api ?? new DemoPanelApi(), Session = Session };

    public static ShellViewModel Shell(IPanelApi? api = null) => new(api ?? new DemoPanelApi(), Session, () => { });
}
