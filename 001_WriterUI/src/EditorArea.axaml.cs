/*
 * Hosts a set of editor tabs. It builds Text, Rich or Hex editor controls, places them in
 * EditorHost, and keeps Model's tab list and selection in step with the MainTabs and PinnedTabs
 * controls. Opening, saving, undo/redo and switching editor type all act on the EditorControl of
 * Model.SelectedItem. A check requires a login, splits the selected tab's text into chunks and
 * sends them one by one to CheckerClient on a background task. Each chunk's results are merged on
 * the UI thread, with checkingSet removing repeated snippets. SetAllCheckResult then hands the
 * merged list to the editor and clears the main window's IsChecking flag.
 */
using System.CodeDom.Compiler;
using Avalonia.Controls;
using ReactiveUI;
using EditorCore;
using CheckLib;
using System.Threading.Tasks;
using Ursa.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TextControl;
using RichTextControl;
using System.IO;
using TextMateSharp.Grammars;
using Avalonia.VisualTree;
using Avalonia.Input;
using Avalonia.Collections;
using TextControl.Main;
using Avalonia.Media;
using Avalonia.Layout;
using Avalonia.Interactivity;
using Tabalonia.Controls;

namespace Writer.UI;

public partial class EditorArea : UserControl
{
    public EditorAreaModel Model { get; set; }
    /// <summary>
    /// Set to true after the first CheckLogin call and never reset here, so the auth check against
    /// the server runs at most once per control instance.
    /// </summary>
    private bool isCheckingLogin;

    /// <summary>
    /// Holds the WrongSnippet values already reported during the current check; Check clears it at
    /// the start and AddAllCheckResult fills it.
    /// </summary>
    private HashSet<string> checkingSet = new HashSet<string>();
    public EditorArea()
    {
        Model = new EditorAreaModel();
        Model.PropertyChanged += OnPropertyChanged;
        // Gives the model a back-reference so it can reach this control.
        Model.EditorArea = this;
        InitializeComponent();
        // Starts with the first main tab selected.
        MainTabs.SelectedIndex = 0;
    }

    private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only SelectedItem changes are mirrored, and only into MainTabs; PinnedTabs is not
        // updated here.
        if (e.PropertyName == nameof(Model.SelectedItem))
        {
            MainTabs.SelectedItem = Model.SelectedItem;
        }
    }

    /// <summary>
    /// Blocks on the task. With no file name, BindEditorControl reaches no await, so the task is
    /// already complete when .Result is read. The result is null if creation failed.
    /// </summary>
    public TabInfo NewItemFactory()
    {
        return CreateNewEditor(null, EditorCore.EditorType.Text).Result;
    }

    /// <summary>
    /// Passes no path, so the tab starts empty with the NewFileName header.
    /// </summary>
    public async Task<TabInfo> CreateNewEditor(EditorCore.EditorType editorType)
    {
        return await CreateNewEditor(null, editorType);
    }

    /// <summary>
    /// Opening a path that is already open selects the existing tab instead of adding a duplicate.
    /// Only a path that exists is recorded in history. Returns null when the file is missing, when
    /// no editor could be built, or on any exception; the exception is reported in a message box
    /// rather than rethrown.
    /// </summary>
    public async Task<TabInfo> CreateNewEditor(string? fullFileName, EditorCore.EditorType? editorType)
    {
        try
        {
            if (!string.IsNullOrWhiteSpace(fullFileName))
            {
                if (File.Exists(fullFileName))
                {
                    // History is updated before the duplicate check, so reopening a file that is
                    // already open still records it.
                    WriterConfig.Instance.HistoryViewModel.AddHistoryFile(fullFileName);
                }
                var ti = Model.GetTabInfo(fullFileName);
                if (ti != null)
                {
                    Model.SelectTab(ti);
                    return ti;
                }
                // Reached only for a non-empty path that has no open tab.
                if (!File.Exists(fullFileName))
                {
                    _ = MessageBox.ShowAsync(Writer.UI.Properties.Resource.FileNotExists, Writer.UI.Properties.Resource.Error, MessageBoxIcon.Error, MessageBoxButton.OK);
                    return null;
                }
            }
            var tabInfo = new TabInfo();
            tabInfo.FullFileName = fullFileName;
            if (string.IsNullOrWhiteSpace(fullFileName))
            {
                tabInfo.Header = Writer.UI.Properties.Resource.NewFileName;
            }
            else
            {
                tabInfo.Header = Path.GetFileName(fullFileName);
            }
            // Null editorType is resolved inside BindEditorControl from the file's extension or
            // content.
            var editorControl = await BindEditorControl(fullFileName, editorType);
            if (editorControl != null)
            {
                tabInfo.EditorControl = editorControl;
                Model.AddTab(tabInfo);
                Model.SelectTab(tabInfo);
                return tabInfo;
            }
            // No matching editor type was found, so nothing is added and null is returned.
            tabInfo = null;
        }
        catch (Exception ex)
        {
            // The box is not awaited, so the caller gets null at once.
            _ = MessageBox.ShowAsync(ex.Message, Writer.UI.Properties.Resource.Error, MessageBoxIcon.Error, MessageBoxButton.OK);
        }
        return null;
    }

    /// <summary>
    /// Removes the control only from the visual host; the tab record in Model is left as it is.
    /// </summary>
    public void RemoveEditorControl(EditorCoreCtrl editorCoreCtrl)
    {
        EditorHost.Children.Remove(editorCoreCtrl);
    }

    /// <summary>
    /// With no explicit type, the type is chosen by the first matching rule: Rich extensions, Text
    /// extensions, Hex extensions, content detection, then Text as the fallback. An extension
    /// listed in several sets takes the earliest match.
    /// </summary>
    private async Task<EditorCoreCtrl> BindEditorControl(string? fullFileName, EditorCore.EditorType? editorType)
    {
        EditorCoreCtrl? editorCtrl = null;
        if (editorType == null)
        {
            if (string.IsNullOrWhiteSpace(fullFileName))
            {
                editorType = EditorCore.EditorType.Text;
            }
            else
            {
                // The extension keeps its dot and is lowercased, so "a.TXT" is looked up as
                // ".txt".
                var ext = Path.GetExtension(fullFileName).ToLower();
                if (WriterConfig.Instance.RichFileExtensions.Contains(ext))
                {
                    editorType = EditorCore.EditorType.Rich;
                }
                else if (WriterConfig.Instance.TextFileExtensions.Contains(ext))
                {
                    editorType = EditorCore.EditorType.Text;
                }
                else if (WriterConfig.Instance.HexFileExtensions.Contains(ext))
                {
                    editorType = EditorCore.EditorType.Hex;
                }
                else if (FileDetect.IsHexFile(fullFileName))
                {
                    editorType = EditorCore.EditorType.Hex;
                }
                else
                {
                    editorType = EditorCore.EditorType.Text;
                }
            }
        }

        if (editorType is EditorCore.EditorType.Text)
        {
            editorCtrl = new TextControl.TextBox();
        }
        else if (editorType is EditorCore.EditorType.Rich)
        {
            editorCtrl = new RichTextBox();
        }
        else if (editorType is EditorCore.EditorType.Hex)
        {
            editorCtrl = new HexControl();
        }
        if (editorCtrl != null)
        {
            // The shared config is assigned before the file loads, so the loaded content already
            // uses it.
            editorCtrl.TextControlConfig = WriterConfig.Instance.TextControlConfig;
            if (!string.IsNullOrEmpty(fullFileName))
            {
                // If loading throws, the control is never added to EditorHost and the exception
                // reaches the catch in CreateNewEditor.
                await editorCtrl.LoadFileAsync(fullFileName);
            }
            EditorHost.Children.Add(editorCtrl);
        }
        return editorCtrl;
    }

    /// <summary>
    /// Opens a file's content, then detaches the tab from the path so it looks like an unsaved new
    /// document. If the file was already open, CreateNewEditor returns the existing tab and that
    /// tab is the one detached.
    /// </summary>
    public async Task LoadContentOnly(string? fullFileName = null)
    {
        var newTab = await CreateNewEditor(fullFileName,null);
        if (newTab != null && newTab.EditorControl != null)
        {
            newTab.Header = Writer.UI.Properties.Resource.NewFileName;
            newTab.FullFileName = string.Empty;
            newTab.EditorControl.FullFileName = string.Empty;
            // Marking the editor modified makes it count as unsaved even though nothing was
            // edited.
            newTab.EditorControl.EditorInfo.IsModified = true;
        }

    }

    public async Task OpenFile(string? fullFileName = null)
    {
        // A given path skips the picker entirely.
        if (!string.IsNullOrEmpty(fullFileName))
        {
            await CreateNewEditor(fullFileName, null);
            return;
        }

        var topLevel = TopLevel.GetTopLevel(this);
        // Start async operation to open the dialog.
        if (topLevel == null)
        {
            // Without a top-level window there is no storage provider, so nothing opens.
            return;
        }
        var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions()
        {
            Title = Writer.UI.Properties.Resource.OpenFileTitle,
            AllowMultiple = false,
            FileTypeFilter = [
                new FilePickerFileType(Writer.UI.Properties.Resource.AllFileType)
                {
                    Patterns = ["*.*"]
                },
                new FilePickerFileType(Writer.UI.Properties.Resource.TextFileTypeHeader)
                {
                    Patterns = [ "*.txt", "*.text", "*.md","*.bat","*.bf","*.bs","*.c","*.cfg","*.conf"]
                },
                new FilePickerFileType(Writer.UI.Properties.Resource.SourceFileType)
                {
                    Patterns = [ "*.c", "*.cs", "*.cpp", "*.cc", "*.jar", "*.java", "*.rs", "*.rb","*.py","*.cpp","*.cc","*.cxx","*.h" ]
                },
                new FilePickerFileType(Writer.UI.Properties.Resource.RichTextFile)
                {
                    Patterns = [ "*.doc", "*.docx", "*.lrc", "*.lrcx","*.rtf","*.rtx","*.wps" ]
                },
                new FilePickerFileType(Writer.UI.Properties.Resource.HexFileType)
                {
                    Patterns = [ "*.cat", "*.com", "*.dll", "*.exe", "*.jpeg","*.jpg","*.null","*.nul","*.png","*.sqlite","*.ttf","*.woff","*.woff2","*.z" ]
                }
                ]
        });

        // Only the first picked file is used. The call is not awaited, so OpenFile returns before
        // the editor has loaded; errors are still reported by CreateNewEditor's own catch.
        if (files.Count >= 1)
        {
            _ = CreateNewEditor(files[0].Path.LocalPath,null);
        }
    } 

    /// <summary>
    /// Saves tabs one at a time in tab order, each awaited before the next.
    /// </summary>
    public async Task SaveAllTabs()
    {
        foreach (var tab in Model.Tabs) 
        {
            if (tab.EditorControl == null)
            {
                continue;
            }
            var isSave = await tab.EditorControl.Save();
            if(isSave)
            {
                // Copies the editor's path back after a successful save, so the tab record follows
                // any path chosen during the save.
                tab.FullFileName = tab.EditorControl?.FullFileName;
            }
        }
    } 

    public async Task SaveAsCurrentTab()
    {
        var tabInfo=Model.SelectedItem;
        var editorCtrl=tabInfo?.EditorControl;
        if (tabInfo != null && editorCtrl != null)
        {
            var isSave = await editorCtrl.SaveAs();
            if (isSave)
            {
                // Keeps TabInfo.FullFileName equal to the editor's new path after Save As.
                tabInfo.FullFileName = editorCtrl.FullFileName;
            }
        }
    }

    public async Task SaveCurrentTab()
    {
        var tabInfo = Model.SelectedItem;
        var editorCtrl = tabInfo?.EditorControl;
        if (tabInfo != null && editorCtrl != null)
        {
            var isSave = await editorCtrl.Save();
            if (isSave)
            {
                tabInfo.FullFileName = editorCtrl.FullFileName;
            }
        }
    }

    /// <summary>
    /// Does nothing when no tab is selected.
    /// </summary>
    public void UndoCurrentTab()
    {
        var editor = GetCurrentEditor();
        if (editor != null)
        {
            editor.UndoCommmand();
        }
    }
    public void RedoCurrentTab()
    {
        var editor = GetCurrentEditor();
        if (editor != null)
        {
            editor.RedoCommmand();
        }
    }

    /// <summary>
    /// Replaces the selected tab's editor with one of another type, reloaded from the tab's file
    /// path. A switch is refused while the editor has unsaved changes, because the new editor reads
    /// from disk and the edits would be lost.
    /// </summary>
    public async Task SwitchEditorType(EditorType editorType, Language language)
    {
        var tabInfo = Model.SelectedItem;
        var editorCtrl = tabInfo?.EditorControl;
        if (editorCtrl == null || tabInfo == null)
        {
            return;
        }
        if (editorCtrl.EditorInfo.IsModified)
        {
            _ = MessageBox.ShowAsync(Writer.UI.Properties.Resource.SaveFirst, Writer.UI.Properties.Resource.SaveFirstTitle, MessageBoxIcon.Question, MessageBoxButton.OK);
            return;
        }
        // Switching Text to Text keeps the current editor and only changes its syntax language.
        if (editorType is EditorCore.EditorType.Text)
        {
            var curEditor = tabInfo.EditorControl;
            if (curEditor?.EditorInfo.EditorType == editorType)
            {
                if (curEditor is TextControl.TextBox tc)
                {
                    tc.EditorInfo.SyntaxLanguage = language;
                }
                return;
            }
        }
        // The old editor is closed and removed from the host before the new one is built, so the
        // host holds one editor for this tab.
        if (tabInfo.EditorControl != null)
        {
            tabInfo.EditorControl?.CloseEditor();
            EditorHost.Children.Remove(tabInfo.EditorControl!);
        }
        // With no file path the new editor starts empty. If BindEditorControl returns null, the
        // tab is left with no editor.
        var newEditor = await BindEditorControl(tabInfo.FullFileName, editorType);
        tabInfo.EditorControl = newEditor;
        if (editorType is EditorCore.EditorType.Text)
        {
            var curEditor = tabInfo.EditorControl;
            if (curEditor is TextControl.TextBox tc)
            {
                tc.EditorInfo.SyntaxLanguage = language;
            }
        }
        // Refreshes the model's current editor info, since the tab now points at a different
        // control.
        Model.CurrentEditorInfo = tabInfo.EditorControl?.EditorInfo;
    }

    /// <summary>
    /// Handles selection for both the main and the pinned tab controls.
    /// </summary>
    private void TabControl_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Clears the selection in the other tab control, so only one tab across both controls is
        // selected at a time.
        if (MainTabs != null && PinnedTabs != null)
        {
            if (sender == MainTabs)
            {
                PinnedTabs.RemoveAllSelection();
            }
            else
            {
                MainTabs.RemoveAllSelection();
            }
        }
        if (e.AddedItems.Count > 0)
        {
            // The cast yields null for an item that is not a TabInfo, and that null is passed on
            // to SelectTab.
            var tabInfo = e.AddedItems[0] as TabInfo;
            Model.SelectTab(tabInfo);
        }
        UpdateCurrentEditorInfo();
    }
    private void UpdateCurrentEditorInfo()
    {
        // Queued on the UI thread rather than run inline, so it reads Model.SelectedItem after the
        // current handler has finished.
        _ = Dispatcher.UIThread.InvokeAsync(() =>
        {
            var editor = GetCurrentEditor();
            if (editor == null)
            {
                Model.CurrentEditorInfo = null;
                return;
            }
            Model.CurrentEditorInfo = editor.EditorInfo;
        });
    }

    private EditorCoreCtrl? GetCurrentEditor()
    {
        if(Model.SelectedItem==null)
        {
            return null;
        }
        return Model.SelectedItem?.EditorControl;
    }

    /// <summary>
    /// Middle-clicking closes a tab. The handler walks up the visual tree from the clicked element
    /// to the enclosing DragTabItem and closes the TabInfo bound to it.
    /// </summary>
    private void DragTabItem_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        var prop = e.GetCurrentPoint(sender as Control).Properties;
        if (prop.PointerUpdateKind != PointerUpdateKind.MiddleButtonReleased)
        {
            return;
        }

        if (e.Source is Control control)
        {
            var current = control;
            while (current != null && current is not DragTabItem)
            {
                current = current.GetVisualParent<Control>();
            }

            if (current != null)
            {

                if (current is DragTabItem tabitem)
                {
                    if (tabitem.DataContext is TabInfo tab)
                    {
                        Model.CloseTab(tab);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true as soon as the client reports a login; the auth check started on the first such
    /// call runs in the background and does not change this result.
    /// </summary>
    public bool CheckIsLogin()
    {
        if (UserClient.Instance.IsLogin())
        {
            if (!isCheckingLogin)
            {
                CheckLogin();
            }
            return true;
        }
        // The box is not awaited, so false is returned at once. Choosing OK opens the login window
        // through the UI thread, because ContinueWith runs on a thread-pool thread.
        MessageBox.ShowAsync(Writer.UI.Properties.Resource.LoginFirst, Writer.UI.Properties.Resource.Error, MessageBoxIcon.Error, MessageBoxButton.OKCancel).ContinueWith((e) =>
        {
            if (e.Result == MessageBoxResult.OK)
            {
                Dispatcher.UIThread.Invoke(() =>
                {
                    new WindowLogin().Show();
                });
            }
        });
        return false;
    }

    /// <summary>
    /// Fire-and-forget check of the server-side auth state. A faulted task is ignored, and a box
    /// appears only for a response whose error is not a success.
    /// </summary>
    private void CheckLogin()
    {
        UserClient.Instance.GetAuthInfo().ContinueWith((result) =>
        {
            if (!result.IsFaulted)
            {
                var response = result.Result;
                if (response?.Error != null)
                {
                    if (!response.Error.IsNoError())
                    {
                        // ContinueWith runs on a thread-pool thread; the box is shown from the UI thread.
                        Dispatcher.UIThread.Invoke(() => MessageBox.ShowAsync(response.Error.Message, Writer.UI.Properties.Resource.Error, MessageBoxIcon.Error, MessageBoxButton.OK));
                        return;
                    }
                }
            }
        });
        // Set as soon as the request starts, before any result arrives.
        isCheckingLogin = true;
    }

    /// <summary>
    /// Checks the selected tab's text chunk by chunk and shows the merged results in that tab's
    /// editor.
    /// </summary>
    public async Task Check(CommandName commandName=CommandName.Check)
    {
        var selectedTabInfo = Model.SelectedItem;
        try
        {
            if (!CheckIsLogin())
            {
                // A refused login clears the main window's checking flag.
                if (Model.MainWindow?.Model!=null)
                {
                    Model.MainWindow.Model.IsChecking = false;
                }
                return;
            }
            string? sourceText=selectedTabInfo?.EditorControl?.GetTextForCheck();
            if (selectedTabInfo == null || string.IsNullOrEmpty(sourceText))
            {
                _ = MessageBox.ShowAsync(Writer.UI.Properties.Resource.NoTextToCheck, Writer.UI.Properties.Resource.Error, MessageBoxIcon.Error, MessageBoxButton.OK);
                return;
            }
            // A fresh result list and an empty snippet set drop anything left from a previous
            // check.
            selectedTabInfo.AllCheckResult = new AllCheckResult();
            checkingSet.Clear();

            // The comparison is false when the client instance is null, so no prompt is shown
            // then. With a 12000-character text and a limit of 10000, the user is asked whether to
            // go on, and the message shows 12000.
            if (sourceText.Length > UserClient.Instance?.TipForMaxCheck)
            {
                var result = await MessageBox.ShowAsync(string.Format(Writer.UI.Properties.Resource.UpToLimit, sourceText.Length), Writer.UI.Properties.Resource.AppName, MessageBoxIcon.Question, MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No)
                {
                    if (Model.MainWindow?.Model != null)
                    {
                        Model.MainWindow.Model.IsChecking = false;
                    }
                    return;
                }
            }
            // The chunk size comes from the auth result's CheckCharMax, or 500 when that value is
            // missing.
            var splits = Sentence.SplitCheckText(sourceText, UserClient.Instance?.AuthResult?.CheckCharMax ?? 500);
            if (splits == null || splits.Count == 0)
            {
                return;
            }
            if (Model.MainWindow?.Model != null)
            {
                Model.MainWindow.Model.IsChecking = true;
            }
            List<CommandName> commandNames=new List<CommandName>();
            commandNames.Add(commandName);
            // The network loop runs on the thread pool. UI updates go through
            // Dispatcher.UIThread.Invoke, which blocks the loop until they finish, so the
            // IsChecking read after each chunk sees any reset made in that callback.
            await Task.Run(async () =>
            {
                bool hasFailed = false;
                if (CheckerClient.Instance == null)
                {
                    return;
                }
                for (int i = 0; i < splits.Count; i++)
                {
                    string curstr = splits[i];
                    try
                    {
                        // Cancellation is tested before each chunk, and the results gathered so
                        // far are still pushed to the editor.
                        if(CheckerClient.Instance.CancellationTokenSource!=null && CheckerClient.Instance.CancellationTokenSource.IsCancellationRequested)
                        {
                            SetAllCheckResult(selectedTabInfo);
                            break;
                        }
                        // Every chunk is sent with the same single command.
                        var checkres =await  CheckerClient.Instance.CheckTextAsync(curstr,commandNames.ToArray());
                        if (checkres != null && !checkres.Error.IsNoError())
                        {
                            hasFailed = true;
                        }
                        Dispatcher.UIThread.Invoke(() =>
                        {
                            if (checkres != null)
                            {
                                try
                                {
                                    // An error response shows a message and clears IsChecking,
                                    // which makes the loop stop after this chunk.
                                    if (!checkres.Error.IsNoError())
                                    {
                                        MessageBox.ShowAsync(checkres.Error.Message, Writer.UI.Properties.Resource.Error, MessageBoxIcon.Error,MessageBoxButton.OK);
                                        if (Model.MainWindow?.Model != null)
                                        {
                                            Model.MainWindow.Model.IsChecking = false;
                                        }
                                        return;
                                    }
                                    // Results from each successful chunk are merged into the tab's
                                    // list as they arrive.
                                    AddAllCheckResult(selectedTabInfo, checkres.ReturnValue);
                                }
                                catch (Exception ex)
                                {
                                    CheckerClient.Instance.Cancel();
                                    SetAllCheckResult(selectedTabInfo);
                                    MessageBox.ShowAsync(ex.Message + ex.InnerException?.Message, Writer.UI.Properties.Resource.Error, MessageBoxIcon.Error, MessageBoxButton.OK);
                                    return;
                                }
                               
                            }
                            // After the last chunk, the merged results go to the editor and the
                            // checker client is cancelled. This step is not reached when the last
                            // chunk returns an error.
                            if (i == splits.Count - 1)
                            {
                                SetAllCheckResult(selectedTabInfo);
                                CheckerClient.Instance.Cancel();
                            }
                        });
                        // Stops when the flag has been cleared by an error, by an exception, or
                        // from outside this loop.
                        if (Model.MainWindow?.Model.IsChecking == false)
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception from a request ends the whole check, and the results
                        // gathered so far are still delivered.
                        hasFailed = true;
                        Dispatcher.UIThread.Invoke(() =>
                        {
                            SetAllCheckResult(selectedTabInfo);
                            CheckerClient.Instance.Cancel();
                            MessageBox.ShowAsync(ex.Message + ex.InnerException?.Message, Writer.UI.Properties.Resource.Error, MessageBoxIcon.Error, MessageBoxButton.OK);
                        });
                        break;
                    }
                }
                if (!hasFailed)
                {
                    // Shows NotFoundError when the run had no failures but no issue was collected,
                    // including a run cancelled before any results came in.
                    if (selectedTabInfo?.AllCheckResult == null || selectedTabInfo!.AllCheckResult?.AllCheckResults.Count == 0)
                    {
                        Dispatcher.UIThread.Invoke(() =>
                        {
                            MessageBox.ShowAsync(Writer.UI.Properties.Resource.NotFoundError, Writer.UI.Properties.Resource.Error, MessageBoxIcon.Error, MessageBoxButton.OK);
                        });
                    }
                }
            });
        }
        catch (Exception ex)
        {
            // Errors raised before or around the background task also push the partial results and
            // stop the checker.
            SetAllCheckResult(selectedTabInfo);
            CheckerClient.Instance.Cancel();
            _ = MessageBox.ShowAsync(ex.Message + ex.InnerException?.Message, Writer.UI.Properties.Resource.Error, MessageBoxIcon.Error, MessageBoxButton.OK);
        }
       
    }

    /// <summary>
    /// Merges one chunk's issues into the tab's result list. An issue whose WrongSnippet has
    /// already been recorded is skipped, so the same wrong text is reported once. Issues with an
    /// empty snippet are always added and never recorded. checkingSet belongs to one check and is
    /// cleared when a check starts.
    /// </summary>
    private void AddAllCheckResult(TabInfo? tabInfo, AllCheckResult? allCheckResult)
    {
        // Check must have created tabInfo.AllCheckResult first; without it the chunk's results are
        // dropped.
        if (allCheckResult == null||tabInfo==null||tabInfo.AllCheckResult==null)
        {
            return;
        }
        foreach (var item in allCheckResult.AllCheckResults)
        {
            // If chunks 1 and 2 both report the snippet "teh", only the issue from chunk 1 is
            // kept.
            if(!string.IsNullOrEmpty(item.WrongSnippet) && checkingSet.Contains(item.WrongSnippet))
            {
                continue;
            }
            tabInfo?.AllCheckResult?.AllCheckResults.Add(item);
            if (!string.IsNullOrEmpty(item.WrongSnippet))
            {
                checkingSet.Add(item.WrongSnippet);
            }
        }
    }

    /// <summary>
    /// Used on completion, cancellation and failure. It clears the checking flag and gives the
    /// editor the tab's whole merged list, so partial results are shown as well.
    /// </summary>
    private void SetAllCheckResult(TabInfo? tabInfo)
    {
        if (Model.MainWindow?.Model!=null)
        {
            Model.MainWindow.Model.IsChecking = false;
        }
        tabInfo?.EditorControl?.SetAllCheckResult(tabInfo.AllCheckResult);
    }
}
