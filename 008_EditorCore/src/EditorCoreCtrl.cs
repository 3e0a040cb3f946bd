/*
 * Serves as the base Avalonia control that concrete editors derive from: loading, saving, edit
 * commands, font size and check-result display are virtual members that here do nothing or return
 * a default (false, null, 14) until a subclass overrides them. The shared logic it does carry is
 * the Save As flow, which asks the user for a path and then calls the overridable Save against it,
 * and Ctrl+wheel zoom, which reads and writes the font size through the virtual getter and setter
 * and records the ratio in EditorInfo.Scale. GetFontSize later turns that scale back into a size
 * from the configuration's default size.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Input.TextInput;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using ReactiveUI;
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using TextMateSharp.Grammars;
using Timer = System.Timers.Timer;

namespace EditorCore {
    public class EditorCoreCtrl : UserControl {

        #region Fields

        /// <summary>
        /// Path that Save writes to; SaveAs swaps it before calling Save, so an override of Save
        /// sees the new name only if it reads this field or FullFileName at call time.
        /// </summary>
        protected string _fullFileName;

        /// <summary>
        /// The configuration instance whose PropertyChanged is currently hooked, kept so the setter
        /// can unhook it when a replacement arrives.
        /// </summary>
        private TextControlConfig _oldTextControlConfig;

        #endregion

        #region Properties

        /// <summary>
        /// 文件全路径
        /// </summary>
        public string FullFileName {
            get { return _fullFileName; }
            set { _fullFileName = value; }
        }

        /// <summary>
        /// 编辑器信息，需要更新至底部状态条
        /// </summary>
        public EditorInfo EditorInfo { get; set; } = new();

        /// <summary>
        /// Default configuration; its PropertyChanged is not hooked until a value goes through the
        /// TextControlConfig setter.
        /// </summary>
        private TextControlConfig _textControlConfig = new TextControlConfig();
        #endregion

        #region Methods
        public EditorCoreCtrl() {
            // Tunnel routing lets this control see the wheel event before the inner text view or
            // scroll viewer does, so a Ctrl+wheel zoom can mark it handled and keep the content
            // from scrolling as well.
            this.AddHandler(PointerWheelChangedEvent, OnWheelChanged, RoutingStrategies.Tunnel);
        }

        /// <summary>
        /// 加载文件
        /// </summary>
        /// <param name="fullFileName"></param>
        public virtual async Task LoadFileAsync(string fullFileName) {
            // Uses the encoding currently recorded in EditorInfo, which is null until something
            // assigns it; the overload receives it unchanged.
            await LoadFileAsync(fullFileName, EditorInfo.TextEncoding);
        }

        /// <summary>
        /// 加载文件
        /// </summary>
        /// <param name="fullFileName"></param>
        /// <param name="fileEncoding"></param>
        public virtual async Task LoadFileAsync(string fullFileName, Encoding fileEncoding) {
            await Task.CompletedTask;
        }

        /// <summary>
        /// 关闭编辑器
        /// </summary>
        public virtual void CloseEditor() {

        }

        /// <summary>
        /// SaveFile
        /// </summary>
        /// <returns></returns>
        public virtual async Task<bool> Save() {
            await Task.CompletedTask;
            // Reports failure by default, so SaveAs on a control that does not override Save
            // always puts the previous path back.
            return false;
        }

        /// <summary>
        /// 选择保存文件名
        /// </summary>
        /// <returns></returns>
        public async Task<string> SelectFileName() {
            var topLevel = TopLevel.GetTopLevel(this);
            // Without an attached top level there is nothing to host the picker, so no name is
            // returned.
            if (topLevel == null)
                return null;
            FilePickerSaveOptions filePickerSaveOptions = new() {
                Title = "Save File",
                SuggestedFileName = FullFileName,
                FileTypeChoices = new[] { new FilePickerFileType("All files") { Patterns = ["*"] } },
            };
            var file = await topLevel.StorageProvider.SaveFilePickerAsync(filePickerSaveOptions);
            // Null when the user cancels (file is null) or when the chosen item has no local file
            // system path.
            return file?.TryGetLocalPath();
        }

        /// <summary>
        /// 文件另存为
        /// </summary>
        /// <returns></returns>
        public virtual async Task<bool> SaveAs() {
            var newFileName = await SelectFileName();
            if (!string.IsNullOrWhiteSpace(newFileName)) {
                // The new path is stored before saving, so Save writes to it; if Save then fails,
                // the old path is put back.
                var oldFileName = _fullFileName;
                _fullFileName = newFileName;
                if (await Save())
                    return true;
                _fullFileName = oldFileName;
            }
            // Reached on cancel, a blank path or a failed save; in each of these cases
            // _fullFileName holds its earlier value.
            return false;
        }

        public virtual async Task<bool> SaveAsEncoding(Encoding encoding) {
            await Task.CompletedTask;
            return false;
        }

        /// <summary>
        /// 获取需要在CoeCheck检查的代码
        /// </summary>
        /// <returns></returns>
        public virtual string GetTextForCheck() {
            return null;
        }

        /// <summary>
        /// 编辑文件检查完毕后，要通知编辑器回显错误
        /// </summary>
        /// <param name="allCheckResult"></param>
        public virtual void SetAllCheckResult(CheckLib.AllCheckResult allCheckResult) {

        }

        #endregion

        #region Edit commands
        public virtual void UndoCommmand() {

        }

        public virtual void RedoCommmand() {

        }

        public virtual void CopyCommmand() {

        }

        public virtual void CutCommand() {

        }

        public virtual void PasteCommmand() {

        }

        public virtual void SelectAllCommmand() {

        }
        #endregion

        public TextControlConfig TextControlConfig {
            get {
                return _textControlConfig;
            }
            set {
                _textControlConfig = value;
                // Unhooks the previous instance first so changes to a discarded configuration no
                // longer reach this control; assigning the same instance again unhooks and rehooks
                // it, leaving a single subscription.
                if (_oldTextControlConfig != null) {
                    _oldTextControlConfig.PropertyChanged -= TextControlConfig_PropertyChanged;
                }
                TextControlConfig.PropertyChanged += TextControlConfig_PropertyChanged;
                _oldTextControlConfig = TextControlConfig;
                // Runs after the new handler is attached, so an override already sees the new
                // instance through TextControlConfig.
                TextControlConfigChanged();
            }
        }

        public void OnWheelChanged(object? sender, PointerWheelEventArgs e) {
            double editorFontSize = GetEditorFontSize();
            // Steps one point per notch up to 80 and five points above it: 80 goes to 81 and then,
            // being over 80, to 85; going down, 85 becomes 84 and then 80. Only Ctrl+wheel is
            // consumed; a plain wheel passes through untouched.
            if (e.KeyModifiers.HasFlag(KeyModifiers.Control)) {
                if (e.Delta.Y > 0) {
                    editorFontSize += 1;
                    if (editorFontSize > 80) {
                        editorFontSize += 4;
                    }
                }
                else {
                    editorFontSize -= 1;
                    if (editorFontSize > 80) {
                        editorFontSize -= 4;
                    }
                }
                // Clamps the new size to the range 1 to 200 before it is applied.
                if (editorFontSize <= 1) {
                    editorFontSize = 1;
                }
                if (editorFontSize > 200) {
                    editorFontSize = 200;
                }
                // Scale is the size relative to the configured default, e.g. 21 / 14 = 1.5 when
                // DefaultFontSize is 14; GetFontSize multiplies it back.
                EditorInfo.Scale = editorFontSize / TextControlConfig.DefaultFontSize;
                SetEditorFontSize(editorFontSize);
                e.Handled = true;
            }
        }

        public virtual double GetEditorFontSize() {
            // Fixed fallback for editors that do not report their own size, so zooming from the
            // base class always starts at 14.
            return 14;
        }

        public virtual void SetEditorFontSize(double fontSize) {
            
        }
        
        public virtual void TextControlConfigChanged() {
            
        }

        protected virtual void TextControlConfig_PropertyChanged(object? sender, PropertyChangedEventArgs e) {
            
        }

        /// <summary>
        /// 获取字体大小,缩放TextControlConfig.DefaultFontSize * EditorInfo.Scale
        /// </summary>
        protected double GetFontSize() {
            double fontSize = TextControlConfig.DefaultFontSize * EditorInfo.Scale;
            if (fontSize > 200) {
                fontSize = 200;
            } else if (fontSize < 2) {
                fontSize = 2;
            }

            // Clamps to 2..200 and then truncates toward zero, so a default of 14 at scale 1.25
            // gives 17.5 and returns 17; a size of 1 reached by zooming comes back as 2 here.
            return (int)fontSize;
        }
    }
}
