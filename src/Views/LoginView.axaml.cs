/*
 * Avalonia code-behind whose constructor only loads the control's markup-defined content.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace ObreNia.Desktop.Views;

/// <summary>
/// Login ekranı.
/// </summary>
public partial class LoginView : UserControl
{
    public LoginView()
    {
        // Without this call, the control stays empty.
        InitializeComponent();
    }
}
