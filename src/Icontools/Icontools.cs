/*
 * Gets a file's shell icon on Windows CE through coredll calls and turns it into managed images.
 * GetIcon draws a native icon handle into an 8-bit colour DIB and a 1-bit mask DIB, then writes
 * both, with a header and palette, as a one-image .ico byte stream. Each GetIconFromShortcut
 * overload gets the handle from SHGetFileInfo, loads GetIcon's bytes into an Icon, destroys the
 * handle, and returns the Icon or paints it onto a new Bitmap.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.IO;

namespace Icontools
{
	public static class Icontools
	{
		private class BITMAP
		{
		}

		/// <summary>
		/// As a sequential class it marshals as a pointer to the native header; biPlanesAndBitcount
		/// stands in for the two 16-bit plane and bit-count fields.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private class BITMAPINFOHEADER
		{
			public uint biSize;
			public int biWidth;
			public int biHeight;
			public uint biPlanesAndBitcount;
			public uint biCompression;
			public uint biSizeImage;
			public int biXPelsPerMeter;
			public int biYPelsPerMeter;
			public uint biClrUsed;
			public uint biClrImportant;
		}

		[DllImport("coredll")]
		private static extern IntPtr ExtractIconEx(string lpszFile, int nIconIndex, out IntPtr phiconLarge,
													out IntPtr phiconSmall, uint nIcons);

		[DllImport("coredll")]
		private static extern bool DestroyIcon(IntPtr hIcon);

		[DllImport("coredll")]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

		[DllImport("coredll")]
		private static extern bool DeleteObject(IntPtr hGdiObj);

		[DllImport("coredll")]
		private static extern bool DeleteDC(IntPtr hDC);

		[DllImport("coredll")]
		private static extern bool ReleaseDC(IntPtr hWnd, IntPtr hDC);

		[DllImport("coredll")]
		private static extern int GetObject(IntPtr hObj, int cb, BITMAP bi);

		public enum DI_Flags: int
		{
			DI_MASK = 0x0001,
			DI_IMAGE = 0x0002,
			DI_NORMAL = 0x0003
		};

		[DllImport("coredll")]
		private static extern bool DrawIconEx(IntPtr hdc, int xLeft, int yTop, IntPtr hIcon, int cxWidth,
												int cyWidth, uint istepIfAniCur, int hbrFlickerFreeDraw,
												DI_Flags diFlags);

		[DllImport("coredll")]
		public static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("coredll")]
		private static extern IntPtr CreateDIBSection(IntPtr hdc, BITMAPINFOHEADER pbmi, uint iUsage,
														out IntPtr ppvBits, IntPtr hSection, uint dwOffset);

		[DllImport("coredll")]
		private static extern IntPtr GetStockObject(int fnObject);

		[DllImport("coredll")]
		private static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

		[DllImport("coredll")]
		private static extern IntPtr CreateCompatibleDC(IntPtr hdc);

		[DllImport("coredll")]
		private static extern uint GetPaletteEntries(IntPtr hpal, uint iStartIndex, uint nEntries,
														int[] lppe);

		[DllImport("coredll")]
		private static extern uint GetSystemPaletteEntries(IntPtr hdc, uint iStartIndex, uint nEntries,
															int[] lppe);

		// all from C:WINDOWS\WindowsCE.NET 7.0\4.01.3321\bc\fw\ARMV4I\impcfw.lib
		const int DEFAULT_PALETTE = 15;
		const uint SHGFI_ICON = 0x000000100;
		const uint SHGFI_LARGEICON = 0x000000000;     // 'Large icon
		const uint SHGFI_SMALLICON = 0x000000001;     // 'Small icon

		[DllImport("coredll")]
		private static extern uint SHGetFileInfo(string pszPath, uint dwFileAttributes,
													byte[] psfi, uint cbFileInfo, uint uFlags);

		public class MyFileInfo
		{
			private FileInfo m_fi;

			public string FullName
			{
				get
				{
					return m_fi.FullName;
				}
			}

			public string Name
			{
				get
				{
					return m_fi.Name;
				}
			}

			public MyFileInfo(string sFile)
			{
				m_fi = new FileInfo(sFile);
			}

			public override string ToString()
			{
				return m_fi.Name;
			}
		}




		/// <summary>
		/// Builds a complete .ico file in memory for hIcon, 64 pixels square when bLarge is set,
		/// else 32. The caller still owns hIcon, and the GDI objects made here are released before
		/// returning.
		/// </summary>
		public static byte[] GetIcon(IntPtr hIcon, bool bLarge)

		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter binWriter = new BinaryWriter(ms);

			IntPtr hdc = GetDC(IntPtr.Zero);

			// COLOR BITMAP
			BITMAPINFOHEADER bi = new BITMAPINFOHEADER();
			bi.biCompression = 0x00;
			int cx = bLarge ? 64 : 32;
			int cy = bLarge ? 64 : 32;
			bi.biHeight = cy;
			bi.biWidth = cx;
			bi.biSize = (uint)Marshal.SizeOf(typeof(BITMAPINFOHEADER));
			// One plane in the low word, 8 bits per pixel in the high word.
			bi.biPlanesAndBitcount = (8 << 16) | 1;
			// Rows are rounded up to 4-byte multiples: at 32 pixels, (256 + 31) & ~31 = 256 bits,
			// 32 bytes, times 32 rows is 1024; at 64 pixels it is 64 times 64, 4096.
			bi.biSizeImage = (uint)((((cx * 8 + 31) & ~31) >> 3) * cy);
			bi.biXPelsPerMeter = 2834;
			bi.biYPelsPerMeter = 2834;

			IntPtr ppvBits;
			IntPtr hOldObj;
			IntPtr hBitmap = CreateDIBSection(hdc, bi, 1, out ppvBits, IntPtr.Zero, 0);
			IntPtr hMemDC = CreateCompatibleDC(hdc);
			hOldObj = SelectObject(hMemDC, hBitmap);
			DrawIconEx(hMemDC, 0, 0, hIcon, 0, 0, 0, 0, DI_Flags.DI_IMAGE);
			SelectObject(hMemDC, hOldObj);
			
			// save first icon
			binWriter.Write((short)0);
			// After the reserved zero come type 1 and an image count of 1; the single directory
			// entry then gives width, height, colour count 0, a reserved byte, one plane and 8
			// bits per pixel.
			binWriter.Write((short)1);
			binWriter.Write((short)1);
			binWriter.Write((byte)cx);
			binWriter.Write((byte)cy);
			binWriter.Write((byte)0);
			binWriter.Write((byte)0);
			binWriter.Write((UInt16)1);
			binWriter.Write((UInt16)8);
			// The size field sits at offset 14, after the 6-byte file header and 8 bytes of the
			// entry; it and the 4-byte offset end the entry, so image data starts at 22.
			int imageSizePos = (int)ms.Position;
			int imageSize = Marshal.SizeOf(typeof(BITMAPINFOHEADER));
			binWriter.Write((UInt32)(0));		// Write place holder for imageSize later,  For setting this properly later.
			binWriter.Write((UInt32)(imageSizePos + 8));	//  Image Offset   

			int[] palette = new int[256];
			IntPtr defaultPaletteHandle = GetStockObject(DEFAULT_PALETTE);

			uint nColors = GetPaletteEntries(defaultPaletteHandle, 0, 256, palette);
			imageSize += (int)nColors * 4;



			// PREPARE HEADER
			binWriter.Write(bi.biSize);
			binWriter.Write(bi.biWidth);
			// Height is doubled because the image stacks the colour and mask bitmaps.
			binWriter.Write(bi.biHeight * 2);
			binWriter.Write(bi.biPlanesAndBitcount);
			binWriter.Write(bi.biCompression);
			binWriter.Write(bi.biSizeImage);
			binWriter.Write(bi.biXPelsPerMeter);
			binWriter.Write(bi.biYPelsPerMeter);
			binWriter.Write(nColors);	//Colors Used
			binWriter.Write(0);                    //impColors

			// PREPARING PALETTE - for low res devices
			for (int i = 0; i < nColors; i++)
			{
				// Each entry is written blue, green, red, zero, as a DIB colour table expects; the
				// int holds red in its low byte and blue in bits 16 to 23.
				binWriter.Write((byte)((palette[i] >> 16) & 0xFF));
				binWriter.Write((byte)((palette[i] >> 8) & 0xFF));
				binWriter.Write((byte)(palette[i] & 0xFF));
				binWriter.Write((byte)(0));
			}

			// SAVE COLOR IMAGE
			byte[] data = new byte[bi.biSizeImage];
			Marshal.Copy(ppvBits, data, 0, (int)bi.biSizeImage);
			binWriter.Write(data, 0, (int)bi.biSizeImage);
			imageSize += (int)bi.biSizeImage;

			// SAVE MASK IMAGE
			bi.biPlanesAndBitcount = (1 << 16) | 1;
			// The mask is 1 bit per pixel: a 32-pixel row is (32 + 31) & ~31 = 32 bits, 4 bytes,
			// so 128 in all; at 64 pixels it is 8 bytes per row, 512. The changed bi shapes the
			// next DIB.
			bi.biSizeImage = (uint)((((cx + 31) & ~31) >> 3) * cy);
			IntPtr hMaskBitmap = CreateDIBSection(hdc, bi, 0, out ppvBits, IntPtr.Zero, 0);
			hOldObj = SelectObject(hMemDC, hMaskBitmap);
			DrawIconEx(hMemDC, 0, 0, hIcon, 0, 0, 0, 0, DI_Flags.DI_MASK);
			SelectObject(hMemDC, hOldObj);

			data = new byte[bi.biSizeImage];
			Marshal.Copy(ppvBits, data, 0, (int)bi.biSizeImage);
			binWriter.Write(data, 0, (int)bi.biSizeImage);
			imageSize += (int)bi.biSizeImage;

			// Seek back and add image size
			binWriter.BaseStream.Position = imageSizePos;
			binWriter.Write((UInt32)(imageSize));


			DeleteObject(hBitmap);
			DeleteObject(hMaskBitmap);
			DeleteDC(hMemDC);
			ReleaseDC(IntPtr.Zero, hdc);



			return ms.ToArray();
		}

		public static Icon GetIconFromShortcut(string filename)
		{
			// Room for SHFILEINFO: icon handle, index and attributes at 4 bytes each, then 260 and
			// 80 two-byte characters; the handle is read from the first 4 bytes.
			byte[] SHFILEINFO = new byte[4 + 4 + 4 + 2 * 260 + 2 * 80];
			SHGetFileInfo(filename, 0, SHFILEINFO, (uint)SHFILEINFO.Length, SHGFI_ICON);
			IntPtr hIcon = new IntPtr(BitConverter.ToInt32(SHFILEINFO, 0));
			// GetIcon must run before DestroyIcon because it needs the live handle; the Icon is
			// built from the copied bytes, so it stays valid afterwards.
			Icon icon = new Icon(new MemoryStream(GetIcon(hIcon, false)));
			DestroyIcon(hIcon);
			return icon;
		}

		public static Bitmap GetIconFromShortcut(string filename, System.Drawing.Color TransparentColor, bool largeIcons)
		{
			byte[] SHFILEINFO = new byte[4 + 4 + 4 + 2 * 260 + 2 * 80];
			SHGetFileInfo(filename, 0, SHFILEINFO, (uint)SHFILEINFO.Length, SHGFI_ICON);
			IntPtr hIcon = new IntPtr(BitConverter.ToInt32(SHFILEINFO, 0));
			Icon icon = new Icon(new MemoryStream(GetIcon(hIcon, largeIcons)));
			DestroyIcon(hIcon);

			if (icon != null)
			{
				// strip any transparent edges if required
				Bitmap bitmap = new Bitmap(icon.Width, icon.Height);
				using (Graphics gfx = Graphics.FromImage(bitmap))
				{
					using (Brush brush = new SolidBrush(TransparentColor))
					{
						gfx.FillRectangle(brush, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
					}
					gfx.DrawIcon(icon, 0, 0);
				}
				icon.Dispose();
				return bitmap;
			}

			return null;

		}

		public static Bitmap GetIconFromShortcut(string filename, System.Drawing.Color TransparentColor)
		{
			byte[] SHFILEINFO = new byte[4 + 4 + 4 + 2 * 260 + 2 * 80];
			SHGetFileInfo(filename, 0, SHFILEINFO, (uint)SHFILEINFO.Length, SHGFI_ICON);
			IntPtr hIcon = new IntPtr(BitConverter.ToInt32(SHFILEINFO, 0));
			Icon icon = new Icon(new MemoryStream(GetIcon(hIcon, false)));
			DestroyIcon(hIcon);

			if (icon != null)
			{
				// strip any transparent edges if required
				Bitmap bitmap = new Bitmap(icon.Width, icon.Height);
				using (Graphics gfx = Graphics.FromImage(bitmap))
				{
					using (Brush brush = new SolidBrush(TransparentColor))
					{
						gfx.FillRectangle(brush, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
					}
					gfx.DrawIcon(icon, 0, 0);
				}
				icon.Dispose();
				return bitmap;
			}

			return null;

		}

		public static Bitmap GetIconFromShortcut(string filename, int width, int height)
		{
			// The 32-pixel icon is centred in the requested size: in 48 by 48 it lands at (8, 8);
			// a smaller bitmap gives negative offsets and crops the icon.
			Bitmap bitmap = new Bitmap(width, height);

			byte[] SHFILEINFO = new byte[4 + 4 + 4 + 2 * 260 + 2 * 80];
			SHGetFileInfo(filename, 0, SHFILEINFO, (uint)SHFILEINFO.Length, SHGFI_ICON);
			IntPtr hIcon = new IntPtr(BitConverter.ToInt32(SHFILEINFO, 0));
			Icon icon = new Icon(new MemoryStream(GetIcon(hIcon, false)));
			DestroyIcon(hIcon);

			if (icon != null)
			{
				//centre icon in image

				using (Graphics gfx = Graphics.FromImage(bitmap))
				{
					gfx.DrawIcon(icon, (width - icon.Width) / 2, (height - icon.Height) / 2);
				}
				icon.Dispose();
				return bitmap;
			}
			return null;


		}


	}
}
