/*
 * Creates the profile page control and builds its layout from its paired markup.
 */
using Avalonia.Controls;

namespace ObreNia.Desktop.Views.Pages {

    public partial class ProfileView : UserControl {
        public ProfileView() {
            InitializeComponent(true);
        }
    }
}
