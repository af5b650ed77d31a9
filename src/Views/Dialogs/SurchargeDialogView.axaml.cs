using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Dialogs;

public partial class SurchargeDialogView : UserControl
{
    public SurchargeDialogView()
    {
        // Builds the markup tree; named XAML controls are unset until then.
        InitializeComponent();
    }
}
