using CommunityToolkit.Mvvm.ComponentModel;

namespace ObreNia.Desktop.ViewModels;

/// <summary>
/// Shared root for the view models, so all of them get property change notification.
/// </summary>
public abstract partial class ViewModelBase : ObservableObject
{
}
