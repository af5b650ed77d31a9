namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>
/// Liste seçeneği — isteğe bağlı sayısal değer ve etiket çifti.
/// </summary>
public sealed record Option(int? Value, string Label)
{
    /// <summary>
    /// List controls display ToString, so only the label is shown, never the value.
    /// </summary>
    public override string ToString() => Label;
}
