using Avalonia.Controls;
using Avalonia.Controls.Templates;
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
        // Every tier list in the body (the rule's tiers and each district row's tiers) is drawn
        // with BuildTierRow.
        DataTemplates.Add(new FuncDataTemplate<TierRowViewModel>((_, _) => BuildTierRow()));
    }
}
