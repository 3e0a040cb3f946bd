/*
 * Starts the Checker once per test process beside a headless Word program over a two-line
 * document, then drives it through its tray menu, float bar, generate window and marks, checking
 * the Word text each step leaves. CheckerSession holds the shared state: the App, its desktop
 * lifetime, Word's registry entry and one request connection. Every test calls EnsureStarted
 * first, so the first test to run pays for start-up and the rest reuse it. The lifetime is never
 * started, so nothing runs the UI thread on its own; Pump runs its queued jobs while a test polls
 * a condition.
 */
using System.Diagnostics;
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Checker.Lib;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Checker.Lib.Config;
using Checker.UI;
using CheckLib;
using CheckerNative;
using CheckerWord;
using StandInDesktop;
using Xunit;

namespace Tests.Checker;

/// <summary>
/// The Checker started as its launcher does (App with its lifetime, which makes the CheckerHost),
/// beside a stand-in Word program (stubs/StandInWord, headless) over a small document. The Word
/// programs are looked up in a temp folder of this session's own, so no other one is followed.
/// </summary>
public static class CheckerSession
{
    /// <summary>
    /// Set by EnsureStarted; until then these hold null despite their non-nullable types.
    /// </summary>
    public static App App { get; private set; } = null!;
    public static ClassicDesktopStyleApplicationLifetime Desktop { get; private set; } = null!;
    public static WordEntry Word { get; private set; } = null!;
    /// <summary>
    /// Doubles as the started flag. It is assigned only after Word has registered, so a start whose
    /// assertion fails leaves it null and the next test starts over.
    /// </summary>
    private static WordConnection? _word;

    public static void EnsureStarted()
    {
        if (_word != null) return;
        // Setting the variable before the process starts points WordRegistry.Folder here both in
        // this process and in the child, which gets the current environment.
        var temp = Directory.CreateTempSubdirectory("checker-session-").FullName;
        Environment.SetEnvironmentVariable("STANDIN_WORD_DIR", temp);
        var doc = Path.Combine(temp, "doc.txt");
        // Written with "\n" line ends; tests replace the text with "\r"-ended paragraphs through
        // SetWordText.
        File.WriteAllText(doc, "天气很好,我们去公园。\nThe quick brown fox jumps over the lazy dog.\n");

        // Takes the build configuration from the output path: ".../bin/Debug/net10.0/" loses its
        // last '/', GetDirectoryName gives ".../bin/Debug", and GetFileName gives "Debug".
        var config = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd('/'))!);
        // Climbs four folders above the output folder and picks the Word program built in the same
        // configuration and framework.
        var exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/StandInWord/bin", config, "net10.0/winword"));
        var psi = new ProcessStartInfo(exe) { ArgumentList = { "--headless", doc }, UseShellExecute = false };
        var process = Process.Start(psi)!;
        // Cleanup runs once at process exit, since the session is shared by all tests. The process
        // is killed and waited on before the folder is deleted; InvalidOperationException and
        // IOException are ignored, and other exceptions are not.
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            try { process.Kill(); process.WaitForExit(5000); Directory.Delete(temp, true); }
            catch (Exception e) when (e is InvalidOperationException or IOException) { }
        };
        // Polls through Pump every 50 ms, for at most 30 s, until the child's registry file names
        // a live process.
        Assert.True(Pump(() => WordRegistry.Running().Any(e => e.Pid == process.Id), 30000), "the stand-in Word did not start");
        Word = WordRegistry.Running().First(e => e.Pid == process.Id);
        // One connection for all tests; WordConnection's lock keeps each request paired with its
        // own reply.
        _word = new WordConnection(Word.Port);

        // Initialize, then the lifetime assigned, then OnFrameworkInitializationCompleted, so the
        // lifetime is in place when that call runs.
        App = new App();
        App.Initialize();
        Desktop = new ClassicDesktopStyleApplicationLifetime();
        App.ApplicationLifetime = Desktop;
        App.OnFrameworkInitializationCompleted();
    }

    /// <summary>The Word window takes the focus (as a click on it would), until the condition holds.</summary>
    public static bool FocusWordUntil(Func<bool> condition, int timeoutMs = 20000)
    {
        // next starts at 0, so the first poll whose condition fails activates at once. After that,
        // "activate" is sent at most every 400 ms: about 50 times in the default 20 s.
        var next = 0L;
        var clock = Stopwatch.StartNew();
        return Pump(() =>
        {
            // Checked before activating, so a window that is already followed is not activated
            // again.
            if (condition()) return true;
            if (clock.ElapsedMilliseconds >= next)
            {
                _word!.Request("activate");
                next = clock.ElapsedMilliseconds + 400;
            }
            return false;
        }, timeoutMs);
    }

    /// <summary>Runs the UI thread's jobs until the condition holds or the time is over.</summary>
    public static bool Pump(Func<bool> condition, int timeoutMs)
    {
        // Jobs run before each check, so work queued on the UI thread counts toward the condition.
        // On timeout it returns false without a final check. Pump(() => false, n) is a plain n ms
        // wait during which UI jobs still run.
        var clock = Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < timeoutMs)
        {
            Dispatcher.UIThread.RunJobs();
            if (condition()) return true;
            Thread.Sleep(50);
        }
        return false;
    }

    /// <summary>
    /// These read non-public instance fields of the WindowManager singleton by reflection; each is
    /// null until its window exists. If a field is renamed, GetField returns null and the call
    /// throws NullReferenceException.
    /// </summary>
    public static WindowFloat? FloatBar => (WindowFloat?)typeof(WindowManager).GetField("WindowFloat", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(WindowManager.Instance);

    public static WindowOverflow? Marks => (WindowOverflow?)typeof(WindowManager).GetField("WindowOverflow", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(WindowManager.Instance);

    public static WindowGenerate? GenerateWindow => (WindowGenerate?)typeof(WindowManager).GetField("WindowGenerate", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(WindowManager.Instance);

    /// <summary>
    /// Asks Word for its whole text on every read. An error reply throws InvalidOperationException,
    /// as WordConnection.Request does.
    /// </summary>
    public static string WordText => (string)_word!.Request("text")["text"]!;

    public static System.Text.Json.Nodes.JsonObject Request(string op, System.Text.Json.Nodes.JsonObject? args = null) => _word!.Request(op, args);

    /// <summary>Replaces the whole Word text (paragraphs end with "\r") and puts the caret at <paramref name="caret"/>.</summary>
    public static void SetWordText(string text, int caret = 0)
    {
        // An end of int.MaxValue covers the whole text at any length. Setting must come first,
        // because the caret offset refers to the new text; s equal to e collapses the selection to
        // a caret.
        _word!.Request("set", new System.Text.Json.Nodes.JsonObject { ["s"] = 0, ["e"] = int.MaxValue, ["text"] = text });
        _word.Request("select", new System.Text.Json.Nodes.JsonObject { ["s"] = caret, ["e"] = caret });
    }
}

public class CheckerTests
{
    [AvaloniaFact]
    public void InspectHelperAttachesToWordWhenItTakesFocusAndTheFloatBarShowsBesideIt()
    {
        CheckerSession.EnsureStarted();

        // Waits until the helper follows Word's top window, not its editor child, and the float
        // bar is shown.
        Assert.True(CheckerSession.FocusWordUntil(() =>
            WindowManager.Instance.InspectHelper?.HandledHwnd == (nint)CheckerSession.Word.Hwnd
            && CheckerSession.FloatBar?.IsVisible == true), "the Checker did not follow the focused Word window");

        var helper = Assert.IsType<WordInspectHelper>(WindowManager.Instance.InspectHelper);
        Assert.NotNull(helper.Application);
        // Goes through the Word object model that the helper holds, and compares it with the
        // registry's top-window handle.
        Assert.Equal(CheckerSession.Word.Hwnd, (long)helper.Application!.ActiveWindow.Hwnd);
        Assert.Equal("winword", global::Checker.Lib.CheckerApi.HostId);
    }

    [AvaloniaTheory]
    [InlineData("设置", typeof(WindowSetting))]
    [InlineData("关于", typeof(WindowAbout))]
    [InlineData("文字生成", typeof(WindowGenerate))]
    public void TrayMenuItemOpensItsWindow(string header, Type windowType)
    {
        CheckerSession.EnsureStarted();
        var opened = new List<Window>();
        // Catches every window opened during the test; disposing the handler removes it when the
        // test ends.
        using var _ = Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        // The header must match exactly one item; Single throws if there are none or several.
        var item = TrayIcon.GetIcons(CheckerSession.App)![0].Menu!.Items.OfType<NativeMenuItem>().Single(i => i.Header == header);

        item.Command!.Execute(null);

        var window = Assert.Single(opened, w => w.GetType() == windowType);
        Assert.True(window.IsVisible);
        window.Hide(); // as the windows' own close buttons do: the generate window is shown again later
    }

    [AvaloniaFact]
    public void CheckingOffInTheTrayKeepsTheFloatBarAwayUntilItIsOnAgain()
    {
        CheckerSession.EnsureStarted();
        // Taken before toggling; it shows below that the second toggle turns checking on again.
        var model = (AppModel)CheckerSession.App.DataContext!;
        Assert.True(CheckerSession.FocusWordUntil(() => CheckerSession.FloatBar?.IsVisible == true));
        var helper = (WordInspectHelper)WindowManager.Instance.InspectHelper!;
        // Runs UI jobs for a full second, with no exit condition, before the toggle.
        CheckerSession.Pump(() => false, 1000);

        var toggle = TrayIcon.GetIcons(CheckerSession.App)![0].Menu!.Items.OfType<NativeMenuItem>().Single(i => i.Header == "启用检查");
        // The finally block runs the same command again, so checking is back on for later tests
        // even when an assertion fails.
        toggle.Command!.Execute(null);
        try
        {
            Assert.False(CheckerSession.FloatBar!.IsVisible);
            // What Word's activate and size events do: show the float bar beside the window.
            helper.ShowFloatWindow();
            // Pump gives false only after the whole second, so this asserts that the bar stayed
            // hidden for all of it.
            Assert.False(CheckerSession.Pump(() => CheckerSession.FloatBar!.IsVisible, 1000));
            Assert.False(ConfigManager.Instance.LoadUserSetting<CheckerConfig>(nameof(CheckerConfig))!.IsEnabled);
        }
        finally
        {
            toggle.Command!.Execute(null);
        }
        Assert.True(model.IsEnabled);
        helper.ShowFloatWindow();
        Assert.True(CheckerSession.Pump(() => CheckerSession.FloatBar!.IsVisible, 5000));
    }
}

/// <summary>The Checker's jobs on the followed Word text, against the stand-in server.</summary>
[Collection("CheckServer")]
public class CheckerServerTests
{
    /// <summary>
    /// Shared with CheckerWordTests. It returns at once when signed in. Otherwise, a GET of the
    /// login URL is followed by awaiting the callback, which must report no error.
    /// </summary>
    internal static async Task SignIn()
    {
        if (User.Instance.IsLogin()) return;
        await new HttpClient().GetStringAsync(User.Instance.GetLoginUrl());
        Assert.True((await User.Instance.GetLoginCallback())!.Error.IsNoError());
    }

    [AvaloniaFact]
    public async Task GenerateWindowSendsTheChosenCommandAndShowsTheStreamedText()
    {
        CheckerSession.EnsureStarted();
        Assert.True(CheckerSession.FocusWordUntil(() => CheckerSession.FloatBar?.IsVisible == true));
        await SignIn();
        // The first paragraph, "天气很好,我们去公园。", has 11 characters, and its "\r" is at index 11.
        const string text = "天气很好,我们去公园。\rThe quick brown fox jumps over the lazy dog.\r";
        CheckerSession.SetWordText(text);
        WindowManager.Instance.ShowGenerateWindow();
        var window = CheckerSession.GenerateWindow!;
        var input = window.GetVisualDescendants().OfType<ControlInputMessage>().Single();
        // With the caret at 0, the reference is the caret's paragraph, including its "\r".
        Assert.Equal("天气很好,我们去公园。\r", input.Model.ReferenceText);
        // The caret moves into the second paragraph; the Replace assertion below shows the first
        // paragraph is still the one replaced.
        CheckerSession.Request("select", new System.Text.Json.Nodes.JsonObject { ["s"] = 15, ["e"] = 15 }); // the caret moves on

        // The input's command button follows the shared model's command name.
        WindowManager.Instance.Model.GenerateCommandName = CommandName.MakeSimple; // as another part of the program would
        Assert.Equal(CommandName.MakeSimple.ToString(), input.FindControl<Button>("CommandButton")!.Content);

        // The choice is made in the input's own model; the assertion after the click shows the
        // click copies it to the shared model.
        input.Model.CommandName = CommandName.Summarize;
        var send = input.FindControl<Button>("SendButton")!;
        send.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        Assert.Equal(CommandName.Summarize, WindowManager.Instance.Model.GenerateCommandName);
        // While generating, the send button shows its stop label. The poll after the stream ends
        // waits for the send label to return.
        Assert.Equal("中断", send.Content);
        Assert.True(CheckerSession.Pump(() => !WindowManager.Instance.Model.IsGenerating && WindowManager.Instance.Model.GeneratedText != "", 20000));
        Assert.True(CheckerSession.Pump(() => send.Content as string == "发送", 2000));
        var shown = window.GetVisualDescendants().OfType<TextBox>().Single(t => t.Name == "textbox");
        Assert.Equal(WindowManager.Instance.Model.GeneratedText, shown.Text);
        var replace = window.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "Replace");
        replace.Command!.Execute(replace.CommandParameter);
        // Replace swaps the first 11 characters for the generated text. text[11..] starts with the
        // first paragraph's "\r" and keeps the second paragraph.
        Assert.Equal(shown.Text + text[11..], CheckerSession.WordText);
        // The Word text is set back and the window hidden, not closed, for later tests.
        CheckerSession.SetWordText(text);
        window.Hide();
    }

    [AvaloniaFact]
    public async Task CheckFromTheFloatBarMarksTheWordTextAndAcceptingAMarkMendsIt()
    {
        CheckerSession.EnsureStarted();
        Assert.True(CheckerSession.FocusWordUntil(() => CheckerSession.FloatBar?.IsVisible == true));
        await SignIn();
        // The ASCII comma between Chinese characters is the finding; accepting it puts the
        // full-width comma in its place.
        CheckerSession.SetWordText("天气很好,我们去公园。\rThe quick brown fox jumps over the lazy dog.\r");

        var check = CheckerSession.FloatBar!.GetVisualDescendants().OfType<Button>().Single(b => b.Classes.Contains("CheckButton"));
        check.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // The mark list is searched afresh on each call.
        MarkModel? Comma() => CheckerSession.Marks?.Model.MarkModels?.FirstOrDefault(m => m.CheckResult?.Wrong == ",");
        Assert.True(CheckerSession.Pump(() => Comma()?.IsVisible == true && !WindowManager.Instance.Model.IsChecking, 20000),
            "no visible mark for the comma between Chinese characters");
        Assert.True(CheckerSession.Marks!.IsVisible);
        var drawn = Assert.Single(CheckerSession.Marks.GetVisualDescendants().OfType<ControlMark>(), c => c.Model == Comma() && c.IsVisible);
        // The underline is the Border 2 high. Its drawn width must match the model's Width to one
        // decimal place.
        var underline = drawn.GetVisualDescendants().OfType<Border>().Single(b => b.Height == 2);
        Assert.Equal(Comma()!.Width!.Value, underline.Bounds.Width, 1);
        // Hovering the mark deepens its underline.
        Comma()!.IsHovering = true;
        Assert.Same(Comma()!.UnderlineHoverColor, underline.Background);
        Comma()!.IsHovering = false;

        // The edit reaches Word before CheckAccept returns, since the text is read right after
        // without pumping.
        WindowManager.Instance.CheckAccept(Comma()!);
        Assert.StartsWith("天气很好，我们去公园。", CheckerSession.WordText);
    }
}
