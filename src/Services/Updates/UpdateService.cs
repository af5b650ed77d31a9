using Velopack;
namespace ObreNia.Desktop.Services.Updates;

/// <summary>Zorunlu güncelleme gerektiğini (asgari sürümle birlikte) uygulama içinde duyurur.</summary>
public static class UpdateRequiredSignal
{
    public static event Action<string?>? Raised;
    /// <summary>
    /// With no subscriber, the signal is silently lost.
    /// </summary>
    public static void Raise(string? minimumVersion=null)=>Raised?.Invoke(minimumVersion);
}

/// <summary>Velopack ile doğrudan dağıtım güncellemesi. Belirli aralıkla yeni sürüm denetlenir, bulunursa indirilir
/// ve uygulamaya haber verilir; kullanıcı onaylayınca uygulama kapanıp yeni sürümle açılır.</summary>
public sealed class UpdateService : IUpdateInstaller
{
    public static UpdateService Instance{get;}=new();

    UpdateManager? _manager;
    UpdateInfo? _pending;
    CancellationTokenSource? _cts;

    /// <summary>Yeni sürüm indirildi; sürüm numarasıyla tetiklenir (UI thread).</summary>
    public event Action<string>? UpdateReady;
    /// <summary>İndirilmiş, kurulmayı bekleyen sürüm (yoksa null).</summary>
    public string? ReadyVersion{get;private set;}

    /// <summary>Kurulu bir sürümde miyiz? (geliştirme çalıştırmasında false; güncelleme denemeyiz)</summary>
    public bool Enabled=>_manager?.IsInstalled==true;

    /// <summary>Periyodik kontrolü başlatır (idempotent).</summary>
    public void Start()
    {
        // A non-null token source means the loop is already running; a failed start leaves it
        // null, so Start can be called again.
        if(_cts is not null)return;
        var url=AppInfo.UpdateUrl;
        if(string.IsNullOrWhiteSpace(url)){Logging.AppLog.Info("Güncelleme adresi tanımlı değil; otomatik güncelleme kapalı.","guncelleme");return;}
        try
        {
            _manager=new UpdateManager(url);
            // Outside an installed copy, such as a development run, _manager stays set but no loop
            // starts; Enabled stays false.
            if(!_manager.IsInstalled){Logging.AppLog.Info("Uygulama kurulumla çalıştırılmadığından otomatik güncelleme kapalı (geliştirme çalıştırması).","guncelleme");return;}
        }
        catch(Exception ex){Logging.AppLog.Error("Güncelleme yöneticisi başlatılamadı.","guncelleme",ex);return;}
        _cts=new CancellationTokenSource();
        // Runs on the thread pool; UpdateReady is posted back to the UI thread.
        _=Task.Run(()=>LoopAsync(_cts.Token));
    }

    async Task LoopAsync(CancellationToken ct)
    {
        try
        {using var timer=new PeriodicTimer(TimeSpan.FromHours(4));
         // Checks once right away, then every four hours.
         await CheckAsync(ct);
         while(await timer.WaitForNextTickAsync(ct))await CheckAsync(ct);}
        catch(OperationCanceledException){}
    }

    /// <summary>Sunucudaki sürümü denetler; yeni varsa indirir.</summary>
    public async Task CheckAsync(CancellationToken ct=default)
    {
        // After one download no more checks run until the app restarts, so a newer release waits
        // for the next run.
        if(_manager is null||ReadyVersion is not null)return;
        try
        {
            // The check takes no token, so cancelling only stops the download.
            var info=await _manager.CheckForUpdatesAsync();
            if(info is null)return;
            var version=info.TargetFullRelease.Version.ToString();
            Logging.AppLog.Info($"Yeni sürüm bulundu: {version} (mevcut {AppInfo.Version}). İndiriliyor.","guncelleme");
            await _manager.DownloadUpdatesAsync(info,null,ct);
            // _pending is set only after the download finishes, so ApplyAndRestart never applies a
            // partial download.
            _pending=info;ReadyVersion=version;
            Logging.AppLog.Info("Yeni sürüm indirildi: "+version+". Kullanıcı onayı bekleniyor.","guncelleme");
            Avalonia.Threading.Dispatcher.UIThread.Post(()=>UpdateReady?.Invoke(version));
        }
        catch(OperationCanceledException){throw;}
        catch(Exception ex){Logging.AppLog.Warning("Güncelleme kontrolü veya indirmesi başarısız oldu.","guncelleme",ex);}
    }

    /// <summary>Gerekirse yeni sürümü denetleyip indirir, ardından uygulamayı kapatıp yeni sürümle açar.
    /// Kurulum başlatılamazsa false döner.</summary>
    public async Task<bool> UpdateNowAsync(CancellationToken ct=default)
    {
        try
        {
            // A forced update may come before Start, or after Start stopped early, so the manager
            // is created here when needed.
            if(_manager is null)
            {
                var url=AppInfo.UpdateUrl;
                if(string.IsNullOrWhiteSpace(url))return false;
                _manager=new UpdateManager(url);
            }
            if(!_manager.IsInstalled)return false;
            if(_pending is null)
            {
                var info=await _manager.CheckForUpdatesAsync();
                if(info is null)return false;
                await _manager.DownloadUpdatesAsync(info,null,ct);
                _pending=info;
                ReadyVersion=info.TargetFullRelease.Version.ToString();
            }
            // On success the process exits to restart; returning true only matters if it does not.
            _manager.ApplyUpdatesAndRestart(_pending.TargetFullRelease);
            return true;
        }
        catch(OperationCanceledException){throw;}
        catch(Exception ex){Logging.AppLog.Warning("Zorunlu güncelleme alınamadı.","guncelleme",ex);return false;}
    }

    /// <summary>İndirme sonrası kurulumu uygular ve uygulamayı yeni sürümle yeniden başlatır.</summary>
    public void ApplyAndRestart()
    {
        // Does nothing unless a download finished earlier.
        if(_manager is null||_pending is null)return;
        try
        {
            Logging.AppLog.Info("Güncelleme uygulanıyor: "+ReadyVersion+".","guncelleme");
            _manager.ApplyUpdatesAndRestart(_pending.TargetFullRelease);
        }
        catch(Exception ex){Logging.AppLog.Error("Güncelleme uygulanamadı.","guncelleme",ex);}
    }
}
