/*
 * Static UI helpers. OpenUrl opens a URL with whatever the operating system provides for it.
 * IsMarkDown guesses whether text is Markdown from the way its lines begin. GetCheckIcon builds a
 * 24x24 check-mark Image from UIIcon's cached bitmap.
 */
using System.Text.RegularExpressions;
using Checker.Lib;
using ImageLibAvalonia;
using Avalonia.Controls;
namespace Checker.UI;

public static class UtilLib
{
    /// <summary>
    /// A direct start is tried first; if it throws, an opener is chosen for the current operating
    /// system.
    /// </summary>
    public static void OpenUrl(string url)
    {
        // On .NET Core, Process.Start does not use the shell by default, so passing a URL here
        // usually throws and falls through to the per-OS branches.
        try { System.Diagnostics.Process.Start(url); }
        catch
        {
            // hack because of this: https://github.com/dotnet/corefx/issues/10361
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url)
                {
                    UseShellExecute = true
                });
            }
            else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
            {
                // A desktop without a browser opener opens nothing.
                try { System.Diagnostics.Process.Start("x-www-browser", url); }
                catch (System.ComponentModel.Win32Exception) { }
            }
            else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
            {
                // macOS hands the URL to the system "open" command.
                System.Diagnostics.Process.Start("open", url);
            }
            else
            {
                // On any other platform the first exception is rethrown to the caller.
                throw;
            }
        }
    }



    /// <summary>
    /// Multiline makes ^ and $ match at every line, so one matching line is enough. For example,
    /// "text\n# Title" returns true, while "**bold**" alone returns false.
    /// </summary>
    public static bool IsMarkDown(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return false;
        }

        string[] patterns = {
            @"^#+\s",                         // 제목
            @"^[*_-]{3,}\s*$",                // 수평선
            @"^-\s",                          // 목록
            @"^\*\s",                         // 목록
            @"^>\s",                          // 인용
            @"^~~",                           // 취소선
            @"^```",                          // 코드 블록
            @"^\|.*\|.*\|",                   // 테이블
            @"^\[.*\]:\s"                     // 링크
        };

        foreach (string pattern in patterns)
        {
            if (System.Text.RegularExpressions.Regex.IsMatch(str, pattern, System.Text.RegularExpressions.RegexOptions.Multiline))
            {
                return true;
            }
        }

        return false;
    }




    public static Image GetCheckIcon()
    {
        // A fully transparent background and half-transparent black foreground, rendered at 24x24
        // to match the Image size below.
        Avalonia.Media.Imaging.Bitmap bitMap = ImageHelperAvalonia.BitmapToBitmap(UIIcon.Instance.GetBitmap("CheckIcon", System.Drawing.Color.FromArgb(0, 0, 0, 0), System.Drawing.Color.FromArgb(128, 0, 0, 0), 24, 24));
        Image img = new Image() { Source = bitMap };
        img.Width = 24;
        img.Height = 24;

        return img;
    }

}
