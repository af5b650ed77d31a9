using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Validation;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>
/// «Bölge Ekle»: adds a district to the work plan, whole or with chosen neighbourhoods. With a
/// province and district given it is fixed to that district («Mahalleleri Seç») and replaces its
/// neighbourhoods; an empty selection means the whole district.
/// </summary>
public sealed partial class AddRegionDialogViewModel : DialogViewModel
{
    private static readonly CultureInfo Turkish = CultureInfo.GetCultureInfo("tr-TR");
    private readonly AppServices _services;
    private readonly IReadOnlyList<(string Province, string District)> _active;
    private readonly string? _fixedProvince;
    private readonly string? _fixedDistrict;
    private readonly HashSet<string> _preselected;
    private List<SelectableText> _neighborhoods = [];

    [ObservableProperty] private IReadOnlyList<Option> _provinces = [];
    [ObservableProperty] private IReadOnlyList<Option> _districts = [];
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasProvince))] private Option? _selectedProvince;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasDistrict))] private Option? _selectedDistrict;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(NoNeighborhoodsFound))] private bool _isLoadingNeighborhoods;
    [ObservableProperty] private string _neighborhoodFilter = "";
    [ObservableProperty] private string _selectionSummary = "";

    public AddRegionDialogViewModel(AppServices services, IReadOnlyList<(string Province, string District)>? active,
        string? province = null, string? district = null, IReadOnlyList<string>? neighborhoods = null)
    {
        _services = services;
        _active = active ?? [];
        _fixedProvince = province;
        _fixedDistrict = district;
        _preselected = (neighborhoods ?? []).Select(TurkishValidators.FoldKey).ToHashSet();
        Title = IsLocationSelectable ? "Bölge Ekle" : "Mahalleleri Seç";
        Subtitle = IsLocationSelectable
            ? "Sipariş alacağınız ilçeyi seçin; mahalle seçmezseniz ilçenin tamamı eklenir."
            : $"{province} / {district}";
        PrimaryText = IsLocationSelectable ? "Bölgeyi Ekle" : "Kaydet";
        PrimaryCommand = new AsyncRelayCommand(SaveAsync);
        _ = LoadProvincesAsync();
    }

    public bool IsLocationSelectable => _fixedDistrict is null;
    public bool HasProvince => SelectedProvince is not null;
    public bool HasDistrict => SelectedDistrict is not null;
    public bool HasNeighborhoods => _neighborhoods.Count > 0;
    public bool NoNeighborhoodsFound => HasDistrict && !IsLoadingNeighborhoods && !HasNeighborhoods;
    public ObservableCollection<SelectableText> FilteredNeighborhoods { get; } = [];

    private async Task LoadProvincesAsync()
    {
        var outcome = await _services.Api.GetProvincesAsync();
        if (!outcome.IsSuccess) { Error = outcome.Error; return; }
        Provinces = outcome.Value!.Select(x => new Option(x.Id, x.Name)).ToList();
        if (_fixedProvince is not null)
            SelectedProvince = Provinces.FirstOrDefault(x => Same(x.Label, _fixedProvince));
    }

    async partial void OnSelectedProvinceChanged(Option? value)
    {
        SelectedDistrict = null;
        Districts = [];
        if (value?.Value is not { } id) return;
        var outcome = await _services.Api.GetDistrictsAsync(id);
        if (!outcome.IsSuccess) { Error = outcome.Error; return; }
        // Districts already in the plan are not offered again when adding.
        Districts = outcome.Value!
            .Where(d => _fixedDistrict is not null || !_active.Any(a => Same(a.Province, value.Label) && Same(a.District, d.Name)))
            .Select(x => new Option(x.Id, x.Name)).ToList();
        if (_fixedDistrict is not null)
            SelectedDistrict = Districts.FirstOrDefault(x => Same(x.Label, _fixedDistrict));
    }

    async partial void OnSelectedDistrictChanged(Option? value)
    {
        SetNeighborhoods([]);
        if (value?.Value is not { } id) return;
        IsLoadingNeighborhoods = true;
        try
        {
            var outcome = await _services.Api.GetLocalitiesAsync(id);
            if (!outcome.IsSuccess) { Error = outcome.Error; return; }
            SetNeighborhoods(outcome.Value!.Select(x => x.Name).Distinct()
                .OrderBy(x => x, StringComparer.Create(Turkish, true))
                .Select(x => new SelectableText(x) { IsSelected = _preselected.Contains(TurkishValidators.FoldKey(x)) })
                .ToList());
        }
        finally { IsLoadingNeighborhoods = false; }
    }

    private void SetNeighborhoods(List<SelectableText> items)
    {
        foreach (var item in _neighborhoods) item.PropertyChanged -= OnItemChanged;
        _neighborhoods = items;
        foreach (var item in _neighborhoods) item.PropertyChanged += OnItemChanged;
        OnPropertyChanged(nameof(HasNeighborhoods));
        OnPropertyChanged(nameof(NoNeighborhoodsFound));
        ApplyFilter();
        UpdateSummary();
    }

    private void OnItemChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) => UpdateSummary();

    partial void OnNeighborhoodFilterChanged(string value) => ApplyFilter();

    private void ApplyFilter()
    {
        var key = TurkishValidators.FoldKey(NeighborhoodFilter);
        FilteredNeighborhoods.Clear();
        foreach (var item in _neighborhoods.Where(x => key.Length == 0 || TurkishValidators.FoldKey(x.Text).Contains(key)))
            FilteredNeighborhoods.Add(item);
    }

    private void UpdateSummary()
    {
        var count = _neighborhoods.Count(x => x.IsSelected);
        SelectionSummary = count == 0 ? "Tüm ilçe" : $"{count} mahalle seçili";
    }

    [RelayCommand]
    private void SelectAll()
    {
        foreach (var item in FilteredNeighborhoods) item.IsSelected = true;
    }

    [RelayCommand]
    private void ClearSelection()
    {
        foreach (var item in _neighborhoods) item.IsSelected = false;
    }

    private static bool Same(string a, string b) => TurkishValidators.FoldKey(a) == TurkishValidators.FoldKey(b);

    private async Task SaveAsync()
    {
        Error = null;
        if (SelectedProvince is null || SelectedDistrict is null) { Error = "İl ve ilçe seçin."; return; }
        var province = _fixedProvince ?? SelectedProvince.Label;
        var district = _fixedDistrict ?? SelectedDistrict.Label;
        var names = _neighborhoods.Where(x => x.IsSelected).Select(x => x.Text).ToList();
        IsBusy = true;
        try
        {
            string? error, message;
            if (!IsLocationSelectable)
            {
                var outcome = await _services.Api.SetRegionNeighborhoodsAsync(province, district, names);
                (error, message) = (outcome.IsSuccess ? null : outcome.Error, outcome.Message);
            }
            else if (names.Count == 0)
            {
                var outcome = await _services.Api.AddRegionAsync(province, district);
                (error, message) = (outcome.IsSuccess ? null : outcome.Error, outcome.Message);
            }
            else
            {
                var outcome = await _services.Api.AddRegionNeighborhoodsAsync(province, district, names);
                (error, message) = (outcome.IsSuccess ? null : outcome.Error, outcome.Message);
            }
            if (error is not null) { Error = error; return; }
            _services.Toasts.Success("Başarılı", message ?? "Çalışma planı güncellendi.");
            Close(true);
        }
        finally { IsBusy = false; }
    }
}
