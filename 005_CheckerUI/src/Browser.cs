/*
 * Hosts a WinForms WebView2 browser as a native child window inside an Avalonia layout, and
 * exposes its settings as bindable styled properties. CreateNativeControlCore builds the WebView2,
 * creates a browser environment with its own user data folder, and then starts core initialization
 * on the UI thread. Until that initialization finishes, HTML given through HtmlContent or SetHtml
 * is only stored. WebView_InitializationCompleted then applies the embedded-mode settings and the
 * folder mapping, replays the stored HTML and raises OnInitializationCompleted. Screenshot, source
 * and navigation calls do nothing or return null before that point, and DestroyNativeControlCore
 * tears everything down so the next creation starts fresh.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Vanara.PInvoke;
using Avalonia;
using Avalonia.Platform;
using Avalonia.Controls;
using Avalonia.Threading;
using Checker.Lib.Config;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

namespace Checker.UI;

public class Browser : NativeControlHost
{
    /// <summary>
    /// SetHtml reads this at each call; when true, it inserts a base element and a
    /// Content-Security-Policy meta tag into the page head.
    /// </summary>
    public static readonly StyledProperty<bool> IsEditableProperty =
        AvaloniaProperty.Register<Browser, bool>(nameof(IsEditable), false);
    /// <summary>
    /// Read only once, in WebView_InitializationCompleted, so changing it afterwards leaves the
    /// browser settings as they were.
    /// </summary>
    public static readonly StyledProperty<bool> IsEmbeddedProperty =
        AvaloniaProperty.Register<Browser, bool>(nameof(IsEmbedded), false, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);
    /// <summary>
    /// Used both as the base href and, through new Uri(HostName).Host, as the mapped host name, so
    /// it must be an absolute URI.
    /// </summary>
    public static readonly StyledProperty<string> HostNameProperty =
       AvaloniaProperty.Register<Browser, string>(nameof(HostName), "https://gardezo-hostnamedefine/hoge", defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    /// <summary>
    /// Local folder served under the host of HostName; the mapping is made only when both values
    /// are non-empty.
    /// </summary>
    public static readonly StyledProperty<string?> FolderPathProperty =
       AvaloniaProperty.Register<Browser, string?>(nameof(FolderPath), default, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

    public static readonly StyledProperty<string?> HtmlContentProperty =
        AvaloniaProperty.Register<Browser, string?>(nameof(HtmlContent), default, defaultBindingMode: Avalonia.Data.BindingMode.OneWay);
   
    public delegate void InitializationCompleted();
    /// <summary>
    /// Raised after the settings, the folder mapping and the replay of stored HTML have been
    /// applied.
    /// </summary>
    public event InitializationCompleted OnInitializationCompleted;

    public delegate void NavigationCompleted();
    /// <summary>
    /// Raised for every navigation the WebView2 completes, including pages loaded by
    /// NavigateToString.
    /// </summary>
    public event NavigationCompleted OnNavigationCompleted;

    public bool IsEditable
    {
        get => GetValue(IsEditableProperty);
        set => SetValue(IsEditableProperty, value);
    }
    public bool IsEmbedded
    {
        get => GetValue(IsEmbeddedProperty);
        set => SetValue(IsEmbeddedProperty, value);
    }

    public string? HostName
    {
        get => GetValue(HostNameProperty);
        set => SetValue(HostNameProperty, value);
    }

    public string? FolderPath
    {
        get => GetValue(FolderPathProperty);
        set => SetValue(FolderPathProperty, value);
    }
    
    public string? HtmlContent
    {
        get => GetValue(HtmlContentProperty);
        set => SetValue(HtmlContentProperty, value);
    }


    static Browser()
    {
        // One class handler for all instances: a change calls SetHtml on the Browser it was made on.
        HtmlContentProperty.Changed.AddClassHandler<Browser, string?>((browser, e) =>
        {
            browser.SetHtml(e.NewValue.Value);
        });
    }

    /// <summary>
    /// Null before CreateNativeControlCore and after DestroyNativeControlCore; even when set, its
    /// CoreWebView2 stays null until initialization completes.
    /// </summary>
    private WebView2? _webView;
    /// <summary>
    /// HTML waiting for initialization; it is cleared once WebView_InitializationCompleted has
    /// replayed it.
    /// </summary>
    private string? _html;
    
    protected override IPlatformHandle CreateNativeControlCore(IPlatformHandle parent)
    {
        _webView = new WebView2();
        // Handlers are attached before initialization starts, so the completion event cannot be
        // missed.
        _webView.CoreWebView2InitializationCompleted += WebView_InitializationCompleted;
        _webView.NavigationCompleted += WebView_NavigationCompleted;

        // Example: a root of C:\cfg and a title of X give the user data folder C:\cfg\X_.
        var userData = Path.Combine(
                ConfigManager.Instance.ConfigSaveRootPath,
                App.Localizer.TitleName + "_");
        var webview2EnvironmentTask = CoreWebView2Environment.CreateAsync(null, userData, null);
        // The continuation runs off the UI thread, so the WebView2 is touched only through
        // Dispatcher.UIThread.Invoke.
        _ = webview2EnvironmentTask.ContinueWith((environment) =>
        {
            Dispatcher.UIThread.Invoke(() =>
            {
                _ = _webView.EnsureCoreWebView2Async(environment.Result);
            });
        });

        // Reading Handle creates the WinForms window if needed, and Avalonia parents that window
        // as the native child.
        return new PlatformHandle(_webView.Handle, nameof(Browser));
    }

      /// <summary>
      /// Before CoreWebView2 is ready the HTML is only stored; WebView_InitializationCompleted replays it
      /// later. A later call before then overwrites the stored value.
      /// </summary>
      public void SetHtml(string? html)
    {
        if(_webView?.CoreWebView2 != null)
        {
            string? apply = html;
            if(IsEditable && !string.IsNullOrEmpty(apply))
            {
                // The match is exact and case-sensitive, so "<HEAD>" or "<head lang=...>" takes
                // this branch and gets a second, prepended head.
                if(!apply.Contains("<head>"))
                {
                    // The base element resolves relative links against HostName, so they reach the
                    // folder mapped in WebView_InitializationCompleted.
                    apply = "<head><base href=\"" + HostName + "\"/><meta http-equiv=\"Content-Security-Policy\" content=\"connect-src * 'unsafe-inline'; img-src * data: blob: 'unsafe-inline'; font-src * data: blob: 'unsafe-inline';\"></head>" + apply;
                }
                else
                {
                    // Replace inserts the tags after every "<head>" occurrence, not only the
                    // first.
                    apply = apply.Replace("<head>","<head><base href=\""+HostName+"\"/><meta http-equiv=\"Content-Security-Policy\" content=\"connect-src * 'unsafe-inline'; img-src * data: blob: 'unsafe-inline'; font-src * data: blob: 'unsafe-inline';\">");
                }
            }
            _webView?.CoreWebView2?.NavigateToString(apply);
        }
        else
        {
            _html = html;
        }
    }


    public async Task<string?> GetSourceCodeAsync()
    {
        if (_webView?.CoreWebView2 == null)
            return null;

        // ExecuteScriptAsync returns the result JSON-encoded, so the markup arrives as a quoted
        // JSON string literal with escapes.
        var source = await _webView.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML;");
        if (string.IsNullOrEmpty(source))
            return null;
        // Deserializing removes the JSON quoting; for example "\"<html>..\"" becomes <html>...
        return JsonSerializer.Deserialize<string>(source);
    }

    public void Navigate(string url)
    {
        _webView?.CoreWebView2?.Navigate(url);
    }

    public void CopyAll()
    {
        // Both scripts are started without awaiting: selectAll then copy puts the whole page on
        // the clipboard, and the second call clears the visible selection.
        _ = _webView?.ExecuteScriptAsync("document.execCommand('selectAll');document.execCommand('copy');");
        _ = _webView?.ExecuteScriptAsync("window.getSelection().removeAllRanges();");
    }

    public async Task<Bitmap?> GetScreenshotAsync()
    {
        MemoryStream stream = new();
        // Before initialization completes there is nothing to capture.
        if (_webView?.CoreWebView2 == null)
        {
            return null;
        }
        // The preview is written into the stream as PNG data.
        await _webView.CoreWebView2.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, stream);

        if (stream != null && stream.Length > 0)
        {
            // The capture leaves the stream at its end; the image is read from the start.
            stream.Position = 0;
            return new Bitmap(stream);
        }
        return null;
    }

    private void WebView_InitializationCompleted(object? sender, CoreWebView2InitializationCompletedEventArgs args)
    {
        // Embedded mode turns off the browser's own keys, menus, dialogs, dev tools, error page,
        // zoom, status bar and file drops.
        if (IsEmbedded)
        {
            if (_webView?.CoreWebView2?.Settings != null)
            {
                _webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                _webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                _webView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
                _webView.CoreWebView2.Settings.AreDevToolsEnabled = false;
                _webView.CoreWebView2.Settings.IsBuiltInErrorPageEnabled = false;
                _webView.CoreWebView2.Settings.IsZoomControlEnabled = false;
                _webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
                _webView.CoreWebView2.Settings.IsPinchZoomEnabled = false;
                _webView.AllowExternalDrop = false;
            }
        }
        // The mapping is made only once, here, so FolderPath and HostName changes after
        // initialization have no effect. HostName is the base address of the page; the mapping
        // takes its host name alone.
        if (!string.IsNullOrEmpty(FolderPath) && !string.IsNullOrEmpty(HostName))
        {
            _webView?.CoreWebView2?.SetVirtualHostNameToFolderMapping(new Uri(HostName).Host, FolderPath, CoreWebView2HostResourceAccessKind.DenyCors);
        }
        // Goes through SetHtml so the IsEditable head insertion also applies to HTML stored before
        // the browser was ready.
        if (!string.IsNullOrEmpty(_html))
        {
            SetHtml(_html);
            _html = null;
        }

        OnInitializationCompleted?.Invoke();
    }

    private void WebView_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs args)
    {
        OnNavigationCompleted?.Invoke();
    }

    /// <summary>
    /// Destroys the native window through User32 directly, then unhooks and disposes the WebView2
    /// object; a new one is made if the control is shown again.
    /// </summary>
    protected override void DestroyNativeControlCore(IPlatformHandle control)
    {
        if (_webView != null)
        {
            _ = User32.DestroyWindow(_webView.Handle);
            _webView.CoreWebView2InitializationCompleted -= WebView_InitializationCompleted;
            _webView.NavigationCompleted -= WebView_NavigationCompleted;
            _webView.Dispose();
            _webView = null;
        }
    }
}
