/*
 * Avalonia user control code-behind whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using ObreNia.Desktop.ViewModels.Dialogs;

namespace ObreNia.Desktop.Views.Dialogs;

public partial class AddRegionDialogView : UserControl
{
    public AddRegionDialogView()
    {
        // Without this call the XAML content is never loaded and the control stays empty.
        InitializeComponent();
    }
}
