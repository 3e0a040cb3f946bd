/*
 * Maps a XAML resource path to a new instance of the matching application, window or control type.
 * The two-argument TryLoad tests the path against a fixed chain of strings and returns the first
 * match, or null if none matches. The one-argument overload forwards to it with a null service
 * provider. Only the avares App branch uses the provider.
 */
namespace CompiledAvaloniaXaml
{
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public class XamlTypeLoader
    {
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static object TryLoad(global::System.IServiceProvider serviceProvider, string uri)
        {
            // Comparison is ordinal and ignores case, but nothing else is normalised, so the
            // leading slash must match exactly: "/app.AXAML" matches, while
            // "/Views/MainWindow.axaml" matches no branch and yields null. A null uri equals none
            // of the strings and also yields null.
            if (global::System.StringComparer.OrdinalIgnoreCase.Equals(uri, "/App.axaml"))
            {
                return new global::Writer.UI.App();
            }
            else if (global::System.StringComparer.OrdinalIgnoreCase.Equals(uri, "/Views/WindowAbout.axaml"))
            {
                return new global::Writer.UI.WindowAbout();
            }
            else if (global::System.StringComparer.OrdinalIgnoreCase.Equals(uri, "/Views/WindowLogin.axaml"))
            {
                return new global::Writer.UI.WindowLogin();
            }
            else if (global::System.StringComparer.OrdinalIgnoreCase.Equals(uri, "Controls/EditorArea.axaml"))
            {
                return new global::Writer.UI.EditorArea();
            }
            else if (global::System.StringComparer.OrdinalIgnoreCase.Equals(uri, "Controls/HexControl.axaml"))
            {
                return new global::Writer.UI.HexControl();
            }
            else if (global::System.StringComparer.OrdinalIgnoreCase.Equals(uri, "Controls/FileExplorerControl.axaml"))
            {
                return new global::Writer.UI.FileExplorerControl();
            }
            else if (global::System.StringComparer.OrdinalIgnoreCase.Equals(uri, "Controls/HistoryView.axaml"))
            {
                return new global::Writer.UI.HistoryView();
            }
            else if (global::System.StringComparer.OrdinalIgnoreCase.Equals(uri, "Views/MainWindow.axaml"))
            {
                return new global::Writer.UI.MainWindow();
            }
            else if (global::System.StringComparer.OrdinalIgnoreCase.Equals(uri, "Controls/SettingView.axaml"))
            {
                return new global::Writer.UI.SettingView();
            }
            else if (global::System.StringComparer.OrdinalIgnoreCase.Equals(uri, "Views/SettingWindow.axaml"))
            {
                return new global::Writer.UI.SettingWindow();
            }
            else if (global::System.StringComparer.OrdinalIgnoreCase.Equals(uri, "UI/StatusAndZoom.axaml"))
            {
                // Matching is by path alone, so this path produces the StatusBarControl type even
                // though the file and type names differ.
                return new global::Writer.UI.StatusBarControl();
            }
            else if (global::System.StringComparer.OrdinalIgnoreCase.Equals(uri, "UI/ZoomControl.axaml"))
            {
                return new global::Writer.UI.ZoomControl();
            }
            else if (global::System.StringComparer.OrdinalIgnoreCase.Equals(uri, "avares://Writer.UI/App.axaml"))
            {
                // This is the one branch that reads serviceProvider, wrapping it in a root
                // provider before building the button theme. Calls through the one-argument
                // overload pass null here.
                return global::CompiledAvaloniaXaml.ButtonThemeLoader.Build(global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.CreateRootServiceProviderV3(serviceProvider));
            }
            // Null tells the caller that no known path matched.
            return default;
        }
        
        [global::System.Runtime.CompilerServices.MethodImpl(
                    global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static object TryLoad(string path)
        {
            // Supplies no service provider, so only the avares App branch sees any difference from
            // the two-argument call.
            return XamlTypeLoader.TryLoad((global::System.IServiceProvider)null, path);
        }
    }
}
