// Stand-in for AvaloniaHex's rendering: HexView draws the visible lines (offset, hex cells, text cells),
// the cell group layer, the selection, the caret and the byte highlighters.
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using AvaloniaHex.Document;
using AvaloniaHex.Editing;

namespace AvaloniaHex.Rendering
{
    /// <summary>Colours the cells of the bytes it picks.</summary>
    public abstract class ByteHighlighter
    {
        public IBrush? Foreground { get; set; }

        protected internal abstract bool IsHighlighted(IBinaryDocument document, ulong offset);
    }

    public class RangesHighlighter : ByteHighlighter
    {
        public List<BitRange> Ranges { get; } = new();

        protected internal override bool IsHighlighted(IBinaryDocument document, ulong offset) =>
            Ranges.Any(r => r.Contains(offset));
    }

    /// <summary>Picks the cells outside the document's valid range (shown as "??").</summary>
    public class InvalidRangesHighlighter : ByteHighlighter
    {
        protected internal override bool IsHighlighted(IBinaryDocument document, ulong offset) =>
            !document.ValidRanges.EnclosingRange.Contains(offset);
    }

    public abstract class Layer
    {
        internal abstract void Render(DrawingContext context, HexView view);
    }

    public class LayerCollection : Collection<Layer>
    {
        public T Get<T>() where T : Layer => this.OfType<T>().First();
    }

    /// <summary>Backgrounds (taken in turn) and a border around each group of cells in a line.</summary>
    public class CellGroupsLayer : Layer
    {
        public int BytesPerGroup { get; set; } = 8;
        public List<IBrush?> Backgrounds { get; } = new();
        public IPen? Border { get; set; }

        internal override void Render(DrawingContext context, HexView view)
        {
            for (int g = 0; g * BytesPerGroup < HexView.BytesPerLine; g++)
            {
                var background = Backgrounds.Count > 0 ? Backgrounds[g % Backgrounds.Count] : null;
                if (background == null && Border == null)
                    continue;
                int cells = Math.Min(BytesPerGroup, HexView.BytesPerLine - g * BytesPerGroup);
                double w = view.CharWidth, h = view.Bounds.Height;
                context.DrawRectangle(background, Border, new Rect(view.HexX + (g * BytesPerGroup * 3 - 0.5) * w, 0, cells * 3 * w, h));
                context.DrawRectangle(background, Border, new Rect(view.TextX + g * BytesPerGroup * w, 0, cells * w, h));
            }
        }
    }

    public class HexView : Control
    {
        /// <summary>
        /// Bytes per line is fixed at 16 in this stub, and the layout, hit testing, caret movement
        /// and scrolling here all rely on it. AvaloniaHex's HexView lets BytesPerLine be set.
        /// </summary>
        internal const int BytesPerLine = 16;
        private static readonly Typeface Mono = new("Cascadia Mono, Consolas, Menlo, DejaVu Sans Mono, Liberation Mono, Courier New, monospace");
        private static readonly IBrush SelectionBrush = new SolidColorBrush(Colors.DodgerBlue, 0.3);
        private readonly HexEditor _editor;

        internal ulong FirstLine;
        internal double CharWidth = 8, LineHeight = 16;

        static HexView()
        {
            AffectsMeasure<HexView>(TextElement.FontSizeProperty);
            AffectsRender<HexView>(TextElement.ForegroundProperty);
            ClipToBoundsProperty.OverrideDefaultValue<HexView>(true);
        }

        internal HexView(HexEditor editor) => _editor = editor;

        public ObservableCollection<ByteHighlighter> LineTransformers { get; } = new();

        public LayerCollection Layers { get; } = new() { new CellGroupsLayer() };

        internal double HexX => 10 * CharWidth;
        internal double TextX => HexX + (BytesPerLine * 3 + 1) * CharWidth;
        internal int VisibleLines => Math.Max(1, (int)(Bounds.Height / LineHeight));
        // One line more than the bytes need when the length is a whole number of lines: the end caret sits there.
        internal ulong LineCount => (_editor.Document?.Length ?? 0) / BytesPerLine + 1;

        public void InvalidateVisualLines() => InvalidateVisual();

        private FormattedText Text(string text, IBrush brush) =>
            new(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, Mono, GetValue(TextElement.FontSizeProperty), brush);

        protected override Size MeasureOverride(Size availableSize)
        {
            var sample = Text("0", Brushes.Black);
            CharWidth = sample.WidthIncludingTrailingWhitespace;
            LineHeight = sample.Height;
            return new Size(TextX + (BytesPerLine + 1) * CharWidth, LineHeight);
        }

        /// <summary>The byte offset and nibble under a point, clamped to the document.</summary>
        internal (ulong Offset, int Nibble) HitTest(Point point)
        {
            ulong line = FirstLine + (ulong)Math.Max(0, point.Y / LineHeight);
            int column, nibble = 0;
            if (point.X >= TextX - CharWidth / 2)
                column = (int)((point.X - TextX) / CharWidth);
            else
            {
                var x = Math.Max(0, point.X - HexX);
                column = (int)(x / (3 * CharWidth));
                nibble = x - column * 3 * CharWidth >= CharWidth ? 1 : 0;
            }
            var offset = line * BytesPerLine + (ulong)Math.Clamp(column, 0, BytesPerLine - 1);
            var length = _editor.Document?.Length ?? 0;
            return offset >= length ? (length, 0) : (offset, nibble);
        }

        public override void Render(DrawingContext context)
        {
            context.FillRectangle(Brushes.Transparent, new Rect(Bounds.Size));
            var document = _editor.Document;
            if (document == null)
                return;
            foreach (var layer in Layers)
                layer.Render(context, this);

            var foreground = GetValue(TextElement.ForegroundProperty) ?? Brushes.Black;
            var selection = _editor.Selection.Range;
            var buffer = new byte[BytesPerLine];
            var lines = Math.Min((ulong)VisibleLines + 1, LineCount - Math.Min(FirstLine, LineCount));
            for (ulong i = 0; i < lines; i++)
            {
                ulong start = (FirstLine + i) * BytesPerLine;
                int count = (int)Math.Min(BytesPerLine, document.Length - Math.Min(start, document.Length));
                document.ReadBytes(start, buffer.AsSpan(0, count));
                double y = i * LineHeight;
                var hex = new StringBuilder();
                var text = new StringBuilder();
                var highlights = new IBrush?[BytesPerLine];
                for (int j = 0; j < BytesPerLine; j++)
                {
                    ulong offset = start + (ulong)j;
                    foreach (var highlighter in LineTransformers)
                        if (highlighter.IsHighlighted(document, offset))
                            highlights[j] = highlighter.Foreground;
                    bool shown = j < count || highlights[j] != null;
                    hex.Append(j < count ? buffer[j].ToString("X2") : shown ? "??" : "  ").Append(' ');
                    text.Append(j < count ? (buffer[j] is >= 0x20 and < 0x7F ? (char)buffer[j] : '.') : shown ? '?' : ' ');
                    if (selection.Contains(offset) && j < count)
                    {
                        context.FillRectangle(SelectionBrush, new Rect(HexX + j * 3 * CharWidth, y, (selection.Contains(offset + 1) && j < BytesPerLine - 1 ? 3 : 2) * CharWidth, LineHeight));
                        context.FillRectangle(SelectionBrush, new Rect(TextX + j * CharWidth, y, CharWidth, LineHeight));
                    }
                }
                var hexText = Text(hex.ToString(), foreground);
                var textText = Text(text.ToString(), foreground);
                for (int j = 0; j < BytesPerLine; j++)
                {
                    if (highlights[j] is { } brush)
                    {
                        hexText.SetForegroundBrush(brush, j * 3, 2);
                        textText.SetForegroundBrush(brush, j, 1);
                    }
                }
                context.DrawText(Text(start.ToString("X8"), Brushes.Gray), new Point(0, y));
                context.DrawText(hexText, new Point(HexX, y));
                context.DrawText(textText, new Point(TextX, y));
            }

            var caret = _editor.Caret;
            ulong caretLine = caret.Offset / BytesPerLine;
            if (caretLine >= FirstLine && caretLine - FirstLine < lines)
            {
                int column = (int)(caret.Offset % BytesPerLine);
                double y = (caretLine - FirstLine) * LineHeight;
                double x = HexX + (column * 3 + caret.Nibble) * CharWidth;
                var pen = new Pen(foreground);
                if (caret.Mode == EditingMode.Insert)
                    context.FillRectangle(foreground, new Rect(x, y, 1.5, LineHeight));
                else
                    context.DrawRectangle(null, pen, new Rect(x, y, CharWidth, LineHeight));
                context.DrawRectangle(null, pen, new Rect(TextX + column * CharWidth, y, CharWidth, LineHeight));
            }
        }
    }
}
