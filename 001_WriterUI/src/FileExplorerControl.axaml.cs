/*
 * Shows a folder tree whose nodes are built in code, each pairing an icon with a name bound to a
 * FileItemModel, with nested nodes taken from the item's Children. Tapping a directory toggles its
 * expansion. Tapping a file raises a bubbling routed event that carries the file's full path. Hide
 * asks the host to hide the control by raising HideThis.
 */
using System;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using IconPacks.Avalonia.PhosphorIcons;
using ReactiveUI;

namespace Writer.UI;

public partial class FileExplorerControl : UserControl
{
    public event EventHandler<FileSelectedEventArgs>? FileSelected;
    public event EventHandler? HideThis;
    // 定义路由事件
    public static readonly RoutedEvent<FileSelectedEventArgs> FileSelectedEvent = RoutedEvent.Register<FileExplorerControl, FileSelectedEventArgs>(nameof(FileSelectedEvent), RoutingStrategies.Bubble);

    /// <summary>
    /// Owns the folder state the tree shows; it is built before InitializeComponent, so it exists
    /// before any XAML-created parts are set up.
    /// </summary>
    public FileExplorerModel Model { get; set; }
    public FileExplorerControl()
    {
        this.Model = new FileExplorerModel(this.VisualRoot as Window);
        this.InitializeComponent();
        // Each node gets a fresh view from BuildFileItemView, and the second function tells the
        // TreeView which items sit under a node, so a directory expands into its Children.
        treeView.ItemTemplate = new FuncTreeDataTemplate<FileItemModel>((_, _) => BuildFileItemView(), e => e.Children);
    }

    /// <summary>
    /// Runs on a tap and acts on the TreeView's current selection, not on the element under the
    /// pointer, so a tap on empty space does nothing.
    /// </summary>
    void ContextMenu_Opening(object sender, TappedEventArgs e)
    {
        var treeView = sender as TreeView;
        var selectedItem = treeView?.SelectedItem as FileItemModel;
        if (selectedItem == null)
            return;

        if (selectedItem.IsDirectory)
        {
            // A directory raises no event; flipping IsExpanded opens or closes it in the tree and
            // swaps its folder icon.
            selectedItem.IsExpanded=!selectedItem.IsExpanded;
            return;
        }

        // 触发自定义路由事件
        var args = new FileSelectedEventArgs(FileSelectedEvent)
        {
            FullFileName = selectedItem.FullFileName
        };
        // The event bubbles, so any ancestor of this control can handle the chosen path.
        this.RaiseEvent(args);
    }

    public void Hide()
    {
        // Raised only when Hide is called; the owner decides what hiding means.
        this.HideThis?.Invoke(this, EventArgs.Empty);
    }

    // 文件树节点的显示内容：图标 + 名称
    internal static Control BuildFileItemView()
    {
        // The three icons are bound so only one is visible for any pair of IsDirectory and
        // IsExpanded values, and every binding resolves against the node's FileItemModel data
        // context.
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
        };

        var openFolderIcon = new PackIconPhosphorIcons
        {
            Kind = PackIconPhosphorIconsKind.FolderOpen,
            Width = 15,
            Height = 15,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Shown only for an expanded directory: IsDirectory true and IsExpanded true give
        // And(true, true), which is true.
        openFolderIcon.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = BoolConverters.And,
            Bindings =
            {
                new Binding(nameof(FileItemModel.IsDirectory)),
                new Binding(nameof(FileItemModel.IsExpanded)),
            },
        });
        panel.Children.Add(openFolderIcon);

        var folderIcon = new PackIconPhosphorIcons
        {
            Kind = PackIconPhosphorIconsKind.Folder,
            Width = 15,
            Height = 15,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // IsExpanded is negated before the And, so a collapsed directory gives And(true,
        // Not(false)) = true and shows the closed folder.
        folderIcon.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = BoolConverters.And,
            Bindings =
            {
                new Binding(nameof(FileItemModel.IsDirectory)),
                new Binding(nameof(FileItemModel.IsExpanded)) { Converter = BoolConverters.Not },
            },
        });
        panel.Children.Add(folderIcon);

        var fileIcon = new PackIconPhosphorIcons
        {
            Kind = PackIconPhosphorIconsKind.File,
            Width = 15,
            Height = 15,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Files show this icon whatever their IsExpanded value is.
        fileIcon.Bind(Visual.IsVisibleProperty, new Binding(nameof(FileItemModel.IsDirectory)) { Converter = BoolConverters.Not });
        panel.Children.Add(fileIcon);

        var nameText = new TextBlock
        {
            Margin = new Thickness(5, 0, 0, 0),
        };
        nameText.Bind(TextBlock.TextProperty, new Binding(nameof(FileItemModel.Name)));
        panel.Children.Add(nameText);

        return panel;
    }
}
