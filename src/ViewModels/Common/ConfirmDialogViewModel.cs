/*
 * Builds a yes/no dialog model. The primary button closes the dialog with true, and the secondary
 * button falls back to the base Cancel, which closes with null.
 */
using CommunityToolkit.Mvvm.Input;

namespace ObreNia.Desktop.ViewModels.Common;

public sealed class ConfirmDialogViewModel : DialogViewModel
{
    public string Text { get; }
    public bool HasText => !string.IsNullOrWhiteSpace(Text);

    public ConfirmDialogViewModel(string title, string text, string confirmText, string cancelText, bool danger)
    {
        Title = title;
        Text = text;
        PrimaryText = confirmText;
        SecondaryText = cancelText;
        PrimaryIsDanger = danger;
        PrimaryCommand = new RelayCommand(() => Close(true));
    }

    public override double DialogWidth => 460;
}
