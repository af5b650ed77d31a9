/*
 * Tests the profile page over demo services whose file dialogs are answered by PickedFiles. It
 * covers checking, saving and clearing the support phone, and a photo upload and removal that both
 * the page and the shell must reflect.
 */
using Avalonia.Headless.XUnit;
using ObreNia.Desktop.ViewModels.Pages;

namespace ObreNia.Desktop.Tests;

public class ProfileTests
{
    [AvaloniaFact]
    public async Task The_support_phone_is_refused_when_invalid_saved_and_cleared()
    {
        var services = PickedFiles.Services();
        var page = (ProfileViewModel)PageFactory.Create("profile", services);
        await page.ActivateAsync();
        Assert.Equal(("Demo Kurye Firması", "Ahmet Yılmaz"), (page.CompanyName, page.AuthorizedName));

        // This number is two digits shorter than the one saved below, so the save is refused with
        // a toast and no phone is stored.
        page.SupportPhone = "0850 123 45";
        await page.SaveSupportPhoneCommand.ExecuteAsync(null);
        Assert.Equal("Telefon geçersiz", services.Toasts.Items.Last().Title);
        Assert.False(page.HasSavedSupportPhone);

        page.SupportPhone = "0850 123 45 67";
        await page.SaveSupportPhoneCommand.ExecuteAsync(null);
        // The stored form drops the leading 0 and the spaces and adds +90, so 0850 123 45 67
        // becomes +908501234567.
        Assert.Equal("+908501234567", page.SavedSupportPhone);

        page.SupportPhone = "";
        await page.SaveSupportPhoneCommand.ExecuteAsync(null);
        Assert.False(page.HasSavedSupportPhone);
    }

    [AvaloniaFact]
    public async Task An_uploaded_photo_reaches_the_avatar_and_is_removed()
    {
        using var shell = Demo.Shell();
        PickedFiles.Attach(shell.Services);
        shell.OpenProfileCommand.Execute(null);
        var page = Assert.IsType<ProfileViewModel>(shell.CurrentPage);

        PickedFiles.Next = ("logo.png", PickedFiles.Png);
        await page.UploadPhotoCommand.ExecuteAsync(null);
        Assert.True(page.HasPhoto);
        Assert.True(shell.HasPhoto);

        // Removal waits on a confirm dialog, so its task is awaited only after RunAsync has run
        // that dialog's primary command.
        var removing = page.RemovePhotoCommand.ExecuteAsync(null);
        await PickedFiles.RunAsync(shell.Services.Dialogs.Current!.PrimaryCommand!);
        await removing;
        Assert.True(page.HasNoPhoto);
        Assert.True(shell.HasNoPhoto);
    }
}
