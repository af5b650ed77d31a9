namespace ObreNia.Desktop.ViewModels.Dialogs;

/// <summary>Bir konum arama sonucu: görünen metin + enlem/boylam.</summary>
public sealed record GeoResultItem(string Text, double Latitude, double Longitude)
{
    /// <summary>
    /// The result list shows only the text, not the coordinates.
    /// </summary>
    public override string ToString() => Text;
}
