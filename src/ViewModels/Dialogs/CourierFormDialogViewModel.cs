/*
 * Drives a three-step wizard dialog that creates a new courier or edits an existing one and
 * submits the result to the API. The constructor builds the option lists, prefills fields from an
 * optional detail record and wires the primary and back buttons. Each primary press validates only
 * the current step, then either advances the step or, on step 3, builds a form from every field
 * plus any picked files and calls create or update. Changing the step re-raises the derived step
 * flags and rebuilds the button captions and back command.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.Validation;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels.Dialogs;

public sealed partial class CourierFormDialogViewModel : DialogViewModel
{
    /// <summary>
    /// Byte limits handed to the file picker; images may be up to 5,000,000 bytes and the
    /// criminal-record PDF up to 10,000,000.
    /// </summary>
    private const long MaxImageBytes = 5_000_000;
    private const long MaxPdfBytes = 10_000_000;

    private readonly AppServices _services;
    /// <summary>
    /// Null in create mode; when set it selects update over create and supplies the
    /// existing-document flags.
    /// </summary>
    private readonly CourierDetailDto? _detail;

    /// <summary>
    /// Hold files chosen in this session; each stays null unless picked, and that null goes into
    /// the submitted form as-is.
    /// </summary>
    private UploadFile? _photo;
    private UploadFile? _licenseFront;
    private UploadFile? _licenseBack;
    private UploadFile? _criminalRecord;

    public override double DialogWidth => 640;
    public bool IsEdit { get; }
    public ObservableCollection<SelectableText> LicenseClasses { get; } = new();
    public List<Option> BloodOptions { get; }
    public List<Option> VehicleOptions { get; }

    public CourierFormDialogViewModel(AppServices services, CourierDetailDto? detail = null)
    {
        _services = services;
        _detail = detail;
        IsEdit = detail != null;
        Title = IsEdit ? "Kuryeyi Düzenle" : "Yeni Kurye";
        Subtitle = "Ad, soyad, telefon ve kan grubu zorunludur; diğer bilgileri sonra da tamamlayabilirsiniz. Kuryenin mobil panel hesabı telefon doğrulamasıyla açılır.";

        BloodOptions = TurkishLabels.BloodGroups.Select(x => new Option(x.Value, x.Name)).ToList();
        // Edit mode offers no unselected vehicle entry, so an edited courier always has a concrete
        // vehicle option selected.
        VehicleOptions = IsEdit
            ? [new Option(1, "Motosiklet"), new Option(2, "Araba")]
            : [new Option(null, "Seçilmedi (motor kurye varsayılır)"), new Option(1, "Motosiklet"), new Option(2, "Araba")];
        foreach (var cls in TurkishLabels.LicenseClasses)
            LicenseClasses.Add(new SelectableText(cls));
        // Default selection, which Load may overwrite; in create mode this is the unselected
        // entry.
        SelectedVehicle = VehicleOptions[0];
        // Prefill runs before the commands are wired and before UpdateStepUi, while Step is still
        // 1.
        if (detail != null) Load(detail);

        PrimaryCommand = new AsyncRelayCommand(PrimaryAsync);
        UpdateStepUi();
    }

    private void Load(CourierDetailDto detail)
    {
        var courier = detail.Courier;
        FirstName = courier.FirstName;
        LastName = courier.LastName;
        Email = courier.Email ?? "";
        Phone = Format.Phone(courier.Phone);
        SelectedBlood = BloodOptions.FirstOrDefault(x => x.Value == courier.BloodGroup);
        // If the stored vehicle type matches no option, for example a null type in edit mode, the
        // first option (motorcycle) is selected instead.
        SelectedVehicle = VehicleOptions.FirstOrDefault(x => x.Value == courier.VehicleType) ?? VehicleOptions[0];
        // The masked identity number and IBAN are shown as they come; Validate and SubmitAsync
        // recognise masked text and skip or pass it through.
        Tckn = detail.MaskedTckn ?? "";
        Iban = detail.Iban ?? "";
        ExperienceText = courier.ExperienceYears?.ToString() ?? "";
        LicenseNumber = courier.DriverLicenseNumber ?? "";
        // The stored date becomes a DateTime at midnight for the date picker.
        LicenseExpires = courier.DriverLicenseExpiresOn?.ToDateTime(TimeOnly.MinValue);
        // Classes are stored comma-separated; "a, B" splits to "a" and "B", and the
        // case-insensitive compare then ticks the "A" and "B" entries.
        var selected = (courier.DriverLicenseClasses ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        foreach (var cls in LicenseClasses)
            cls.IsSelected = selected.Contains(cls.Text, StringComparer.OrdinalIgnoreCase);
    }

    // ---- wizard state -------------------------------------------------------
    [ObservableProperty] private int _step = 1;
    public bool IsStep1 => Step == 1;
    public bool IsStep2 => Step == 2;
    public bool IsStep3 => Step == 3;
    public bool Step1Done => Step > 1;
    public bool Step2Done => Step > 2;

    /// <summary>
    /// Generated hook for Step; the flags above are computed from Step and raise no change events
    /// of their own, so they are raised here by name.
    /// </summary>
    partial void OnStepChanged(int value)
    {
        foreach (var name in new[] { "IsStep1", "IsStep2", "IsStep3", "Step1Done", "Step2Done" })
            OnPropertyChanged(name);
        UpdateStepUi();
    }

    [ObservableProperty] private string _firstName = "";
    [ObservableProperty] private string _lastName = "";
    [ObservableProperty] private string _email = "";
    [ObservableProperty] private string _phone = "";
    [ObservableProperty] private Option? _selectedBlood;
    [ObservableProperty] private Option? _selectedVehicle;
    [ObservableProperty] private string _tckn = "";
    [ObservableProperty] private string _iban = "";
    [ObservableProperty] private string _experienceText = "";
    [ObservableProperty] private string _licenseNumber = "";
    [ObservableProperty] private DateTime? _licenseExpires;
    [ObservableProperty] private string _photoName = "";
    [ObservableProperty] private string _licenseFrontName = "";
    [ObservableProperty] private string _licenseBackName = "";
    [ObservableProperty] private string _criminalRecordName = "";

    public bool HasExistingPhoto => _detail?.Courier.HasPhoto == true;
    public bool HasExistingFront => _detail?.Courier.HasLicenseFront == true;
    public bool HasExistingBack => _detail?.Courier.HasLicenseBack == true;
    public bool HasExistingCriminal => _detail?.Courier.HasCriminalRecord == true;
    public string MaskedHint => IsEdit ? "Kayıtlı bilgi maskeli görüntülenir; değiştirmek için tam değeri yazın." : "";

    /// <summary>
    /// Rebuilds captions and the back command after each step change. On step 1 the override is
    /// null, leaving the secondary button to the base dialog's own handling; on later steps it
    /// clears the error and moves back one step without validating.
    /// </summary>
    private void UpdateStepUi()
    {
        PrimaryText = Step < 3 ? "Devam" : (IsEdit ? "Değişiklikleri Kaydet" : "Kuryeyi Oluştur");
        SecondaryText = Step > 1 ? "Geri" : "Vazgeç";
        SecondaryOverride = Step > 1
            ? new RelayCommand(() =>
            {
                Error = null;
                Step--;
            })
            : null;
    }

    [RelayCommand]
    private Task PickPhotoAsync() => PickAsync("Kurye fotoğrafı", MaxImageBytes, f => { _photo = f; PhotoName = f.FileName; },
        "jpg", "jpeg", "png", "webp");

    [RelayCommand]
    private Task PickLicenseFrontAsync() => PickAsync("Ehliyet ön yüzü", MaxImageBytes, f => { _licenseFront = f; LicenseFrontName = f.FileName; },
        "jpg", "jpeg", "png", "webp");

    [RelayCommand]
    private Task PickLicenseBackAsync() => PickAsync("Ehliyet arka yüzü", MaxImageBytes, f => { _licenseBack = f; LicenseBackName = f.FileName; },
        "jpg", "jpeg", "png", "webp");

    [RelayCommand]
    private Task PickCriminalRecordAsync() => PickAsync("Adli sicil kaydı", MaxPdfBytes, f => { _criminalRecord = f; CriminalRecordName = f.FileName; },
        "pdf");

    /// <summary>
    /// The picker returns a file, an error, or neither; with neither, as when nothing is chosen,
    /// both the error and the previously chosen file stay as they were.
    /// </summary>
    private async Task PickAsync(string title, long maxBytes, Action<UploadFile> accept, params string[] extensions)
    {
        var (file, error) = await _services.Files.PickAsync($"{title} seçin", maxBytes, extensions);
        if (error != null) Error = error;
        else if (file != null)
        {
            Error = null;
            accept(file);
        }
    }

    // ---- navigation ---------------------------------------------------------
    private async Task PrimaryAsync()
    {
        Error = null;
        // Only the current step is checked; earlier steps were checked when the user left them,
        // and returning to one means passing its check again to move forward.
        var validation = Validate(Step);
        if (validation != null)
        {
            Error = validation;
            return;
        }
        if (Step < 3)
        {
            Step++;
            return;
        }
        await SubmitAsync();
    }

    /// <summary>
    /// Returns the first failing message in field order, or null; step 3 has no checks.
    /// </summary>
    private string? Validate(int step)
    {
        if (step == 1)
        {
            if (string.IsNullOrWhiteSpace(FirstName)) return "Ad zorunludur.";
            if (string.IsNullOrWhiteSpace(LastName)) return "Soyad zorunludur.";
            if (TurkishValidators.NormalizePhone(Phone) == null) return "Telefon numarası 0(5xx) xxx xx xx biçiminde olmalıdır.";
            if (SelectedBlood?.Value == null) return "Kan grubu zorunludur.";
            // Email is optional; a filled value needs an "@" and a "." anywhere, so "a@b" is
            // rejected while "a.b@c" passes.
            if (!string.IsNullOrWhiteSpace(Email) && (!Email.Contains('@') || !Email.Contains('.'))) return "Geçerli bir e-posta adresi girin.";
        }
        if (step == 2)
        {
            // Masked values loaded in edit mode are left unchecked so unchanged records can be
            // saved.
            if (!string.IsNullOrWhiteSpace(Tckn) && !TurkishValidators.IsMasked(Tckn))
            {
                var digits = TurkishValidators.DigitsOnly(Tckn);
                if (digits.Length != 11) return "T.C. kimlik numarası 11 haneli olmalıdır.";
                if (!TurkishValidators.IsValidTckn(digits)) return "Geçerli bir T.C. kimlik numarası girilmelidir.";
            }
            if (!string.IsNullOrWhiteSpace(Iban) && !TurkishValidators.IsMasked(Iban) && !TurkishValidators.IsValidTurkishIban(Iban))
                return "Geçerli bir Türkiye IBAN'ı girilmelidir.";
            // Optional; "-1", "61" or "abc" fail, while "0" through "60" pass.
            if (!string.IsNullOrWhiteSpace(ExperienceText) && (!int.TryParse(ExperienceText, out var years) || years is < 0 or > 60))
                return "Deneyim 0 ile 60 yıl arasında olmalıdır.";
            // The expiry must fall strictly after today's Istanbul date; a date equal to today is
            // rejected.
            if (LicenseExpires is { } expires && DateOnly.FromDateTime(expires) <= Clock.IstanbulToday)
                return "Ehliyet son geçerlilik tarihi gelecekte olmalıdır.";
        }
        return null;
    }

    private async Task SubmitAsync()
    {
        // Text is trimmed and blank optional fields become null. Masked identity number and IBAN
        // are sent unchanged, while typed ones are reduced to digits or normalised.
        // ExperienceYears is null when the text is empty.
        var form = new CourierForm
        {
            FirstName = FirstName.Trim(),
            LastName = LastName.Trim(),
            Email = string.IsNullOrWhiteSpace(Email) ? null : Email.Trim(),
            Phone = TurkishValidators.NormalizePhone(Phone),
            VehicleType = SelectedVehicle?.Value,
            BloodGroup = SelectedBlood?.Value,
            Tckn = string.IsNullOrWhiteSpace(Tckn) ? null
                : TurkishValidators.IsMasked(Tckn) ? Tckn : TurkishValidators.DigitsOnly(Tckn),
            Iban = string.IsNullOrWhiteSpace(Iban) ? null
                : TurkishValidators.IsMasked(Iban) ? Iban : TurkishValidators.NormalizeIban(Iban),
            ExperienceYears = int.TryParse(ExperienceText, out var years) ? years : null,
            DriverLicenseNumber = string.IsNullOrWhiteSpace(LicenseNumber) ? null : LicenseNumber.Trim(),
            DriverLicenseClasses = LicenseClasses.Where(x => x.IsSelected).Select(x => x.Text).ToList(),
            DriverLicenseExpiresOn = LicenseExpires is { } e ? DateOnly.FromDateTime(e) : null,
            Photo = _photo,
            DriverLicenseFront = _licenseFront,
            DriverLicenseBack = _licenseBack,
            CriminalRecord = _criminalRecord
        };

        // Set before the call and reset in finally, so it clears even when the API call throws.
        IsBusy = true;
        try
        {
            var outcome = _detail == null
                ? await _services.Api.CreateCourierAsync(form)
                : await _services.Api.UpdateCourierAsync(_detail.Courier.Id, form);
            // On failure the dialog stays open on step 3 with the API error or a generic message.
            if (!outcome.IsSuccess)
            {
                Error = outcome.Error ?? "Kurye kaydedilemedi.";
                return;
            }
            _services.Toasts.Success("Başarılı", outcome.Message ?? (IsEdit ? "Kurye güncellendi." : "Kurye kaydedildi. Mobil uygulama girişine hazır."));
            // The change event goes out before Close(true), so listeners are notified while the
            // dialog is still open.
            _services.Events.RaiseCouriersChanged();
            Close(true);
        }
        finally
        {
            IsBusy = false;
        }
    }
}
