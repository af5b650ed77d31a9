using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Dialogs;

public partial class AssignCourierDialogView : UserControl
{
    /// <summary>
    /// Loads AssignCourierDialogView.axaml: the selected orders (when many) and the courier choice.
    /// </summary>
    public AssignCourierDialogView() => InitializeComponent();
}
