/*
 * Drives a blocking screen whose single command runs the installer. Two flags, IsDownloading and
 * HasFailed, determine every displayed text and whether the button is shown and enabled. While the
 * command runs it shows progress text and hides the button. On success it stays in the downloading
 * state. On failure or an exception it shows the failure text and offers the button again as a
 * retry.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Services.Updates;

namespace ObreNia.Desktop.ViewModels;

/// <summary>
/// Desteklenmeyen sürüm için tam ekran "Güncelleme gerekli" kilit
/// ekranı. Tek görevi: kullanıcıyı güncellemeye yönlendirmek.
/// </summary>
public sealed partial class UpdateRequiredViewModel : ViewModelBase
{
    public const string TitleText = "Güncelleme gerekli";
    public const string MessageText = "Bu sürüm artık desteklenmiyor. Devam etmek için uygulamayı güncelleyin.";
    public const string UpdateButtonText = "Şimdi güncelle";
    public const string DownloadingText = "Güncelleme indiriliyor…";
    public const string FailedText = "Güncelleme alınamadı. Lütfen yöneticinize başvurun.";
    public const string RetryButtonText = "Yeniden dene";

    private readonly IUpdateInstaller _installer;

    /// <summary>
    /// Also re-evaluates UpdateCommand's CanExecute, so the command cannot start a second time
    /// while a download is running.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(UpdateCommand))]
    private bool _isDownloading;

    [ObservableProperty]
    private bool _hasFailed;

    public UpdateRequiredViewModel(IUpdateInstaller installer)
    {
        _installer = installer;
    }

    public string Title => TitleText;
    public string Message => MessageText;
    public string ButtonText => HasFailed ? RetryButtonText : UpdateButtonText;
    public string? FailureText => HasFailed ? FailedText : null;
    public string? ProgressText => IsDownloading ? DownloadingText : null;
    public bool ShowButton => !IsDownloading;

    [RelayCommand(CanExecute = nameof(CanUpdate))]
    private async Task UpdateAsync()
    {
        // Cleared first so that a retry hides the previous failure text and button label.
        HasFailed = false;
        IsDownloading = true;

        bool success;
        try
        {
            success = await _installer.UpdateNowAsync();
        }
        catch (Exception)
        {
            // An exception from the installer is treated like a false result, so the screen still
            // reaches the retry state.
            success = false;
        }

        if (success)
        {
            // Yeni sürüm kuruldu/yükleniyor; başarıda zaten geri dönüş yok,
            // bu ekran kapanıp uygulama yeniden açılacak.
            return;
        }

        // Each flag change raises its dependent texts through the partial handlers below.
        IsDownloading = false;
        HasFailed = true;
    }

    private bool CanUpdate() => !IsDownloading;

    /// <summary>
    /// ProgressText and ShowButton are derived from IsDownloading, so they are raised here.
    /// </summary>
    partial void OnIsDownloadingChanged(bool value)
    {
        OnPropertyChanged(nameof(ProgressText));
        OnPropertyChanged(nameof(ShowButton));
    }

    partial void OnHasFailedChanged(bool value)
    {
        OnPropertyChanged(nameof(ButtonText));
        OnPropertyChanged(nameof(FailureText));
    }
}
