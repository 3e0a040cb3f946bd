using AvaloniaEdit.Document;

namespace TextControl.Util
{
    /// <summary>
    /// 书签：所在行和行首偏移，随文本修改移动
    /// </summary>
    public class BookMark
    {
        public int LineNumber { get; set; }

        public int Offset { get; set; }

        public string Description { get; }

        public BookMark(int line, int offset, string description)
        {
            LineNumber = line;
            Offset = offset;
            Description = description;
        }

        /// <summary>
        /// Moves the offset over an edit; text inserted at the offset pushes the mark along with
        /// its line, and a removal that covers it leaves it at the removal's start.
        /// </summary>
        public void UpdatePosition(DocumentChangeEventArgs e)
        {
            Offset = e.GetNewOffset(Offset, AnchorMovementType.AfterInsertion);
        }
    }
}
