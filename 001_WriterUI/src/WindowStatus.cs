/*
 * Plain mutable holder for whether the window is maximized and its bounds. WindowRect starts as a
 * zero-sized rectangle at the origin.
 */
namespace Writer.UI;

using Avalonia;
using Avalonia.Controls;

public class WindowStatus
{
    private bool _isMaximized;
    private Rect _windowRect = new(0, 0, 0, 0);

    public bool IsMaximized
    {
        get => _isMaximized;
        set => _isMaximized = value;
    }

    public Rect WindowRect
    {
        get => _windowRect;
        set => _windowRect = value;
    }
}
