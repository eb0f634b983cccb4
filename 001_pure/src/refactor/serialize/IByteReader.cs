/*
 * Contract for reading primitives, strings, hashes and raw byte runs from a byte source. No read
 * method takes a position, so the implementer keeps the read position between calls. Being
 * IDisposable, a reader should be disposed when done.
 */
using System;
using pure.utils.mathTools;

namespace pure.refactor.serialize
{
    public interface IByteReader : IDisposable
    {
        byte ReadByte();
        bool ReadBool();
        string ReadChars(int len);
        short ReadShort();
        int ReadInt();
        uint ReadUint();
        float ReadFloat();
        long ReadLong();
        double ReadDouble();
        string ReadString();
        HashCode ReadHash();
        IByteReader ReadChild();
        void Reset();
        byte[] ToBuffer();
        byte[] ReadBytes(int len);

        int byteAvailable { get; }
    }
}
