/*
 * Shows one announcement read-only: its title, or "Duyuru" when the title is blank, its body, and
 * its picture if it has one. A single button closes the dialog with true. When the DTO says there
 * is an image, it is downloaded in the background and decoded into a Bitmap, and OnImageChanged
 * updates HasImage so the view can show it.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>
/// Bir duyurunun tam metni (ve ekliyse fotoğrafı).
/// </summary>
public sealed partial class AnnouncementDialogViewModel : DialogViewModel
{
    public AnnouncementDialogViewModel(AnnouncementDto announcement, AppServices services)
    {
        Title = string.IsNullOrWhiteSpace(announcement.Title) ? "Duyuru" : announcement.Title;
        Body = announcement.Body;
        PrimaryText = "Anladım";
        SecondaryText = null;
        PrimaryCommand = new RelayCommand(() => Close(true));
        // Services are passed straight to the loader instead of being stored, since nothing else
        // here uses them.
        if (announcement.HasImage) _ = LoadImageAsync(announcement.Id, services);
    }

    public override double DialogWidth => 560;

    public string Body { get; }

    [ObservableProperty] private IImage? _image;

    public bool HasImage => Image != null;
    partial void OnImageChanged(IImage? value) => OnPropertyChanged(nameof(HasImage));

    private async Task LoadImageAsync(Guid id, AppServices services)
    {
        var outcome = await services.Api.DownloadImageAsync(id);
        // A failed download leaves Image null, so the dialog shows only text and no error.
        if (!outcome.IsSuccess) return;
        try
        {
            using var stream = new System.IO.MemoryStream(outcome.Value!.Bytes);
            Image = new Bitmap(stream);
        }
        catch (ArgumentException)
        {
            // Çözülemeyen görsel yok sayılır.
        }
    }
}
