/*
 * Tests the Checker's work on the Word text: chunked checks and stopping them, the length and
 * sign-in prompts, where findings are marked, the float bar's menu, disabling and pinning the
 * float bar, the action popup's accept and reject, and caret predictions. Each test begins with
 * Ready on the shared CheckerSession. Many steps call helper methods such as
 * Application_WindowSelectionChangeEvent directly instead of waiting for Word's events, and read
 * non-public fields by reflection. Changed settings are put back in finally blocks or by disposing
 * what SmallChunks returns. The shared xUnit collection keeps these tests from running in parallel
 * with CheckerServerTests.
 */
using System.Drawing;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Checker.Lib;
using Checker.Lib.Config;
using Checker.UI;
using CheckLib;
using CheckLib.Checker;
using CheckerWord;
using Vanara.PInvoke;
using Xunit;

namespace Tests.Checker;

/// <summary>The float bar, mark and prediction jobs on the stand-in Word text, against the stand-in server.</summary>
[Collection("CheckServer")]
public class CheckerWordTests
{
    private static WindowManager Manager => WindowManager.Instance;

    /// <summary>
    /// Empty while there is no overflow window or no mark list, so Any and Empty also work before
    /// the first check.
    /// </summary>
    private static IEnumerable<MarkModel> Marks => CheckerSession.Marks?.Model.MarkModels ?? [];

    /// <summary>
    /// Throws NullReferenceException if the field is missing; a value of another type fails the
    /// cast.
    /// </summary>
    private static T? Field<T>(object owner, string name) =>
        (T?)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(owner);

    /// <summary>The Word window has the focus and the text given, the user is signed in, no marks are left.</summary>
    private static async Task<WordInspectHelper> Ready(string text, int caret = 0)
    {
        // Ready sets focus first, then signs in and clears earlier marks, and sets the text and
        // caret last.
        CheckerSession.EnsureStarted();
        Assert.True(CheckerSession.FocusWordUntil(() => CheckerSession.FloatBar?.IsVisible == true));
        await CheckerServerTests.SignIn();
        Manager.ClearAllMark();
        CheckerSession.SetWordText(text, caret);
        return (WordInspectHelper)Manager.InspectHelper!;
    }

    /// <summary>
    /// Raises the Click routed event directly, with no pointer input, so only handlers of that
    /// event run.
    /// </summary>
    private static void Click(Control control) => control.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    private static void ClickCheck() =>
        Click(CheckerSession.FloatBar!.GetVisualDescendants().OfType<Button>().Single(b => b.Classes.Contains("CheckButton")));

    /// <summary>
    /// Waits up to 20 s until no check is running and the condition holds.
    /// </summary>
    private static bool CheckDone(Func<bool> condition) =>
        CheckerSession.Pump(() => !Manager.Model.IsChecking && condition(), 20000);

    /// <summary>Opens the float bar's "more" menu and clicks the item (also in a submenu) with the header.</summary>
    private static void ClickMenuItem(string header)
    {
        ContextMenu? menu = null;
        // The class handler catches the context menu that the FloatRight click opens, and is
        // removed when the using block ends.
        using (MenuBase.OpenedEvent.AddClassHandler<ContextMenu>((m, _) => menu = m))
            Click(CheckerSession.FloatBar!.FindControl<Button>("FloatRight")!);
        Assert.NotNull(menu);
        // Each top-level item comes before its own children; only one level of submenu is
        // searched, and the header must match exactly one item.
        var items = menu!.Items.OfType<MenuItem>().SelectMany(i => i.Items.OfType<MenuItem>().Prepend(i));
        items.Single(i => (string?)i.Header == header).RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        menu.Close();
    }

    /// <summary>Chunks of at most <paramref name="max"/> characters until disposed.</summary>
    private static IDisposable SmallChunks(int max)
    {
        // Starts the sign-in check and waits 500 ms, so AuthResult is present before its limit is
        // changed.
        Manager.CheckIsLogin();
        CheckerSession.Pump(() => false, 500); // the auth info asked for by the first check has come
        User.Instance.AuthResult!.CheckCharMax = max;
        // Disposing sets the limit to 500, not to the value it had before.
        return new Restore(() => User.Instance.AuthResult!.CheckCharMax = 500);
    }

    /// <summary>
    /// Runs the action on each Dispose; disposing twice runs it twice.
    /// </summary>
    private sealed class Restore(Action undo) : IDisposable
    {
        public void Dispose() => undo();
    }

    /// <summary>The window's only screen is one whose working area is the given one (a monitor beside the first one).</summary>
    public class ScreenAt : DispatchProxy
    {
        /// <summary>
        /// The one Screen returned for every screen query.
        /// </summary>
        private Avalonia.Platform.Screen screen = null!;

        /// <summary>
        /// ScreenCount gives 1, AllScreens gives the one screen, and RequestScreenDetails completes
        /// with true. The Changed accessors do nothing, and any other member gives the screen,
        /// which fits members that return a Screen.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
        {
            "get_ScreenCount" => 1, "get_AllScreens" => new[] { screen }, "RequestScreenDetails" => Task.FromResult(true),
            "get_Changed" or "set_Changed" => null, _ => screen,
        };

        public static void Put(TopLevel window, PixelRect area)
        {
            // Builds a Screen with scaling 1 whose bounds and working area are both the given
            // area. A non-public Screens constructor wraps it, and it goes into the window's
            // private _screens field. It must run before the window is positioned.
            var impl = DispatchProxy.Create(typeof(Avalonia.Platform.IScreenImpl), typeof(ScreenAt));
            ((ScreenAt)impl).screen = new(1, area, area, true);
            const BindingFlags any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            typeof(TopLevel).GetField("_screens", any)!.SetValue(window, Activator.CreateInstance(typeof(Screens), any, null, [impl], null));
        }
    }

    // "我的的书。" | "\r我的的书。" | "\r天气好,我们走。\r" with chunks of 10: the doubled 的 in the first
    // two chunks (the same snippet), the comma only in the last.
    private const string ThreeChunks = "我的的书。\r我的的书。\r天气好,我们走。\r";

    [AvaloniaFact]
    public async Task ASecondClickOnCheckStopsTheCheckBeforeTheNextChunk()
    {
        await Ready(ThreeChunks);
        using var _ = SmallChunks(10);

        // The first click starts checking synchronously; the second stops it at once, before the
        // next chunk is sent.
        ClickCheck();
        Assert.True(Manager.Model.IsChecking);
        ClickCheck();

        Assert.False(Manager.Model.IsChecking);
        // A 1.5 s wait shows the check does not resume: the comma, found only in the last chunk,
        // is never marked.
        CheckerSession.Pump(() => false, 1500);
        Assert.False(Manager.Model.IsChecking);
        Assert.DoesNotContain(Marks, m => m.CheckResult?.Wrong == ",");
    }

    [AvaloniaFact]
    public async Task ATextOverTheSetLengthIsCheckedOnlyWhenTheUserConfirms()
    {
        await Ready("我的的书。");
        var limit = CheckerConfig.Instance.TipForMaxCheck;
        // With a limit of 3, the five-character text "我的的书。" goes over it and the confirmation
        // dialog opens.
        CheckerConfig.Instance.TipForMaxCheck = 3;
        try
        {
            // "No" must come first. After "Yes" the marks stay, so a later "No" would still find
            // marks.
            foreach (var answer in new[] { "No", "Yes" })
            {
                var opened = new List<Window>();
                using (Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w)))
                {
                    ClickCheck();
                    // The handler is removed before the answer, so opened holds only what
                    // ClickCheck opened; its first window is taken as the dialog.
                    Assert.True(CheckerSession.Pump(() => opened.Count > 0, 5000));
                }
                Click(opened[0].GetVisualDescendants().OfType<Button>().Single(b => (string?)b.Content == answer));
                // The result is not asserted: for "No" the condition holds as soon as no check
                // runs.
                CheckDone(() => answer == "No" || Marks.Any());
                Assert.Equal(answer == "Yes", Marks.Any());
            }
        }
        finally
        {
            CheckerConfig.Instance.TipForMaxCheck = limit;
        }
    }

    [AvaloniaFact]
    public async Task ACheckSignedOutAsksToSignInAndOkOpensTheSignInWindowThatSignsIn()
    {
        await Ready("我的的书。");
        User.Instance.Logout();
        var opened = new List<Window>();
        using (Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w)))
        {
            ClickCheck();
            Assert.True(CheckerSession.Pump(() => opened.Count > 0, 5000));
            // No check starts while signed out; the dialog comes instead.
            Assert.False(Manager.Model.IsChecking);
            Click(opened[0].GetVisualDescendants().OfType<Button>().Single(b => (string?)b.Content == "Ok"));
            Assert.True(CheckerSession.Pump(() => opened.OfType<WindowLogin>().Any(), 5000));
        }
        // The GET completes sign-in as SignIn does. The tray then swaps its sign-in item for its
        // sign-out item, and the check clicked while signed out is not run afterwards.
        await new HttpClient().GetStringAsync(User.Instance.GetLoginUrl());
        Assert.True(CheckerSession.Pump(User.Instance.IsLogin, 10000));
        Assert.True(CheckerSession.Pump(() => Opener.TrayItem("退出登录").IsVisible && !Opener.TrayItem("登录").IsVisible, 5000));
        Assert.Empty(Marks);
    }

    [AvaloniaFact]
    public async Task ResultsOfAllChunksAreMergedAndEachIsMarkedAtItsOwnPlace()
    {
        await Ready(ThreeChunks);
        using var _ = SmallChunks(10);

        ClickCheck();

        Assert.True(CheckDone(() => Marks.Any(m => m.CheckResult?.Wrong == ",")), "the last chunk was not marked");
        var doubled = Marks.Where(m => m.CheckResult?.Wrong == "的").ToList();
        // The ten-character chunks are "我的的书。\r" and so on. The doubled 的 is at offsets 2 and 8 of
        // the whole text, so the merged results are placed at document offsets, not chunk offsets.
        Assert.Equal([2, 8], doubled.Select(m => ((NetOffice.WordApi.Range)m.MarkData!).Start));
        Assert.All(Marks, m => Assert.True(m.IsVisible));
    }

    [AvaloniaFact]
    public async Task AFindingIsMarkedOnlyWhereTheServerFoundItNotWhereItsSnippetRecurs()
    {
        await Ready("the cat sat. the dog ran over the hill.");

        ClickCheck();

        Assert.True(CheckDone(() => Marks.Any()));
        // "the" begins at 0, 13 and 30. Only 0 and 13 are marked, so the recurrence at 30 is
        // skipped; Order() makes the list order irrelevant.
        Assert.Equal([0, 13], Marks.Select(m => ((NetOffice.WordApi.Range)m.MarkData!).Start).Order());
    }

    [AvaloniaFact]
    public async Task OnlyFindingsWithTheirWrongTextAndSnippetAreMarked()
    {
        var helper = await Ready("我的的书。");
        helper.GetCheckText();
        // A Delete finding at offset 2, inside a snippet spanning 0 to 4. The first two lack the
        // wrong text or the snippet, and only the full one may yield a mark.
        CheckResult Finding(string? wrong, string? snippet) => new()
        {
            Wrong = wrong!, WrongSnippet = snippet!, ActionType = ActionType.Delete,
            Pos = new CheckDataPos { IndexBegin = 2, IndexEnd = 2 }, PosSnippet = new CheckDataPos { IndexBegin = 0, IndexEnd = 4 },
        };
        var full = Finding("的", "我的的书。");

        var marks = helper.CreateMarkModel(new AllCheckResult { AllCheckResults = [Finding(null, "我的的书。"), Finding("的", null), full] });

        // Assert.Same requires the very object passed in, not an equal copy.
        Assert.Same(full, Assert.Single(marks).CheckResult);
    }

    [AvaloniaFact]
    public async Task CheckByTypeFromTheFloatBarMenuMarksTheText()
    {
        await Ready("我的的书。");

        // The menu header here is the command's enum name.
        ClickMenuItem(nameof(CommandName.OfficialDocCheck));

        Assert.True(CheckDone(() => Marks.Any(m => m.CheckResult?.Wrong == "的" && m.IsVisible)));
    }

    [AvaloniaFact]
    public async Task ClearMarksFromTheFloatBarMenuRemovesThem()
    {
        await Ready("我的的书。");
        ClickCheck();
        Assert.True(CheckDone(() => Marks.Any()));

        ClickMenuItem("清除标记");

        Assert.Empty(Marks);
        // Clearing also hides the overflow window.
        Assert.False(CheckerSession.Marks!.IsVisible);
    }

    [AvaloniaFact]
    public async Task OpenInTheCheckerStartsItWithAFileOfTheWordText()
    {
        var helper = await Ready("我的的书。\r天气好。\r");

        var args = Opener.Started(Path.Combine(AppContext.BaseDirectory, "Checker.UI.exe"), () => ClickMenuItem("在校对工具中打开"));

        // The program is started with "-f" and a file that holds exactly the text GetCheckText
        // returns.
        Assert.Equal("-f", args![1]);
        Assert.Equal(helper.GetCheckText(), File.ReadAllText(args[2]));
    }

    [AvaloniaFact]
    public async Task DisableForThisProgramKeepsTheFloatBarAwayFromIt()
    {
        var helper = await Ready("天气好。");
        try
        {
            ClickMenuItem("在此程序中禁用");

            Assert.False(CheckerSession.FloatBar!.IsVisible);
            // A permanent disable: the entry for "winword" has no duration. The finally block
            // lifts it for later tests.
            var entry = Assert.Single(CheckerConfig.Instance.DisableApps, a => a.AppName == "winword");
            Assert.Null(entry.DisableDuration);
            helper.ShowFloatWindow();
            Assert.False(CheckerSession.Pump(() => CheckerSession.FloatBar!.IsVisible, 1000));
        }
        finally
        {
            Manager.IsAppDisable = false;
        }
        helper.ShowFloatWindow();
        Assert.True(CheckerSession.Pump(() => CheckerSession.FloatBar!.IsVisible, 5000));
    }

    [AvaloniaFact]
    public async Task DisableForOneHourHidesTheFloatBarUntilTheHourIsOver()
    {
        var helper = await Ready("天气好。");
        try
        {
            ClickMenuItem("暂停1小时");

            Assert.False(CheckerSession.FloatBar!.IsVisible);
            var entry = Assert.Single(CheckerConfig.Instance.DisableApps, a => a.AppName == "winword");
            // The one-hour pause is stored as the entry's duration.
            Assert.Equal(TimeSpan.FromHours(1), entry.DisableDuration);
            helper.ShowFloatWindow();
            Assert.False(CheckerSession.Pump(() => CheckerSession.FloatBar!.IsVisible, 1000));

            // Moving DisableTime 61 minutes back puts the hour in the past, and both properties
            // read false at once.
            entry.DisableTime = DateTime.Now.AddMinutes(-61);
            Assert.False(Manager.IsAppDisableOneHour);
            Assert.False(Manager.IsAppDisable);
            helper.ShowFloatWindow();
            Assert.True(CheckerSession.Pump(() => CheckerSession.FloatBar!.IsVisible, 5000));
        }
        finally
        {
            Manager.IsAppDisable = false;
        }
    }

    [AvaloniaFact]
    public async Task APinnedFloatBarKeepsItsPlaceAndGetsItBackWhenOpenedAgain()
    {
        var helper = await Ready("天气好。");
        var bar = CheckerSession.FloatBar!;
        try
        {
            // With the bar pinned, the ShowFloatWindow call that would move it beside Word must
            // leave it at 321,123.
            ClickMenuItem("固定位置");
            bar.Position = new PixelPoint(321, 123);

            helper.ShowFloatWindow();
            CheckerSession.Pump(() => false, 500);
            Assert.Equal(new PixelPoint(321, 123), bar.Position);
            var saved = ConfigManager.Instance.LoadUserSetting<WindowFloatModel>(nameof(WindowFloatModel))!;
            Assert.True(saved.IsPin);
            Assert.Equal(new System.Drawing.Point(321, 123), saved.Position);

            // A new float bar reads the saved pin and position when shown. The finally block
            // unpins and saves, so later bars are not pinned.
            var again = new WindowFloat();
            again.Show();
            Assert.Equal(new PixelPoint(321, 123), again.Position);
            again.Close();
        }
        finally
        {
            bar.Model.IsPin = false;
            bar.Model.Save();
        }
    }

    [AvaloniaFact]
    public async Task TheCaretOnAMarkOpensItsActionAndAcceptInsertsIntoWord()
    {
        // "天晴，我们去公园" lacks the final 。; the caret at offset 7 is where the selection change below
        // finds the insert mark.
        var helper = await Ready("天晴，我们去公园\r", 7);
        ClickCheck();
        MarkModel? Insert() => Marks.FirstOrDefault(m => m.CheckResult?.ActionType == ActionType.Insert);
        Assert.True(CheckDone(() => Insert()?.IsVisible == true));

        // The selection-change handler is called with Word's current selection instead of waiting
        // for Word's event.
        helper.Application_WindowSelectionChangeEvent(helper.Application!.Selection);
        // The popup is the overflow window's private _captionWindow.
        var popup = Field<WindowAction>(CheckerSession.Marks!, "_captionWindow");
        Assert.True(popup?.IsVisible, "no action popup for the mark under the caret");
        Assert.True(popup!.Model.IsInsert);
        Assert.Equal("。", popup.Model.InsertText);

        Click(popup.GetVisualDescendants().OfType<Button>().Single(b => (string?)b.Content == "Accept"));

        Assert.Equal("天晴，我们去公园。\r", CheckerSession.WordText);
        Assert.True(CheckerSession.Pump(() => Insert()?.IsVisible == false, 5000));
    }

    [AvaloniaFact]
    public async Task RejectedFindingsAreRememberedAndNotMarkedAgain()
    {
        // " walk" spans offsets 11 to 16, so the caret at 13 is inside the doubled word.
        var helper = await Ready("Let us walk walk home.", 13);
        ClickCheck();
        MarkModel? Doubled() => Marks.FirstOrDefault(m => m.CheckResult?.Wrong == " walk");
        Assert.True(CheckDone(() => Doubled()?.IsVisible == true));
        var snippet = Doubled()!.CheckResult!.WrongSnippet;

        helper.Application_WindowSelectionChangeEvent(helper.Application!.Selection);
        var popup = Field<WindowAction>(CheckerSession.Marks!, "_captionWindow")!;
        Click(popup.FindControl<Button>("BTNReject")!);

        Assert.False(Doubled()!.IsVisible);
        // Rejecting adds the finding's snippet to the good-word dictionary, which the second check
        // below respects.
        Assert.True(DictManager.Instance.GoodWordDict!.HasWord(snippet));
        ClickCheck();
        // Waits only for the check to end; the next 500 ms let any mark appear before the null
        // assertion.
        Assert.True(CheckDone(() => true));
        CheckerSession.Pump(() => false, 500);
        Assert.Null(Doubled());
    }

    [AvaloniaFact]
    public async Task TypingAtTheEndOfASentenceShowsAPredictionAtTheCaretThatEnterInserts()
    {
        // The caret at 7 is at the end, after 。, of the seven-character sentence.
        var helper = await Ready("今天天气很好。", 7);
        helper.Application_WindowSelectionChangeEvent(helper.Application!.Selection);
        var window = () => Field<WindowPredict>(Manager, "WindowPredict");

        Assert.True(CheckerSession.Pump(() => window()?.IsVisible == true && window()!.Model.Text == "今天天气很好。", 10000));
        var caret = helper.GetCaretPosition()!.Value;
        // The window's top-left is at the caret rectangle's right edge, 3 pixels below its bottom.
        Assert.Equal(new PixelPoint(caret.Right, caret.Bottom + 3), window()!.Position);
        // At a caret on a monitor to the right of the first one, the window may grow to that screen's edge.
        var beside = new WindowPredict();
        ScreenAt.Put(beside, new PixelRect(1920, 0, 1920, 1080));
        beside.SetPosition(new PixelPoint(2000, 100));
        // The screen spans x 1920 to 3840, so a window at x 2000 may be 3840 - 2000 = 1840 wide.
        Assert.Equal(1840, beside.MaxWidth);

        // Both Enter down and Enter up are intercepted. Accepting inserts the prediction at the
        // caret, which doubles the sentence and hides the window.
        Assert.True(Manager.OnHotkeyIntercepted(User32.VK.VK_RETURN, true));
        Assert.True(Manager.OnHotkeyIntercepted(User32.VK.VK_RETURN, false));
        Assert.True(CheckerSession.Pump(() => CheckerSession.WordText == "今天天气很好。今天天气很好。", 5000));
        Assert.False(window()!.IsVisible);

        helper.Application_WindowSelectionChangeEvent(helper.Application!.Selection);
        Assert.True(CheckerSession.Pump(() => window()!.IsVisible && window()!.Model.Text == "今天天气很好。", 10000));
        CheckerSession.Pump(() => false, 300); // the stream has ended
        // Escape, after the stream has ended, hides the window; the unchanged text shows nothing
        // was inserted.
        Manager.OnHotkeyIntercepted(User32.VK.VK_ESCAPE, true);
        Manager.OnHotkeyIntercepted(User32.VK.VK_ESCAPE, false);
        Assert.True(CheckerSession.Pump(() => !window()!.IsVisible, 5000));
        Assert.Equal("今天天气很好。今天天气很好。", CheckerSession.WordText);

        // Back at a text whose prediction is cached while another one streams: the stream stops, the cached one stays.
        var longText = string.Concat(Enumerable.Range(0, 40).Select(i => $"word{i} "));
        // 40 words of "wordN " make 270 characters (10 × 6 + 30 × 7), with the caret at the end.
        CheckerSession.SetWordText(longText, longText.Length);
        helper.Application_WindowSelectionChangeEvent(helper.Application!.Selection);
        Assert.True(CheckerSession.Pump(() => window()!.IsVisible && window()!.Model.Text?.StartsWith("word0") == true, 10000));
        // The caret at 14 is the end of the doubled sentence. The 1.5 s wait shows the streaming
        // prediction is dropped and the earlier one for this text is kept.
        CheckerSession.SetWordText("今天天气很好。今天天气很好。", 14);
        helper.Application_WindowSelectionChangeEvent(helper.Application!.Selection);
        CheckerSession.Pump(() => false, 1500);
        Assert.Equal("今天天气很好。", window()!.Model.Text);
    }

    [AvaloniaFact]
    public async Task ThePredictKindFollowsTheCaretPlaceAndTheChosenOptions()
    {
        var helper = await Ready("");
        var model = Manager.Model;
        var kinds = new List<CommandName?>();
        string? reference = null;
        // A prediction is asked for only with a text; the kind alone is handed on also when none applies.
        NeedPredictEvent record = (text, kind) => { kinds.Add(text == null ? null : kind); reference = text; };
        helper.NeedPredict += record;
        // Clears the record, sets text and caret, and fires the selection change; Assert.Single
        // requires exactly one NeedPredict call.
        CommandName? KindAt(string text, int caret)
        {
            kinds.Clear();
            CheckerSession.SetWordText(text, caret);
            helper.Application_WindowSelectionChangeEvent(helper.Application!.Selection);
            return Assert.Single(kinds);
        }
        try
        {
            Assert.Equal(CommandName.PredictPart, KindAt("今天天气很好。", 7));
            // Offset 3 is inside the sentence, so no kind applies.
            Assert.Null(KindAt("今天天气很好。", 3));
            // The reference reads in document order, ending with the caret's paragraph.
            Assert.Equal(CommandName.PredictPart, KindAt("今天天气很好。\r然后", 10));
            Assert.Equal("今天天气很好。\r然后", reference);
            model.IsPredictPart = false;
            model.IsPredictSentence = true;
            Assert.Equal(CommandName.PredictSentence, KindAt("今天天气很好。", 7));
            // Offset 8, after the "\r", is at a paragraph start: a sentence prediction does not
            // apply there, but a paragraph prediction does once enabled.
            Assert.Null(KindAt("今天天气很好。\r", 8));
            model.IsPredictParagraph = true;
            Assert.Equal(CommandName.PredictParagraph, KindAt("今天天气很好。\r", 8));
        }
        finally
        {
            // The handler is removed and the three options are set to part on, sentence and
            // paragraph off, whatever the assertions did.
            helper.NeedPredict -= record;
            model.IsPredictPart = true;
            model.IsPredictSentence = false;
            model.IsPredictParagraph = false;
        }
    }
}
