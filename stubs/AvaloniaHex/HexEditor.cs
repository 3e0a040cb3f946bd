// Stand-in for AvaloniaHex's HexEditor: a hex editor over an IBinaryDocument with a caret (insert or
// overwrite), selection, hex typing, delete, copy and paste (hex text), and a vertical scroll bar.
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Layout;
using AvaloniaHex.Document;
using AvaloniaHex.Editing;
using AvaloniaHex.Rendering;

namespace AvaloniaHex
{
    public class DocumentChangedEventArgs(IBinaryDocument? old, IBinaryDocument? @new) : EventArgs
    {
        public IBinaryDocument? Old { get; } = old;
        public IBinaryDocument? New { get; } = @new;
    }

    public class HexEditor : TemplatedControl
    {
        private const int Line = HexView.BytesPerLine;
        private readonly ScrollBar _scrollBar = new() { Orientation = Orientation.Vertical, SmallChange = 1 };
        private IBinaryDocument? _document;
        private ulong _anchor;

        public HexEditor()
        {
            HexView = new HexView(this);
            Caret = new Caret();
            Selection = new Selection(this);
            Focusable = true;
            BorderThickness = new Thickness(1);
            Caret.ModeChanged += (_, _) => HexView.InvalidateVisual();
            Selection.RangeChanged += (_, _) => HexView.InvalidateVisual();
            HexView.SizeChanged += (_, _) => SyncScrollBar();
            _scrollBar.ValueChanged += (_, e) =>
            {
                HexView.FirstLine = (ulong)Math.Max(0, e.NewValue);
                HexView.InvalidateVisual();
            };
            DockPanel.SetDock(_scrollBar, Dock.Right);
            // The template is built here in code, so the control draws without any style include;
            // the library's HexEditor takes its look from a theme that the application adds to its
            // styles.
            Template = new FuncControlTemplate<HexEditor>((editor, _) =>
            {
                (HexView.Parent as Panel)?.Children.Clear();
                return new Border
                {
                    [!Border.BorderBrushProperty] = editor[!BorderBrushProperty],
                    [!Border.BorderThicknessProperty] = editor[!BorderThicknessProperty],
                    [!Border.BackgroundProperty] = editor[!BackgroundProperty],
                    Child = new DockPanel { Children = { _scrollBar, HexView } },
                };
            });
        }

        public HexView HexView { get; }
        public Caret Caret { get; }
        public Selection Selection { get; }

        public event EventHandler<DocumentChangedEventArgs>? DocumentChanged;

        public IBinaryDocument? Document
        {
            get => _document;
            set
            {
                if (_document == value)
                    return;
                var old = _document;
                if (old != null)
                    old.Changed -= OnDocumentChanged;
                _document = value;
                if (value != null)
                    value.Changed += OnDocumentChanged;
                HexView.FirstLine = 0;
                MoveCaret(0, 0, false);
                SyncScrollBar();
                HexView.InvalidateVisual();
                DocumentChanged?.Invoke(this, new DocumentChangedEventArgs(old, value));
            }
        }

        /// <summary>Copies the selected bytes as hex text.</summary>
        public void Copy()
        {
            var range = Selection.Range;
            if (_document == null || range.ByteLength == 0)
                return;
            var data = new byte[range.ByteLength];
            _document.ReadBytes(range.Start, data);
            TopLevel.GetTopLevel(this)?.Clipboard?.SetTextAsync(string.Join(' ', data.Select(b => b.ToString("X2"))));
        }

        /// <summary>Pastes hex text (or any other text as UTF-8 bytes) at the caret, inserting or overwriting by the caret mode.</summary>
        public void Paste() => _ = PasteAsync();

        private async Task PasteAsync()
        {
            var text = await (TopLevel.GetTopLevel(this)?.Clipboard?.GetTextAsync() ?? Task.FromResult<string?>(null));
            var document = _document;
            if (document == null || string.IsNullOrEmpty(text))
                return;
            byte[] data;
            try
            {
                data = Convert.FromHexString(string.Concat(text.Where(c => !char.IsWhiteSpace(c))));
            }
            catch (FormatException)
            {
                data = Encoding.UTF8.GetBytes(text);
            }
            ulong offset = Caret.Offset;
            if (Caret.Mode == EditingMode.Insert && document.IsResizable)
            {
                RemoveSelection();
                offset = Caret.Offset;
                document.InsertBytes(offset, data);
            }
            else
            {
                int fits = (int)Math.Min((ulong)data.Length, document.Length - offset);
                if (fits > 0)
                    document.WriteBytes(offset, data.AsSpan(0, fits));
                if (fits < data.Length && document.IsResizable)
                    document.InsertBytes(document.Length, data.AsSpan(fits));
            }
            MoveCaret(offset + (ulong)data.Length, 0, false);
        }

        private void OnDocumentChanged(object? sender, BinaryDocumentChange change)
        {
            if (Caret.Offset > _document!.Length)
                MoveCaret(_document.Length, 0, false);
            SyncScrollBar();
            HexView.InvalidateVisual();
        }

        private void SyncScrollBar()
        {
            int visible = HexView.VisibleLines;
            _scrollBar.ViewportSize = visible;
            _scrollBar.LargeChange = visible;
            _scrollBar.Maximum = Math.Max(0, (double)HexView.LineCount - visible);
            _scrollBar.Value = Math.Min(HexView.FirstLine, _scrollBar.Maximum);
        }

        private void MoveCaret(ulong offset, int nibble, bool extend)
        {
            var length = _document?.Length ?? 0;
            if (offset >= length)
                (offset, nibble) = (length, 0);
            Caret.Offset = offset;
            Caret.Nibble = nibble;
            if (!extend)
                _anchor = offset;
            Selection.Range = new BitRange(Math.Min(_anchor, offset), Math.Max(_anchor, offset));
            ulong line = offset / Line, visible = (ulong)HexView.VisibleLines;
            if (line < HexView.FirstLine)
                _scrollBar.Value = line;
            else if (line >= HexView.FirstLine + visible)
            {
                SyncScrollBar();
                _scrollBar.Value = line - visible + 1;
            }
            HexView.InvalidateVisual();
        }

        private void RemoveSelection()
        {
            var range = Selection.Range;
            if (range.ByteLength == 0 || _document is not { IsResizable: true })
                return;
            _document.RemoveBytes(range.Start, range.ByteLength);
            MoveCaret(range.Start, 0, false);
        }

        private void TypeNibble(int value)
        {
            var document = _document!;
            if (Caret.Mode == EditingMode.Insert)
                RemoveSelection();
            ulong offset = Caret.Offset;
            int nibble = Caret.Nibble;
            Span<byte> cell = stackalloc byte[1];
            if (offset >= document.Length || (Caret.Mode == EditingMode.Insert && nibble == 0))
            {
                if (!document.IsResizable)
                    return;
                cell[0] = (byte)(value << 4);
                document.InsertBytes(offset, cell);
            }
            else
            {
                document.ReadBytes(offset, cell);
                cell[0] = nibble == 0 ? (byte)(value << 4 | cell[0] & 0x0F) : (byte)(cell[0] & 0xF0 | value);
                document.WriteBytes(offset, cell);
            }
            MoveCaret(nibble == 0 ? offset : offset + 1, nibble ^ 1, false);
        }

        private void Delete(bool backwards)
        {
            if (_document is not { IsResizable: true } document)
                return;
            ulong offset = Caret.Offset;
            if (Selection.Range.ByteLength > 0)
                RemoveSelection();
            else if (backwards && offset > 0)
            {
                document.RemoveBytes(offset - 1, 1);
                MoveCaret(offset - 1, 0, false);
            }
            else if (!backwards && offset < document.Length)
            {
                document.RemoveBytes(offset, 1);
                MoveCaret(offset, 0, false);
            }
        }

        protected override void OnTextInput(TextInputEventArgs e)
        {
            base.OnTextInput(e);
            if (_document == null || string.IsNullOrEmpty(e.Text))
                return;
            foreach (var c in e.Text)
            {
                // Only hex digits are taken and any other typed character is dropped. This stub
                // has no text column to type into, unlike the library, where the caret can also
                // sit in the ASCII column and take plain characters.
                int value = "0123456789abcdef".IndexOf(char.ToLowerInvariant(c));
                if (value >= 0)
                    TypeNibble(value);
            }
            e.Handled = true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (_document == null)
                return;
            bool shift = e.KeyModifiers.HasFlag(KeyModifiers.Shift);
            bool ctrl = e.KeyModifiers.HasFlag(KeyModifiers.Control) || e.KeyModifiers.HasFlag(KeyModifiers.Meta);
            ulong offset = Caret.Offset, page = (ulong)HexView.VisibleLines * Line, length = _document.Length;
            int nibble = Caret.Nibble;
            void Move(ulong to, int n) => MoveCaret(to, n, shift);
            switch (e.Key)
            {
                case Key.Left when shift: Move(offset == 0 ? 0 : offset - 1, 0); break;
                case Key.Left: if (nibble == 1) Move(offset, 0); else if (offset > 0) Move(offset - 1, 1); break;
                case Key.Right when shift || nibble == 1 || offset >= length: Move(offset + 1, 0); break;
                case Key.Right: Move(offset, 1); break;
                case Key.Up: Move(offset >= Line ? offset - Line : offset, nibble); break;
                case Key.Down: Move(offset + Line, nibble); break;
                case Key.PageUp: Move(offset >= page ? offset - page : offset % Line, nibble); break;
                case Key.PageDown: Move(offset + page, nibble); break;
                case Key.Home: Move(ctrl ? 0 : offset - offset % Line, 0); break;
                case Key.End: Move(ctrl ? length : offset - offset % Line + Line - 1, 0); break;
                case Key.Insert: Caret.Mode = Caret.Mode == EditingMode.Insert ? EditingMode.Overwrite : EditingMode.Insert; break;
                case Key.Delete or Key.Back: Delete(e.Key == Key.Back); break;
                case Key.A when ctrl: Selection.SelectAll(); break;
                case Key.C when ctrl: Copy(); break;
                case Key.V when ctrl: Paste(); break;
                default: return;
            }
            e.Handled = true;
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);
            Focus();
            if (_document == null || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
                return;
            var (offset, nibble) = HexView.HitTest(e.GetPosition(HexView));
            MoveCaret(offset, nibble, e.KeyModifiers.HasFlag(KeyModifiers.Shift));
            e.Pointer.Capture(this);
            e.Handled = true;
        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);
            if (_document != null && e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                var (offset, nibble) = HexView.HitTest(e.GetPosition(HexView));
                MoveCaret(offset, nibble, true);
            }
        }

        protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
        {
            base.OnPointerWheelChanged(e);
            _scrollBar.Value = Math.Clamp(_scrollBar.Value - e.Delta.Y * 3, 0, _scrollBar.Maximum);
            e.Handled = true;
        }
    }
}
