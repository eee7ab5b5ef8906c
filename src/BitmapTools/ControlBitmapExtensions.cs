using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing.Imaging;

/// <summary>
/// This class gives the user some abilities to manipulate bitmaps.
/// @version 1.0 03/30/2010 (depending on the version from "Transparency")
/// </summary>
namespace BitmapTools
{
    public static class ControlBitmapExtensions
    {
        [DllImport("coredll.dll")]
        private static extern bool BitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);

        /// <summary>
        /// Returns a color that is calculated from the given color list.
        /// </summary>
        /// <param name="source">The bitmap to calculate the color from</param>
        /// <param name="rect">The region to calculate the color from</param>
        /// <param name="xstep">The horizontal distance between sampling pixels</param>
        /// <param name="ystep">The vertical distance between sampling pixels</param>
        /// <returns>The average color for the region</returns>
        public static Color GetAverageColor(this Bitmap source, Rectangle rect, int xstep, int ystep)
        {
            // Samples the region copied at its own size. The ystep/2 offset depends on the parity
            // of x, not on the column count: with xstep 2 every sampled x is even, so all columns
            // start at ystep/2. A region no taller than that offset, e.g. height 1 with ystep 2,
            // is sampled from its top row instead, so every column gives at least one sample. Both
            // steps must be positive.
            Bitmap img = new Bitmap(rect.Width, rect.Height);
            using (Graphics g = Graphics.FromImage(img))
                g.DrawImage(source, new Rectangle(0, 0, img.Width, img.Height), rect, GraphicsUnit.Pixel);

            //working pixels
            List<Color> col = new List<Color>();

            //sample image and store to list
            for (int x = 0; x < img.Width; x += xstep)
            {
                int ypos = 0;
                if (x % 2 == 0 && ystep / 2 < img.Height)
                    ypos = ystep / 2;

                for (; ypos < img.Height; ypos += ystep)
                {
                    col.Add(img.GetPixel(x, ypos));
                }
            }
            img.Dispose();


            //calculcate average rgb
            int[] rgb = new int[3];

            foreach (Color c in col)
            {
                rgb[0] += c.R;
                rgb[1] += c.G;
                rgb[2] += c.B;
            }
            // Integer division truncates; the alpha of the samples is ignored and the result is
            // opaque.
            rgb[0] = rgb[0] / col.Count;
            rgb[1] = rgb[1] / col.Count;
            rgb[2] = rgb[2] / col.Count;

            return Color.FromArgb(rgb[0], rgb[1], rgb[2]);
        }

        /// <summary>
        /// Unsafe bitmap class for pixels manipulation.
        /// </summary>
        public struct PixelData
        {
            /// <summary>
            /// Blue, green, red is the in-memory byte order of a Format24bppRgb pixel; the struct
            /// must stay exactly these three bytes.
            /// </summary>
            public byte Blue;
            public byte Green;
            public byte Red;
        }
        /// <summary>
        /// Internal AdjustBrightness method.
        /// </summary>
        /// <param name="Bitmap">The bitmap to adjust.</param>
        /// <param name="Percent">The percent to adjust the bitmap.</param>
        /// <returns></returns>
        private static Bitmap AdjustBrightness(Bitmap Bitmap, decimal Percent)
        {
            // Percent becomes a multiplier: 120 turns into 1.2, 80 into 0.8.
            Percent /= 100; //Convert to a decimal in which 1.0 is 100%
            // Works on a clone, so the source bitmap is left unchanged.
            Bitmap Adjusted = (Bitmap)Bitmap.Clone();
            Rectangle Size = new Rectangle(0, 0, Bitmap.Width, Bitmap.Height); //Represents the size of the bitmap
            //Lock provides access to the bitmap so that our unsafe code can access it, readwrite because we are
            //changing it, pixel format because we are changing each pixel.
            BitmapData Lock = Adjusted.LockBits(Size,
            System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);

            try
            {
                unsafe //This keyword is required when messing with pointers
                {
                    int Pixel = 0;
                    //This stores the current pixel being operated on, by using the PixelData structure to represent
                    //each pixel the adjustment is much easier
                    byte* PixelPointer = (byte*)Lock.Scan0.ToPointer();
                    //Pixelformat 24bppRgb means 3 bytes per pixel, each line is padded to a multiple of 4 bytes.
                    int NewWidth = Size.Width * 3;

                    // Width 5 gives 15 bytes per row, padded to 16; width 4 gives 12 and needs no
                    // padding.
                    if (NewWidth % 4 != 0)
                        NewWidth += 4 - (NewWidth % 4); //Fix stride

                    // The last start index is the total byte count minus 3, keeping the three-byte
                    // access inside the locked buffer. Math.Round on decimal rounds halves to even: 3
                    // × 1.5 = 4.5 gives 4, 5 × 1.5 = 7.5 gives 8. Results above 255 clamp, e.g. 230 ×
                    // 1.2 = 276 gives 255, and a negative multiplier makes the byte cast throw
                    // OverflowException.
                    for (Pixel = 0; Pixel <= NewWidth * Size.Height - 3; Pixel += 3)
                    {
                        //This cast just makes for clearer code
                        PixelData* Data = (PixelData*)(PixelPointer + Pixel);
                        //Multiply the Percent and clamp with a min of 0 and max of 255, then set.
                        (*Data).Red = (byte)Math.Round(Math.Min((decimal)(*Data).Red * Percent, 255));
                        (*Data).Green = (byte)Math.Round(Math.Min((decimal)(*Data).Green * Percent, 255));
                        (*Data).Blue = (byte)Math.Round(Math.Min((decimal)(*Data).Blue * Percent, 255));
                    }
                }
            }
            catch
            {
                // A percent that drives a channel out of range throws here; the bits are released and
                // the clone is dropped before the exception goes on.
                Adjusted.UnlockBits(Lock);
                Adjusted.Dispose();
                throw;
            }
            //The pixel data is no longer needed, releases the bitmaps data to normal control
            Adjusted.UnlockBits(Lock);
            //Return the adjusted bitmap
            return Adjusted;
        }
        /// <summary>
        /// Lightens the bitmap.  Just calls the AdjustBrightness method with PercentChange being added
        /// to 100 so that a PercentChange of say 20 actually turns into 1.2 (120%) which lightens the
        /// bitmap by 20%, as opposed to making it 20% as bright overall.
        /// </summary>
        /// <param name="Bitmap">The bitmap to lighten.</param>
        /// <param name="PercentChange">The percent to lighten the bitmap.</param>
        /// <returns>A temporary new lighter bitmap because the original is read-only.</returns>
        public static Bitmap Brighten(Bitmap Bitmap, decimal PercentChange)
        {
            // PercentChange 20 gives 120, a factor of 1.2.
            return AdjustBrightness(Bitmap, 100 + PercentChange);
        }
        /// <summary>
        /// Darkens the bitmap.  Just calls AdjustBrightness with PercentChange being subtracted from
        /// 100.
        /// </summary>
        /// <param name="Bitmap">The bitmap to darken.</param>
        /// <param name="PercentChange">The percent to darken the bitmap.</param>
        /// <returns>A temporary new darker bitmap because the original is read-only.</returns>
        public static Bitmap Darken(this Bitmap Bitmap, decimal PercentChange)
        {
            // PercentChange 20 gives 80, a factor of 0.8; values above 100 give a negative factor
            // and AdjustBrightness throws.
            return AdjustBrightness(Bitmap, 100 - PercentChange);
        }
    }
}
