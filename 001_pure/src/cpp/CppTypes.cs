/*
 * A pointer-and-size buffer, combinable file read flags and an error code enum for the cpp layer.
 */
using System;

namespace pure.cpp
{
    public struct CppBuffer
    {
        public IntPtr ptr;
        public int size;
    }

    [Flags]
    public enum CppFileReadMode
    {
        Decompress = 1,
        Exor = 2,
    }

    public enum GameCppError
    {
        OK = 0,
    }
}
