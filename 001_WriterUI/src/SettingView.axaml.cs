/*
 * Settings view bound to the shared WriterConfig instance; its button resets the text control
 * settings.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Writer.UI
{
    public partial class SettingView: UserControl
    {
        public SettingView()
        {
            // Assigned before InitializeComponent, so the markup's bindings start out against this
            // shared instance.
            DataContext = WriterConfig.Instance;
            InitializeComponent();
        }

        private void Button_OnClick(object? sender, RoutedEventArgs e)
        {
            WriterConfig.Instance.TextControlConfig.Reset();
        }
    }
}
