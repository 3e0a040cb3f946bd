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
