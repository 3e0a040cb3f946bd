using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using AvaloniaEdit;
using Writer.UI;
using Xunit;

namespace Tests.Writer;

public class WriterStartTests : IDisposable
{
    private readonly ClassicDesktopStyleApplicationLifetime _lifetime = new();

    /// <summary>
    /// Starts the Writer as the launcher does: its App, given the command line, creates the main window.
    /// The window is not shown: a shown window would stay with the shared test application.
    /// </summary>
    private async Task<MainWindow> Start(params string[] args)
    {
        _lifetime.Args = args;
        var app = new App { ApplicationLifetime = _lifetime };
        app.Initialize();
        app.OnFrameworkInitializationCompleted();
        var window = (MainWindow)_lifetime.MainWindow!;
        for (var i = 0; i < 500 && EditorArea(window).Model.SelectedItem?.EditorControl == null; i++)
            await Task.Delay(10);
        return window;
    }

    /// <summary>The lifetime goes with the test, else it would follow the other tests' windows.</summary>
    public void Dispose() => _lifetime.Dispose();

    private static EditorArea EditorArea(MainWindow window) =>
        window.GetLogicalDescendants().OfType<EditorArea>().Single();

    private static string EditorText(TabInfo tab) =>
        tab.EditorControl.GetLogicalDescendants().OfType<TextEditor>().Single().Text;

    [AvaloniaFact]
    public async Task Started_without_arguments_shows_one_empty_tab()
    {
        var window = await Start();

        var tab = Assert.Single(EditorArea(window).Model.Tabs);
        Assert.Same(tab, EditorArea(window).Model.SelectedItem);
        Assert.Equal("", EditorText(tab));
    }

    [AvaloniaFact]
    public async Task A_file_named_on_the_command_line_opens_in_the_selected_tab()
    {
        var file = Path.Combine(Directory.CreateTempSubdirectory("writer").FullName, "note.txt");
        await File.WriteAllTextAsync(file, "第一行\nsecond line");

        var window = await Start(file);

        var tab = EditorArea(window).Model.SelectedItem;
        Assert.Equal(file, tab.FullFileName);
        Assert.Equal("note.txt", tab.Header);
        Assert.Contains("second line", EditorText(tab));
    }
}
