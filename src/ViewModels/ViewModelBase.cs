using CommunityToolkit.Mvvm.ComponentModel;

namespace ObreNia.Desktop.ViewModels;

public partial class ViewModelBase : ObservableObject
{
}
