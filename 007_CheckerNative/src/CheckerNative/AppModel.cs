/*
 * View model for the application's XAML. It exposes login state, the enable flag and the
 * prediction toggles, icons derived from those values, and command methods that open windows,
 * launch helper executables or flip settings. The icon properties are computed on each read, so
 * every setter or toggle raises change notifications for the names that depend on it. Those string
 * names must match the property names exactly, or bound views keep stale values. App must assign
 * Desktop before ExitCommand can shut anything down.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Checker.Lib;
using Checker.Lib.Config;
using Checker.UI;
using Checker.UI.Log;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace CheckerNative;

public class AppModel : Checker.Lib.Reactive.ReactiveModel
{
    /// <summary>
    /// Stays null until App assigns it. The Desktop getter hands this value out unchecked.
    /// </summary>
    private IClassicDesktopStyleApplicationLifetime? _desktop;
    private Checker.UI.WindowManagerModel _windowManagerModel;

    public AppModel()
    {
        // The window manager's model is captured once. The icon getters read this captured
        // reference, while the OnPredict methods write through WindowManager.Instance.Model.
        _windowManagerModel = WindowManager.Instance.Model;
        // Login state can change only inside a login window (the tray's or the one a check offers), so
        // the menu text is refreshed once any of them closes, whatever the outcome.
        Window.WindowClosedEvent.AddClassHandler<WindowLogin>((_, _) =>
        {
            RaisePropertyChanged("LoginMenuText");
            RaisePropertyChanged("IsLogin");
        });
    }

    public IClassicDesktopStyleApplicationLifetime Desktop
    {
        // The null-forgiving operator only silences the compiler. An unset lifetime still comes
        // back null, and ExitCommand's null-conditional call then does nothing.
        get => _desktop!;
        set => _desktop = value;
    }

    /// <summary>
    /// Keeps the window manager's model out of any JSON serialisation of this object.
    /// </summary>
    [JsonIgnore]
    public Checker.UI.WindowManagerModel WindowManagerModel { get => _windowManagerModel; set => _windowManagerModel = value; }

    /// <summary>
    /// One of two fixed names is chosen from the current login state. Views see a change only when
    /// "LoginMenuText" is raised.
    /// </summary>
    public string LoginMenuText => User.Instance.IsLogin()
        ? "MainMenuLogout"
        : "MainMenuLogin";

    public bool IsLogin => User.Instance.IsLogin();

    public bool IsEnabled
    {
        get => CheckerConfig.Instance.IsEnabled;
        // Each assignment is saved at once and hides every managed window. It also notifies both
        // icons computed from IsEnabled.
        set
        {
            CheckerConfig.Instance.IsEnabled = value;
            CheckerConfig.Instance.Save();
            WindowManager.Instance.HideAllWindow();
            RaisePropertyChanged("IsEnabled");
            RaisePropertyChanged("EnabledIcon");
            RaisePropertyChanged("IdeaIcon");
        }
    }

    /// <summary>
    /// Each read builds a fresh 96x96 "play" bitmap, using a transparent colour and half-opaque
    /// black (alpha 0x80), and converts it to an Avalonia bitmap. When disabled, the value is null,
    /// so only the enabled state shows a mark.
    /// </summary>
    public Avalonia.Media.Imaging.Bitmap? EnabledIcon => IsEnabled ? ImageLibAvalonia.ImageHelperAvalonia.BitmapToBitmap(UIIcon.Instance.GetBitmap("play", System.Drawing.Color.FromArgb(0x00, 0, 0, 0), System.Drawing.Color.FromArgb(0x80, 0, 0, 0), 96, 96)) : null;

    /// <summary>
    /// The prediction icons follow the same pattern. Each is refreshed only when its OnPredict
    /// method raises the matching name.
    /// </summary>
    public Avalonia.Media.Imaging.Bitmap? PredictPartIcon => WindowManagerModel.IsPredictPart ? ImageLibAvalonia.ImageHelperAvalonia.BitmapToBitmap(UIIcon.Instance.GetBitmap("play", System.Drawing.Color.FromArgb(0x00, 0, 0, 0), System.Drawing.Color.FromArgb(0x80, 0, 0, 0), 96, 96)) : null;

    public Avalonia.Media.Imaging.Bitmap? PredictSentenceIcon => WindowManagerModel.IsPredictSentence ? ImageLibAvalonia.ImageHelperAvalonia.BitmapToBitmap(UIIcon.Instance.GetBitmap("play", System.Drawing.Color.FromArgb(0x00, 0, 0, 0), System.Drawing.Color.FromArgb(0x80, 0, 0, 0), 96, 96)) : null;

    public Avalonia.Media.Imaging.Bitmap? PredictParagraphIcon => WindowManagerModel.IsPredictParagraph ? ImageLibAvalonia.ImageHelperAvalonia.BitmapToBitmap(UIIcon.Instance.GetBitmap("play", System.Drawing.Color.FromArgb(0x00, 0, 0, 0), System.Drawing.Color.FromArgb(0x80, 0, 0, 0), 96, 96)) : null;

    public Avalonia.Media.Imaging.Bitmap? PredictRefrencePrevParagraphIcon => WindowManagerModel.PredictRefrencePrevParagraph ? ImageLibAvalonia.ImageHelperAvalonia.BitmapToBitmap(UIIcon.Instance.GetBitmap("play", System.Drawing.Color.FromArgb(0x00, 0, 0, 0), System.Drawing.Color.FromArgb(0x80, 0, 0, 0), 96, 96)) : null;

    public Avalonia.Media.Imaging.Bitmap? IdeaIcon => IsEnabled ? ImageLibAvalonia.ImageHelperAvalonia.BitmapToBitmap(UIIcon.Instance.GetBitmap("lightbulb", System.Drawing.Color.FromArgb(0x00, 0, 0, 0), System.Drawing.Color.FromArgb(0x80, 0, 0, 0), 96, 96)) : null;

    /// <summary>
    /// The settings and note icons do not depend on any state and are 24x24.
    /// </summary>
    public Avalonia.Media.Imaging.Bitmap? SettingIcon => ImageLibAvalonia.ImageHelperAvalonia.BitmapToBitmap(UIIcon.Instance.GetBitmap("gear", System.Drawing.Color.FromArgb(0x00, 0, 0, 0), System.Drawing.Color.FromArgb(0x80, 0, 0, 0), 24, 24));

    public Avalonia.Media.Imaging.Bitmap? NoteIcon => ImageLibAvalonia.ImageHelperAvalonia.BitmapToBitmap(UIIcon.Instance.GetBitmap("notebook", System.Drawing.Color.FromArgb(0x00, 0, 0, 0), System.Drawing.Color.FromArgb(0x80, 0, 0, 0), 24, 24));

    public void ExitCommand()
    {
        Desktop?.Shutdown();
    }

    public void SettingCommand()
    {
        new WindowSetting().Show();
    }

    public void Generate()
    {
        WindowManager.Instance.ShowGenerateWindow();
    }

    public void ShowFloatCommand()
    {
        // The toggle goes through the IsEnabled property, so it is saved and notifies views just
        // like a direct assignment.
        IsEnabled = !IsEnabled;
    }

    public void LoginCommand()
    {
        new WindowLogin().Show();
    }

    public void DashboardCommand()
    {
        UtilLib.OpenUrl(User.Instance.GetDashboardUrl());
    }

    public void NotepadCommand()
    {
        UtilLib.OpenUrl(ConstDefine.UrlNotepad);
    }

    /// <summary>
    /// Hands the current check text to lib/writer.exe under the application's base directory.
    /// Non-empty text is written to a new temp file, whose quoted path follows "-ToBeginning".
    /// Empty or missing text starts the writer with no arguments. Any exception is shown in the UI.
    /// </summary>
    public void OnWriter()
    {
        // When there is no inspect helper, text is null and is treated the same as empty text.
        var text = WindowManager.Instance.InspectHelper?.GetCheckText();
        string tempFile = "";
        try
        {
            if (!string.IsNullOrEmpty(text))
            {
                tempFile = System.IO.Path.GetTempFileName();
                System.IO.File.WriteAllText(tempFile, text);
            }

            var sInfo = new ProcessStartInfo();
            sInfo.FileName = System.IO.Path.Combine(AppContext.BaseDirectory, "lib/writer.exe");
            if (!string.IsNullOrEmpty(tempFile))
            {
                // The path is wrapped in quotes so that a temp path containing spaces reaches the
                // writer as one argument.
                sInfo.Arguments = "-ToBeginning " + "\"" + tempFile + "\"";
            }
            Process.Start(sInfo);
        }
        catch (Exception exception)
        {
            Program.ShowErrorMessageInUI("详情如下：", exception.Message);
        }
    }

    public void LogoutCommand()
    {
        User.Instance.Logout();
        // Logout happens outside a login window, so both login-dependent properties are raised
        // here as well.
        RaisePropertyChanged("LoginMenuText");
        RaisePropertyChanged("IsLogin");
    }

    public void UpdateCommand()
    {
        CheckUpdate(true);
    }

    public void AboutCommand()
    {
        new WindowAbout().Show();
    }

    /// <summary>
    /// Starts update.exe from the executing assembly's directory on a thread-pool thread, so
    /// neither startup nor the menu waits for it. The showUI value decides whether "-updateself" is
    /// passed; App's startup call passes false.
    /// </summary>
    public void CheckUpdate(bool showUI)
    {
        Task.Run(() =>
        {
            try
            {
                var exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Assembly.Location can be empty, for example in a single-file bundle. In that
                // case no update process is started.
                if (string.IsNullOrEmpty(exeDir)) return;
                var psi = new ProcessStartInfo
                {
                    Arguments = showUI ? "-updateself" : "",
                    FileName = Path.Combine(exeDir, "update.exe"),
                    WorkingDirectory = exeDir
                };
                Process.Start(psi);
            }
            catch (Exception)
            {

            }
        });
    }

    public void OnPredictRefrencePrev()
    {
        // Flips the window manager's flag and then raises the matching icon name. For example,
        // false becomes true, and the icon getter now returns the play bitmap instead of null.
        WindowManager.Instance.Model.PredictRefrencePrevParagraph = !WindowManager.Instance.Model.PredictRefrencePrevParagraph;
        RaisePropertyChanged("PredictRefrencePrevParagraphIcon");
    }

    public void OnPredictPart()
    {
        WindowManager.Instance.Model.IsPredictPart = !WindowManager.Instance.Model.IsPredictPart;
        RaisePropertyChanged("PredictPartIcon");
    }

    public void OnPredictSentence()
    {
        WindowManager.Instance.Model.IsPredictSentence = !WindowManager.Instance.Model.IsPredictSentence;
        RaisePropertyChanged("PredictSentenceIcon");
    }

    public void OnPredictParagraph()
    {
        WindowManager.Instance.Model.IsPredictParagraph = !WindowManager.Instance.Model.IsPredictParagraph;
        RaisePropertyChanged("PredictParagraphIcon");
    }
}
