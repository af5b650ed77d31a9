using System.Collections.Generic;

namespace ObreNia.Desktop.Services;

/// <summary>
/// Google Encoded Polyline Algorithm — osrm-backend /route?geometries=polyline bu formatta döner.
/// Bkz. https://developers.google.com/maps/documentation/utilities/polylinealgorithm
/// </summary>
public static class PolylineDecoder
{
    /// <summary>(latitude, longitude) çiftleri, harita kütüphanelerinin LatLon sırasında.</summary>
    public static IEnumerable<(double Lat, double Lon)> Decode(string encoded)
    {
        // Each encoded pair is a delta from the previous point, so lat and lng accumulate.
        int index = 0, lat = 0, lng = 0;
        while (index < encoded.Length)
        {
            // A latitude without a matching longitude ends decoding. Earlier points are kept and
            // the cut tail is dropped.
            if (!TryNext(encoded, ref index, out int dLat) || !TryNext(encoded, ref index, out int dLng))
                yield break;
            lat += dLat;
            lng += dLng;
            // Values are in 1e-5 degree units, so 3850000 becomes 38.5.
            yield return (lat / 1e5, lng / 1e5);
        }
    }

    /// <summary>Bir delta değerini oku; dize erken biterse false döner (kesilmiş dizelerde olabiliyor).</summary>
    private static bool TryNext(string text, ref int index, out int value)
    {
        int result = 0, shift = 0, b;
        do
        {
            if (index >= text.Length) { value = 0; return false; }
            // Characters are offset by 63. Each holds 5 data bits, and 0x20 marks that another
            // chunk follows.
            b = text[index++] - 63;
            result |= (b & 0x1f) << shift;
            shift += 5;
        } while (b >= 0x20);
        // The low bit marks a negative value: 3 becomes -2 and 4 becomes 2.
        value = (result & 1) != 0 ? ~(result >> 1) : result >> 1;
        return true;
    }
}
