/*
 * Holds the per-editor state shown in the status bar, such as cursor position, counts, zoom scale,
 * language, line ending, wrap, modified flag and text encoding, as a ReactiveObject, so each
 * backed property setter raises a change notification through RaiseAndSetIfChanged, and only when
 * the value actually differs.
 */
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Text;
using TextMateSharp.Grammars;

namespace EditorCore {
    public class EditorInfo:ReactiveObject {
        /// <summary>
        /// Plain auto-property: unlike the others it raises no change notification, so bindings are
        /// not refreshed if it changes after they have read it.
        /// </summary>
        public EditorType EditorType { get; set; }
        private string _morePositionInfo = "";
        /// <summary>
        /// Free-form position text; starts empty rather than null.
        /// </summary>
        public string MorePositionInfo { get { return _morePositionInfo; } set { this.RaiseAndSetIfChanged(ref _morePositionInfo, value); } }

        private bool _isInsertMode = true;
        public bool IsInsertMode { get { return _isInsertMode; } set { this.RaiseAndSetIfChanged(ref _isInsertMode, value); } }

        /// <summary>
        /// 所在行数，1开始
        /// </summary>
        private int _currentLine = 1;
        public int CurrentLine { get { return _currentLine; } set { this.RaiseAndSetIfChanged(ref _currentLine, value); } }

        /// <summary>
        /// 所在列数，1开始
        /// </summary>
        private int _currentColumn = 1;
        public int CurrentColumn { get { return _currentColumn; } set { this.RaiseAndSetIfChanged(ref _currentColumn, value); } }

        private int _charCount;
        public int CharCount { get { return _charCount; } set { this.RaiseAndSetIfChanged(ref _charCount, value); } }

        private int _wordCount;
        public int WordCount { get { return _wordCount; } set { this.RaiseAndSetIfChanged(ref _wordCount, value); } }

        private int _selectedCharCount;
        public int SelectedCharCount { get { return _selectedCharCount; } set { this.RaiseAndSetIfChanged(ref _selectedCharCount, value); } }

        /// <summary>
        /// 缩放比例
        /// </summary>
        private double _scale = 1;
        /// <summary>
        /// Ratio of the current font size to TextControlConfig.DefaultFontSize, written by the
        /// control's Ctrl+wheel zoom; 1 means unscaled.
        /// </summary>
        public double Scale { get { return _scale; } set { this.RaiseAndSetIfChanged(ref _scale, value); } }

        /// <summary>
        /// 代码类型
        /// </summary>
        private Language _syntaxLanguage;
        public Language SyntaxLanguage { get { return _syntaxLanguage; } set { this.RaiseAndSetIfChanged(ref _syntaxLanguage, value); } }

        /// <summary>
        /// 行分隔符
        /// </summary>
        private LineEnding _lineEnding;
        public LineEnding LineEnding { get { return _lineEnding; } set { this.RaiseAndSetIfChanged(ref _lineEnding, value); } }

        private bool _isWordWrap;
        public bool IsWordWrap { get { return _isWordWrap; } set { this.RaiseAndSetIfChanged(ref _isWordWrap, value); } }

        private bool _isModified;
        /// <summary>
        /// 文件是否存在更改，改变后再修改时才记录文件修改历史方便撤销
        /// </summary>
        public bool IsModified { get { return _isModified; } set { this.RaiseAndSetIfChanged(ref _isModified, value); } }

        private Encoding _textEncoding;
        /// <summary>
        /// 文本的编码格式
        /// </summary>
        public Encoding TextEncoding { get { return _textEncoding; } set { this.RaiseAndSetIfChanged(ref _textEncoding, value); } }

        /// <summary>
        /// A public delegate field rather than an event, so any holder can replace or invoke it;
        /// JsonIgnore keeps Newtonsoft.Json, which writes public fields by default, from
        /// serializing it.
        /// </summary>
        [JsonIgnore]
        public EventHandler<Encoding> SaveAsEncodingEvent;

        public void SaveAsEncoding(Encoding encoding) {
            // Forwards the request to the subscriber with a null sender; with no subscriber the
            // call does nothing.
            SaveAsEncodingEvent?.Invoke(null, encoding);
        }
    }
}
