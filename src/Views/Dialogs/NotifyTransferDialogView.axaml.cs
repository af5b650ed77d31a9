/*
 * Avalonia user control whose whole content comes from its paired markup.
 */
using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Dialogs
{
    public partial class NotifyTransferDialogView : UserControl
    {
        public NotifyTransferDialogView()
        {
            InitializeComponent();
        }
    }
}
