/*
 * Tests drive the running Checker through its tray menu, windows and float bar, then check where
 * each effect lands: saved config files, the browser log, newly started processes and the Word
 * text. Opener's static constructor puts a script named x-www-browser at the front of PATH, so
 * every URL or file the app opens is appended to a temp log, which Opened polls through
 * CheckerSession.Pump. Started snapshots /proc, runs the action, and watches for a new process
 * whose first argument is the given file. Each test calls CheckerSession.EnsureStarted first, and
 * tests that change shared settings or Word text set them back in finally blocks.
 */
using System.Diagnostics;
using System.Text.Json.Nodes;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Checker.Lib;
using Checker.Lib.Config;
using Checker.UI;
using CheckLib.Checker;
using CheckerNative;
using Xunit;

namespace Tests.Checker;

/// <summary>
/// A desktop browser opener (x-www-browser) that only notes what it is given, and the programs the
/// Checker starts, seen in /proc as they start.
/// </summary>
public static class Opener
{
    /// <summary>
    /// Reading this field runs the static constructor, so the fake browser is on PATH before
    /// anything is opened; the log sits in a fresh temp subdirectory beside the script.
    /// </summary>
    public static readonly string BrowserLog = Path.Combine(Directory.CreateTempSubdirectory("browser-").FullName, "opened.txt");

    static Opener()
    {
        var opener = Path.Combine(Path.GetDirectoryName(BrowserLog)!, "x-www-browser");
        // The script appends its first argument as one line to the log; the log path is
        // single-quoted inside the script.
        File.WriteAllText(opener, $"#!/bin/sh\necho \"$1\" >> '{BrowserLog}'\n");
        File.SetUnixFileMode(opener, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // Prepending the script's directory makes it win over any real x-www-browser, for every
        // child process started by this test process.
        Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(opener) + ":" + Environment.GetEnvironmentVariable("PATH"));
    }

    /// <summary>
    /// True once any log line satisfies the predicate, false after the timeout (10 s by default);
    /// the log does not exist until the first open, hence the File.Exists check.
    /// </summary>
    public static bool Opened(Func<string, bool> line, int timeoutMs = 10000) =>
        CheckerSession.Pump(() => File.Exists(BrowserLog) && File.ReadAllLines(BrowserLog).Any(line), timeoutMs);

    /// <summary>The arguments of a program started from the given file by <paramref name="start"/>, which is then ended.</summary>
    public static string[]? Started(string file, Action start, int timeoutMs = 15000)
    {
        // Only /proc entries that appear after this snapshot are examined, so a program already
        // running from the same file is not mistaken for the new one.
        var before = Directory.GetDirectories("/proc").ToHashSet();
        start();
        var clock = Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < timeoutMs)
        {
            // The loop holds the UI thread, so queued UI work (including what the action posted)
            // only runs through RunJobs.
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            foreach (var dir in Directory.GetDirectories("/proc").Where(d => !before.Contains(d)))
            {
                try
                {
                    // cmdline holds NUL-separated arguments; a process that ends between listing
                    // and reading throws, and that IOException is swallowed below.
                    var args = File.ReadAllText(dir + "/cmdline").Split('\0', StringSplitOptions.RemoveEmptyEntries);
                    // The first argument must equal the given path exactly, so a relative or
                    // differently spelled path does not match.
                    if (args.Length == 0 || args[0] != file) continue;
                    // The program is killed so it does not outlive the test; if it has already
                    // exited, the exceptions from lookup or Kill are ignored.
                    try { Process.GetProcessById(int.Parse(Path.GetFileName(dir))).Kill(); }
                    catch (Exception e) when (e is ArgumentException or InvalidOperationException) { }
                    return args;
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
            }
        }
        // Null when no matching process appeared within the timeout (15 s by default).
        return null;
    }

    /// <summary>
    /// Searches the first tray icon's menu unless a submenu is passed; Single throws when no item,
    /// or more than one, has the header.
    /// </summary>
    public static NativeMenuItem TrayItem(string header, NativeMenu? menu = null) =>
        (menu ?? TrayIcon.GetIcons(CheckerSession.App)![0].Menu!).Items.OfType<NativeMenuItem>()
            .Single(i => i.Header == header);
}

public class TrayTests
{
    [AvaloniaFact]
    public void SettingsWindowSavesTheEditedListAndTheConfigIsReadBackUnderItsName()
    {
        CheckerSession.EnsureStarted();
        var opened = new List<Window>();
        // Records every window opened during the test; disposing the returned handle removes the
        // handler when the test ends.
        using var _ = Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        Opener.TrayItem("设置").Command!.Execute(null);
        var window = Assert.Single(opened.OfType<WindowSetting>());
        try
        {
            // Switching to the second tab builds its content, including the Delete buttons; the
            // 300 ms pump with a never-true condition only lets layout run.
            window.GetVisualDescendants().OfType<TabControl>().Single().SelectedIndex = 1;
            CheckerSession.Pump(() => false, 300);
            // The first list entry is taken before deleting, since the first Delete button found
            // is expected to remove it.
            var first = CheckerConfig.Instance.DisableApps[0];
            var delete = window.GetVisualDescendants().OfType<Button>().First(b => ToolTip.GetTip(b) as string == "Delete");

            delete.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            window.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "OK").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            // OK hides the window; the config is then read back from disk under the name
            // "CheckerConfig".
            Assert.False(window.IsVisible);
            var saved = ConfigManager.Instance.LoadUserSetting<CheckerConfig>(nameof(CheckerConfig))!;
            Assert.DoesNotContain(saved.DisableApps, a => a.ExeFilePath == first.ExeFilePath);
            // Equal counts show the in-memory list lost the same entry that the saved file lacks.
            Assert.Equal(CheckerConfig.Instance.DisableApps.Count, saved.DisableApps.Count);
        }
        finally
        {
            window.Close();
        }
    }

    [AvaloniaFact]
    public void PredictionOptionFromTheTrayIsSavedWhereTheWindowManagerLoadsIt()
    {
        CheckerSession.EnsureStarted();
        var item = Opener.TrayItem("预测词语", Opener.TrayItem("文字预测").Menu);
        var before = WindowManager.Instance.Model.IsPredictPart;

        item.Command!.Execute(null);
        try
        {
            // Running the command both flips the flag and saves it under
            // "checkerWindowManagerModel", which is where this reads it back.
            Assert.Equal(!before, ConfigManager.Instance.LoadUserSetting<WindowManagerModel>("checkerWindowManagerModel")!.IsPredictPart);
        }
        finally
        {
            // Running the command a second time flips the flag back, so later tests see the
            // original value, as the next assertion checks.
            item.Command!.Execute(null);
        }
        Assert.Equal(before, WindowManager.Instance.Model.IsPredictPart);
    }

    [AvaloniaFact]
    public void TipsShowTheirTitlesAndDoNotShowAgainIsStoredWhereTheStartReadsIt()
    {
        CheckerSession.EnsureStarted();
        var tip = new WindowTip();
        var model = (WindowTipModel)tip.DataContext!;
        Assert.Equal(global::Checker.UI.Properties.Resource.WindowTip_Title_1, model.Title);
        Assert.False(string.IsNullOrEmpty(model.Title));

        // Each assignment saves at once under "WindowTipDoNotShow"; it ends at false so the tip
        // still shows in later runs.
        model.DoNotShow = true;
        Assert.True(ConfigManager.Instance.LoadUserSetting<bool>("WindowTipDoNotShow"));
        model.DoNotShow = false;
        Assert.False(ConfigManager.Instance.LoadUserSetting<bool>("WindowTipDoNotShow"));
    }

    [AvaloniaFact]
    public void AboutShowsTheProductName()
    {
        CheckerSession.EnsureStarted();
        Assert.Equal(ConstDefine.ProductName, new WindowAbout().Model.ProductName);
    }

    [AvaloniaFact]
    public void DictionaryConfigIsSavedUnderTheNameItIsLoadedBy()
    {
        CheckerSession.EnsureStarted();
        // The file is read directly from
        // ConfigSaveRootPath/UserSettingName/checkerDictManager.json, so the exact save name is
        // checked, not just a round trip through ConfigManager.
        var saved = System.Text.Json.JsonSerializer.Deserialize<DictConfig>(File.ReadAllText(
            Path.Combine(ConfigManager.Instance.ConfigSaveRootPath, ConfigManager.Instance.UserSettingName, "checkerDictManager.json")));
        Assert.EndsWith(".dic", saved!.GoodWordDictFileName);
    }

    [AvaloniaFact]
    public void DashboardAndNotepadOpenTheirPagesInTheBrowser()
    {
        CheckerSession.EnsureStarted();
        Opener.TrayItem("个人中心").Command!.Execute(null);
        Opener.TrayItem("记事本").Command!.Execute(null);

        // Both pages must be logged, in any order, each within its own timeout.
        Assert.True(Opener.Opened(l => l == User.Instance.GetDashboardUrl()));
        Assert.True(Opener.Opened(l => l == ConstDefine.UrlNotepad));
        Assert.StartsWith(Tests.Server.TestServer.Url, ConstDefine.UrlNotepad);
    }

    [AvaloniaFact]
    public void UpdateStartsTheUpdaterBesideTheProgramWithItsOwnWindows()
    {
        CheckerSession.EnsureStarted();
        // The updater is expected as update.exe in the directory of the assembly holding AppModel.
        var updater = Path.Combine(Path.GetDirectoryName(typeof(AppModel).Assembly.Location)!, "update.exe");

        var args = Opener.Started(updater, () => Opener.TrayItem("检查更新").Command!.Execute(null));

        // args[1..] drops the program path; exactly one argument, "-updateself", must follow.
        Assert.Equal(["-updateself"], args![1..]);
    }

    [AvaloniaFact]
    public void OpenInTheWriterStartsTheWriterWithTheWordText()
    {
        CheckerSession.EnsureStarted();
        // Waits until the float bar shows for the focused Word document, whose text the writer
        // must receive.
        Assert.True(CheckerSession.FocusWordUntil(() => CheckerSession.FloatBar?.IsVisible == true));
        var writer = Path.Combine(AppContext.BaseDirectory, "lib/writer.exe");

        var args = Opener.Started(writer, () => Opener.TrayItem("在写作工具中打开").Command!.Execute(null));

        Assert.Equal("-ToBeginning", args![1]);
        // The second argument is a file path, and that file must hold the Word text unchanged.
        Assert.Equal(CheckerSession.WordText, File.ReadAllText(args[2]));
    }
}

/// <summary>
/// Classes in the same xUnit collection never run in parallel, so sign-in state is not shared with
/// another running test.
/// </summary>
[Collection("CheckServer")]
public class TraySignInTests
{
    [AvaloniaFact]
    public async Task SignInPollsUntilTheBrowserPageSignsInAndShowsItAsSuccessThenSignOutClears()
    {
        CheckerSession.EnsureStarted();
        var model = (AppModel)CheckerSession.App.DataContext!;
        // Signing out first makes the test start from a signed-out user whatever earlier tests
        // did.
        model.LogoutCommand();
        Assert.False(User.Instance.IsLogin());
        var opened = new List<Window>();
        using var _ = Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));

        Opener.TrayItem("登录").Command!.Execute(null);
        var login = Assert.Single(opened.OfType<WindowLogin>());
        Assert.True(Opener.Opened(l => l == User.Instance.GetLoginUrl()), "the sign-in page was not opened");
        // Fetching the sign-in URL plays the part of the user visiting the page, which the app's
        // polling then sees as signed in.
        await new HttpClient().GetStringAsync(User.Instance.GetLoginUrl());

        // Pumps for up to 10 s until the user is signed in and the sign-in window has hidden
        // itself.
        Assert.True(CheckerSession.Pump(() => User.Instance.IsLogin() && !login.IsVisible, 10000));
        Assert.True(model.IsLogin);
        // The last window opened is the message box, which must show "Info" and text starting with
        // the success tip.
        var box = opened.Last();
        var texts = box.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Contains("Info", texts);
        Assert.Contains(texts, t => t!.StartsWith(global::Checker.UI.Properties.Resource.LoginSuccessfulTip));
        box.Close();

        Opener.TrayItem("退出登录").Command!.Execute(null);
        Assert.False(model.IsLogin);
        Assert.False(User.Instance.IsLogin());
    }
}

/// <summary>The generate window over the second paragraph of the Word text; the text is restored after.</summary>
[Collection("CheckServer")]
public class GenerateWindowTests
{
    /// <summary>
    /// Signs in, waits for the float bar, then sets an empty selection (s equals e) four characters
    /// into "The quick"; if that phrase starts at offset 40, the caret goes to 44, which is
    /// returned.
    /// </summary>
    private static async Task<int> SelectInSecondParagraph()
    {
        CheckerSession.EnsureStarted();
        await CheckerServerTests.SignIn();
        Assert.True(CheckerSession.FocusWordUntil(() => CheckerSession.FloatBar?.IsVisible == true));
        var at = CheckerSession.WordText.IndexOf("The quick", StringComparison.Ordinal) + 4;
        CheckerSession.Request("select", new JsonObject { ["s"] = at, ["e"] = at });
        return at;
    }

    [AvaloniaFact]
    public async Task FloatBarGenerateButtonOpensTheWindowWithTheWordParagraphAsReference()
    {
        await SelectInSecondParagraph();
        var button = CheckerSession.FloatBar!.GetVisualDescendants().OfType<Button>().Single(b => ToolTip.GetTip(b) as string == "Generate");

        button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        Assert.True(CheckerSession.Pump(() => CheckerSession.GenerateWindow?.IsVisible == true, 5000));
        var input = CheckerSession.GenerateWindow!.GetVisualDescendants().OfType<ControlInputMessage>().Single();
        // The reference text starts at the paragraph's beginning, not at the caret, so the whole
        // second paragraph is taken.
        Assert.StartsWith("The quick brown fox", input.Model.ReferenceText);
        CheckerSession.GenerateWindow.Hide();

        // Moved onto a monitor to the right of the first one, a generate window stays there.
        var beside = new WindowGenerate();
        // The window is given a screen spanning x 1920 to 3840, so the position (2000, 100) lies
        // on it and must not be moved back.
        CheckerWordTests.ScreenAt.Put(beside, new Avalonia.PixelRect(1920, 0, 1920, 1080));
        beside.Show();
        beside.Position = new Avalonia.PixelPoint(2000, 100);
        Assert.Equal(new Avalonia.PixelPoint(2000, 100), beside.Position);
        beside.Close();
    }

    [AvaloniaFact]
    public void AllActionButtonsStayInsideTheWindowOnceTheResultsArePaged()
    {
        CheckerSession.EnsureStarted();
        WindowManager.Instance.ShowGenerateWindow();
        Assert.True(CheckerSession.Pump(() => CheckerSession.GenerateWindow?.IsVisible == true, 5000));
        var window = CheckerSession.GenerateWindow!;
        var output = window.GetVisualDescendants().OfType<ControlGenerateText>().Single();
        // Two results make more than one page, which is what shows the next and previous buttons.
        output.AddGeneratedText("一。");
        output.AddGeneratedText("二。");
        CheckerSession.Pump(() => false, 300);

        Assert.True(output.Model.IsNextPreviousVisible);
        // The right edge of each text button, translated into window coordinates, must not pass
        // the window's width.
        foreach (var b in output.GetVisualDescendants().OfType<Button>().Where(b => b.Content is string))
            Assert.True(Avalonia.VisualExtensions.TranslatePoint(b, new Avalonia.Point(b.Bounds.Width, 0), window)!.Value.X <= window.Bounds.Width, $"{b.Content} lies outside");
        window.Hide();
    }

    [AvaloniaFact]
    public async Task CopyInsertAndOpenPutTheGeneratedTextWhereTheySay()
    {
        var at = await SelectInSecondParagraph();
        var original = CheckerSession.WordText;
        WindowManager.Instance.ShowGenerateWindow();
        Assert.True(CheckerSession.Pump(() => CheckerSession.GenerateWindow?.IsVisible == true, 5000));
        var output = CheckerSession.GenerateWindow!.GetVisualDescendants().OfType<ControlGenerateText>().Single();
        output.ShowGeneratedText("新句子。");
        void Press(string name)
        {
            var b = output.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == name);
            // Runs the button's command with its parameter directly instead of raising a click.
            b.Command!.Execute(b.CommandParameter);
        }
        try
        {
            Press("Copy");
            // The 200 ms pump lets the clipboard write finish before it is read.
            CheckerSession.Pump(() => false, 200);
            Assert.Equal("新句子。", await CheckerSession.GenerateWindow.Clipboard!.GetTextAsync());

            Press("Insert");
            // The text goes in at the caret offset returned by the selection step.
            Assert.Equal(original.Insert(at, "新句子。"), CheckerSession.WordText);

            // Forces the fake browser onto PATH before "Open" runs, since Opened is called only
            // afterwards.
            _ = Opener.BrowserLog;
            Press("Open");
            // Open writes the text to a .txt file and hands that file's path to the browser.
            Assert.True(Opener.Opened(l => l.EndsWith(".txt") && File.ReadAllText(l) == "新句子。"));
        }
        finally
        {
            // Replaces the whole Word text with the saved original so later tests see the same
            // paragraphs.
            CheckerSession.Request("set", new JsonObject { ["s"] = 0, ["e"] = CheckerSession.WordText.Length, ["text"] = original });
            CheckerSession.GenerateWindow.Hide();
        }
    }
}

