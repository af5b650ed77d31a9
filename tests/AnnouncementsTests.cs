/*
 * Drives the announcements page and its create dialog under the headless Avalonia runner. The
 * first test sends one announcement to every courier, then one to two chosen couriers with an
 * image, and checks the target text and image flag on the new rows. The second test checks the
 * dialog's image handling on its own: a file of the wrong type is refused, and a picked image can
 * be removed.
 */
using Avalonia.Headless.XUnit;
using ObreNia.Desktop.ViewModels.Dialogs;
using ObreNia.Desktop.ViewModels.Pages;

namespace ObreNia.Desktop.Tests;

public class AnnouncementsTests
{
    [AvaloniaFact]
    public async Task Announcements_go_to_all_couriers_or_to_two_chosen_with_an_image()
    {
        var services = PickedFiles.Services();
        var page = (AnnouncementsViewModel)PageFactory.Create("announcements", services);
        await page.ActivateAsync();
        // The page starts with exactly one row. After two sends the newest row is at index 0 and
        // the first one sent is at index 1.
        Assert.Single(page.Table.Rows);

        // The command is started but not awaited. It stays pending while its dialog is open, so
        // the test fills and submits that dialog through Dialogs.Current and awaits the command
        // only afterwards.
        var sending = page.NewAnnouncementCommand.ExecuteAsync(null);
        var dialog = Assert.IsType<AnnouncementCreateDialogViewModel>(services.Dialogs.Current);
        dialog.Body = "Yarın yağmur bekleniyor.";
        // A body without a title is refused and the dialog stays open with the required-title
        // error. The second submit, after the title is set, lets the command finish.
        await PickedFiles.RunAsync(dialog.PrimaryCommand!);
        Assert.Equal("Duyuru başlığı zorunludur.", dialog.Error);
        dialog.AnnouncementTitle = "Hava durumu";
        await PickedFiles.RunAsync(dialog.PrimaryCommand!);
        await sending;

        sending = page.NewAnnouncementCommand.ExecuteAsync(null);
        dialog = Assert.IsType<AnnouncementCreateDialogViewModel>(services.Dialogs.Current);
        dialog.AnnouncementTitle = "Yeni bölge";
        dialog.Body = "Görükle bölgesi açıldı.";
        // With AllCouriers off, the ticked couriers decide the target, so the row later reads as
        // two couriers.
        dialog.AllCouriers = false;
        dialog.Couriers[0].IsSelected = dialog.Couriers[1].IsSelected = true;
        PickedFiles.Next = ("bolge.png", PickedFiles.Png);
        await dialog.PickImageCommand.ExecuteAsync(null);
        Assert.Equal("bolge.png", dialog.ImageName);
        await PickedFiles.RunAsync(dialog.PrimaryCommand!);
        await sending;

        var newest = page.Table.Rows[0];
        Assert.Equal(("Yeni bölge", "2 kurye", true), (newest.Title, newest.Target, newest.HasImage));
        Assert.Equal("Tüm kuryeler", page.Table.Rows[1].Target);
    }

    [AvaloniaFact]
    public async Task A_wrong_image_type_is_refused_and_a_picked_image_is_removed()
    {
        var dialog = new AnnouncementCreateDialogViewModel(PickedFiles.Services());
        // A one-byte file with a .txt name is refused with the unsupported-type error rather than
        // being taken as the image.
        PickedFiles.Next = ("notlar.txt", [1]);
        await dialog.PickImageCommand.ExecuteAsync(null);
        Assert.Equal("Dosya türü desteklenmiyor.", dialog.Error);

        PickedFiles.Next = ("bolge.png", PickedFiles.Png);
        await dialog.PickImageCommand.ExecuteAsync(null);
        dialog.RemoveImageCommand.Execute(null);
        Assert.True(dialog.NoImage);
        Assert.Null(dialog.ImageName);
    }
}
