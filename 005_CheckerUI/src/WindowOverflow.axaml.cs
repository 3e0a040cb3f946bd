/*
 * Shows a full-screen overlay that lets mouse input pass through and draws a ControlMark on its
 * canvas for each visible MarkModel. Mark controls are pooled: cleared marks are hidden and kept
 * for reuse instead of being removed from the canvas. A 200 ms timer polls the cursor and sets
 * IsHovering on every mark whose rectangle contains it. A caret change or an intercepted left
 * click shows a WindowAction popup under the innermost mark at that point. Opened is subscribed
 * before the XAML loads, and the marks are created in that handler, once the canvas exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Timers;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Checker.Lib;
using Vanara.PInvoke;
using static Vanara.PInvoke.User32;
using Timer = System.Timers.Timer;
using DrawingPoint = System.Drawing.Point;
using DrawingRectangle = System.Drawing.Rectangle;

namespace Checker.UI;

public class WindowOverflow : Window
{
    private Avalonia.Controls.Canvas? _canvasMask;
    private Timer? _cursorTimer;
    private WindowAction? _captionWindow;
    private List<ControlMark> _lstUsedControlMark;
    private List<ControlMark> _lstRemovedControlMark;
    private readonly WindowOverflowModel _model;

    public WindowOverflowModel Model => _model;

    private POINT? _cursorPosition;

    public WindowOverflow()
    {
        _lstUsedControlMark = [];
        _lstRemovedControlMark = [];
        _model = new WindowOverflowModel();
        this.DataContext = this.Model;
        Opened += WindowOverflow_OnOpened;
        InitializeComponent();
        CreateAndStartCursorTimer();
    }

    /// <summary>
    /// 截取鼠标左键消息并弹出块标记窗口
    /// </summary>
    public void OnLeftMouseIntercepted(DrawingPoint pt)
    {
        // The click becomes a 1×1 rectangle, so the caret and click paths share one lookup.
        WindowCaretPositonChangEvent(new DrawingRectangle(pt.X, pt.Y, 1, 1));
    }
    
    public void CaretPositonChangeEvent(DrawingRectangle? caretRect)
    {
        WindowCaretPositonChangEvent(caretRect);
    }

    private void WindowCaretPositonChangEvent(DrawingRectangle? caretRect)
    {
        // The popup is hidden when the overlay is hidden, there are no marks, or no caret position
        // was given.
        if (!IsVisible || _model.MarkModels.Count <= 0 || caretRect == null)
        {
            _captionWindow?.Hide();
            return;
        }
        // 如果坐标点在窗口范围内，则无需再进行其他操作
        var pt = new Avalonia.Point(caretRect.Value.X, caretRect.Value.Y);
        // A point that falls inside the popup that is already shown leaves it open, so moving into
        // the popup does not close or move it.
        if (_captionWindow != null && _captionWindow.IsVisible)
        {
            var rect = new Avalonia.Rect(_captionWindow.Position.X, _captionWindow.Position.Y,
                _captionWindow.Width, _captionWindow.Height);
            if (rect.Contains(new Avalonia.Point(caretRect.Value.Left, caretRect.Value.Top))) return;
        }
        
        var lstFilteredMarkControl = new List<ControlMark>();
        Avalonia.Rect? rectControlMarkMax = null;
        // The innermost match wins. With outer (0,0,100,100) then inner (10,10,20,20) and point
        // (15,15), outer is taken first; inner lies inside it, so the list is cleared and only
        // inner remains. If inner came first, outer is simply appended, and marks[0] is still
        // inner.
        foreach (var mark in _lstUsedControlMark)
        {
            if (mark.Model?.IsVisible != true) continue;
            var maxRect = mark.Model?.MarkRect;
            if (maxRect == null) continue;
            // The hit area is widened by one pixel on each side and starts one pixel higher than
            // the mark.
            var rectControl = new Avalonia.Rect(maxRect.Value.Left - 1, maxRect.Value.Top - 1, maxRect.Value.Width + 2,
                maxRect.Value.Height);
            if (rectControl.Contains(pt))
            {
                if (rectControlMarkMax == null)
                {
                    rectControlMarkMax = maxRect;
                }
                else
                {
                    if (rectControlMarkMax.Value.Contains(maxRect.Value))
                    {
                        lstFilteredMarkControl.Clear();
                        rectControlMarkMax = maxRect;
                    }
                }
                lstFilteredMarkControl.Add(mark);
            }
        }
        
        if (lstFilteredMarkControl.Count > 0)
        {
            ShowCaptionWindow(lstFilteredMarkControl);
        }
        else
        {
            _captionWindow?.Hide();
        }
    }
    
    /// <summary>
    /// The popup only ever shows marks[0], placed at its left edge, directly below its bottom edge.
    /// </summary>
    private void ShowCaptionWindow(List<ControlMark> marks)
    {
        PixelPoint? captionWindowPosition = null;
        if (_captionWindow == null)
        {
            _captionWindow = new WindowAction();
            // The handler is attached only when the popup is created. It applies the position
            // again once the window has opened, then unsubscribes, so it runs on the first opening
            // only.
            _captionWindow.Opened += CaptionPopupWindow_OnOpened;
        }
        
        if (_captionWindow == null || marks.Count <= 0 ||marks[0].Model?.Left == null || marks[0].Model?.Top == null ||
            marks[0].Model?.Height == null || !marks[0].IsVisible)
        {
            return;
        }
        // Raw model values are used here, without render scaling. For example, Left 40, Top 100
        // and Height 20 place the popup at (40, 120).
        int pWindowX = (int)marks[0].Model!.Left!.Value;
        int pWindowY = (int)(marks[0].Model!.Top!.Value + marks[0].Model!.Height!.Value);
        captionWindowPosition = new PixelPoint(pWindowX, pWindowY);

        void CaptionPopupWindow_OnOpened(object? sender, EventArgs e)
        {
            if (captionWindowPosition != null)
            {
                _captionWindow!.Position = captionWindowPosition.Value;
            }
            _captionWindow!.Opened -= CaptionPopupWindow_OnOpened;
        }

        _captionWindow.Position = captionWindowPosition.Value;
        _captionWindow.Model.CheckResult = marks[0].Model?.CheckResult;
        _captionWindow.Model.MarkModel = marks[0].Model;
        _captionWindow.Show();
    }
    
    private void CreateAndStartCursorTimer()
    {
        // Elapsed fires every 200 ms on a thread-pool thread. OnCursorTimerElapsed therefore hands
        // the work to the UI thread.
        _cursorTimer = new Timer(200);
        _cursorTimer.Elapsed += OnCursorTimerElapsed;
        _cursorTimer.AutoReset = true;
        _cursorTimer.Enabled = true;
    }

    public override void Hide()
    {
        // The popup is closed and discarded, so the next display creates a new one and attaches
        // the Opened handler again.
        _captionWindow?.Close();
        _captionWindow = null;
        base.Hide();
    }

    /// <summary>
    /// This is declared with new, so the timer is stopped only when Close is called through a
    /// WindowOverflow reference.
    /// </summary>
    public new void Close()
    {
        _cursorTimer?.Close();
        base.Close();
    }

    private void OnCursorTimerElapsed(Object source, ElapsedEventArgs e)
    {
        Program.RunInUIThread(MainTimer_OnTick);
    }

    /// <summary>
    /// 窗体进行预处理
    /// </summary>
    private void WindowOverflow_OnOpened(object? sender, EventArgs e)
    {
        MakeThisWindowClickThrough();
        CreateMarkControl();
        // The overlay sits at the origin, sized to the working area minus 100 pixels of height.
        Position = new PixelPoint(0, 0);
        var screen = Screens.ScreenFromWindow(this);
        if (screen != null)
        {
            var rect = screen.WorkingArea;
            Width = rect.Width;
            Height = rect.Height - 100;
        }
    }
    
    /// <summary>
    /// Takes the most recently pooled control, or creates one and adds it to the canvas. If the
    /// canvas was not found, a new control is not attached to anything.
    /// </summary>
    private ControlMark? GetUnUsedControlMark(MarkModel model)
    {
        if (_lstRemovedControlMark.Count == 0)
        {
            var cmMarkControl = new ControlMark
            {
                DataContext = model,
            };
            _canvasMask?.Children.Add(cmMarkControl);
            return cmMarkControl;
        }
        else
        {
            var cmMarkControl = _lstRemovedControlMark.Last();
            _lstRemovedControlMark.Remove(cmMarkControl);
            cmMarkControl.DataContext = model;
            return cmMarkControl;
        }
    }

    private void CreateMarkControl()
    {
        // 因为SetProcessDpiAwarenessContext的函数调用DPI设置为DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2.，获取到的位置坐标会有偏差，需要手动计算。
        double renderScale = this.RenderScaling;
        foreach (var model in _model.MarkModels)
        {
            // A mark drawn already (the overlay opened again) keeps its one control.
            if (!model.IsVisible || _lstUsedControlMark.Any(c => c.Model == model)) continue;
            var markControl = GetUnUsedControlMark(model);
            if (markControl == null) continue;
            // 设置属性
            markControl.IsVisible = true;
            markControl.DataContext = model;
            markControl.Model = model;
            // 计算位置
            markControl.Width = model.Width.GetValueOrDefault()/renderScale;
            markControl.Height = model.Height.GetValueOrDefault()/renderScale;
            Canvas.SetLeft(markControl, model.Left.GetValueOrDefault()/renderScale);
            Canvas.SetTop(markControl, model.Top.GetValueOrDefault()/renderScale);
            _lstUsedControlMark?.Add(markControl);
        }
    }

    private void MakeThisWindowClickThrough()
    {
        // Without a platform handle the styles are left unchanged; this runs from Opened, after
        // the native window exists.
        var handle = GetTopLevel(this)?.TryGetPlatformHandle();
        if (handle == null)
        {
            return;
        }
        var nHwd = new HWND(handle.Handle);
        
        // 设置窗口样式
        const int WS_EX_LAYERED = 0x00080000;
        const int WS_EX_TRANSPARENT = 0x00000020;
        nint nExStyle = GetWindowLong(nHwd, WindowLongFlags.GWL_EXSTYLE);
        // Layered plus transparent lets clicks reach the windows below. No-activate keeps focus
        // where it was, tool window keeps the overlay off the taskbar, and topmost keeps it above
        // other windows.
        nint nChangedExStyle = nExStyle | WS_EX_LAYERED | WS_EX_TRANSPARENT | (int)WindowStylesEx.WS_EX_NOACTIVATE
                               | (int)WindowStylesEx.WS_EX_TOOLWINDOW | (int)WindowStylesEx.WS_EX_TOPMOST;
        SetWindowLong(nHwd, WindowLongFlags.GWL_EXSTYLE,nChangedExStyle);
    }
    
    /// <summary>
    /// ClearAllMark returns every current control to the pool, and CreateMarkControl then draws the
    /// new models from that pool.
    /// </summary>
    public void UpdateMarkModel(List<MarkModel> markModels)
    {
        // 移除之前模型，清空变量
        ClearAllMark();
        // 创建新的模型
        Model.SetMarkModels(markModels);
        CreateMarkControl();
    }

    /// <summary>
    /// Controls stay in the canvas and are only hidden. Used ones move into the removed list, where
    /// GetUnUsedControlMark can take them again.
    /// </summary>
    public void ClearAllMark()
    {
        Model.SetMarkModels(new List<MarkModel>());
        foreach (var mark in _lstRemovedControlMark)
        {
            mark.IsVisible = false;
        }
        foreach (var mark in _lstUsedControlMark)
        {
            mark.IsVisible = false;
            _lstRemovedControlMark.Add(mark);
        }
        this._lstUsedControlMark.Clear();
    }

    private void MainTimer_OnTick()
    {
        GetCursorPos(out POINT p);
        // Nothing is done while the cursor has not moved since the last tick.
        if (_cursorPosition == p)
        {
            return;
        }

        _cursorPosition = p;
        var pPoint = new Avalonia.Point(p.X, p.Y);
        foreach (var model in _model.MarkModels)
        {
            // Screen coordinates are compared with the model rectangle without scaling, and
            // missing values count as 0.
            var rectMarkModel = new Avalonia.Rect(model.Left.GetValueOrDefault(), model.Top.GetValueOrDefault(),
                model.Width.GetValueOrDefault(), model.Height.GetValueOrDefault());
            if (rectMarkModel.Contains(pPoint))
            {
                model.IsHovering = true;
            }
            else
            {
                model.IsHovering = false;
            }
        }
    } 
    
    public void InitializeComponent(bool loadXaml = true, bool attachDevTools = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
        _canvasMask = this.FindNameScope()?.Find<Avalonia.Controls.Canvas>("CanvasMask");
    }
}
