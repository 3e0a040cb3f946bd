/*
 * Builds folds for AvalonEdit from curly-brace pairs: CreateNewFoldings scans the text once,
 * keeping a stack of open-brace offsets, and UpdateFoldings hands the result to the
 * FoldingManager.
 */
using System.Collections.Generic;
using AvaloniaEdit.Document;
using AvaloniaEdit.Folding;

namespace TextControl
{
    /// <summary>
    /// 大括号折叠：each pair of { } spanning more than one line becomes a folding
    /// </summary>
    public class BraceFoldingStrategy
    {
        public void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
            var foldings = CreateNewFoldings(document, out int firstErrorOffset);
            manager.UpdateFoldings(foldings, firstErrorOffset);
        }

        /// <summary>
        /// Foldings sorted by start offset; an unmatched closing brace is skipped.
        /// </summary>
        public IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset)
        {
            // Stays -1 because no error offset is ever reported.
            firstErrorOffset = -1;
            var foldings = new List<NewFolding>();
            var openOffsets = new Stack<int>();
            int lastNewLine = 0;
            for (int i = 0; i < document.TextLength; i++)
            {
                char c = document.GetCharAt(i);
                if (c == '{')
                    openOffsets.Push(i);
                else if (c == '}' && openOffsets.Count > 0)
                {
                    int start = openOffsets.Pop();
                    // A pair folds only when a line break lies between its braces, since
                    // lastNewLine is just past the latest \n or \r. In "{\n}" the brace at 0 pops
                    // at 2 with lastNewLine 2, giving the fold 0 to 3. "{ }" on one line does not
                    // fold.
                    if (start < lastNewLine)
                        foldings.Add(new NewFolding(start, i + 1));
                }
                else if (c == '\n' || c == '\r')
                    lastNewLine = i + 1;
            }
            // Inner pairs close first and are added first, so the list is re-sorted to put outer
            // folds ahead, in the start-offset order the FoldingManager expects.
            foldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));
            return foldings;
        }
    }
}
