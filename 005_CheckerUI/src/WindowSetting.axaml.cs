/*
 * Settings window whose controls bind to the shared CheckerConfig instance. Save persists that
 * instance and closes; Cancel closes without saving. The row handlers act on the DisableApp taken
 * from the clicked control's DataContext.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Checker.Lib.Config;

namespace Checker.UI
{
    public partial class WindowSetting : Window
    {
        public WindowSetting()
        {
            DataContext = CheckerConfig.Instance;
            InitializeComponent();
        }

        public void Save(object? sender, RoutedEventArgs e)
        {
            CheckerConfig.Instance.Save();
            Close();
        }

        /// <summary>
        /// The casts throw if the sender is not a Control whose DataContext is a DisableApp.
        /// </summary>
        void OpenDisableApp(object? sender, RoutedEventArgs e) =>
            CheckerConfig.Instance.OpenDisableAppExeFile((DisableApp)((Control)sender!).DataContext!);

        void RemoveDisableApp(object? sender, RoutedEventArgs e) =>
            CheckerConfig.Instance.RemoveDisableApp((DisableApp)((Control)sender!).DataContext!);

        public void Cancel(object? sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
