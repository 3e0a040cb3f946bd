// Stand-in for Microsoft.Web.WebView2 (WinForms control and Core): no browser engine is built here.
// The control owns a blank native child window of this platform (X11), keeps the HTML it is given,
// answers the script that reads it back, and raises its initialization and navigation events.
using System.Text.Json;
using Microsoft.Web.WebView2.Core;
using SkiaSharp;
using Vanara.PInvoke;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2HostResourceAccessKind { Deny, Allow, DenyCors }

    public enum CoreWebView2CapturePreviewImageFormat { Png, Jpeg }

    public class CoreWebView2EnvironmentOptions { }

    public class CoreWebView2Environment
    {
        CoreWebView2Environment(string? userDataFolder) => UserDataFolder = userDataFolder;

        public string? UserDataFolder { get; }

        public static Task<CoreWebView2Environment> CreateAsync(string? browserExecutableFolder = null, string? userDataFolder = null, CoreWebView2EnvironmentOptions? options = null)
        {
            if (!string.IsNullOrEmpty(userDataFolder))
                Directory.CreateDirectory(userDataFolder);
            return Task.FromResult(new CoreWebView2Environment(userDataFolder));
        }
    }

    public class CoreWebView2Settings
    {
        public bool AreBrowserAcceleratorKeysEnabled { get; set; } = true;
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
        public bool AreDefaultScriptDialogsEnabled { get; set; } = true;
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool IsBuiltInErrorPageEnabled { get; set; } = true;
        public bool IsZoomControlEnabled { get; set; } = true;
        public bool IsStatusBarEnabled { get; set; } = true;
        public bool IsPinchZoomEnabled { get; set; } = true;
    }

    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Initialization always reports success here, unlike WebView2, which reports failure and
        /// its exception when the runtime cannot start.
        /// </summary>
        public bool IsSuccess => true;
        public Exception? InitializationException => null;
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        public bool IsSuccess => true;
    }

    public class CoreWebView2
    {
        readonly Action navigated;
        readonly Dictionary<string, string> folders = new();

        internal CoreWebView2(Action navigated) => this.navigated = navigated;

        public CoreWebView2Settings Settings { get; } = new();

        /// <summary>The HTML of the page shown now.</summary>
        public string Html { get; private set; } = "";

        public string Source { get; private set; } = "about:blank";

        public void NavigateToString(string htmlContent)
        {
            Html = htmlContent ?? "";
            Source = "about:blank";
            navigated();
        }

        /// <summary>Local files (file: or a mapped host name) are read; other addresses show an empty page.</summary>
        public void Navigate(string uri)
        {
            Source = uri;
            Html = "";
            // The page is read and NavigationCompleted is raised at once, with success every time,
            // unlike WebView2, which loads asynchronously and reports failed navigations.
            var path = uri.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(uri).LocalPath : null;
            foreach (var (host, folder) in folders)
            {
                var prefix = "https://" + host + "/";
                if (uri.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    path = Path.Combine(folder, Uri.UnescapeDataString(uri[prefix.Length..]));
            }
            if (path != null && File.Exists(path))
                Html = File.ReadAllText(path);
            navigated();
        }

        public void SetVirtualHostNameToFolderMapping(string hostName, string folderPath, CoreWebView2HostResourceAccessKind accessKind) =>
            folders[new Uri(hostName.Contains("://") ? hostName : "https://" + hostName).Host] = folderPath;

        /// <summary>Without a script engine, only reading the document's HTML answers; other scripts answer null (JSON).</summary>
        public Task<string> ExecuteScriptAsync(string javaScript) =>
            Task.FromResult(javaScript.Contains("outerHTML") ? JsonSerializer.Serialize(Html) : "null");

        /// <summary>Nothing is rendered: the preview is a blank white page.</summary>
        public Task CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat imageFormat, Stream imageStream)
        {
            using var bitmap = new SKBitmap(320, 240);
            bitmap.Erase(SKColors.White);
            bitmap.Encode(imageStream, imageFormat == CoreWebView2CapturePreviewImageFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 90);
            return Task.CompletedTask;
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : IDisposable
    {
        readonly SynchronizationContext? context = SynchronizationContext.Current;
        IntPtr handle;

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs>? CoreWebView2InitializationCompleted;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs>? NavigationCompleted;

        /// <summary>A blank native window (an X11 window id; 0 where there is no display).</summary>
        public IntPtr Handle => handle != IntPtr.Zero ? handle : handle = StandInWindows.Create();

        public CoreWebView2? CoreWebView2 { get; private set; }

        public bool AllowExternalDrop { get; set; } = true;

        /// <summary>
        /// The environment argument is ignored, unlike WebView2, which starts the browser with that
        /// environment's user data folder.
        /// </summary>
        public Task EnsureCoreWebView2Async(CoreWebView2Environment? environment = null)
        {
            if (CoreWebView2 == null)
            {
                CoreWebView2 = new CoreWebView2(() => Raise(() => NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs())));
                Raise(() => CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs()));
            }
            return Task.CompletedTask;
        }

        public Task<string> ExecuteScriptAsync(string script) => CoreWebView2?.ExecuteScriptAsync(script) ?? Task.FromResult("null");

        void Raise(Action action)
        {
            if (context != null)
                context.Post(_ => action(), null);
            else
                action();
        }

        public void Dispose()
        {
            if (handle != IntPtr.Zero)
                User32.DestroyWindow(handle);
            handle = IntPtr.Zero;
        }
    }
}
