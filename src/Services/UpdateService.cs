using System;
using System.Threading.Tasks;
using Velopack;

namespace ObreNia.Desktop.Services;

/// <summary>
/// Checks GitHub Releases for a newer ObreNia build and downloads it silently in the background.
/// </summary>
public static class UpdateService
{
    private static readonly string RepoUrl = "https://github.com/sample-owner/sample-desktop-release";

    /// <summary>
    /// Set on each check. It stays null until a check has got as far as creating the manager.
    /// </summary>
    private static UpdateManager? _manager;

    /// <summary>Run once at app startup (before any window is created).</summary>
    public static void HandleStartupEvents()
    {
        // Velopack startup hooks. During install, update or uninstall runs, this call can do its
        // work and exit the process, so it has to run before any UI is built.
        VelopackApp.Build().Run();
    }

    /// <summary>
    /// Non-blocking: downloads the latest version in the background.
    /// The caller is responsible for awaiting BackgroundDownloadTask and then calling
    /// ApplyAndRestart() when the app is idle.
    /// </summary>
    public static async Task CheckAndDownloadAsync()
    {
        try
        {
            // The third argument is the prerelease flag. With false, only regular releases are
            // offered.
            var source = new Velopack.Sources.GithubSource(RepoUrl, string.Empty, false);
            _manager = new UpdateManager(source);

// Check if there is a newer version available
            var update = await _manager.CheckForUpdatesAsync();

            // A null result means no newer release than the running one, so nothing is downloaded.
            if (update != null)
            {
                // Download the update in the background
                await _manager.DownloadUpdatesAsync(update);
                // The update is now in place.
                // It will be applied on the next restart OR the moment we call ApplyUpdatesAndRestart()
            }
        }
        catch
        {
            // No internet, GitHub down, running in dev mode — all fail silently.
            // The app continues working normally on the current version.
        }
    }

    /// <summary>
    /// Call this after the app is confirmed to be in a safe state (not submitting an order).
    /// This will immediately relaunch the app with the new version.
    /// </summary>
    public static void ApplyAndRestart()
    {
        try
        {
            // If no check has created a manager yet, this does nothing. Any failure while applying
            // is swallowed, and the app keeps running on the current version.
            _manager?.ApplyUpdatesAndRestart(null);
        }
        catch { }
    }
}
