using System;
using System.Reflection;
using Avalonia;
using Avalonia.Media.Imaging;
using Checker.Lib.Reactive;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Interactivity;
using Checker.Lib;
using Ursa.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;
using Checker.Lib.Config;
using Checker.UI.Properties;

namespace Checker.UI;

public class WindowAboutModel : ReactiveModel
{
    private string _version = "";
    public string Version
    {
        get => _version;
        set => RaiseAndSetIfChanged(ref _version, value);
    }

    private string _productName = "";
    public string ProductName
    {
        get => _productName;
        set => RaiseAndSetIfChanged(ref _productName, value);
    }

    public string CopyRight
    {
        get => Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? "";
    }

    private WindowIcon? _appIcon;
    public WindowIcon? AppIcon
    {
        get => _appIcon;
        set => RaiseAndSetIfChanged(ref _appIcon, value);
    }

    private Bitmap? _appLogo;
    public Bitmap? AppLogo
    {
        get => _appLogo;
        set => RaiseAndSetIfChanged(ref _appLogo, value);
    }
}

public partial class WindowAbout : Window
{
    private WindowAboutModel mModel;
    public WindowAboutModel Model
    {
        get => mModel;
        set => mModel = value;
    }

    public string ProductName
    {
        get => Model.ProductName;
        set => Model.ProductName = value;
    }

    public WindowAbout()
    {
        // The model must exist before ProductName or the bindings are touched, since both read
        // through Model.
        mModel = new WindowAboutModel();
        // Version is null when the assembly has no version, so the version text is then left
        // empty.
        Model.Version = GetType().Assembly.GetName().Version?.ToString();
        Model.ProductName = Resource.AlsaVioExcelAddin;
        // The same icon asset feeds both the window icon and the logo bitmap.
        Model.AppIcon = new WindowIcon(AssetLoader.Open(new Uri("avares://Checker.UI/Assets/App.ico")));
        Model.AppLogo = new Avalonia.Media.Imaging.Bitmap(AssetLoader.Open(new Uri("avares://Checker.UI/Assets/App.ico")));
        // DataContext is set before InitializeComponent so the compiled bindings resolve
        // against this model on first load.
        DataContext = Model;
        InitializeComponent();
    }

    private void OnOk(object? sender, global::Avalonia.Interactivity.RoutedEventArgs e)
    {
        Close();
    }

    private void OnUrlClick(object? sender, global::Avalonia.Interactivity.RoutedEventArgs e)
    {
        UtilLib.OpenUrl(ConstDefine.UrlHome);
    }
}
