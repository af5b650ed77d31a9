using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ObreNia.Desktop.Services.UI;

/// <summary>The system's notice sound for a new order or announcement; silent where none is found.</summary>
public static class NotificationSound
{
    public static void Play()
    {
        try
        {
            if (OperatingSystem.IsWindows()) MessageBeep(0x40);
            else if (OperatingSystem.IsLinux())
                Process.Start(new ProcessStartInfo("canberra-gtk-play", "-i message-new-instant") { UseShellExecute = false });
            else Console.Write('\a');
        }
        catch (Exception) { }
    }

    [DllImport("user32.dll")]
    private static extern bool MessageBeep(uint type);
}
