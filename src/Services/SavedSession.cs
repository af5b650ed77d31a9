using System.IO;using System.Security.Cryptography;using System.Text;using System.Text.Json;
using ObreNia.Desktop.Models;

namespace ObreNia.Desktop.Services;

/// <summary>Windows kullanıcı anahtarıyla (DPAPI) şifrelenen oturum dosyası; Linux ve macOS'ta yalnız sahibinin
/// okuyup yazabildiği (0600) bir dosya.</summary>
public static class SavedSession
{
    public static string FilePath { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ObreNia", "Masaustu", "session.dat");
    /// <summary>
    /// The entropy must stay the same; changing it makes every saved session impossible to decrypt,
    /// so Load returns null.
    /// </summary>
    static readonly byte[] Entropy = Encoding.UTF8.GetBytes("ObreNia.Desktop.Session.v1");

    /// <summary>
    /// DPAPI exists only on Windows; Linux and macOS keep the file to its owner through its mode instead,
    /// as ssh keys are kept. On other systems saving does nothing and loading returns null.
    /// </summary>
    public static bool IsSupported => OperatingSystem.IsWindows() || OperatingSystem.IsLinux() || OperatingSystem.IsMacOS();

    public static void Save(string token, DateTimeOffset expiresAtUtc, LoginSession session)
    {
        if(!IsSupported)return;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            var data=JsonSerializer.SerializeToUtf8Bytes(new Data(token,expiresAtUtc,session));
            if(!OperatingSystem.IsWindows())
            {
                // Made anew, so the owner-only mode applies even where an older file had another.
                File.Delete(FilePath);
                using var file=new FileStream(FilePath,new FileStreamOptions{Mode=FileMode.CreateNew,Access=FileAccess.Write,UnixCreateMode=UnixFileMode.UserRead|UnixFileMode.UserWrite});
                file.Write(data);
                return;
            }
            // The file can be decrypted only by the same Windows user. Write failures are silently
            // ignored, so the login is just not remembered.
            File.WriteAllBytes(FilePath,ProtectedData.Protect(data,Entropy,DataProtectionScope.CurrentUser));
        }
        catch{}
    }

    public sealed record Data(string Token,DateTimeOffset ExpiresAtUtc,LoginSession Session);

    public static Data? Load()
    {
        if(!IsSupported)return null;
        try
        {
            if(!File.Exists(FilePath))return null;
            var plain=OperatingSystem.IsWindows()?ProtectedData.Unprotect(File.ReadAllBytes(FilePath),Entropy,DataProtectionScope.CurrentUser):File.ReadAllBytes(FilePath);
            var data=JsonSerializer.Deserialize<Data>(plain);
            // An expired session counts as no session, but the file stays until Clear runs.
            return data is null||data.ExpiresAtUtc<=DateTimeOffset.UtcNow?null:data;
        }
        catch{return null;}// bozuk/okunamaz dosya
    }

    /// <summary>
    /// True even for an expired or unreadable file; use Load to check that a session is usable.
    /// </summary>
    public static bool Exists=>File.Exists(FilePath);

    public static void Clear()
    {
        try{if(File.Exists(FilePath))File.Delete(FilePath);}catch{}
    }
}
