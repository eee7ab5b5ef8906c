/*
 * Declares the native AlphaBlend function from coredll.dll through P/Invoke. It takes a
 * destination and a source device context, a rectangle on each, and a BlendFunction value that
 * controls how the source is blended in.
 */
using System;
using System.Runtime.InteropServices;

namespace AlphaPng
{

    /// <summary>
    /// Wrapper class for the platform APIs
    /// </summary>
    public class PlatformAPIs
    {
        [DllImport("coredll.dll")]
        public static extern int AlphaBlend(
            IntPtr hdcDest,
            int xDest,
            int yDest,
            int cxDest,
            int cyDest,
            IntPtr hdcSrc,
            int xSrc,
            int ySrc,
            int cxSrc,
            int cySrc,
            BlendFunction blendFunction);
    }
}
