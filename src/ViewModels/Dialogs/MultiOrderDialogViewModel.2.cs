namespace ObreNia.Desktop.ViewModels.Dialogs;

using System.Collections.Generic;

public sealed class MultiOrderDialogViewModel : DialogContentBase {
    public List<AssignSummary> Orders { get; init; } = [];
    public List<CourierOption> Couriers { get; set; }
    public CourierOption SelectedCourier { get; set; }
    /// <summary>
    /// The courier only receives a request and accepts or rejects it in their own app.
    /// </summary>
    public string HelpText { get; } = "Seçtiğiniz kuryeye yapılacak istek gönderilir; kurye kendi uygulamasından onaylar veya reddeder.";
}
