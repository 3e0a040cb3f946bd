/*
 * Holds user-facing settings that ReactiveUI can observe. The two context-menu switches live only
 * in the Windows registry under HKEY_CLASSES_ROOT and are excluded from JSON. Their getters query
 * the registry on every read, and their setters create or delete the shell keys. The menu labels
 * are persisted through JSON and are read by the setters at the moment a menu is switched on.
 */
using System.Diagnostics;
using Newtonsoft.Json;
using Writer.UI.Properties;

namespace Writer.UI;
using ReactiveUI;
using Microsoft.Win32;

public class NormalSetting : ReactiveObject
{
    #region Norms

    private string? GetAppPath()
    {
        // Falls back to "" when MainModule is null.
        return Process.GetCurrentProcess().MainModule?.FileName ?? "";
    }

    /// <summary>
    /// Only caches the last registry read or write; the getter overwrites it.
    /// </summary>
    private bool _showFileContextMenu;

    [JsonIgnore]
    public bool ShowFileContextMenu
    {
        get
        {
            using var menuKey = Registry.ClassesRoot.OpenSubKey(@"*\shell\Renrirex");
            _showFileContextMenu = menuKey != null;
            return _showFileContextMenu;
        }
        set
        {
            // The label is copied into the registry only here, so renaming later has no effect
            // until the menu is switched on again. Switching it off deletes the whole key tree,
            // and the false argument means a missing key does not throw.
            if (value)
            {
                using var menuKey = Registry.ClassesRoot.CreateSubKey(@"*\shell\Renrirex");
                menuKey?.SetValue("", FileContextMenuName);
                menuKey?.SetValue("Icon",
                    GetAppPath());

                using var command = Registry.ClassesRoot.CreateSubKey(@"*\shell\Renrirex\command");
                // The command line is the quoted executable path followed by a quoted "%1", which
                // the shell replaces with the clicked file's path.
                command?.SetValue("",
                    $@"""{GetAppPath()}"" ""%1""");
            }
            else
                Registry.ClassesRoot.DeleteSubKeyTree(@"*\shell\Renrirex", false);

            // The change notification compares against the cached field, so it fires only if the
            // value differs from the last value read or written.
            this.RaiseAndSetIfChanged(ref _showFileContextMenu, value);
        }
    }

    private string? _fileContextMenuName;

    [JsonProperty]
    public string? FileContextMenuName
    {
        // When no name is set, reads return the resource text. Serialization also reads this
        // getter, so the fallback text is written out.
        get => _fileContextMenuName ?? Resource.OpenWithRenrirex;
        set => this.RaiseAndSetIfChanged(ref _fileContextMenuName, value);
    }

    private bool _showFolderContextMenu;

    [JsonIgnore]
    public bool ShowFolderContextMenu
    {
        get
        {
            // Same scheme as the file menu, but under Directory\shell, so "%1" receives a folder
            // path.
            using var menuKey = Registry.ClassesRoot.OpenSubKey(@"Directory\shell\Renrirex");
            _showFolderContextMenu = menuKey != null;
            return _showFolderContextMenu;
        }
        set
        {
            if (value)
            {
                using var menuKey = Registry.ClassesRoot.CreateSubKey(@"Directory\shell\Renrirex");
                menuKey?.SetValue("", FolderContextMenuName);
                menuKey?.SetValue("Icon",
                    GetAppPath());
                using var command = Registry.ClassesRoot.CreateSubKey(@"Directory\shell\Renrirex\command");
                command?.SetValue("",
                    $@"""{GetAppPath()}"" ""%1""");
            }
            else
                Registry.ClassesRoot.DeleteSubKeyTree(@"Directory\shell\Renrirex", false);

            this.RaiseAndSetIfChanged(ref _showFolderContextMenu, value);
        }
    }

    private string? _folderContextMenuName;

    [JsonProperty]
    public string? FolderContextMenuName
    {
        get => _folderContextMenuName ?? Resource.OpenWithRenrirex;
        set => this.RaiseAndSetIfChanged(ref _folderContextMenuName, value);
    }

    #endregion
}
