// Stand-in for the device's imaging library (the COM imaging factory of Windows Mobile), which
// Mono cannot create. It implements only what AlphaImage calls: a picture with its alpha, loaded
// from a file or a buffer through System.Drawing, its size, and drawing it blended over the
// surface behind an HDC.
using System;
using System.Drawing;
using System.IO;
using AlphaPng;

namespace Imaging
{
    public class ImagingFactory : IImagingFactory
    {
        /// <summary>
        /// Read through the managed file API, so backslash paths work under MONO_IOMAP.
        /// </summary>
        public UInt32 CreateImageFromFile(string filename, out IImage image)
        {
            image = new DecodedImage(File.ReadAllBytes(filename));
            return 0;
        }

        public UInt32 CreateImageFromBuffer(byte[] buffer, UInt32 size, BufferDisposalFlag disposalFlag, out IImage image)
        {
            byte[] data = new byte[size];
            Array.Copy(buffer, data, (int)size);
            image = new DecodedImage(data);
            return 0;
        }
    }

    /// <summary>
    /// The decoded picture, kept as a 32-bit bitmap with its alpha.
    /// </summary>
    public class DecodedImage : IImage
    {
        private Bitmap m_bitmap;

        public DecodedImage(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            using (Bitmap decoded = new Bitmap(stream))
            {
                m_bitmap = new Bitmap(decoded.Width, decoded.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(m_bitmap))
                {
                    g.DrawImage(decoded, 0, 0, decoded.Width, decoded.Height);
                }
            }
        }

        public UInt32 GetImageInfo(out ImageInfo info)
        {
            info = new ImageInfo();
            info.pixelFormat = PixelFormatID.PixelFormat32bppARGB;
            info.Width = (uint)m_bitmap.Width;
            info.Height = (uint)m_bitmap.Height;
            return 0;
        }

        /// <summary>
        /// dstRect holds a Win32 RECT: left, top, right, bottom.
        /// </summary>
        public UInt32 Draw(IntPtr hdc, ref Rectangle dstRect, IntPtr NULL)
        {
            using (Graphics g = Graphics.FromHdc(hdc))
            {
                g.DrawImage(m_bitmap, new Rectangle(dstRect.X, dstRect.Y, dstRect.Width - dstRect.X, dstRect.Height - dstRect.Y));
            }
            return 0;
        }

        public UInt32 GetPhysicalDimension(out Size size) { throw new NotSupportedException(); }
        public UInt32 SetImageFlags(UInt32 flags) { throw new NotSupportedException(); }
        public UInt32 PushIntoSink() { throw new NotSupportedException(); }
        public UInt32 GetThumbnail(UInt32 thumbWidth, UInt32 thumbHeight, out IImage thumbImage) { throw new NotSupportedException(); }
    }
}
