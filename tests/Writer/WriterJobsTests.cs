/*
 * Runs the Writer's features end to end on the headless platform, each test through the main
 * window that App builds. Start sets the command-line arguments on a lifetime that shuts down only
 * when told to, then waits for the selected tab's editor. A class handler records every opened
 * window, so Answer can press buttons in message boxes found by title. Each test writes its files
 * to its own temporary folder, which Dispose deletes. WriterConfig.Instance and its history are
 * shared singletons, so several tests restore the settings they change. PathItem fakes storage
 * items and the storage provider through DispatchProxy, so dropping and save-as run without a
 * platform picker.
 */
using System.Reflection;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.VisualTree;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using Avalonia.Threading;
using AvaloniaEdit;
using AvaloniaHex;
using EditorCore;
using IconPacks.Avalonia.PhosphorIcons;
using Tabalonia.Controls;
using Ursa.Controls;
using Writer.UI;
using Writer.UI.Properties;
using Xunit;
using TextBox = TextControl.TextBox;

namespace Tests.Writer;

/// <summary>The Writer's jobs, each through the main window as the program builds it.</summary>
public class WriterJobsTests : IDisposable
{
    private readonly ClassicDesktopStyleApplicationLifetime _lifetime = new();
    private readonly string _dir = Directory.CreateTempSubdirectory("writer-jobs").FullName;
    private static readonly RoutedEventArgs NoArgs = new();

    private readonly List<Window> _opened = [];
    private readonly IDisposable _watch;

    public WriterJobsTests()
    {
        // Closing or hiding the main window then does not end the lifetime in the middle of a
        // test.
        _lifetime.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        _watch = Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (s, _) => _opened.Add((Window)s!));
    }

    public void Dispose()
    {
        _lifetime.Dispose();
        _watch.Dispose();
        // Deletes the folder recursively, together with every file the test wrote into it.
        Directory.Delete(_dir, true);
    }

    private async Task<MainWindow> Start(params string[] args)
    {
        // The arguments are set before the App initializes, because the files named in them are
        // opened during startup.
        _lifetime.Args = args;
        var app = new App { ApplicationLifetime = _lifetime };
        app.Initialize();
        app.OnFrameworkInitializationCompleted();
        var window = (MainWindow)_lifetime.MainWindow!;
        await Until(() => Area(window).Model.SelectedItem?.EditorControl != null);
        return window;
    }

    private static async Task Until(Func<bool> done)
    {
        // Up to 500 polls of 10 ms, about five seconds, with a final assert so a timeout fails the
        // test.
        for (var i = 0; i < 500 && !done(); i++)
            await Task.Delay(10);
        Assert.True(done());
    }

    /// <summary>Starts the Writer and opens the files one after another, so the tabs keep their order.</summary>
    private async Task<(MainWindow, EditorAreaModel)> StartWith(params string[] files)
    {
        var window = await Start();
        foreach (var file in files)
            await Area(window).OpenFile(file);
        return (window, Area(window).Model);
    }

    private static T Find<T>(Control root) => root.GetLogicalDescendants().OfType<T>().Single();
    private static EditorArea Area(MainWindow w) => Find<EditorArea>(w);
    private static TextEditor Editor(TabInfo tab) => Find<TextEditor>(tab.EditorControl);
    /// <summary>
    /// This is null once every tab is closed, which is why some callers use ?. on it.
    /// </summary>
    private static TabInfo Current(MainWindow w) => Area(w).Model.SelectedItem;
    private static void Click(Button b) => b.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    private string NewFile(string name, string text) => NewFile(name, Encoding.UTF8.GetBytes(text));

    private string NewFile(string name, byte[] bytes)
    {
        var path = Path.Combine(_dir, name);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    /// <summary>Presses a button of the message box that the Writer shows with this title.</summary>
    private async Task Answer(string title, MessageBoxResult answer)
    {
        Window? box = null;
        // LastOrDefault takes the newest visible box with that title, because earlier boxes stay
        // in _opened.
        await Until(() => (box = _opened.LastOrDefault(w => w.Title == title && w.IsVisible)) != null);
        // Buttons are matched by content equal to the enum name, such as "Yes" or "Cancel".
        Click(box!.GetLogicalDescendants().OfType<Button>().Single(b => b.Content as string == answer.ToString()));
    }

    /// <summary>The settings file, whose path the Writer fixes when its config is first used.</summary>
    private static string Config() =>
        File.ReadAllText((string)typeof(WriterConfig).GetField("SaveFilePath", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!);

    /// <summary>Closes a shown main window, whose tabs are unmodified.</summary>
    private static async Task CloseShown(MainWindow window)
    {
        window.Close();
        // The wait confirms the window really hid, meaning no save prompt held it open.
        await Until(() => !window.IsVisible);
    }

    [AvaloniaFact]
    public async Task Started_without_arguments_shows_one_empty_tab()
    {
        var window = await Start();

        // A fresh start has exactly one tab; it is selected and its text is empty.
        var tab = Assert.Single(Area(window).Model.Tabs);
        Assert.Same(tab, Current(window));
        Assert.Equal("", Editor(tab).Text);
    }

    [AvaloniaFact]
    public async Task A_file_named_on_the_command_line_opens_in_the_selected_tab()
    {
        var file = NewFile("note.txt", "第一行\nsecond line");

        var window = await Start(file);

        var tab = Current(window);
        Assert.Equal(file, tab.FullFileName);
        Assert.Equal("note.txt", tab.Header);
        Assert.Contains("second line", Editor(tab).Text);
    }

    [AvaloniaFact]
    public async Task Job01_New_file_from_the_menu_and_the_add_button()
    {
        var window = await Start();
        window.OnMenuNew(null, NoArgs);
        var add = Area(window).FindControl<TabsControl>("MainTabs")!.NewItemFactory!;
        // Calling the tab control's NewItemFactory does what its add button does; with the menu
        // tab and the initial tab, that makes three.
        var added = (TabInfo)add();

        var tabs = Area(window).Model.Tabs;
        Assert.Equal(3, tabs.Count);
        Assert.Same(added, Current(window));
        Assert.All(tabs, t => Assert.Equal(Resource.NewFileName, t.Header));
        Assert.IsType<TextBox>(added.EditorControl);
    }

    [AvaloniaFact]
    public async Task Job02_Open_file_reuses_its_tab_records_history_and_refuses_a_missing_file()
    {
        var file = NewFile("a.txt", "hello");
        var window = await Start();
        var area = Area(window);
        await area.OpenFile(file);
        // Opening the same path again reuses its tab, so only the initial tab and a.txt exist.
        await area.OpenFile(file);
        Assert.Equal(2, area.Model.Tabs.Count);
        Assert.Equal("hello", Editor(Current(window)).Text);
        // Index 0 of the history holds the most recently opened file.
        Assert.Equal(file, WriterConfig.Instance.HistoryViewModel.HistoryFiles[0].Path);

        // The task is held, not awaited, so the error box it shows can be answered first.
        var missing = area.OpenFile(Path.Combine(_dir, "none.txt"));
        await Answer(Resource.Error, MessageBoxResult.OK);
        await missing;
        Assert.Equal(2, area.Model.Tabs.Count);
        Assert.DoesNotContain(WriterConfig.Instance.HistoryViewModel.HistoryFiles, h => h.Path.EndsWith("none.txt"));
    }

    [AvaloniaFact]
    public async Task Job02_The_editor_is_chosen_by_extension_then_by_content()
    {
        var window = await Start();
        var area = Area(window);
        async Task<EditorCoreCtrl> Open(string name, byte[] bytes)
        {
            await area.OpenFile(NewFile(name, bytes));
            return Current(window).EditorControl;
        }

        // a.json opens as text despite its 0x01 byte because of its extension, while a.dat opens
        // in the hex view because of its NUL byte.
        Assert.IsType<TextBox>(await Open("a.json", [0x7B, 0x01, 0x7D]));
        Assert.IsType<HexControl>(await Open("a.dat", [0x41, 0x00, 0x42]));
        // Without a known extension, UTF-8 text with CRLF opens as text, and so does a file that
        // starts with the UTF-16 LE byte order mark FF FE, despite its 0x00.
        Assert.IsType<TextBox>(await Open("b.dat", "行\r\n"u8.ToArray()));
        Assert.IsType<TextBox>(await Open("c.dat", [0xFF, 0xFE, 0x41, 0x00]));
    }

    [Theory]
    [InlineData("utf8", 65001, 0)]
    [InlineData("utf8bom", 65001, 3)]
    [InlineData("ascii", 65001, 0)]
    [InlineData("gb18030", 54936, -1)]
    public void Encoding_detection(string kind, int codePage, int preamble)
    {
        // Code page 54936 (GB18030) exists on .NET only after this provider is registered.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // Eight repeated lines give the detector a longer sample of multibyte text than one line
        // would.
        var text = string.Concat(Enumerable.Repeat("我们今天去学校上课，老师讲了很多有趣的故事。\n", 8));
        var bytes = kind switch
        {
            "utf8" => new UTF8Encoding(false).GetBytes(text),
            "utf8bom" => [.. Encoding.UTF8.GetPreamble(), .. Encoding.UTF8.GetBytes(text)],
            "ascii" => "plain text\n"u8.ToArray(),
            _ => Encoding.GetEncoding(54936).GetBytes(text),
        };
        var encoding = FileDetect.DetectFileEncoding(NewFile(kind, bytes));
        Assert.Equal(codePage, encoding.CodePage);
        // A negative preamble skips the preamble check for the GB18030 case; plain ASCII is
        // expected as UTF-8 without a BOM.
        if (preamble >= 0)
            Assert.Equal(preamble, encoding.GetPreamble().Length);
    }

    [AvaloniaFact]
    public async Task Job03_and_14_Open_folder_shows_its_tree_and_a_tapped_file_opens()
    {
        var folder = Path.Combine(_dir, "p");
        Directory.CreateDirectory(Path.Combine(folder, "sub"));
        var file = NewFile("p/t.txt", "tree");
        var window = await Start();
        // As the folder picker gives it.
        window.OpenFolder(folder + Path.DirectorySeparatorChar);

        // The history stores the folder without the trailing separator that was passed in.
        Assert.True(window.Model.ShowFolderView);
        Assert.Equal(folder, WriterConfig.Instance.HistoryViewModel.HistoryFolders[0].Path);
        var explorer = Find<FileExplorerControl>(window);
        var root = Assert.Single(explorer.Model.RootItems);
        Assert.Equal(["sub", "t.txt"], root.Children.Select(c => c.Name));

        var tree = explorer.FindControl<TreeView>("treeView")!;
        tree.SelectedItem = root.Children[0];
        // A tap on a selected folder expands it, and a tap on a selected file opens it in a tab.
        tree.RaiseEvent(new TappedEventArgs(InputElement.TappedEvent, null!));
        Assert.True(root.Children[0].IsExpanded);
        tree.SelectedItem = root.Children[1];
        tree.RaiseEvent(new TappedEventArgs(InputElement.TappedEvent, null!));
        await Until(() => Current(window).FullFileName == file);

        // Going up from p makes the test's temporary folder current, and SynsActiveFile then
        // selects the active tab's file in the tree.
        explorer.Model.OpenParentFolder();
        Assert.Equal(_dir, explorer.Model.CurrentPath);
        explorer.Model.SynsActiveFile();
        Assert.Equal(file, explorer.Model.SelectedItem?.FullFileName);
        window.Model.ShowFolderView = false;
    }

    [AvaloniaFact]
    public async Task Job04_Save_and_save_all_write_the_files()
    {
        TextControl.TextBoxTests.EnsureTheme();
        var a = NewFile("a.txt", "a");
        var b = NewFile("b.txt", "b");
        var (window, model) = await StartWith(a, b);
        var tabs = model.Tabs;
        // tabs[0] is the initial empty tab and tabs[1] and tabs[2] are a and b; inserting at 1
        // appends after each single character.
        Editor(tabs[1]).Document.Insert(1, "1");
        Editor(tabs[2]).Document.Insert(1, "2");
        // Save writes only the selected tab, which is b as the last one opened, so b becomes "b2"
        // while a stays "a" until SaveAll.
        window.OnMenuSave(null, NoArgs);
        await Until(() => File.ReadAllText(b) == "b2");
        Assert.Equal("a", File.ReadAllText(a));
        window.OnMenuSaveAll(null, NoArgs);
        await Until(() => File.ReadAllText(a) == "a1");
        // The initial untitled tab is skipped, as it was never edited.
        Assert.All(tabs.Skip(1), t => Assert.False(t.EditorInfo.IsModified));

        // A save to the path the save-as picker gives renames the tab.
        tabs[2].EditorControl.FullFileName = Path.Combine(_dir, "b2.txt");
        window.OnMenuSave(null, NoArgs);
        await Until(() => tabs[2].Header == "b2.txt");
        Assert.Equal("b2", File.ReadAllText(Path.Combine(_dir, "b2.txt")));

        // A save-as that fails (the picked name is a folder) keeps the tab on its file: the next save writes it.
        var taken = Directory.CreateDirectory(Path.Combine(_dir, "taken")).FullName;
        window.Show();
        // The window's picker answers with that name (the field where the window keeps its platform's pickers).
        typeof(TopLevel).GetField("_storageProvider", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(window, PathItem.Proxy<IStorageProvider>(taken));
        // The "!" goes after "b2", which makes "b2!".
        Editor(tabs[2]).Document.Insert(2, "!");
        window.OnMenuSaveAs(null, NoArgs);
        // The failure is reported by the text control, so the error title comes from that
        // library's resources.
        await Answer(global::TextControl.Properties.Resource.Error, MessageBoxResult.OK);
        window.OnMenuSave(null, NoArgs);
        // The failed save-as left the tab on b2.txt, so the plain save writes there and the header
        // is unchanged.
        await Until(() => File.ReadAllText(Path.Combine(_dir, "b2.txt")) == "b2!");
        Assert.Equal("b2.txt", tabs[2].Header);
        await CloseShown(window);
    }

    [AvaloniaTheory]
    [InlineData(MessageBoxResult.Yes, "ab", false)]
    [InlineData(MessageBoxResult.No, "a", false)]
    [InlineData(MessageBoxResult.Cancel, "a", true)]
    public async Task Job05_Closing_a_modified_tab_asks_to_save(MessageBoxResult answer, string saved, bool stays)
    {
        var file = NewFile("a.txt", "a");
        var window = await Start(file);
        var tab = Current(window);
        Editor(tab).Document.Insert(1, "b");
        // CloseTab waits on the save prompt, so its task is held until Answer has pressed the
        // button.
        var close = Area(window).Model.CloseTab(tab);
        await Answer(Resource.SaveFirstTitle, answer);

        // Yes saves "ab" and closes, No closes and leaves the file as "a", and Cancel keeps the
        // tab and CloseTab returns false.
        Assert.Equal(!stays, await close);
        Assert.Equal(stays, Area(window).Model.Tabs.Contains(tab));
        Assert.Equal(saved, File.ReadAllText(file));
    }

    [AvaloniaFact]
    public async Task Job05_Exit_asks_for_modified_tabs_then_saves_the_config()
    {
        var window = await Start(NewFile("a.txt", "a"));
        Editor(Current(window)).Document.Insert(0, "x");
        // The width goes into the shared config, so it is saved here and restored at the end.
        var width = window.Model.FolderViewWidth;
        window.Model.FolderViewWidth = 321;

        window.OnMenuExit(null, NoArgs);
        await Answer(Resource.SaveFirstTitle, MessageBoxResult.Cancel);
        // After a cancelled exit nothing changes, so a short delay stands in for a wait before
        // asserting that the tab is still there.
        await Task.Delay(100);
        Assert.Single(Area(window).Model.Tabs);

        window.OnMenuExit(null, NoArgs);
        await Answer(Resource.SaveFirstTitle, MessageBoxResult.No);
        // Exit writes the config only after the modified tab has been handled, so the file is
        // polled for the new width.
        await Until(() => Config().Contains("\"FolderViewWidth\": 321"));
        Assert.Empty(Area(window).Model.Tabs);
        window.Model.FolderViewWidth = width;
    }

    [AvaloniaFact]
    public async Task Job06_Undo_and_redo()
    {
        var window = await Start();
        var editor = Editor(Current(window));
        editor.Document.Insert(0, "abc");
        window.OnMenuUndo(null, NoArgs);
        // Undo and redo run through the menu handlers, so the text is polled rather than asserted
        // at once.
        await Until(() => editor.Text == "");
        window.OnMenuRedo(null, NoArgs);
        await Until(() => editor.Text == "abc");
    }

    [AvaloniaFact]
    public async Task Job07_Editing_keys_work_in_the_tab_editor()
    {
        var window = await Start();
        var editor = Editor(Current(window));
        editor.Text = "one\ntwo";
        editor.TextArea.Caret.Line = 2;
        editor.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Up, KeyModifiers = KeyModifiers.Alt });
        Assert.Equal("two\none", editor.Text);

        // Ctrl+I as the editor's own binding of that key leaves it: handled. The line is indented like the one above.
        editor.Text = "    one\ntwo";
        editor.TextArea.Caret.Line = 2;
        editor.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.I, KeyModifiers = KeyModifiers.Control, Handled = true });
        Assert.Equal("    one\n    two", editor.Text);
    }

    [AvaloniaFact]
    public async Task Job08_Folder_pane_hides_to_zero_width_and_comes_back_at_its_width()
    {
        var window = await Start();
        // Column 0 of contentGrid is the folder pane; its width follows FolderViewWidth while the
        // pane is shown and drops to 0 when hidden.
        var column = window.FindControl<Grid>("contentGrid")!.ColumnDefinitions[0];
        window.Model.ShowFolderView = true;
        Assert.Equal(window.Model.FolderViewWidth, column.Width.Value);
        window.OnMenuFolderView(null, NoArgs);
        Assert.False(window.Model.ShowFolderView);
        Assert.Equal(0, column.Width.Value);
        // Hiding from the explorer itself also leaves the flag false.
        Find<FileExplorerControl>(window).Hide();
        Assert.False(window.Model.ShowFolderView);
    }

    [AvaloniaFact]
    public async Task Job09_Theme_toolbar_and_maximize()
    {
        var window = await Start();
        var theme = Application.Current!.RequestedThemeVariant;
        var dark = window.Model.IsDark;
        var toolbar = window.Model.ShowToolBar;
        // The theme, dark flag and toolbar flag are app-wide, so the finally block restores them
        // even when an assert fails.
        try
        {
            window.OnDark(null, NoArgs);
            // OnDark flips the theme relative to the current dark flag.
            Assert.Equal(dark ? ThemeVariant.Light : ThemeVariant.Dark, Application.Current.RequestedThemeVariant);
            window.OnShowToolBar(null, NoArgs);
            Assert.Equal(!toolbar, window.Model.ShowToolBar);
            Click(window.FindControl<Button>("btnResize")!);
            Assert.Equal(WindowState.Maximized, window.WindowState);
            // Once maximized, the resize button's icon switches to CornersIn.
            Assert.Equal(PackIconPhosphorIconsKind.CornersIn, window.FindControl<PackIconPhosphorIcons>("iconResize")!.Kind);
        }
        finally
        {
            window.Model.IsDark = dark;
            window.Model.ShowToolBar = toolbar;
            Application.Current.RequestedThemeVariant = theme;
        }
    }

    [AvaloniaFact]
    public async Task Job10_and_11_About_and_settings_apply_to_open_editors_and_reset()
    {
        TextControl.TextBoxTests.EnsureTheme();
        var window = await Start();
        window.Show();
        try
        {
            window.OnAbout(null, NoArgs);
            // _opened belongs to this test instance, so exactly one about window is expected.
            var about = Assert.Single(_opened.OfType<WindowAbout>());
            about.Close();

            Click(window.GetLogicalDescendants().OfType<Button>().Single(b => b.Content as string == Resource.SettingTitle));
            var settings = Assert.Single(_opened.OfType<SettingWindow>());
            var editor = Editor(Current(window));
            var lineNumbers = settings.GetLogicalDescendants().OfType<CheckBox>().First(c => c.Content as string == Resource.Setting_LineNumbers);
            Assert.True(editor.ShowLineNumbers);
            // Unchecking applies at once to the open editor and is written to the settings file.
            lineNumbers.IsChecked = false;
            Assert.False(editor.ShowLineNumbers);
            Assert.Contains("\"EnableLineNumbers\": false", Config());

            // A new spelling-mark colour redraws the open editor's marks, which still open their popup.
            await Area(window).OpenFile(NewFile("m.txt", "我们去了了学校"));
            var box = (TextBox)Current(window).EditorControl;
            var marked = Editor(Current(window));
            // DoubledLe supplies a ready-made check result, so marks appear without a server
            // check.
            box.SetAllCheckResult(TextControl.TextBoxTests.DoubledLe());
            window.UpdateLayout();
            // The last ColorPicker of the settings window is the one whose colour the marks use.
            settings.GetLogicalDescendants().OfType<ColorPicker>().Last().Color = Colors.Blue;
            window.UpdateLayout();
            // The caret at offset 5 lands on the redrawn mark, which must still open the popup.
            marked.TextArea.Caret.Offset = 5;
            Dispatcher.UIThread.RunJobs();
            Assert.True(box._windowAction?.IsVisible);
            box._windowAction!.Hide();

            Click(settings.GetLogicalDescendants().OfType<Button>().First(b => b.Content as string == Resource.Setting_Reset));
            Assert.True(editor.ShowLineNumbers);
            Assert.True(lineNumbers.IsChecked);
            settings.Close();
        }
        finally
        {
            // Resets the shared text settings even when an assert failed, so later tests start
            // from the defaults.
            WriterConfig.Instance.TextControlConfig.Reset();
            await CloseShown(window);
        }
    }

    [AvaloniaFact]
    public async Task Job12_Status_bar_follows_the_editor()
    {
        var text = "ab cd\n" + string.Concat(Enumerable.Repeat("你好", 40));
        var file = NewFile("s.txt", new UTF8Encoding(false).GetBytes(text));
        TextControl.TextBoxTests.EnsureTheme();
        var window = await Start(file);
        var bar = Find<StatusBarControl>(window).Model;
        var editor = Editor(Current(window));
        await Until(() => bar.CurrentEditorInfo == Current(window).EditorInfo);
        // 86 characters are "ab cd" plus the newline (6) and the 80 CJK characters; the bar wraps
        // the counts in brackets.
        Assert.Equal("[ 86 ", bar.CharCount);
        Assert.Equal("82 ]", bar.WordCount);
        Assert.Equal("UTF-8 without BOM", bar.EncodingName);
        editor.TextArea.Caret.Offset = 7;
        Assert.Equal($"{Resource.Ln} 2, {Resource.Col} 2", bar.LineColumnInfo);
        editor.Select(0, 2);
        Assert.Equal("2", bar.SelectionInfo);

        // Ctrl+wheel zooms one point.
        var box = Current(window).EditorControl;
        // Ctrl with a wheel delta of +1 zooms one point, from the default size 14 to 15.
        box.RaiseEvent(new PointerWheelEventArgs(box, new Avalonia.Input.Pointer(Avalonia.Input.Pointer.GetNextFreeId(), PointerType.Mouse, true), window,
            default, 0, new PointerPointProperties(), KeyModifiers.Control, new Vector(0, 1)) { RoutedEvent = InputElement.PointerWheelChangedEvent });
        // (int)(15 / 14 * 100) = 107, so the bar shows "107%".
        Assert.Equal($"{(int)(15d / 14 * 100)}%", bar.ZoomLevel);

        // Save with another encoding.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var gb = Encoding.GetEncoding("GB18030");
        // SaveAsEncoding rewrites the file, so its bytes must become the GB18030 encoding of the
        // same text.
        bar.CurrentEditorInfo!.SaveAsEncoding(gb);
        await Until(() => File.ReadAllBytes(file).SequenceEqual(gb.GetBytes(text)));

        // The language menu's hex view; insert/overwrite and zoom there.
        await Area(window).SwitchEditorType(EditorType.HexViewer, null);
        var hex = Assert.IsType<HexControl>(Current(window).EditorControl);
        Assert.Equal(Resource.HexView, bar.SyntaxLanguage);
        Assert.Equal(Resource.Modify, bar.IsInsertMode);
        Find<StatusBarControl>(window).OnIsInsertModeClick();
        Assert.Equal(Resource.Insert, bar.IsInsertMode);
        bar.Scale = 2;
        // Scale 2 doubles the base size 14 to a font size of 28 in the hex editor.
        Assert.Equal(28, Find<HexEditor>(hex).FontSize);

        // A tab that is not shown no longer reaches the bar.
        await Area(window).OpenFile(NewFile("t.txt", "xyz"));
        // The bar follows the newly opened t.txt, whose three characters replace the earlier
        // count.
        await Until(() => bar.CharCount == "[ 3 ");
        var zoom = bar.ZoomLevel;
        // A change to the hidden hex tab's scale must leave the bar's zoom as it was.
        hex.EditorInfo.Scale = 3;
        Assert.Equal(zoom, bar.ZoomLevel);

        // A percentage typed into the zoom flyout's box stays as typed, in the box and on the bar.
        window.Show();
        var zoomButton = Find<StatusBarControl>(window).FindControl<Button>("ZoomButton")!;
        zoomButton.Flyout!.ShowAt(zoomButton);
        var zoomBox = (ZoomControl)((Flyout)zoomButton.Flyout).Content!;
        zoomBox.ScaleToShow = 115;
        Assert.Equal(115, zoomBox.ScaleToShow);
        Assert.Equal("115%", bar.ZoomLevel);
        zoomButton.Flyout.Hide();
        await CloseShown(window);
    }

    [AvaloniaFact]
    public async Task Job13_Tab_menu_commands()
    {
        var a = NewFile("a.txt", "a");
        var b = NewFile("b.txt", "b");
        var (window, model) = await StartWith(a, b);
        var tabA = model.Tabs[1];
        window.Show();
        // The short delay lets the tab headers be built in the visual tree after Show.
        await Task.Delay(50);
        // The tab's context menu, as a right click on its header opens it.
        var header = window.GetVisualDescendants().OfType<DragTabItem>().Single(t => t.DataContext == tabA);
        var menu = header.ContextMenu!;
        ((ISetLogicalParent)menu).SetParent(header);
        void Run(string item)
        {
            var menuItem = menu.Items.OfType<MenuItem>().Single(m => m.Header as string == item);
            // IsEffectivelyEnabled reflects whether the item's command can run, so a disabled
            // command fails here instead of running silently.
            Assert.True(menuItem.IsEffectivelyEnabled);
            menuItem.Command!.Execute(menuItem.CommandParameter);
        }

        // PinItem takes a TabItem whose DataContext is the tab, as the header passes it.
        model.PinItem(new TabItem { DataContext = tabA });
        Assert.Equal([tabA], model.PinnedTabs);
        Assert.True(model.IsPinnedTabVisible);

        Run(Resource.TabMenuAddToFavorite);
        Assert.Equal(a, WriterConfig.Instance.HistoryViewModel.Favorites[0].Path);
        Run(Resource.TabMenuOpenPath);
        Assert.Equal(_dir, Find<FileExplorerControl>(window).Model.CurrentPath);

        // The file manager stand-in hands the folder to the platform's opener.
        var bin = Directory.CreateDirectory(Path.Combine(_dir, "bin")).FullName;
        var log = Path.Combine(_dir, "opened");
        // An executable script named xdg-open writes its first argument to the log file, so the
        // command's opener call can be checked.
        File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" > {log}\n");
        // Mode 0b111_101_101 is 0755, readable and executable by everyone.
        File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), (UnixFileMode)0b111_101_101);
        var path = Environment.GetEnvironmentVariable("PATH");
        // Putting bin first in PATH makes the script the xdg-open that is found; the finally block
        // restores PATH.
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try
        {
            Run(Resource.TabMenuOpenPathInExplorer);
            await Until(() => File.Exists(log) && File.ReadAllText(log).Trim() == _dir);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }

        Run(Resource.TabMenuCloseOthers);
        // Close others leaves only tabA, and close all then empties the tabs along with the pinned
        // list.
        await Until(() => model.Tabs.Count == 1);
        Assert.Same(tabA, model.Tabs[0]);
        Run(Resource.TabMenuCloseAll);
        await Until(() => model.Tabs.Count == 0);
        Assert.Empty(model.PinnedTabs);
        ((ISetLogicalParent)menu).SetParent(null);
        window.Model.ShowFolderView = false;
        await CloseShown(window);
    }

    [AvaloniaFact]
    public async Task Pinning_and_closing_keep_one_tab_selected()
    {
        var (_, model) = await StartWith(NewFile("a.txt", "a"), NewFile("b.txt", "b"), NewFile("c.txt", "c"));
        // n is the initial empty tab, and a, b and c follow in opening order, with c selected.
        var (n, a, b, c) = (model.Tabs[0], model.Tabs[1], model.Tabs[2], model.Tabs[3]);
        model.PinItem(new TabItem { DataContext = b });
        Assert.Equal([n, a, c], model.UnPinnedTabs);
        // Pinning b again unpins it, and it comes back at the end of the unpinned list; with
        // nothing pinned, the pinned area is hidden.
        model.PinItem(new TabItem { DataContext = b });
        Assert.Equal([n, a, c, b], model.UnPinnedTabs);
        Assert.False(model.IsPinnedTabVisible);

        // Closing the selected tab c selects a, so exactly one of the remaining n, a and b is
        // selected and only a's editor is visible.
        await model.CloseTab(c);
        Assert.Same(a, model.SelectedItem);
        Assert.Equal([false, true, false], model.Tabs.Select(t => t.IsSelected == true));
        Assert.True(a.EditorControl.IsVisible);
        Assert.False(b.EditorControl.IsVisible);
    }

    [AvaloniaFact]
    public async Task Job15_History_flyout_opens_toggles_deletes_and_clears()
    {
        var file = NewFile("h.txt", "h");
        var window = await Start(file);
        var history = WriterConfig.Instance.HistoryViewModel;
        var item = history.HistoryFiles[0];
        Assert.Equal(file, item.Path);
        await Area(window).Model.CloseAllTabs();

        var view = (HistoryView)((Flyout)window.FindControl<Button>("historyButton")!.Flyout!).Content!;
        var lists = view.GetLogicalDescendants().OfType<ListBox>().ToList();
        // The second ListBox of the history view lists the files, and a selection there opens the
        // chosen file.
        lists[1].RaiseEvent(new SelectionChangedEventArgs(SelectingItemsControl.SelectionChangedEvent, Array.Empty<object>(), new object[] { item }));
        await Until(() => Current(window)?.FullFileName == file);

        var changed = new List<string?>();
        item.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        // Each toggle raises a change of FavoriteToolTip as well as of IsFavorite, so the tooltip
        // follows.
        history.ToggleFavorite(item);
        Assert.True(item.IsFavorite);
        Assert.Contains(nameof(HistoryItem.FavoriteToolTip), changed);
        history.ToggleFavorite(item);
        Assert.False(item.IsFavorite);

        // Removing an entry also rewrites the settings file without its path.
        history.RemoveHistory(item);
        Assert.DoesNotContain(item, history.HistoryFiles);
        Assert.DoesNotContain(file, Config());

        history.AddHistoryFile(file);
        Click(view.FindControl<Button>("ClearAllButton")!);
        // Clear all asks for confirmation first, and the list empties only after Yes.
        await Answer(Resource.DeleteHistory, MessageBoxResult.Yes);
        await Until(() => history.HistoryFiles.Count == 0);
    }

    [AvaloniaFact]
    public void History_keeps_each_path_once_newest_first_up_to_its_cap()
    {
        var history = new HistoryViewModel { MaxHistory = 3 };
        foreach (var p in new[] { "/a", "/b", "/c", "/a", "/d" })
            history.AddHistoryFile(p);
        Assert.Equal(["/d", "/a", "/c"], history.HistoryFiles.Select(h => h.Path));
        history.AddHistoryFolder("/x/y/");
        // The folder name is taken from the path even though it ends with a separator.
        Assert.Equal("y", history.HistoryFolders[0].Name);
        history.Enable = false;
        // While history is disabled, additions are ignored and the count stays at 3.
        history.AddHistoryFile("/e");
        Assert.Equal(3, history.HistoryFiles.Count);
    }

    public class PathItem : DispatchProxy
    {
        public string File = "";

        /// <summary>An item, or a storage provider whose save picker answers with this file.</summary>
        public static T Proxy<T>(string file)
        {
            // DispatchProxy.Create returns an object that implements T and routes every member
            // call to Invoke.
            var proxy = DispatchProxy.Create<T, PathItem>();
            ((PathItem)(object)proxy!).File = file;
            return proxy;
        }

        /// <summary>
        /// Path and Name come from the stored file, the save picker answers with another proxy for
        /// the same file, and every other member returns null.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
        {
            "get_Path" => new Uri(File),
            "get_Name" => Path.GetFileName(File),
            "SaveFilePickerAsync" => Task.FromResult<IStorageFile?>(Proxy<IStorageFile>(File)),
            _ => null,
        };
    }

    [AvaloniaFact]
    public async Task Job16_Dropped_files_open()
    {
        var file = NewFile("d.txt", "dropped");
        var window = await Start();
        var data = new DataObject();
        // The Files format carries storage items, and the drop handler opens the path each one
        // reports.
        data.Set(DataFormats.Files, new[] { PathItem.Proxy<IStorageItem>(file) });
        window.RaiseEvent(new DragEventArgs(DragDrop.DropEvent, data, window, default, KeyModifiers.None));
        await Until(() => Current(window).FullFileName == file);
        Assert.Equal("dropped", Editor(Current(window)).Text);
    }

    [AvaloniaFact]
    public async Task Job17_Arguments_open_files_folders_and_untitled_copies()
    {
        var file = NewFile("a.txt", "copy me");
        // ArgLoadContentOnly opens the file's content in an untitled tab that counts as modified,
        // rather than the file itself.
        var window = await Start(file, App.ArgLoadContentOnly, "no-such-file", App.ArgNewWindow);
        var tab = Current(window);
        await Until(() => tab.Header == Resource.NewFileName);
        Assert.Equal("", tab.FullFileName);
        Assert.True(tab.EditorInfo.IsModified);
        Assert.Equal("copy me", Editor(tab).Text);

        // A folder argument opens in the explorer and "--filename=x" adds no tab, so one tab
        // remains.
        window.HandleArgs([_dir, "--filename=x"], false);
        Assert.Equal(_dir, Find<FileExplorerControl>(window).Model.CurrentPath);
        Assert.Single(Area(window).Model.Tabs);
        window.HandleArgs([file, App.ArgNewWindow], false);
        await Until(() => Current(window).FullFileName == file);
        window.Model.ShowFolderView = false;

        // A later launch with the new-window switch runs beside the first instead of handing over.
        Assert.True(App.CanRunNext([]));
        Assert.True(App.CanRunNext([file, App.ArgNewWindow]));
    }

    [AvaloniaFact]
    public async Task Job21_Hex_view_edits_and_saves_bytes()
    {
        var file = NewFile("x.bin", [0x00, 0x01, 0x02]);
        var window = await Start(file);
        var hex = Assert.IsType<HexControl>(Current(window).EditorControl);
        var editor = Find<HexEditor>(hex);
        // Byte 1 is overwritten with 0xAB, and 0x03 is inserted at 2, which shifts 0x02 to index
        // 3: 00 AB 03 02.
        editor.Document!.WriteBytes(1, [0xAB]);
        editor.Document.InsertBytes(2, [0x03]);
        Assert.True(hex.EditorInfo.IsModified);
        // The overwrite marks its byte; the insertion marks every byte from it on, as they moved.
        Assert.Equal([new AvaloniaHex.Document.BitRange(1, 2), new AvaloniaHex.Document.BitRange(2, 4)],
            editor.HexView.LineTransformers.OfType<AvaloniaHex.Rendering.RangesHighlighter>().Single().Ranges);
        window.OnMenuSave(null, NoArgs);
        await Until(() => File.ReadAllBytes(file).SequenceEqual(new byte[] { 0x00, 0xAB, 0x03, 0x02 }));
        await Until(() => !hex.EditorInfo.IsModified);
    }

    [AvaloniaTheory]
    [InlineData("", 0)]
    [InlineData("hello, world", 2)]
    [InlineData("你好abc 《书》", 3)]
    public void Word_count(string text, int words)
    {
        var box = new TextBox();
        // A TextBox created outside any window already holds its TextEditor, and setting the text
        // updates the word count.
        Find<TextEditor>(box).Text = text;
        Assert.Equal(words, box.EditorInfo.WordCount);
    }

    [Fact]
    public void Settings_reset_and_copy()
    {
        var config = new TextControlConfig { DefaultFontSize = 20, ShowTabs = true, EnableScrollPreview = true, ScrollPreviewWidth = 50 };
        var copy = new TextControlConfig();
        // CopyFrom copies the values, and a null source leaves them unchanged.
        copy.CopyFrom(config);
        Assert.Equal((20, true, 50), (copy.DefaultFontSize, copy.ShowTabs, copy.ScrollPreviewWidth));
        copy.CopyFrom(null!);
        Assert.Equal(20, copy.DefaultFontSize);
        // The width is kept while preview is off, and is there again once it is on.
        copy.CopyFrom(new TextControlConfig { ScrollPreviewWidth = 60 });
        copy.EnableScrollPreview = true;
        Assert.Equal(60, copy.ScrollPreviewWidth);
        // Reset goes back to the defaults: font size 14, tabs hidden and preview width 100.
        copy.Reset();
        Assert.Equal((14, false, 100), (copy.DefaultFontSize, copy.ShowTabs, copy.ScrollPreviewWidth));
    }
}
