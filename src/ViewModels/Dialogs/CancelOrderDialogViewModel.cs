/*
 * Shows a cancel-order dialog whose reason list is built from TrendyolCancelReason.All and
 * requires a reason before submitting. The submit step sends the order id and the chosen reason id
 * to the API. On success it shows a toast and closes the dialog with true. On failure it sets
 * Error and keeps the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Shared.DTOs.Integrations;

namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>
/// Sipariş iptal diyaloğu — neden seçimi zorunlu.
/// </summary>
public sealed partial class CancelOrderDialogViewModel : DialogViewModel
{
    private readonly AppServices _services;
    private readonly Guid _orderId;

    public CancelOrderDialogViewModel(AppServices services, Guid orderId, string orderTitle)
    {
        _services = services;
        _orderId = orderId;

        Title = "Siparişi iptal et";
        Subtitle = orderTitle;
        PrimaryText = "İptal Et";
        PrimaryIsDanger = true;
        SecondaryText = "Vazgeç";
        PrimaryCommand = new AsyncRelayCommand(SubmitAsync);

        Reasons = TrendyolCancelReason.All.Select(x => new CancelReasonOption(x.Id, x.Name)).ToList();
    }

    public List<CancelReasonOption> Reasons { get; }

    [ObservableProperty]
    private CancelReasonOption? _selectedReason;

    private async Task SubmitAsync()
    {
        Error = null;
        // The reason is checked before IsBusy is set, so no API call is made without one.
        if (SelectedReason is null)
        {
            Error = "İptal nedeni seçin.";
            return;
        }

        IsBusy = true;
        try
        {
            var result = await _services.Api.CancelOrderAsync(_orderId, SelectedReason.Id);
            if (!result.IsSuccess)
            {
                Error = result.Error;
                return;
            }
            _services.Toasts.Success("Başarılı", result.Message ?? "Sipariş iptal edildi.");
            // The dialog closes only on success; an API failure returns early and leaves the
            // dialog open so the user can try again.
            Close(true);
        }
        finally
        {
            IsBusy = false;
        }
    }
}

public sealed record CancelReasonOption(int Id, string Name)
{
    /// <summary>
    /// The list displays the reason name through this override.
    /// </summary>
    public override string ToString() => Name;
}
