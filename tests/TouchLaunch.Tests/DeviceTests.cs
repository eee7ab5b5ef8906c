/*
 * Runs the main form's device-facing code against a temporary folder that serves as the Start
 * Menu. The constructor creates the folder for each test, and Dispose deletes it with the form
 * after each test. Shortcut writes fixed text into a named file there. Scan points the form's
 * startPath at the folder, runs readPrograms and returns the allPrograms list that call fills.
 * Other tests use the Windows folder, the help files and iconcache.dat beside the executable,
 * recording shell launches through Device.RecordShell.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BitmapTools;
using Filetools;
using T_ContextMenuNS;
using Xunit;
using KListItem = Scroller.KListControl.KListItem;

namespace TouchLaunch.Tests
{
    /// <summary>
    /// What the program asks of the device: the Start Menu, the shell, \Windows, icons and
    /// minimizing.
    /// </summary>
    public class DeviceTests : IDisposable
    {
        readonly mainForm form = Device.NewForm();
        /// <summary>
        /// The GUID suffix gives each test instance its own folder, so no test sees another's
        /// shortcuts.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "startmenu" + Guid.NewGuid().ToString("N"));

        public DeviceTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            form.Dispose();
            Directory.Delete(folder, true);
        }

        string Shortcut(string name)
        {
            string path = Path.Combine(folder, name);
            // Every shortcut gets the same content, so anything that differs between them comes
            // from the name or the folder.
            File.WriteAllText(path, "17#\"\\usr\\bin\\xlogo\"");
            return path;
        }

        List<KListItem> Scan()
        {
            Device.Set(form, "startPath", folder);
            Device.Call(form, "readPrograms");
            return Device.Get<List<KListItem>>(form, "allPrograms");
        }

        [Fact]
        public void StartMenuScanIsSortedWithoutIconLnkAndExcludedNames()
        {
            foreach (string name in new[] { "b.lnk", "Remove Programs.lnk", "icon.lnk", "A.lnk", "notes.txt" }) { Shortcut(name); }
            Directory.CreateDirectory(Path.Combine(folder, "Games"));
            Shortcut("Games/Chess.lnk");
            // The scan reaches into subfolders, keeps only .lnk files, drops icon.lnk and Remove
            // Programs.lnk, and strips the extension. The order A, b, Chess shows the sort ignores
            // case, since an ordinal sort would put Chess before b.
            Assert.Equal(new[] { "A", "b", "Chess" }, Scan().Select(item => item.Text).ToArray());

            FileList<MyFileInfo> listed = new FileList<MyFileInfo>();
            // The exclude list removes b.lnk and Chess.lnk, and the *.lnk pattern drops notes.txt.
            // Unlike the scan, BuildList keeps icon.lnk and Remove Programs.lnk. The names are
            // sorted before comparing, so BuildList's own order is not checked.
            listed.BuildList(folder, 0, "*.lnk", new List<string> { "b.lnk", "Chess.lnk" });
            Assert.Equal(new[] { "A.lnk", "icon.lnk", "Remove Programs.lnk" }, listed.Select(file => file.GetName()).OrderBy(name => name).ToArray());
        }

        [Fact]
        public void ReplaceFolderViewPutsBothFilesIntoWindowsAndTakesThemOut()
        {
            // Both files are deleted first so the first call installs them. The second call, made
            // on the installed pair, must remove both.
            foreach (string file in new[] { "/Windows/folderview.exe", "/Windows/folderview.cfg" }) { File.Delete(file); }
            Device.Call(form, "ReplaceFolderView");
            Assert.Equal(File.ReadAllText(Path.Combine(Device.ExeFolder, "settings", "folderview.exe")), File.ReadAllText("/Windows/folderview.exe"));
            Assert.Equal(Device.ExeFolder + @"\TouchLaunch.exe", File.ReadAllText("/Windows/folderview.cfg").Trim());
            Device.Call(form, "ReplaceFolderView");
            Assert.False(File.Exists("/Windows/folderview.exe"));
            Assert.False(File.Exists("/Windows/folderview.cfg"));
        }

        [Fact]
        public void HelpFilesAndAboutLinksGoToTheShell()
        {
            string log = Device.RecordShell();
            T_MenuItem help = new T_MenuItem();
            // The item's text is the name of the first file in the help folder, so the handler is
            // given a real file to open.
            help.Text = Directory.GetFiles(Path.Combine(Device.ExeFolder, "help")).Select(Path.GetFileName).First();
            Device.Call(form, "menuHelpItem_Click", help, EventArgs.Empty);
            using (AboutDialog about = new AboutDialog(form, "1", "Dark.xml"))
            {
                Device.Call(about, "Donate", about, EventArgs.Empty);
                Device.Call(about, "GoToXdaDev", about, EventArgs.Empty);
                about.Controls.Remove(about.Controls.OfType<AlphaPng.AlphaImageControl>().Single());
            }
            // The three calls run side by side, so they are recorded in any order.
            string[] calls = Device.Recorded(log).Split('\n');
            Assert.Contains(Device.ExeFolder + @"\help\" + help.Text, calls);
            Assert.Contains(calls, call => call.StartsWith("https://www.paypal.com/"));
            Assert.Contains(calls, call => call.StartsWith("http://forum.xda-developers.com/"));
        }

        [Fact]
        public void ShortcutsGetDifferentIconsOfTheAskedSize()
        {
            // The unusual background colour tells the untouched corner, which must equal it at
            // (1,1), from the drawn centre at (16,16), which must not.
            Color back = Color.FromArgb(1, 2, 3);
            Bitmap clock = Icontools.Icontools.GetIconFromShortcut(Shortcut("Clock.lnk"), back, false);
            Bitmap eyes = Icontools.Icontools.GetIconFromShortcut(Shortcut("Eyes.lnk"), back, false);
            Bitmap large = Icontools.Icontools.GetIconFromShortcut(Shortcut("Clock.lnk"), back, true);
            Assert.Equal(new Size(32, 32), clock.Size);
            Assert.Equal(new Size(64, 64), large.Size);
            Assert.Equal(back.ToArgb(), clock.GetPixel(1, 1).ToArgb());
            Assert.NotEqual(back.ToArgb(), clock.GetPixel(16, 16).ToArgb());
            Assert.NotEqual(clock.GetPixel(16, 16), eyes.GetPixel(16, 16));
            // The large icon is 64 pixels, so its centre (32,32) must match the small icon's
            // centre (16,16).
            Assert.Equal(clock.GetPixel(16, 16), large.GetPixel(32, 32));
        }

        [Fact]
        public void CachedIconsAreWrittenToIconcacheAndReadFromIt()
        {
            string cache = Path.Combine(Device.ExeFolder, "iconcache.dat");
            using (new Restore("iconcache.dat"))
            {
                // The cache is deleted so the first Scan must extract the icons and write a new
                // file. Restore puts the old file back afterwards.
                File.Delete(cache);
                string clock = Shortcut("Clock.lnk");
                Shortcut("Eyes.lnk");
                Device.Set(form, "useCachedIcons", true);
                Color extracted = Scan()[0].Icon.GetPixel(16, 16);

                BitmapCache<string, Bitmap> written = new BitmapCache<string, Bitmap>();
                written.ReadCacheFromFile(cache);
                // Keys are full shortcut paths in scan order, Clock before Eyes.
                Assert.Equal(new[] { clock, Path.Combine(folder, "Eyes.lnk") }, written.Keys.ToArray());
                Assert.Equal(extracted, written[clock].GetPixel(16, 16));

                // Painting the cached Clock icon red and writing it back shows that the next Scan
                // takes its icon from the cache, not from the shortcut.
                written[clock].SetPixel(16, 16, Color.Red);
                written.WriteCacheToFile(cache);
                Assert.Equal(Color.Red.ToArgb(), Scan()[0].Icon.GetPixel(16, 16).ToArgb());

                // A shortcut added after the cache exists must be written into it on the next
                // Scan.
                string added = Shortcut("Mail.lnk");
                Scan();
                BitmapCache<string, Bitmap> updated = new BitmapCache<string, Bitmap>();
                updated.ReadCacheFromFile(cache);
                Assert.Contains(added, updated.Keys);
            }
        }

        [Fact]
        public void CloseKeyMinimizesTheShownForm()
        {
            form.Show();
            Device.Pump(300);
            // After the close item the form must still exist, so closing only minimizes it. The
            // pumps let the show and the minimize run.
            Device.Call(form, "menuItemClose_Click", form, EventArgs.Empty);
            Device.Pump(300);
            Assert.False(form.IsDisposed);
        }
    }
}
