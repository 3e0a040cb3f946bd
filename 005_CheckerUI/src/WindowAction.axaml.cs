/*
 * Shows a prompt to accept or reject the current mark: pressing the pointer drags the window, and
 * either button disables the mark, reports it to the shared WindowManager and hides the window. On
 * opening, Win32 extended styles keep the window on top without taking activation.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Vanara.PInvoke;
using static Vanara.PInvoke.User32;
using HWND = Vanara.PInvoke.HWND;

namespace Checker.UI;

public partial class WindowAction : Window
{
    public WindowActionModel Model { get; set; } = null!;


    public WindowAction()
    {
        Model = new WindowActionModel();
        DataContext = Model;
        // Styles need the native handle, so they are applied once the window opens; SetWinStyle
        // changes nothing when no handle is available.
        Opened += (sender, e) =>
        {
            SetWinStyle();
        };
        InitializeComponent();
    }

    private void OnMouseMove(object? sender, PointerPressedEventArgs e)
    {
        BeginMoveDrag(e);
    }

    private void Accept(object sender, RoutedEventArgs e)
    {
        if (Model.MarkModel != null)
        {
            Model.MarkModel.IsEnabled = false;
        }

        // A null MarkModel skips disabling but is still passed on.
        WindowManager.Instance.CheckAccept(Model.MarkModel);
        Hide();
    }

    private void Reject(object sender, RoutedEventArgs e)
    {
        if (Model.MarkModel != null)
        {
            Model.MarkModel.IsEnabled = false;
        }

        WindowManager.Instance.CheckReject(Model.MarkModel);
        Hide();
    }

    public void SetWinStyle()
    {
        TopLevel? window = GetTopLevel(this);

        var handle = window?.TryGetPlatformHandle()?.Handle;
        if (handle == null) { return; }

        HWND hwnd = new HWND(handle.Value);
        nint winStyle = GetWindowLong(hwnd, WindowLongFlags.GWL_EXSTYLE);
        // ORing keeps existing styles while adding no-activate, tool-window and topmost behaviour.
        winStyle |= (nint)(WindowStylesEx.WS_EX_NOACTIVATE | WindowStylesEx.WS_EX_TOOLWINDOW | WindowStylesEx.WS_EX_TOPMOST);
        SetWindowLong(hwnd, WindowLongFlags.GWL_EXSTYLE, winStyle);
        BTNReject?.Focus();
    }
}
