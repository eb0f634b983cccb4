/*
 * Packing method enum and a disposable rectangle packer contract. A packer is reset with a width
 * and height, a padding, or both. It then packs TextureArea arrays, with or without an explicit
 * size. Remove reports a merged rect, and the size getters report the packed extent.
 */
using System;

namespace pure.utils.atlaspack
{
    
    public enum RectPackMethod
    {
        Pack,
        XFisrt,
        YFirst,
        InputOrder,
        Area
    }
    

    public interface IRectPack : System.IDisposable
    {
        void Clear();
        void Reset(int w, int h);
        void Reset(int pad);
        void Reset(int w, int h, int pad);
        bool Pack(TextureArea[] image);
        bool Pack(TextureArea[] image, int size);
        /// <summary>
        /// Pointer overload, so callers need an unsafe context and must pin a managed array with
        /// fixed for the call.
        /// </summary>
        unsafe bool Pack(TextureArea* image, int size);

        bool Remove(IntRect rect, out IntRect merge);
        
        bool GetPackedSize(out int w, out int h);
        bool GetPowerPackSize(out int w, out int h);

        int width { get; }
        int height { get; }

        RectPackMethod method { get; set; }
        
        int count { get; }
    }
}
