/*
 * Models one rectangular mark overlay for Avalonia binding: position and size build the rectangle,
 * hover state switches between two brush pairs, and visibility needs both a visible flag and an
 * enabled flag. Changes go through ReactiveModel's notification helpers, and setters of inputs
 * that other properties derive from re-raise those dependents by name so bindings re-read them.
 */
using Avalonia;
using Avalonia.Media;
using CheckLib;
using Checker.Lib;
using Checker.Lib.Reactive;

namespace Checker.Lib;

public class MarkModel : ReactiveModel
{
    private object? _MarkData;
    private CheckResult? _CheckResult;

    /// <summary>
    /// MarkData and CheckResult are stored without raising PropertyChanged.
    /// </summary>
    public object? MarkData
    {
        get => _MarkData;
        set => _MarkData = value;
    }

    private bool _IsVisible = false;

    public bool IsVisible
    {
        // Reads false whenever IsEnabled is false, whatever was last set, so disabling hides the
        // mark while keeping the stored flag.
        get => _IsVisible && IsEnabled;
        set => RaiseAndSetIfChanged(ref _IsVisible, value);
    }
    private bool _IsEnabled = true;

    public bool IsEnabled
    {
        get => _IsEnabled;
        set
        {
            RaiseAndSetIfChanged(ref _IsEnabled, value);
            // The IsVisible getter depends on this flag, so it is re-raised as well, even when the
            // value did not change.
            this.RaisePropertyChanged(nameof(IsVisible));
        }
    }
    public CheckResult? CheckResult
    {
        get => _CheckResult;
        set => _CheckResult = value;
    }

    public IBrush Background => IsHovering ? HoverBackgroundColor : BackgroundColor;

    public IBrush Underline => IsHovering ? UnderlineHoverColor : UnderlineColor;

    bool _IsHovering = false;
    public bool IsHovering
    {
        get => _IsHovering;
        set
        {
            RaiseAndSetIfChanged(ref _IsHovering, value);
            // Both derived brushes are re-raised, so their bindings follow hovering.
            this.RaisePropertyChanged(nameof(Background));
            this.RaisePropertyChanged(nameof(Underline));
        }
    }

    /// <summary>
    /// The default brushes are red at opacity 0, 0.1, 0.5 and 0.6, so an unhovered mark has no
    /// visible fill and hovering strengthens both fill and underline.
    /// </summary>
    private IBrush _BackgroundColor = new SolidColorBrush(Colors.Red, 0);
    public IBrush BackgroundColor
    {
        get => _BackgroundColor;
        set => RaiseAndSetIfChanged(ref _BackgroundColor, value);
    } // 蒙版背景色
    private IBrush _HoverBackgroundColor = new SolidColorBrush(Colors.Red, 0.1);
    public IBrush HoverBackgroundColor
    {
        get => _HoverBackgroundColor;
        set => RaiseAndSetIfChanged(ref _HoverBackgroundColor, value);
    }
    private IBrush _UnderlineColor = new SolidColorBrush(Colors.Red, 0.5);
    public IBrush UnderlineColor
    {
        get => _UnderlineColor;
        set => RaiseAndSetIfChanged(ref _UnderlineColor, value);
    }// 蒙版下划线颜色
    private IBrush _UnderlineHoverColor = new SolidColorBrush(Colors.Red, 0.6);
    public IBrush UnderlineHoverColor
    {
        get => _UnderlineHoverColor;
        set => RaiseAndSetIfChanged(ref _UnderlineHoverColor, value);
    }
    private double? _Left = 100.0;
    public double? Left
    {
        get => _Left;
        set => RaiseAndSetIfChanged(ref _Left, value);
    }
    private double? _Top = 100.0;
    public double? Top
    {
        get => _Top;
        set => RaiseAndSetIfChanged(ref _Top, value);
    }
    private double? _Width = 100.0;
    public double? Width
    {
        get => _Width;
        set => RaiseAndSetIfChanged(ref _Width, value);
    }
    private double? _Height = 50.0;
    public double? Height
    {
        get => _Height;
        set => RaiseAndSetIfChanged(ref _Height, value);
    }

    public Rect? MarkRect
    {
        // Null coordinates become 0 here and a Rect is always built; with the defaults it is (100,
        // 100, 100, 50).
        get => new Rect(Left.GetValueOrDefault(), Top.GetValueOrDefault(), Width.GetValueOrDefault(), Height.GetValueOrDefault());
    }
}
