using Avalonia.Controls;
using CommunityToolkit.Mvvm.Messaging;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.ViewModels.Dialogs;

namespace ObreNia.Desktop.Views.Dialogs;

public partial class PricingRuleDialogView : UserControl
{
    /// <summary>
    /// Code-behind only loads the declared layout; content and behaviour live elsewhere.
    /// </summary>
    public PricingRuleDialogView()
    {
        // Must run first, or the layout's named controls are never created.
        InitializeComponent();
    }
}
