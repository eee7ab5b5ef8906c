/*
 * Checks drawing of images with an alpha channel. One test loads an AlphaImage from a PNG and
 * blends it onto a surface. The other shows an icon-pack PNG as a list row's icon under each
 * transparency style. Png writes a 10 by 10 PNG filled with one colour, giving both tests a known
 * source.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using AlphaPng;
using Scroller;
using Xunit;
using KListItem = Scroller.KListControl.KListItem;

namespace TouchLaunch.Tests
{
    /// <summary>
    /// Images with alpha through the imaging stand-in: AlphaImage, and icon-pack icons on the list.
    /// </summary>
    public class ImagingTests
    {
        static string Png(string path, Color color)
        {
            using (Bitmap image = new Bitmap(10, 10, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(image)) { g.Clear(color); }
                image.Save(path, ImageFormat.Png);
            }
            return path;
        }

        [Fact]
        public void AlphaImageBlendsOverTheSurfaceAtTheRect()
        {
            // Half-transparent red (alpha 128) over blue gives about 255 × 128/255 ≈ 128 red and
            // 255 × 127/255 ≈ 127 blue, hence the ranges around those values.
            string file = Png(Path.GetTempFileName(), Color.FromArgb(128, 255, 0, 0));
            AlphaImage image = AlphaImage.CreateFromFile(file);
            File.Delete(file);
            Assert.Equal(new Size(10, 10), image.Size);
            using (Bitmap surface = new Bitmap(40, 40))
            {
                using (Graphics g = Graphics.FromImage(surface))
                {
                    g.Clear(Color.Blue);
                    // The rectangle covers x 20 to 49 and y 5 to 19. (15,10) lies to its left and
                    // (25,20) lies just below its last row, so both stay blue.
                    image.Draw(g, new Rectangle(20, 5, 30, 15));
                }
                Color blended = surface.GetPixel(25, 10);
                Assert.InRange(blended.R, 120, 136);
                Assert.InRange(blended.B, 119, 135);
                Assert.Equal(Color.Blue.ToArgb(), surface.GetPixel(15, 10).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), surface.GetPixel(25, 20).ToArgb());
            }
        }

        [Theory]
        [InlineData(KListControl.TransparencyStyle.Full)]
        [InlineData(KListControl.TransparencyStyle.Real)]
        [InlineData(KListControl.TransparencyStyle.Simulated)]
        [InlineData(KListControl.TransparencyStyle.Simulated_Black_BG)]
        public void IconPackIconIsDrawnOnItsRowInEveryStyle(KListControl.TransparencyStyle style)
        {
            string pack = Path.Combine(Device.ExeFolder, "iconpacks", "Test");
            Directory.CreateDirectory(pack);
            try
            {
                using (mainForm form = Device.NewForm())
                {
                    List<KListItem> programs = Device.Get<List<KListItem>>(form, "allPrograms");
                    // The PNG is named after the second program's text, so only row 1 should take
                    // the green icon while row 2 keeps its own.
                    Png(Path.Combine(pack, programs[1].Text + ".png"), Color.FromArgb(255, 0, 200, 0));
                    KListControl list = Device.Get<KListControl>(form, "mainList");
                    list.IconTransparency = style;
                    // The pack is set first, then programs are read again and the list rebuilt, so
                    // the new icon reaches the rows.
                    Device.Set(form, "iconspack", "Test");
                    Device.Call(form, "readPrograms");
                    Device.Call(form, "buildList");

                    Bitmap picture = list.ForegroundImage;
                    // The point is half a row in from the right edge, in the middle of row 1,
                    // where the test expects the icon.
                    int x = list.Width - list.ItemHeight / 2, y = list.ItemHeight + list.ItemHeight / 2;
                    Assert.Equal(Color.FromArgb(0, 200, 0).ToArgb(), picture.GetPixel(x, y).ToArgb());
                    Assert.NotEqual(Color.FromArgb(0, 200, 0).ToArgb(), picture.GetPixel(x, y + list.ItemHeight).ToArgb());

                    // With icons off and the list refreshed, the same pixel must lose the green.
                    list.ShowIcons = false;
                    list.Refresh();
                    Assert.NotEqual(Color.FromArgb(0, 200, 0).ToArgb(), list.ForegroundImage.GetPixel(x, y).ToArgb());
                }
            }
            finally
            {
                // The pack folder is deleted in finally, so it goes even when an assertion fails.
                Directory.Delete(pack, true);
            }
        }
    }
}
