/*
 * A minimap strip for an AvalonEdit TextEditor. It stays hidden until Initialize links an editor
 * and subscribes to redraw on text, document and scroll changes. Render scales every line to a bar
 * and the viewport to a frame using the shared LineHeight. Pointer presses and left-button drags
 * turn a y position back into a line number and scroll the editor there.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using AvaloniaEdit;

namespace TextControl
{
    /// <summary>
    /// 滚动预览：a narrow strip beside the editor drawing each line as a bar and the visible part
    /// as a frame; pressing or dragging on it scrolls the editor there.
    /// </summary>
    public class ScrollPreview : Control
    {
        /// <summary>
        /// Caps each line at 3 px, so a short document fills only the top of the strip.
        /// </summary>
        private const double MaxLineHeight = 3;
        private TextEditor? _editor;
        private readonly IBrush _lineBrush = new SolidColorBrush(Colors.Gray, 0.6);
        private readonly IBrush _viewBrush = new SolidColorBrush(Colors.SteelBlue, 0.25);

        public ScrollPreview()
        {
            IsVisible = false;
        }

        public void Initialize(TextEditor editor)
        {
            _editor = editor;
            IsVisible = true;
            editor.TextChanged += (s, e) => InvalidateVisual();
            editor.DocumentChanged += (s, e) => InvalidateVisual();
            editor.TextArea.TextView.ScrollOffsetChanged += (s, e) => InvalidateVisual();
        }

        /// <summary>
        /// Strip height divided among the lines, capped at MaxLineHeight. A 400 px strip gives 3 px
        /// per line for 50 lines and 0.4 px for 1000. Math.Max keeps a zero line count from
        /// dividing by zero.
        /// </summary>
        private double LineHeight => _editor == null ? 0 : Math.Min(MaxLineHeight, Bounds.Height / Math.Max(1, _editor.Document.LineCount));

        public override void Render(DrawingContext context)
        {
            context.FillRectangle(Brushes.Transparent, new Rect(Bounds.Size));
            if (_editor?.Document == null)
                return;
            double lineHeight = LineHeight;
            var document = _editor.Document;
            // Below one pixel per line, only every step-th line is drawn. A lineHeight of 0.4
            // gives (int)2.5 = 2, so every second line is drawn. The 0.001 floor avoids dividing
            // by zero on a strip of zero height.
            int step = Math.Max(1, (int)(1 / Math.Max(lineHeight, 0.001)));
            for (int n = 1; n <= document.LineCount; n += step)
            {
                var line = document.GetLineByNumber(n);
                // Bar width is the line's character count in pixels, capped at the strip width, so
                // a 30-character line draws 30 px.
                double width = Math.Min(Bounds.Width, line.Length);
                if (width > 0)
                    context.FillRectangle(_lineBrush, new Rect(0, (n - 1) * lineHeight, width, Math.Max(1, lineHeight - 1)));
            }
            var textView = _editor.TextArea.TextView;
            double docHeight = Math.Max(1, textView.DocumentHeight);
            double total = lineHeight * document.LineCount;
            // The frame's top is the scroll offset's share of DocumentHeight applied to the drawn
            // height. With offset 500, document 2000 and 300 px of lines it sits at 75 px, and a
            // 400 px view gives 0.2 × 300 = 60 px of height, never under 4.
            context.FillRectangle(_viewBrush, new Rect(0, textView.ScrollOffset.Y / docHeight * total, Bounds.Width,
                Math.Max(4, Math.Min(1, textView.Bounds.Height / docHeight) * total)));
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);
            ScrollTo(e.GetPosition(this).Y);
        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
                ScrollTo(e.GetPosition(this).Y);
        }

        private void ScrollTo(double y)
        {
            double lineHeight = LineHeight;
            // LineHeight is 0 without an editor or when the strip has no height, which would make
            // the division below meaningless.
            if (_editor == null || lineHeight <= 0)
                return;
            int line = Math.Clamp((int)(y / lineHeight) + 1, 1, _editor.Document.LineCount);
            _editor.ScrollTo(line, 1);
        }
    }
}
