/*
 * Declares wallet top-up calls. These cover listing bank accounts, a paged top-up history,
 * creating a top-up for a credit count and bank account, notifying a transfer, cancelling a top-up
 * and downloading its receipt.
 */
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;

namespace ObreNia.Desktop.Services.Api;

public interface IWalletApi
{
    Task<ApiOutcome<List<BankAccountDto>>> GetBankAccountsAsync(CancellationToken ct = default);

    Task<ApiOutcome<PagedDto<TopUpDto>>> GetTopUpsAsync(int page, CancellationToken ct = default);

    Task<ApiOutcome<TopUpDto>> GetTopUpAsync(Guid id, CancellationToken ct = default);

    Task<ApiOutcome<TopUpDto>> CreateTopUpAsync(int creditCount, Guid bankAccountId, CancellationToken ct = default);

    Task<ApiOutcome<TopUpDto>> NotifyTransferAsync(Guid id, TransferNotifyForm form, CancellationToken ct = default);

    Task<ApiOutcome<TopUpDto>> CancelTopUpAsync(Guid id, CancellationToken ct = default);

    Task<ApiOutcome<DownloadedFile>> DownloadReceiptAsync(Guid id, CancellationToken ct = default);
}
