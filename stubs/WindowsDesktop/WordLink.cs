// Stand-in plumbing for the Windows desktop (no real library): how the stand-in Word program and the
// stand-ins of User32, the accessibility hooks and the Word object model find and talk to each other.
// Each running stand-in Word leaves <folder>/<pid>.json (folder: $STANDIN_WORD_DIR, else <temp>/standin-word) ({"Pid","Port","Hwnd"}) and serves
// one JSON object a line on 127.0.0.1:<Port>: a request {"op":...} gets one reply; a connection that
// starts with {"op":"subscribe"} receives the events instead ({"ev":...}; a "key" event is answered
// with {"id":n,"handled":bool} when the subscriber asked for keys).
using System.Diagnostics;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandInDesktop
{
    public record WordEntry(int Pid, int Port, long Hwnd)
    {
        /// <summary>The editing area of the document window (Word's "_WwG" child window).</summary>
        public long EditorHwnd => Hwnd + WordRegistry.EditorOffset;
    }

    public static class WordRegistry
    {
        public const string TopClass = "OpusApp";
        public const string EditorClass = "_WwG";
        public const long EditorOffset = 1L << 32;

        public static string Folder =>
            Environment.GetEnvironmentVariable("STANDIN_WORD_DIR") is { Length: > 0 } dir ? dir : Path.Combine(Path.GetTempPath(), "standin-word");

        public static void Register(WordEntry entry)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, entry.Pid + ".json"), JsonSerializer.Serialize(entry));
        }

        public static void Unregister(int pid)
        {
            try { File.Delete(Path.Combine(Folder, pid + ".json")); } catch (IOException) { }
        }

        /// <summary>The stand-in Word programs that are running now; files of ended ones are removed.</summary>
        public static List<WordEntry> Running()
        {
            var list = new List<WordEntry>();
            if (!Directory.Exists(Folder))
                return list;
            foreach (var file in Directory.GetFiles(Folder, "*.json"))
            {
                try
                {
                    var entry = JsonSerializer.Deserialize<WordEntry>(File.ReadAllText(file));
                    if (entry == null)
                        continue;
                    if (IsAlive(entry.Pid))
                        list.Add(entry);
                    else
                        File.Delete(file);
                }
                catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException) { }
            }
            return list;
        }

        /// <summary>Waits until the stand-in Word of that process has opened its document window.</summary>
        public static WordEntry? WaitFor(int pid, int timeoutMs)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < timeoutMs)
            {
                if (Running().FirstOrDefault(e => e.Pid == pid) is { } entry)
                    return entry;
                Thread.Sleep(100);
            }
            return null;
        }

        public static WordEntry? FindByHwnd(nint hwnd) =>
            hwnd == 0 ? null : Running().FirstOrDefault(e => e.Hwnd == hwnd || e.EditorHwnd == hwnd);

        static bool IsAlive(int pid)
        {
            try { return !Process.GetProcessById(pid).HasExited; }
            catch (ArgumentException) { return false; }
        }
    }

    /// <summary>A request/reply connection to one stand-in Word.</summary>
    public sealed class WordConnection : IDisposable
    {
        readonly TcpClient client;
        readonly StreamReader reader;
        readonly StreamWriter writer;

        public WordConnection(int port)
        {
            client = new TcpClient();
            client.Connect("127.0.0.1", port);
            client.ReceiveTimeout = 5000;
            var stream = client.GetStream();
            reader = new StreamReader(stream);
            writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
        }

        /// <summary>Sends one request; a closed connection or an error reply throws, as a call into a gone Word does.</summary>
        public JsonObject Request(string op, JsonObject? args = null)
        {
            args ??= new JsonObject();
            args["op"] = op;
            lock (this)
            {
                writer.WriteLine(args.ToJsonString());
                var line = reader.ReadLine() ?? throw new IOException("The Word program has closed.");
                var reply = JsonNode.Parse(line)!.AsObject();
                if (reply["error"] is JsonNode error)
                    throw new InvalidOperationException(error.GetValue<string>());
                return reply;
            }
        }

        public void Dispose() => client.Dispose();
    }

    /// <summary>The events of one stand-in Word, read on a background thread.</summary>
    public sealed class WordEventStream : IDisposable
    {
        readonly TcpClient client;

        /// <param name="onEvent">called for each event on the reading thread</param>
        /// <param name="onKey">when given, key events are answered with its result (true: the key is swallowed)</param>
        public WordEventStream(WordEntry entry, Action<WordEntry, JsonObject> onEvent, Func<WordEntry, JsonObject, bool>? onKey = null)
        {
            Entry = entry;
            client = new TcpClient();
            client.Connect("127.0.0.1", entry.Port);
            var stream = client.GetStream();
            var reader = new StreamReader(stream);
            var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
            writer.WriteLine(new JsonObject { ["op"] = "subscribe", ["keys"] = onKey != null }.ToJsonString());
            new Thread(() =>
            {
                try
                {
                    string? line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var ev = JsonNode.Parse(line)!.AsObject();
                        if (onKey != null && (string?)ev["ev"] == "key")
                        {
                            bool handled = false;
                            try { handled = onKey(entry, ev); }
                            finally { writer.WriteLine(new JsonObject { ["id"] = ev["id"]!.GetValue<long>(), ["handled"] = handled }.ToJsonString()); }
                        }
                        else
                            onEvent(entry, ev);
                    }
                }
                catch (Exception e) when (e is IOException or ObjectDisposedException or SocketException) { }
                Closed = true;
            }) { IsBackground = true, Name = "stand-in Word events" }.Start();
        }

        public WordEntry Entry { get; }
        public bool Closed { get; private set; }

        public void Dispose() => client.Dispose();
    }

    /// <summary>Keeps one event stream open to every running stand-in Word, also those started later.</summary>
    public sealed class WordWatcher : IDisposable
    {
        readonly Dictionary<int, WordEventStream> streams = new();
        readonly Timer timer;
        readonly Action<WordEntry, JsonObject> onEvent;
        readonly Func<WordEntry, JsonObject, bool>? onKey;

        public WordWatcher(Action<WordEntry, JsonObject> onEvent, Func<WordEntry, JsonObject, bool>? onKey = null)
        {
            this.onEvent = onEvent;
            this.onKey = onKey;
            timer = new Timer(_ => Scan(), null, 0, 500);
        }

        void Scan()
        {
            lock (streams)
            {
                foreach (var entry in WordRegistry.Running())
                {
                    if (streams.TryGetValue(entry.Pid, out var s) && !s.Closed)
                        continue;
                    try { streams[entry.Pid] = new WordEventStream(entry, onEvent, onKey); }
                    catch (SocketException) { }
                }
            }
        }

        public void Dispose()
        {
            timer.Dispose();
            lock (streams)
            {
                foreach (var s in streams.Values)
                    s.Dispose();
                streams.Clear();
            }
        }
    }
}
