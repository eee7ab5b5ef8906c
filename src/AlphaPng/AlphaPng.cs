/*
 * Declares managed copies of native imaging types: pixel format and buffer flags, image and
 * locked-bitmap structures, three COM interfaces for an image factory, images and bitmap images,
 * and the byte values and four-byte structure used for alpha blending. Sequential layout keeps
 * each struct's field order as the native layout, so fields must not be reordered, added or
 * removed. Each interface is InterfaceIsIUnknown, so its methods map to vtable slots in
 * declaration order. Callers get an IImagingFactory, create an IImage from a file or buffer, then
 * query its info or draw it.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AlphaPng
{
    /// <summary>
    /// PixelFormatID
    /// </summary>
    public enum PixelFormatID
    {
        /// <summary>
        /// These values cross into native code unchanged. Each member must keep its exact number,
        /// and new members need explicit values too.
        /// </summary>
        PixelFormatDontCare = 0x00000000,
        PixelFormat1bppIndexed = 0x00030101,
        PixelFormat4bppIndexed = 0x00030402,
        PixelFormat8bppIndexed = 0x00030803,
        PixelFormat16bppGreyScale = 0x00101004,
        PixelFormat16bppRGB555 = 0x00021005,
        PixelFormat16bppRGB565 = 0x00021006,
        PixelFormat16bppARGB1555 = 0x00061007,
        PixelFormat24bppRGB = 0x00021808,
        PixelFormat32bppRGB = 0x00022009,
        PixelFormat32bppARGB = 0x0026200A,
        PixelFormat32bppPARGB = 0x000E200B,
        PixelFormat48bppRGB = 0x0010300C,
        PixelFormat64bppARGB = 0x0034400D,
        PixelFormat64bppPARGB = 0x001C400E,
        PixelFormatMax = 0x0000000F
    }

    /// <summary>
    /// BufferDisposalFlag
    /// </summary>
    public enum BufferDisposalFlag
    {
        /// <summary>
        /// Members take the implicit values 0 to 3 in this order, so inserting or reordering one
        /// changes what native code receives.
        /// </summary>
        BufferDisposalFlagNone,
        BufferDisposalFlagGlobalFree,
        BufferDisposalFlagCoTaskMemFree,
        BufferDisposalFlagUnmapView
    }

    /// <summary>
    /// ImageInfo
    /// </summary>
    /// 
    [StructLayout(LayoutKind.Sequential)]
    public struct ImageInfo
    {
        /// <summary>
        /// The four uint fields fill the 16 bytes of a GUID in place of a Guid field. Removing one
        /// shifts pixelFormat and every later field.
        /// </summary>
        public uint GuidPart1;
        public uint GuidPart2;
        public uint GuidPart3;
        public uint GuidPart4;
        public PixelFormatID pixelFormat;
        public uint Width;
        public uint Height;
        public uint TileWidth;
        public uint TileHeight;
        public double Xdpi;
        public double Ydpi;
        public uint Flags;

    }

    /// <summary>
    /// BitmapData
    /// </summary>
    /// 
    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapData
    {
        /// <summary>
        /// Filled by LockBits. Scan0 points at the first locked row and Stride is the signed byte
        /// distance between rows. Reserved is pointer-sized and only keeps the layout.
        /// </summary>
        public uint Width;
        public uint Height;
        public int Stride;
        public PixelFormatID PixelFormat;
        public IntPtr Scan0;
        public IntPtr Reserved;
    }

    /// <summary>
    /// InterpolationHint
    /// </summary>
    public enum InterpolationHint
    {
        /// <summary>
        /// The implicit numbering runs from 0 to 4 in this order.
        /// </summary>
        InterpolationHintDefault = 0,
        InterpolationHintNearestNeighbor,
        InterpolationHintBilinear,
        InterpolationHintAveraging,
        InterpolationHintBicubic
    }

    /// <summary>
    /// IImage
    /// </summary>
    [ComVisible(true)]
    [ComImport]
    [Guid("327ABDA9-072B-11D3-9D7B-0000F81EF32E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IImage
    {
        /// <summary>
        /// IImage slots start after IUnknown's three in this order. Moving a declaration makes
        /// every later call reach the wrong native method.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        UInt32 GetPhysicalDimension([Out] out Size size);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        UInt32 GetImageInfo([Out] out ImageInfo info);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        UInt32 SetImageFlags(UInt32 flags);

        /// <summary>
        /// The destination rectangle is passed by reference.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        UInt32 Draw(IntPtr hdc, [In] ref Rectangle dstRect, IntPtr NULL);
        /// <summary>
        /// Keeps its slot between Draw and GetThumbnail, so later calls still reach the right
        /// method.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        
        UInt32 PushIntoSink();

        /// <summary>
        /// The thumbnail comes back as a new IImage through the out parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        UInt32 GetThumbnail(UInt32 thumbWidth, UInt32 thumbHeight, [Out] out IImage thumbImage);
    }

    /// <summary>
    /// IImagingFactory
    /// </summary>
    [ComVisible(true)]
    [ComImport]
    [Guid("327ABDA7-072B-11D3-9D7B-0000F81EF32E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IImagingFactory
    {
        /// <summary>
        /// The two calls that AlphaImage makes: an image from a file, and from the first size bytes
        /// of a buffer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        UInt32 CreateImageFromFile([MarshalAs(UnmanagedType.LPWStr)] string filename, [Out] out IImage image);

        /// <summary>
        /// The buffer is marshalled as a pointer to the array's elements, and disposalFlag takes a
        /// BufferDisposalFlag value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        UInt32 CreateImageFromBuffer([MarshalAs(UnmanagedType.LPArray)] byte[] buffer, UInt32 size, BufferDisposalFlag disposalFlag, [Out] out IImage image);
    }

    /// <summary>
    /// IBitmapImage
    /// </summary>
    [ComVisible(true)]
    [ComImport]
    [Guid("327ABDAA-072B-11D3-9D7B-0000F81EF32E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBitmapImage
    {
        /// <summary>
        /// As with IImage, slot order follows declaration order, so these six methods must stay in
        /// this sequence.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall,
    MethodCodeType = MethodCodeType.Runtime)]
        UInt32 GetSize(out Size size);

        [MethodImpl(MethodImplOptions.InternalCall,
    MethodCodeType = MethodCodeType.Runtime)]
        UInt32 GetPixelFormatID(out PixelFormatID pixelFormat);

        /// <summary>
        /// The pixelFormat asked for decides the layout of what Scan0 points to. The filled
        /// BitmapData must later go to UnlockBits.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall,
    MethodCodeType = MethodCodeType.Runtime)]
        UInt32 LockBits(ref Rectangle rect, UInt32 flags,
            PixelFormatID pixelFormat, out BitmapData lockedBitmapData);

        /// <summary>
        /// Takes the same BitmapData that LockBits filled, which ends that lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall,
    MethodCodeType = MethodCodeType.Runtime)]
        UInt32 UnlockBits(ref BitmapData lockedBitmapData);

        [MethodImpl(MethodImplOptions.InternalCall,
    MethodCodeType = MethodCodeType.Runtime)]
        UInt32 GetPalette();

        [MethodImpl(MethodImplOptions.InternalCall,
    MethodCodeType = MethodCodeType.Runtime)]
        UInt32 SetPalette();

    }

    /// <summary>
    /// SourceConstantAlpha
    /// </summary>
    public enum SourceConstantAlpha : byte
    {
        /// <summary>
        /// Backed by byte, so only the two ends of the 0 to 255 range are named.
        /// </summary>
        Transparent = 0,
        Opaque = 255
    }

    /// <summary>
    /// AlphaFormat
    /// </summary>
    public enum AlphaFormat : byte
    {
        /// <summary>
        /// Stored as a byte and cast into BlendFunction.AlphaFormat.
        /// </summary>
        AC_SRC_ALPHA = 1
    }

    /// <summary>
    /// BlendFlags
    /// </summary>
    public enum BlendFlags : byte
    {
        /// <summary>
        /// Cast into BlendFunction.BlendFlags, where zero is the only named value.
        /// </summary>
        Zero = 0
    }

    /// <summary>
    /// BlendOperation
    /// </summary>
    public enum BlendOperation : byte
    {
        /// <summary>
        /// Cast into BlendFunction.BlendOp.
        /// </summary>
        AC_SRC_OVER = 0x00
    }

    /// <summary>
    /// BlendFunction
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BlendFunction
    {
        /// <summary>
        /// Four byte fields, so the enums above must be cast to byte when filling them. The field
        /// order fixes each byte's position in the four-byte value.
        /// </summary>
        public byte BlendOp;
        public byte BlendFlags;
        public byte SourceConstantAlpha;
        public byte AlphaFormat;
    }
}
