namespace ObreNia.Desktop.Services.Updates;

/// <summary>Uygulama içi güncelleştirmeleri denetleyip kurar (Velopack).</summary>
public interface IUpdateInstaller
{
    /// <summary>
    /// Returns a bool result; cancellation is possible through ct.
    /// </summary>
    Task<bool> UpdateNowAsync(CancellationToken ct = default);
}
