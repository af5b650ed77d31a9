/*
 * Collects a store's contact, business and address data over three steps and then sends a create
 * or update request. Each press of the primary button validates only the current step and either
 * advances or, on step 3, submits. The constructor starts InitializeAsync without awaiting it.
 * That method loads provinces and activities in parallel and, in edit mode, fills every field from
 * the edit DTO. Province, district and neighborhood selections cascade: changing a parent clears
 * its children and reloads them. `_loadingLocation` turns the cascade off while edit data is being
 * applied.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>Mağaza ekleme ve düzenleme için 3 adımlı dialog: Kimlik &amp; İletişim → İşletme → Konum &amp; Adres.</summary>
public sealed partial class RestaurantFormDialogViewModel : DialogViewModel
{
    private readonly AppServices _services;
    /// <summary>
    /// Used only by SearchAsync to turn free-text search into candidate coordinates.
    /// </summary>
    private readonly GeocodingService _geocoding = new();
    private readonly RestaurantEditDto? _edit;
    /// <summary>
    /// Activities holds only display names, so this maps a selected name back to its id when
    /// loading and submitting. If two activities share a name, the later id overwrites the earlier
    /// one.
    /// </summary>
    private readonly Dictionary<string, Guid> _activityIds = new();
    /// <summary>
    /// True while LoadEditAsync assigns province, district and neighborhood, so the change handlers
    /// neither wipe the child lists nor start their own loads.
    /// </summary>
    private bool _loadingLocation;

    public RestaurantFormDialogViewModel(AppServices services, RestaurantEditDto? edit)
    {
        _services = services;
        _edit = edit;
        IsEdit = edit is not null;
        Title = IsEdit ? "Mağazayı Düzenle" : "Mağaza Ekle";
        Subtitle = "Mağaza kayıt anında aktif açılır ve giriş hesabı oluşturulur.";

        TaxTypes =
        [
            new Option(1, "Vergi Kimlik No"),
            new Option(2, "T.C. Kimlik No")
        ];
        // Defaults to the VKN option so TaxMaxLength and TaxPlaceholder have a value before edit
        // data arrives.
        SelectedTaxType = TaxTypes[0];

        PrimaryCommand = new AsyncRelayCommand(PrimaryAsync);
        // Step starts at 1 and OnStepChanged fires only on a change, so the button texts must be
        // set once here.
        UpdateStepUi();
        // Not awaited, so the constructor returns at once and the lists fill in later.
        _ = InitializeAsync();
    }

    public override double DialogWidth => 700;

    public bool IsEdit { get; }
    public bool IsCreate => !IsEdit;

    public ObservableCollection<SelectableText> Activities { get; } = [];
    public List<Option> TaxTypes { get; }

    [ObservableProperty]
    private int _step = 1;
    public bool IsStep1 => Step == 1;
    public bool IsStep2 => Step == 2;
    public bool IsStep3 => Step == 3;
    public bool Step1Done => Step > 1;
    public bool Step2Done => Step > 2;

    // --- Adım 1: Kimlik & İletişim ---
    [ObservableProperty]
    private string _contactFirstName = "";
    [ObservableProperty]
    private string _contactLastName = "";
    [ObservableProperty]
    private string _contactEmail = "";
    [ObservableProperty]
    private string _contactPhone = "";
    [ObservableProperty]
    private string _iban = "";
    [ObservableProperty]
    private string _password = "";

    // --- Adım 2: İşletme ---
    [ObservableProperty]
    private string _businessName = "";
    [ObservableProperty]
    private Option? _selectedTaxType;
    [ObservableProperty]
    private string _taxNumber = "";

    // --- Adım 3: Konum & Adres ---
    public ObservableCollection<GeoResultItem> SearchResults { get; } = [];
    [ObservableProperty]
    private List<Option> _provinces = [];
    [ObservableProperty]
    private List<Option> _districts = [];
    [ObservableProperty]
    private List<Option> _neighborhoods = [];
    [ObservableProperty]
    private Option? _selectedProvince;
    [ObservableProperty]
    private Option? _selectedDistrict;
    [ObservableProperty]
    private Option? _selectedNeighborhood;
    [ObservableProperty]
    private string _postalCode = "";
    [ObservableProperty]
    private string _addressLine = "";
    [ObservableProperty]
    private string _searchText = "";
    [ObservableProperty]
    private GeoResultItem? _selectedResult;
    [ObservableProperty]
    private double _latitude;
    [ObservableProperty]
    private double _longitude;
    [ObservableProperty]
    private string? _formattedAddress;

    /// <summary>
    /// A coordinate within 0.0001 of zero counts as unset, so the default (0, 0) means no location
    /// has been chosen.
    /// </summary>
    public bool HasLocation => Math.Abs(Latitude) > 0.0001 && Math.Abs(Longitude) > 0.0001;
    public string LocationText => HasLocation
        ? $"Seçili konum: {Latitude:0.00000}, {Longitude:0.00000}"
        : "Haritada bir noktaya tıklayarak ya da adres arayarak konum seçin.";
    public bool HasResults => SearchResults.Count > 0;

    /// <summary>
    /// Value 2 is the T.C. option built in the constructor. A null selection is treated as VKN.
    /// </summary>
    public bool TaxIsTckn => SelectedTaxType?.Value == 2;
    public int TaxMaxLength => TaxIsTckn ? 11 : 10;
    public string TaxPlaceholder => TaxIsTckn
        ? "11 haneli T.C. kimlik numarası"
        : "10 haneli vergi kimlik numarası";

    public string PhoneHint => IsEdit
        ? "Mağaza bu numara ve mevcut parolasıyla paneline giriş yapar."
        : "Mağaza bu numara ve girdiğiniz parola ile paneline giriş yapar.";
    public string IbanHint => IsEdit ? "Kayıtta IBAN yoksa ekleyebilirsiniz." : "Mağaza IBAN'ı zorunludur.";

    private void UpdateStepUi()
    {
        PrimaryText = Step < 3 ? "Devam" : IsEdit ? "Değişiklikleri Kaydet" : "Mağazayı Oluştur";
        SecondaryText = Step > 1 ? "Geri" : "Vazgeç";
        // Going back clears the error and lowers Step, which rebuilds these texts through
        // OnStepChanged. On step 1 the override is null, leaving the secondary action to the base
        // class.
        SecondaryOverride = Step > 1 ? new RelayCommand(() => { Error = null; Step--; }) : null;
    }

    private async Task InitializeAsync()
    {
        var provinces = _services.Api.GetProvincesAsync();
        var activities = _services.Api.GetActivitiesAsync();
        // Both requests run at the same time, and awaiting WhenAll means the .Result reads below
        // do not block.
        await Task.WhenAll(provinces, activities);

        // A failed activities call leaves the list empty, and step 2 validation then cannot pass.
        if (activities.Result.IsSuccess)
        {
            foreach (var activity in activities.Result.Value!)
            {
                _activityIds[activity.Name] = activity.Id;
                Activities.Add(new SelectableText(activity.Name));
            }
        }

        if (provinces.Result.IsSuccess)
        {
            // Sorted case-insensitively with Turkish culture rules, so letters such as Ç, İ and Ş
            // fall in their Turkish alphabetical places.
            Provinces = [.. provinces.Result.Value!
                .Select(x => new Option(x.Id, x.Name))
                .OrderBy(x => x.Label, StringComparer.Create(System.Globalization.CultureInfo.GetCultureInfo("tr-TR"), true))];
        }

        // Runs after provinces are loaded, because the stored city name must be matched against
        // that list.
        if (_edit is not null)
            await LoadEditAsync(_edit);
    }

    private async Task LoadEditAsync(RestaurantEditDto edit)
    {
        var restaurant = edit.Restaurant;
        _loadingLocation = true;
        ContactFirstName = restaurant.ContactFirstName;
        ContactLastName = restaurant.ContactLastName;
        ContactEmail = restaurant.ContactEmail;
        // Shown in display format. Validation and submit normalize it again.
        ContactPhone = Format.Phone(restaurant.ContactPhone);
        Iban = edit.Iban ?? "";
        BusinessName = restaurant.BusinessName;
        // An unknown stored tax type falls back to VKN.
        SelectedTaxType = TaxTypes.FirstOrDefault(x => x.Value == restaurant.TaxIdentityType) ?? TaxTypes[0];
        TaxNumber = restaurant.TaxIdentityNumber;
        foreach (var activity in Activities)
            activity.IsSelected = _activityIds.TryGetValue(activity.Text, out var id) && restaurant.ActivityIds.Contains(id);

        PostalCode = restaurant.Address.PostalCode ?? "";
        AddressLine = restaurant.Address.AddressLine;
        FormattedAddress = restaurant.Address.FormattedAddress;
        Latitude = (double)restaurant.Address.Latitude;
        Longitude = (double)restaurant.Address.Longitude;

        // The address stores names rather than ids, so each level is matched by case-insensitive
        // label. If nothing matches, the selection stays null and the lower levels are not loaded.
        var province = Provinces.FirstOrDefault(x => string.Equals(x.Label, restaurant.Address.City, StringComparison.OrdinalIgnoreCase));
        SelectedProvince = province;
        if (province?.Value is int provinceId)
        {
            // Loaded directly here because the suppressed change handlers will not trigger the
            // load.
            Districts = await FetchAsync(() => _services.Api.GetDistrictsAsync(provinceId));
            var district = Districts.FirstOrDefault(x => string.Equals(x.Label, restaurant.Address.District, StringComparison.OrdinalIgnoreCase));
            SelectedDistrict = district;
            if (district?.Value is int districtId)
            {
                Neighborhoods = await FetchAsync(() => _services.Api.GetLocalitiesAsync(districtId));
                SelectedNeighborhood = Neighborhoods.FirstOrDefault(x => string.Equals(x.Label, restaurant.Address.Neighborhood, StringComparison.OrdinalIgnoreCase));
            }
        }

        // Cleared only after every await, so from here on user changes cascade normally.
        _loadingLocation = false;
    }

    /// <summary>
    /// Shared loader for district and locality lists. A failed call yields an empty list, sorted
    /// the same way as provinces.
    /// </summary>
    private static async Task<List<Option>> FetchAsync(Func<Task<ApiOutcome<List<LocationOptionDto>>>> load)
    {
        var result = await load();
        return result.IsSuccess
            ? [.. result.Value!.Select(x => new Option(x.Id, x.Name)).OrderBy(x => x.Label, StringComparer.Create(System.Globalization.CultureInfo.GetCultureInfo("tr-TR"), true))]
            : [];
    }

    private async Task LoadDistrictsAsync(int provinceId)
    {
        var items = await FetchAsync(() => _services.Api.GetDistrictsAsync(provinceId));
        // An answer for a province that is no longer selected is dropped.
        if (SelectedProvince?.Value == provinceId) Districts = items;
    }

    private async Task LoadNeighborhoodsAsync(int districtId)
    {
        var items = await FetchAsync(() => _services.Api.GetLocalitiesAsync(districtId));
        // Same stale-answer check as for districts.
        if (SelectedDistrict?.Value == districtId) Neighborhoods = items;
    }

    partial void OnStepChanged(int value)
    {
        // These computed properties raise no notifications of their own, so every one of them is
        // announced whenever Step changes.
        OnPropertyChanged(nameof(IsStep1));
        OnPropertyChanged(nameof(IsStep2));
        OnPropertyChanged(nameof(IsStep3));
        OnPropertyChanged(nameof(Step1Done));
        OnPropertyChanged(nameof(Step2Done));
        UpdateStepUi();
    }

    partial void OnSelectedTaxTypeChanged(Option? value)
    {
        OnPropertyChanged(nameof(TaxIsTckn));
        OnPropertyChanged(nameof(TaxMaxLength));
        OnPropertyChanged(nameof(TaxPlaceholder));
    }

    partial void OnSelectedProvinceChanged(Option? value)
    {
        // During edit loading the loaded children must survive the province assignment.
        if (_loadingLocation)
            return;
        // Clearing SelectedDistrict also triggers OnSelectedDistrictChanged, which clears the
        // neighborhoods as well.
        SelectedDistrict = null;
        SelectedNeighborhood = null;
        Districts = [];
        Neighborhoods = [];
        // Not awaited. If the user picks province A and then B before A's answer arrives,
        // LoadDistrictsAsync sees that SelectedProvince is B and drops A's list.
        if (value?.Value is int id)
            _ = LoadDistrictsAsync(id);
    }

    partial void OnSelectedDistrictChanged(Option? value)
    {
        if (_loadingLocation)
            return;
        SelectedNeighborhood = null;
        Neighborhoods = [];
        if (value?.Value is int id)
            _ = LoadNeighborhoodsAsync(id);
    }

    [RelayCommand]
    private async Task SearchAsync()
    {
        // Cleared before the await so old results disappear while the new search runs.
        SearchResults.Clear();
        var results = await _geocoding.SearchAsync(SearchText);
        foreach (var result in results)
            SearchResults.Add(new GeoResultItem(result.DisplayName, result.Latitude, result.Longitude));
        // HasResults is computed from the collection, so it must be announced by hand.
        OnPropertyChanged(nameof(HasResults));
        if (results.Count == 0)
            Error = "Adres bulunamadı. Aramayı değiştirin ya da haritadan konum seçin.";
        else
            Error = null;
    }

    partial void OnSelectedResultChanged(GeoResultItem? value)
    {
        if (value is null)
            return;
        SetLocation(value.Latitude, value.Longitude);
        // The result's display text becomes the formatted address. Locations set only through
        // SetLocation keep the previous FormattedAddress.
        FormattedAddress = value.Text;
        Error = null;
    }

    partial void OnLatitudeChanged(double value) { OnPropertyChanged(nameof(HasLocation)); OnPropertyChanged(nameof(LocationText)); }
    partial void OnLongitudeChanged(double value) { OnPropertyChanged(nameof(HasLocation)); OnPropertyChanged(nameof(LocationText)); }

    /// <summary>
    /// Sets both coordinates. Each setter raises HasLocation and LocationText through the change
    /// hooks above.
    /// </summary>
    public void SetLocation(double latitude, double longitude)
    {
        Latitude = latitude;
        Longitude = longitude;
    }

    private async Task PrimaryAsync()
    {
        Error = null;
        // Only the current step is checked. Earlier steps were checked when the user advanced past
        // them, and they are checked again each time the user moves forward.
        var message = Validate(Step);
        if (message is not null)
        {
            Error = message;
            return;
        }

        if (Step < 3)
        {
            // Raising Step runs OnStepChanged, which updates the step flags and button texts.
            Step++;
            return;
        }

        await SubmitAsync();
    }

    private string? Validate(int step)
    {
        if (step == 1)
        {
            if (string.IsNullOrWhiteSpace(ContactFirstName)) return "Yetkili adı zorunludur.";
            if (string.IsNullOrWhiteSpace(ContactLastName)) return "Yetkili soyadı zorunludur.";
            // A loose check: the text only needs to contain an '@' and a '.' somewhere.
            if (string.IsNullOrWhiteSpace(ContactEmail) || !ContactEmail.Contains('@') || !ContactEmail.Contains('.'))
                return "Geçerli bir e-posta adresi girin.";
            // NormalizePhone returns null for invalid input. SubmitAsync relies on this check when
            // it applies '!' to the same call.
            if (Validation.TurkishValidators.NormalizePhone(ContactPhone) is null) return "Telefon numarası 0(5xx) xxx xx xx biçiminde olmalıdır.";
            // IBAN create'te zorunlu, edit'te opsiyonel.
            if (IsCreate && string.IsNullOrWhiteSpace(Iban)) return "Mağaza IBAN'ı zorunludur.";
            // Only a value that IsMasked does not accept goes through the Turkish IBAN check.
            if (!string.IsNullOrWhiteSpace(Iban) && !Validation.TurkishValidators.IsMasked(Iban) && !Validation.TurkishValidators.IsValidTurkishIban(Iban))
                return "Geçerli bir Türkiye IBAN'ı girilmelidir.";
            // Parola create'te zorunlu; edit'te boş bırakılırsa değişmez.
            if (IsCreate && string.IsNullOrWhiteSpace(Password)) return "Mağaza paneline giriş için parola zorunludur.";
            // Applies only when creating. In edit mode the password is never sent.
            if (IsCreate && Password.Length < 8) return "Parola en az 8 karakter olmalıdır.";
        }

        if (step == 2)
        {
            if (string.IsNullOrWhiteSpace(BusinessName)) return "İşletme adı zorunludur.";
            // Non-digits are stripped first, so spaces or dashes do not fail the length checks of
            // IsValidTckn and IsValidVkn.
            var digits = Validation.TurkishValidators.DigitsOnly(TaxNumber);
            if (TaxIsTckn ? !Validation.TurkishValidators.IsValidTckn(digits) : !Validation.TurkishValidators.IsValidVkn(digits))
                return TaxIsTckn ? "Geçerli bir T.C. kimlik numarası girilmelidir." : "Geçerli bir vergi kimlik numarası girilmelidir.";
            if (!Activities.Any(x => x.IsSelected)) return "En az bir faaliyet alanı seçin.";
        }

        if (step == 3)
        {
            // Neighborhood is optional. If none is chosen, submit sends an empty string.
            if (SelectedProvince is null) return "İl seçilmelidir.";
            if (SelectedDistrict is null) return "İlçe seçilmelidir.";
            if (string.IsNullOrWhiteSpace(AddressLine)) return "Açık adres zorunludur.";
            if (!HasLocation) return "Haritadan geçerli bir işletme konumu seçmelisiniz.";
        }

        return null;
    }

    private async Task SubmitAsync()
    {
        // Guid.Empty marks a new store. Province and district are known to be non-null here
        // because step 3 validation just passed.
        var request = new RestaurantRequest
        {
            Id = _edit?.Restaurant.Id ?? Guid.Empty,
            BusinessName = BusinessName.Trim(),
            TaxIdentityType = SelectedTaxType?.Value ?? 1,
            TaxIdentityNumber = Validation.TurkishValidators.DigitsOnly(TaxNumber),
            ContactFirstName = ContactFirstName.Trim(),
            ContactLastName = ContactLastName.Trim(),
            ContactEmail = ContactEmail.Trim(),
            ContactPhone = Validation.TurkishValidators.NormalizePhone(ContactPhone)!,
            Iban = string.IsNullOrWhiteSpace(Iban) ? null
                : Validation.TurkishValidators.IsMasked(Iban) ? Iban : Validation.TurkishValidators.NormalizeIban(Iban),
            Password = IsCreate ? Password : null,
            ActivityIds = [.. Activities.Where(x => x.IsSelected && _activityIds.ContainsKey(x.Text)).Select(x => _activityIds[x.Text])],
            Address = new AddressDto
            {
                City = SelectedProvince!.Label,
                District = SelectedDistrict!.Label,
                Neighborhood = SelectedNeighborhood?.Label ?? "",
                AddressLine = AddressLine.Trim(),
                PostalCode = string.IsNullOrWhiteSpace(PostalCode) ? null : PostalCode.Trim(),
                GooglePlaceId = null,
                FormattedAddress = FormattedAddress,
                Latitude = (decimal)Math.Round(Latitude, 7),
                Longitude = (decimal)Math.Round(Longitude, 7)
            }
        };

        // The busy flag covers only the API call and is reset in finally even if the call throws.
        IsBusy = true;
        try
        {
            var saved = IsEdit
                ? await _services.Api.UpdateRestaurantAsync(request)
                : await _services.Api.CreateRestaurantAsync(request);
            if (!saved.IsSuccess)
            {
                // The dialog stays open on step 3 with the server's message, or a generic one if
                // there is none.
                Error = saved.Error ?? "Mağaza kaydedilemedi.";
                return;
            }
            _services.Toasts.Success("Başarılı", saved.Message ?? (IsEdit ? "Mağaza güncellendi." : "Mağaza oluşturuldu ve anında aktif açıldı."));
            // Closes with true only after a successful save and its toast.
            Close(true);
        }
        finally
        {
            IsBusy = false;
        }
    }
}
