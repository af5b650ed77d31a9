/*
 * Lists the company's announcements in a searchable table and opens a create dialog. Load errors
 * come back through the base page's LoadAsync helper, and a successful create triggers a full
 * reload.
 */
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.ViewModels.Dialogs;

namespace ObreNia.Desktop.ViewModels.Pages;

public sealed partial class AnnouncementsViewModel : PageViewModel
{
    public AnnouncementsViewModel(AppServices services) : base(services) =>
        Table = new TableViewModel<AnnouncementRowViewModel>(r => r.SearchText, 10);

    public override string Title => "Duyurular";
    public override string Description => "Firmanıza bağlı kuryelere başlık, metin ve opsiyonel fotoğrafla duyuru gönderin";

    public TableViewModel<AnnouncementRowViewModel> Table { get; }

    /// <summary>
    /// The lambda returns the API error text on failure, which leaves the table untouched, or null
    /// after replacing every row with the fresh list.
    /// </summary>
    public override Task ActivateAsync() => LoadAsync(async () =>
    {
        var r = await Services.Api.ListAnnouncementsAsync();
        if (!r.IsSuccess) return r.Error;
        Table.SetItems(r.Value.Items.Select(x => new AnnouncementRowViewModel(x)));
        return null;
    });

    [RelayCommand]
    private async Task NewAnnouncementAsync()
    {
        // The dialog result is a nullable bool, so the list reloads only on an explicit true;
        // false or null (cancelled) skips the extra API call.
        if (await Services.Dialogs.ShowAsync<bool?>(new AnnouncementCreateDialogViewModel(Services)) == true)
            await ActivateAsync();
    }
}
