/*
 * Edits the price settings of one district row: package, km and restaurant fee texts plus a list
 * of distance-based fee tiers. Each tier row reports its text edits back here. Refresh then marks
 * the last tier and recomputes the summary and the flags. SetTiers loads saved tiers, and
 * ApplyTiersToSelectedCommand passes this row to a callback supplied by the owner.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>Firma ücret panelindeki bir ilçe satırı; işaretleyip alttaki düzenleyiciden toplu kaydedilir.</summary>
public sealed partial class PriceRowViewModel : ViewModelBase
{
    /// <summary>
    /// AddTier checks this cap and CanAddTier exposes it. RemoveTier separately refuses to go below
    /// two rows.
    /// </summary>
    private const int MaxTiers = 20;
    private readonly Action<PriceRowViewModel> _applyTiersToSelected;

    public PriceRowViewModel(
        string name,
        IReadOnlyList<RegionPricingDto> targets,
        Action<PriceRowViewModel> applyTiersToSelected)
    {
        _applyTiersToSelected = applyTiersToSelected;
        Name = name;
        Targets = targets;
        ToggleTiersCommand = new RelayCommand(ToggleTiers);
        ApplyTiersToSelectedCommand = new RelayCommand(() => _applyTiersToSelected(this));
    }

    public string Name { get; }
    public IReadOnlyList<RegionPricingDto> Targets { get; }
    public bool HasExistingRule => Targets.Any(x => x.HasRule);
    /// <summary>
    /// A tier row counts once either of its texts has non-blank content.
    /// </summary>
    public bool HasTiers => TierRows.Any(t => t.UpToText.Trim().Length > 0 || t.FeeText.Trim().Length > 0);

    public ObservableCollection<TierRowViewModel> TierRows { get; } = [];

    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EditText))]
    private bool _isExpanded;

    [ObservableProperty]
    private string _packageFeeText = "";

    [ObservableProperty]
    private string _kmFeeText = "";

    [ObservableProperty]
    private string _restaurantFeeText = "";

    public IRelayCommand ToggleTiersCommand { get; }
    public IRelayCommand ApplyTiersToSelectedCommand { get; }

    public bool CanAddTier => TierRows.Count < MaxTiers;
    public string EditText => IsExpanded ? "Kapat" : "Düzenle";

    public string TierSummary
    {
        get
        {
            if (!HasTiers)
            {
                return "Kademe tanımlı değil";
            }
            // Rows with an empty fee are skipped. The last row, or any row without a distance,
            // reads as the open-ended tier. Rows (5, 40) and (blank, 60) give "5 km: 40 ₺ · Üzeri:
            // 60 ₺". When only distances are filled, the fallback text is returned.
            var parts = TierRows
                .Where(t => t.FeeText.Trim().Length > 0)
                .Select(t => t.IsLast || t.UpToText.Trim().Length == 0
                    ? $"Üzeri: {t.FeeText.Trim()} ₺"
                    : $"{t.UpToText.Trim()} km: {t.FeeText.Trim()} ₺");
            var text = string.Join(" · ", parts);
            return text.Length > 0 ? text : "Kademe tanımlı değil";
        }
    }

    private void ToggleTiers()
    {
        // Opening an empty editor seeds two blank rows, which is the minimum RemoveTier keeps.
        if (!IsExpanded && TierRows.Count == 0)
        {
            AddTier();
            AddTier();
        }
        IsExpanded = !IsExpanded;
    }

    [RelayCommand]
    private void AddTier()
    {
        if (TierRows.Count >= MaxTiers)
        {
            return;
        }
        var row = new TierRowViewModel(RemoveTier);
        // Subscribed so that edits to the row's texts refresh the summary. RemoveTier detaches the
        // handler again.
        row.PropertyChanged += OnTierChanged;
        TierRows.Add(row);
        Refresh();
    }

    private void RemoveTier(TierRowViewModel row)
    {
        if (TierRows.Count <= 2)
        {
            return;
        }
        row.PropertyChanged -= OnTierChanged;
        TierRows.Remove(row);
        Refresh();
    }

    private void OnTierChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only text changes trigger Refresh. Refresh itself sets IsLast, which also raises
        // PropertyChanged, and reacting to that would recurse.
        if (e.PropertyName is nameof(TierRowViewModel.UpToText) or nameof(TierRowViewModel.FeeText))
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        for (var index = 0; index < TierRows.Count; index++)
        {
            // Only the final row is marked last, which hides its upper bound.
            TierRows[index].IsLast = index == TierRows.Count - 1;
        }
        OnPropertyChanged(nameof(HasTiers));
        OnPropertyChanged(nameof(TierSummary));
        OnPropertyChanged(nameof(CanAddTier));
    }

    /// <summary>Kaydedilmiş kademeyi satırlara yükler.</summary>
    public void SetTiers(IEnumerable<(string upTo, string fee)> tiers)
    {
        // Old rows are detached before clearing so that they no longer call back into this row.
        foreach (var row in TierRows)
        {
            row.PropertyChanged -= OnTierChanged;
        }
        TierRows.Clear();
        foreach (var (upTo, fee) in tiers)
        {
            // Texts are set before subscribing, so loading does not refresh once per row; one
            // Refresh follows the loop. This path does not apply the two-row minimum or the 20-row
            // cap.
            var row = new TierRowViewModel(RemoveTier) { UpToText = upTo, FeeText = fee };
            row.PropertyChanged += OnTierChanged;
            TierRows.Add(row);
        }
        Refresh();
    }
}
