/*
 * Coordinates the floating, mark, prediction and generation windows around an external editor
 * window that an inspect helper reports on. Helper events (caret moves, prediction requests,
 * reference text changes, mark refreshes) arrive here and are routed to the UI thread, but only
 * while the current host program is not disabled. Checking splits the helper's text into groups,
 * sends them one by one, shifts each result to whole-text positions, merges duplicates and
 * rebuilds the marks. Generation and prediction stream text from the generate API and redraw the
 * accumulated result as each piece arrives. The shared state is the single instance's model, the
 * window handles, the last check result, its mark list and the set of snippets already seen in the
 * current run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Checker.Lib;
using Checker.Lib.API;
using Checker.Lib.Config;
using CheckLib;
using CheckLib.Checker;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Vanara.PInvoke;
using CheckerApi = Checker.Lib.CheckerApi;
using IInspectHelper = Checker.Lib.IInspectHelper;
using Sentence = CheckLib.Sentence;
using User = Checker.Lib.User;
using Point = System.Drawing.Point;
using Icon = MsBox.Avalonia.Enums.Icon;

namespace Checker.UI
{
    public class WindowManager
    {
        /// <summary>
        ///     句子检查快捷命令
        /// </summary>
        public static readonly CommandName[] CheckCommandItems =
        [
            CommandName.CheckAll, CommandName.HelpCheck, CommandName.MicroBlogCheck,
            CommandName.OfficialDocCheck
        ];

        /// <summary>
        ///     文字生成快捷命令，按分类
        /// </summary>
        public static readonly (string CategoryName, CommandName[] CommandItems)[] GenerateCommandItems =
        [
            ("常用", [CommandName.MakeSimple,
                CommandName.ToTenCharacters, CommandName.ToOneHundredCharactersYSPW, CommandName.ToMail, CommandName.ToDescription
            ]),
            ("自定义", [CommandName.FixRequire, CommandName.FixMultiLine, CommandName.FixOneLine, CommandName.FixContent, CommandName.FixQuestion, CommandName.FixGuidance, CommandName.FixShading, CommandName.FixParenthesis,
                CommandName.FixMultiParenthesisOneLine, CommandName.FixMultiParenthesisMultiLine]),
            ("故障", [CommandName.RepairQuestionTitle, CommandName.RepairQuestionOptions, CommandName.RepairQuestionResolve, CommandName.RepairQuestionGuidance, CommandName.RepairAnswerToCorrect]),
            ("故障回复", [CommandName.RevertOfflineQuestion, CommandName.RevertLatexAnswer, CommandName.RevertAnswerShareset, CommandName.RevertOnlineNoAccess, 
                CommandName.RevertExpiredNoAccess, CommandName.RevertBugAccess, CommandName.RevertLowVersion, 
                CommandName.RevertReloadPage, CommandName.RevertChangePlatform, CommandName.RevertClearCache]),
            ("风格", [CommandName.BusShortEmail, CommandName.BusReqShortEmail, CommandName.Rhymes, CommandName.Limerick, CommandName.QA68, CommandName.QAXingquan, CommandName.QAXingquanRhyme, CommandName.QAGenius, CommandName.QAGeniusRhyme, CommandName.QATrendon
            ]),
            ("自由对话", [CommandName.ReplyQuestion, CommandName.Continue, CommandName.Polish, CommandName.Expand, CommandName.Summarize, CommandName.Translate,
                CommandName.Rewrite, CommandName.ToFormal, CommandName.ToColloquial, CommandName.Outline, CommandName.Title, CommandName.Comment, CommandName.Explain]),
        ];

        /// <summary>
        ///     是否已请求过授权信息
        /// </summary>
        private bool _authInfoRequested;
        /// <summary>
        /// Lazily created singleton backing Instance.
        /// </summary>
        private static WindowManager? _instance;
        /// <summary>
        /// The helper that supplied the text of the running check; marks are built and applied
        /// through it even if InspectHelper changes meanwhile.
        /// </summary>
        private IInspectHelper? _checkingInspectHelper;
        private IInspectHelper? _inspectHelper;

        /// <summary>
        /// Marks built from LastCheckedResultModel; ClearAllMark replaces it with an empty list,
        /// and merging results needs it to be non-null.
        /// </summary>
        private List<MarkModel>? _markModels;
        /// <summary>
        /// Holds user-visible state (generation settings, busy flags, the current helper) and is
        /// loaded from user settings in the constructor.
        /// </summary>
        private WindowManagerModel _windowManagerModel;
        /// <summary>
        /// Keys of the form "begin:snippet" already merged during the current check run; cleared by
        /// ClearAllMark.
        /// </summary>
        private HashSet<string> AllWrongSnippets = new();

        /// <summary>
        ///     检查结果
        /// </summary>
        private AllCheckResult? LastCheckedResultModel;

        /// <summary>
        /// Last text and command handed over by a prediction request; PredictText rereads them so
        /// that Next regenerates from the same input.
        /// </summary>
        private string? LastText;
        private CommandName? LastTextCommandName;
        /// <summary>
        /// Each window is created on first use and then reused; Hide keeps it alive and only Close
        /// disposes it.
        /// </summary>
        private WindowFloat? WindowFloat;
        private WindowGenerate? WindowGenerate;
        private WindowOverflow? WindowOverflow;
        private WindowPredict? WindowPredict;
        /// <summary>
        /// Root owner of the window the float is shown beside; compared with _hwndChecked to decide
        /// whether marks belong to the visible window.
        /// </summary>
        private nint _hwndFloatAttached;
        /// <summary>
        /// Root owner window recorded when a check starts; marks are only re-shown while it equals
        /// the float's window.
        /// </summary>
        private nint _hwndChecked;

        /// <summary>
        /// Created on first access and reused for the rest of the process.
        /// </summary>
        public static WindowManager Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _instance ??= new WindowManager(); }
        }

        public WindowManagerModel Model
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _windowManagerModel;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _windowManagerModel = value;
        }

        /// <summary>
        ///     浮窗附着的窗口句柄
        /// </summary>
        public nint HwndFloatAttached
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _hwndFloatAttached;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _hwndFloatAttached = value;
        }

        /// <summary>
        ///     已启用检查的窗口句柄
        /// </summary>
        public nint HwndChecked
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _hwndChecked;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _hwndChecked = value;
        }

        /// <summary>
        ///     当前检查助手，因为可能为多个WPS类，只有某一个是在使用的
        /// </summary>
        public IInspectHelper? InspectHelper
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => _inspectHelper;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Assigning the same non-null helper again is ignored; any other value, including
                // null, is stored and mirrored into the model.
                if (_inspectHelper != null && _inspectHelper == value) return;
                _inspectHelper = value;
                Model.InspectHelper = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private WindowManager()
        {
            // A default model is set first so the field is non-null even when no saved setting
            // exists.
            _windowManagerModel = new WindowManagerModel();

            // 读取窗口管理模型
            WindowManagerModel? windowManagerModel = ConfigManager.Instance.LoadUserSetting<WindowManagerModel>("checkerWindowManagerModel");
            // A saved model, when present, replaces the default as a whole.
            if (windowManagerModel != null)
                Model = windowManagerModel;
            // Change watching is turned on only after loading, so values applied from the saved
            // setting are not treated as user edits.
            Model.WatchChange = true;

            var dictConfig = ConfigManager.Instance.LoadUserSetting<DictConfig>("checkerDictManager");
            // On first run there is no saved dictionary config, so one is built with the whitelist
            // file placed in the per-user directory and saved right away.
            if (dictConfig == null)
            {
                dictConfig = new DictConfig();
                var dir = GetUserConfigDir();
                dictConfig.GoodWordDictFileName = Path.Combine(dir, "校对助手白名单.dic");
                ConfigManager.Instance.SaveUserSetting("checkerDictManager", dictConfig);
            }

            if (dictConfig != null)
            {
                // The dictionary manager receives either the saved config or the newly created
                // default.
                DictManager.Instance.SetDictConfig(dictConfig);
            }

            // 监听需要更新标记事件
            IInspectHelper.NeedUpdateMark += MarkModel_NeedUpdateMarkChange;
        }

        /// <summary>
        ///     添加检查助手（具体的原创和WPS项目需要新建对应的IElementProofTask）
        /// </summary>
        /// <param name="inspectHelper"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddInspectHelper(IInspectHelper inspectHelper)
        {
            // Subscribes this instance to the helper's four events; each helper added this way
            // feeds the same handlers, and a null helper is ignored.
            if (inspectHelper == null) return;
            inspectHelper.NeedPredict += Helper_NeedPredict;
            inspectHelper.CaretPositonChanged += CaretPositonChangeEvent;
            inspectHelper.ReferenceTextChanged += ReferenceTextChanged;
            inspectHelper.HideMask += HideMask;
        }

        /// <summary>
        ///     获取内部用户目录
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetUserConfigDir()
        {
            // Builds "<ApplicationData>\<company>\文本校对工作台v3" and creates it if absent, so callers
            // can write files there directly.
            var appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var subDir = ConstDefine.CompanyName;
            var appDir = Path.Combine(appDataDir, subDir, "文本校对工作台v3");
            if (!Directory.Exists(appDir)) Directory.CreateDirectory(appDir);
            return appDir;
        }

        /// <summary>
        ///     隐藏标记窗口
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HideMask()
        {
            WindowOverflow?.Hide();
        }

        /// <summary>
        ///     参考文本改变时
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReferenceTextChanged()
        {
            // Ignored while the current host program is disabled, so no flag is raised for it.
            if (IsAppDisable || IsAppDisableOneHour) return;
            Model.ReferenceTextChanged = true;
        }

        /// <summary>
        ///     获取参考文本，超出授权长度时截断
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string? GetReferenceText()
        {
            // Example: with ReferenceTextMax 3000 and a 5000-character reference, the first 3000
            // characters are returned; when no auth result or limit is known the comparison is
            // false and the full text is returned.
            var text = InspectHelper?.GetReferenceText();
            if (text?.Length > User.Instance.AuthResult?.ReferenceTextMax)
                return text.Substring(0, User.Instance.AuthResult?.ReferenceTextMax ?? 2000);
            return text;
        }

        /// <summary>
        ///     获取检查提示
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string? GetCheckTooltip()
        {
            return InspectHelper?.GetCheckTooltip();
        }

        /// <summary>
        ///     执行释放资源
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        ~WindowManager()
        {
            // Closing the windows on finalization releases whichever of the four were created.
            Close();
        }

        /// <summary>
        /// 更新当前宿主程序信息到CheckerApi中，以便后续调用
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateHostInfo()
        {
            // Host id and version are derived from the executable behind the helper's window, and
            // any failure is logged instead of thrown.
            try
            {
                string? hostId = null;
                string? hostVer = null;
                var appPath = GetCurrentAppPath();
                if (!string.IsNullOrEmpty(appPath))
                {
                    // Example: a path ending in "WPS.EXE" gives the host id "wps.exe"; the version
                    // is the file's ProductVersion.
                    hostId = Path.GetFileName(appPath).ToLower();
                    hostVer = FileVersionInfo.GetVersionInfo(appPath).ProductVersion;
                }

                // Both are reset to null when the path is unknown, so a previous host's values are
                // not reused.
                CheckerApi.HostId = hostId;
                CheckerApi.HostVer = hostVer;
            }
            catch (Exception e)
            {
                Logger.Instance.LogException(e);
            }
        }

        public bool IsAppDisable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // An entry without a duration means "disabled until re-enabled"; an entry with a
                // duration is handled by IsAppDisableOneHour instead.
                var disableApp = GetCurrentDisableApp();
                if (disableApp == null) return false;
                return !disableApp.DisableDuration.HasValue;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Setting true creates or reuses the current program's entry and marks it as
                // open-ended; setting false removes the entry whatever its kind; either way the
                // config is saved.
                var disableApp = GetCurrentDisableApp();
                if (value)
                {
                    if (disableApp == null)
                    {
                        disableApp = new DisableApp();
                        disableApp.ExeFilePath = GetCurrentAppPath();
                        disableApp.AppName = Path.GetFileName(disableApp.ExeFilePath);
                        // An entry is stored only when the executable path is known; otherwise the
                        // flags are set on an object that is not kept.
                        if (!string.IsNullOrWhiteSpace(disableApp.ExeFilePath))
                            CheckerConfig.Instance.DisableApps.Add(disableApp);
                    }

                    disableApp.DisableTime = DateTime.Now;
                    disableApp.DisableDuration = null;
                    // Windows are hidden at once, since the disabled checks stop later events from
                    // showing them again.
                    HideAllWindow();
                }
                else
                {
                    if (disableApp != null) CheckerConfig.Instance.DisableApps.Remove(disableApp);
                }

                CheckerConfig.Instance.Save();
            }
        }



        public bool IsAppDisableOneHour
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // True only for an entry that carries a duration and whose IsDisableNow reports it
                // is still within that period.
                var disableApp = GetCurrentDisableApp();
                if (disableApp == null) return false;
                if (!disableApp.DisableDuration.HasValue) return false;
                return disableApp.IsDisableNow();
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Same as IsAppDisable's setter, except the entry is given a one-hour duration
                // starting now; setting false likewise removes any entry for this program.
                var disableApp = GetCurrentDisableApp();
                if (value)
                {
                    if (disableApp == null)
                    {
                        disableApp = new DisableApp();
                        disableApp.ExeFilePath = GetCurrentAppPath();
                        disableApp.AppName = Path.GetFileName(disableApp.ExeFilePath);
                        if (!string.IsNullOrWhiteSpace(disableApp.ExeFilePath))
                            CheckerConfig.Instance.DisableApps.Add(disableApp);
                    }

                    disableApp.DisableTime = DateTime.Now;
                    disableApp.DisableDuration = TimeSpan.FromHours(1);
                    HideAllWindow();
                }
                else
                {
                    if (disableApp != null) CheckerConfig.Instance.DisableApps.Remove(disableApp);
                }

                CheckerConfig.Instance.Save();
            }
        }

        /// <summary>
        ///     鼠标左键拦截事件
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnLeftMouseIntercepted(Point pt)
        {
            // A left click hides the prediction and lets the overflow window react at that point,
            // unless the host program is disabled.
            if (IsAppDisable || IsAppDisableOneHour) return;
            Program.RunInUIThread(() =>
            {
                WindowPredict?.Hide();
                WindowOverflow?.OnLeftMouseIntercepted(pt);
            });
        }


        /// <summary>
        ///     热键拦截事件
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool OnHotkeyIntercepted(User32.VK key, bool isDown)
        {
            // The return value tells the keyboard hook whether the key was handled; it is set
            // inside the UI-thread callback.
            var resultLocal = false;
            try
            {
                Program.RunInUIThread(() =>
                {
                    // On key-down of Enter or Escape only visibility is reported, so the press is
                    // handled while a prediction is shown; the action itself runs on the key's
                    // other event below.
                    if (isDown)
                    {
                        if (key == User32.VK.VK_RETURN || key == User32.VK.VK_ESCAPE)
                        {
                            resultLocal = WindowPredict?.IsVisible ?? false;
                            return;
                        }
                    }

                    // Enter inserts the prediction and Escape cancels the running generation and
                    // hides it; both are queued asynchronously and the key is reported as handled.
                    // Other keys and an invisible prediction leave the result false.
                    if (WindowPredict?.IsVisible ?? false)
                    {
                        if (key == User32.VK.VK_RETURN)
                        {
                            Program.RunInUIThreadAsync(() => { WindowPredict?.Insert(); });
                            resultLocal = true;
                        }
                        else if (key == User32.VK.VK_ESCAPE)
                        {
                            Program.RunInUIThreadAsync(() =>
                            {
                                GenerateApi.Instance.Cancel();
                                WindowPredict?.Hide();
                            });
                            resultLocal = true;
                        }
                    }
                });
            }
            catch(Exception e)
            {
                Logger.Instance.LogException(e);
            }

            return resultLocal;
        }

        /// <summary>
        ///     检查助手事件
        /// </summary>
        /// <param name="caretRect"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CaretPositonChangeEvent(Rectangle? caretRect)
        {
            // A caret move hides any prediction and forwards the caret rectangle so the overflow
            // window can follow it.
            if (IsAppDisable || IsAppDisableOneHour) return;
            Program.RunInUIThread(() =>
            {
                WindowPredict?.Hide();
                WindowOverflow?.CaretPositonChangeEvent(caretRect);
            });
        }

        /// <summary>
        ///     显示弹出窗口：此时需要遴选到被跟踪最外层的窗口，因为潜在boss键会隐藏窗口
        /// </summary>
        /// <param name="pointLeftTop"></param>
        /// <param name="hwnd"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowFloatWindow(Point pointLeftTop, nint hwnd)
        {
            // Nothing is shown while the host program is disabled or checking is switched off in
            // the config.
            if (IsAppDisable || IsAppDisableOneHour || !CheckerConfig.Instance.IsEnabled) return;
            Program.RunInUIThreadAsync(() =>
            {
                // On first creation the position is applied again once the window has opened; the
                // handler removes itself after its first run.
                if (WindowFloat is null)
                {
                    WindowFloat = new WindowFloat();

                    EventHandler? openEventHandler = null;
                    openEventHandler = (sender, e) =>
                    {
                        WindowFloat.SetPostion(pointLeftTop, hwnd);
                        if (openEventHandler != null)
                            WindowFloat.Opened -= openEventHandler;
                    };

                    WindowFloat.Opened += openEventHandler;
                }

                if (WindowFloat is not null)
                {
                    // Resolves the root owner of the given window, so child controls of the same
                    // editor map to one handle.
                    HwndFloatAttached = User32.GetAncestor((HWND)hwnd, User32.GetAncestorFlag.GA_ROOTOWNER)
                        .DangerousGetHandle();
                    // Example: if the check ran in one editor window and the float now sits beside
                    // another, the handles differ and the old marks are hidden.
                    if (HwndFloatAttached != HwndChecked)
                    {
                        WindowOverflow?.Hide();
                    }

                    WindowFloat.SetPostion(pointLeftTop, hwnd);
                    WindowFloat.Show();
                }
            });
        }

        /// <summary>
        ///     隐藏所有窗口
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HideFloatWindow()
        {
            // Hides the float, overflow and prediction windows on the UI thread; the generate
            // window is left as is.
            Program.RunInUIThreadAsync(() => { HideAllWindow(); });
        }

        /// <summary>
        ///     需要预测时
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Helper_NeedPredict(string? text, CommandName? commandName)
        {
            // Ignored while disabled or logged out; otherwise any visible prediction is hidden
            // before the new request is taken.
            if (IsAppDisable || IsAppDisableOneHour) return;
            if (!User.Instance.IsLogin()) return;
            Program.RunInUIThread(() => { WindowPredict?.Hide(); });
            // The text and command are stored even when one is missing, so a later Next uses only
            // the latest request.
            LastText = text;
            LastTextCommandName = commandName;
            if (!commandName.HasValue || text is null)
                return;
            PredictText(true);
        }

        /// <summary>
        ///     对最后一次的文本进行预测
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PredictText(bool reset)
        {
            // Runs in the background: first prepares the prediction window on the UI thread, then
            // streams the generated text.
            Task.Run(async () =>
            {
                try
                {
                    Program.RunInUIThread(() =>
                    {
                        WindowPredict?.Hide();
                        // The window and its three event subscriptions are set up once, on first
                        // use.
                        if (WindowPredict is null)
                        {
                            WindowPredict = new WindowPredict();
                            WindowPredict.NextRequested += WindowPredict_OnNextRequested;
                            WindowPredict.PrevRequested += WindowPredict_OnPrevRequested;
                            WindowPredict.PredictInserted += WindowPredict_OnPredictInserted;
                        }

                        // reset true starts a new prediction, as for a fresh request; false comes
                        // from Next and keeps the window's state.
                        if (reset) WindowPredict.Reset();
                    });
                    if (!LastTextCommandName.HasValue || LastText is null)
                        return;

                    // Pieces are appended as they arrive and the whole text so far is shown each
                    // time, then shown once more after the stream ends.
                    var predictedText = "";
                    UpdateHostInfo();
                    // The last argument is !reset, so a Next request passes true and a fresh
                    // request passes false.
                    await foreach (var text in GenerateApi.Instance.GenerateTextAsync(LastText,
                                       LastTextCommandName.Value, null, null, !reset))
                    {
                        predictedText += text;
                        ShowPredictedText(predictedText);
                    }

                    ShowPredictedText(predictedText);
                }
                catch (Exception e)
                {
                    Logger.Instance.LogException(e);
                }
            });
        }

        /// <summary>
        ///     在光标处显示预测文本
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowPredictedText(string text)
        {
            // Empty text is skipped so the window does not appear before the first non-empty
            // piece.
            if (string.IsNullOrEmpty(text)) return;
            Program.RunInUIThread(() =>
            {
                var caretRect = InspectHelper?.GetCaretPosition();
                // Without a caret position the window stays where it is and is not shown.
                if (!caretRect.HasValue || WindowPredict is null) return;
                WindowPredict.Model.Text = text;
                WindowPredict.Show();
                // Example: with caret Right 300, Top 200, Bottom 220, a partial prediction goes to
                // (300, 223) below the caret; any other command goes to (305, 195) just above and
                // to the right.
                if (LastTextCommandName.GetValueOrDefault() == CommandName.PredictPart)
                {
                    WindowPredict.SetPosition(new PixelPoint(caretRect.Value.Right, caretRect.Value.Bottom + 3));
                    return;
                }

                WindowPredict.SetPosition(new PixelPoint(caretRect.Value.Right + 5, caretRect.Value.Top - 5));
            });
        }

        /// <summary>
        ///     需要更新标记时
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MarkModel_NeedUpdateMarkChange()
        {
            // Re-applies the existing marks when the helper asks for it, but only if there are
            // marks and the float is attached to the same window that was checked.
            if (IsAppDisable || IsAppDisableOneHour) return;
            Program.RunInUIThread(() =>
            {
                if (WindowOverflow is not null && _markModels is not null && _markModels.Count > 0 &&
                    HwndChecked == HwndFloatAttached)
                {
                    InspectHelper?.UpdateMarkModel(_markModels);
                    WindowOverflow.UpdateMarkModel(_markModels);
                    WindowOverflow.Show();
                }
            });
        }

        /// <summary>
        ///     请求下一条建议时
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WindowPredict_OnNextRequested(object? sender, EventArgs e)
        {
            PredictText(false);
        }

        /// <summary>
        ///     请求上一条建议时
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WindowPredict_OnPrevRequested(object? sender, EventArgs e)
        {
        }

        /// <summary>
        ///     插入预测文本时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WindowPredict_OnPredictInserted(object? sender, string e)
        {
            // Applies the chosen prediction text through the current helper.
            InspectHelper?.DoGenerateTextAction(GenerateTextAction.ApplyText, e, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowGeneratedText(string newText, bool isSegmentEnd)
        {
            // The generate window is only updated if it already exists; each call shows the whole
            // text so far, and the final call also adds it as a finished result.
            if (string.IsNullOrEmpty(newText)) return;
            Program.RunInUIThread(() =>
            {
                if (WindowGenerate is null) return;
                InspectHelper?.GetCaretPosition();
                WindowGenerate.ShowGeneratedText(newText);
                if (isSegmentEnd) WindowGenerate.AddGeneratedText(newText);
            });
        }

        /// <summary>
        ///     显示文字生成窗口
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowGenerateWindow()
        {
            Program.RunInUIThread(() =>
            {
                // Created on first use, then shown and asked to refresh its reference text.
                if (WindowGenerate is null) WindowGenerate = new WindowGenerate();
                WindowGenerate.Show();
                WindowGenerate.UpdateReference();
            });
        }

        /// <summary>
        ///     输入文本进行文字生成
        /// </summary>
        /// <param name="referenceText"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GenerateText(string referenceText)
        {
            // Does nothing without a chosen command; a missing login also clears the busy flag,
            // since the caller may already have set it.
            if (!Model.GenerateCommandName.HasValue) return;
            if (!Instance.CheckIsLogin())
            {
                Model.IsGenerating = false;
                return;
            }

            // Other popups are hidden and the busy flag is raised before the background work
            // starts.
            WindowOverflow?.Hide();
            WindowPredict?.Hide();
            Model.IsGenerating = true;
            Task.Run(async () =>
            {
                try
                {
                    Program.RunInUIThread(() =>
                    {
                        if (WindowGenerate is null) WindowGenerate = new WindowGenerate();
                    });
                    var oldText = "";
                    // Length limit and extra requirement come from the model at the time of the
                    // call.
                    int? maxResultLength = Model.GenerateTextLength;
                    var prompt = Model.CommandRequirement;
                    Model.GeneratedText = "";
                    // The reference is cut to the auth limit in the same way as GetReferenceText.
                    if (referenceText?.Length > User.Instance.AuthResult?.ReferenceTextMax)
                        referenceText = referenceText.Substring(0,
                            User.Instance.AuthResult?.ReferenceTextMax ?? 2000);
                    UpdateHostInfo();
                    // Each streamed piece is appended and published to the model and the window;
                    // after the stream ends the full text is sent again as the finished segment.
                    await foreach (var text in GenerateApi.Instance.GenerateTextAsync(referenceText,
                                       Model.GenerateCommandName.Value, maxResultLength, prompt, true))
                    {
                        oldText += text;
                        Model.GeneratedText = oldText;
                        ShowGeneratedText(Model.GeneratedText, false);
                    }
                    ShowGeneratedText(Model.GeneratedText, true);
                }
                catch (OperationCanceledException)
                {
                    // A cancelled generation is logged only, without an error dialog.
                    Logger.Instance.LogInfo("生成被取消");
                }
                catch (Exception e)
                {
                    Logger.Instance.LogException(e);
                    Program.RunInUIThread(() =>
                    {
                        Program.ShowErrorMessageInUI("详情如下：", e.Message);
                    });
                }
                finally
                {
                    // The busy flag is cleared however the generation ends.
                    Model.IsGenerating = false;
                }
            });
        }

        /// <summary>
        ///     检查当前文本
        /// </summary>
        /// <param name="commandName"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task CheckTextAsync(CommandName commandName)
        {
            // Without login the busy flag is cleared and a login prompt is started by
            // CheckIsLogin.
            if (!Instance.CheckIsLogin())
            {
                Model.IsChecking = false;
                return;
            }

            WindowOverflow?.Hide();
            WindowGenerate?.Hide();
            WindowPredict?.Hide();
            try
            {
                var text = InspectHelper?.GetCheckText();
                // Remembers which helper produced this text, so marks from the results go back to
                // it.
                _checkingInspectHelper = InspectHelper;
                // Empty text ends the check with a message and without any request.
                if (string.IsNullOrEmpty(text))
                {
                    Model.IsChecking = false;
                    Program.ShowErrorMessageInUI("详情如下：", "没有检查内容");
                    return;
                }

                // Above the configured size the user must confirm; "No" cancels before anything is
                // sent. With no config or threshold the comparison is false and no prompt appears.
                if (text.Length > CheckerConfig.Instance?.TipForMaxCheck)
                {
                    var box = MessageBoxManager
                        .GetMessageBoxStandard("详情如下：",
                            $"你将检查{text.Length}字，这可能超出平台设定值。\r\n你确实要检查？",
                            ButtonEnum.YesNo, Icon.Question, WindowStartupLocation.CenterScreen)
                        ;

                    var result = await box.ShowWindowAsync();
                    if (result == ButtonResult.No)
                    {
                        Model.IsChecking = false;
                        return;
                    }
                }

                // 取出授权
                var commandNames = new List<CommandName> { commandName };

                // 取出句子
                UpdateHostInfo();
                // Splits the text into groups of at most the authorised character count, 500 when
                // unknown; no groups means nothing to check.
                var sentencesGroup = Sentence.SplitCheckText(text, User.Instance.AuthResult?.CheckCharMax ?? 500);
                if (sentencesGroup == null || sentencesGroup.Count == 0)
                {
                    return;
                }

                Model.IsChecking = true;
                // Records which window is being checked, so later mark refreshes apply only while
                // the float is beside it.
                HwndChecked = HwndFloatAttached;
                await Task.Run(async () =>
                {
                    var fail = false;
                    if (CheckerApi.Instance == null) return;
                    // Groups are sent one at a time; a cancel request, an error, or the busy flag
                    // being cleared stops the loop.
                    for (var i = 0; i < sentencesGroup.Count; i++)
                    {
                        try
                        {
                            var sentences = sentencesGroup[i];
                            if (CheckerApi.Instance.CancellationTokenSource != null &&
                                CheckerApi.Instance.CancellationTokenSource.IsCancellationRequested)
                            {
                                Model.IsChecking = false;
                                break;
                            }

                            var response =
                                await CheckerApi.Instance.CheckTextAsync(sentences, commandNames.ToArray());
                            // The server counts from the start of the chunk; marks are placed from the
                            // start of the checked text.
                            var chunkStart = sentencesGroup.Take(i).Sum(s => s.Length);
                            foreach (var r in response?.ReturnValue?.AllCheckResults ?? [])
                            {
                                // Every position of the result (range, insert index, snippet
                                // range) is moved by the same offset; null parts are left
                                // untouched.
                                r.Pos?.IndexBegin += chunkStart; r.Pos?.IndexEnd += chunkStart; r.IndexInsert += chunkStart;
                                r.PosSnippet?.IndexBegin += chunkStart; r.PosSnippet?.IndexEnd += chunkStart;
                            }
                            if (response is not null && !response.Error.IsNoError())
                            {
                                fail = true;
                            }

                            Program.RunInUIThread(() =>
                            {
                                // After the last group the busy flag is cleared and the API's
                                // cancellation is triggered to end the run.
                                if (i == sentencesGroup.Count - 1)
                                {
                                    Model.IsChecking = false;
                                    CheckerApi.Instance.Cancel();
                                }

                                if (response is not null)
                                {
                                    try
                                    {
                                        // An error response is reported and ends the run;
                                        // otherwise the results are merged, and the first group (i
                                        // == 0) first clears the marks of the previous check.
                                        if (!response.Error.IsNoError())
                                        {
                                            Program.ShowErrorMessageInUI("详情如下：", response.Error.Message);
                                            Model.IsChecking = false;
                                            return;
                                        }

                                        AllCheckResult_ChangeTask(response.ReturnValue, i == 0);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Instance.LogException(ex);
                                        Program.ShowErrorMessageInUI("详情如下：",
                                            ex.Message + ex.InnerException?.Message +
                                            ex.InnerException?.InnerException?.Message);
                                        Model.IsChecking = false;
                                        CheckerApi.Instance.Cancel();
                                    }
                                }
                            });

                            // Checked after each group so that an error or cancel seen on the UI
                            // thread ends the loop.
                            if (!Model.IsChecking)
                                break;
                        }
                        catch (Exception ex)
                        {
                            // A failing request marks the run as failed, clears the busy flag,
                            // reports the error and stops further groups.
                            fail = true;
                            Program.RunInUIThread(() =>
                            {
                                Model.IsChecking = false;
                                CheckerApi.Instance.Cancel();
                                Logger.Instance.LogException(ex);
                                Program.ShowErrorMessageInUI("详情如下：", ex.Message + ex.InnerException?.Message);
                            });
                            break;
                        }
                    }

                    // Only a run without errors reports an empty result, so a failure does not
                    // also show "没有检查内容".
                    if (!fail)
                    {
                        if (LastCheckedResultModel == null || LastCheckedResultModel.AllCheckResults?.Count == 0)
                        {
                            Program.ShowErrorMessage("详情如下：", "没有检查内容");
                        }
                    }
                });
                text = null;
            }
            catch (Exception e)
            {
                Model.IsChecking = false;
                CheckerApi.Instance.Cancel();
                Logger.Instance.LogException(e);
                Program.ShowErrorMessage("详情如下：", e.Message + e.InnerException?.Message);
            }
        }

        /// <summary>
        ///     合并检查结果并更新标记
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AllCheckResult_ChangeTask(AllCheckResult? result, bool isReset)
        {
            // Clearing first gives a fresh result model and mark list; without a prior clear both
            // can be null and the merge below is skipped.
            if(isReset)
                ClearAllMark();
            if (result == null || LastCheckedResultModel == null || _markModels == null) return;
            if (WindowOverflow == null)
                WindowOverflow = new WindowOverflow();
            foreach (var newResult in result.AllCheckResults)
            {
                // Duplicate findings are merged by their wrong snippet and its place: a snippet
                // already seen there in this run is added only once. Results with an empty snippet
                // are always kept, since there is nothing to compare them by.
                var key = newResult.PosSnippet?.IndexBegin + ":" + newResult.WrongSnippet;
                if (string.IsNullOrEmpty(newResult.WrongSnippet) || !AllWrongSnippets.Contains(key))
                {
                    LastCheckedResultModel.AllCheckResults.Add(newResult);
                    if (!string.IsNullOrEmpty(newResult.WrongSnippet))
                        AllWrongSnippets.Add(key);
                }
            }

            // Marks are rebuilt from the whole merged result each time, not only from the new
            // results, and applied to both the checking helper and the overflow window.
            _markModels = _checkingInspectHelper?.CreateMarkModel(LastCheckedResultModel) ?? new List<MarkModel>();
            _checkingInspectHelper?.UpdateMarkModel(_markModels);
            WindowOverflow.UpdateMarkModel(_markModels);
            WindowOverflow.Show();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearAllMark()
        {
            // The old list is emptied before a new result object replaces it, so any holder of the
            // old list also sees it empty.
            LastCheckedResultModel?.AllCheckResults?.Clear();
            LastCheckedResultModel = new AllCheckResult();
            if (WindowOverflow != null)
            {
                // The overflow window drops its marks and ends up hidden.
                WindowOverflow.ClearAllMark();
                WindowOverflow.Show();
                WindowOverflow.Hide();
            }

            // Resetting the seen-snippet keys lets the next run report the same snippets again.
            AllWrongSnippets.Clear();
            _markModels?.Clear();
            _markModels = new List<MarkModel>();
        }

        /// <summary>
        ///     隐藏所有窗口
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HideAllWindow()
        {
            // The generate window is not hidden here, unlike in Close.
            WindowFloat?.Hide();
            WindowOverflow?.Hide();
            WindowPredict?.Hide();
        }

        /// <summary>
        ///     关闭窗口
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            WindowFloat?.Close();
            WindowOverflow?.Close();
            WindowPredict?.Close();
            WindowGenerate?.Close();
        }

        /// <summary>
        ///     获取当前程序路经
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string? GetCurrentAppPath()
        {
            try
            {
                // Finds the process that owns the helper's window and returns its main module
                // path; a missing handle or process id gives null.
                if (InspectHelper?.HandledHwnd is null || InspectHelper.HandledHwnd == 0)
                    return null;

                uint processId;
                User32.GetWindowThreadProcessId((HWND)InspectHelper.HandledHwnd, out processId);
                if (processId == 0)
                    return null;

                using var process = Process.GetProcessById((int)processId);
                if (process == null)
                    return null;

                var appPath = process.MainModule?.FileName;
                if (!string.IsNullOrEmpty(appPath)) return appPath;
            }
            catch (Exception)
            {
            }

            return null;
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        public DisableApp? GetCurrentDisableApp()
        {
            // Matching is case-insensitive: the first entry whose stored path occurs anywhere
            // within the current lowercased path is returned.
            var appPath = GetCurrentAppPath()?.ToLower();
            if (string.IsNullOrEmpty(appPath)) return null;
            return CheckerConfig.Instance.DisableApps.FirstOrDefault(e =>
                !string.IsNullOrEmpty(e.ExeFilePath) && appPath.Contains(e.ExeFilePath.ToLower()));
        }

        /// <summary>
        ///     请求授权信息，出错时提示
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshAuthInfo()
        {
            // The result is only inspected after the request completes; a faulted request is
            // ignored, and an error in the response is shown to the user.
            User.Instance.GetAuthInfo().ContinueWith(result =>
            {
                if (result.IsFaulted) return;
                var response = result.Result;
                if (response?.Error != null && !response.Error.IsNoError())
                    Program.ShowErrorMessage("详情如下：", response.Error.Message);
            });
        }

        /// <summary>
        ///     如未登录进行登录
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckIsLogin()
        {
            // On the first successful check for this instance an auth refresh is started, and
            // later calls skip it.
            if (User.Instance.IsLogin())
            {
                if (!_authInfoRequested)
                {
                    RefreshAuthInfo();
                    _authInfoRequested = true;
                }

                return true;
            }

            // When logged out the prompt is shown without waiting, false is returned at once, and
            // choosing OK later opens the login window on the UI thread.
            MessageBoxManager
                .GetMessageBoxStandard("详情如下：", "你需要登录后才能使用。您只需要微信扫描一个码就可以登录了。",
                    ButtonEnum.OkCancel, Icon.Error, WindowStartupLocation.CenterScreen)
                .ShowWindowAsync().ContinueWith(e =>
                {
                    if (e.Result == ButtonResult.Ok)
                        Program.RunInUIThread(() =>
                        {
                            var windowLogin = new WindowLogin();
                            windowLogin.Show();
                        });
                });

            return false;
        }

        /// <summary>
        ///     CheckAccept列表
        /// </summary>
        /// <param name="markModel"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckAccept(MarkModel markModel)
        {
            // Without a current helper nothing is accepted and false is returned.
            if (InspectHelper is null) return false;
            return InspectHelper.CheckAccept(markModel);
        }

        /// <summary>
        ///     CheckReject列表
        /// </summary>
        /// <param name="markModel"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckReject(MarkModel markModel)
        {
            if (InspectHelper is null) return false;
            // Rejecting adds the wrong snippet to the whitelist and saves it before the helper
            // handles the mark, so later checks can treat it as correct.
            DictManager.Instance.AddGoodWord(markModel?.CheckResult?.WrongSnippet);
            DictManager.Instance.SaveGoodWord();
            return InspectHelper.CheckReject(markModel);
        }
    }
}
