/*
 * Holds one toast's fixed kind, title, optional message and optional action, with a boolean per
 * kind for a view to bind to. The owner sets Dismiss. Closing calls it with this toast, and
 * running the action invokes the action first and then dismisses.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ObreNia.Desktop.ViewModels.Common;

public sealed partial class ToastViewModel : ViewModelBase
{
    public ToastViewModel(ToastKind kind, string title, string? message, string? actionText, Action? action)
    {
        Kind = kind;
        Title = title;
        Message = message;
        ActionText = actionText;
        Action = action;
    }

    public ToastKind Kind { get; }

    public string Title { get; }

    public string? Message { get; }

    public string? ActionText { get; }

    public Action? Action { get; }

    public bool HasMessage => !string.IsNullOrWhiteSpace(Message);

    /// <summary>
    /// An action button is offered only when there is both text to label it and an action to run.
    /// </summary>
    public bool HasAction => !string.IsNullOrWhiteSpace(ActionText) && Action is not null;

    public bool IsSuccess => Kind == ToastKind.Success;

    public bool IsError => Kind == ToastKind.Error;

    public bool IsWarning => Kind == ToastKind.Warning;

    public bool IsInfo => Kind == ToastKind.Info;

    public Action<ToastViewModel>? Dismiss { get; set; }

    [RelayCommand]
    private void Close() => Dismiss?.Invoke(this);

    [RelayCommand]
    private void RunAction()
    {
        Action?.Invoke();
        Dismiss?.Invoke(this);
    }
}
