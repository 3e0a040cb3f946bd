/*
 * Tests the TextBox and RichTextBox controls headlessly. The tests cover file loading and saving
 * with their encoding, docx and rtf import, bookmarks, line-editing shortcuts, the context menu,
 * and accepting or rejecting a check finding through its popup. xUnit creates a new instance for
 * each test, so each test gets its own temp folder from the field initializer, and Dispose deletes
 * it. EditorOf finds the single AvaloniaEdit TextEditor inside a box, and Press raises KeyDown on
 * it directly, so shortcuts run without a focused window. Tests that need templates, layout or
 * popups call EnsureTheme and show the box in a Window.
 */
using System.IO.Compression;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;
using AvaloniaEdit;
using AvaloniaEdit.Editing;
using CheckLib;
using RichTextControl;
using TextControl;
using Xunit;
using TextBox = TextControl.TextBox;

namespace Tests.TextControl;

public class TextBoxTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("textbox").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Single throws if the box holds no editor or more than one.
    /// </summary>
    private static TextEditor EditorOf(Control box) => box.GetLogicalDescendants().OfType<TextEditor>().Single();

    private static void Press(TextEditor editor, Key key, KeyModifiers modifiers) =>
        editor.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = key, KeyModifiers = modifiers });

    [AvaloniaFact]
    public async Task OpenAndSaveKeepTheFileEncodingAndLineEndings()
    {
        // On .NET Core, GetEncoding("GB18030") throws unless the code-pages provider is registered
        // first.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var gb = Encoding.GetEncoding("GB18030");
        var path = Path.Combine(_dir, "a.txt");
        // The CRLF endings are part of the check: GetTextForCheck must return them unchanged
        // rather than converted to LF.
        var text = string.Concat(Enumerable.Repeat("我们今天去学校上课，老师讲了很多有趣的故事。\r\n", 8));
        File.WriteAllBytes(path, gb.GetBytes(text));

        var box = new TextBox();
        await box.LoadFileAsync(path);
        Assert.Equal(text, box.GetTextForCheck());
        Assert.Equal(path, box.FullFileName);
        Assert.False(box.EditorInfo.IsModified);

        // An edit made through the document marks the box as modified, and a successful Save
        // clears the flag again.
        EditorOf(box).Document.Insert(0, "新");
        Assert.True(box.EditorInfo.IsModified);
        Assert.True(await box.Save());
        // Comparing bytes shows the save wrote GB18030 with CRLF endings, not the editor's default
        // encoding.
        Assert.Equal(gb.GetBytes("新" + text), File.ReadAllBytes(path));
        Assert.False(box.EditorInfo.IsModified);
    }

    [AvaloniaFact]
    public async Task OpeningAMissingFileThrows()
    {
        await Assert.ThrowsAsync<FileNotFoundException>(() => new TextBox().LoadFileAsync(Path.Combine(_dir, "none.txt")));
    }

    [AvaloniaFact]
    public async Task ADocxOpensAsItsTextWithoutAFileName()
    {
        // A minimal docx is a zip holding only word/document.xml. The expected text shows a w:tab
        // read as a tab and each paragraph break as a newline.
        var path = Path.Combine(_dir, "a.docx");
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
        using (var w = new StreamWriter(zip.CreateEntry("word/document.xml").Open()))
            w.Write("""<w:document xmlns:w="http://schemas.openxmlformats.org/wordprocessingml/2006/main"><w:body>""" +
                    """<w:p><w:r><w:t>第一段</w:t></w:r><w:r><w:tab/><w:t>续</w:t></w:r></w:p><w:p><w:r><w:t>第二段</w:t></w:r></w:p></w:body></w:document>""");

        var box = new TextBox();
        await box.LoadFileAsync(path);
        // An empty FullFileName means Save has no path to write the plain text back into the
        // .docx.
        Assert.Equal("第一段\t续\n第二段", box.GetTextForCheck());
        // A save must not overwrite the document with plain text.
        Assert.Equal("", box.FullFileName);
    }

    [AvaloniaFact]
    public async Task RichTextBoxShowsTheTextOfAnRtfFile()
    {
        var path = Path.Combine(_dir, "a.rtf");
        // The file is written as Latin-1 so the RTF's bytes are kept exactly as written. Its hex
        // escapes are read through the ansicpg code page.
        File.WriteAllText(path, @"{\rtf1\ansi\ansicpg936{\fonttbl{\f0 SimSun;}}{\*\generator x;}\f0 \'c4\'e3\'ba\'c3 a\{b\}\par \u20320?\tab end}", Encoding.Latin1);

        var box = new RichTextBox();
        await box.LoadFileAsync(path);
        Assert.Equal("你好 a{b}\n你\tend", box.GetTextForCheck());
        Assert.True(EditorOf(box).IsReadOnly);
    }

    [AvaloniaFact]
    public async Task BookmarksFollowEditsAndF2JumpsToThem()
    {
        var path = Path.Combine(_dir, "b.txt");
        File.WriteAllText(path, "a\nb\nc\nd");
        var box = new TextBox();
        await box.LoadFileAsync(path);
        var editor = EditorOf(box);
        editor.TextArea.Caret.Line = 2;
        // Ctrl+B toggles a bookmark on the caret's line.
        Press(editor, Key.B, KeyModifiers.Control);
        Assert.True(box.HasBookmark(2));

        editor.Document.Insert(0, "x\n");
        Assert.False(box.HasBookmark(2));
        Assert.True(box.HasBookmark(3));

        editor.TextArea.Caret.Line = 5;
        Press(editor, Key.F2, KeyModifiers.None);
        Assert.Equal(3, editor.TextArea.Caret.Line);

        // Ctrl+B on a line that already has a bookmark removes it, leaving the model empty.
        Press(editor, Key.B, KeyModifiers.Control);
        Assert.Empty(box.Model.Bookmarks);

        // Set out of order, the nearest one is still taken.
        foreach (var line in new[] { 4, 5, 2 })
        {
            editor.TextArea.Caret.Line = line;
            Press(editor, Key.B, KeyModifiers.Control);
        }
        editor.TextArea.Caret.Line = 1;
        Press(editor, Key.F2, KeyModifiers.None);
        Assert.Equal(2, editor.TextArea.Caret.Line);
        editor.TextArea.Caret.Line = 5;
        Press(editor, Key.F2, KeyModifiers.Shift);
        Assert.Equal(4, editor.TextArea.Caret.Line);
    }

    [AvaloniaFact]
    public void LineKeysDuplicateMoveDeleteAndChangeCase()
    {
        var box = new TextBox();
        var editor = EditorOf(box);
        editor.Text = "one\ntwo\nthree";
        editor.TextArea.Caret.Line = 2;
        // Ctrl+Shift+D duplicates the caret line. The inserted break is Environment.NewLine even
        // though the text uses \n.
        Press(editor, Key.D, KeyModifiers.Control | KeyModifiers.Shift);
        Assert.Equal("one\ntwo" + Environment.NewLine + "two\nthree", editor.Text);

        editor.Text = "one\ntwo\nthree";
        editor.TextArea.Caret.Line = 2;
        Press(editor, Key.Up, KeyModifiers.Alt);
        Assert.Equal("two\none\nthree", editor.Text);
        Assert.Equal(1, editor.TextArea.Caret.Line);
        Press(editor, Key.K, KeyModifiers.Control | KeyModifiers.Shift);
        Assert.Equal("one\nthree", editor.Text);

        editor.Select(0, 3);
        // Ctrl+Shift+U upper-cases the selection: offsets 0 to 3 cover "one".
        Press(editor, Key.U, KeyModifiers.Control | KeyModifiers.Shift);
        Assert.Equal("ONE\nthree", editor.Text);

        // A rectangular selection changes only its columns of each line.
        editor.Text = "abcdef\nabcdef\nabcdef";
        editor.TextArea.Selection = new RectangleSelection(editor.TextArea, new TextViewPosition(1, 2), new TextViewPosition(2, 4));
        Press(editor, Key.U, KeyModifiers.Control | KeyModifiers.Shift);
        Assert.Equal("aBCdef\naBCdef\nabcdef", editor.Text);
    }

    [AvaloniaFact]
    public void ContextMenuSelectAllSelectsTheWholeText()
    {
        EnsureTheme();
        var box = new TextBox();
        var editor = EditorOf(box);
        var window = new Window { Content = box };
        window.Show();
        editor.Text = "abc";
        editor.Document.Insert(3, "d");
        // A right click focuses the editor and opens its menu.
        editor.TextArea.Focus();
        // RunJobs lets the dispatcher finish opening the menu before its items are read.
        editor.ContextMenu!.Open(editor);
        Dispatcher.UIThread.RunJobs();
        var item = editor.ContextMenu.Items.OfType<MenuItem>().Last();
        Assert.Equal("全选", item.Header);
        // The last menu item is the select-all entry. Running its command must select the whole
        // text, including the character inserted after Text was set.
        item.Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("abcd", editor.SelectedText);
        window.Close();
    }

    /// <summary>The finding for "我们去了了学校": the second 了 is to be removed.</summary>
    internal static AllCheckResult DoubledLe() => new()
    {
        AllCheckResults =
        [
            new CheckResult
            {
                // In 我们去了了学校 the second 了 sits at offset 4, so Pos runs from 4 to 5. The snippet
                // range from 2 to 6 covers 去了了学.
                Wrong = "了", WrongSnippet = "去了了学", ActionType = ActionType.Remove,
                Pos = new CheckDataPos { IndexBegin = 4, IndexEnd = 5 }, PosSnippet = new CheckDataPos { IndexBegin = 2, IndexEnd = 6 },
            }
        ]
    };

    /// <summary>
    /// The application lives for the whole test assembly, so the Fluent theme and the AvaloniaEdit
    /// styles are added only once, when no FluentTheme is present yet.
    /// </summary>
    internal static void EnsureTheme()
    {
        var styles = Application.Current!.Styles;
        if (styles.OfType<FluentTheme>().Any())
            return;
        styles.Add(new FluentTheme());
        styles.Add(new StyleInclude(new Uri("avares://Tests")) { Source = new Uri("avares://AvaloniaEdit/Themes/Fluent/AvaloniaEdit.xaml") });
    }

    [AvaloniaTheory]
    [InlineData(true, "我们去了学校")]
    [InlineData(false, "我们去了了学校")]
    public void AMarkIsAcceptedOrRejectedAndGoes(bool accept, string expected)
    {
        EnsureTheme();
        var box = new TextBox();
        var editor = EditorOf(box);
        var window = new Window { Content = box, Width = 600, Height = 300 };
        window.Show();
        editor.Text = "我们去了了学校";
        // RunJobs and UpdateLayout let the marks be registered. SpellErrorManager is a single
        // shared instance, so the test asserts it holds exactly this one mark.
        box.SetAllCheckResult(DoubledLe());
        Dispatcher.UIThread.RunJobs();
        window.UpdateLayout();
        Assert.Single(SpellErrorManager.Instance.SpellErrorMap);

        // A caret offset of 5 falls at the end of the mark's range from 4 to 5, which opens the
        // action popup held in _windowAction.
        editor.TextArea.Caret.Offset = 5;
        Dispatcher.UIThread.RunJobs();
        Assert.NotNull(box._windowAction);
        var popup = box._windowAction!;
        Assert.True(popup.IsVisible);
        // The accept button is the popup's only button not named btnReject.
        var button = accept
            ? popup.GetLogicalDescendants().OfType<Button>().Single(b => b.Name != "btnReject")
            : popup.FindControl<Button>("btnReject")!;
        button.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));

        // Accepting removes the second 了, while rejecting leaves the text as it was. Either way
        // the popup hides and no mark is left.
        Assert.Equal(expected, editor.Text);
        Assert.False(popup.IsVisible);
        Assert.Empty(SpellErrorManager.Instance.SpellErrorMap);
        Assert.Empty(SpellErrorManager.Instance.ContainSpellError(editor.Text));
        window.Close();
    }
}
