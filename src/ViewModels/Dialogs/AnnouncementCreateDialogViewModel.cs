/*
 * Lets the user write an announcement with a title, a body, at most one optional picture, and an
 * audience of either all couriers or hand-picked ones. The constructor points the primary command
 * at SubmitAsync and starts loading active couriers without awaiting them. PickImage and
 * RemoveImage keep the chosen file in _image and raise HasImage/NoImage themselves. SubmitAsync
 * trims and checks the inputs, sends everything in one API call, and closes the dialog with true
 * only when that call succeeds.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>
/// Yönetmenin duyuru bestelediği diyalog. Başlık + metin zorunlu;
/// opsiyonel tek bir fotoğraf iliştirilebilir (en fazla 5 MB,
/// jpg/jpeg/png/webp).
/// Hedef kitle: "Tüm kuryelerimi seç" ya da tek tek seçilmiş kuryeler.
/// </summary>
public sealed partial class AnnouncementCreateDialogViewModel : DialogViewModel
{
    /// <summary>
    /// Decimal bytes, not 5 MiB; the file picker gets it as the size limit.
    /// </summary>
    private const long MaxImageBytes = 5_000_000L;

    private readonly AppServices _services;

    [ObservableProperty] private string _announcementTitle = "";
    [ObservableProperty] private string _body = "";
    [ObservableProperty] private bool _allCouriers = true;
    [ObservableProperty] private string? _imageName;

    /// <summary>Aktif kuryelerin, "tek tek seç" durumunda kullanılan
    /// çok seçenekli listesi.</summary>
    public ObservableCollection<SelectableCourier> Couriers { get; } = new();

    private UploadFile? _image;

    public AnnouncementCreateDialogViewModel(AppServices services)
    {
        _services = services;
        Title = "Duyuru Gönder";
        Subtitle = "Kuryelerinize başlık, metin ve opsiyonel fotoğrafla duyuru gönderin.";
        PrimaryText = "Gönder";
        PrimaryCommand = new AsyncRelayCommand(SubmitAsync);
        // The task is not awaited, so the list fills after the constructor returns; a failed load
        // only sets Error.
        _ = LoadCouriersAsync();
    }

    public override double DialogWidth => 580;

    /// <summary>
    /// Not an observable property itself, so OnAllCouriersChanged raises its change notification.
    /// </summary>
    public bool SelectedCouriers => !AllCouriers;

    /// <summary>"Tüm kuryelerimi seç" işaretlendiğinde tek tek yapılmış
    /// seçimler temizlenir.</summary>
    partial void OnAllCouriersChanged(bool value)
    {
        OnPropertyChanged(nameof(SelectedCouriers));
        if (value)
        {
            // Turning "all couriers" on wipes individual ticks, so the selected list built in
            // SubmitAsync starts empty in that mode.
            foreach (var courier in Couriers) courier.IsSelected = false;
        }
    }

    /// <summary>Yalnızca aktif durumdaki kuryeler listeye alınır.</summary>
    private async Task LoadCouriersAsync()
    {
        var outcome = await _services.Api.ListCouriersAsync();
        if (!outcome.IsSuccess)
        {
            Error = outcome.Error;
            return;
        }
        // Only active couriers are listed, matching the filter in the assign dialog.
        foreach (var courier in outcome.Value!.Where(c => c.Status == (int)CourierStatus.Active))
            Couriers.Add(new SelectableCourier(courier.Id, courier.FullName));
    }

    /// <summary>
    /// Both flags read a plain field, so every change to _image must raise notifications for both,
    /// as PickImage and RemoveImage do.
    /// </summary>
    public bool HasImage => _image != null;
    public bool NoImage => _image == null;

    [RelayCommand]
    private async Task PickImageAsync()
    {
        var (file, pickError) = await _services.Files.PickAsync(
            "Duyuru fotoğrafı seçin",
            MaxImageBytes,
            new[] { "jpg", "jpeg", "png", "webp" });
        if (pickError != null)
        {
            Error = pickError;
            return;
        }
        // No file and no error means the picker was cancelled; the image attached earlier stays.
        if (file == null) return;

        // Clears an earlier picking or validation error now that a valid file is attached.
        Error = null;
        _image = file;
        ImageName = file.FileName;
        OnPropertyChanged(nameof(HasImage));
        OnPropertyChanged(nameof(NoImage));
    }

    [RelayCommand]
    private void RemoveImage()
    {
        _image = null;
        ImageName = null;
        OnPropertyChanged(nameof(HasImage));
        OnPropertyChanged(nameof(NoImage));
    }

    private async Task SubmitAsync()
    {
        Error = null;
        string title = AnnouncementTitle.Trim();
        string body = Body.Trim();
        // Collected before validation and passed to the API whatever AllCouriers is.
        var selected = Couriers.Where(c => c.IsSelected).Select(c => c.Id).ToList();

        if (title.Length == 0) { Error = "Duyuru başlığı zorunludur."; return; }
        // Limits apply to trimmed text, so 203 characters with three surrounding spaces still pass
        // as 200.
        if (title.Length > 200) { Error = "Duyuru başlığı en fazla 200 karakter olabilir."; return; }
        if (body.Length == 0) { Error = "Duyuru metni zorunludur."; return; }
        if (body.Length > 4000) { Error = "Duyuru metni en fazla 4000 karakter olabilir."; return; }
        // An empty selection is an error only in hand-picked mode.
        if (!AllCouriers && selected.Count == 0)
        {
            Error = "Duyuruyu göndermek için en az bir kurye seçin ya da tüm kuryelerimi seçin.";
            return;
        }

        IsBusy = true;
        try
        {
            var outcome = await _services.Api.CreateAnnouncementAsync(
                title, body, AllCouriers, selected, _image);
            if (!outcome.IsSuccess)
            {
                // Falls back to a generic message when the API gives no error text.
                Error = outcome.Error ?? "Duyuru gönderilemedi.";
                return;
            }
            _services.Toasts.Success("Başarılı", outcome.Message ?? "Duyuru gönderildi.");
            Close(true);
        }
        finally
        {
            // Validation failures return before IsBusy is set; once the call starts, this resets
            // it on success, failure or exception.
            IsBusy = false;
        }
    }
}
