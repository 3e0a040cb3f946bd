/*
 * Drives the Writer's main window headlessly to test sign-in and proofreading. Start builds the
 * App on a lifetime owned by the test and waits for the first tab's editor. Meanwhile a class
 * handler set up in the constructor records every window that opens, so Answer and
 * SignInThroughLoginWindow can find message boxes and the login window. Check signs in directly
 * when needed, fills the editor, clears the tab's old results, clicks the check button and polls
 * until new results arrive. UserClient.Instance and SpellErrorManager.Instance are singletons, so
 * tests that need a signed-out start call Logout first.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using AvaloniaEdit;
using CheckLib;
using TextControl;
using Writer.UI;
using Xunit;
using Resource = Writer.UI.Properties.Resource;
using TextBox = TextControl.TextBox;

namespace Tests.Writer;

/// <summary>Sign-in, proofreading and marks of the Writer against the stand-in server.</summary>
[Collection("CheckServer")]
public class WriterCheckTests : IDisposable
{
    /// <summary>
    /// A single static client serves every test's sign-in requests.
    /// </summary>
    private static readonly HttpClient Browser = new();
    private readonly ClassicDesktopStyleApplicationLifetime _lifetime = new();
    /// <summary>
    /// Hidden windows stay in this list, so every lookup in it also filters on IsVisible.
    /// </summary>
    private readonly List<Window> _opened = [];
    private readonly IDisposable _watch;
    private MainWindow? _window;

    /// <summary>
    /// The handler is kept so that Dispose can detach it; otherwise later tests would keep adding
    /// windows to this instance's list.
    /// </summary>
    public WriterCheckTests() => _watch = Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => _opened.Add(w));

    /// <summary>The Writer as the launcher starts it, shown: the login dialog needs a visible owner.</summary>
    private async Task<MainWindow> Start()
    {
        TextControl.TextBoxTests.EnsureTheme();
        // Initialize and then OnFrameworkInitializationCompleted follow the platform's startup
        // order, and the cast below relies on the lifetime holding a MainWindow afterwards.
        var app = new App { ApplicationLifetime = _lifetime };
        app.Initialize();
        app.OnFrameworkInitializationCompleted();
        _window = (MainWindow)_lifetime.MainWindow!;
        _window.Show();
        // The first tab's editor control appears asynchronously; Area() and Editor() would fail on
        // a null EditorControl without this wait.
        await Until(() => Area().Model.SelectedItem?.EditorControl != null);
        return _window;
    }

    /// <summary>Hidden, not closed: closing would prompt to save the edited tab.</summary>
    public void Dispose()
    {
        _window?.Hide();
        _watch.Dispose();
        _lifetime.Dispose();
    }

    /// <summary>
    /// Single throws when the window holds no EditorArea or more than one.
    /// </summary>
    private EditorArea Area() => _window!.GetLogicalDescendants().OfType<EditorArea>().Single();

    private TextEditor Editor() => Area().Model.SelectedItem.EditorControl.GetLogicalDescendants().OfType<TextEditor>().Single();

    private static async Task Until(Func<bool> done)
    {
        // Polls every 10 ms, up to 1000 times (about ten seconds); the final assert re-evaluates
        // done, so a timeout fails the test instead of returning quietly.
        for (var i = 0; i < 1000 && !done(); i++)
            await Task.Delay(10);
        Assert.True(done());
    }

    /// <summary>
    /// Raises Click directly on the first matching button, without pointer input; First throws if
    /// no button matches.
    /// </summary>
    private void Click(Func<Button, bool> which) =>
        _window!.GetLogicalDescendants().OfType<Button>().First(which).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>
    /// The user button is recognised by a TextBlock inside it that carries the login text, not by
    /// its Content.
    /// </summary>
    private void ClickUser() => Click(b => b.GetLogicalDescendants().OfType<TextBlock>().Any(t => t.Text == Resource.WindowLogin));

    private void ClickCheck() => Click(b => Equals(b.Content, Resource.Menu_Check));

    /// <summary>Waits for the message box whose text starts so, and presses one of its buttons.</summary>
    private async Task Answer(string text, string button)
    {
        Window? box = null;
        // The assignment inside the predicate keeps the found box for the click below, and the
        // prefix match lets callers pass only the start of the message.
        await Until(() => (box = _opened.FirstOrDefault(w => w.IsVisible &&
            w.GetLogicalDescendants().OfType<TextBlock>().Any(t => t.Text?.StartsWith(text) == true))) != null);
        box!.GetLogicalDescendants().OfType<Button>().Single(b => Equals(b.Content, button)).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // Waiting for the box to hide keeps a following Answer from finding this same box, which
        // stays in _opened.
        await Until(() => !box.IsVisible);
    }

    /// <summary>The login window polls the server; the browser opening its page signs the user in.</summary>
    private async Task SignInThroughLoginWindow()
    {
        WindowLogin? login = null;
        await Until(() => (login = _opened.OfType<WindowLogin>().FirstOrDefault(w => w.IsVisible)) != null);
        // The user is still signed out while the window is up; the GET below signs in, and the
        // window's polling then shows the success message.
        Assert.False(UserClient.Instance.IsLogin());
        await Browser.GetStringAsync(UserClient.Instance.GetLoginUrl());
        await Answer(string.Format(Resource.LoginSuccess, ""), "OK");
        Assert.True(UserClient.Instance.IsLogin());
        Assert.False(login!.IsVisible);
    }

    private async Task SignIn()
    {
        // Skips the login when a previous test has already signed the shared client in.
        if (UserClient.Instance.IsLogin()) return;
        await Browser.GetStringAsync(UserClient.Instance.GetLoginUrl());
        // GetLoginCallback completes the login without any login window, and it must report no
        // error.
        Assert.True((await UserClient.Instance.GetLoginCallback()).Error.IsNoError());
    }

    /// <summary>Puts the text in the editor and presses the check button until the results are back.</summary>
    private async Task Check(string text)
    {
        await SignIn();
        Editor().Text = text;
        // Clearing the old result first makes the wait below see only this check's results.
        Area().Model.SelectedItem.AllCheckResult = null;
        ClickCheck();
        // Both conditions must hold, results present and IsChecking cleared, so the check has
        // fully finished before marks are inspected.
        await Until(() => Area().Model.SelectedItem.AllCheckResult != null && !_window!.Model.IsChecking);
    }

    [AvaloniaFact]
    public async Task The_user_button_signs_in_through_the_login_window()
    {
        UserClient.Instance.Logout();
        var window = await Start();

        ClickUser();
        await SignInThroughLoginWindow();
        Assert.True(window.Model.IsLogin);

        // Signed in, the button opens the dashboard page instead of another login window.
        ClickUser();
        // There is no state change to wait for here, so a short delay lets any window open before
        // the test asserts its absence.
        await Task.Delay(100);
        Assert.DoesNotContain(_opened, w => w is WindowLogin && w.IsVisible);
    }

    [AvaloniaFact]
    public async Task Checking_without_sign_in_asks_to_sign_in_and_the_login_window_signs_in()
    {
        UserClient.Instance.Logout();
        await Start();

        // Without sign-in, the check shows the LoginFirst message, and answering it opens the
        // login window that the helper then completes.
        ClickCheck();
        await Answer(Resource.LoginFirst, "OK");
        await SignInThroughLoginWindow();
    }

    private const string Faulty = "天气很好,真的很好。\n我们去公园，天晴\nCats sleep a lot lot.\nit rains.";

    [AvaloniaFact]
    public async Task Checking_a_text_with_faults_draws_marks_and_a_clean_text_finds_nothing()
    {
        await Start();

        await Check(Faulty);
        Assert.Equal([ActionType.Replace, ActionType.Insert, ActionType.Delete, ActionType.Replace],
            Area().Model.SelectedItem.AllCheckResult.AllCheckResults.Select(r => r.ActionType));
        // UpdateLayout runs on each poll so the marks are drawn and registered; the map is a
        // singleton, so four is a lower bound.
        await Until(() => { _window!.UpdateLayout(); return SpellErrorManager.Instance.SpellErrorMap.Count >= 4; });

        // The corrected first line alone yields an empty result and a NotFoundError box, which
        // must be dismissed.
        await Check("天气很好，真的很好。");
        await Answer(Resource.NotFoundError, "OK");
        Assert.Empty(Area().Model.SelectedItem.AllCheckResult.AllCheckResults);
    }

    /// <summary>Places the caret on the mark and presses a button of the popup it opens.</summary>
    private void Press(string before, bool accept, ActionType expected)
    {
        var editor = Editor();
        // Moving the caret to 0 first and running the jobs makes the move onto the mark a real
        // caret change, which is what opens the popup.
        editor.TextArea.Caret.Offset = 0;
        Dispatcher.UIThread.RunJobs();
        _window!.UpdateLayout();
        // The offset lands one past the prefix; for "天气很好" that is 0 + 4 + 1 = 5, just after the
        // marked comma.
        editor.TextArea.Caret.Offset = editor.Text.IndexOf(before) + before.Length + 1;
        // Flushes the dispatcher work queued by the caret move, so the popup is visible before the
        // assert.
        Dispatcher.UIThread.RunJobs();
        var popup = ((TextBox)Area().Model.SelectedItem.EditorControl)._windowAction!;
        Assert.True(popup.IsVisible);
        Assert.Equal(expected, popup.Model.CheckResult!.ActionType);
        // The accept button is the only button not named btnReject; Single fails if the popup
        // shows more.
        var button = accept
            ? popup.GetLogicalDescendants().OfType<Button>().Single(b => b.Name != "btnReject")
            : popup.FindControl<Button>("btnReject")!;
        button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.False(popup.IsVisible);
    }

    [AvaloniaFact]
    public async Task Accepting_a_mark_applies_its_replace_delete_or_insert_and_rejecting_drops_it()
    {
        await Start();
        await Check(Faulty);

        // Order matters: each accepted edit changes the text, so every later prefix is looked up
        // in the already edited text.
        Press("天气很好", true, ActionType.Replace);
        Press("我们去公园，天", true, ActionType.Insert);
        Press("Cats sleep a lot", true, ActionType.Delete);
        Press("lot.\n", false, ActionType.Replace);

        Assert.Equal("天气很好，真的很好。\n我们去公园，天晴。\nCats sleep a lot.\nit rains.", Editor().Text);
        // Once every mark has been accepted or rejected, no spell error remains in the text.
        Assert.Empty(SpellErrorManager.Instance.ContainSpellError(Editor().Text));
    }

    /// <summary>A wrong snippet is reported once: both lines are marked by the one result.</summary>
    [AvaloniaFact]
    public async Task The_merge_skips_a_repeated_snippet_within_one_check()
    {
        await Start();

        await Check("天气很好,真的很好。\n天气很好,真的很好。");
        Assert.Single(Area().Model.SelectedItem.AllCheckResult.AllCheckResults);
        // A second check finds the snippet again.
        await Check("天气很好,真的很好。\n天气很好,真的很好。");
        Assert.Single(Area().Model.SelectedItem.AllCheckResult.AllCheckResults);
        var document = Editor().Document;
        // Each document line carries exactly one spell error, so the single result marks both
        // lines.
        Assert.All(document.Lines, line => Assert.Single(SpellErrorManager.Instance.ContainSpellError(document.GetText(line))));
    }
}
