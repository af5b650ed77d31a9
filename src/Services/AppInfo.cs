using System;
using System.Linq;
using System.Reflection;

namespace ObreNia.Desktop.Services;

public static class AppInfo
{
    public static string Version { get; } = ReadVersion();

    /// <summary>Where the API is, from the environment or the build; empty when neither sets it.</summary>
    public static string ApiUrl { get; } = ReadMetadata("OBRENIA_API_URL", "ObreNiaApiUrl");

    /// <summary>True for a client that talks to a server other than this machine.</summary>
    public static bool IsRemote { get; } = ComputeIsRemote();

    public static string UpdateUrl { get; } = ReadUpdateUrl();

    /// <summary>Where the address search goes, from the environment or the build; empty for the public geocoder.</summary>
    public static string GeocoderUrl { get; } = ReadMetadata("OBRENIA_GEOCODER_URL", "ObreNiaGeocoderUrl");

    public static string MachineName { get; } = System.Environment.MachineName;

    private static string ReadVersion()
    {
        // Strip the "+sha" suffix that InformationalVersion carries.
        var informational = Assembly.GetExecutingAssembly()
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;
        // Only the part before '+' is kept, so "1.4.2+abc" becomes "1.4.2".
        var version = informational?.Split('+')[0];

        return string.IsNullOrWhiteSpace(version) ? "0.0.0" : version;
    }

    private static string ReadUpdateUrl()
    {
        var explicitUrl = ReadMetadata("OBRENIA_UPDATE_URL", "ObreNiaUpdateUrl");
        if (explicitUrl.Length > 0) return explicitUrl;

        // A remote client reads the updates its own server serves.  A local
        // build keeps none.
        return IsRemote ? ApiUrl.TrimEnd('/') + "/masaustu-guncelleme/" : "";
    }

    private static string ReadMetadata(string environmentVariable, string metadataKey)
    {
        var fromEnvironment = Environment.GetEnvironmentVariable(environmentVariable);
        // The environment variable wins over the build metadata, so one build can be pointed at
        // another server.
        if (!string.IsNullOrWhiteSpace(fromEnvironment)) return fromEnvironment.Trim();

        return Assembly.GetExecutingAssembly().GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(x => x.Key == metadataKey)?.Value?.Trim() ?? "";
    }

    private static bool ComputeIsRemote()
    {
        // An empty or non-HTTP API address counts as local.
        if (!Uri.TryCreate(ApiUrl, UriKind.Absolute, out var uri) ||
            uri.Scheme is not ("http" or "https"))
            return false;

        var host = uri.Host;
        // Uri.Host may give the IPv6 loopback with or without brackets, so both forms are checked.
        return host != "localhost" && host != "127.0.0.1" && host != "::1" &&
               host != "[::1]" && !host.EndsWith(".localhost", StringComparison.OrdinalIgnoreCase);
    }
}
