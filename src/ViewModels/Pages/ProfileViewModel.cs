/*
 * Company profile page. Activation fetches the company record, fills the name, the authorized
 * person and the support phone, then loads the photo. Three commands save the support phone,
 * upload a photo and remove it. Each command sets IsBusy around its API call and clears it in
 * finally. Assigning Photo disposes the previous image through OnPhotoChanged.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels.Pages;

public sealed partial class ProfileViewModel : PageViewModel
{
    /// <summary>
    /// Passed to the file picker as the maximum photo size in bytes.
    /// </summary>
    private const long MaxPhotoBytes = 5_000_000;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Initials))]
    private string _companyName = "";

    [ObservableProperty]
    private string _authorizedName = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPhoto), nameof(HasNoPhoto))]
    private IImage? _photo;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string _supportPhone = "";

    /// <summary>
    /// The last value confirmed by the server; null means no number is set. SupportPhone is the
    /// editable, formatted text.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSavedSupportPhone), nameof(SavedSupportPhoneText))]
    private string? _savedSupportPhone;

    public ProfileViewModel(AppServices services) : base(services)
    {
    }

    public override string Title => "Profilim";

    public override string Description => "Firma fotoğrafınızı yönetin ve kimlik bilgilerinizi görün.";

    public bool HasSavedSupportPhone => !string.IsNullOrEmpty(SavedSupportPhone);

    public string SavedSupportPhoneText => HasSavedSupportPhone
        ? "Mobil uygulamada görünen numara: " + Format.Phone(SavedSupportPhone)
        : "Canlı destek numarası tanımlı değil; mobil uygulamada Canlı Destek alanı gösterilmez.";

    public bool HasPhoto => Photo is not null;

    public bool HasNoPhoto => Photo is null;

    public string Initials => CourierItemViewModel.MakeInitials(CompanyName);

    /// <summary>
    /// The lambda returns the API error on failure and null on success, and LoadAsync receives that
    /// value.
    /// </summary>
    public override Task ActivateAsync() => LoadAsync(async () =>
    {
        var company = await Services.Api.GetCompanyAsync();
        if (!company.IsSuccess)
            return company.Error;

        var dto = company.Value!;
        CompanyName = dto.Name;
        // A whitespace-only number is treated as absent, so HasSavedSupportPhone is false.
        SavedSupportPhone = string.IsNullOrWhiteSpace(dto.SupportPhone) ? null : dto.SupportPhone;
        SupportPhone = SavedSupportPhone is null ? "" : Format.Phone(SavedSupportPhone);
        var fullName = (dto.AuthorizedFirstName + " " + dto.AuthorizedLastName).Trim();
        // Falls back to the session display name when both name parts are empty.
        AuthorizedName = fullName.Length > 0 ? fullName : Services.Session.DisplayName;
        await LoadPhotoAsync();
        return null;
    });

    /// <summary>A replaced or removed photo gives back its image memory.</summary>
    partial void OnPhotoChanged(IImage? oldValue, IImage? newValue) => (oldValue as IDisposable)?.Dispose();

    private async Task LoadPhotoAsync()
    {
        var result = await Services.Api.GetPhotoAsync();
        // A failed, missing or empty response clears Photo, which also disposes the old image.
        if (!result.IsSuccess || result.Value is null || result.Value.Length == 0)
        {
            Photo = null;
            return;
        }

        using var stream = new MemoryStream(result.Value);
        try
        {
            // Bytes that cannot be decoded raise ArgumentException, which is caught so the page
            // shows initials instead of failing.
            Photo = new Bitmap(stream);
        }
        catch (ArgumentException)
        {
            Photo = null;
        }
    }

    [RelayCommand]
    private async Task SaveSupportPhoneAsync()
    {
        // Only digits are kept, so "0(532) 123 45 67" becomes "05321234567". An empty result means
        // the number is being cleared and skips validation.
        var digits = new string(SupportPhone.Where(char.IsDigit).ToArray());
        if (digits.Length > 0 && !IsValidSupportPhone(digits))
        {
            Services.Toasts.Error("Telefon geçersiz", "Geçerli bir telefon numarası girin (örn. 0850 123 45 67 veya 0(532) 123 45 67).");
            return;
        }

        IsBusy = true;
        try
        {
            // Null is sent to remove the number on the server.
            var result = await Services.Api.SetSupportPhoneAsync(digits.Length == 0 ? null : digits);
            if (!Check(result)) return;
            SavedSupportPhone = result.Value;
            // The server's returned value is reformatted rather than keeping the user's own input.
            SupportPhone = SavedSupportPhone is null ? "" : Format.Phone(SavedSupportPhone);
            Services.Toasts.Success("Başarılı", result.Message ?? "Canlı destek numarası kaydedildi.");
        }
        finally
        {
            IsBusy = false;
        }
    }

    private static bool IsValidSupportPhone(string digits)
    {
        // Strips a 90 country code or a leading 0, then requires ten digits not starting with 0.
        // "905321234567" and "05321234567" both reduce to "5321234567", which is valid.
        // "0123456789" fails.
        if (digits.StartsWith("90") && digits.Length == 12)
            digits = digits[2..];
        else if (digits.StartsWith('0') && digits.Length == 11)
            digits = digits[1..];
        return digits.Length == 10 && digits[0] is not '0';
    }

    [RelayCommand]
    private async Task UploadPhotoAsync()
    {
        var (file, error) = await Services.Files.PickAsync("Firma fotoğrafı seçin", MaxPhotoBytes, new[] { "jpg", "jpeg", "png", "webp" });
        if (error is not null)
        {
            Services.Toasts.Error("Fotoğraf yüklenemedi", error);
            return;
        }
        // No file and no error means nothing was chosen, so the method returns without a message.
        if (file is null)
            return;

        IsBusy = true;
        try
        {
            var result = await Services.Api.UploadPhotoAsync(file);
            if (!Check(result)) return;
            Services.Toasts.Success("Başarılı", result.Message ?? "Firma fotoğrafı güncellendi.");
            // The photo is reloaded from the server instead of decoding the local file. The event
            // then tells other listeners the photo changed.
            await LoadPhotoAsync();
            Services.Events.RaisePhotoChanged();
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task RemovePhotoAsync()
    {
        if (!await Services.Dialogs.ConfirmAsync("Fotoğraf kaldırılsın mı?", "Firma fotoğrafınız kaldırılacak.", "Evet, kaldır", "Vazgeç", true))
            return;

        IsBusy = true;
        try
        {
            var result = await Services.Api.RemovePhotoAsync();
            if (!Check(result)) return;
            Services.Toasts.Success("Başarılı", result.Message ?? "Firma fotoğrafı kaldırıldı.");
            // Clearing Photo also disposes the previous bitmap.
            Photo = null;
            Services.Events.RaisePhotoChanged();
        }
        finally
        {
            IsBusy = false;
        }
    }
}
