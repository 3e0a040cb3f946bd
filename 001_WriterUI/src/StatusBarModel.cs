/*
 * Keeps the status bar's display strings in step with one editor's state. AttachEditorInfo makes
 * an EditorInfo current, runs UpdateEditorInfo once, and then runs it again whenever that editor
 * raises PropertyChanged. UpdateEditorInfo turns position, counts, zoom, input mode, language,
 * line ending and encoding into strings, and clears the text-only fields for editors that are not
 * plain text. The Scale and IsWordWrap setters also write the new value back to the current
 * editor, so a change made from the status bar reaches the editor.
 */
using System.Linq;
using System.Text;
using TextMateSharp.Grammars;
using ReactiveUI;
using EditorCore;

namespace Writer.UI;

public class StatusBarModel : ReactiveObject
{
    // Line/Column
    private bool _showLineColumnInfo = true;
    public bool ShowLineColumnInfo
    {
        get => _showLineColumnInfo;
        set => this.RaiseAndSetIfChanged(ref _showLineColumnInfo, value);
    }

    private string _morePositionInfo = "";
    public string MorePositionInfo
    {
        get => _morePositionInfo;
        set => this.RaiseAndSetIfChanged(ref _morePositionInfo, value);
    }

    private string _lineColumnInfo = "";
    public string LineColumnInfo
    {
        get => _lineColumnInfo;
        set => this.RaiseAndSetIfChanged(ref _lineColumnInfo, value);
    }
    
    private string _selectionInfo = "";
    public string SelectionInfo
    {
        get => _selectionInfo;
        set => this.RaiseAndSetIfChanged(ref _selectionInfo, value);
    }
    
    private string _charCount = "";
    public string CharCount
    {
        get => _charCount;
        set => this.RaiseAndSetIfChanged(ref _charCount, value);
    }
    
    private string _wordCount = "";
    public string WordCount
    {
        get => _wordCount;
        set => this.RaiseAndSetIfChanged(ref _wordCount, value);
    }

    private string _zoomLevel = "";
    public string ZoomLevel
    {
        get => _zoomLevel;
        set => this.RaiseAndSetIfChanged(ref _zoomLevel, value);
    }

    /// <summary>
    /// Besides raising the change, the setter copies the value to the current editor even when it
    /// did not change.
    /// </summary>
    private double _scale = 1d;
    public double Scale
    {
        get => _scale;
        set
        {
            this.RaiseAndSetIfChanged(ref _scale, value);
            if (CurrentEditorInfo != null)
            {
                CurrentEditorInfo.Scale = value;
            }
        }
    }

    // Other
    private string _syntaxLanguage = "";
    public string SyntaxLanguage
    {
        get => _syntaxLanguage;
        set => this.RaiseAndSetIfChanged(ref _syntaxLanguage, value);
    }
    
    private string _lineEnding = "";
    public string LineEnding
    {
        get => _lineEnding;
        set => this.RaiseAndSetIfChanged(ref _lineEnding, value);
    }
    
    private string _encodingName = "";
    public string EncodingName
    {
        get => _encodingName;
        set => this.RaiseAndSetIfChanged(ref _encodingName, value);
    }

    private string _isInsertMode = "";
    public string IsInsertMode
    {
        get => _isInsertMode;
        set => this.RaiseAndSetIfChanged(ref _isInsertMode, value);
    }

    // Data
    private EditorInfo? _currentEditorInfo;
    /// <summary>
    /// The setter raises no change notification and does not move the PropertyChanged subscription,
    /// so AttachEditorInfo is the path that keeps both consistent.
    /// </summary>
    public EditorInfo? CurrentEditorInfo
    {
        get => _currentEditorInfo;
        set => _currentEditorInfo = value;
    }
    
    /// <summary>
    /// Null means word wrap does not apply, which is the state set for non-plain-text editors; the
    /// setter writes null back to the editor as false.
    /// </summary>
    private bool? _isWordWrap = true;
    public bool? IsWordWrap
    {
        get => _isWordWrap;
        set
        {
            this.RaiseAndSetIfChanged(ref _isWordWrap, value);
            if (CurrentEditorInfo != null)
            {
                CurrentEditorInfo.IsWordWrap = value??false;
            }
        }
    }

    public void UpdateEditorInfo(EditorInfo editorInfo)
    {
        // For the hex editor the four position strings below are not refreshed and keep their last
        // values, hidden through this flag.
        ShowLineColumnInfo = editorInfo.EditorType != EditorType.HexEditor;
        if (ShowLineColumnInfo)
        {
            LineColumnInfo = $"{Properties.Resource.Ln} {editorInfo.CurrentLine}, {Properties.Resource.Col} {editorInfo.CurrentColumn}";
            SelectionInfo = $"{editorInfo.SelectedCharCount}";
            // The brackets are split across CharCount and WordCount, so together they read as "[
            // 120 25 ]" for 120 characters and 25 words.
            CharCount = $"[ {editorInfo.CharCount} ";
            WordCount = $"{editorInfo.WordCount} ]";
        }
        MorePositionInfo = editorInfo.MorePositionInfo;
        // The percentage is rounded, so a scale of 1.256 shows as 126%.
        ZoomLevel = $"{(int)Math.Round(editorInfo.Scale * 100)}%";
        Scale = editorInfo.Scale;
        
        // Only the hex editor shows the Insert label; a text editor in insert mode shows nothing,
        // and overwrite mode shows Modify for every editor type.
        if (editorInfo.IsInsertMode)
        {
            if (editorInfo.EditorType == EditorType.HexEditor)
            {
                IsInsertMode = Properties.Resource.Insert;
            }
            else
            {
                IsInsertMode = "";
            }
        }
        else
        {
            IsInsertMode = Properties.Resource.Modify;
        }

        switch (editorInfo.EditorType)
        {
            case EditorType.PlainText:
                // Shows the grammar's first alias, and falls back to the plain-text label when
                // there is no language or it has no aliases.
                SyntaxLanguage = editorInfo.SyntaxLanguage?.Aliases.FirstOrDefault() ?? Properties.Resource.PlainText;
                break;
            case EditorType.RichText:
                SyntaxLanguage = Properties.Resource.RichText;
                break;
            case EditorType.HexEditor:
                SyntaxLanguage = Properties.Resource.HexView;
                break;
            default:
                SyntaxLanguage = "";
                break;
        }

        if (editorInfo.EditorType == EditorType.PlainText)
        {
            // Any line ending other than Windows or Unix is shown as CR.
            LineEnding = editorInfo.LineEnding == EditorCore.LineEnding.Windows ? "CRLF" :
                editorInfo.LineEnding == EditorCore.LineEnding.Unix ? "LF" : "CR";
            EncodingName = editorInfo.TextEncoding?.EncodingName ?? "";
            // For UTF-8 the generic name is replaced; a non-empty preamble means the encoding
            // writes a byte order mark.
            if (editorInfo.TextEncoding is UTF8Encoding { } utf8Encoding)
            {
                if (utf8Encoding.GetPreamble().Length > 0)
                {
                    EncodingName = "UTF-8 with BOM";
                }
                else
                {
                    EncodingName = "UTF-8 without BOM";
                }
            }

            // Covers a null encoding or a blank name by showing the configured default encoding
            // instead.
            if (string.IsNullOrWhiteSpace(EncodingName))
            {
                EncodingName = WriterConfig.Instance.TextControlConfig.DefaultEncoding.EncodingName;
            }
            IsWordWrap = editorInfo.IsWordWrap;
        }
        else
        {
            // Line ending, encoding and word wrap only apply to plain text, so they are cleared
            // for other editor types.
            LineEnding = "";
            EncodingName = "";
            IsWordWrap = null;
        }
    }
    
    /// <summary>
    /// Unsubscribing first ensures that only the current editor's changes drive updates.
    /// Reattaching the same instance leaves it with a single handler.
    /// </summary>
    public  void AttachEditorInfo(EditorInfo editorInfo)
    {
        if (CurrentEditorInfo != null)
        {
            CurrentEditorInfo.PropertyChanged -= OnEditorInfoChanged;
        }
        CurrentEditorInfo = editorInfo;
        UpdateEditorInfo(editorInfo);
        // Any property change on the current editor re-runs the full update; the previous
        // editor's handler is removed above.
        editorInfo.PropertyChanged += OnEditorInfoChanged;
    }

    /// <summary>
    /// The handler relies on the sender being the attached EditorInfo and reads all of its state
    /// again on every change.
    /// </summary>
    private void OnEditorInfoChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) => UpdateEditorInfo((EditorInfo)sender!);
}
