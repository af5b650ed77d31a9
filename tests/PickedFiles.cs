using System.Reflection;
using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Services.Api;

namespace ObreNia.Desktop.Tests;

/// <summary>
/// Test stand-in for the window's file dialogs: the next pick returns <see cref="Next"/> (null: cancelled);
/// each save goes to a fresh temporary file, <see cref="SavedPath"/>.
/// The proxy serves the storage provider, the picked file and the saved file.
/// </summary>
public class PickedFiles : DispatchProxy
{
    public static (string Name, byte[] Bytes)? Next;
    public static string? SuggestedName;
    public static string SavedPath = "";
    private (string Name, byte[] Bytes) _file;

    /// <summary>A 1x1 PNG.</summary>
    public static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

    /// <summary>Services over a fresh demo whose file dialogs answer from <see cref="Next"/>.</summary>
    public static AppServices Services(DemoPanelApi? api = null)
    {
        var services = Demo.Services(api);
        Attach(services);
        return services;
    }

    /// <summary>Gives the services a window whose storage provider is this stand-in.</summary>
    public static void Attach(AppServices services)
    {
        var window = new Window();
        typeof(TopLevel).GetField("_storageProvider", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(window, Create<IStorageProvider, PickedFiles>());
        services.Files.Attach(window);
    }

    /// <summary>Runs a command to its end, as a click on its button would.</summary>
    public static Task RunAsync(ICommand command, object? parameter = null)
    {
        if (command is IAsyncRelayCommand run) return run.ExecuteAsync(parameter);
        command.Execute(parameter);
        return Task.CompletedTask;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
    {
        "OpenFilePickerAsync" => Task.FromResult<IReadOnlyList<IStorageFile>>(Next is { } next ? [File(next)] : []),
        "get_Name" => _file.Name,
        "OpenReadAsync" => Task.FromResult<Stream>(new MemoryStream(_file.Bytes)),
        "SaveFilePickerAsync" => Task.FromResult<IStorageFile?>(Saved((FilePickerSaveOptions)args![0]!)),
        "OpenWriteAsync" => Task.FromResult<Stream>(System.IO.File.Create(SavedPath)),
        "get_Path" => new Uri(SavedPath),
        "Dispose" => null,
        _ => throw new NotSupportedException(method.Name),
    };

    private static IStorageFile Saved(FilePickerSaveOptions options)
    {
        SuggestedName = options.SuggestedFileName;
        SavedPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
        return Create<IStorageFile, PickedFiles>();
    }

    private static IStorageFile File((string, byte[]) file)
    {
        var proxy = Create<IStorageFile, PickedFiles>();
        ((PickedFiles)(object)proxy)._file = file;
        return proxy;
    }
}
