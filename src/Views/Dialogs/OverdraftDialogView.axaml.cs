using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ObreNia.Desktop.Views.Dialogs
{
    public partial class OverdraftDialogView : UserControl
    {
        public OverdraftDialogView()
        {
            // Loads OverdraftDialogView.axaml; the view has no content before this runs.
            InitializeComponent(true);
        }
    }
}
