/*
 * Read-only viewer for document files. It extracts the text on a worker thread, shows it in a
 * wrapping AvalonEdit editor, and answers the base control's text, font size and clipboard calls
 * from that editor.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using AvaloniaEdit;
using EditorCore;
using TextControl.Main;

namespace RichTextControl
{
    /// <summary>
    /// 富文本查看：shows the text of a document file (through ExtractText), or of any other file
    /// read as text, in a read-only editor.
    /// </summary>
    public class RichTextBox : EditorCoreCtrl
    {
        private readonly TextEditor editor = new() { IsReadOnly = true, WordWrap = true };

        public RichTextBox()
        {
            EditorInfo.EditorType = EditorType.Rich;
            Content = editor;
        }

        public override async Task LoadFileAsync(string fullFileName, Encoding fileEncoding)
        {
            if (string.IsNullOrEmpty(fullFileName))
                return;
            // The extraction and the file read run on a worker thread. An exception thrown there,
            // such as from a damaged package, is raised again at the await.
            var text = await Task.Run(() =>
            {
                var extracted = ExtractText.GetText(fullFileName);
                // An empty extraction falls back to reading the file as text, using the given
                // encoding, else a detected one, else the configured default.
                return string.IsNullOrEmpty(extracted)
                    ? File.ReadAllText(fullFileName, fileEncoding ?? FileDetect.DetectFileEncoding(fullFileName) ?? TextControlConfig.DefaultEncoding)
                    : extracted;
            });
            editor.Text = text;
            FullFileName = fullFileName;
            EditorInfo.CharCount = text.Length;
            // The text was just loaded, so it counts as unmodified.
            EditorInfo.IsModified = false;
        }

        public override string GetTextForCheck() => editor.Text;

        public override double GetEditorFontSize() => editor.FontSize;

        public override void SetEditorFontSize(double fontSize) => editor.FontSize = fontSize;

        public override void TextControlConfigChanged() => editor.FontSize = GetFontSize();

        public override void CopyCommmand() => editor.Copy();

        public override void SelectAllCommmand() => editor.SelectAll();
    }
}
