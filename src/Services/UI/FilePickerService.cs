using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using ObreNia.Desktop.Services.Api;

namespace ObreNia.Desktop.Services.UI;

/// <summary>
/// File dialogs, temporary files opened with the system's default program, and the clipboard, all
/// through the window that <see cref="Attach"/> was given.
/// </summary>
public sealed class FilePickerService
{
    private TopLevel? _top;

    public void Attach(TopLevel top) => _top = top;

    /// <summary>A cancelled pick gives (null, null); a refused file gives (null, the reason).</summary>
    public async Task<(UploadFile? File, string? Error)> PickAsync(string title, long maxBytes, IReadOnlyList<string> extensions)
    {
        if (_top is null) return (null, "Dosya seçici kullanılamıyor.");
        var files = await _top.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType(string.Join(", ", extensions).ToUpperInvariant())
                { Patterns = extensions.Select(e => "*." + e).ToList() }],
        });
        if (files.Count == 0) return (null, null);
        var name = files[0].Name;
        var ext = Path.GetExtension(name).TrimStart('.').ToLowerInvariant();
        if (!extensions.Contains(ext)) return (null, "Dosya türü desteklenmiyor.");
        await using var stream = await files[0].OpenReadAsync();
        using var memory = new MemoryStream();
        await stream.CopyToAsync(memory);
        if (memory.Length > maxBytes)
            return (null, $"Dosya en fazla {maxBytes / (1024 * 1024)} MB olabilir.");
        return (new UploadFile(name, ContentType(ext), memory.ToArray()), null);
    }

    /// <summary>Asks where to save and writes the file; gives the path, or null when cancelled.</summary>
    public async Task<string?> SaveAsync(string fileName, byte[] bytes, string extension)
    {
        if (_top is null) return null;
        var file = await _top.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            SuggestedFileName = fileName,
            DefaultExtension = extension,
            FileTypeChoices = [new FilePickerFileType(extension.ToUpperInvariant()) { Patterns = ["*." + extension] }],
        });
        if (file is null) return null;
        await using (var stream = await file.OpenWriteAsync())
            await stream.WriteAsync(bytes);
        return file.TryGetLocalPath() ?? file.Name;
    }

    public string? OpenTemp(DownloadedFile file, string prefix)
    {
        var ext = Path.GetExtension(file.FileName ?? "");
        if (ext.Length == 0) ext = "." + Extension(file.ContentType);
        return OpenTemp(prefix + ext, file.Bytes);
    }

    /// <summary>Writes the bytes to a temporary file and opens it; null when that fails.</summary>
    public string? OpenTemp(string fileName, byte[] bytes)
    {
        try
        {
            var dir = Path.Combine(Path.GetTempPath(), "ObreNia", Guid.NewGuid().ToString("N")[..8]);
            Directory.CreateDirectory(dir);
            var safe = string.Concat(fileName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            var path = Path.Combine(dir, safe);
            File.WriteAllBytes(path, bytes);
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            return path;
        }
        catch (Exception) { return null; }
    }

    public void OpenPath(string path)
    {
        try { Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }); }
        catch (Exception) { }
    }

    public async Task CopyAsync(string? text)
    {
        if (_top?.Clipboard is { } clipboard && text is not null)
            await clipboard.SetTextAsync(text);
    }

    private static string ContentType(string ext) => ext switch
    {
        "pdf" => "application/pdf",
        "png" => "image/png",
        "jpg" or "jpeg" => "image/jpeg",
        "webp" => "image/webp",
        _ => "application/octet-stream",
    };

    private static string Extension(string contentType) => contentType switch
    {
        "application/pdf" => "pdf",
        "image/png" => "png",
        "image/jpeg" => "jpg",
        "image/webp" => "webp",
        _ => "bin",
    };
}
