// Stand-in for AvaloniaEdit.TextMate: colours an AvaloniaEdit TextEditor's lines with a TextMate grammar
// and theme from TextMateSharp. Line start states are cached and dropped from the first changed line on.
using Avalonia.Media;
using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;
using TextMateSharp.Grammars;
using TextMateSharp.Internal.Grammars;
using TextMateSharp.Registry;
using TextMateSharp.Themes;
using FontStyle = TextMateSharp.Themes.FontStyle;

namespace AvaloniaEdit.TextMate
{
    public static class TextMate
    {
        public static Installation InstallTextMate(this TextEditor editor, IRegistryOptions registryOptions) =>
            new(editor, registryOptions);

        public class Installation : DocumentColorizingTransformer, IDisposable
        {
            private static readonly TimeSpan LineTimeLimit = TimeSpan.FromSeconds(1);
            private readonly TextEditor _editor;
            private readonly Registry _registry;
            private readonly Dictionary<int, IBrush> _brushes = new();
            // _starts[i] is the grammar state at the start of line i + 1.
            private readonly List<IStateStack?> _starts = new();
            private IGrammar? _grammar;
            private Theme _theme;
            private TextDocument? _document;

            internal Installation(TextEditor editor, IRegistryOptions registryOptions)
            {
                _editor = editor;
                _registry = new Registry(registryOptions);
                _registry.SetTheme(registryOptions.GetDefaultTheme());
                _theme = _registry.GetTheme();
                editor.DocumentChanged += OnEditorDocumentChanged;
                Attach(editor.Document);
                editor.TextArea.TextView.LineTransformers.Add(this);
            }

            public void SetGrammar(string? scopeName)
            {
                _grammar = string.IsNullOrEmpty(scopeName) ? null : _registry.LoadGrammar(scopeName);
                Reset();
            }

            public void SetTheme(IRawTheme theme)
            {
                _registry.SetTheme(theme);
                _theme = _registry.GetTheme();
                _brushes.Clear();
                Reset();
            }

            public void Dispose()
            {
                _editor.DocumentChanged -= OnEditorDocumentChanged;
                Attach(null);
                _editor.TextArea.TextView.LineTransformers.Remove(this);
                _editor.TextArea.TextView.Redraw();
            }

            private void OnEditorDocumentChanged(object? sender, DocumentChangedEventArgs e)
            {
                Attach(_editor.Document);
                Reset();
            }

            private void Attach(TextDocument? document)
            {
                if (_document != null)
                    _document.Changed -= OnDocumentChanged;
                _document = document;
                if (_document != null)
                    _document.Changed += OnDocumentChanged;
                _starts.Clear();
            }

            private void OnDocumentChanged(object? sender, DocumentChangeEventArgs e)
            {
                var line = _document!.GetLineByOffset(Math.Min(e.Offset, _document.TextLength)).LineNumber;
                if (_starts.Count > line)
                    _starts.RemoveRange(line, _starts.Count - line);
                _editor.TextArea.TextView.Redraw();
            }

            private void Reset()
            {
                _starts.Clear();
                _editor.TextArea.TextView.Redraw();
            }

            /// <summary>
            /// Lines are tokenized here, synchronously while each one is drawn, and their start
            /// states are cached in _starts. AvaloniaEdit.TextMate instead tokenizes through a
            /// TextMateSharp model on a background thread and colours from the tokens that model
            /// has stored.
            /// </summary>
            protected override void ColorizeLine(DocumentLine line)
            {
                if (_grammar == null || _document == null)
                    return;
                if (_starts.Count == 0)
                    _starts.Add(null);
                while (_starts.Count < line.LineNumber)
                {
                    var previous = _document.GetLineByNumber(_starts.Count);
                    _starts.Add(_grammar.TokenizeLine2(_document.GetText(previous), _starts[^1], LineTimeLimit).RuleStack);
                }
                var text = _document.GetText(line);
                var result = _grammar.TokenizeLine2(text, _starts[line.LineNumber - 1], LineTimeLimit);
                if (_starts.Count == line.LineNumber)
                    _starts.Add(result.RuleStack);

                var tokens = result.Tokens;
                for (int i = 0; i < tokens.Length; i += 2)
                {
                    int start = Math.Min(tokens[i], text.Length);
                    int end = i + 2 < tokens.Length ? Math.Min(tokens[i + 2], text.Length) : text.Length;
                    if (end <= start)
                        continue;
                    int meta = tokens[i + 1];
                    var brush = GetBrush(EncodedTokenAttributes.GetForeground(meta));
                    var fontStyle = EncodedTokenAttributes.GetFontStyle(meta);
                    if (brush == null && fontStyle <= FontStyle.None)
                        continue;
                    ChangeLinePart(line.Offset + start, line.Offset + end, element =>
                    {
                        if (brush != null)
                            element.TextRunProperties.SetForegroundBrush(brush);
                        if (fontStyle <= FontStyle.None)
                            return;
                        var face = element.TextRunProperties.Typeface;
                        element.TextRunProperties.SetTypeface(new Typeface(face.FontFamily,
                            fontStyle.HasFlag(FontStyle.Italic) ? Avalonia.Media.FontStyle.Italic : face.Style,
                            fontStyle.HasFlag(FontStyle.Bold) ? FontWeight.Bold : face.Weight));
                        if (fontStyle.HasFlag(FontStyle.Underline))
                            element.TextRunProperties.SetTextDecorations(TextDecorations.Underline);
                    });
                }
            }

            // Colour id 1 is the theme's default foreground: such text keeps the editor's own foreground.
            private IBrush? GetBrush(int colorId)
            {
                if (colorId <= 1)
                    return null;
                if (!_brushes.TryGetValue(colorId, out var brush))
                {
                    var hex = _theme.GetColor(colorId);
                    // TextMate writes #RRGGBBAA; Avalonia reads #AARRGGBB.
                    if (hex != null && hex.Length == 9)
                        hex = "#" + hex.Substring(7, 2) + hex.Substring(1, 6);
                    brush = hex != null && Color.TryParse(hex, out var color) ? new SolidColorBrush(color) : null;
                    _brushes[colorId] = brush!;
                }
                return brush;
            }
        }
    }
}
