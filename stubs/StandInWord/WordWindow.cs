// Stand-in for Word's document window: a text box over the file, where a person types, selects and
// scrolls (Ctrl+S saves). It serves the object model of stubs/WindowsDesktop over a loopback socket
// (see StandInDesktop.WordLink) and sends its events: selection, activation, size, focus, moves,
// scrolls, caret moves, keys and pointer. Positions count "\r" for each line break, as Word does.
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ManagedWinapi.Accessibility;
using StandInDesktop;

namespace StandInWord;

public class WordWindow : Window
{
    readonly string path;
    readonly TextBox box;
    readonly TcpListener listener = new(IPAddress.Loopback, 0);
    readonly List<Subscriber> subscribers = new();
    // Set when an object-model call is queued: a key waiting for the hooks serves it at once.
    readonly AutoResetEvent queued = new(false);
    readonly List<int[]> edits = new();
    readonly DispatcherTimer moveEnd, scrollEnd;
    string lastText;
    int version;
    long keyId;
    bool modelEdit, selPending, moving, scrolling;
    PixelPoint? cursor;
    WordEntry? entry;

    record Subscriber(TcpClient Client, StreamReader Reader, StreamWriter Writer, bool Keys);

    public WordWindow(string path)
    {
        this.path = path;
        Title = Path.GetFileName(path) + " - Word";
        Width = 800;
        Height = 600;
        lastText = File.Exists(path) ? File.ReadAllText(path).Replace("\r\n", "\n").Replace('\r', '\n') : "";
        box = new TextBox
        {
            Text = lastText, AcceptsReturn = true, AcceptsTab = true, TextWrapping = TextWrapping.Wrap,
            FontSize = 16, Padding = new Thickness(48, 24), BorderThickness = new Thickness(0), NewLine = "\n",
        };
        Content = box;

        moveEnd = new DispatcherTimer(TimeSpan.FromMilliseconds(250), DispatcherPriority.Normal, (_, _) =>
        {
            moveEnd!.Stop();
            moving = false;
            Win(AccessibleEventType.EVENT_SYSTEM_MOVESIZEEND, Top, AccessibleObjectID.OBJID_WINDOW);
            Win(AccessibleEventType.EVENT_OBJECT_LOCATIONCHANGE, Top, AccessibleObjectID.OBJID_WINDOW);
            Send(new JsonObject { ["ev"] = "size" });
        });
        scrollEnd = new DispatcherTimer(TimeSpan.FromMilliseconds(200), DispatcherPriority.Normal, (_, _) =>
        {
            scrollEnd!.Stop();
            scrolling = false;
            Win(AccessibleEventType.EVENT_SYSTEM_SCROLLINGEND, Editor, AccessibleObjectID.OBJID_CLIENT);
        });

        box.PropertyChanged += (_, e) =>
        {
            if (e.Property == TextBox.TextProperty)
                TextChangedByUser();
            else if (e.Property == TextBox.SelectionStartProperty || e.Property == TextBox.SelectionEndProperty || e.Property == TextBox.CaretIndexProperty)
                SelectionChanged();
        };
        box.TemplateApplied += (_, e) =>
        {
            if (e.NameScope.Find<ScrollViewer>("PART_ScrollViewer") is { } scroll)
                scroll.ScrollChanged += (_, _) => Moving(ref scrolling, scrollEnd, AccessibleEventType.EVENT_SYSTEM_SCROLLINGSTART, Editor);
        };
        Activated += (_, _) => ReportActive();
        Deactivated += (_, _) => Send(new JsonObject { ["ev"] = "deactivate" });
        PositionChanged += (_, _) => Moving(ref moving, moveEnd, AccessibleEventType.EVENT_SYSTEM_MOVESIZESTART, Top);
        Resized += (_, _) => Moving(ref moving, moveEnd, AccessibleEventType.EVENT_SYSTEM_MOVESIZESTART, Top);
        PropertyChanged += (_, e) =>
        {
            if (e.Property == WindowStateProperty)
                Win(WindowState == WindowState.Minimized ? AccessibleEventType.EVENT_SYSTEM_MINIMIZESTART : AccessibleEventType.EVENT_SYSTEM_MINIMIZEEND, Top, AccessibleObjectID.OBJID_WINDOW);
        };
        AddHandler(KeyDownEvent, (_, e) => Key(e, true), RoutingStrategies.Tunnel, true);
        AddHandler(KeyUpEvent, (_, e) => Key(e, false), RoutingStrategies.Tunnel, true);
        AddHandler(PointerPressedEvent, (_, e) =>
        {
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
                Mouse("down", e);
            // Where no window manager activates the window (xvfb), a click into it counts as taking the focus.
            if (!IsActive)
                ReportActive();
        }, RoutingStrategies.Tunnel, true);
        AddHandler(PointerMovedEvent, (_, e) => Mouse("move", e), RoutingStrategies.Tunnel, true);
        AddHandler(PointerWheelChangedEvent, (_, e) => Mouse("wheel", e, (int)(e.Delta.Y * 120)), RoutingStrategies.Tunnel, true);

        Opened += (_, _) =>
        {
            // Where the platform gives no handle, as when headless, a number made from the process
            // id is used instead, unlike Word, whose window always has a real Win32 handle.
            long hwnd = TryGetPlatformHandle()?.Handle ?? 0;
            if (hwnd == 0)
                hwnd = 0x40000000 + Environment.ProcessId;
            listener.Start();
            entry = new WordEntry(Environment.ProcessId, ((IPEndPoint)listener.LocalEndpoint).Port, hwnd);
            WordRegistry.Register(entry);
            new Thread(Accept) { IsBackground = true, Name = "stand-in Word server" }.Start();
            box.Focus();
        };
        Closed += (_, _) =>
        {
            WordRegistry.Unregister(Environment.ProcessId);
            listener.Stop();
        };
    }

    IntPtr Top => (IntPtr)(entry?.Hwnd ?? 0);
    IntPtr Editor => (IntPtr)(entry?.EditorHwnd ?? 0);

    string ModelText => (box.Text ?? "").Replace('\n', '\r');

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Avalonia.Input.Key.S && e.KeyModifiers == KeyModifiers.Control)
        {
            File.WriteAllText(path, box.Text ?? "");
            e.Handled = true;
        }
        base.OnKeyDown(e);
    }

    // ---- events -------------------------------------------------------------------------------

    void Send(JsonObject ev)
    {
        var line = ev.ToJsonString();
        foreach (var s in subscribers.ToList())
        {
            try { s.Writer.WriteLine(line); }
            catch (Exception e) when (e is IOException or ObjectDisposedException) { subscribers.Remove(s); }
        }
    }

    void ReportActive()
    {
        Send(new JsonObject { ["ev"] = "activate" });
        Win(AccessibleEventType.EVENT_SYSTEM_FOREGROUND, Top, AccessibleObjectID.OBJID_WINDOW);
        Win(AccessibleEventType.EVENT_OBJECT_FOCUS, Editor, AccessibleObjectID.OBJID_CLIENT);
    }

    /// <summary>
    /// Accessibility events reach subscribers as JSON lines on their sockets and not through the
    /// system's WinEvent hooks, which is where Word's window events come from.
    /// </summary>
    void Win(AccessibleEventType type, IntPtr hwnd, AccessibleObjectID obj) =>
        Send(new JsonObject { ["ev"] = "win", ["hwnd"] = (long)hwnd, ["type"] = (uint)type, ["obj"] = (uint)obj });

    void Moving(ref bool flag, DispatcherTimer end, AccessibleEventType start, IntPtr hwnd)
    {
        if (!flag && entry != null)
        {
            flag = true;
            Win(start, hwnd, hwnd == Top ? AccessibleObjectID.OBJID_WINDOW : AccessibleObjectID.OBJID_CLIENT);
        }
        end.Stop();
        end.Start();
    }

    void SelectionChanged()
    {
        if (selPending)
            return;
        selPending = true;
        Dispatcher.UIThread.Post(() =>
        {
            selPending = false;
            Win(AccessibleEventType.EVENT_OBJECT_LOCATIONCHANGE, Editor, AccessibleObjectID.OBJID_CARET);
            // Changes made through the object model raise no selection event (the caller made them).
            if (!modelEdit)
                Send(new JsonObject { ["ev"] = "sel" });
        });
    }

    /// <summary>Records a typed edit as [version, position, removed, inserted].</summary>
    void TextChangedByUser()
    {
        var text = box.Text ?? "";
        if (text.Contains('\r'))
        {
            // One character a line break, so that positions match those of the object model.
            box.Text = text.Replace("\r\n", "\n").Replace('\r', '\n');
            return;
        }
        if (modelEdit || text == lastText)
        {
            lastText = text;
            return;
        }
        int p = 0;
        while (p < text.Length && p < lastText.Length && text[p] == lastText[p])
            p++;
        int s = 0;
        while (s < text.Length - p && s < lastText.Length - p && text[^(s + 1)] == lastText[^(s + 1)])
            s++;
        Record(p, lastText.Length - p - s, text.Length - p - s);
        lastText = text;
    }

    void Record(int pos, int removed, int inserted)
    {
        edits.Add([++version, pos, removed, inserted]);
        if (edits.Count > 2000)
            edits.RemoveRange(0, 1000);
    }

    /// <summary>
    /// Only keys pressed while this window has focus reach the hooks, unlike a low-level keyboard
    /// hook, which sees keys meant for every window.
    /// </summary>
    void Key(KeyEventArgs e, bool down)
    {
        int vk = VirtualKey(e.Key);
        if (vk == 0)
            return;
        var ev = new JsonObject { ["ev"] = "key", ["id"] = ++keyId, ["vk"] = vk, ["down"] = down };
        long id = (long)ev["id"]!;
        Send(ev);
        // A hook that swallows the key keeps it from the document, as a low-level keyboard hook does.
        // While the hooks answer, the object model's calls are still served, as Word does.
        var hooks = subscribers.Where(s => s.Keys).ToList();
        var handled = Task.Run(() => hooks.Count(s =>
        {
            try
            {
                // Each hook has 300 ms to answer, and a timeout ends its wait as not handled, much
                // as Windows passes a key on when a low-level hook takes longer than its timeout.
                s.Client.ReceiveTimeout = 300;
                string? line;
                while ((line = s.Reader.ReadLine()) != null)
                {
                    var reply = JsonNode.Parse(line)!.AsObject();
                    if ((long)reply["id"]! == id)
                        return (bool)reply["handled"]!;
                }
            }
            catch (IOException) { }
            return false;
        }) > 0);
        while (!handled.IsCompleted)
        {
            WaitHandle.WaitAny([((IAsyncResult)handled).AsyncWaitHandle, queued]);
            Dispatcher.UIThread.RunJobs(DispatcherPriority.Send);
        }
        if (handled.Result)
            e.Handled = true;
    }

    /// <summary>
    /// Only letters, digits and the keys listed here map to a virtual-key code; any other key gives
    /// 0 and is neither reported nor offered to the hooks, whereas a real hook gets every key.
    /// </summary>
    static int VirtualKey(Key key) => key switch
    {
        >= Avalonia.Input.Key.A and <= Avalonia.Input.Key.Z => 'A' + (key - Avalonia.Input.Key.A),
        >= Avalonia.Input.Key.D0 and <= Avalonia.Input.Key.D9 => '0' + (key - Avalonia.Input.Key.D0),
        Avalonia.Input.Key.Back => 0x08, Avalonia.Input.Key.Tab => 0x09, Avalonia.Input.Key.Enter => 0x0D,
        Avalonia.Input.Key.LeftShift or Avalonia.Input.Key.RightShift => 0x10,
        Avalonia.Input.Key.LeftCtrl or Avalonia.Input.Key.RightCtrl => 0x11,
        Avalonia.Input.Key.LeftAlt or Avalonia.Input.Key.RightAlt => 0x12,
        Avalonia.Input.Key.Escape => 0x1B, Avalonia.Input.Key.Space => 0x20, Avalonia.Input.Key.PageUp => 0x21,
        Avalonia.Input.Key.PageDown => 0x22, Avalonia.Input.Key.End => 0x23, Avalonia.Input.Key.Home => 0x24,
        Avalonia.Input.Key.Left => 0x25, Avalonia.Input.Key.Up => 0x26, Avalonia.Input.Key.Right => 0x27,
        Avalonia.Input.Key.Down => 0x28, Avalonia.Input.Key.Delete => 0x2E,
        _ => 0,
    };

    void Mouse(string kind, PointerEventArgs e, int delta = 0)
    {
        var p = this.PointToScreen(e.GetPosition(this));
        cursor = p;
        Send(new JsonObject { ["ev"] = "mouse", ["kind"] = kind, ["x"] = p.X, ["y"] = p.Y, ["delta"] = delta });
    }

    // ---- the object model's requests ------------------------------------------------------------

    void Accept()
    {
        try
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }
        catch (Exception e) when (e is SocketException or ObjectDisposedException) { }
    }

    void Serve(TcpClient client)
    {
        try
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream);
            var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                var req = JsonNode.Parse(line)!.AsObject();
                if ((string?)req["op"] == "subscribe")
                {
                    Dispatcher.UIThread.Post(() => subscribers.Add(new Subscriber(client, reader, writer, (bool?)req["keys"] == true)));
                    return;
                }
                JsonObject reply;
                try
                {
                    var call = Dispatcher.UIThread.InvokeAsync(() => Handle(req), DispatcherPriority.Send);
                    queued.Set();
                    reply = call.GetAwaiter().GetResult();
                }
                catch (Exception e) { reply = new JsonObject { ["error"] = e.Message }; }
                writer.WriteLine(reply.ToJsonString());
            }
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException or SocketException) { }
        client.Dispose();
    }

    JsonObject Handle(JsonObject req)
    {
        int length = box.Text?.Length ?? 0;
        int S(string key) => Math.Clamp((int?)req[key] ?? 0, 0, length);
        switch ((string?)req["op"])
        {
            case "info":
                return new JsonObject
                {
                    ["v"] = version, ["length"] = length,
                    ["sel"] = new JsonArray(Math.Min(box.SelectionStart, box.SelectionEnd), Math.Max(box.SelectionStart, box.SelectionEnd)),
                    ["visible"] = IsVisible && WindowState != WindowState.Minimized,
                };
            case "text":
                return new JsonObject { ["v"] = version, ["text"] = ModelText };
            case "edits":
                int since = (int?)req["since"] ?? 0;
                return new JsonObject { ["v"] = version, ["edits"] = new JsonArray(edits.Where(e => e[0] > since).Select(e => (JsonNode)new JsonArray(e.Select(n => (JsonNode)n).ToArray())).ToArray()) };
            case "set":
            {
                int s = S("s"), e = Math.Max(s, S("e"));
                var insert = ((string?)req["text"] ?? "").Replace('\r', '\n');
                int a = Math.Min(box.SelectionStart, box.SelectionEnd), b = Math.Max(box.SelectionStart, box.SelectionEnd);
                int Map(int x) => x <= s ? x : x >= e ? x + insert.Length - (e - s) : s + insert.Length;
                ModelChange(() =>
                {
                    box.Text = box.Text![..s] + insert + box.Text[e..];
                    Record(s, e - s, insert.Length);
                    box.SelectionStart = Map(a);
                    box.SelectionEnd = Map(b);
                });
                return new JsonObject { ["v"] = version };
            }
            case "select":
            {
                int s = S("s"), e = S("e");
                ModelChange(() =>
                {
                    box.SelectionStart = s;
                    box.SelectionEnd = e;
                });
                return new JsonObject { ["v"] = version };
            }
            case "point":
                return Point(S("s"), S("e"));
            case "windows":
                return new JsonObject { ["window"] = Rect(this), ["editor"] = Rect(box) };
            case "cursor":
                // Gives the last pointer position seen over this window, or an empty object before
                // there is one, unlike the system cursor position, which is known anywhere on the
                // screen.
                return cursor is { } c ? new JsonObject { ["x"] = c.X, ["y"] = c.Y } : new JsonObject();
            case "activate":
                if (WindowState == WindowState.Minimized)
                    WindowState = WindowState.Normal;
                Activate();
                box.Focus();
                if (!IsActive)
                    ReportActive();
                return new JsonObject();
            default:
                throw new InvalidOperationException("unknown request " + req["op"]);
        }
    }

    void ModelChange(Action change)
    {
        modelEdit = true;
        change();
        lastText = box.Text ?? "";
        Dispatcher.UIThread.Post(() => modelEdit = false, DispatcherPriority.Background);
    }

    /// <summary>The screen rectangle (pixels) of the text [s, e); for an empty range, the caret there.</summary>
    JsonObject Point(int s, int e)
    {
        var presenter = box.GetVisualDescendants().OfType<TextPresenter>().FirstOrDefault();
        if (presenter == null)
            return new JsonObject { ["x"] = 0, ["y"] = 0, ["w"] = 0, ["h"] = 0 };
        var layout = presenter.TextLayout;
        var rects = e > s ? layout.HitTestTextRange(s, e - s).ToList() : [];
        var caret = layout.HitTestTextPosition(s);
        var r = rects.Count > 0 ? rects.Aggregate((u, x) => u.Union(x)) : caret.WithWidth(0);
        var tl = presenter.PointToScreen(r.TopLeft);
        var br = presenter.PointToScreen(r.BottomRight);
        return new JsonObject { ["x"] = tl.X, ["y"] = tl.Y, ["w"] = br.X - tl.X, ["h"] = br.Y - tl.Y };
    }

    static JsonObject Rect(Visual v)
    {
        var tl = v.PointToScreen(default);
        var br = v.PointToScreen(new Point(v.Bounds.Width, v.Bounds.Height));
        return new JsonObject { ["x"] = tl.X, ["y"] = tl.Y, ["w"] = br.X - tl.X, ["h"] = br.Y - tl.Y };
    }
}
