using CommunityToolkit.Mvvm.ComponentModel;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.Services.UI;

/// <summary>
/// The open dialogs as a stack: the shell shows <see cref="Current"/>, the top one, over the page.
/// A confirm opened from inside a dialog stacks over it and hands control back when it closes.
/// </summary>
public sealed class DialogService : ObservableObject
{
    private readonly List<DialogViewModel> _stack = [];

    public DialogViewModel? Current => _stack.Count == 0 ? null : _stack[^1];
    public bool IsOpen => _stack.Count > 0;
    public bool HasDialog => IsOpen;

    /// <summary>Shows the dialog and waits until it closes; the result is what it closed with.</summary>
    public async Task<T?> ShowAsync<T>(DialogViewModel dialog)
    {
        dialog.Closer = Remove;
        _stack.Add(dialog);
        Changed();
        return await dialog.Completion.Task is T result ? result : default;
    }

    public Task<bool?> ShowAsync(DialogViewModel dialog) => ShowAsync<bool?>(dialog);

    public async Task<bool> ConfirmAsync(string title, string text, string confirmText, string cancelText = "Vazgeç",
        bool destructive = false) =>
        await ShowAsync<bool?>(new ConfirmDialogViewModel(title, text, confirmText, cancelText, destructive)) == true;

    private void Remove(DialogViewModel dialog)
    {
        if (_stack.Remove(dialog)) Changed();
    }

    private void Changed()
    {
        OnPropertyChanged(nameof(Current));
        OnPropertyChanged(nameof(IsOpen));
        OnPropertyChanged(nameof(HasDialog));
    }
}
