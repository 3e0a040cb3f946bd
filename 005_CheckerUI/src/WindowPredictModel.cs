/*
 * Holds the display state for a prediction window: text, styling, a list of items with a current
 * index, previous/next enable flags and size limits. Every property setter stores its value
 * through the base class's RaiseAndSetIfChanged, except WindowManagerModel, which assigns its
 * field directly. IsExtended also drives BorderThickness and BackgroundColor. The constructor
 * captures the shared window manager model, and two properties are excluded from System.Text.Json
 * serialization.
 */
using Avalonia;
using Avalonia.Media;
using Checker.Lib.Reactive;
using System.Text.Json.Serialization;

namespace Checker.UI;

public class WindowPredictModel : ReactiveModel
{
    private string? _text;
    /// <summary>
    /// Defaults are a fixed green brush parsed from a hex string, font size 15, and text bounded to
    /// 300 high by 1000 wide.
    /// </summary>
    private IBrush? _foreground = new SolidColorBrush(Color.Parse("#108548"));
    private FontFamily _fontFamily;
    private double _fontSize = 15;
    /// <summary>
    /// Index, PrevEnabled and NextEnabled are set independently; nothing in this class keeps them
    /// in step with Items.
    /// </summary>
    private List<string?> _items = new List<string?>();
    private int _index;
    private bool _prevEnabled;
    private bool _nextEnabled;
    private double _textMaxHeight = 300;
    private double _textMaxWidth = 1000;
    private bool _isExtended;
    private Thickness _borderThickness = new Thickness(0);

    private ISolidColorBrush _backgroundColor = Brushes.Transparent;

    public string? Text
    {
        get => _text;
        set => RaiseAndSetIfChanged(ref _text, value);
    }

    public IBrush? Foreground
    {
        get => _foreground;
        set => RaiseAndSetIfChanged(ref _foreground, value);
    }

    public FontFamily FontFamily
    {
        get => _fontFamily;
        set => RaiseAndSetIfChanged(ref _fontFamily, value);
    }

    public double FontSize
    {
        get => _fontSize;
        set => RaiseAndSetIfChanged(ref _fontSize, value);
    }

    public List<string?> Items
    {
        get => _items;
        set => RaiseAndSetIfChanged(ref _items, value);
    }

    public int Index
    {
        get => _index;
        set => RaiseAndSetIfChanged(ref _index, value);
    }

    public bool PrevEnabled
    {
        get => _prevEnabled;
        set => RaiseAndSetIfChanged(ref _prevEnabled, value);
    }

    public bool NextEnabled
    {
        get => _nextEnabled;
        set => RaiseAndSetIfChanged(ref _nextEnabled, value);
    }

    public double TextMaxHeight
    {
        get => _textMaxHeight;
        set => RaiseAndSetIfChanged(ref _textMaxHeight, value);
    }

    public double TextMaxWidth
    {
        get => _textMaxWidth;
        set => RaiseAndSetIfChanged(ref _textMaxWidth, value);
    }

    [JsonIgnore]
    public bool IsExtended
    {
        get => _isExtended;
        set
        {
            // Border and background are reassigned on every set, even when the value is unchanged.
            // True gives a white panel with a 1-unit border; false gives a borderless, transparent
            // one.
            RaiseAndSetIfChanged(ref _isExtended, value);
            if (_isExtended)
            {
                BorderThickness = new Thickness(1);
                BackgroundColor = Brushes.White;
            }
            else
            {
                BorderThickness = new Thickness(0);
                BackgroundColor = Brushes.Transparent;
            }
        }
    }

    public Thickness BorderThickness
    {
        get => _borderThickness;
        set => RaiseAndSetIfChanged(ref _borderThickness, value);
    }

    public ISolidColorBrush BackgroundColor
    {
        get => _backgroundColor;
        set => RaiseAndSetIfChanged(ref _backgroundColor, value);
    }

    private WindowManagerModel _windowManagerModel;
    [JsonIgnore]
    public WindowManagerModel WindowManagerModel
    {
        get => _windowManagerModel;
        // Plain assignment with no change notification, unlike the other properties.
        set { _windowManagerModel = value; }
    }

    public WindowPredictModel()
    {
        // Takes the Model current on the WindowManager singleton at construction; a later change
        // to that singleton's Model is not picked up unless this property is set again.
        WindowManagerModel = WindowManager.Instance.Model;
    }
}
