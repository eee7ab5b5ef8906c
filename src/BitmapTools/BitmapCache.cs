using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;

/// <summary>
/// This class is used to create a bitmapcache which holds bitmaps in files
/// that can be loaded so time-consuming process of brightening and darkening bitmaps
/// can be avoided.
/// The bitmap cache is a SortedList of string and Bitmap.
/// @version 1.0 03/17/2010
/// </summary>
namespace BitmapTools
{
    /// <summary>
    /// Maps a bitmap name (file name plus optional #D/#B suffix) to its bitmap; the type parameters
    /// do not change the element types. It owns its bitmaps, so release them with Dispose rather
    /// than Clear.
    /// </summary>
    public class BitmapCache<TKey, TValue> : SortedList<string, Bitmap>
    {
        /// <summary>
        /// Reads cache of bitmaps from a file.
        /// Format as follows:
        /// - 4 chars of length of filename of bitmap [int]
        /// - filename of bitmap [string]
        /// - 4 chars of length of bitmap data [int]
        /// - data [MemoryStream of BMP - data]
        /// </summary>
        /// <param name="filename">The name of the file to read from.</param>
        public void ReadCacheFromFile(string filename)
        {
            using (FileStream f = File.OpenRead(filename))
            {
                // Records are read until the position equals the file length; a duplicate name
                // makes Add throw, which surfaces as "Error reading BitmapCache.".
                while (f.Position != f.Length)
                {
                    try
                    {
                        byte[] length = new byte[4];
                        f.Read(length, 0, 4);
                        // Lengths are written and read with BitConverter, so writer and reader
                        // must share the same byte order.
                        int elementlength = BitConverter.ToInt32(length, 0);
                        byte[] bitname = new byte[elementlength];
                        f.Read(bitname, 0, elementlength);
                        // GetString and GetBytes neither add nor strip a byte order mark, so names
                        // round-trip as plain UTF-8 bytes.
                        String bitmapname = (new UTF8Encoding(true)).GetString(bitname, 0, elementlength);
                        f.Read(length, 0, 4);
                        elementlength = BitConverter.ToInt32(length, 0);
                        byte[] bitdata = new byte[elementlength];
                        f.Read(bitdata, 0, elementlength);
                        MemoryStream ms = new MemoryStream(bitdata);
                        // A bitmap needs its stream for as long as it lives, so the cache keeps a
                        // copy and the stream can be closed below.
                        Bitmap tmpbitmap;
                        using (Bitmap decoded = new Bitmap(ms))
                            tmpbitmap = new Bitmap(decoded);

                        Add(bitmapname, tmpbitmap);

                        ms.Close();
                    }
                    catch
                    {
                        throw new Exception("Error reading BitmapCache.");
                    }
                }
                f.Close();
            }
        }

        /// <summary>
        /// Writes cache of bitmaps to a file.
        /// Format as follows:
        /// - 4 chars of length of filename of bitmap [int]
        /// - filename of bitmap [string]
        /// - 4 chars of length of bitmap data [int]
        /// - data [MemoryStream of BMP - data]
        /// </summary>
        /// <param name="filename">The name of the file to write to.</param>
        public void WriteCacheToFile(string filename)
        {
            try
            {
                // File.Create truncates an existing file, so afterwards it holds exactly the
                // current entries.
                using (FileStream f = File.Create(filename))
                {
                    foreach (KeyValuePair<string, Bitmap> entry in this)
                    {
                        byte[] bitname = (new UTF8Encoding(true)).GetBytes(entry.Key);
                        byte[] intbuffer = BitConverter.GetBytes(bitname.Length);
                        f.Write(intbuffer, 0, 4);
                        f.Write(bitname, 0, bitname.Length);
                        MemoryStream ms = new MemoryStream();
                        // Each bitmap is stored uncompressed as BMP, so the file grows with the
                        // pixel count of every cached image.
                        entry.Value.Save(ms, ImageFormat.Bmp);
                        byte[] data = ms.ToArray();
                        byte[] longbuffer = BitConverter.GetBytes(data.Length);
                        f.Write(longbuffer, 0, 4);
                        f.Write(data, 0, data.Length);
                        ms.Close();
                    }
                }
            }
            catch
            {
                throw new Exception("Error writing BitmapCache.");
            }
        }
        
        /// <summary>
        /// Own method to delete the bitmaps to release the memory instead
        /// of calling the clear method (don't do this).
        /// </summary>
        public void Dispose()
        {
            // Disposes every bitmap, then empties the list; bitmaps handed out by reference from
            // the cache are disposed with it.
            if (this != null)
            {
                foreach (KeyValuePair<string, Bitmap> entry in this)
                {
                    entry.Value.Dispose();
                }
                this.Clear();
            }
        }
    }
}
