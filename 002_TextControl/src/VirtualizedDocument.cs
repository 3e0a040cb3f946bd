/*
 * Exposes a file on disk as an AvaloniaEdit document whose text lives in a cache of fixed-size
 * chunks keyed by chunk index. The constructor reads and decodes the whole file once and hands the
 * text to the Text setter, which splits it into chunks. Later reads go through GetChunk, which
 * either returns a cached chunk or has LoadChunk read it again from disk. Once the cache holds
 * more than ten chunks, LoadChunk evicts the least recently used one. Chunk boundaries are counted
 * in bytes of the encoded file, while GetText, GetCharAt and IndexOf work with character positions
 * in the decoded content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using AvaloniaEdit.Document;

namespace TextControl
{
    public class VirtualizedDocument : IDocument
    {
        /// <summary>
        /// Each chunk covers this many bytes of the file (1024 × 1024), so chunk i starts at byte i
        /// × CHUNK_SIZE.
        /// </summary>
        private const int CHUNK_SIZE = 1048576;

        /// <summary>
        /// Used again on every cache miss and by SaveChunk, so the file must stay at this path
        /// while the document is in use.
        /// </summary>
        private readonly string filePath;

        /// <summary>
        /// Loaded chunks, keyed by chunk index (byte offset / CHUNK_SIZE).
        /// </summary>
        private readonly Dictionary<int, DocumentChunk> chunks;

        /// <summary>
        /// Byte length of the file as read at construction. It bounds the chunk indexes that Text
        /// walks and that LoadChunk accepts.
        /// </summary>
        private readonly long fileSize;

        /// <summary>
        /// The same encoding decodes chunks read from disk, splits text in the Text setter and
        /// re-encodes chunks in SaveChunk.
        /// </summary>
        private readonly Encoding encoding;

        public event EventHandler<TextChangeEventArgs> TextChanging;

        public event EventHandler<TextChangeEventArgs> TextChanged;

        public event EventHandler ChangeCompleted;

        public event EventHandler FileNameChanged;

        public VirtualizedDocument(string filePath, Encoding encoding)
        {
            this.filePath = filePath;
            this.encoding = encoding;
            this.chunks = new Dictionary<int, DocumentChunk>();

            using (var fs = File.OpenRead(filePath))
            {
                this.fileSize = fs.Length;
                var initialBytes = new byte[fs.Length]; // Load entire file initially
                fs.ReadExactly(initialBytes, 0, (int)fs.Length);
                this.Text = encoding.GetString(initialBytes); // Set entire text at construction
            }
        }

        public string FileName
        {
            get => this.filePath;
            set => throw new NotSupportedException();
        }

        public string Text
        {
            get
            {
                // This joins every chunk of the file, loading those not in memory. They are sorted
                // by StartOffset.
                var sb = new StringBuilder();
                var sortedChunks = new List<DocumentChunk>();
                // Walks indexes up to ceil(fileSize / CHUNK_SIZE) − 1; a 2.5 MiB file gives chunks
                // 0, 1 and 2. The long cast keeps i × CHUNK_SIZE from overflowing int.
                for (var i = 0; (long)i * VirtualizedDocument.CHUNK_SIZE < this.fileSize; i++)
                {
                    // The loop condition keeps the offset below fileSize, the only case in which
                    // LoadChunk returns null. Loading here may evict earlier chunks from the
                    // cache, but the list keeps its own references, so the join still sees them
                    // all.
                    sortedChunks.Add(this.GetChunk(i)!);
                }
                sortedChunks.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));

                foreach (var chunk in sortedChunks)
                {
                    sb.Append(chunk.Content);
                }

                return sb.ToString();
            }
            set
            {
                // The text is held as the file's chunks, CHUNK_SIZE bytes each, decoded on their own.
                // The document is read-only, so the text set here is what the file holds and no
                // chunk is dirty.
                var bytes = this.encoding.GetBytes(value);
                this.chunks.Clear();
                for (var offset = 0; offset < bytes.Length; offset += VirtualizedDocument.CHUNK_SIZE)
                {
                    var length = Math.Min(VirtualizedDocument.CHUNK_SIZE, bytes.Length - offset);
                    // No eviction happens here, so a file larger than ten chunks is held whole
                    // right after construction. The limit in LoadChunk only applies on later cache
                    // misses.
                    this.chunks[offset / VirtualizedDocument.CHUNK_SIZE] = new DocumentChunk
                    {
                        Content = this.encoding.GetString(bytes, offset, length),
                        StartOffset = offset,
                        Length = length,
                        LastAccessed = DateTime.Now,
                        IsDirty = false
                    };
                }
            }
        }

        /// <summary>
        /// This is the file's byte count, not the decoded character count. The two agree only for
        /// encodings with one byte per character.
        /// </summary>
        public int TextLength => (int)this.fileSize;

        public ITextSourceVersion? Version => throw new NotImplementedException();

        public void Insert(int offset, string text)
        {
            throw new NotImplementedException();
        }

        public void Remove(int offset, int length)
        {
            throw new NotImplementedException();
        }

        public void Replace(int offset, int length, string newText)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Turns the offset and end into chunk indexes and copies from each chunk in between. For
        /// example, offset 1048570 and length 10 give chunks 0 and 1. Chunk 0 supplies its last 6
        /// characters (if its content is 1048576 long), and chunk 1 supplies 4 from its start.
        /// </summary>
        public string GetText(int offset, int length)
        {
            var startChunk = offset / VirtualizedDocument.CHUNK_SIZE;
            var endChunk = (offset + length) / VirtualizedDocument.CHUNK_SIZE;

            var result = new StringBuilder();
            for (var i = startChunk; i <= endChunk; i++)
            {
                var chunk = this.GetChunk(i);
                // A null chunk means its start lies at or past the end of the file. That index is
                // skipped, and the result comes back shorter than length.
                if (chunk != null)
                {
                    // For the first chunk this is where offset falls inside it. For later chunks
                    // offset lies before StartOffset, so copying starts at 0.
                    var startInChunk = Math.Max(0, offset - chunk.StartOffset);
                    // Capped both by what the chunk still holds and by what the request still
                    // needs, counting characters already appended.
                    var lengthInChunk = Math.Min(
                        chunk.Content.Length - startInChunk,
                        length - result.Length
                    );

                    if (lengthInChunk > 0)
                    {
                        result.Append(chunk.Content.Substring(startInChunk, lengthInChunk));
                    }
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// A cache hit refreshes LastAccessed so that LRU eviction passes over chunks read
        /// recently. A miss goes to disk.
        /// </summary>
        private DocumentChunk? GetChunk(int chunkIndex)
        {
            if (this.chunks.TryGetValue(chunkIndex, out var chunk))
            {
                chunk.LastAccessed = DateTime.Now;

                return chunk;
            }

            return this.LoadChunk(chunkIndex);
        }

        private DocumentChunk? LoadChunk(int chunkIndex)
        {
            // Remove old chunks based on LRU
            if (this.chunks.Count > 10)
            {
                var oldestChunk = this.FindLeastRecentlyUsedChunk();
                if (oldestChunk.Key != chunkIndex)
                {
                    // The chunk is written back before it leaves the cache. SaveChunk returns at
                    // once for chunks not marked dirty.
                    this.SaveChunk(oldestChunk.Value);
                    this.chunks.Remove(oldestChunk.Key);
                }
            }

            // For example, chunk index 3 maps to byte offset 3145728.
            var offset = chunkIndex * VirtualizedDocument.CHUNK_SIZE;
            if (offset >= this.fileSize)
            {
                return null;
            }

            using (var fs = File.OpenRead(this.filePath))
            {
                fs.Seek(offset, SeekOrigin.Begin);

                // The last chunk is shorter. For a 2.5 MiB file (2621440 bytes), chunk 2 gets
                // 2621440 − 2097152 = 524288 bytes.
                var buffer = new byte[Math.Min(VirtualizedDocument.CHUNK_SIZE, this.fileSize - offset)];
                var bytesRead = fs.Read(buffer, 0, buffer.Length);

                // Content and Length come from bytesRead, not the buffer size, so a short read
                // yields a shorter chunk.
                var content = this.encoding.GetString(buffer, 0, bytesRead);

                var chunk = new DocumentChunk
                {
                    Content = content,
                    StartOffset = offset,
                    Length = bytesRead,
                    LastAccessed = DateTime.Now,
                    IsDirty = false
                };

                this.chunks[chunkIndex] = chunk;

                return chunk;
            }
        }

        /// <summary>
        /// Linear scan for the earliest LastAccessed. On ties, the first entry enumerated wins.
        /// </summary>
        private KeyValuePair<int, DocumentChunk> FindLeastRecentlyUsedChunk()
        {
            var oldestAccess = DateTime.MaxValue;
            var oldestChunk = default(KeyValuePair<int, DocumentChunk>);

            foreach (var chunk in this.chunks)
            {
                if (chunk.Value.LastAccessed < oldestAccess)
                {
                    oldestAccess = chunk.Value.LastAccessed;
                    oldestChunk = chunk;
                }
            }

            return oldestChunk;
        }

        /// <summary>
        /// Writes the re-encoded content over the file at the chunk's byte offset, then clears the
        /// dirty flag. FileMode.Open requires that the file still exists.
        /// </summary>
        private void SaveChunk(DocumentChunk chunk)
        {
            if (!chunk.IsDirty)
            {
                return;
            }

            using (var fs = new FileStream(this.filePath, FileMode.Open, FileAccess.Write))
            {
                fs.Seek(chunk.StartOffset, SeekOrigin.Begin);
                var bytes = this.encoding.GetBytes(chunk.Content);
                fs.Write(bytes, 0, bytes.Length);
            }

            chunk.IsDirty = false;
        }

        public IDocument CreateSnapshot()
        {
            throw new NotImplementedException();
        }

        public void BeginUpdate()
        {
            throw new NotImplementedException();
        }

        public void EndUpdate()
        {
            throw new NotImplementedException();
        }

        public ITextSource CreateSnapshot(int offset, int length)
        {
            throw new NotImplementedException();
        }

        public void WriteTextTo(TextWriter writer)
        {
            throw new NotImplementedException();
        }

        public void WriteTextTo(TextWriter writer, int offset, int length)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Splits the joined text on '\n', so N newlines give N + 1 lines and an empty document
        /// gives 1. Each call reads every chunk through the Text getter.
        /// </summary>
        public int LineCount => this.Text.Split('\n').Length;

        public TextReader CreateReader()
        {
            // The reader runs over a fresh string built by the Text getter, not over the cache.
            return new StringReader(this.Text);
        }

        public TextReader CreateReader(int offset, int length)
        {
            return new StringReader(this.GetText(offset, length));
        }

        public char GetCharAt(int offset)
        {
            // Fetches a one-character range through GetText and takes its first character.
            return this.GetText(offset, 1)[0];
        }

        public string GetText(ISegment segment)
        {
            return this.GetText(segment.Offset, segment.Length);
        }

        public int IndexOf(char c, int startIndex, int count)
        {
            // Searches the full joined text, so startIndex and count are character positions in
            // the decoded document.
            return this.Text.IndexOf(c, startIndex, count);
        }

        public IDocumentLine? GetLineByNumber(int lineNumber)
        {
            throw new NotImplementedException();
        }

        public IDocumentLine? GetLineByOffset(int offset)
        {
            throw new NotImplementedException();
        }

        public int GetOffset(int line, int column)
        {
            throw new NotImplementedException();
        }

        public int GetOffset(TextLocation location)
        {
            return this.GetOffset(location.Line, location.Column);
        }

        public TextLocation GetLocation(int offset)
        {
            throw new NotImplementedException();
        }

        public void Insert(int offset, ITextSource text)
        {
            // These overloads forward the source's text to the string forms, and any
            // AnchorMovementType is dropped.
            this.Insert(offset, text.Text);
        }

        public void Insert(int offset, string text, AnchorMovementType movementType)
        {
            this.Insert(offset, text);
        }

        public void Insert(int offset, ITextSource text, AnchorMovementType movementType)
        {
            this.Insert(offset, text.Text);
        }

        public void Replace(int offset, int length, ITextSource text)
        {
            this.Replace(offset, length, text.Text);
        }

        public void StartUndoableAction()
        {
        }

        public void EndUndoableAction()
        {
        }

        public IDisposable OpenUndoGroup()
        {
            // Dispose does nothing, so a using-block around edits runs without any grouping.
            return new UndoGroup();
        }

        public ITextAnchor CreateAnchor(int offset)
        {
            throw new NotImplementedException();
        }

        public int IndexOfAny(char[] anyOf, int startIndex, int count)
        {
            throw new NotImplementedException();
        }

        public int IndexOf(string searchText, int startIndex, int count, StringComparison comparisonType)
        {
            throw new NotImplementedException();
        }

        public int LastIndexOf(char c, int startIndex, int count)
        {
            throw new NotImplementedException();
        }

        public int LastIndexOf(string searchText, int startIndex, int count, StringComparison comparisonType)
        {
            throw new NotImplementedException();
        }

        public object GetService(Type serviceType)
        {
            throw new NotImplementedException();
        }

        private class UndoGroup : IDisposable
        {
            public void Dispose()
            {
            }
        }

        ITextSource ITextSource.CreateSnapshot()
        {
            throw new NotImplementedException();
        }
    }
}
