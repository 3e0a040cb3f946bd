// Stand-in for AvaloniaHex's editing state: the caret's mode and the selected byte range.
using AvaloniaHex.Document;

namespace AvaloniaHex.Editing
{
    public enum EditingMode { Overwrite, Insert }

    public class Caret
    {
        private EditingMode _mode;

        /// <summary>Byte offset (0..Length) and nibble (0 high, 1 low) the caret is at.</summary>
        internal ulong Offset;
        internal int Nibble;

        public event EventHandler? ModeChanged;

        public EditingMode Mode
        {
            get => _mode;
            set
            {
                if (_mode == value)
                    return;
                _mode = value;
                ModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class Selection
    {
        private readonly HexEditor _editor;
        private BitRange _range;

        internal Selection(HexEditor editor) => _editor = editor;

        public event EventHandler? RangeChanged;

        /// <summary>The selected bytes; empty at the caret when nothing is selected.</summary>
        public BitRange Range
        {
            get => _range;
            internal set
            {
                if (_range == value)
                    return;
                _range = value;
                RangeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SelectAll() => Range = new BitRange(0, _editor.Document?.Length ?? 0);
    }
}
