/*
 * Reads values from byte ranges. ByteReader is bounded to a range of a shared array, and every
 * read goes through take, which checks bounds and advances. ReadChild returns a new reader over
 * the next length-prefixed range without copying, so nested blocks parse independently.
 * UnsafeByteReader copies native memory into a managed array, and UnSafeByteReaderStruct reads
 * straight from a pointer.
 */
using System;
using System.Text;
using pure.utils.mathTools;

namespace pure.refactor.serialize
{
    /// <summary>
    /// Reads the little-endian layout ByteWriter writes: strings as an int byte length (-1 for
    /// null) plus UTF-8, children as an int length plus their bytes, hashes as 16 bytes.
    /// </summary>
    public class ByteReader : IByteReader
    {
        private byte[] _buffer;
        private int _start;
        private int _end;
        private int _position;

        public ByteReader(byte[] buffer) : this(buffer, 0, buffer.Length)
        {
        }

        public ByteReader(byte[] buffer, int offset, int length)
        {
            _buffer = buffer;
            _start = offset;
            _end = offset + length;
            _position = offset;
        }

        public int byteAvailable { get { return _end - _position; } }

        public void Decompress()
        {
            // Replaces the buffer with the decompressed whole range and rewinds to its start.
            // Reads done before the call do not carry over.
            _buffer = ByteArrayTools.UnZip(_buffer, _start, _end - _start);
            _start = _position = 0;
            _end = _buffer.Length;
        }

        private int take(int n)
        {
            // Fails before moving, so the position is unchanged on error. Example: at position 10
            // with end 12, ReadInt needs 14 and throws. A negative length from the data throws
            // too.
            if (n < 0 || _position + n > _end) throw new IndexOutOfRangeException("ByteReader: read past end");
            int p = _position;
            _position += n;
            return p;
        }

        public byte ReadByte() { return _buffer[take(1)]; }

        public bool ReadBool() { return _buffer[take(1)] != 0; }

        public string ReadChars(int len) { return Encoding.UTF8.GetString(_buffer, take(len), len); }

        public short ReadShort() { return BitConverter.ToInt16(_buffer, take(2)); }

        /// <summary>
        /// BitConverter uses the host's byte order, which matches the little-endian layout on
        /// little-endian machines.
        /// </summary>
        public int ReadInt() { return BitConverter.ToInt32(_buffer, take(4)); }

        public uint ReadUint() { return BitConverter.ToUInt32(_buffer, take(4)); }

        public float ReadFloat() { return BitConverter.ToSingle(_buffer, take(4)); }

        public long ReadLong() { return BitConverter.ToInt64(_buffer, take(8)); }

        public double ReadDouble() { return BitConverter.ToDouble(_buffer, take(8)); }

        public string ReadString()
        {
            int len = ReadInt();
            // Any negative length gives null, not only -1.
            return len < 0 ? null : ReadChars(len);
        }

        public HashCode ReadHash() { return (HashCode)ReadBytes(16); }

        public IByteReader ReadChild()
        {
            int len = ReadInt();
            // take runs before the constructor and the child shares the array. Example: at 0, a
            // length of 8 makes the child cover bytes 4 to 12, and the parent moves on to 12.
            return new ByteReader(_buffer, take(len), len);
        }

        /// <summary>
        /// Rewinds to the start of this reader's range, not of the array.
        /// </summary>
        public void Reset() { _position = _start; }

        public byte[] ToBuffer()
        {
            // Copies the whole range whatever the current position.
            var b = new byte[_end - _start];
            Buffer.BlockCopy(_buffer, _start, b, 0, b.Length);
            return b;
        }

        public byte[] ReadBytes(int len)
        {
            var b = new byte[len];
            Buffer.BlockCopy(_buffer, take(len), b, 0, len);
            return b;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A reader over native memory (a CppBuffer or a pinned pointer); the bytes are copied once on
    /// construction, so the reader outlives the memory it came from.
    /// </summary>
    public unsafe class UnsafeByteReader : ByteReader
    {
        public UnsafeByteReader(in pure.cpp.CppBuffer buffer) : this((byte*)buffer.ptr, 0, buffer.size)
        {
        }

        /// <summary>
        /// The offset is applied to the pointer and ToArray copies, so the managed reader's range
        /// starts at 0.
        /// </summary>
        public UnsafeByteReader(byte* ptr, int offset, int length) : base(new ReadOnlySpan<byte>(ptr + offset, length).ToArray())
        {
        }
    }

    /// <summary>
    /// A copy-free reader over pinned memory; ReadStruct reads an int length and returns a reader
    /// over that many following bytes.
    /// </summary>
    public unsafe struct UnSafeByteReaderStruct
    {
        private readonly byte* _ptr;
        private int _position;
        private readonly int _end;

        public UnSafeByteReaderStruct(byte* ptr, int offset, int length)
        {
            _ptr = ptr;
            _position = offset;
            _end = offset + length;
        }

        private byte* take(int n)
        {
            if (_position + n > _end) throw new IndexOutOfRangeException("UnSafeByteReaderStruct: read past end");
            byte* p = _ptr + _position;
            _position += n;
            return p;
        }

        public bool ReadBool() { return *take(1) != 0; }

        /// <summary>
        /// ReadUnaligned is used because positions in the data need not be aligned.
        /// </summary>
        public short ReadShort() { return System.Runtime.CompilerServices.Unsafe.ReadUnaligned<short>(take(2)); }

        public int ReadInt() { return System.Runtime.CompilerServices.Unsafe.ReadUnaligned<int>(take(4)); }

        public float ReadFloat() { return System.Runtime.CompilerServices.Unsafe.ReadUnaligned<float>(take(4)); }

        public UnSafeByteReaderStruct ReadStruct()
        {
            int len = ReadInt();
            // take checks the bytes fit and skips them; the child starts where take began.
            // Example: at 4 with length 6, ReadInt moves to 8, take moves to 14, and the child
            // covers 8 to 14.
            take(len);
            return new UnSafeByteReaderStruct(_ptr, _position - len, len);
        }
    }
}
