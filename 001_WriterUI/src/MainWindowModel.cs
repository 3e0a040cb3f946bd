/*
 * View model for the main window, whose layout and theme flags are marked for JSON while login and
 * checker state are read live. ReactiveUI change notifications keep bound views current, and
 * setting IsDark also switches the running application's theme.
 */
using System;
using System.IO;
using Avalonia;
using Avalonia.Styling;
using CheckLib;
using Newtonsoft.Json;
using ReactiveUI;

namespace Writer.UI;

public class MainWindowModel : ReactiveObject
{
    /// <summary>
    /// True only when Writer.UI.dll exists in the base directory; any exception gives false.
    /// </summary>
    [JsonIgnore]
    public bool WithChecker
    {
        get
        {
            try
            {
                var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Writer.UI.dll");
                return File.Exists(file);
            }
            catch
            {
                return false;
            }
        }
    }
    [JsonIgnore]
    public bool CanCheck => true;

    [JsonIgnore]
    public bool IsLogin
    {
        get
        {
            return UserClient.Instance.IsLogin();
        }
        // The value is discarded; assigning anything just makes bindings re-read the login state.
        set
        {
            this.RaisePropertyChanged("IsLogin");
        }
    }

    private bool _IsChecking;
    public bool IsChecking
    {
        get => _IsChecking;
        set => this.RaiseAndSetIfChanged(ref _IsChecking, value);
    }

    private bool _ShowToolBar;
    [JsonProperty]
    public bool ShowToolBar
    {
        get => _ShowToolBar;
        set => this.RaiseAndSetIfChanged(ref _ShowToolBar, value);
    }

    private bool _ShowFolderView;
    [JsonProperty]
    public bool ShowFolderView
    {
        get => _ShowFolderView;
        set => this.RaiseAndSetIfChanged(ref _ShowFolderView, value);
    }

    private double _FolderViewWidth;
    [JsonProperty]
    public double FolderViewWidth
    {
        get => _FolderViewWidth;
        set => this.RaiseAndSetIfChanged(ref _FolderViewWidth, value);
    }

    private bool _IsDark;
    [JsonProperty]
    public bool IsDark
    {
        get => _IsDark;
        set
        {
            // The theme is applied even when the value is unchanged, before the notification.
            if (Application.Current != null)
                Application.Current.RequestedThemeVariant = value ? ThemeVariant.Dark : ThemeVariant.Light;
            this.RaiseAndSetIfChanged(ref _IsDark, value);
        }
    }

    /// <summary>
    /// Writes backing fields directly, so no notifications fire and the theme is not re-applied;
    /// IsDark starts matching the current theme.
    /// </summary>
    public MainWindowModel()
    {
        _ShowToolBar = true;
        _FolderViewWidth = 250;
        _IsDark = Application.Current?.ActualThemeVariant == ThemeVariant.Dark;
    }
}
