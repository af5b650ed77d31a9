namespace ObreNia.Desktop.Views
{
    /// <summary>
    /// TrackingView.axaml için etkileşim mantığı.
    /// </summary>
    public partial class TrackingView : global::Avalonia.Controls.UserControl
    {
        /// <summary>
        /// TrackingView sınıfını başlatır.
        /// </summary>
        public TrackingView()
        {
            // Loads the compiled layout; its bindings expect a TrackingViewModel as the
            // DataContext.
            this.InitializeComponent();
        }
    }
}
