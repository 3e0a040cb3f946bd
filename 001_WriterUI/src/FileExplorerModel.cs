/*
 * Holds the state behind the folder tree: the current folder path, the root nodes and the selected
 * node, with change notifications raised through ReactiveUI. Setting CurrentPath to a new value
 * reloads the tree from disk, and any non-blank value is recorded in the folder history. After
 * each reload, and on request, the model walks the tree to find a file's node. It expands the
 * directories on the way to that node and then selects it.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using ReactiveUI;
using Writer;

namespace Writer.UI;

public class FileExplorerModel : ReactiveObject
{
    /// <summary>
    /// SynsActiveFile() follows the file in this tab; the setter raises no change notification.
    /// </summary>
    private TabInfo? _currentTabInfo;


    private Window? parentWindow;
    private string? _currentPath;

    private FileItemModel? _selectedItem;
    private ObservableCollection<FileItemModel> _rootItems;

    public TabInfo? CurrentTabInfo
    {
        get { return _currentTabInfo; }
        set { _currentTabInfo = value; }
    }

    public string? CurrentPath
    {
        get => _currentPath;
        set
        {
            // Only a real change reloads the tree. IsEnableButtons is derived from the path, so
            // its notification is raised by hand.
            if (_currentPath != value)
            {
                this.RaiseAndSetIfChanged(ref _currentPath, value);
                this.RaisePropertyChanged(nameof(this.IsEnableButtons));
                this.Refresh();
            }

            // 记录文件夹历史记录
            if (!String.IsNullOrWhiteSpace(value))
                WriterConfig.Instance.HistoryViewModel.AddHistoryFolder(value);

        }
    }

    public bool IsEnableButtons => !string.IsNullOrWhiteSpace(this.CurrentPath);

    public FileItemModel? SelectedItem
    {
        get => _selectedItem;
        set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
    }

    public ObservableCollection<FileItemModel> RootItems
    {
        get => _rootItems;
        private set => this.RaiseAndSetIfChanged(ref _rootItems, value);
    }

    public FileExplorerModel(Window? parentWindow)
    {
        // The tree stays empty until CurrentPath is set.
        _rootItems = new ObservableCollection<FileItemModel>();
        this.parentWindow = parentWindow;

    }

    public void Refresh()
    {
        if (!String.IsNullOrEmpty(this.CurrentPath))
            LoadFolder(this.CurrentPath);
    }

    public void SynsActiveFile()
    {
        var fullFileName = this.CurrentTabInfo?.FullFileName;

        SynsActiveFile(fullFileName);
    }

    /// <summary>
    /// For example, "C:\docs\notes" becomes "C:\docs". At a drive root, GetDirectoryName returns
    /// null, so the path is left unchanged.
    /// </summary>
    public void OpenParentFolder()
    {
        if (!String.IsNullOrEmpty(this.CurrentPath))
        {
            string parent =  Path.GetDirectoryName(this.CurrentPath);
            if (!String.IsNullOrWhiteSpace(parent))
            {
                this.CurrentPath = parent;
            }
        }

    }

    public void SynsActiveFile(string fullFileName)
    {
        // Also returns when the file lies outside CurrentPath, compared by prefix without regard
        // to case.
        if (String.IsNullOrWhiteSpace(fullFileName) || String.IsNullOrWhiteSpace(this.CurrentPath))
            return;

        // 判断打开的文件是否处于当前路径之中，如果不是则不处理
        if (!fullFileName.StartsWith(this.CurrentPath, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // Stops at the first root that yields a match.
        foreach (FileItemModel item in this.RootItems)
        {
            if (FindAndSelect(item, fullFileName))
                break;
        }

    }

    /// <summary>
    /// The search descends only into directories whose path plus a separator prefixes the target,
    /// so "C:\docs" is not entered for "C:\docs2\a.txt". Directories are loaded before this test,
    /// even the ones that get skipped.
    /// </summary>
    private bool FindAndSelect(FileItemModel item, string targetPath)
    {
        if (!item.IsDirectory)
        {
            // 匹配到文件
            if (item.FullFileName.Equals(targetPath, StringComparison.OrdinalIgnoreCase))
            {
                // RaiseAndSetIfChanged raises nothing for an unchanged value, so clearing the
                // selection first makes reselecting the same node still notify.
                this.SelectedItem = null;
                this.SelectedItem = item;
                return true;
            }
            return false;
        }
        else
        {
            // 确保节点已加载子项
            if (!item.IsChildrenLoaded)
                item.LoadChildren(1);

            // 如果目录不符合前缀则跳过
            if (!targetPath.StartsWith(item.FullFileName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                return false;

            // 展开目录并递归查找子项
            item.IsExpanded = true;
            foreach (var child in item.Children)
            {
                if (FindAndSelect(child, targetPath))
                    return true;
            }
            return false;
        }
    }

    private void LoadFolder(string folderPath)
    {
        // Saved before Clear, because the rebuild replaces every node object.
        FileItemModel oldSelectItem  = this.SelectedItem;

        RootItems.Clear();

        var rootDir = new DirectoryInfo(folderPath);
        // 加载根目录
        var rootItem = new FileItemModel()
        {
            Name = rootDir.Name,
            FullFileName = rootDir.FullName,
            IsDirectory = true,
        };
        rootItem.LoadChildren(2);
        RootItems.Add(rootItem);

        rootItem.IsExpanded = true;

        // Restores the earlier selection in the new tree, as long as that file still lies under
        // the current path.
        SynsActiveFile(oldSelectItem?.FullFileName);
    }
}
