/*
 * Keeps one local text log per day plus a JSON-lines queue of warnings and errors waiting for
 * upload. Initialize creates the folder and prunes old logs. Each Info, Warning or Error call goes
 * through Write, which sanitizes and formats the line and appends it under the shared Gate lock.
 * PeekPending and RemovePending read and trim the queue under that same lock. Every file error is
 * swallowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace ObreNia.Desktop.Services.Logging;

public sealed record LogEntry(DateTimeOffset TimeUtc, string Level, string Source, string Message);

/// <summary>Destek için günlük dosyalara yazılan yerel günlük. Kayıt asla uygulamayı
/// düşürmez (her şey sessizce yutulur). Uyarı ve hatalar ayrıca gönderim kuyruğuna yazılır.</summary>
public static class AppLog
{
    /// <summary>
    /// 5 * 1024 * 1024 = 5,242,880 bytes per daily file.
    /// </summary>
    private const long MaxFileBytes = 5 * 1024 * 1024;
    private const int RetentionDays = 14;
    private const int MaxPendingLines = 500;

    private static readonly object Gate = new();
    private static string? _directory;

    public static string Directory
    {
        // The default under local application data is resolved on first read; a value set before
        // that replaces it.
        get => _directory ??= Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ObreNia", "Masaustu", "logs");
        set => _directory = value;
    }

    private static string PendingPath => Path.Combine(Directory, "pending-upload.jsonl");

    public static void Initialize()
    {
        try
        {
            lock (Gate)
            {
                System.IO.Directory.CreateDirectory(Directory);
                var cutoff = DateTime.UtcNow.AddDays(-RetentionDays);
                // Only files matching obrenia-*.log are pruned, so the pending queue is never
                // deleted by age.
                foreach (var file in System.IO.Directory.EnumerateFiles(Directory, "obrenia-*.log"))
                {
                    // Age is judged by last write time: with 14-day retention, a file last touched
                    // 15 days ago is deleted and one touched 13 days ago stays.
                    if (File.GetLastWriteTimeUtc(file) < cutoff) File.Delete(file);
                }
            }
        }
        catch { }
        // Runs outside the try, so the start-up line is still logged if pruning failed.
        Info($"Uygulama başlatıldı. Sürüm {AppInfo.Version}", "baslangic");
    }

    public static void Info(string message, string source = "uygulama") => Write(AppLogLevel.Info, source, message, null);
    public static void Warning(string message, string source = "uygulama", Exception? exception = null) => Write(AppLogLevel.Warning, source, message, exception);
    public static void Error(string message, string source = "uygulama", Exception? exception = null) => Write(AppLogLevel.Error, source, message, exception);

    private static void Write(AppLogLevel level, string source, string message, Exception? exception)
    {
        try
        {
            // Local time sets both the line timestamp and the file's date; the queue entry gets
            // the same instant converted to UTC.
            var now = DateTimeOffset.Now;
            var clean = LogSanitizer.Clean(message);
            var detail = exception is null ? null : LogSanitizer.Clean($"{exception.GetType().FullName}: {exception.Message} | {exception.StackTrace}");
            // Produces lines like "yyyy-MM-dd HH:mm:ss.fff zzz [WARNING] [source] message || Type:
            // message | stack".
            var line = new StringBuilder()
                .Append(now.ToString("yyyy-MM-dd HH:mm:ss.fff zzz")).Append(" [").Append(level.ToString().ToUpperInvariant()).Append("] [").Append(source).Append("] ").Append(clean);
            if (detail is not null) line.Append(" || ").Append(detail);

            lock (Gate)
            {
                System.IO.Directory.CreateDirectory(Directory);
                var file = Path.Combine(Directory, $"obrenia-{now:yyyyMMdd}.log");
                // The size is checked before appending, so a file can pass the limit by one line.
                // After that the method returns early, so the queue entry is skipped as well.
                if (File.Exists(file) && new FileInfo(file).Length > MaxFileBytes) return;
                File.AppendAllText(file, line.AppendLine().ToString(), Encoding.UTF8);
                if (level >= AppLogLevel.Warning)
                    AppendPending(new LogEntry(now.UtcDateTime, level.ToString(), source, detail is null ? clean : $"{clean} || {detail}"));
            }
        }
        catch { }
    }

    private static void AppendPending(LogEntry entry)
    {
        // The count comes from reading the whole queue; at 500 lines new entries are dropped until
        // RemovePending shortens it.
        var currentCount = File.Exists(PendingPath) ? File.ReadAllLines(PendingPath).Length : 0;
        if (currentCount >= MaxPendingLines) return;
        File.AppendAllText(PendingPath, JsonSerializer.Serialize(entry) + Environment.NewLine, Encoding.UTF8);
    }

    /// <summary>
    /// Peek and RemovePending are a pair: the caller uploads what it peeked and then removes the
    /// same count. Lines that fail to deserialize are skipped; the removal by count takes them off
    /// the head too, and a sent entry that this leaves behind goes again in the next batch.
    /// </summary>
    public static IReadOnlyList<LogEntry> PeekPending(int max)
    {
        try
        {
            lock (Gate)
            {
                if (!File.Exists(PendingPath)) return Array.Empty<LogEntry>();
                var result = new List<LogEntry>();
                // Take counts raw lines, malformed ones included, so fewer than max entries can
                // come back.
                foreach (var line in File.ReadLines(PendingPath).Take(max))
                {
                    // A malformed line, such as a partial write after a crash, is skipped alone.
                    LogEntry? entry;
                    try { entry = JsonSerializer.Deserialize<LogEntry>(line); }
                    catch (JsonException) { continue; }
                    if (entry is not null) result.Add(entry);
                }
                return result;
            }
        }
        catch { return Array.Empty<LogEntry>(); }
    }

    public static void RemovePending(int count)
    {
        try
        {
            lock (Gate)
            {
                if (!File.Exists(PendingPath)) return;
                var remaining = File.ReadAllLines(PendingPath).Skip(count).ToArray();
                // An emptied queue is deleted rather than left empty, so later peeks stop at the
                // existence check.
                if (remaining.Length == 0) File.Delete(PendingPath);
                else File.WriteAllLines(PendingPath, remaining, Encoding.UTF8);
            }
        }
        catch { }
    }
}
