/*
 * Represents one file-system entry as a node in a lazily filled tree for a ReactiveUI view,
 * raising a change notification on each property set. Setting IsExpanded to true calls
 * LoadChildren, which runs at most once per node and fills Children from disk through the
 * recursive _LoadChildren. Loading reads two levels ahead, so an expanded folder's subfolders
 * already hold their own contents.
 */
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.CompilerServices;

namespace Writer.UI;

public class FileItemModel : ReactiveObject
{
    public bool IsChildrenLoaded
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => field;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = false;

    public bool IsExpanded
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => field;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            this.RaiseAndSetIfChanged(ref field, value);

            // Depth 2 lists this folder's entries at depth 2 and each subfolder's entries at depth
            // 1; deeper subfolders stop at depth 0 with empty Children. Those subfolders keep
            // IsChildrenLoaded false, so expanding one later clears and rebuilds its list.
            if (value == true)
            {
                this.LoadChildren(2);
            }
        }
    } = false;

    public string Name
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => field;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = "";

    public string FullFileName
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => field;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = "";

    public bool IsDirectory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => field;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = false;

    public ObservableCollection<FileItemModel> Children
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => field;
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => this.RaiseAndSetIfChanged(ref field, value);
    } = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadChildren
        (
            int depth
        )
    {
        if (IsChildrenLoaded) return;
        // The flag is set before loading, so a load that throws is not retried on the next expand.
        IsChildrenLoaded = true;
        _LoadChildren(this, depth);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void _LoadChildren
        (
            FileItemModel entry,
            int depth
        )
    {
        if (depth <= 0) return;
        if (!entry.IsDirectory) return;

        try
        {
            var dirinfo = new DirectoryInfo(entry.FullFileName);

            // Clearing first lets a node already filled by a parent's look-ahead be rebuilt
            // without duplicates.
            entry.Children.Clear();

            // Subfolders are added before files, each in the order the system returns them, and
            // hidden entries are skipped.
            foreach (var item in dirinfo.GetDirectories())
            {
                if ((item.Attributes & FileAttributes.Hidden) != 0) continue;

                var dir = new FileItemModel()
                {
                    Name = item.Name,
                    FullFileName = item.FullName,
                    IsDirectory = true
                };

                entry.Children.Add(dir);

                _LoadChildren(dir, depth - 1);
            }
            foreach (var item in dirinfo.GetFiles())
            {
                if ((item.Attributes & FileAttributes.Hidden) != 0) continue;

                var file = new FileItemModel()
                {
                    Name = item.Name,
                    FullFileName = item.FullName,
                    IsDirectory = false
                };

                entry.Children.Add(file);
            }
        }
        catch (Exception e)
        {
            // Any error, such as a missing or unreadable folder, is only traced, and entries added
            // before it stay in Children.
            System.Diagnostics.Trace.TraceError(e.ToString());
        }
    }
}
