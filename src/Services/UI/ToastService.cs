using System.Collections.ObjectModel;
using Avalonia.Threading;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.Services.UI;

/// <summary>Short notices in the shell's corner; each closes by itself after a few seconds.</summary>
public sealed class ToastService
{
    public ObservableCollection<ToastViewModel> Items { get; } = [];

    public void Success(string title, string? message) => Show(ToastKind.Success, title, message, null, null, 4);
    public void Error(string title, string? message) => Show(ToastKind.Error, title, message, null, null, 7);
    public void Warning(string title, string? message) => Show(ToastKind.Warning, title, message, null, null, 6);

    public void Info(string title, string? message, string? actionText = null, Action? action = null) =>
        Show(ToastKind.Info, title, message, actionText, action, action is null ? 5 : 10);

    public void Show(ToastKind kind, string title, string? message, string? actionText, Action? action, int seconds)
    {
        var toast = new ToastViewModel(kind, title, message, actionText, action);
        // Removed once the click that closed it has finished: a card taken away inside its own
        // click keeps the pointer, and the next click is lost.
        toast.Dismiss = t => Dispatcher.UIThread.Post(() => Items.Remove(t));
        Items.Add(toast);
        DispatcherTimer.RunOnce(() => Items.Remove(toast), TimeSpan.FromSeconds(seconds));
    }
}
