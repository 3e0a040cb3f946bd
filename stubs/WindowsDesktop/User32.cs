// Stand-in for Vanara.PInvoke (the User32 calls the Checker makes). The calls answer about real
// windows of this desktop: the stand-in Word program's windows (through StandInDesktop.WordRegistry),
// this process's own Avalonia windows, and the pointer (X11 where there is a display).
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json.Nodes;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using StandInDesktop;

namespace Vanara.PInvoke
{
    public struct HWND : IEquatable<HWND>
    {
        readonly IntPtr handle;

        public HWND(IntPtr handle) => this.handle = handle;

        public static readonly HWND NULL = new(IntPtr.Zero);

        public IntPtr DangerousGetHandle() => handle;

        public static implicit operator HWND(IntPtr h) => new(h);
        public static implicit operator IntPtr(HWND h) => h.handle;
        public static bool operator ==(HWND a, HWND b) => a.handle == b.handle;
        public static bool operator !=(HWND a, HWND b) => a.handle != b.handle;
        public bool Equals(HWND other) => handle == other.handle;
        public override bool Equals(object? obj) => obj is HWND h && Equals(h);
        public override int GetHashCode() => handle.GetHashCode();
    }

    public struct POINT : IEquatable<POINT>
    {
        public int X;
        public int Y;

        public POINT(int x, int y) { X = x; Y = y; }

        public static bool operator ==(POINT a, POINT b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(POINT a, POINT b) => !(a == b);
        public bool Equals(POINT other) => this == other;
        public override bool Equals(object? obj) => obj is POINT p && this == p;
        public override int GetHashCode() => HashCode.Combine(X, Y);
    }

    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public RECT(int left, int top, int right, int bottom) { this.left = left; this.top = top; this.right = right; this.bottom = bottom; }
    }

    public static class User32
    {
        public enum VK : ushort
        {
            VK_BACK = 0x08, VK_TAB = 0x09, VK_RETURN = 0x0D, VK_SHIFT = 0x10, VK_CONTROL = 0x11, VK_MENU = 0x12,
            VK_ESCAPE = 0x1B, VK_SPACE = 0x20, VK_PRIOR = 0x21, VK_NEXT = 0x22, VK_END = 0x23, VK_HOME = 0x24,
            VK_LEFT = 0x25, VK_UP = 0x26, VK_RIGHT = 0x27, VK_DOWN = 0x28, VK_DELETE = 0x2E,
        }

        [Flags]
        public enum WindowStylesEx : uint
        {
            WS_EX_TRANSPARENT = 0x00000020,
            WS_EX_TOPMOST = 0x00000008,
            WS_EX_TOOLWINDOW = 0x00000080,
            WS_EX_LAYERED = 0x00080000,
            WS_EX_NOACTIVATE = 0x08000000,
        }

        public enum WindowLongFlags
        {
            GWL_EXSTYLE = -20,
            GWL_STYLE = -16,
        }

        public enum GetAncestorFlag
        {
            GA_PARENT = 1,
            GA_ROOT = 2,
            GA_ROOTOWNER = 3,
        }

        public delegate bool EnumWindowsProc(HWND hwnd, IntPtr lParam);

        static readonly Dictionary<IntPtr, Dictionary<WindowLongFlags, nint>> windowLongs = new();
        static readonly Dictionary<int, WordConnection> connections = new();

        /// <summary>The thread id is not known here and answers 1; the process id is that of the window's program (0 if unknown).</summary>
        public static uint GetWindowThreadProcessId(HWND hWnd, out uint lpdwProcessId)
        {
            if (WordRegistry.FindByHwnd(hWnd) is { } word)
                lpdwProcessId = (uint)word.Pid;
            else if (OwnWindow(hWnd) != null || StandInWindows.IsOwn(hWnd))
                lpdwProcessId = (uint)Environment.ProcessId;
            else
                lpdwProcessId = 0;
            return lpdwProcessId == 0 ? 0u : 1u;
        }

        public static HWND GetAncestor(HWND hwnd, GetAncestorFlag gaFlags)
        {
            if (WordRegistry.FindByHwnd(hwnd) is { } word)
                return (IntPtr)word.Hwnd;
            var window = OwnWindow(hwnd);
            if (window == null)
                return hwnd;
            if (gaFlags == GetAncestorFlag.GA_ROOTOWNER)
            {
                while (window.Owner is Window owner)
                    window = owner;
            }
            return window.TryGetPlatformHandle()?.Handle ?? (IntPtr)hwnd;
        }

        public static int GetClassName(HWND hWnd, StringBuilder lpClassName, int nMaxCount)
        {
            string? name = null;
            if (WordRegistry.FindByHwnd(hWnd) is { } word)
                name = word.Hwnd == hWnd ? WordRegistry.TopClass : WordRegistry.EditorClass;
            else if (OwnWindow(hWnd) is { } window)
                name = window.GetType().Name;
            if (name == null || nMaxCount <= 0)
                return 0;
            if (name.Length >= nMaxCount)
                name = name[..(nMaxCount - 1)];
            lpClassName.Clear().Append(name);
            return name.Length;
        }

        public static bool GetWindowRect(HWND hWnd, out RECT lpRect)
        {
            lpRect = default;
            try
            {
                if (WordRegistry.FindByHwnd(hWnd) is { } word)
                {
                    var reply = Word(word).Request("windows");
                    var r = reply[word.Hwnd == hWnd ? "window" : "editor"]!.AsObject();
                    int x = (int)r["x"]!, y = (int)r["y"]!;
                    lpRect = new RECT(x, y, x + (int)r["w"]!, y + (int)r["h"]!);
                    return true;
                }
            }
            catch (Exception e) when (e is IOException or InvalidOperationException or System.Net.Sockets.SocketException)
            {
                Drop(hWnd);
                return false;
            }
            // For this process's windows the rectangle covers only the client area, placed at the
            // window's position, unlike Win32, where GetWindowRect includes the frame and title
            // bar.
            if (OwnWindow(hWnd) is { } window)
            {
                var size = PixelSize.FromSize(window.ClientSize, window.RenderScaling);
                lpRect = new RECT(window.Position.X, window.Position.Y, window.Position.X + size.Width, window.Position.Y + size.Height);
                return true;
            }
            return false;
        }

        /// <summary>The document window of a stand-in Word has one child, its editing area.</summary>
        public static bool EnumChildWindows(HWND hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam)
        {
            if (WordRegistry.FindByHwnd(hWndParent) is { } word && word.Hwnd == hWndParent)
                lpEnumFunc((IntPtr)word.EditorHwnd, lParam);
            return true;
        }

        /// <summary>The pointer on the X11 screen; without a display, where it last was over a stand-in Word.</summary>
        public static bool GetCursorPos(out POINT lpPoint)
        {
            if (X11.QueryPointer(out var x, out var y))
            {
                lpPoint = new POINT(x, y);
                return true;
            }
            lpPoint = default;
            foreach (var word in WordRegistry.Running())
            {
                try
                {
                    var reply = Word(word).Request("cursor");
                    if (reply["x"] is JsonNode px)
                    {
                        lpPoint = new POINT((int)px, (int)reply["y"]!);
                        return true;
                    }
                }
                catch (Exception e) when (e is IOException or InvalidOperationException or System.Net.Sockets.SocketException)
                {
                    Drop((IntPtr)word.Hwnd);
                }
            }
            return false;
        }

        /// <summary>
        /// Only values stored earlier by SetWindowLong are answered, and anything else gives 0,
        /// unlike Win32, which reads the window's actual styles.
        /// </summary>
        public static int GetWindowLong(HWND hWnd, WindowLongFlags nIndex)
        {
            lock (windowLongs)
                return windowLongs.TryGetValue(hWnd, out var values) && values.TryGetValue(nIndex, out var v) ? (int)v : 0;
        }

        /// <summary>Stores the value; on this process's windows the extended styles take effect (top-most, no activation, click-through).</summary>
        public static nint SetWindowLong(HWND hWnd, WindowLongFlags nIndex, nint dwNewLong)
        {
            nint old;
            lock (windowLongs)
            {
                if (!windowLongs.TryGetValue(hWnd, out var values))
                    windowLongs[hWnd] = values = new();
                values.TryGetValue(nIndex, out old);
                values[nIndex] = dwNewLong;
            }
            // A GWL_STYLE value, or an extended style for a window that is not this process's own,
            // is only stored here, unlike Win32, where SetWindowLong applies it to the window.
            // Clearing WS_EX_TRANSPARENT again does not restore pointer input.
            if (nIndex == WindowLongFlags.GWL_EXSTYLE && OwnWindow(hWnd) is { } window)
            {
                var style = (WindowStylesEx)(uint)dwNewLong;
                window.Topmost = style.HasFlag(WindowStylesEx.WS_EX_TOPMOST);
                window.ShowActivated = !style.HasFlag(WindowStylesEx.WS_EX_NOACTIVATE);
                if (style.HasFlag(WindowStylesEx.WS_EX_TRANSPARENT))
                    X11.PassInputThrough(hWnd);
            }
            return old;
        }

        /// <summary>
        /// Only handles made by StandInWindows.Create are destroyed here, and any other handle
        /// gives false, unlike Win32, where DestroyWindow also destroys other windows that the
        /// calling thread created.
        /// </summary>
        public static bool DestroyWindow(HWND hWnd) => StandInWindows.Destroy(hWnd);

        static WordConnection Word(WordEntry word)
        {
            lock (connections)
            {
                if (!connections.TryGetValue(word.Pid, out var c))
                    connections[word.Pid] = c = new WordConnection(word.Port);
                return c;
            }
        }

        static void Drop(IntPtr hwnd)
        {
            lock (connections)
            {
                foreach (var pid in connections.Keys.ToList())
                {
                    connections[pid].Dispose();
                    connections.Remove(pid);
                }
            }
        }

        /// <summary>One of this process's Avalonia windows (looked up on the UI thread only).</summary>
        static Window? OwnWindow(IntPtr hwnd)
        {
            if (hwnd == IntPtr.Zero || Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop
                || !Dispatcher.UIThread.CheckAccess())
                return null;
            return desktop.Windows.FirstOrDefault(w => w.TryGetPlatformHandle()?.Handle == hwnd);
        }
    }

    /// <summary>Blank native child windows made by this process (the web view's host window).</summary>
    static class StandInWindows
    {
        static readonly HashSet<IntPtr> own = new();

        public static IntPtr Create()
        {
            var h = X11.CreateBlankWindow();
            if (h != IntPtr.Zero)
                lock (own) own.Add(h);
            return h;
        }

        public static bool IsOwn(IntPtr h) { lock (own) return own.Contains(h); }

        public static bool Destroy(IntPtr h)
        {
            lock (own)
                if (!own.Remove(h))
                    return false;
            X11.DestroyWindow(h);
            return true;
        }
    }

    /// <summary>The few Xlib calls behind the stand-in (only where DISPLAY is set).</summary>
    static class X11
    {
        const string Lib = "libX11.so.6";
        static IntPtr display;
        static bool tried;

        [DllImport(Lib)] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport(Lib)] static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport(Lib)] static extern int XQueryPointer(IntPtr display, IntPtr w, out IntPtr root, out IntPtr child, out int rootX, out int rootY, out int winX, out int winY, out uint mask);
        [DllImport(Lib)] static extern IntPtr XCreateSimpleWindow(IntPtr display, IntPtr parent, int x, int y, uint width, uint height, uint borderWidth, nuint border, nuint background);
        [DllImport(Lib)] static extern int XDestroyWindow(IntPtr display, IntPtr w);
        [DllImport(Lib)] static extern int XFlush(IntPtr display);
        [DllImport("libXext.so.6")] static extern void XShapeCombineRectangles(IntPtr display, IntPtr w, int kind, int x, int y, IntPtr rects, int n, int op, int ordering);

        static IntPtr Display()
        {
            if (!tried)
            {
                tried = true;
                if (OperatingSystem.IsLinux() && !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                {
                    try { display = XOpenDisplay(IntPtr.Zero); }
                    catch (DllNotFoundException) { }
                }
            }
            return display;
        }

        public static bool QueryPointer(out int x, out int y)
        {
            x = y = 0;
            lock (Lib)
            {
                var d = Display();
                return d != IntPtr.Zero && XQueryPointer(d, XDefaultRootWindow(d), out _, out _, out x, out y, out _, out _, out _) != 0;
            }
        }

        public static IntPtr CreateBlankWindow()
        {
            lock (Lib)
            {
                var d = Display();
                if (d == IntPtr.Zero)
                    return IntPtr.Zero;
                var w = XCreateSimpleWindow(d, XDefaultRootWindow(d), 0, 0, 1, 1, 0, 0, 0xFFFFFF);
                XFlush(d);
                return w;
            }
        }

        public static void DestroyWindow(IntPtr w)
        {
            lock (Lib)
            {
                var d = Display();
                if (d == IntPtr.Zero)
                    return;
                XDestroyWindow(d, w);
                XFlush(d);
            }
        }

        /// <summary>An empty input shape: pointer input passes through the window.</summary>
        public static void PassInputThrough(IntPtr w)
        {
            lock (Lib)
            {
                var d = Display();
                if (d == IntPtr.Zero)
                    return;
                try
                {
                    XShapeCombineRectangles(d, w, 2, 0, 0, IntPtr.Zero, 0, 0, 0);
                    XFlush(d);
                }
                catch (DllNotFoundException) { }
            }
        }
    }
}
