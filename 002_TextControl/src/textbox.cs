/*
 * A text-editing control that wraps an AvaloniaEdit editor and adds syntax colouring, code
 * folding, bookmarks, line-editing shortcuts and a popup for spell-check results. The constructor
 * must run InitializeComponent before anything else touches the editor field, and then it
 * subscribes to the editor's caret, selection, text, document and pointer events. EditorInfo is
 * state shared in both directions: the control writes caret, selection, word and character counts
 * into it, and it reacts to changes there by reloading, rewrapping, converting line endings,
 * switching syntax or resizing fonts. Files are read on a worker thread, and the new TextDocument
 * is swapped in on the UI thread. Spell-check results live in the SpellErrorManager singleton, are
 * drawn by a colorizer and are shown per element in a WindowAction popup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using AvaloniaEdit.TextMate;
using TextMateSharp.Grammars;
using AvaloniaEdit.Document;
using Avalonia.Interactivity;
using AvaloniaEdit;
using System.IO;
using AvaloniaEdit.Folding;
using System.Reactive.Linq;
using System.ComponentModel;
using Ursa.Controls;
using System.Text;
using EditorCore;
using TextControl.Properties;
using AvaloniaEdit.Indentation;
using AvaloniaEdit.Indentation.CSharp;
using System.Diagnostics;
using AvaloniaEdit.Rendering;
using CheckLib;
using System.Threading.Tasks;
using AvaloniaEdit.Editing;
using System.Threading;
using Avalonia.Threading;
using Payload.Decoding;
using TextControl.Main;
using TextControl.Util;
namespace TextControl
{
    public partial class TextBox : EditorCoreCtrl
    {
        /// <summary>
        /// Registered in the static constructor of the other half of this partial class with a
        /// OneWay default binding mode, so bindings push values into the control.
        /// </summary>
        public static readonly StyledProperty<string> TextProperty;

        /// <summary>
        /// Created by InstallTextMate in the constructor; it receives grammar and theme changes and
        /// is disposed on Unload.
        /// </summary>
        private TextMate.Installation? textMateInstallation;
        /// <summary>
        /// Built once for the theme variant that is active at construction; it maps extensions and
        /// language ids to TextMate scopes and themes.
        /// </summary>
        private RegistryOptions? _registryOptions;
        private FoldingManager? foldingManager;
        /// <summary>
        /// Holds either a BraceFoldingStrategy, an XmlFoldingStrategy or null; UpdateFolding tests
        /// the runtime type to pick the call.
        /// </summary>
        private object? foldingStrategy;
        private TextBoxModel _model;
        /// <summary>
        /// Spell-check popup, created lazily by the first ShowCheckResultWindow call and then
        /// reused; hidden on focus loss or visibility loss and closed on detach.
        /// </summary>
        public WindowAction? _windowAction;
        /// <summary>
        /// The spell-error element under or next to the caret. The popup's accept and reject
        /// handlers read this field when they fire, not the element the popup was opened for.
        /// </summary>
        private VisualLineElement? _currentErrorElement;
        private SpellingErrorColorizer? spellingColorizer;
        /// <summary>
        /// Last line ending that SetLineEnding applied; null until the first conversion, so the
        /// first request always runs.
        /// </summary>
        private LineEnding? _lineEnding;
        /// <summary>
        /// Together with _originalBackground, it records the one element currently tinted by hover,
        /// so the next pointer move can restore its brush.
        /// </summary>
        private VisualLineElement? _lastHoveredElement;
        private IBrush? _originalBackground;

        public TextBoxModel Model
        {
            get => _model;
            set => _model = value;
        }

        public string Text
        {
            get => GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool IsFileLoading
        {
            get => GetValue(IsFileLoadingProperty);
            set => SetValue(IsFileLoadingProperty, value);
        }

        /// <summary>
        /// 编辑器字体大小
        /// </summary>
        public override double GetEditorFontSize()
        {
            // Falls back to 14 only when the editor field is still null, which is the case before
            // InitializeComponent has run.
            return editor?.FontSize ?? 14;
        }

        /// <summary>
        /// 设置编辑器字体大小
        /// </summary>
        public override void SetEditorFontSize(double fontSize)
        {
            // Unlike the getter, this has no null guard and expects InitializeComponent to have
            // run already.
            editor.FontSize = fontSize;
        }

        public TextBox()
        {
            // The model is created first so that its bookmark dictionary exists before any
            // document event can reach UpdateBookmarksPosition.
            Model = new TextBoxModel();
            Model.PropertyChanged += Model_PropertyChanged;

            EditorInfo.EditorType = EditorType.Text;
            // Loads the XAML and assigns editor and scrollPreview; every editor access below
            // depends on this call having run.
            InitializeComponent();

            Unloaded += TextBox_Unloaded;

            // Two handlers share this event: this one mirrors the caret into EditorInfo, and the
            // one added further down drives the spell-check popup.
            editor.TextArea.Caret.PositionChanged += Caret_PositionChanged;
            editor.TextArea.SelectionChanged += TextArea_SelectionChanged;

            EditorInfo.PropertyChanged += EditorInfo_PropertyChanged;
            EditorInfo.SaveAsEncodingEvent += EditorInfo_SaveAsEncodingEvent;
            // The colorizer joins the line transformers so that spelling marks are applied while
            // each visual line is built; it and the manager singleton get the same config object.
            spellingColorizer = new SpellingErrorColorizer();
            editor.TextArea.TextView.LineTransformers.Add(spellingColorizer);
            SpellErrorManager.Instance.TextControlConfig = TextControlConfig;
            if (spellingColorizer != null)
                spellingColorizer.TextControlConfig = TextControlConfig;
            editor.TextArea.Caret.PositionChanged += Caret_PositionChanged_ShowCheckResult;

            editor.TextArea.TextView.PointerMoved += TextView_PointerMoved;
            // This subscribes only to the initial document; LoadFile adds the same handler to each
            // document it creates, because assigning a new document leaves this one behind.
            editor.TextArea.Document.Changed += Document_Changed;
            editor.TextArea.LostFocus += TextArea_LostFocus;
            BindKeyEvent();

            // Sets the font size before the first UpdateTextCtrlConfig call, which sets it again
            // from the same config.
            editor.FontSize = GetFontSize();
            editor.TextChanged += Editor_TextChanged;
            // The scroll preview is wired to the editor only when the config flag is exactly true;
            // null counts as off.
            if (TextControlConfig.EnableScrollPreview == true)
                scrollPreview.Initialize(editor);
            editor.Options.EnableHyperlinks = false;
            editor.Options.EnableEmailHyperlinks = false;
            editor.Options.EnableTextDragDrop = true;
            UpdateTextCtrlConfig();
            // The TextMate theme follows the application's theme variant at this moment: Light
            // maps to LightPlus, and every other variant maps to DarkPlus.
            _registryOptions = new RegistryOptions(Application.Current?.ActualThemeVariant == Avalonia.Styling.ThemeVariant.Light ? ThemeName.LightPlus : ThemeName.DarkPlus);
            // 安装 TextMate，启用语法高亮
            textMateInstallation = editor.InstallTextMate(_registryOptions);

            // Live theme tracking is attached only on Windows and only when platform settings
            // exist; on other platforms the theme chosen at construction stays.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                if(Application.Current?.PlatformSettings!=null)
                    Application.Current.ActualThemeVariantChanged += Current_ActualThemeVariantChanged;
            }

            // 订阅可见性变化
            this.GetObservable(Visual.IsVisibleProperty)
                .Subscribe(visible =>
                {
                    // Only hiding is handled; becoming visible again does not reopen the popup,
                    // which waits for the next caret move.
                    if (!visible)
                    {
                        // 控件被隐藏了（TabItem 切换）
                        _windowAction?.Hide();
                    }
                });

        }

        private void TextBox_Unloaded(object? sender, RoutedEventArgs e)
        {
            if (editor != null)
            {
                // Clears the text, then disposes the TextMate installation; the editor itself
                // stays in place.
                editor.Clear();
                textMateInstallation?.Dispose();
            }
        }

        private void Model_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Pushes the config object into the singleton and the colorizer and forces a redraw, so
        /// existing marks repaint with the new settings before the other options are reapplied.
        /// </summary>
        public override void TextControlConfigChanged()
        {
            SpellErrorManager.Instance.TextControlConfig = TextControlConfig;

            if (spellingColorizer != null)
            {
                spellingColorizer.TextControlConfig = TextControlConfig;
                editor.TextArea.TextView.Redraw();
            }
            UpdateTextCtrlConfig();
        }

        protected override void TextControlConfig_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new mark colour rebuilds the underline and redraws the marks, as a new config does.
            if (e.PropertyName == nameof(TextControlConfig.SpellErrorStrokeColor))
                TextControlConfigChanged();
            else
                UpdateTextCtrlConfig();
        }

        /// <summary>
        /// Copies every display option from TextControlConfig to the editor. A null flag counts as
        /// false, and null colours fall back to fixed translucent blues; it is safe to call
        /// repeatedly because each call overwrites rather than accumulates.
        /// </summary>
        private void UpdateTextCtrlConfig()
        {
            editor.TextArea.TextView.Margin = new Avalonia.Thickness(5, 0, 0, 0);
            // EditorInfo's wrap flag is updated too, so a status bar bound to it matches the
            // editor after a config change.
            EditorInfo.IsWordWrap = TextControlConfig.IsWordWrap ?? false;
            editor.Options.HighlightCurrentLine = TextControlConfig.HighlightCurrentLine ?? false;
            editor.Options.EnableRectangularSelection = TextControlConfig.EnableColumnSelection ?? false;
            editor.Options.EnableHyperlinks = true;
            editor.Options.EnableEmailHyperlinks = true;
            editor.WordWrap = TextControlConfig.IsWordWrap ?? false;
            editor.TextArea.SelectionBrush = new SolidColorBrush(TextControlConfig.SelectionColor ?? Color.FromArgb(250, 150, 198, 235), 1);
            editor.TextArea.TextView.CurrentLineBackground = new SolidColorBrush(TextControlConfig.CurrentLineBackgroundColor ?? Color.FromArgb(100, 150, 198, 235), 1);
            editor.TextArea.TextView.CurrentLineBorder = new Pen(new SolidColorBrush(TextControlConfig.CurrentLineBorderColor ?? Color.FromArgb(100, 150, 198, 235), 1), 1);
            editor.FontSize = GetFontSize();

            editor.ShowLineNumbers = TextControlConfig.EnableLineNumbers ?? false;

            editor.Options.ShowEndOfLine = TextControlConfig.ShowEndOfLine ?? false;
            editor.Options.ShowSpaces = TextControlConfig.ShowSpaces ?? false;
            editor.Options.ShowTabs= TextControlConfig.ShowTabs ?? false;
            editor.Options.ShowBoxForControlCharacters  = TextControlConfig.ShowBoxForControlCharacters ?? false;
        }

        /// <summary>
        /// The property name is compared against resource strings, and each branch copies one
        /// EditorInfo value into the editor. Re-reading the file with EditorInfo.TextEncoding
        /// happens only when a file name is known, and that load is started without being awaited.
        /// </summary>
        private void EditorInfo_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ResourceStringReader.ReadResourceString(142))
            {
                if (!string.IsNullOrEmpty(FullFileName))
                    LoadFileAsync(FullFileName, EditorInfo.TextEncoding);
            }
            else if (e.PropertyName == ResourceStringReader.ReadResourceString(170))
            {
                editor.WordWrap = EditorInfo.IsWordWrap;
            }
            else if (e.PropertyName == ResourceStringReader.ReadResourceString(194))
            {
                SetLineEnding(EditorInfo.LineEnding);
            }
            else if (e.PropertyName == ResourceStringReader.ReadResourceString(218))
            {
                SetSyntaxLanguage(EditorInfo.SyntaxLanguage);
            }
            else if (e.PropertyName == ResourceStringReader.ReadResourceString(250))
            {
                editor.FontSize = GetFontSize();
            }
        }

        /// <summary>
        /// Converts every line break in the text to the requested form and remembers the choice, so
        /// a repeated request for the same ending returns at once.
        /// </summary>
        private void SetLineEnding(LineEnding lineEnding)
        {
            if (_lineEnding == lineEnding)
                return;
            string lineEndingStr;
            // An unrecognised enum value takes the same string as the LF case.
            switch (lineEnding)
            {
                case LineEnding.LF:
                    lineEndingStr = ResourceStringReader.ReadResourceString(264);
                    break;
                case LineEnding.CR:
                    lineEndingStr = ResourceStringReader.ReadResourceString(272);
                    break;
                case LineEnding.CRLF:
                    lineEndingStr = ResourceStringReader.ReadResourceString(278);
                    break;
                default:
                    lineEndingStr = ResourceStringReader.ReadResourceString(264);
                    break;
            }
            string text = editor.Text;
            // The chained Replace calls first fold the other break forms into one common string
            // and then turn that string into the chosen one, so mixed endings all come out the
            // same.
            string convertedText = text.Replace(ResourceStringReader.ReadResourceString(264), ResourceStringReader.ReadResourceString(272))
                        .Replace(ResourceStringReader.ReadResourceString(278), ResourceStringReader.ReadResourceString(272))
                        .Replace(ResourceStringReader.ReadResourceString(272), lineEndingStr);//确保完全替换
            // The text is assigned back only when it differs, so an unchanged document raises no
            // TextChanged and is not marked modified.
            if (text != convertedText)
                editor.Text = convertedText;
            _lineEnding = lineEnding;
        }
        
        /// <summary>
        /// Any change marks the document modified and recounts over the full text. Tokens are split
        /// on whitespace and on ASCII and full-width punctuation. A token counts as one word, but a
        /// token with n CJK ideographs counts as n words, so "hello 你好吗" gives 2 tokens plus 3 - 1
        /// = 4 words.
        /// </summary>
        private void Editor_TextChanged(object? sender, EventArgs e)
        {
            EditorInfo.IsModified = true;

            // Empty entries are removed, so runs of separators do not add words, and text made
            // only of separators counts as zero.
            string[] strings = editor.Text.Split(new char[]
            {
                ' ','\n', '\r', '\t', ';', ',', '!', '"','\'',')','(','[',']','{','}','<','>','《','》','“','”','‘','’','【','】','，','。','？','！'
            }, StringSplitOptions.RemoveEmptyEntries);
            int wordCount = strings.Length;
            foreach (string str in strings)
            {
                int chineseCharCount = 0;
                // EnumerateRunes yields whole code points, so characters outside the basic plane,
                // such as U+20000, are tested as one value instead of two surrogates.
                foreach (var c in str.EnumerateRunes())
                {
                    int codePoint = c.Value;
                    // The code point comes from a whole character, surrogate pairs included, and it
                    // is compared against the CJK unified and compatibility ideograph ranges.
                    if ((codePoint >= 0x4E00 && codePoint <= 0x9FFF) ||
                        (codePoint >= 0x3400 && codePoint <= 0x4DBF) ||
                        (codePoint >= 0x20000 && codePoint <= 0x2A6DF) ||
                        (codePoint >= 0x2A700 && codePoint <= 0x2B73F) ||
                        (codePoint >= 0x2B740 && codePoint <= 0x2B81F) ||
                        (codePoint >= 0x2B820 && codePoint <= 0x2CEAF) ||
                        (codePoint >= 0x2CEB0 && codePoint <= 0x2EBEF) ||
                        (codePoint >= 0xF900 && codePoint <= 0xFAFF) ||
                        (codePoint >= 0x2F800 && codePoint <= 0x2FA1F))
                    {
                        chineseCharCount++;
                    }
                }

                if (chineseCharCount > 0)
                {
                    // The token itself already counted as one word, so only the extra ideographs
                    // are added; a token such as "ab中" stays one word.
                    wordCount = wordCount + chineseCharCount - 1;
                }
            }

            // TextLength counts every character in the document, line break characters included.
            EditorInfo.CharCount = editor.Document.TextLength;
            EditorInfo.WordCount = wordCount;
        }

        /// <summary>
        /// 全选文本
        /// </summary>
        public void SelectAll()
        {
            editor.SelectAll();
        }

        private void TextArea_LostFocus(object? sender, RoutedEventArgs e)
        {
            // The popup stays open while the pointer is over it, so clicking one of its buttons
            // does not hide it when the editor loses focus.
            if (_windowAction != null && !_windowAction.IsPointerOver)
                _windowAction?.Hide();
        }

        protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e)
        {
            base.OnDetachedFromLogicalTree(e);
            // Closing instead of hiding means the popup window does not outlive the control once
            // it leaves the logical tree.
            _windowAction?.Close();
        }

        /// <summary>
        /// Looks for a spell-error element at the caret and shows the popup below the caret line,
        /// or hides it when there is none. The search only covers the visual line the caret is on
        /// and stops at the first hit.
        /// </summary>
        private void Caret_PositionChanged_ShowCheckResult(object? sender, EventArgs e)
        {
            if (editor == null)
                return;

            var line = editor.TextArea.Caret.Line;
            var visualLine = editor.TextArea.TextView.GetVisualLine(line);
            // Reset before the search, so the popup's accept and reject handlers never act on an
            // element from an earlier caret position.
            _currentErrorElement = null;
            if (visualLine != null)
            {
                for (var i = 0; i < visualLine.Elements.Count; i++)
                {
                    VisualLineElement vle = visualLine.Elements[i];
                    // Both ends of the range count: an element at column 4 with length 3 matches
                    // caret columns 4 through 7, so a caret just after a wrong word still selects
                    // it.
                    if (vle.VisualColumn + vle.VisualLength >= editor.TextArea.Caret.VisualColumn &&
                        vle.VisualColumn <= editor.TextArea.Caret.VisualColumn &&
                        SpellErrorManager.Instance.ElementHasError(vle))
                    {
                        _currentErrorElement = vle;
                        break;
                    }
                    else if (_currentErrorElement == null &&
                        vle.VisualColumn + vle.VisualLength == editor.TextArea.Caret.VisualColumn &&
                        i < visualLine.Elements.Count - 1)
                    {
                        // When the caret sits on the boundary and the element to its left has no
                        // error, the element to its right is checked, so a caret just before a
                        // wrong word also selects it.
                        var vle1 = visualLine.Elements[i + 1];
                        if (SpellErrorManager.Instance.ElementHasError(vle1))
                        {
                            _currentErrorElement = vle1;
                            break;
                        }
                    }
                }
            }
            if (_currentErrorElement != null &&
                visualLine != null)
            {
                // The popup is placed from the caret's own line and column, not from where the
                // error element starts.
                var textViewPosition = new TextViewPosition(editor.TextArea.Caret.Line, editor.TextArea.Caret.Column);
                // Subtracting ScrollOffset turns document-space coordinates into TextView
                // coordinates, and LineBottom places the anchor under the line.
                var visualPosition = editor.TextArea.TextView.GetVisualPosition(textViewPosition, VisualYPosition.LineBottom) - editor.TextArea.TextView.ScrollOffset;
                var position = editor.TextArea.TextView.PointToScreen(visualPosition);
                ShowCheckResultWindow(_currentErrorElement, position);
            }
            else
                _windowAction?.Hide();
        }

        // 添加标记错误的方法
        private void MarkSpellingError(VisualLineElement? element, CheckResult? checkResult, bool accept)
        {
            // Accepting applies the check result's action to the element's text range; both accept
            // and reject then drop the error entry and repaint. Exceptions are traced and not
            // rethrown, because this runs from popup button events.
            try
            {
                if (element == null ||
                    checkResult == null)
                    return;

                if (accept == true)
                {
                    // Only plain text elements are edited; for other element types, accept just
                    // removes the error mark.
                    if (element is VisualLineText textElement)
                    {
                        // The element's absolute document offset is its line's start offset plus
                        // its offset within that line, and DocumentLength is the span that gets
                        // rewritten.
                        if (checkResult.ActionType == ActionType.Remove)
                            editor.Document.Replace(
                                textElement.ParentVisualLine.StartOffset + textElement.RelativeTextOffset,
                                textElement.DocumentLength, new StringTextSource(""));
                        else if (checkResult.ActionType == ActionType.Replace)
                        {
                            // The first word of the first suggestion is used; without one, the
                            // replacement is an empty string and the wrong text is deleted.
                            var replacement = checkResult.SuggestList?.FirstOrDefault()?.Words?.FirstOrDefault()?.Word;
                            if (replacement == null)
                                replacement = "";
                            editor.Document.Replace(
                                textElement.ParentVisualLine.StartOffset + textElement.RelativeTextOffset,
                                textElement.DocumentLength,
                                new StringTextSource(replacement));
                        }
                        else if (checkResult.ActionType == ActionType.Insert)
                        {
                            // IndexInsert is an absolute position, and IndexBegin is where Wrong
                            // starts. Their difference is the insert point inside Wrong. For
                            // example, with IndexBegin 10, IndexInsert 12 and Wrong "abcd",
                            // inserting "x" gives "abxd"; an index equal to Wrong.Length appends.
                            var index = checkResult.IndexInsert;
                            if (index != null &&
                                index >= checkResult.Pos?.IndexBegin)
                            {
                                // After this subtraction the index is relative to Wrong. The inner
                                // check then requires it to be between 0 and Wrong.Length; outside
                                // that range nothing is inserted, but the mark is still removed.
                                index = index - checkResult.Pos?.IndexBegin;
                                if (index != null &&
                                    checkResult.Wrong != null &&
                                    checkResult.Wrong.Length >= index.Value)
                                {
                                    var replacement = checkResult.SuggestList?.FirstOrDefault()?.Words?.FirstOrDefault()?.Word;
                                    if (replacement == null)
                                        replacement = "";
                                    var allText = checkResult.Wrong.Insert(index.Value, replacement);
                                    editor.Document.Replace(
                                        textElement.ParentVisualLine.StartOffset + textElement.RelativeTextOffset,
                                        textElement.DocumentLength,
                                        new StringTextSource(allText));
                                }
                            }
                        }
                    }
                }
                // Runs for reject as well as accept, and also after an accept whose action type
                // matched no branch.
                SpellErrorManager.Instance.RemoveSpellError(element);
                editor.TextArea.TextView.InvalidateVisual();
                editor.TextArea.TextView.Redraw();
            }
            catch (Exception e)
            {
                Trace.TraceError(e.ToString());
            }
        }
        /// <summary>
        /// The results replace whatever the singleton held before; the redraw makes the colorizer
        /// paint the new marks at once.
        /// </summary>
        public override void SetAllCheckResult(AllCheckResult? allCheckResult)
        {
            SpellErrorManager.Instance.SetAllCheckResult(allCheckResult);
            editor.TextArea.TextView.Redraw();// 刷新文本视图
        }
        /// <summary>
        /// 获取检测文本
        /// </summary>
        public override string? GetTextForCheck()
        {
            // Returns null before InitializeComponent has assigned the editor.
            return editor?.Text;
        }

        /// <summary>
        /// 显示检查结果窗口
        /// </summary>
        private void ShowCheckResultWindow(VisualLineElement? element, PixelPoint pixelPoint)
        {
            // The popup is created once with handlers bound to _currentErrorElement. Each call
            // updates its position and CheckResult and then shows it.
            var checkResult = SpellErrorManager.Instance.GetCheckResult(element);

            PixelPoint? popupPosition = null;
            if (_windowAction == null)
            {
                _windowAction = new WindowAction();
                _windowAction.EventAccept += (s, e) =>
                {
                    MarkSpellingError(_currentErrorElement, SpellErrorManager.Instance.GetCheckResult(_currentErrorElement), true);
                };
                _windowAction.EventReject += (s, e) =>
                {
                    MarkSpellingError(_currentErrorElement, SpellErrorManager.Instance.GetCheckResult(_currentErrorElement), false);
                };

                // The handler removes itself after its first run, so the position is reapplied
                // once, after the window first opens, and not on later openings.
                EventHandler? openedHandler = null;
                openedHandler = (sender, e) =>
                {
                    // The closure reads popupPosition from the call that created the window; that
                    // call sets it before Show, so the value is present when Opened fires.
                    if (popupPosition != null)
                    {
                        _windowAction.Position = popupPosition.Value;
                    }

                    if (openedHandler != null)
                        _windowAction.Opened -= openedHandler;
                };
                _windowAction.Opened += openedHandler;
            }

            var width = _windowAction.Width;
            // An unset width is NaN, and 200 is used so centring still works; for example, an
            // anchor X of 500 places the left edge at 400.
            if (double.IsNaN(width) || width <= 0)
            {
                width = 200;
            }
            popupPosition = new PixelPoint((int)(pixelPoint.X - width / 2), pixelPoint.Y);
            _windowAction.Position = popupPosition.Value;
            // The model gets the result for the element passed in, while the button handlers look
            // up the result again from _currentErrorElement.
            _windowAction.Model.CheckResult = checkResult;
            _windowAction.Show();
        }

        /// <summary>
        /// Tints at most one spell-error element under the pointer. The previous tint is always
        /// undone first, so moving off an error clears the highlight.
        /// </summary>
        private void TextView_PointerMoved(object? sender, PointerEventArgs e)
        {
            // 恢复上一个高亮的元素
            if (_lastHoveredElement != null)
            {
                _lastHoveredElement.BackgroundBrush = _originalBackground;
                _lastHoveredElement = null;
                _originalBackground = null;
                editor.TextArea.TextView.InvalidateVisual();
            }

            // Adding ScrollOffset converts the pointer from viewport to document coordinates,
            // which GetVisualLineFromVisualTop and GetVisualColumnFloor expect.
            var mousePosition = e.GetPosition(editor.TextArea.TextView) + editor.TextArea.TextView.ScrollOffset;
            var visualLine = editor.TextArea.TextView.GetVisualLineFromVisualTop(mousePosition.Y);
            if (visualLine != null)
            {
                int mouseColumn = visualLine.GetVisualColumnFloor(mousePosition);
                foreach (var element in visualLine.Elements)
                {
                    // The end column is exclusive here, unlike the caret search, so the column
                    // just after a word does not highlight it.
                    if (element.VisualColumn + element.VisualLength > mouseColumn &&
                        element.VisualColumn <= mouseColumn &&
                        SpellErrorManager.Instance.ElementHasError(element))
                    {
                        _lastHoveredElement = element;
                        _originalBackground = element.BackgroundBrush;
                        // The config colour is used when set; otherwise a faint red with alpha 30
                        // is used.
                        element.BackgroundBrush = new SolidColorBrush(TextControlConfig.SpellErrorBackgroundColor ?? Color.FromArgb(30, 255, 0, 0), 1);
                        editor.TextArea.TextView.InvalidateVisual();
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// 根据语言编码获取TextMate语言对象
        /// </summary>
        /// <param name="languageId">语言编码（如 "fsharp", "javascript", "csharp" 等）</param>
        /// <returns>对应的 Language 对象，如果未找到则返回 null</returns>
        public Language? GetLanguageByLanguageId(string? languageId)
        {
            // Linear search for an exact, case-sensitive id match; the first match is returned. It
            // yields null when the id is empty or the registry is not built yet.
            if (string.IsNullOrEmpty(languageId) || _registryOptions is null)
                return null;

            // 获取所有可用的语言
            var availableLanguages = _registryOptions.GetAvailableLanguages();

            // 通过 Language ID 查找匹配的语言
            foreach (var language in availableLanguages)
            {
                // Language.Id 是 TextMate 定义的语言标识符
                if (language.Id == languageId)
                {
                    return language;
                }
            }

            return null;
        }
        /// <summary>
        /// 设置语法着色语言
        /// </summary>
        public void SetSyntaxLanguage(Language? language)
        {
            // A null language clears colouring by setting an empty scope name.
            if (language == null)
            {
                if (textMateInstallation != null)
                    textMateInstallation.SetGrammar("");
                return;
            }

            // If the registry has no scope for the id, a null scope name is passed on to
            // SetGrammar.
            var scopeName = _registryOptions?.GetScopeByLanguageId(language.Id);

            if (textMateInstallation != null)
                textMateInstallation.SetGrammar(scopeName);

            // Forces a layout pass so the new grammar's colours show without waiting for the next
            // edit.
            editor.UpdateLayout();
        }

        /// <summary>
        /// 更新代码折叠
        /// </summary>
        private void UpdateFoldings(string? ext)
        {
            // Chooses indentation and folding by file extension. Errors are traced rather than
            // thrown, because this runs inside the UI dispatch of LoadFile.
            try
            {
                // A null flag counts as disabled. Teardown happens before the extension check, so
                // disabling takes effect even for files without an extension.
                if (TextControlConfig.EnableFolding != true)
                {
                    if (foldingManager != null)
                    {
                        FoldingManager.Uninstall(foldingManager);
                        editor.TextArea.IndentationStrategy = null;
                        foldingStrategy = null;
                        foldingManager = null;
                    }
                }

                // Without an extension, an existing strategy and manager are left as they were
                // when folding is still enabled.
                if (string.IsNullOrEmpty(ext))
                    return;


                if (TextControlConfig.EnableFolding == true)
                {
                    // The extensions are compared against resource strings. One picks XML folding
                    // with default indentation, four pick brace folding with C# indentation, and
                    // every other extension gets default indentation and no folding.
                    if (ext == ResourceStringReader.ReadResourceString(284))
                    {
                        editor.TextArea.IndentationStrategy = new DefaultIndentationStrategy();
                        foldingStrategy = new XmlFoldingStrategy();
                    }
                    else if (ext == ResourceStringReader.ReadResourceString(294) || ext == ResourceStringReader.ReadResourceString(302) || ext == ResourceStringReader.ReadResourceString(312) || ext == ResourceStringReader.ReadResourceString(322))
                    {
                        editor.TextArea.IndentationStrategy = new CSharpIndentationStrategy(editor.Options);
                        foldingStrategy = new BraceFoldingStrategy();
                    }
                    else
                    {
                        editor.TextArea.IndentationStrategy = new DefaultIndentationStrategy();
                        foldingStrategy = null;
                    }

                    if (foldingStrategy != null)
                    {
                        // The manager is installed once and reused when a later file keeps a
                        // foldable type; only a strategy change or disabling removes it.
                        if (foldingManager == null)
                        {
                            foldingManager = FoldingManager.Install(editor.TextArea);
                        }

                        // The foldings are computed right away so the newly loaded text shows its
                        // fold markers without needing an edit.
                        UpdateFolding();
                    }
                    else
                    {
                        if (foldingManager != null)
                        {
                            FoldingManager.Uninstall(foldingManager);
                            foldingManager = null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(e.ToString());
            }
        }

        /// <summary>
        /// Runs on a worker thread: it reads the text, builds the document off the UI thread, then
        /// swaps it in synchronously on the UI thread. The uiThread argument should be the UI
        /// thread, because the document is handed to it.
        /// </summary>
        public void LoadFile(string? fullFileName, Encoding? fileEncoding, Thread? uiThread)
        {
            var encoding = TextControlConfig.DefaultEncoding;
            // Text extraction is tried first. A null or empty result means the file is read as
            // plain text instead, so an empty plain file also takes the plain-read path.
            var text = ExtractText.GetText(fullFileName);
            if (string.IsNullOrEmpty(text))
            {
                // Encoding precedence is the caller's encoding, then detection, then the
                // configured default; extracted text keeps the configured default.
                encoding = fileEncoding ?? FileDetect.DetectFileEncoding(fullFileName) ?? TextControlConfig.DefaultEncoding;
                text = File.ReadAllText(fullFileName, encoding);
            }
            else  // 文档文件需要清空文件名
                fullFileName = "";
            var textDocument = new TextDocument(text);
            // Without this, the document would belong to the worker thread that created it, and
            // UI-thread access after the swap would be rejected.
            if (uiThread != null)
                textDocument.SetOwnerThread(uiThread);

            // Invoke blocks the worker until the swap finishes, so LoadFileAsync completes only
            // after the new document is live.
            Dispatcher.UIThread.Invoke(() =>
            {
                EditorInfo.TextEncoding = encoding;
                editor.Encoding = encoding;
                // The handler is attached before the assignment, so bookmark and folding updates
                // also follow edits made to the new document.
                textDocument.Changed += Document_Changed;
                editor.Document = textDocument;
                // Both modified flags are cleared after the document is assigned, so a freshly
                // loaded file starts out unmodified.
                editor.IsModified = false;
                EditorInfo.IsModified = false;
                IsFileLoading = false;
                if (editor.Text.Contains(ResourceStringReader.ReadResourceString(264)))
                    EditorInfo.LineEnding = LineEnding.LF;
                else if (editor.Text.Contains('\n'))
                    EditorInfo.LineEnding = LineEnding.CR;
                else if (editor.Text.Contains('\r'))
                    EditorInfo.LineEnding = LineEnding.CRLF;

                FullFileName = fullFileName;
                // Extensions are lowercased, so both the syntax lookup and the folding choice
                // ignore case; an empty file name gives an empty extension and no folding.
                var ext = Path.GetExtension(fullFileName)?.ToLower();
                EditorInfo.SyntaxLanguage = _registryOptions?.GetLanguageByExtension(ext);
                UpdateFoldings(ext);
            });
        }

        /// <summary>
        /// Must be called on the UI thread, because the current thread is captured as the owner of
        /// the new document. A null or empty name does nothing, and a missing file throws before
        /// the loading flag is raised.
        /// </summary>
        public override async Task LoadFileAsync(string? fullFileName, Encoding? fileEncoding)
        {
            if (!string.IsNullOrEmpty(fullFileName))
            {
                if (!File.Exists(fullFileName))
                    throw new FileNotFoundException(ResourceStringReader.ReadResourceString(692), fullFileName);
                // The file watcher is set up before reading starts.
                Model.InitializeFileWatcher(fullFileName);

                // IsFileLoading binds OneWayToSource by default, so setting it here pushes the
                // busy state out to the binding source.
                IsFileLoading = true;
                var uiThread = Thread.CurrentThread;
                // Load errors are caught inside the task, so the await always completes normally;
                // the failure is reported through a message box and a trace line instead.
                await Task.Run(() =>
                {
                    try
                    {
                        LoadFile(fullFileName, fileEncoding, uiThread);
                    }
                    catch (Exception e)
                    {
                        // The flag reset and the message box are posted to the UI thread without
                        // waiting, so the trace line can be written before they run.
                        Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            IsFileLoading = false;
                            MessageBox.ShowAsync(e.Message, Resource.Error, MessageBoxIcon.Error, MessageBoxButton.OK);
                        });
                        Trace.TraceError(e.ToString());
                    }
                });
            }
        }

        /// <summary>
        /// 保存文档
        /// </summary>
        public override async Task<bool> Save()
        {
            // 判断是否另存为
            if (string.IsNullOrWhiteSpace(FullFileName))
                return await SaveAs();
            else
            {
                try
                {
                    // When EditorInfo has no encoding, the text is written with the configured
                    // default; a write failure is shown to the user and the method returns false.
                    File.WriteAllText(FullFileName, editor?.Text ?? "", EditorInfo.TextEncoding ?? TextControlConfig.DefaultEncoding);
                    EditorInfo.IsModified = false;
                    return true;
                }
                catch (Exception e)
                {
                    await MessageBox.ShowAsync(e.Message ?? "", Resource.Error, MessageBoxIcon.Error, MessageBoxButton.OK);
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the text with the given encoding and records that encoding in EditorInfo only
        /// when the write succeeds. Without a file name, it asks for one first; cancelling returns
        /// false.
        /// </summary>
        public override async Task<bool> SaveAsEncoding(Encoding encoding)
        {
            // 判断是否另存为
            if (string.IsNullOrWhiteSpace(FullFileName))
            {
                var fileName = await SelectFileName();
                if (string.IsNullOrWhiteSpace(fileName))
                    return false;
                else
                    FullFileName = fileName;
            }
            if (string.IsNullOrWhiteSpace(FullFileName))
                return false;
            try
            {
                // An existing file is overwritten with no confirmation prompt.
                File.WriteAllText(FullFileName, editor?.Text ?? "", encoding);
                EditorInfo.IsModified = false;
                EditorInfo.TextEncoding = encoding;
                return true;
            }
            catch (Exception e)
            {
                await MessageBox.ShowAsync(e.Message ?? "", Resource.Error, MessageBoxIcon.Error, MessageBoxButton.OK);
            }
            return false;
        }

        /// <summary>
        /// Recomputes all folds from the current document; it runs after each document change and
        /// only for the two known strategy types.
        /// </summary>
        private void UpdateFolding()
        {
            try
            {
                if (foldingManager != null &&
                    foldingStrategy != null)
                {
                    if (foldingStrategy is BraceFoldingStrategy)
                        ((BraceFoldingStrategy)foldingStrategy).UpdateFoldings(foldingManager, editor.Document);
                    if (foldingStrategy is XmlFoldingStrategy)
                        ((XmlFoldingStrategy)foldingStrategy).UpdateFoldings(foldingManager, editor.Document);
                }
            }
            catch (Exception e)
            {
                Trace.TraceError(e.ToString());
            }
        }

        /// <summary>
        /// 快捷键
        /// </summary>
        private void BindKeyEvent()
        {
            // Handled events too: the editor's own Ctrl+I binding marks that key handled.
            editor.AddHandler(InputElement.KeyDownEvent, (s, c) =>
            {
                // Key and modifiers are compared exactly, so adding an extra modifier skips a
                // binding. Ctrl+Shift+U is tested before Ctrl+U, although the exact match already
                // keeps them apart.
                if (c.Key == Key.B && c.KeyModifiers == KeyModifiers.Control)
                {
                    ToggleBookmark();
                    c.Handled = true;
                }
                else if (c.Key == Key.F2 && c.KeyModifiers == KeyModifiers.None)
                {
                    MoveToNextBookmark();
                    c.Handled = true;
                }
                else if (c.Key == Key.F2 && c.KeyModifiers == KeyModifiers.Shift)
                {
                    MoveToPreviousBookmark();
                    c.Handled = true;
                }
                else if (c.Key == Key.OemQuestion && c.KeyModifiers == KeyModifiers.Control)
                {
                    IndentSelection();
                    c.Handled = true;
                }
                else if (c.Key == Key.U && c.KeyModifiers == (KeyModifiers.Control | KeyModifiers.Shift))
                {
                    ChangeCase(true);
                    c.Handled = true;
                }
                else if (c.Key == Key.U && c.KeyModifiers == KeyModifiers.Control)
                {
                    ChangeCase(false);
                    c.Handled = true;
                }
                else if (c.Key == Key.D && c.KeyModifiers == (KeyModifiers.Control | KeyModifiers.Shift))
                {
                    DuplicateLine();
                    c.Handled = true;
                }
                else if (c.Key == Key.K && c.KeyModifiers == (KeyModifiers.Control | KeyModifiers.Shift))
                {
                    DeleteLine();
                    c.Handled = true;
                }
                else if (c.Key == Key.Up && c.KeyModifiers == KeyModifiers.Alt)
                {
                    MoveLineUp();
                    c.Handled = true;
                }
                else if (c.Key == Key.Down && c.KeyModifiers == KeyModifiers.Alt)
                {
                    MoveLineDown();
                    c.Handled = true;
                }
                else if (c.Key == Key.I && c.KeyModifiers == KeyModifiers.Control)
                {
                    IndentSelection();
                    c.Handled = true;
                }
            }, handledEventsToo: true);
        }

        /// <summary>
        /// 文本修改
        /// </summary>
        private void Document_Changed(object? sender, DocumentChangeEventArgs e)
        {
            // Bookmarks are moved before the folds are recomputed; both run for every single
            // change.
            UpdateBookmarksPosition(e);
            UpdateFolding();
        }

        /// <summary>
        /// 有无书签
        /// </summary>
        public bool HasBookmark(int lineNumber)
        {
            // Bookmarks are keyed by one-based line number, so a line holds at most one bookmark.
            return Model.Bookmarks.ContainsKey(lineNumber);
        }

        /// <summary>
        /// 获取某行的书签
        /// </summary>
        public BookMark? GetBookmark(int lineNumber)
        {
            // Returns null when the line has no bookmark.
            if (!Model.Bookmarks.TryGetValue(lineNumber, out var value))
                return null;

            return value;
        }
        /// <summary>
        /// 创建或删除当前行的书签
        /// </summary>
        private void ToggleBookmark()
        {
            // The bookmark stores the offset of the line's first column, which is what later lets
            // UpdateBookmarksPosition follow the line through edits.
            int currentLine = editor.TextArea.Caret.Line;

            if (HasBookmark(currentLine))
            {
                Model.Bookmarks.Remove(currentLine);
            }
            else
            {
                int offset = editor.Document.GetOffset(currentLine, 1);
                Model.Bookmarks[currentLine] = new BookMark(currentLine, offset, "");
            }
            // The text view is invalidated so that any bookmark drawing repaints at once.
            editor.TextArea.TextView.InvalidateVisual();
        }

        /// <summary>
        /// 跳转至上一个书签
        /// </summary>
        private void MoveToPreviousBookmark()
        {
            if (Model.Bookmarks.Count == 0)
                return;
            int currentLine = editor.TextArea.Caret.Line;
            // If no bookmark lies above the caret, this wraps to the highest bookmarked line.
            // Otherwise it takes the nearest bookmarked line above the caret. The early return
            // keeps Max() from running on an empty set.
            int toLine = Model.Bookmarks.Keys.Where(c => c < currentLine).DefaultIfEmpty(Model.Bookmarks.Keys.Max()).Max();
            editor.TextArea.Caret.Line = toLine;
            editor.TextArea.Caret.Column = 1;
            editor.ScrollTo(toLine, 0);
        }

        /// <summary>
        /// 跳转至下一个书签
        /// </summary>
        private void MoveToNextBookmark()
        {
            if (Model.Bookmarks.Count == 0)
                return;
            int currentLine = editor.TextArea.Caret.Line;
            // If no bookmark lies below the caret, this wraps to the lowest bookmarked line.
            // Otherwise it takes the nearest bookmarked line below the caret.
            int toLine = Model.Bookmarks.Keys.Where(c => c > currentLine).DefaultIfEmpty(Model.Bookmarks.Keys.Min()).Min();
            editor.TextArea.Caret.Line = toLine;
            editor.TextArea.Caret.Column = 1;
            editor.ScrollTo(toLine, 0);
        }


        /// <summary>
        /// 更新书签位置（文本内容变化时调用）
        /// </summary>
        private void UpdateBookmarksPosition(DocumentChangeEventArgs e)
        {
            foreach (var bookmark in Model.Bookmarks.Values)
            {
                bookmark.UpdatePosition(e);
            }

            // 修正 LineNumber（行号可能因插入换行而变化）
            TextDocument? document = editor.Document;
            // The values are copied before Clear, because the dictionary cannot be rebuilt while
            // it is being enumerated.
            var bookmarkList = Model.Bookmarks.Values.ToList();
            Model.Bookmarks.Clear();
            foreach (var bookmark in bookmarkList)
            {
                int newLine = document.GetLineByOffset(bookmark.Offset).LineNumber;
                bookmark.LineNumber = newLine;
                // If two bookmarks end up on the same line, the one later in the list replaces the
                // earlier one.
                Model.Bookmarks[newLine] = bookmark;
            }
        }

        /// <summary>
        /// 缩进选中的代码
        /// </summary>
        private void IndentSelection()
        {
            // Re-indents every line the selection touches, or only the caret's line. RunUpdate
            // groups the changes into one update, so they undo together.
            Selection selection = editor.TextArea.Selection;
            int startLine, endLine;
            if (selection.IsEmpty)
            {
                startLine = endLine = editor.TextArea.Caret.Line;
            }
            else
            {
                // SurroundingSegment covers all segments of a rectangular selection as well, so
                // every touched line is included.
                startLine = editor.Document.GetLineByOffset(selection.SurroundingSegment.Offset).LineNumber;
                endLine = editor.Document.GetLineByOffset(selection.SurroundingSegment.EndOffset).LineNumber;
            }

            // 批量缩进
            using (editor.Document.RunUpdate())
            {
                for (int lineNumber = startLine; lineNumber <= endLine; lineNumber++)
                {
                    var line = editor.Document.GetLineByNumber(lineNumber);
                    editor.TextArea.IndentationStrategy.IndentLine(editor.Document, line);
                }
            }
        }

        /// <summary>
        /// 转换大小写
        /// </summary>
        private void ChangeCase(bool isUpper)
        {
            Selection selection = editor.TextArea.Selection;
            if (selection.IsEmpty) return;

            // Each segment is converted on its own, so a rectangular selection converts only its
            // columns of each line. ToUpper and ToLower follow the current culture.
            using (editor.Document.RunUpdate())
            {
                // Going from the last segment to the first keeps the offsets of earlier segments
                // valid even if a replacement changes the text length.
                foreach (var segment in selection.Segments.Reverse())
                {
                    string selectedText = editor.Document.GetText(segment);
                    string newText = isUpper ? selectedText.ToUpper() : selectedText.ToLower();
                    editor.Document.Replace(segment.StartOffset, segment.Length, newText);
                }
            }
        }

        /// <summary>
        /// 行复制
        /// </summary>
        private void DuplicateLine()
        {
            // The copy is inserted below the current line, and the caret stays on the original.
            int currentLine = editor.TextArea.Caret.Line;
            var line = editor.Document.GetLineByNumber(currentLine);

            // Line.Length excludes the line break, so only the visible text is copied.
            string lineText = editor.Document.GetText(line.Offset, line.Length);

            // 在当前行末尾插入换行和文本
            editor.Document.Insert(line.EndOffset, Environment.NewLine + lineText);
        }

        /// <summary>
        /// 行删除
        /// </summary>
        private void DeleteLine()
        {
            var currentLine = editor.TextArea.Caret.Line;
            var line = editor.Document.GetLineByNumber(currentLine);
            var startIndex = line.Offset;
            var endIndex = line.EndOffset;

            // 如果不是最后一行，删除当前行和换行符
            if (currentLine < editor.Document.LineCount)
            {
                endIndex += line.DelimiterLength;
            }
            // 如果是最后一行且不是第一行，删除当前行和前一行的换行符
            else if (currentLine > 1)
            {
                // On the last line, the preceding break is taken instead, so no empty line is left
                // behind; a single-line document is only emptied.
                startIndex -= line.PreviousLine.DelimiterLength;
            }

            // 执行删除
            editor.Document.Remove(startIndex, endIndex - startIndex);
        }


        /// <summary>
        /// 上移行
        /// </summary>
        private void MoveLineUp()
        {
            // Swaps the text of the caret line and the line above it, leaving the line breaks in
            // place, and then moves the caret up to follow the text.
            var currentLine = editor.TextArea.Caret.Line;
            if (currentLine <= 1)
                return;

            var line = editor.Document.GetLineByNumber(currentLine);
            var prevLine = editor.Document.GetLineByNumber(currentLine - 1);

            string currentText = editor.Document.GetText(line.Offset, line.Length);
            string prevText = editor.Document.GetText(prevLine.Offset, prevLine.Length);

            // 交换文本
            using (editor.Document.RunUpdate())
            {
                editor.Document.Replace(prevLine.Offset, prevLine.Length, currentText);
                // DocumentLine offsets are read from the live document, so after the first
                // replacement shifts this line, the second replacement still lands on it.
                editor.Document.Replace(line.Offset, line.Length, prevText);
            }

            // 光标上移一行
            editor.TextArea.Caret.Line--;
        }

        /// <summary>
        /// 下移行
        /// </summary>
        private void MoveLineDown()
        {
            // The mirror of MoveLineUp. The later line is replaced first, so the earlier line's
            // offset is unchanged when its own replacement runs.
            int currentLine = editor.TextArea.Caret.Line;
            if (currentLine >= editor.Document.LineCount)
                return;

            var line = editor.Document.GetLineByNumber(currentLine);
            var nextLine = editor.Document.GetLineByNumber(currentLine + 1);

            string currentText = editor.Document.GetText(line.Offset, line.Length);
            string nextText = editor.Document.GetText(nextLine.Offset, nextLine.Length);

            // 交换文本
            using (editor.Document.RunUpdate())
            {
                editor.Document.Replace(nextLine.Offset, nextLine.Length, currentText);
                editor.Document.Replace(line.Offset, line.Length, nextText);
            }

            // 光标下移一行
            editor.TextArea.Caret.Line++;
        }
        public override void CopyCommmand()
        {
            // Routing through the TextArea lets AvaloniaEdit's built-in clipboard handling act on
            // the current selection.
            ApplicationCommands.Copy.Execute(null, editor.TextArea);
        }

        public override void CutCommand()
        {
            ApplicationCommands.Cut.Execute(null, editor.TextArea);
        }

        public override void PasteCommmand()
        {
            ApplicationCommands.Paste.Execute(null, editor.TextArea);
        }

        public override void SelectAllCommmand()
        {
            // These three commands are posted to the UI thread, so they may be called from any
            // thread but run later, after the call has returned.
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                editor.SelectAll();
            });
        }

        public override void UndoCommmand()
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                editor.Undo();
            });
        }

        public override void RedoCommmand()
        {
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                editor.Redo();
            });
        }
        /// <summary>
        /// Mirrors the one-based caret line and column into EditorInfo for display.
        /// </summary>
        private void Caret_PositionChanged(object? sender, EventArgs e)
        {
            EditorInfo.CurrentLine = editor.TextArea.Caret.Line;
            EditorInfo.CurrentColumn = editor.TextArea.Caret.Column;
        }

        private void TextArea_SelectionChanged(object? sender, EventArgs e)
        {
            // Selection.Length is recounted on every selection change.
            EditorInfo.SelectedCharCount = editor.TextArea.Selection.Length;
        }

        private void EditorInfo_SaveAsEncodingEvent(object? sender, Encoding encoding)
        {
            // The save is started without being awaited, so the event returns before the file is
            // written; failures surface through the message box inside SaveAsEncoding.
            SaveAsEncoding(encoding);
        }

        /// <summary>
        /// 改变主题时改变语法主题
        /// </summary>
        private void Current_ActualThemeVariantChanged(object? sender, EventArgs e)
        {
            // Any variant other than Light gets the DarkPlus theme, which is the same choice the
            // constructor makes.
            if (Application.Current?.ActualThemeVariant == Avalonia.Styling.ThemeVariant.Light)
                textMateInstallation?.SetTheme(_registryOptions?.LoadTheme(ThemeName.LightPlus));
            else
                textMateInstallation?.SetTheme(_registryOptions?.LoadTheme(ThemeName.DarkPlus));
        }
    }
}
