/*
 * Wraps a native imaging IImage so a picture, loaded from a file or an embedded assembly resource,
 * can be drawn onto a Graphics surface. Each factory method creates a new instance, gets the
 * IImage from an imaging factory and passes it to SetImage, which stores it and caches its pixel
 * size for Size. Draw uses the stored image, so it relies on one of the factory methods having run
 * first.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace AlphaPng
{
    public sealed class AlphaImage
    {
        private IImage _image;
        private Size _size;

        public static AlphaImage CreateFromFile(string path)
        {
            AlphaImage result = new AlphaImage();
            result.SetImage(CreateIImageFromFile(path));
            return result;
        }

        public static AlphaImage CreateFromAssemblyResource(System.Reflection.Assembly assembly, string resourceName)
        {
            AlphaImage result = new AlphaImage();
            result.SetImage(CreateIImageFromAssemblyResource(assembly, resourceName));
            return result;
        }

        private void SetImage(IImage image)
        {
            _image = image;
            ImageInfo info;
            _image.GetImageInfo(out info);
            // The size is read once here, so Size never calls into the image again.
            _size = new Size((int)info.Width, (int)info.Height);
        }

        private static IImagingFactory CreateIImagingFactory()
        {
            // A new factory is created for every load. Nothing here keeps it past the call that
            // created it.
            // Mono has no COM, so this is the stand-in for the device's factory.
            return new Imaging.ImagingFactory();
        }

        private static IImage CreateIImageFromFile(string path)
        {
            IImagingFactory factory = CreateIImagingFactory();
            IImage image;
            factory.CreateImageFromFile(path, out image);
            return image;
        }

        private static IImage CreateIImageFromAssemblyResource(System.Reflection.Assembly assembly, string resourceName)
        {
            IImagingFactory factory = CreateIImagingFactory();
            IImage image;
            System.IO.MemoryStream resource = (System.IO.MemoryStream)(assembly.GetManifestResourceStream(resourceName));
            byte[] data = resource.GetBuffer();
            // GetBuffer can return an array longer than the resource, so the data length comes
            // from resource.Length.
            factory.CreateImageFromBuffer(data, (uint)resource.Length, BufferDisposalFlag.BufferDisposalFlagNone, out image);
            return image;
        }

        public void Draw(Graphics surface, Rectangle destination)
        {
            // The image draws through a device context, so the surface's handle is borrowed here
            // and released after drawing.
            IntPtr hDC = surface.GetHdc();
            _image.Draw(hDC, ref destination, IntPtr.Zero);
            surface.ReleaseHdc(hDC);
        }


        public System.Drawing.Size Size
        {
            get { return _size; }
        }
    }
}
