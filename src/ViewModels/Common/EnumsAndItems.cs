/*
 * Holds shared view-model contracts: a change-notifying pager interface with display texts and
 * previous/next commands, plus enums for toast kinds and courier filtering and state.
 */
namespace ObreNia.Desktop.ViewModels.Common
{
    public interface ITablePager : System.ComponentModel.INotifyPropertyChanged
    {
        string PageText { get; }

        string CountText { get; }

        bool ShowPager { get; }

        CommunityToolkit.Mvvm.Input.IRelayCommand PreviousPageCommand { get; }

        CommunityToolkit.Mvvm.Input.IRelayCommand NextPageCommand { get; }
    }

    public enum ToastKind { Success, Error, Warning, Info }
}

namespace ObreNia.Desktop.ViewModels
{
    /// <summary>
    /// CourierFilter orders Busy and Idle differently from CourierState, so a cast by numeric value
    /// does not map one enum onto the other.
    /// </summary>
    public enum CourierFilter { All, Busy, Idle, Offline }

    public enum CourierState { Idle, Busy, Offline }
}
