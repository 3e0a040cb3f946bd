using System;

namespace TextControl
{
    /// <summary>
    /// One decoded piece of a VirtualizedDocument's file.
    /// </summary>
    public class DocumentChunk
    {
        public string Content { get; set; }

        /// <summary>
        /// Byte offset of the chunk in the file.
        /// </summary>
        public int StartOffset { get; set; }

        public int Length { get; set; }

        public DateTime LastAccessed { get; set; }

        /// <summary>
        /// Set when Content differs from the file and must be written back.
        /// </summary>
        public bool IsDirty { get; set; }
    }
}
