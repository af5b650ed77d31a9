using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Headless.XUnit;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.ViewModels;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.ViewModels.Dialogs;
using ObreNia.Desktop.ViewModels.Pages;

namespace ObreNia.Desktop.Tests;

public class WalletTests
{
    private static async Task<(AppServices Services, WalletViewModel Page)> OpenAsync()
    {
        var services = new AppServices
        {
            Api = new DemoPanelApi(1248.50m),
            Session = new LoginSession(Guid.NewGuid(), "Demo Kurye Firması", "CourierCompany", Guid.NewGuid()),
        };
        var page = Assert.IsType<WalletViewModel>(PageFactory.Create("wallet", services));
        await page.ActivateAsync();
        return (services, page);
    }

    private static Task Primary(DialogViewModel dialog) => ((IAsyncRelayCommand)dialog.PrimaryCommand!).ExecuteAsync(null);

    private static TopUpRowViewModel Row(WalletViewModel page, string reference) =>
        page.Table.All.Single(r => r.Reference == reference);

    [Fact]
    public async Task Wallet_shows_balance_bank_and_pages_the_history()
    {
        var (_, page) = await OpenAsync();

        Assert.Equal("1.248,50", page.BalanceText);
        Assert.Equal("KC-J9K0L1M2", page.Highlight!.ReferenceCode);
        Assert.Equal("Ziraat Bankası", page.HighlightBank!.BankName);
        Assert.Equal(12, page.Table.TotalCount);
        Assert.True(page.Table.ShowPager);
        page.Table.NextPageCommand.Execute(null);
        Assert.Equal(2, page.Table.Rows.Count);
    }

    [AvaloniaFact]
    public async Task Start_top_up_with_a_package_and_with_a_custom_amount_adds_it_to_the_history()
    {
        var (services, page) = await OpenAsync();

        var started = page.StartCommand.ExecuteAsync(null);
        var dialog = Assert.IsType<StartTopUpDialogViewModel>(services.Dialogs.Current);
        dialog.ChoosePackageCommand.Execute(dialog.Packages.Single(p => p.Count == 5000));
        await Primary(dialog);
        await started;
        Assert.Equal(5000, page.Highlight!.CreditCount);

        started = page.StartCommand.ExecuteAsync(null);
        dialog = Assert.IsType<StartTopUpDialogViewModel>(services.Dialogs.Current);
        dialog.ChooseCustomCommand.Execute(null);
        dialog.CustomText = "250";
        await Primary(dialog);
        await started;
        Assert.Equal(250, page.Highlight!.CreditCount);
        Assert.Equal(14, page.Table.TotalCount);
        Assert.Equal(TopUpStatuses.WaitingBankTransfer, Row(page, page.Highlight.ReferenceCode!).TopUp.Status);
    }

    [Fact]
    public async Task Start_top_up_refuses_counts_outside_1_to_100000_and_a_missing_bank()
    {
        var (services, _) = await OpenAsync();
        var dialog = new StartTopUpDialogViewModel(services);

        dialog.ChooseCustomCommand.Execute(null);
        foreach (var text in new[] { "0", "100001" })
        {
            dialog.CustomText = text;
            await Primary(dialog);
            Assert.Equal("Kontör adedi 1 ile 100.000 arasında olmalıdır.", dialog.Error);
        }

        dialog.ChoosePackageCommand.Execute(dialog.Packages[0]);
        dialog.SelectedAccount = null;
        await Primary(dialog);
        Assert.Equal("Banka hesabı seçin.", dialog.Error);
        Assert.False(dialog.Completion.Task.IsCompleted);
    }

    [AvaloniaFact]
    public async Task Notify_transfer_after_its_confirm_sends_the_request_for_review()
    {
        var (services, page) = await OpenAsync();

        var notified = page.NotifyCommand.ExecuteAsync(null);
        var dialog = Assert.IsType<NotifyTransferDialogViewModel>(services.Dialogs.Current);
        dialog.TransferTime = "14:30";
        var submitted = Primary(dialog);
        Assert.IsType<ConfirmDialogViewModel>(services.Dialogs.Current).PrimaryCommand!.Execute(null);
        await submitted;
        await notified;

        var row = Row(page, "KC-J9K0L1M2");
        Assert.True(row.IsPending);
        Assert.Equal("Demo Kurye Firması", row.TopUp.SenderName);
    }

    [Fact]
    public async Task Notify_transfer_needs_a_sender_and_refuses_a_future_date_or_a_bad_time()
    {
        var (services, page) = await OpenAsync();
        var dialog = new NotifyTransferDialogViewModel(services, page.Highlight!, "");

        await Primary(dialog);
        Assert.Equal("Gönderici adı zorunludur.", dialog.Error);

        dialog.SenderName = "Demo Kurye Firması";
        dialog.TransferDate = DateTime.Today.AddDays(2);
        await Primary(dialog);
        Assert.Equal("Ödeme tarihi bugünden sonra olamaz.", dialog.Error);

        dialog.TransferDate = DateTime.Today;
        dialog.TransferTime = "9:30";
        await Primary(dialog);
        Assert.Equal("Ödeme saati HH:mm biçiminde olmalıdır.", dialog.Error);
        Assert.Null(services.Dialogs.Current);
    }

    [AvaloniaFact]
    public async Task Cancel_a_pending_top_up_only_after_its_confirm()
    {
        var (services, page) = await OpenAsync();

        var cancelled = page.CancelTopUpCommand.ExecuteAsync(null);
        Assert.IsType<ConfirmDialogViewModel>(services.Dialogs.Current).CancelCommand.Execute(null);
        await cancelled;
        Assert.Equal(TopUpStatuses.WaitingBankTransfer, Row(page, "KC-J9K0L1M2").TopUp.Status);

        cancelled = page.CancelTopUpCommand.ExecuteAsync(null);
        Assert.IsType<ConfirmDialogViewModel>(services.Dialogs.Current).PrimaryCommand!.Execute(null);
        await cancelled;
        Assert.True(Row(page, "KC-J9K0L1M2").IsNeutral);
        Assert.NotEqual("KC-J9K0L1M2", page.Highlight?.ReferenceCode);
    }

    [AvaloniaFact]
    public async Task Copy_reference_and_iban_go_to_the_clipboard()
    {
        var (services, page) = await OpenAsync();
        var window = new Window();
        window.Show();
        services.Files.Attach(window);

        await page.CopyReferenceCommand.ExecuteAsync(null);
        Assert.Equal("KC-J9K0L1M2", await window.Clipboard!.TryGetTextAsync());
        await page.CopyIbanCommand.ExecuteAsync(null);
        Assert.Equal("TR120001000000000000000012", await window.Clipboard!.TryGetTextAsync());
        window.Close();
    }

    [AvaloniaFact]
    public async Task Open_receipt_writes_the_uploaded_file_to_a_temp_file()
    {
        var (services, page) = await OpenAsync();
        byte[] bytes = [0x25, 0x50, 0x44, 0x46];
        await services.Api.NotifyTransferAsync(page.Highlight!.Id, new TransferNotifyForm
        {
            SenderName = "Demo", TransferDate = DateOnly.FromDateTime(DateTime.Today),
            Receipt = new UploadFile("dekont.pdf", "application/pdf", bytes),
        });
        await page.ActivateAsync();
        var row = Row(page, "KC-J9K0L1M2");
        Assert.True(row.HasReceipt);
        var before = DateTime.UtcNow.AddSeconds(-1);

        await page.OpenReceiptCommand.ExecuteAsync(row);

        Assert.DoesNotContain(services.Toasts.Items, t => t.Kind == ToastKind.Error);
        var written = Directory.GetFiles(Path.Combine(Path.GetTempPath(), "ObreNia"), "dekont-KC-J9K0L1M2.pdf",
            SearchOption.AllDirectories).Where(f => File.GetLastWriteTimeUtc(f) >= before);
        Assert.Equal(bytes, File.ReadAllBytes(Assert.Single(written)));
    }

    [Fact]
    public async Task Highlight_moves_only_to_a_waiting_or_rejected_row_from_the_list()
    {
        var (_, page) = await OpenAsync();
        var rejected = page.Table.All.Single(r => r.IsRejected);
        var approved = page.Table.All.First(r => r.IsApproved);

        page.OpenDetailCommand.Execute(approved);
        Assert.Equal("KC-J9K0L1M2", page.Highlight!.ReferenceCode);

        page.OpenDetailCommand.Execute(rejected);
        Assert.Same(rejected.TopUp, page.Highlight);
        Assert.True(page.HighlightRejected);
    }
}
