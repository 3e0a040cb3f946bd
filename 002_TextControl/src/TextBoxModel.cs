/*
 * Keeps a bookmark map keyed by integer and, for one file at a time, a FileSystemWatcher that
 * reports changes to that file's last-write time to OnFileChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AvaloniaEdit.Highlighting;
using AvaloniaEdit.TextMate;

namespace TextControl
{
    using System.Reactive;
    using AvaloniaEdit;
    using AvaloniaEdit.Document;
using ReactiveUI;
using TextControl.Util;
using Ursa.Controls;

public class TextBoxModel : ReactiveObject
{
    private Dictionary<int, BookMark> _bookmarks;
    private FileSystemWatcher watcher;
    private string _currentFileName;

    public Dictionary<int, BookMark> Bookmarks
    {
        get => _bookmarks;
        set => _bookmarks = value;
    }

    public TextBoxModel()
    {
        Bookmarks = new Dictionary<int, BookMark>();
        _currentFileName = String.Empty;
    }

    /// <summary>
    /// Replaces any existing watcher. The old one is disposed before the name check, so an empty or
    /// missing path leaves no watcher at all, while the name is still stored.
    /// </summary>
    public void InitializeFileWatcher(string fileName)
    {
        _currentFileName = fileName;
        if (watcher is not null)
        {
            watcher.Dispose();
            watcher = null;
        }

        if (!string.IsNullOrEmpty(_currentFileName) && File.Exists(_currentFileName))
        {
            var directory = Path.GetDirectoryName(_currentFileName);
            var filename = Path.GetFileName(_currentFileName);

            // Passing the file name as the filter limits events to that one file in its directory,
            // and NotifyFilter reports only LastWrite changes.
            watcher = new FileSystemWatcher(directory, filename);
            watcher.NotifyFilter = NotifyFilters.LastWrite;
            watcher.Changed += OnFileChanged;
            watcher.EnableRaisingEvents = true;
        }
    }

    private void OnFileChanged(object sender, FileSystemEventArgs e)
    {
    }
}
}
