/*
 * Hosts a hex editor in the editor shell and keeps the Avalonia hex view and the shared EditorInfo
 * state in step with each other. The constructor adds the highlighters and sets up the byte
 * grouping. It then subscribes to document, selection, caret-mode and EditorInfo events, so that
 * insert/overwrite mode and scale sync in both directions. Loading reads a file's bytes into a
 * dynamic document, and each later edit marks bytes red and sets the modified flag. Saving writes
 * the document back according to its concrete type, clears the marks and resets the flag.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using AvaloniaHex;
using AvaloniaHex.Async.Document;
using AvaloniaHex.Document;
using AvaloniaHex.Editing;
using AvaloniaHex.Rendering;
using EditorCore;
using Ursa.Controls;
using Writer.UI.Properties;

namespace Writer.UI
{
    public partial class HexControl : EditorCoreCtrl
    {
        /// <summary>
        /// Red ranges of bytes edited since the last document swap or successful save; offsets
        /// refer to the current document.
        /// </summary>
        private readonly RangesHighlighter changeHighlighter;
        /// <summary>
        /// Paints in half-transparent gray; it is added to the view right after the change
        /// highlighter.
        /// </summary>
        private readonly InvalidRangesHighlighter invalidHighlighter = new()
        {
            Foreground = new SolidColorBrush(Colors.Gray, 0.5)
        };

        public HexControl()
        {
            InitializeComponent();
            changeHighlighter = new RangesHighlighter
            {
                Foreground = Brushes.Red
            };
            Editor.HexView.LineTransformers.Add(changeHighlighter);
            Editor.HexView.LineTransformers.Add(invalidHighlighter);
            var cellGroupsLayer = Editor.HexView.Layers.Get<CellGroupsLayer>();
            // Bytes are grouped eight at a time, and the two backgrounds, a faint gray and none,
            // are applied to the groups in turn.
            cellGroupsLayer.BytesPerGroup = 8;
            cellGroupsLayer.Backgrounds.Add(new SolidColorBrush(Colors.Gray, 0.1));
            cellGroupsLayer.Backgrounds.Add(null);
            cellGroupsLayer.Border = new Pen(Brushes.Gray, dashStyle: DashStyle.Dash);
            EditorInfo.EditorType = EditorType.Hex;
            // Subscribe to document changes and update highlighters
            Editor.DocumentChanged += OnDocumentChanged;
            Editor.Selection.RangeChanged += OnSelectionChanged;
            // Set before the ModeChanged handler is attached, so this initial mode is not pushed
            // into EditorInfo.
            Editor.Caret.Mode = EditingMode.Insert;
            // A new, unloaded editor starts on a two-byte document.
            Editor.Document = new DynamicBinaryDocument(new byte[2]);
            Editor.Caret.ModeChanged += OnCaretOnModeChanged;
            EditorInfo.PropertyChanged += EditorInfoOnPropertyChanged;
        }

        private void EditorInfoOnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName==nameof(EditorInfo.Scale))
            {
                // GetFontSize comes from the base class and turns the shared scale into a font
                // size.
                Editor.FontSize = GetFontSize();
            }else if(e.PropertyName==nameof(EditorInfo.IsInsertMode))
            {
                // Setting the mode raises ModeChanged, which writes the same value back into
                // IsInsertMode.
                Editor.Caret.Mode = EditorInfo.IsInsertMode
                    ? EditingMode.Insert
                    : EditingMode.Overwrite;
            }
            
        }

        private void OnCaretOnModeChanged(object? sender, EventArgs e)
        {
            EditorInfo.IsInsertMode = Editor.Caret.Mode == EditingMode.Insert;
        }

        private void OnSelectionChanged(object? sender, EventArgs e)
        {
            // The selection range's text form is shown as extra position info.
            EditorInfo.MorePositionInfo = Editor.Selection.Range.ToString();
        }

        /// <summary>
        /// A null or empty name does nothing, and a missing file throws. Otherwise the whole file
        /// is read into memory.
        /// </summary>
        public override async Task LoadFileAsync(string? fullFileName, Encoding? fileEncoding = null)
        {
            if (!string.IsNullOrEmpty(fullFileName))
            {
                if (!File.Exists(fullFileName))
                {
                    throw new FileNotFoundException($"文件 {fullFileName} 未找到。", fullFileName);
                }

                byte[] bytes = await File.ReadAllBytesAsync(fullFileName);
                var document = new DynamicBinaryDocument(bytes);
                // Assigning the document runs OnDocumentChanged, which clears the red marks and
                // moves the Changed subscription to this document.
                Editor.Document = document;
                FullFileName = fullFileName;
                // Loaded files open in overwrite mode, so typing replaces bytes rather than
                // shifting later offsets.
                Editor.Caret.Mode = EditingMode.Overwrite;
                EditorInfo.IsModified = false;
            }
        }

        public override double GetEditorFontSize()
        {
            // Falls back to 14 when the editor part is not available.
            return Editor?.FontSize ?? 14;
        }

        public override void SetEditorFontSize(double fontSize)
        {
            Editor.FontSize = fontSize;
        }

        private void OnDocumentChanged(object? sender, DocumentChangedEventArgs e)
        {
            // Old marks refer to the previous document's offsets, so they are dropped.
            changeHighlighter.Ranges.Clear();
            if (e.Old is not null)
            {
                e.Old.Changed -= OnDocumentChanged;
            }

            if (e.New is not null)
            {
                e.New.Changed += OnDocumentChanged;
            }
        }

        /// <summary>
        /// Each edit marks the affected bytes as changed until the next save. An overwrite marks
        /// only the overwritten bytes. An insertion or deletion is marked from its start through the
        /// end of the valid range, because the later bytes now sit at different offsets.
        /// </summary>
        private void OnDocumentChanged(object? _, BinaryDocumentChange change)
        {
            EditorInfo.IsModified = true;
            switch (change.Type)
            {
                case BinaryDocumentChangeType.Overwrite:
                    changeHighlighter.Ranges.Add(change.AffectedRange);
                    break;
                case BinaryDocumentChangeType.Insertion:
                case BinaryDocumentChangeType.Deletion:
                    // For example, inserting 2 bytes at offset 10 of a 100-byte document moves the
                    // valid end to 102, so bytes 10 through 102 are marked.
                    changeHighlighter.Ranges.Add(change.AffectedRange.ExtendTo(
                        Editor.Document.ValidRanges.EnclosingRange.End));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override async Task<bool> Save()
        {
            if (string.IsNullOrWhiteSpace(FullFileName))
            {
                // Without a file name, saving is delegated to SaveAs and returns its result.
                return await SaveAs();
            }

            try
            {
                switch (Editor.Document)
                {
                    case MemoryBinaryDocument document:
                    {
                        // FileMode.Create truncates any existing file before the full contents are
                        // written.
                        await using var stream = new FileStream(FullFileName, FileMode.Create, FileAccess.Write);
                        await stream.WriteAsync(document.Memory);
                    }
                        break;
                    case DynamicBinaryDocument document:
                    {
                        await using var stream = new FileStream(FullFileName, FileMode.Create, FileAccess.Write);
                        await stream.WriteAsync(document.ToArray());
                    }
                        break;
                    case MemoryMappedBinaryDocument document:
                        // A memory-mapped document writes back to its own mapped file, so
                        // FullFileName is not used here.
                        document.Flush();
                        break;
                }

                changeHighlighter.Ranges.Clear();
                // Forces a redraw so the cleared red marks disappear at once.
                Editor.HexView.InvalidateVisualLines();
                EditorInfo.IsModified = false;
                return true;
            }
            catch (Exception e)
            {
                // On failure, the marks and the modified flag stay as they are, and the method
                // returns false.
                await MessageBox.ShowAsync(e.Message ?? "", Resource.Error, icon: MessageBoxIcon.Error);
            }

            return false;
        }

        public override async Task<bool> SaveAsEncoding(Encoding encoding)
        {
            await Task.CompletedTask;
            return false;
        }

        public override void UndoCommmand()
        {
        }

        public override void RedoCommmand()
        {
        }

        public override void CopyCommmand()
        {
            // Copies the editor's current selection.
            Editor?.Copy();
        }

        public override void CutCommand()
        {
        }

        public override void PasteCommmand()
        {
            Editor?.Paste();
        }

        public override void SelectAllCommmand()
        {
            Editor?.Selection.SelectAll();
        }
    }
}
