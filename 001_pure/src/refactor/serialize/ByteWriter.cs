/*
 * Builds byte buffers in the reader's layout. ByteWriter grows a managed array as values are
 * appended through span, which reserves n bytes and advances the length. WriteChild embeds another
 * writer's bytes behind a length prefix, matching ReadChild. UnsafeByteWriter appends into
 * fixed-capacity memory the caller provides and throws when full.
 */
using System;
using System.Text;
using pure.utils.mathTools;

namespace pure.refactor.serialize
{
    /// <summary>
    /// A growable little-endian buffer in the layout ByteReader reads.
    /// </summary>
    public class ByteWriter : IDisposable
    {
        private byte[] _buffer = new byte[64];
        private int _length;

        public void Reserve(int size)
        {
            // Grows to exactly size and never shrinks; the written length is unchanged.
            if (_buffer.Length < size) Array.Resize(ref _buffer, size);
        }

        private Span<byte> span(int n)
        {
            // Growth doubles or jumps to the exact need. Example: length 60 in 64 bytes, writing
            // 8, gives max(128, 68) = 128; writing 200 into an empty writer gives 200.
            if (_length + n > _buffer.Length) Array.Resize(ref _buffer, Math.Max(_buffer.Length * 2, _length + n));
            var s = new Span<byte>(_buffer, _length, n);
            _length += n;
            return s;
        }

        public void WriteByte(byte v) { span(1)[0] = v; }

        /// <summary>
        /// The span is exactly four bytes, so TryWriteBytes fits; bytes are in host order.
        /// </summary>
        public void WriteInt(int v) { BitConverter.TryWriteBytes(span(4), v); }

        public void WriteUint(uint v) { BitConverter.TryWriteBytes(span(4), v); }

        public void WriteFloat(float v) { BitConverter.TryWriteBytes(span(4), v); }

        public void WriteLong(long v) { BitConverter.TryWriteBytes(span(8), v); }

        private void write_bytes(byte[] b, int offset, int count) { new ReadOnlySpan<byte>(b, offset, count).CopyTo(span(count)); }

        public void WriteString(string s)
        {
            if (s == null)
            {
                WriteInt(-1);
                return;
            }
            // The prefix is the UTF-8 byte count, not the character count: "é" writes 2.
            var b = Encoding.UTF8.GetBytes(s);
            WriteInt(b.Length);
            write_bytes(b, 0, b.Length);
        }

        /// <summary>
        /// Written with no length prefix, so ReadHash reads a fixed 16 bytes.
        /// </summary>
        public void WriteHash(HashCode h) { write_bytes(h.ToBytes(), 0, 16); }

        public void WriteChild(ByteWriter child)
        {
            // The child's array can be longer than what was written; only its first _length bytes
            // are copied.
            WriteInt(child._length);
            write_bytes(child._buffer, 0, child._length);
        }

        public void Compress()
        {
            // Replaces the contents with their gzip form, which ByteReader.Decompress undoes.
            // Later writes land after the compressed bytes.
            _buffer = ByteArrayTools.Zip(_buffer, 0, _length);
            _length = _buffer.Length;
        }

        public byte[] ToBuffer()
        {
            var b = new byte[_length];
            Buffer.BlockCopy(_buffer, 0, b, 0, _length);
            return b;
        }

        public void Dispose()
        {
            // Keeps the array so the writer can be reused from empty.
            _length = 0;
        }
    }

    /// <summary>
    /// Writes into caller-owned pinned memory; Length is the number of bytes written so far.
    /// </summary>
    public unsafe class UnsafeByteWriter
    {
        public readonly byte* buffer;
        private readonly int _capacity;

        public int Length { get; private set; }

        public UnsafeByteWriter(byte* ptr, int capacity)
        {
            buffer = ptr;
            _capacity = capacity;
        }

        private byte* take(int n)
        {
            // Checks before advancing, so Length is unchanged when it throws.
            if (Length + n > _capacity) throw new IndexOutOfRangeException("UnsafeByteWriter: buffer full");
            byte* p = buffer + Length;
            Length += n;
            return p;
        }

        public void WriteLong(long v) { System.Runtime.CompilerServices.Unsafe.WriteUnaligned(take(8), v); }

        public void WriteInts(int* values, int count)
        {
            // Copies count*4 raw bytes in host order; 3 ints write 12 bytes.
            Buffer.MemoryCopy(values, take(count * 4), count * 4, count * 4);
        }
    }
}
