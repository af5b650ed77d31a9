using CommunityToolkit.Mvvm.ComponentModel;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.Services.Updates;

namespace ObreNia.Desktop.ViewModels;

// Top-level router between the Login screen and the Shell once signed in.
public sealed partial class MainWindowViewModel : ViewModelBase, IDisposable
{
    [ObservableProperty]
    private ViewModelBase _current;

    // Marshals signal callbacks (which arrive on background threads) onto the UI thread
    private readonly Action<Action> _runOnUi;

    public MainWindowViewModel(Action<Action>? runOnUi = null)
    {
        // The default runs the action inline when already on the UI thread, and otherwise posts
        // it.
        _runOnUi = runOnUi ?? (action =>
        {
            var dispatcher = Avalonia.Threading.Dispatcher.UIThread;
            if (dispatcher.CheckAccess()) action();
            else dispatcher.Post(action);
        });

        _current = new LoginViewModel(OnLoggedIn);

        UpdateRequiredSignal.Raised += OnUpdateRequired;

        // Remember Me: restore a saved session without the user logging in again. A genuinely
        // dead token is cleared and the Login screen handles it; transient failures (offline)
        // keep the session and just fall back to Login.
        if (AppInfo.IsRemote && SavedSession.Load() is { } saved)
            _ = RestoreAsync(saved);
    }

    private async Task RestoreAsync(SavedSession.Data saved)
    {
        // This runs fire-and-forget from the constructor, so every exception must be caught here
        // or it goes unobserved.
        try
        {
            // The URL is trimmed and given exactly one trailing slash, so relative request paths
            // append to it instead of replacing its last segment.
            var api = new HttpPanelApi(
                new ApiClient(new Uri(AppInfo.ApiUrl.TrimEnd('/') + "/"), tokens: new AuthTokenStore()));
            var outcome = await api.RestoreAsync(saved);

            // A manual login may already have replaced the Login screen, or the update gate may be
            // showing. In either case the restored api is dropped rather than shown.
            if (outcome.IsSuccess && Current is LoginViewModel)
                OnLoggedIn(api, outcome.Value!);
            else
            {
                api.Dispose();
                // Only an error whose text contains this word clears the saved session. Any other
                // failure keeps it for the next launch.
                if (!outcome.IsSuccess &&
                    outcome.Error?.Contains("süresi", StringComparison.OrdinalIgnoreCase) == true)
                    SavedSession.Clear();
            }
        }
        catch
        {
            // Restore is best-effort; the Login screen remains.
        }
    }

    // 401-blocked: switch to the update-required screen.
    public void ShowUpdateRequired(IUpdateInstaller installer)
    {
        if (Current is UpdateRequiredViewModel) return;
        // The old screen is disposed only after the new one is assigned, so the view never binds
        // to a disposed view model.
        var previous = Current;
        Current = new UpdateRequiredViewModel(installer);
        (previous as ShellViewModel)?.Dispose();
        (previous as LoginViewModel)?.Dispose();
    }

    private void OnUpdateRequired(string minimumVersion)
        => _runOnUi(() => ShowUpdateRequired(UpdateService.Instance));

    /// <summary>
    /// The signal is static, so unsubscribing is what lets this instance be collected.
    /// </summary>
    public void Dispose()
        => UpdateRequiredSignal.Raised -= OnUpdateRequired;

    private void OnLoggedIn(IPanelApi api, LoginSession session)
    {
        // The update gate is terminal: a login that was already in flight as the 401 fired
        // must not swap the UpdateRequired screen back out until the app restarts and relaunches.
        if (Current is UpdateRequiredViewModel)
        { api?.Dispose(); return; }

        (Current as LoginViewModel)?.Dispose();
        Current = new ShellViewModel(api, session, OnLoggedOut);
    }

    private void OnLoggedOut()
    {
        if (Current is UpdateRequiredViewModel) return; // terminal — same reasoning as OnLoggedIn

        SavedSession.Clear(); // do not auto-restore on the next launch

        if (Current is ShellViewModel shell)
            shell.Dispose();

        Current = new LoginViewModel(OnLoggedIn);
    }
}
