namespace ObreNia.Desktop.ViewModels.Common;

public sealed class MessageDialogViewModel : DialogContentBase {
    public string Text { get; init; } = string.Empty;
    /// <summary>
    /// False for both null and empty text.
    /// </summary>
    public bool HasText => !string.IsNullOrEmpty(Text);
}
