// Stand-in for NetOffice.WordApi (Word's object model): the members the Checker calls, working on the
// document of a running stand-in Word program (stubs/StandInWord) through StandInDesktop.WordConnection.
// Paragraphs end with "\r" as in Word; a range follows the edits made before or inside it.
using System.Net;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using NetOffice.WordApi.Enums;
using StandInDesktop;

namespace NetOffice.WordApi.Enums
{
    public enum WdInformation { wdActiveEndAdjustedPageNumber = 1, wdActiveEndPageNumber = 3 }
    public enum WdFindWrap { wdFindStop = 0, wdFindContinue = 1 }
    public enum WdReplace { wdReplaceNone = 0, wdReplaceOne = 1, wdReplaceAll = 2 }
    public enum WdCollapseDirection { wdCollapseEnd = 0, wdCollapseStart = 1 }
}

namespace NetOffice.WordApi
{
    public delegate void Application_WindowSelectionChangeEventHandler(Selection Sel);
    public delegate void Application_WindowEventHandler(Document Doc, Window Wn);

    public class Application : IDisposable
    {
        internal readonly WordConnection Connection;
        readonly WordEntry entry;
        readonly SynchronizationContext? context = SynchronizationContext.Current;
        readonly Document document;
        readonly Window window;
        WordEventStream? events;
        Application_WindowSelectionChangeEventHandler? selectionChange;
        Application_WindowEventHandler? activate, deactivate, size;

        Application(WordEntry entry)
        {
            this.entry = entry;
            Connection = new WordConnection(entry.Port);
            document = new Document(this);
            window = new Window(this, (int)entry.Hwnd);
        }

        /// <summary>One Application for each stand-in Word program running now.</summary>
        public static List<Application> GetActiveInstances()
        {
            var list = new List<Application>();
            foreach (var e in WordRegistry.Running())
            {
                try { list.Add(new Application(e)); }
                catch (System.Net.Sockets.SocketException) { }
            }
            return list;
        }

        /// <summary>Throws when the Word program has gone.</summary>
        public Document ActiveDocument { get { Connection.Request("info"); return document; } }
        public Window ActiveWindow => window;
        public Selection Selection => window.Selection;

        /// <summary>
        /// The factor is fixed at 96 pixels per inch and fVertical is ignored, unlike Word, which
        /// uses the screen's resolution.
        /// </summary>
        public float PointsToPixels(float points, object? fVertical = null) => points * 96f / 72f;

        public event Application_WindowSelectionChangeEventHandler WindowSelectionChangeEvent { add { Listen(); selectionChange += value; } remove => selectionChange -= value; }
        public event Application_WindowEventHandler WindowActivateEvent { add { Listen(); activate += value; } remove => activate -= value; }
        public event Application_WindowEventHandler WindowDeactivateEvent { add { Listen(); deactivate += value; } remove => deactivate -= value; }
        public event Application_WindowEventHandler WindowSizeEvent { add { Listen(); size += value; } remove => size -= value; }

        void Listen()
        {
            if (events != null)
                return;
            events = new WordEventStream(entry, (_, ev) =>
            {
                Action? raise = (string?)ev["ev"] switch
                {
                    "sel" => () => selectionChange?.Invoke(window.Selection),
                    "activate" => () => activate?.Invoke(document, window),
                    "deactivate" => () => deactivate?.Invoke(document, window),
                    "size" => () => size?.Invoke(document, window),
                    _ => null,
                };
                if (raise == null)
                    return;
                // Word raises its events on the thread that subscribed (the UI thread).
                if (context != null)
                    context.Post(_ => raise(), null);
                else
                    raise();
            });
        }

        public void Dispose()
        {
            events?.Dispose();
            Connection.Dispose();
        }
    }

    public class Document
    {
        internal readonly Application App;
        readonly List<int[]> edits = new();
        internal int Version;

        internal Document(Application app) => App = app;

        public Application Application => App;

        public Range Range(object? Start = null, object? End = null)
        {
            var text = Text();
            int s = Math.Clamp(Start is int a ? a : 0, 0, text.Length);
            int e = Math.Clamp(End is int b ? b : text.Length, s, text.Length);
            return new Range(this, s, e);
        }

        public Range Content => Range();

        internal string Text() => Sync(App.Connection.Request("text"))["text"]!.GetValue<string>();

        /// <summary>Replaces [start, end) and answers the version after the edit.</summary>
        internal int Replace(int start, int end, string text) =>
            (int)Sync(App.Connection.Request("set", new JsonObject { ["s"] = start, ["e"] = end, ["text"] = text.Replace("\r\n", "\r") }))["v"]!;

        /// <summary>Fetches the edits this side has not seen yet (the reply tells the version now).</summary>
        internal JsonObject Sync(JsonObject reply)
        {
            int v = (int)reply["v"]!;
            if (v > Version)
            {
                var r = App.Connection.Request("edits", new JsonObject { ["since"] = Version });
                foreach (var ed in r["edits"]!.AsArray())
                    edits.Add(ed!.AsArray().Select(n => (int)n!).ToArray());
                Version = Math.Max(v, (int)r["v"]!);
            }
            return reply;
        }

        /// <summary>Moves a range over the edits made after its version: [v, pos, removed, inserted].</summary>
        internal (int, int) Follow(int start, int end, ref int version)
        {
            foreach (var ed in edits)
            {
                if (ed[0] <= version)
                    continue;
                int p = ed[1], r = ed[2], i = ed[3];
                int ns = start < p || (start == p && r > 0) ? start : start >= p + r ? start + i - r : p;
                int ne = end <= p ? end : end >= p + r ? end + i - r : p + i;
                start = ns;
                end = Math.Max(ns, ne);
            }
            version = Version;
            return (start, end);
        }
    }

    public class Range
    {
        readonly Document doc;
        int start, end, version;

        internal Range(Document doc, int start, int end)
        {
            this.doc = doc;
            this.start = start;
            this.end = end;
            version = doc.Version;
        }

        public Document Document => doc;
        public Application Application => doc.App;

        /// <summary>
        /// Setting Start beyond End leaves End where it was, unlike Word, which moves End to the
        /// new Start.
        /// </summary>
        public int Start { get { Refresh(); return start; } set { Refresh(); start = value; } }
        public int End { get { Refresh(); return end; } set { Refresh(); end = value; } }

        public string Text
        {
            get
            {
                var text = doc.Text();
                Follow();
                return text[Math.Min(start, text.Length)..Math.Min(end, text.Length)];
            }
            set
            {
                Refresh();
                version = doc.Replace(start, end, value ?? "");
                doc.Follow(0, 0, ref version);
                end = start + (value ?? "").Replace("\r\n", "\r").Length;
            }
        }

        /// <summary>
        /// Unit and Count are ignored: the whole range is cleared and 1 is always answered, unlike
        /// Word, which deletes by unit and answers how many units it deleted.
        /// </summary>
        public int Delete(object? Unit = null, object? Count = null)
        {
            Text = "";
            return 1;
        }

        public void InsertBefore(string Text)
        {
            Refresh();
            int e = end;
            version = doc.Replace(start, start, Text);
            doc.Follow(0, 0, ref version);
            end = e + Text.Length;
        }

        public void InsertAfter(string Text)
        {
            Refresh();
            version = doc.Replace(end, end, Text);
            doc.Follow(0, 0, ref version);
            end += Text.Length;
        }

        public Paragraphs Paragraphs
        {
            get
            {
                var text = doc.Text();
                Follow();
                return new Paragraphs(doc, text, start, end);
            }
        }

        public Find Find => new(this);

        /// <summary>
        /// Each read gives a new format whose values change nothing in the document, unlike Word,
        /// where ParagraphFormat reads and sets the range's paragraph formatting.
        /// </summary>
        public ParagraphFormat ParagraphFormat => new();

        /// <summary>Pages of the stand-in Word hold <see cref="ParagraphsPerPage"/> paragraphs each.</summary>
        public object? Information(WdInformation Type)
        {
            if (Type != WdInformation.wdActiveEndPageNumber && Type != WdInformation.wdActiveEndAdjustedPageNumber)
                return null;
            var text = doc.Text();
            Follow();
            int marks = text.Take(Math.Max(0, Math.Min(end, text.Length) - 1)).Count(c => c == '\r');
            return marks / ParagraphsPerPage + 1;
        }

        public const int ParagraphsPerPage = 30;

        public void Select() => doc.App.Selection.SetRange(Start, End);

        public void Collapse(object? Direction = null)
        {
            Refresh();
            if (Direction is WdCollapseDirection.wdCollapseEnd)
                start = end;
            else
                end = start;
        }

        internal void Set(int s, int e)
        {
            start = s;
            end = e;
            version = doc.Version;
        }

        void Refresh()
        {
            doc.Sync(doc.App.Connection.Request("info"));
            Follow();
        }

        void Follow() => (start, end) = doc.Follow(start, end, ref version);
    }

    public class ParagraphFormat
    {
        /// <summary>The stand-in Word sets no space after paragraphs.</summary>
        public float SpaceAfter { get; set; }
    }

    public class Paragraphs : IEnumerable<Paragraph>
    {
        readonly List<Paragraph> items = new();

        internal Paragraphs(Document doc, string text, int start, int end)
        {
            var all = Paragraph.Split(doc, text);
            foreach (var p in all)
            {
                // A paragraph belongs to the range when they overlap, or when the collapsed range lies in it.
                if ((p.S < end && p.E > start) || (start == end && start >= p.S && (start < p.E || p == all[^1])))
                    items.Add(p);
            }
        }

        public int Count => items.Count;
        /// <summary>1-based, as in Word.</summary>
        public Paragraph this[int index] => items[index - 1];
        public Paragraph First => items[0];
        public Paragraph Last => items[^1];
        public IEnumerator<Paragraph> GetEnumerator() => items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Paragraph
    {
        readonly Document doc;
        internal readonly int S, E;

        Paragraph(Document doc, int s, int e) { this.doc = doc; S = s; E = e; }

        public Range Range => new(doc, S, E);

        /// <summary>
        /// Count is ignored, so both move one paragraph only, unlike Word, which moves Count
        /// paragraphs.
        /// </summary>
        public Paragraph? Next(object? Count = null) => Neighbour(+1);
        public Paragraph? Previous(object? Count = null) => Neighbour(-1);

        Paragraph? Neighbour(int step)
        {
            var all = Split(doc, doc.Text());
            int i = all.FindIndex(p => p.S == S) + step;
            return i >= 0 && i < all.Count ? all[i] : null;
        }

        internal static List<Paragraph> Split(Document doc, string text)
        {
            var list = new List<Paragraph>();
            int s = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\r')
                {
                    list.Add(new Paragraph(doc, s, i + 1));
                    s = i + 1;
                }
            }
            if (s < text.Length || list.Count == 0)
                list.Add(new Paragraph(doc, s, text.Length));
            return list;
        }

        public override bool Equals(object? obj) => obj is Paragraph p && p.S == S && p.E == E;
        public override int GetHashCode() => HashCode.Combine(S, E);
    }

    public class Find
    {
        readonly Range range;

        internal Find(Range range) => this.range = range;

        /// <summary>Searches forward inside the range; on a match the range becomes the found text.</summary>
        public bool Execute(object? FindText = null, object? MatchCase = null, object? MatchWholeWord = null, object? MatchWildcards = null,
            object? MatchSoundsLike = null, object? MatchAllWordForms = null, object? Forward = null, object? Wrap = null, object? Format = null,
            object? ReplaceWith = null, object? Replace = null, object? MatchKashida = null, object? MatchDiacritics = null,
            object? MatchAlefHamza = null, object? MatchControl = null)
        {
            // MatchWildcards, Forward, Wrap, Format, ReplaceWith and Replace are ignored: the
            // search never runs backward, never wraps and never replaces text, unlike Word.
            if (FindText is not string find || find.Length == 0)
                return false;
            int s = range.Start, e = range.End;
            var text = range.Document.Range(0, null).Text;
            if (s > text.Length)
                return false;
            var comparison = MatchCase is true ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            for (int at = text.IndexOf(find, s, comparison); at >= 0 && at + find.Length <= e; at = text.IndexOf(find, at + 1, comparison))
            {
                if (MatchWholeWord is true && ((at > 0 && char.IsLetterOrDigit(text[at - 1])) || (at + find.Length < text.Length && char.IsLetterOrDigit(text[at + find.Length]))))
                    continue;
                range.Set(at, at + find.Length);
                return true;
            }
            return false;
        }
    }

    public class Selection
    {
        readonly Application app;

        internal Selection(Application app) => this.app = app;

        public Range Range
        {
            get
            {
                var sel = app.ActiveDocument.Sync(app.Connection.Request("info"))["sel"]!.AsArray();
                return new Range(app.ActiveDocument, (int)sel[0]!, (int)sel[1]!);
            }
        }

        public int Start => Range.Start;
        public int End => Range.End;

        /// <summary>Setting replaces the selected text; the selection then covers the new text.</summary>
        public string Text
        {
            get => Range.Text;
            set
            {
                var r = Range;
                r.Text = value;
                SetRange(r.Start, r.End);
            }
        }

        public void Collapse(object? Direction = null)
        {
            var r = Range;
            r.Collapse(Direction ?? WdCollapseDirection.wdCollapseStart);
            SetRange(r.Start, r.End);
        }

        /// <summary>Inserts a text or HTML file at the selection (HTML as its plain text).</summary>
        public void InsertFile(string FileName, object? Range = null, object? ConfirmConversions = null, object? Link = null, object? Attachment = null)
        {
            var content = File.ReadAllText(FileName);
            if (Regex.IsMatch(content, @"<html|<body|<p[ >]|<div", RegexOptions.IgnoreCase))
            {
                content = Regex.Replace(content, @"<(head|script|style)[^>]*>.*?</\1>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                content = Regex.Replace(content, @"<br\s*/?>|</(p|div|h[1-6]|li|tr)>", "\r", RegexOptions.IgnoreCase);
                content = WebUtility.HtmlDecode(Regex.Replace(content, "<[^>]*>", "")).Trim('\r', '\n');
            }
            Text = content.Replace("\r\n", "\r").Replace('\n', '\r');
        }

        internal void SetRange(int start, int end) =>
            app.Connection.Request("select", new JsonObject { ["s"] = start, ["e"] = end });
    }

    public class Window
    {
        readonly Application app;

        internal Window(Application app, int hwnd)
        {
            this.app = app;
            Hwnd = hwnd;
            Selection = new Selection(app);
        }

        public int Hwnd { get; }
        public Selection Selection { get; }
        public View View { get; } = new();

        /// <summary>Shown and not minimized.</summary>
        public bool Visible => (bool)app.Connection.Request("info")["visible"]!;

        /// <summary>The screen rectangle (pixels) of a range or selection: left, top, width, height.</summary>
        public void GetPoint(ref int ScreenPixelsLeft, ref int ScreenPixelsTop, ref int ScreenPixelsWidth, ref int ScreenPixelsHeight, object obj)
        {
            var range = obj as Range ?? (obj as Selection)?.Range ?? throw new ArgumentException("A range or selection is needed.", nameof(obj));
            var r = app.Connection.Request("point", new JsonObject { ["s"] = range.Start, ["e"] = range.End });
            ScreenPixelsLeft = (int)r["x"]!;
            ScreenPixelsTop = (int)r["y"]!;
            ScreenPixelsWidth = (int)r["w"]!;
            ScreenPixelsHeight = (int)r["h"]!;
        }

        public void Activate() => app.Connection.Request("activate");
    }

    public class View
    {
        public Zoom Zoom { get; } = new();
    }

    public class Zoom
    {
        public int Percentage { get; set; } = 100;
    }
}
