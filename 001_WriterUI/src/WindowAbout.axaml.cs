/*
 * Holds the About dialog's bindable model and window. The constructor fills in product name and
 * version, then sets the model as DataContext before loading the XAML. The OK handler closes the
 * dialog.
 */
using System;
using Avalonia.Controls;
using System.Reflection;
using ReactiveUI;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace Writer.UI
{
    public class WindowAboutModel : ReactiveObject
    {
        private string version;
        private string productName = "";
        private WindowIcon appIcon;
        private Bitmap appLogo;

        public string Version { get { return version; } set { this.RaiseAndSetIfChanged(ref version, value); } }

        public string ProductName { get { return productName; } set { this.RaiseAndSetIfChanged(ref productName, value); } }

        public string CopyRight => Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? "";

        public WindowIcon AppIcon { get { return appIcon; } set { this.RaiseAndSetIfChanged(ref appIcon, value); } }
        public Bitmap AppLogo { get { return appLogo; } set { this.RaiseAndSetIfChanged(ref appLogo, value); } }
    }
}

namespace Writer.UI
{
    public partial class WindowAbout : Window
    {
        public WindowAboutModel Model { get; } = new WindowAboutModel();

        public WindowAbout()
        {
            Model.ProductName = Properties.Resource.AppName;
            Model.Version = GetType().Assembly.GetName().Version?.ToString();
            DataContext = Model;
            InitializeComponent();
        }

        private void OnOk(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            Close();
        }
    }
}
