using ObreNia.Desktop.Services.UI;
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.Tests;

public class DialogServiceTests
{
    [Fact]
    public async Task ShowAsync_returns_the_result_the_dialog_closes_with()
    {
        var dialogs = new DialogService();
        var dialog = new MessageDialogViewModel("Başlık", "Metin");

        var shown = dialogs.ShowAsync<bool?>(dialog);
        Assert.Same(dialog, dialogs.Current);
        dialog.PrimaryCommand!.Execute(null);

        Assert.True(await shown);
        Assert.Null(dialogs.Current);
        Assert.False(dialogs.IsOpen);
    }

    [Fact]
    public async Task Confirm_stacks_over_an_open_dialog_and_hands_it_back()
    {
        var dialogs = new DialogService();
        var outer = new MessageDialogViewModel("Dış", "Metin");
        var outerShown = dialogs.ShowAsync(outer);

        var confirm = dialogs.ConfirmAsync("Emin misiniz?", "Silinsin mi?", "Sil", destructive: true);
        var top = Assert.IsType<ConfirmDialogViewModel>(dialogs.Current);
        Assert.True(top.PrimaryIsDanger);
        top.CancelCommand.Execute(null);

        Assert.False(await confirm);
        Assert.Same(outer, dialogs.Current);
        outer.CancelCommand.Execute(null);
        Assert.Null(await outerShown);
        Assert.False(dialogs.HasDialog);
    }
}
