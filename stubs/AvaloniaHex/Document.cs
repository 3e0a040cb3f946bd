// Stand-in for AvaloniaHex's documents: byte documents with change events. Ranges are byte offsets
// (end exclusive); every document here is one contiguous valid range [0, Length).
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace AvaloniaHex.Document
{
    /// <summary>
    /// Start and End are plain byte offsets in this stub. AvaloniaHex builds its ranges from
    /// BitLocation values, which also carry a bit index within the byte.
    /// </summary>
    public readonly record struct BitRange(ulong Start, ulong End)
    {
        public ulong ByteLength => End - Start;

        public bool Contains(ulong offset) => offset >= Start && offset < End;

        public BitRange ExtendTo(ulong end) => new(Start, Math.Max(End, end));

        public override string ToString() => $"[{Start:X}, {End:X})";
    }

    public sealed record BitRangeSet(BitRange EnclosingRange);

    public enum BinaryDocumentChangeType { Insertion, Overwrite, Deletion }

    public sealed record BinaryDocumentChange(BinaryDocumentChangeType Type, BitRange AffectedRange);

    public interface IBinaryDocument
    {
        ulong Length { get; }
        bool IsResizable { get; }
        BitRangeSet ValidRanges { get; }
        event EventHandler<BinaryDocumentChange>? Changed;
        void ReadBytes(ulong offset, Span<byte> buffer);
        void WriteBytes(ulong offset, ReadOnlySpan<byte> buffer);
        void InsertBytes(ulong offset, ReadOnlySpan<byte> buffer);
        void RemoveBytes(ulong offset, ulong length);
    }

    /// <summary>Fixed-size documents overwrite in place; resizable ones also insert and remove.</summary>
    public abstract class BinaryDocumentBase : IBinaryDocument
    {
        public abstract ulong Length { get; }
        public virtual bool IsResizable => false;
        public BitRangeSet ValidRanges => new(new BitRange(0, Length));
        public event EventHandler<BinaryDocumentChange>? Changed;

        public abstract void ReadBytes(ulong offset, Span<byte> buffer);
        protected abstract void Write(ulong offset, ReadOnlySpan<byte> buffer);
        protected virtual void Insert(ulong offset, ReadOnlySpan<byte> buffer) => throw new NotSupportedException();
        protected virtual void Remove(ulong offset, ulong length) => throw new NotSupportedException();

        public void WriteBytes(ulong offset, ReadOnlySpan<byte> buffer)
        {
            Write(offset, buffer);
            Raise(BinaryDocumentChangeType.Overwrite, offset, (ulong)buffer.Length);
        }

        public void InsertBytes(ulong offset, ReadOnlySpan<byte> buffer)
        {
            Insert(offset, buffer);
            Raise(BinaryDocumentChangeType.Insertion, offset, (ulong)buffer.Length);
        }

        public void RemoveBytes(ulong offset, ulong length)
        {
            Remove(offset, length);
            Raise(BinaryDocumentChangeType.Deletion, offset, length);
        }

        private void Raise(BinaryDocumentChangeType type, ulong offset, ulong length) =>
            Changed?.Invoke(this, new BinaryDocumentChange(type, new BitRange(offset, offset + length)));
    }

    public class DynamicBinaryDocument(byte[] data) : BinaryDocumentBase
    {
        private readonly List<byte> _data = new(data);

        public override ulong Length => (ulong)_data.Count;
        public override bool IsResizable => true;

        public byte[] ToArray() => _data.ToArray();

        public override void ReadBytes(ulong offset, Span<byte> buffer) =>
            CollectionsMarshal.AsSpan(_data).Slice((int)offset, buffer.Length).CopyTo(buffer);

        protected override void Write(ulong offset, ReadOnlySpan<byte> buffer) =>
            buffer.CopyTo(CollectionsMarshal.AsSpan(_data).Slice((int)offset));

        protected override void Insert(ulong offset, ReadOnlySpan<byte> buffer) => _data.InsertRange((int)offset, buffer.ToArray());

        protected override void Remove(ulong offset, ulong length) => _data.RemoveRange((int)offset, (int)length);
    }

    public class MemoryBinaryDocument(byte[] data) : BinaryDocumentBase
    {
        public Memory<byte> Memory { get; } = data;

        public override ulong Length => (ulong)Memory.Length;

        public override void ReadBytes(ulong offset, Span<byte> buffer) => Memory.Span.Slice((int)offset, buffer.Length).CopyTo(buffer);

        protected override void Write(ulong offset, ReadOnlySpan<byte> buffer) => buffer.CopyTo(Memory.Span.Slice((int)offset));
    }

    public class MemoryMappedBinaryDocument(string fileName) : BinaryDocumentBase
    {
        private readonly ulong _length = (ulong)new FileInfo(fileName).Length;
        private readonly MemoryMappedViewAccessor _view =
            MemoryMappedFile.CreateFromFile(fileName, FileMode.Open).CreateViewAccessor();

        public override ulong Length => _length;

        public void Flush() => _view.Flush();

        public override void ReadBytes(ulong offset, Span<byte> buffer)
        {
            var bytes = new byte[buffer.Length];
            _view.ReadArray((long)offset, bytes, 0, bytes.Length);
            bytes.CopyTo(buffer);
        }

        protected override void Write(ulong offset, ReadOnlySpan<byte> buffer) =>
            _view.WriteArray((long)offset, buffer.ToArray(), 0, buffer.Length);
    }
}

namespace AvaloniaHex.Async.Document
{
    // Named by a using in the Writer; nothing in it is used.
    internal static class Namespace { }
}
