using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Checker.Lib;
using Checker.Lib.Config;
using Checker.UI;
using CheckerWord;
using ManagedWinapi.Accessibility;
using ManagedWinapi.Hooks;
using UiaComWrapper.Automation;
using Vanara.PInvoke;

namespace CheckerNative;

/// <summary>
/// Joins the desktop to the checker: creates the inspect helpers, hands them to WindowManager,
/// installs the accessibility, keyboard and mouse hooks and routes their events to the helper
/// that follows the focused window and to WindowManager. Close() removes the hooks.
/// </summary>
public class CheckerHost
{
    private readonly List<IInspectHelper> _inspectHelpers = new();
    private readonly WinEventHook _winEventHook = new();
    private readonly KeyboardHook _keyboardHook = new();
    private readonly MouseHook _mouseHook = new();

    public CheckerHost()
    {
        _inspectHelpers.Add(new WordInspectHelper());
        foreach (var helper in _inspectHelpers)
            WindowManager.Instance.AddInspectHelper(helper);

        _winEventHook.EventOccurred += OnWinEvent;
        _winEventHook.FocusChanged += OnFocusChanged;
        _keyboardHook.KeyIntercepted += OnKeyIntercepted;
        _mouseHook.LeftButtonDown += OnLeftButtonDown;
        _mouseHook.Wheel += OnWheel;
        _winEventHook.Start();
        _keyboardHook.Start();
        _mouseHook.Start();
    }

    /// <summary>The helper that follows a window now, if any.</summary>
    private IInspectHelper? HandledHelper => _inspectHelpers.FirstOrDefault(h => h.IsHandled());

    private void OnWinEvent(IntPtr hwnd, AccessibleEventType eventType, AccessibleObjectID objectID)
    {
        if (!CheckerConfig.Instance.IsEnabled) return;
        if (eventType == AccessibleEventType.EVENT_SYSTEM_FOREGROUND || eventType == AccessibleEventType.EVENT_OBJECT_FOCUS)
            Attach(hwnd);
        // A caret moving in a window means that window has the keyboard focus.
        else if (eventType == AccessibleEventType.EVENT_OBJECT_LOCATIONCHANGE && objectID == AccessibleObjectID.OBJID_CARET
                 && HandledHelper?.HandledHwnd != User32.GetAncestor(hwnd, User32.GetAncestorFlag.GA_ROOT).DangerousGetHandle())
            Attach(hwnd);

        var helper = HandledHelper;
        if (helper == null) return;
        helper.OnAccessibleEvent(hwnd, eventType, objectID);
        if (eventType == AccessibleEventType.EVENT_OBJECT_LOCATIONCHANGE && objectID == AccessibleObjectID.OBJID_CARET)
            helper.OnCaretPositonChangedFromEvent(helper.GetCaretPosition());
    }

    /// <summary>
    /// A window took the focus: the first helper that can handle it follows it; focus on another
    /// program's window detaches the helpers and hides the checker's windows.
    /// </summary>
    private void Attach(IntPtr hwnd)
    {
        var root = User32.GetAncestor(hwnd, User32.GetAncestorFlag.GA_ROOT).DangerousGetHandle();
        var helper = _inspectHelpers.FirstOrDefault(h => h.CanHandle(root));
        if (helper != null)
        {
            if (helper.HandleHwnd(root))
            {
                WindowManager.Instance.InspectHelper = helper;
                WindowManager.Instance.UpdateHostInfo();
            }
            return;
        }
        User32.GetWindowThreadProcessId(root, out var processId);
        if (processId == Environment.ProcessId) return;
        foreach (var h in _inspectHelpers)
            h.HandleHwnd(IntPtr.Zero);
        WindowManager.Instance.HideFloatWindow();
    }

    private void OnFocusChanged(AutomationElement element)
    {
        if (!CheckerConfig.Instance.IsEnabled) return;
        HandledHelper?.OnFocusChanged(element);
    }

    private bool OnKeyIntercepted(User32.VK key, bool isDown)
    {
        if (!CheckerConfig.Instance.IsEnabled || HandledHelper == null) return false;
        return WindowManager.Instance.OnHotkeyIntercepted(key, isDown);
    }

    private void OnLeftButtonDown(Point pt)
    {
        if (!CheckerConfig.Instance.IsEnabled || HandledHelper == null) return;
        WindowManager.Instance.OnLeftMouseIntercepted(pt);
    }

    private void OnWheel(Point pt, int delta)
    {
        if (!CheckerConfig.Instance.IsEnabled) return;
        var helper = HandledHelper;
        helper?.OnScrollEventOccurred(helper.HandledHwnd, AccessibleEventType.EVENT_SYSTEM_SCROLLINGEND, AccessibleObjectID.OBJID_CLIENT);
    }

    public void Close()
    {
        _winEventHook.EventOccurred -= OnWinEvent;
        _winEventHook.FocusChanged -= OnFocusChanged;
        _keyboardHook.KeyIntercepted -= OnKeyIntercepted;
        _mouseHook.LeftButtonDown -= OnLeftButtonDown;
        _mouseHook.Wheel -= OnWheel;
        _winEventHook.Dispose();
        _keyboardHook.Dispose();
        _mouseHook.Dispose();
    }
}
