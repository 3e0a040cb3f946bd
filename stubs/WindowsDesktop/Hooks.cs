// Stand-in for the accessibility (WinEvent), low-level keyboard and low-level mouse hooks of Windows:
// they report what happens in the running stand-in Word programs (stubs/StandInWord), which send their
// focus, moves, scrolls, caret moves, keys and pointer to every hook over StandInDesktop.WordWatcher.
// Window and mouse events are raised on the synchronization context of the thread that called Start
// (the UI thread); key events on a background thread, because their answer is awaited by the Word.
using System.Drawing;
using System.Text.Json.Nodes;
using ManagedWinapi.Accessibility;
using StandInDesktop;
using UiaComWrapper.Automation;
using Vanara.PInvoke;
using ManagedWinapi.Hooks;

namespace ManagedWinapi.Accessibility
{
    public delegate void WinEventHandler(IntPtr hwnd, AccessibleEventType eventType, AccessibleObjectID objectID);

    public delegate void FocusChangedHandler(AutomationElement element);

    /// <summary>Reports window events (foreground, focus, move/size, scroll, minimize, location/caret changes).</summary>
    public sealed class WinEventHook : IDisposable
    {
        WordWatcher? watcher;

        public event WinEventHandler? EventOccurred;

        /// <summary>Raised with EVENT_OBJECT_FOCUS, for the element that took the focus.</summary>
        public event FocusChangedHandler? FocusChanged;

        public void Start()
        {
            var context = SynchronizationContext.Current;
            watcher ??= new WordWatcher((_, ev) =>
            {
                if ((string?)ev["ev"] != "win")
                    return;
                IntPtr hwnd = (IntPtr)(long)ev["hwnd"]!;
                var type = (AccessibleEventType)(uint)ev["type"]!;
                var obj = (AccessibleObjectID)(uint)ev["obj"]!;
                HookEvents.Raise(context, () =>
                {
                    EventOccurred?.Invoke(hwnd, type, obj);
                    if (type == AccessibleEventType.EVENT_OBJECT_FOCUS)
                        FocusChanged?.Invoke(new AutomationElement(hwnd));
                });
            });
        }

        public void Stop()
        {
            watcher?.Dispose();
            watcher = null;
        }

        public void Dispose() => Stop();
    }
}

namespace ManagedWinapi.Hooks
{
    /// <summary>Return true to swallow the key (the Word then does not see it).</summary>
    public delegate bool KeyInterceptedHandler(User32.VK key, bool isDown);

    public sealed class KeyboardHook : IDisposable
    {
        WordWatcher? watcher;

        public event KeyInterceptedHandler? KeyIntercepted;

        public void Start()
        {
            watcher ??= new WordWatcher((_, _) => { }, (_, ev) =>
            {
                bool swallow = false;
                foreach (KeyInterceptedHandler h in KeyIntercepted?.GetInvocationList() ?? [])
                    swallow |= h((User32.VK)(ushort)ev["vk"]!, (bool)ev["down"]!);
                return swallow;
            });
        }

        public void Stop()
        {
            watcher?.Dispose();
            watcher = null;
        }

        public void Dispose() => Stop();
    }

    /// <summary>Points are in screen pixels.</summary>
    public sealed class MouseHook : IDisposable
    {
        WordWatcher? watcher;

        public event Action<Point>? LeftButtonDown;
        public event Action<Point>? Moved;
        /// <summary>The point and the wheel delta (120 a notch, positive away from the user).</summary>
        public event Action<Point, int>? Wheel;

        public void Start()
        {
            var context = SynchronizationContext.Current;
            watcher ??= new WordWatcher((_, ev) =>
            {
                if ((string?)ev["ev"] != "mouse")
                    return;
                var pt = new Point((int)ev["x"]!, (int)ev["y"]!);
                Action? raise = (string?)ev["kind"] switch
                {
                    "down" => () => LeftButtonDown?.Invoke(pt),
                    "move" => () => Moved?.Invoke(pt),
                    "wheel" => () => Wheel?.Invoke(pt, (int)ev["delta"]!),
                    _ => null,
                };
                if (raise != null)
                    HookEvents.Raise(context, raise);
            });
        }

        public void Stop()
        {
            watcher?.Dispose();
            watcher = null;
        }

        public void Dispose() => Stop();
    }

    static class HookEvents
    {
        public static void Raise(SynchronizationContext? context, Action raise)
        {
            if (context != null)
                context.Post(_ => raise(), null);
            else
                raise();
        }
    }
}
