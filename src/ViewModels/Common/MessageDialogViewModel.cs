/*
 * Builds a single-button message dialog. Setting SecondaryText to null hides the cancel button
 * through HasSecondary, and the only button closes with true.
 */
using CommunityToolkit.Mvvm.Input;

namespace ObreNia.Desktop.ViewModels.Common;

public sealed class MessageDialogViewModel : DialogViewModel
{
    public string Text { get; }
    public bool HasText => !string.IsNullOrWhiteSpace(Text);

    public MessageDialogViewModel(string title, string text, string buttonText = "Tamam")
    {
        Title = title;
        Text = text;
        PrimaryText = buttonText;
        SecondaryText = null;
        PrimaryCommand = new RelayCommand(() => Close(true));
    }

    public override double DialogWidth => 460;
}
