/*
 * Tests the wallet page on services from PickedFiles. It covers the balance and highlighted
 * top-up, paging the history, starting a top-up from a package or a custom count, and validation
 * in the start and notify-transfer dialogs. Further tests attach a receipt and try to open it with
 * no opener available, cancel a top-up, copy to the clipboard, check which rows the highlight may
 * move to, and follow the low-credit and decided-top-up paths from the shell. Commands that open a
 * dialog are started without awaiting. The dialog is then taken from Dialogs.Current and driven
 * through its commands, and only after that is the command task awaited.
 */
using Avalonia.Controls;
using Avalonia.Input.Platform;
using System.Reflection;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.ViewModels.Dialogs;
using ObreNia.Desktop.ViewModels.Pages;

namespace ObreNia.Desktop.Tests;

public class WalletTests
{
    private static async Task<(AppServices Services, WalletViewModel Page)> OpenAsync()
    {
        var services = PickedFiles.Services();
        var page = Assert.IsType<WalletViewModel>(PageFactory.Create("wallet", services));
        // Activation loads the balance and history, so every test sees the page filled.
        await page.ActivateAsync();
        return (services, page);
    }

    /// <summary>
    /// Returns the running task instead of awaiting, so a caller can answer a confirm dialog that
    /// the primary action opens, as the receipt test does.
    /// </summary>
    private static Task Primary(DialogViewModel dialog) => PickedFiles.RunAsync(dialog.PrimaryCommand!);

    private static TopUpRowViewModel Row(WalletViewModel page, string reference) =>
        page.Table.All.Single(r => r.Reference == reference);

    [AvaloniaFact]
    public async Task Wallet_shows_balance_bank_and_pages_the_history()
    {
        var (_, page) = await OpenAsync();

        Assert.Equal("1.248,50", page.BalanceText);
        Assert.Equal("KC-J9K0L1M2", page.Highlight!.ReferenceCode);
        Assert.Equal("Ziraat Bankası", page.HighlightBank!.BankName);
        Assert.Equal(12, page.Table.TotalCount);
        Assert.True(page.Table.ShowPager);
        page.Table.NextPageCommand.Execute(null);
        // Twelve entries with two on the next page imply a first page of ten: 12 − 10 = 2.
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
        // Each new top-up becomes the highlight. After the 5000 package and the custom 250, the
        // history counts 12 + 2 = 14, and the newest entry waits for a bank transfer.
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

    [AvaloniaFact]
    public async Task Start_top_up_refuses_a_count_over_100000_and_a_missing_bank()
    {
        var (services, _) = await OpenAsync();
        // The dialog is built directly, so its Completion can be checked without a page command
        // waiting on it.
        var dialog = new StartTopUpDialogViewModel(services);

        dialog.ChooseCustomCommand.Execute(null);
        // Counts must lie between 1 and 100000, so 100001 is the first value refused.
        dialog.CustomText = "100001";
        await Primary(dialog);
        Assert.Equal("Kontör adedi 1 ile 100.000 arasında olmalıdır.", dialog.Error);

        dialog.ChoosePackageCommand.Execute(dialog.Packages[0]);
        dialog.SelectedAccount = null;
        await Primary(dialog);
        Assert.Equal("Banka hesabı seçin.", dialog.Error);
        // Completion stays unfinished while validation fails, so a refused submit keeps the dialog
        // open.
        Assert.False(dialog.Completion.Task.IsCompleted);
    }

    [AvaloniaFact]
    public async Task Notify_transfer_with_a_receipt_after_its_confirm_and_open_the_receipt()
    {
        var (services, page) = await OpenAsync();

        var notified = page.NotifyCommand.ExecuteAsync(null);
        var dialog = Assert.IsType<NotifyTransferDialogViewModel>(services.Dialogs.Current);
        // The amount is shown in lira with a comma for decimals, and the credit count with a dot
        // for thousands.
        Assert.Equal("15.000,00 ₺ · 3.000 kontör", dialog.AmountText);
        // Queues the file name and bytes that the next receipt pick will return.
        PickedFiles.Next = ("dekont.png", PickedFiles.Png);
        await dialog.PickReceiptCommand.ExecuteAsync(null);
        Assert.Equal("dekont.png", dialog.ReceiptName);
        dialog.TransferTime = "14:30";
        // Submitting opens a confirm dialog, so its task is held while the confirm is answered and
        // is awaited only afterwards.
        var submitted = Primary(dialog);
        Assert.IsType<ConfirmDialogViewModel>(services.Dialogs.Current).PrimaryCommand!.Execute(null);
        await submitted;
        await notified;

        var row = Row(page, "KC-J9K0L1M2");
        Assert.True(row.IsPending);
        Assert.True(row.HasReceipt);

        // With no opener on PATH nothing is launched: the file is written and the user told it did not open.
        var before = DateTime.UtcNow.AddSeconds(-1);
        // PATH is restored in finally, so later tests get it back even if opening the receipt
        // throws.
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", "");
        try { await page.OpenReceiptCommand.ExecuteAsync(row); }
        finally { Environment.SetEnvironmentVariable("PATH", path); }

        Assert.Contains(services.Toasts.Items, t => t.Title == "Dekont açılamadı");
        // Only files written since one second before the open count, which ignores copies left by
        // earlier runs, and exactly one must hold the picked bytes.
        var written = Directory.GetFiles(Path.Combine(Path.GetTempPath(), "ObreNia"), "dekont-KC-J9K0L1M2.png",
            SearchOption.AllDirectories).Where(f => File.GetLastWriteTimeUtc(f) >= before);
        Assert.Equal(PickedFiles.Png, File.ReadAllBytes(Assert.Single(written)));
    }

    [AvaloniaFact]
    public async Task Notify_transfer_needs_a_sender_and_refuses_a_future_date_or_a_bad_time()
    {
        var (services, page) = await OpenAsync();
        // The checks run in order: sender, then a date after today, then a time that must be
        // HH:mm. "9:30" fails because the hour needs two digits.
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
    }

    [AvaloniaFact]
    public async Task Cancel_a_pending_top_up_after_its_confirm()
    {
        var (services, page) = await OpenAsync();

        // With no row given, the command acts on the highlighted top-up. After the confirm, that
        // row turns neutral and the highlight moves off it.
        var cancelled = page.CancelTopUpCommand.ExecuteAsync(null);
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
        // Attaching the window gives the services a top level, whose clipboard the copy commands
        // write to.
        services.Files.Attach(window);

        await page.CopyReferenceCommand.ExecuteAsync(null);
        Assert.Equal("KC-J9K0L1M2", await window.Clipboard!.TryGetTextAsync());
        await page.CopyIbanCommand.ExecuteAsync(null);
        Assert.Equal("TR120001000000000000000012", await window.Clipboard!.TryGetTextAsync());
        window.Close();
    }

    [AvaloniaFact]
    public async Task Highlight_moves_only_to_a_waiting_or_rejected_row_from_the_list()
    {
        var (_, page) = await OpenAsync();
        var rejected = page.Table.All.Single(r => r.IsRejected);
        var approved = page.Table.All.First(r => r.IsApproved);

        // An approved row does not take the highlight, while the rejected row does and sets
        // HighlightRejected.
        page.OpenDetailCommand.Execute(approved);
        Assert.Equal("KC-J9K0L1M2", page.Highlight!.ReferenceCode);

        page.OpenDetailCommand.Execute(rejected);
        Assert.Same(rejected.TopUp, page.Highlight);
        Assert.True(page.HighlightRejected);
    }

    /// <summary>The demo, except that the balance answers with <see cref="Balance"/>.</summary>
    public class BalanceOverDemo : DispatchProxy
    {
        /// <summary>
        /// Every IPanelApi call is forwarded to Demo except GetBalanceAsync, which answers Ok with
        /// Balance. Because Balance is read on each call, a test can swap it between refreshes.
        /// </summary>
        public DemoPanelApi Demo = null!;
        public CreditBalanceDto Balance = null!;

        protected override object? Invoke(MethodInfo? method, object?[]? args) =>
            method!.Name == nameof(IPanelApi.GetBalanceAsync)
                ? Task.FromResult(ApiOutcome<CreditBalanceDto>.Ok(Balance))
                : method.Invoke(Demo, args);
    }

    [AvaloniaFact]
    public async Task Low_credit_popup_and_decided_top_up_toast_lead_to_the_wallet()
    {
        // Create returns the proxy typed as IPanelApi, and the cast through object reaches its
        // BalanceOverDemo fields.
        var api = DispatchProxy.Create<IPanelApi, BalanceOverDemo>();
        var over = (BalanceOverDemo)(object)api;
        // Without the demo's pending announcement, whose dialog would open over the credit popup.
        Environment.SetEnvironmentVariable("OBRENIA_DEMO_NO_ANNOUNCEMENT", "1");
        // The variable is set only while DemoPanelApi is constructed and is cleared in finally, so
        // other tests keep the announcement.
        try { over.Demo = new DemoPanelApi(10m); }
        finally { Environment.SetEnvironmentVariable("OBRENIA_DEMO_NO_ANNOUNCEMENT", null); }
        // A balance of 10 against a threshold of 50, with IsLow set, makes the shell raise the
        // credit warning and a confirm dialog whose primary action opens the wallet. RunJobs lets
        // that navigation run.
        over.Balance = new CreditBalanceDto(10m, null, null, null, "", LowCreditThreshold: 50, IsLow: true);
        using var shell = Demo.Shell(api);

        Assert.True(shell.IsCreditWarningVisible);
        Assert.IsType<ConfirmDialogViewModel>(shell.Services.Dialogs.Current).PrimaryCommand!.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.IsType<WalletViewModel>(shell.CurrentPage);

        shell.NavigateCommand.Execute("tracking");
        // The with expression copies the record with a new decided top-up id and Approved status.
        // The refresh then raises the approval toast, whose action must bring the wallet back from
        // tracking.
        over.Balance = over.Balance with { LastDecidedTopUpId = Guid.NewGuid(), LastDecidedStatus = TopUpStatuses.Approved };
        await shell.RefreshBalanceCommand.ExecuteAsync(null);
        shell.Services.Toasts.Items.Single(t => t.Title == "Havaleniz onaylandı!").RunActionCommand.Execute(null);
        Assert.IsType<WalletViewModel>(shell.CurrentPage);
    }
}
