namespace ObreNia.Desktop.Services.Logging;

/// <summary>Yerel kayıt seviyesi (Info &lt; Warning &lt; Error).</summary>
public enum AppLogLevel
{
    /// <summary>
    /// Declaration order sets the numeric order used for level comparisons.
    /// </summary>
    Info,
    Warning,
    Error,
}
