using ObreNia.Desktop.Models;

namespace ObreNia.Desktop.Services.UI;

/// <summary>
/// Runs a call once; when the server refuses it with a code that the user may override, asks and
/// runs it again with the override raised. A declined question gives the code "confirm_declined".
/// </summary>
public static class ConfirmRetry
{
    public const string Declined = "confirm_declined";

    public static async Task<ApiOutcome<bool>> RunAsync(DialogService dialogs, Func<bool, Task<ApiOutcome<bool>>> call,
        string code, string title, string confirmText, string cancelText)
    {
        var outcome = await call(false);
        if (outcome.IsSuccess || outcome.Code != code) return outcome;
        return await dialogs.ConfirmAsync(title, outcome.Error ?? "", confirmText, cancelText)
            ? await call(true)
            : ApiOutcome<bool>.Fail(null, null, Declined);
    }

    /// <summary>capacity_exceeded raises AllowOverCapacity; route_incompatible raises Force.</summary>
    public static async Task<ApiOutcome<bool>> RunFlagsAsync(DialogService dialogs,
        Func<(bool Force, bool AllowOverCapacity), Task<ApiOutcome<bool>>> call,
        string capacityConfirmText, string forceConfirmText, string cancelText)
    {
        (bool Force, bool AllowOverCapacity) flags = (false, false);
        while (true)
        {
            var outcome = await call(flags);
            if (outcome.IsSuccess) return outcome;
            if (outcome.Code == "capacity_exceeded" && !flags.AllowOverCapacity)
            {
                if (!await dialogs.ConfirmAsync("Kapasite aşımı", outcome.Error ?? "", capacityConfirmText, cancelText))
                    return ApiOutcome<bool>.Fail(null, null, Declined);
                flags.AllowOverCapacity = true;
            }
            else if (outcome.Code == "route_incompatible" && !flags.Force)
            {
                if (!await dialogs.ConfirmAsync("Rota uyumsuz", outcome.Error ?? "", forceConfirmText, cancelText))
                    return ApiOutcome<bool>.Fail(null, null, Declined);
                flags.Force = true;
            }
            else return outcome;
        }
    }
}
