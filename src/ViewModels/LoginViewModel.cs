/*
 * Runs a login screen with two flows, chosen by Step: password sign-in, and a three-stage password
 * reset that goes from phone to code to new password. Both flows get an HttpPanelApi from
 * ConnectAsync. Sign-in passes its api and session to the constructor's callback. The reset flow
 * keeps its api in _resetApi across stages, together with the token returned by code verification.
 * IsBusy blocks the request commands while a call is running, and a one-second timer counts down
 * the resend cooldown. Dispose unsubscribes from update notices, stops the timer and disposes the
 * reset api.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.Services.Updates;

namespace ObreNia.Desktop.ViewModels;

public sealed partial class LoginViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// StartCountdown sets ResendSeconds to this value, and ResendCodeCommand stays disabled until
    /// the timer brings it back to 0.
    /// </summary>
    private const int ResendCooldownSeconds = 45;
    /// <summary>
    /// The error text in ChangePasswordAsync repeats the number 8 literally, so changing this
    /// constant also means changing that message.
    /// </summary>
    private const int MinPasswordLength = 8;

    /// <summary>
    /// Called only after a successful login, with the live api; on that path this class does not
    /// dispose the api.
    /// </summary>
    private readonly Action<IPanelApi, LoginSession> _onLoggedIn;
    /// <summary>
    /// Created lazily by SendCodeAsync and reused by resend, verify and change-password;
    /// ResetForgotState and Dispose dispose it and set it to null.
    /// </summary>
    private HttpPanelApi? _resetApi;
    /// <summary>
    /// Set by a successful VerifyCodeAsync; ChangePasswordAsync refuses to run without it.
    /// </summary>
    private string? _resetToken;
    private readonly DispatcherTimer _countdown = new() { Interval = TimeSpan.FromSeconds(1) };

    /// <summary>
    /// SendCodeCommand depends on Phone through the 11-digit check in CanSendCode, so a phone edit
    /// re-evaluates it.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(LoginCommand), nameof(SendCodeCommand))]
    private string _phone = "";

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(LoginCommand))]
    private string _password = "";

    /// <summary>
    /// CanVerify counts the digits in Code, so each keystroke re-evaluates VerifyCodeCommand.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(VerifyCodeCommand))]
    private string _code = "";

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ChangePasswordCommand))]
    private string _newPassword = "";

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ChangePasswordCommand))]
    private string _confirmPassword = "";

    [ObservableProperty]
    private bool _rememberMe = true;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasUpdate), nameof(UpdateText))]
    private string? _updateVersion;

    /// <summary>
    /// At most one of the four Is* flags is true, because they all compare the single Step value.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsSignIn), nameof(IsForgotPhone), nameof(IsForgotCode), nameof(IsForgotNewPassword))]
    private LoginStep _step;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanResendNow), nameof(ResendText)), NotifyCanExecuteChangedFor(nameof(ResendCodeCommand))]
    private int _resendSeconds;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasInfo))]
    private string? _info;

    /// <summary>
    /// ShowForgot, BackToLogin and ApplyUpdate are not listed here, so they stay enabled while a
    /// request is running.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(LoginCommand), nameof(DemoCommand), nameof(SendCodeCommand), nameof(VerifyCodeCommand), nameof(ChangePasswordCommand), nameof(ResendCodeCommand))]
    private bool _isBusy;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasError))]
    private string? _error;

    /// <summary>Yeni güncelleme hazırsa true — "Güncellemeyi uygula" kartını gösterir.</summary>
    public bool HasUpdate => !string.IsNullOrEmpty(UpdateVersion);

    /// <summary>Kartta yazan "v1.2.3 indirildi" metni.</summary>
    public string UpdateText => UpdateVersion is { } v ? $"v{v} indirildi" : "";

    public LoginViewModel(Action<IPanelApi, LoginSession> onLoggedIn)
    {
        _onLoggedIn = onLoggedIn;

        // Güncelleme hazır olduğunda haber al; ekran açılışında zaten hazırsa rozeti göster.
        UpdateService.Instance.UpdateReady += OnUpdateReady;
        // A version that was ready before the subscription above raised no event, so it is applied
        // directly here.
        if (UpdateService.Instance.ReadyVersion is { } ready)
            OnUpdateReady(ready);

        // Beni hatırla seçiliyse son numara otomatik gelsin — bir kez daha girmek zorunda kalma.
        if (LoginPrefs.LoadPhone() is { } remembered)
            Phone = remembered;

        // Counts down once per tick and stops at zero; after a send, 45 ticks take 45 to 0, which
        // makes CanResendNow true.
        _countdown.Tick += (_, _) =>
        {
            if (ResendSeconds > 0) ResendSeconds--;
            if (ResendSeconds == 0) _countdown.Stop();
        };
    }

    private void OnUpdateReady(string version) => UpdateVersion = version;

    /// <summary>Hazır güncellemeyi kurar; uygulama yeniden açılır.</summary>
    [RelayCommand]
    private void ApplyUpdate() => UpdateService.Instance.ApplyAndRestart();

    public void Dispose()
    {
        // UpdateService.Instance outlives this view model; without this removal its event would
        // keep this instance reachable.
        UpdateService.Instance.UpdateReady -= OnUpdateReady;
        _countdown.Stop();
        _resetApi?.Dispose();
        _resetApi = null;
    }

    public bool HasError => !string.IsNullOrEmpty(Error);

    public bool HasInfo => !string.IsNullOrEmpty(Info);
    public bool IsSignIn => Step == LoginStep.SignIn;
    public bool IsForgotPhone => Step == LoginStep.ForgotPhone;
    public bool IsForgotCode => Step == LoginStep.ForgotCode;
    public bool IsForgotNewPassword => Step == LoginStep.ForgotNewPassword;

    public bool CanResendNow => ResendSeconds == 0;
    /// <summary>
    /// For example, with 12 seconds left this reads "Kodu tekrar gönder (12 sn)", and at 0 the
    /// count is dropped.
    /// </summary>
    public string ResendText => ResendSeconds > 0
        ? $"Kodu tekrar gönder ({ResendSeconds} sn)"
        : "Kodu tekrar gönder";

    /// <summary>Ekranda doğrulama kodunun gittiği numara — ham numara kimsenin önünde dönmesin.</summary>
    public string MaskedPhone =>
        PhoneDigits.Length == 11
            ? $"{PhoneDigits[..4]} *** ** {PhoneDigits[9..]}"
            : "telefonunuza";

    /// <summary>
    /// Keeps only digits, so "0532 123 45 67" becomes "05321234567" (11 digits); a null Phone gives
    /// an empty string.
    /// </summary>
    private string PhoneDigits => new(Phone?.Where(char.IsDigit).ToArray() ?? []);

    /// <summary>Sunucunun bulunduğu yer buradan seçilir.</summary>
    private async Task<HttpPanelApi?> ConnectAsync()
    {
        // İstemci sunuculu kurulumla kuruldu: tarayacak yer yok.
        if (AppInfo.IsRemote)
            return new HttpPanelApi(new ApiClient(new Uri(AppInfo.ApiUrl.TrimEnd('/') + "/"), null, new AuthTokenStore()));

        // Filled either by the guard's out parameter or by the local scan below.
        Uri? baseUrl;

        // Geliştirme kanalı (test cihazı): sunucunun adresi elle verilir; geçersiz bir adres
        // burada reddedilir.
        var configured = Environment.GetEnvironmentVariable("OBRENIA_API_URL");
        // The environment variable takes precedence; when it is set, no local scan happens, even
        // if the address turns out to be invalid.
        if (!string.IsNullOrWhiteSpace(configured))
        {
            // The guard supplies both the parsed Uri and the message shown on failure.
            if (!LocalEndpointGuard.TryValidate(configured, out baseUrl, out var guardError))
            {
                Error = guardError;
                return null;
            }
        }
        else
        {
            // Yerel kurulum: kendi sistemindeki çalışan API taranır; bulunamazsa bu söylenir.
            baseUrl = await LocalDevConfig.FindRunningApiAsync();
            // Every failure path sets Error before returning null, so callers only need to check
            // for null.
            if (baseUrl is null)
            {
                Error = "Sunucuya bağlanılamadı. Çalışan bir TalneTia API bulunamadı; lütfen API'nin açık olduğundan emin olun.";
                return null;
            }
        }

        // Anahtar kod içinde gömülü tutulmuyor. Yoksa API "yetkisiz" der; sebebi burada söylenir.
        var key = LocalDevConfig.TryReadInternalKey();
        // The local connection needs the internal key; the remote branch above instead passes a
        // null key and an AuthTokenStore.
        if (string.IsNullOrEmpty(key))
        {
            Error = "Sunucu erişim anahtarı bulunamadı. Lütfen yöneticinizle iletişime geçin.";
            return null;
        }

        return new HttpPanelApi(new ApiClient(baseUrl, key));
    }

    /// <summary>
    /// Only IsBusy disables the button; phone and password are checked inside LoginAsync so the
    /// user sees a message instead of a disabled button.
    /// </summary>
    private bool CanLogin() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanLogin))]
    private async Task LoginAsync()
    {
        Error = null;
        Info = null;

        if (PhoneDigits.Length != 11)
        {
            Error = "Geçerli bir telefon numarası girin (örn. 05XX XXX XX XX).";
            return;
        }
        if (string.IsNullOrWhiteSpace(Password))
        {
            Error = "Parolanızı girin.";
            return;
        }

        // Set before connecting so repeat clicks are blocked during the scan as well; the finally
        // block clears it on every early return or exception.
        IsBusy = true;
        try
        {
            var api = await ConnectAsync();
            // ConnectAsync has already written the reason into Error.
            if (api is null) return;

            var result = await api.LoginAsync(PhoneDigits, Password, RememberMe);
            if (!result.IsSuccess)
            {
                // The api is disposed here because it is not handed to the callback.
                api.Dispose();
                // A null Error makes the null-conditional yield null, so the condition is false
                // and Error stays null; only messages that contain "anahtar" in any case are
                // replaced.
                Error = result.Error?.Contains("anahtar", StringComparison.OrdinalIgnoreCase) ?? false
                    ? "Sunucu bağlantısı reddedildi. Lütfen yöneticinizle iletişime geçin."
                    : result.Error;
                return;
            }

            // Oturum açıldı; parolanın bellekte tutulmasında fayda yok, silinir.
            Password = "";
            // Telefon ayrı bir ayar: "Beni hatırla" da İŞARETLİYSE son numara kalır,
            // işaretsizse o açılışta temizlenir.
            LoginPrefs.SavePhone(RememberMe ? PhoneDigits : null);

            // Runs inside the try block, so IsBusy is cleared only after the callback returns.
            _onLoggedIn(api, result.Value);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private bool CanDemo() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanDemo))]
    private async Task DemoAsync()
    {
        IsBusy = true;
        try
        {
            // Skips ConnectAsync and the phone and password checks, using a DemoPanelApi built
            // with a fixed amount.
            var api = new DemoPanelApi(1248.50m);
            var result = await api.LoginAsync("demo", "demo");
            _onLoggedIn(api, result.Value);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void ShowForgot()
    {
        Error = null;
        Info = null;
        // Phone is left as it is, so a number typed on the sign-in step carries over to the reset
        // flow.
        Step = LoginStep.ForgotPhone;
    }

    [RelayCommand]
    private void BackToLogin()
    {
        // Stopping the timer before ResetForgotState sets ResendSeconds to 0 keeps a pending tick
        // from acting on the cleared state.
        _countdown.Stop();
        ResetForgotState();
        Error = null;
        Step = LoginStep.SignIn;
    }

    /// <summary>
    /// Leaves Step, Error and Phone untouched; callers set those themselves.
    /// </summary>
    private void ResetForgotState()
    {
        _resetApi?.Dispose();
        _resetApi = null;
        _resetToken = null;
        Code = "";
        NewPassword = "";
        ConfirmPassword = "";
        ResendSeconds = 0;
    }

    private bool CanSendCode() => !IsBusy && PhoneDigits.Length == 11;

    [RelayCommand(CanExecute = nameof(CanSendCode))]
    private async Task SendCodeAsync()
    {
        Error = null;
        Info = null;
        IsBusy = true;
        try
        {
            // Reuses a connection that still exists from an earlier attempt in the reset flow;
            // otherwise it connects, and a null result means Error is already set.
            _resetApi ??= await ConnectAsync();
            if (_resetApi is null) return;

            var result = await _resetApi.RequestPasswordResetAsync(PhoneDigits);
            if (!result.IsSuccess)
            {
                Error = result.Error ?? "Doğrulama kodu gönderilemedi.";
                return;
            }

            Code = "";
            Step = LoginStep.ForgotCode;
            // MaskedPhone is computed from Phone, but Phone's attributes do not notify it, so it
            // is raised by hand once the code step appears.
            OnPropertyChanged(nameof(MaskedPhone));
            StartCountdown();
        }
        finally
        {
            IsBusy = false;
        }
    }

    private bool CanResend() => !IsBusy && ResendSeconds == 0;

    [RelayCommand(CanExecute = nameof(CanResend))]
    private async Task ResendCodeAsync()
    {
        Error = null;
        Info = null;
        IsBusy = true;
        try
        {
            // Resend never connects; it depends on the api that SendCodeAsync stored.
            if (_resetApi is null) return;

            var result = await _resetApi.RequestPasswordResetAsync(PhoneDigits);
            if (!result.IsSuccess)
            {
                Error = result.Error ?? "Doğrulama kodu gönderilemedi.";
                return;
            }

            Code = "";
            Info = "Yeni doğrulama kodu gönderildi.";
            StartCountdown();
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void StartCountdown()
    {
        // Setting the value before starting makes the first tick show 44.
        ResendSeconds = ResendCooldownSeconds;
        _countdown.Stop();
        _countdown.Start();
    }

    /// <summary>
    /// As with the phone, separators are dropped, so "123 456" counts as the six digits CanVerify
    /// requires.
    /// </summary>
    private string CodeDigits => new(Code?.Where(char.IsDigit).ToArray() ?? []);
    private bool CanVerify() => !IsBusy && CodeDigits.Length == 6;

    [RelayCommand(CanExecute = nameof(CanVerify))]
    private async Task VerifyCodeAsync()
    {
        Error = null;
        Info = null;
        IsBusy = true;
        try
        {
            if (_resetApi is null)
            {
                Error = "Oturum bulunamadı. Lütfen yeniden kod isteyin.";
                Step = LoginStep.ForgotPhone;
                return;
            }

            var result = await _resetApi.VerifyPasswordResetAsync(PhoneDigits, CodeDigits);
            if (!result.IsSuccess)
            {
                Error = result.Error ?? "Doğrulama kodu hatalı.";
                return;
            }

            // A successful result is assumed to carry a value, which is why the null-forgiving
            // operator is used.
            _resetToken = result.Value!.ResetToken;
            // The new-password step offers no resend, so the cooldown timer is stopped here.
            _countdown.Stop();
            NewPassword = "";
            ConfirmPassword = "";
            Step = LoginStep.ForgotNewPassword;
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Only emptiness is checked here; the length, character and match rules run inside the command
    /// so that each one can show its own message.
    /// </summary>
    private bool CanChangePassword() =>
        !IsBusy && !string.IsNullOrEmpty(NewPassword) && !string.IsNullOrEmpty(ConfirmPassword);

    [RelayCommand(CanExecute = nameof(CanChangePassword))]
    private async Task ChangePasswordAsync()
    {
        Error = null;

        // The rules run in order and the first one that fails is reported: "abcdefgh" passes
        // length but fails the character check, and "Abcdefg1" with a different confirmation fails
        // only the match check.
        if (NewPassword.Length < MinPasswordLength)
        {
            Error = "Parola en az 8 karakter olmalıdır.";
            return;
        }
        // Ön kontrol: eksik parola sunucuya gönderilip cevap beklenmesin.
        if (!NewPassword.Any(char.IsUpper) || !NewPassword.Any(char.IsLower) || !NewPassword.Any(char.IsDigit))
        {
            Error = "Parola en az bir büyük harf, bir küçük harf ve bir rakam içermelidir.";
            return;
        }
        if (NewPassword != ConfirmPassword)
        {
            Error = "Girdiğiniz parolalar birbiriyle eşleşmiyor.";
            return;
        }
        // Without a connection or a token the flow goes back to the phone step so that a fresh
        // code can be requested.
        if (_resetApi is null || string.IsNullOrEmpty(_resetToken))
        {
            Error = "Parola sıfırlama oturumu geçersiz. Yeni kod isteyin.";
            Step = LoginStep.ForgotPhone;
            return;
        }

        IsBusy = true;
        try
        {
            var result = await _resetApi.ResetPasswordAsync(
                PhoneDigits, _resetToken, NewPassword, ConfirmPassword);

            if (!result.IsSuccess)
            {
                Error = result.Error ?? "Parola değiştirilemedi.";
                return;
            }

            // Clearing the reset state disposes the reset api and the token; Phone is kept, so the
            // user can sign in right away with the new password.
            ResetForgotState();
            Password = "";
            Step = LoginStep.SignIn;
            Info = result.Message ?? "Parolanız değiştirildi. Yeni parolanızla giriş yapabilirsiniz.";
        }
        finally
        {
            IsBusy = false;
        }
    }
}
