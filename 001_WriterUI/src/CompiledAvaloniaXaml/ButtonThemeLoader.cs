using Avalonia;
using Avalonia.Controls;

namespace CompiledAvaloniaXaml
{
    /// <summary>
    /// Gives the status bar's button theme that App.axaml declares.
    /// </summary>
    internal static class ButtonThemeLoader
    {
        public static object Build(IServiceProvider serviceProvider) =>
            Application.Current?.FindResource("StatusBarButtonTheme");
    }
}
