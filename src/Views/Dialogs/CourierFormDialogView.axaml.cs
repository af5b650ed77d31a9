/*
 * Code-behind for a dialog user control whose layout comes from its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ObreNia.Desktop.Views.Dialogs;

public partial class CourierFormDialogView : UserControl
{
    public CourierFormDialogView()
    {
        // Loads the XAML-defined content into this control.
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
