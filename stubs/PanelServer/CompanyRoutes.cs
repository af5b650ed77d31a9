// Stand-in for the company's server (see Program.cs): the routes HttpPanelApi calls, each answered from
// the one DemoPanelApi. Files sent up are kept in memory under the path that gives them back.
using System.Globalization;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services.Api;
using static Wire;

static class CompanyRoutes
{
    public static void Map(WebApplication app, RouteGroupBuilder c, DemoPanelApi api, CompanyDto company,
        Dictionary<string, UploadFile> files)
    {
        IResult Download(string path) => files.TryGetValue(path, out var f)
            ? Results.File(f.Bytes, f.ContentType, f.FileName)
            : Message(404, "Dosya bulunamadı.");

        c.MapGet("", async () => { var o = await api.GetCompanyAsync(); return Get(o with { Value = o.Value! with { Id = company.Id } }); });
        c.MapPut("support-phone", async (Body b) => Send(await api.SetSupportPhoneAsync(b.Phone!)));
        c.MapPost("photo", async (HttpRequest r) =>
        {
            var file = Upload(await r.ReadFormAsync(), "file");
            if (file is null) return Message(400, "Dosya seçilmedi.");
            files["photo"] = file;
            return Send(await api.UploadPhotoAsync(file));
        });
        c.MapDelete("photo", async () => { files.Remove("photo"); return Send(await api.RemovePhotoAsync()); });
        // The photo sent up earlier; the data's own files below.
        c.MapGet("photo", () => Download("photo"));
        c.MapGet("restaurants/{id:guid}/logo", async (Guid id) => Served(await api.DownloadLogoAsync(id)));
        c.MapGet("couriers/{id:guid}/documents/{kind}", async (Guid id, string kind) => Served(await api.DownloadDocumentAsync(id, kind)));
        c.MapGet("wallet/balance", async () => Get(await api.GetBalanceAsync()));
        c.MapGet("restaurants/metrics", async (int days) => Get(await api.GetRestaurantMetricsAsync(days)));
        c.MapGet("tracking", async () => Get(await api.GetTrackingAsync()));

        c.MapGet("notifications", async () => Get(await api.ListNotificationsAsync()));
        c.MapGet("notifications/unread-count", async () => Get(await api.GetUnreadCountAsync()));
        c.MapGet("notifications/latest-unread", async () =>
            Results.Json((await api.GetLatestUnreadAsync()).Value is { } n ? [n] : Array.Empty<NotificationDto>()));
        c.MapPost("notifications/mark-seen", async () => Send(await api.MarkAllSeenAsync()));
        app.MapGet("api/internal/announcements/pending", async () => Get(await api.GetPendingAsync()));
        app.MapPost("api/internal/announcements/seen", async (Body b) => Send(await api.MarkSeenAsync(b.Ids ?? [])));
        app.MapGet("api/internal/announcements/{id:guid}/image", (Guid id) => Download($"announcements/{id}/image"));
        c.MapGet("announcements", async (int page) => Get(await api.ListAnnouncementsAsync(page)));
        c.MapPost("announcements", async (HttpRequest r) =>
        {
            var f = await r.ReadFormAsync();
            var image = Upload(f, "image");
            var o = await api.CreateAnnouncementAsync(f["title"]!, f["body"]!, f["allCouriers"] == "true",
                f["courierIds"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse).ToList(), image);
            if (o.IsSuccess && image is not null)
                files[$"announcements/{(await api.ListAnnouncementsAsync(1)).Value!.Items[0].Id}/image"] = image;
            return Send(o);
        });

        app.MapGet("api/internal/locations/provinces", async () => Get(await api.GetProvincesAsync()));
        app.MapGet("api/internal/locations/provinces/{id:int}/districts", async (int id) => Get(await api.GetDistrictsAsync(id)));
        app.MapGet("api/internal/locations/districts/{id:int}/localities", async (int id) => Get(await api.GetLocalitiesAsync(id)));
        app.MapGet("api/applications/reference/activities", async () => Get(await api.GetActivitiesAsync()));

        c.MapGet("couriers", async () => Get(await api.ListCouriersAsync()));
        c.MapGet("couriers/salary-plans", async () => Get(await api.ListSalaryPlansAsync()));
        c.MapPost("couriers/salary-plans", async (Body b) => Send(await api.SetSalaryPlansAsync(b.CourierIds ?? [], b.Period, b.Amount ?? 0)));
        c.MapGet("couriers/{id:guid}/detail", async (Guid id) => Get(await api.GetCourierDetailAsync(id)));
        async Task<IResult> SaveCourier(HttpRequest r, Guid? id)
        {
            var f = await r.ReadFormAsync();
            int? Int(string name) => int.TryParse(f[name].ToString(), out var n) ? n : null;
            var form = new CourierForm
            {
                FirstName = f["FirstName"]!, LastName = f["LastName"]!, Email = f["Email"], Phone = f["Phone"],
                VehicleType = Int("VehicleType"), BloodGroup = Int("BloodGroup"), Tckn = f["Tckn"], Iban = f["Iban"],
                ExperienceYears = Int("ExperienceYears"), DriverLicenseNumber = f["DriverLicenseNumber"],
                DriverLicenseClasses = f.Keys.Where(k => k.StartsWith("DriverLicenseClasses["))
                    .OrderBy(k => int.Parse(k[21..^1])).Select(k => f[k].ToString()).ToList(),
                DriverLicenseExpiresOn = DateOnly.TryParse(f["DriverLicenseExpiresOn"].ToString(), CultureInfo.InvariantCulture, out var d) ? d : null,
                Photo = Upload(f, "photo"), DriverLicenseFront = Upload(f, "driverLicenseFront"),
                DriverLicenseBack = Upload(f, "driverLicenseBack"), CriminalRecord = Upload(f, "criminalRecord"),
            };
            return Send(id is { } existing ? await api.UpdateCourierAsync(existing, form) : await api.CreateCourierAsync(form));
        }
        c.MapPost("couriers", (HttpRequest r) => SaveCourier(r, null));
        c.MapPut("couriers/{id:guid}", (HttpRequest r, Guid id) => SaveCourier(r, id));
        c.MapPost("couriers/{id:guid}/status", async (Guid id, Body b) => Send(await api.SetCourierActiveAsync(id, b.Status == (int)CourierStatus.Active)));
        c.MapDelete("couriers/{id:guid}", async (Guid id) => Send(await api.DeleteCourierAsync(id)));

        c.MapGet("restaurants", async () => Get(await api.ListRestaurantsAsync()));
        c.MapGet("restaurants/{id:guid}", async (Guid id) => Get(await api.GetRestaurantEditAsync(id)));
        c.MapPost("restaurants", async (RestaurantRequest b) => Send(await api.CreateRestaurantAsync(b)));
        c.MapPut("restaurants/{id:guid}", async (RestaurantRequest b) => Send(await api.UpdateRestaurantAsync(b)));
        c.MapPost("restaurants/{id:guid}/status", async (Guid id, Body b) => Send(await api.SetRestaurantActiveAsync(id, b.Status == 4)));
        c.MapPut("restaurants/{id:guid}/own-courier", async (Guid id, Body b) => Send(await api.SetRestaurantOwnCourierAsync(id, b.AllowOwnCourier)));
        c.MapGet("restaurants/{id:guid}/overdraft", async (Guid id) => Get(await api.GetOverdraftAsync(id)));
        c.MapPost("restaurants/{id:guid}/overdraft", async (Guid id, Body b) => Send(await api.SetOverdraftAsync(id, b.Limit, b.FreeService)));
        c.MapPut("restaurants/{id:guid}/company-fee", async (Guid id, Body b) => Send(await api.SetRestaurantFeeAsync(id, b.Amount)));
        c.MapPut("restaurants/{id:guid}/auto-dispatch", async (Guid id, Body b) => Send(await api.SetAutoDispatchAsync(id, b.Enabled)));
        c.MapPut("restaurants/auto-dispatch", async (Body b) => Send(await api.SetAllAutoDispatchAsync(b.Enabled)));

        c.MapGet("orders", async (int limit, DateOnly? from, DateOnly? to) => Get(await api.ListOrdersAsync(from, to, limit)));
        c.MapGet("orders/overdue", async () => Get(await api.GetOverdueAsync()));
        c.MapPost("orders/{id:guid}/reassign", async (Guid id, Body b) => Send(await api.ReassignAsync(id, b.CourierId, b.AllowOverCapacity)));
        c.MapPost("orders/reassign-many", async (Body b) => Send(await api.ReassignManyAsync(b.CourierId, b.OrderIds ?? [], b.AllowOverCapacity)));
        c.MapPost("orders/multi", async (Body b) => Send(await api.CreateMultiOrderAsync(b.CourierId, b.OrderIds ?? [], b.Force, b.AllowOverCapacity)));
        c.MapPost("orders/groups", async (Body b) => Send(await api.CreateOrderGroupAsync(b.OrderIds ?? [])));
        c.MapPost("orders/groups/{id:guid}/dissolve", async (Guid id) => Send(await api.DissolveOrderGroupAsync(id)));
        c.MapPost("orders/{id:guid}/mark-prepared", async (Guid id) => Send(await api.MarkPreparedAsync(id)));
        c.MapPost("orders/{id:guid}/cancel", async (Guid id, Body b) => Send(await api.CancelOrderAsync(id, b.CancelReasonId)));
        c.MapPost("orders/{id:guid}/advance", async (Guid id, Body b) => Send(await api.AdvanceAsync(id, b.Step!)));
        c.MapPost("orders/deliver-many", async (Body b) => Send(await api.DeliverManyAsync(b.OrderIds ?? [])));

        ApiOutcome<CourierCapacityDto> Capacity(ApiOutcome<int> o) => o.IsSuccess
            ? ApiOutcome<CourierCapacityDto>.Ok(new CourierCapacityDto(o.Value), o.Message)
            : ApiOutcome<CourierCapacityDto>.FailFrom(o);
        c.MapGet("regions/pricing", async () => Get(await api.GetRegionsAsync()));
        c.MapGet("settings/capacity", async () => Send(Capacity(await api.GetCapacityAsync())));
        c.MapPut("settings/capacity", async (Body b) => Send(Capacity(await api.SetCapacityAsync(b.MaxActivePackages))));
        c.MapPost("regions", async (Body b) => Send(await api.AddRegionAsync(b.Province!, b.District!)));
        c.MapPost("regions/neighborhoods", async (Body b) => Send(await api.AddRegionNeighborhoodsAsync(b.Province!, b.District!, b.Neighborhoods ?? [])));
        c.MapPut("regions/neighborhoods", async (Body b) => Send(await api.SetRegionNeighborhoodsAsync(b.Province!, b.District!, b.Neighborhoods ?? [])));
        c.MapDelete("regions/{id:guid}", async (Guid id) => Send(await api.RemoveRegionAsync(id)));
        c.MapPut("regions/{id:guid}/pricing", async (Guid id, Body b) => Send(await api.SetRuleAsync(id, b.PricingModel,
            b.FeeAmount, b.KilometerPricing, b.Tiers ?? [], b.BaseFeeAmount, b.RestaurantFeeAmount)));
        c.MapPut("regions/{id:guid}/order-intake", async (Guid id, Body b) => Send(await api.SetOrderIntakeAsync(id, b.Closed)));
        c.MapGet("bad-weather", async () => Get(await api.GetBadWeatherStateAsync()));
        c.MapPut("regions/{id:guid}/bad-weather-surcharge", async (Guid id, Body b) => Send(await api.SetSurchargeAsync(id, b.Surcharge)));
        c.MapPost("bad-weather/activate", async () => Send(await api.ActivateBadWeatherAsync()));
        c.MapPost("bad-weather/deactivate", async () => Send(await api.DeactivateBadWeatherAsync()));

        c.MapGet("wallet/accounts", async () => Get(await api.GetBankAccountsAsync()));
        c.MapGet("wallet/topups", async (int page) => Get(await api.GetTopUpsAsync(page)));
        c.MapGet("wallet/topups/{id:guid}", async (Guid id) => Get(await api.GetTopUpAsync(id)));
        c.MapPost("wallet/topups", async (Body b) => Send(await api.CreateTopUpAsync(b.CreditCount, b.BankAccountId)));
        c.MapPost("wallet/topups/{id:guid}/notify", async (Guid id, HttpRequest r) =>
        {
            var f = await r.ReadFormAsync();
            return Send(await api.NotifyTransferAsync(id, new TransferNotifyForm
            {
                SenderName = f["SenderName"]!, TransferDate = DateOnly.Parse(f["TransferDate"]!, CultureInfo.InvariantCulture),
                TransferTime = f["TransferTime"], UserNote = f["UserNote"], BankTransactionRef = f["BankTransactionRef"],
                Receipt = Upload(f, "receipt"),
            }));
        });
        c.MapGet("wallet/topups/{id:guid}/receipt", async (Guid id) => Served(await api.DownloadReceiptAsync(id)));
        c.MapPost("wallet/topups/{id:guid}/cancel", async (Guid id) => Send(await api.CancelTopUpAsync(id)));

        c.MapGet("reports/couriers", async (DateOnly from, DateOnly to) => Get(await api.GetCouriersAsync(from, to)));
        c.MapGet("reports/restaurants", async (DateOnly from, DateOnly to) => Get(await api.GetRestaurantsAsync(from, to)));
        c.MapGet("reports/couriers/detail", async (DateOnly from, DateOnly to) => Get(await api.GetCourierDetailAsync(from, to)));
        c.MapGet("reports/bad-weather", async () => Get(await api.GetBadWeatherReportAsync()));
        c.MapGet("reports/bad-weather/{id:guid}/couriers", async (Guid id) => Get(await api.GetBadWeatherCouriersAsync(id)));
    }
}

/// <summary>The wire format ApiClient reads: bare JSON on GET, the {success,data,message} envelope
/// otherwise, a failure as a 4xx with {message, errors:{code:[…]}}.</summary>
static class Wire
{
    public static IResult Get<T>(ApiOutcome<T> o) => o.IsSuccess ? Results.Json(o.Value) : Fail(o);
    public static IResult Send<T>(ApiOutcome<T> o) => o.IsSuccess ? Env(o.Value, o.Message) : Fail(o);
    public static IResult Served(ApiOutcome<DownloadedFile> o) => o.IsSuccess ? Results.File(o.Value!.Bytes, o.Value.ContentType, o.Value.FileName) : Fail(o);
    public static IResult Env(object? data, string? message = null) => Results.Json(new { success = true, data, message });
    public static IResult Message(int status, string message) => Results.Json(new { message }, statusCode: status);
    static IResult Fail<T>(ApiOutcome<T> o) => Results.Json(new { message = o.Error,
        errors = new { code = o.Code is null ? Array.Empty<string>() : [o.Code] } }, statusCode: o.StatusCode ?? 400);

    public static UploadFile? Upload(IFormCollection form, string name)
    {
        if (form.Files[name] is not { } file) return null;
        using var bytes = new MemoryStream();
        file.CopyTo(bytes);
        return new UploadFile(file.FileName, file.ContentType, bytes.ToArray());
    }
}

/// <summary>Every JSON body the program sends, in one shape; each route reads its own fields.</summary>
sealed record Body(string? Phone, string? Password, string? Code, string? ResetToken, string? NewPassword,
    int Status, bool AllowOwnCourier, decimal Limit, bool FreeService, decimal? Amount,
    bool Enabled, Guid CourierId, List<Guid>? OrderIds, bool AllowOverCapacity, bool Force, int CancelReasonId,
    string? Step, int MaxActivePackages, string? Province, string? District, List<string>? Neighborhoods,
    int? PricingModel, decimal FeeAmount, int KilometerPricing, List<PricingTierDto>? Tiers, decimal BaseFeeAmount,
    decimal? RestaurantFeeAmount, bool Closed, decimal Surcharge, int CreditCount, Guid BankAccountId,
    List<Guid>? CourierIds, int? Period, List<Guid>? Ids);
