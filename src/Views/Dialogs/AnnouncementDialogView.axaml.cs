using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Dialogs;

/// <summary>Bir duyurunun metni ve (varsa) fotoğrafı.</summary>
public partial class AnnouncementDialogView : UserControl
{
    public AnnouncementDialogView() => InitializeComponent();
}
