using System;

namespace ObreNia.Desktop.Services;

/// <summary>
/// Istanbul time, whatever time zone the machine is set to.  Read fresh on
/// every call, so a session kept open past midnight sees the new day.
/// </summary>
public static class Clock
{
    private static readonly TimeZoneInfo Istanbul = Resolve();

    /// <summary>
    /// A new value is computed on every read rather than cached.
    /// </summary>
    public static DateTimeOffset IstanbulNow =>
        TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, Istanbul);

    public static DateOnly IstanbulToday =>
        DateOnly.FromDateTime(IstanbulNow.DateTime);

    /// <summary>A stored instant into Istanbul, offset included.</summary>
    public static DateTimeOffset ToIstanbul(DateTimeOffset value) =>
        TimeZoneInfo.ConvertTime(value, Istanbul);

    private static TimeZoneInfo Resolve()
    {
        // Windows names it "Turkey Standard Time"; some images ship IANA only.
        foreach (var id in new[] { "Europe/Istanbul", "Turkey Standard Time" })
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById(id);
            }
            catch (TimeZoneNotFoundException)
            {
            }
        }

        // GMT+3 has no DST since 2016, so the constant offset is Turkey itself.
        return TimeZoneInfo.CreateCustomTimeZone("TR", TimeSpan.FromHours(3), "Türkiye", "Türkiye");
    }
}
