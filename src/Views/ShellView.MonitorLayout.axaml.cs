/*
 * Avalonia user control whose constructor builds its content from markup.
 */
using Avalonia.Controls;

namespace ObreNia.Desktop.Views;

public partial class ShellView : UserControl
{
    public ShellView()
    {
        // Named markup elements exist only after this call.
        InitializeComponent();
    }
}
