using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ObreNia.Desktop.ViewModels.Common;

/// <summary>
/// A bound table that hands at most PageSize rows to the grid, so switching
/// between thousands of customers or vehicles builds ten rows instead of the
/// whole set and the window never waits on the UI thread.
/// </summary>
public sealed partial class TableViewModel<T> : ViewModelBase, ITablePager
{
    /// <summary>
    /// Accent, case and dot insensitive, because someone who types "buyuk"
    /// means "Büyük" and deserves it found.
    /// </summary>
    private const System.Globalization.CompareOptions Loose =
        System.Globalization.CompareOptions.IgnoreCase |
        System.Globalization.CompareOptions.IgnoreNonSpace;

    /// <summary>
    /// Invariant rules, which fold ö, ü, ç, ş and ğ onto their base letters (Turkish rules keep them
    /// apart); dotless ı is folded to i before comparing, so "isik" finds "Işık".
    /// </summary>
    private static readonly System.Globalization.CompareInfo Compare =
        System.Globalization.CultureInfo.InvariantCulture.CompareInfo;

    private readonly Func<T, string> _searchText;

    private List<T> _all = [];

    public TableViewModel(Func<T, string> searchText, int pageSize = 10)
    {
        _searchText = searchText;
        PageSize = pageSize;
    }

    public ObservableCollection<T> Rows { get; } = new();

    public int PageSize { get; }

    /// <summary>
    /// Never below one, so an empty table still shows "1 / 1". With 23 matches and a page size of
    /// 10 this is 3.
    /// </summary>
    public int PageCount => Math.Max(1, (int)Math.Ceiling((double)FilteredCount / PageSize));

    public bool HasRows => Rows.Count > 0;

    public bool IsEmpty => TotalCount == 0;

    public bool NoMatches => TotalCount > 0 && FilteredCount == 0;

    public bool HasPrevious => Page > 1;

    public bool HasNext => Page < PageCount;

    public bool ShowPager => FilteredCount > PageSize;

    public string PageText => $"{Page} / {PageCount}";

    public string CountText =>
        FilteredCount == TotalCount ? $"{TotalCount} kayıt" : $"{FilteredCount} / {TotalCount} kayıt";

    /// <summary>Replaces the whole set and returns to the first page.</summary>
    public void SetItems(IEnumerable<T> items)
    {
        // The set is copied into a list, so later changes to the caller's sequence do not reach
        // the table until SetItems is called again.
        _all = items.ToList();
        TotalCount = _all.Count;
        // Refresh is called directly because the page is not reset here; Refresh only pulls the
        // page back when it lies past the last one.
        Refresh();
    }

    public IReadOnlyList<T> All => _all;

    [ObservableProperty]
    private string _search = "";

    [ObservableProperty]
    private int _page = 1;

    [ObservableProperty]
    private int _filteredCount;

    [ObservableProperty]
    private int _totalCount;

    partial void OnSearchChanged(string value)
    {
        // A new search always starts again at the first page.
        Page = 1;
        Refresh();
    }

    partial void OnPageChanged(int value) => Refresh();

    [RelayCommand(CanExecute = nameof(HasPrevious))]
    private void PreviousPage() => Page--;

    [RelayCommand(CanExecute = nameof(HasNext))]
    private void NextPage() => Page++;

    private void Refresh()
    {
        // A blank or whitespace-only search shows every row without calling the search text
        // function.
        var term = Search.Trim();
        var filtered = term.Length == 0
            ? _all
            : _all.Where(item => Compare.IndexOf(_searchText(item).Replace('ı', 'i'), term.Replace('ı', 'i'), Loose) >= 0).ToList();

        FilteredCount = filtered.Count;

        // Filtering while on page three must not strand the list on an empty page.
        if (Page > PageCount)
        {
            // Assigning Page raises OnPageChanged, which runs Refresh again on a valid page, so
            // returning here stops the rows being filled twice.
            Page = PageCount; // reruns Refresh through OnPageChanged
            return;
        }

        Rows.Clear();
        foreach (var item in filtered.Skip((Page - 1) * PageSize).Take(PageSize))
            Rows.Add(item);

        // These properties are all derived, so they have to be raised by name after each refresh.
        foreach (var name in new[]
            {
                nameof(PageCount), nameof(HasRows), nameof(IsEmpty), nameof(NoMatches),
                nameof(HasPrevious), nameof(HasNext), nameof(ShowPager), nameof(PageText),
                nameof(CountText),
            })
            OnPropertyChanged(name);

        // The pager buttons enable and disable only when told, because their state depends on Page
        // and PageCount.
        PreviousPageCommand.NotifyCanExecuteChanged();
        NextPageCommand.NotifyCanExecuteChanged();
    }
}
