using System.Diagnostics;

namespace Writer.UI;

public static class UtilLib
{
    /// <summary>
    /// Opens the page with the platform's own opener; without one, the address is written to the error
    /// output so it can be opened by hand.
    /// </summary>
    public static void OpenUrl(string url)
    {
        try
        {
            if (OperatingSystem.IsWindows())
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            else
                Process.Start(OperatingSystem.IsMacOS() ? "open" : "xdg-open", url);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"{url} ({e.Message})");
        }
    }
}
