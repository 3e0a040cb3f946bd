using System.Diagnostics;

namespace Writer.UI;

public static class UtilLib
{
    /// <summary>
    /// Opens the page with the platform's own opener; a failure is only traced.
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
            Trace.TraceError(e.ToString());
        }
    }
}
