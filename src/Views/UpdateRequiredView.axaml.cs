using Avalonia.Controls;

namespace ObreNia.Desktop.Views;

/// <summary>"Güncelleme gerekli" kilit ekranı.</summary>
public partial class UpdateRequiredView : UserControl
{
    public UpdateRequiredView() => InitializeComponent();
}
