/*
 * Checks the settings.cfg, skin and language files beside the executable by reading them with the
 * program's own parsers. It also checks that settings written back are read again the same way.
 * Every listed choice is parsed into the enum or format the program expects, so a choice the code
 * cannot handle fails here. The options test drives the options screen by taps and saves, with
 * Restore putting settings.cfg back afterwards. The skin is read at two supported sizes and at one
 * it refuses, and each language file must name every menu and setting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AppSettingsNS;
using Languages;
using Scroller;
using Skins;
using TransparentObjects;
using Xunit;

namespace TouchLaunch.Tests
{
    /// <summary>
    /// The settings, skin and language files beside the exe, as the program reads them.
    /// </summary>
    public class DataFileTests
    {
        /// <summary>
        /// These keys are only read, not compared, so they are covered only as far as reading them
        /// can fail.
        /// </summary>
        static readonly string[] Strings = { "Language", "SkinFile", "IconTransParencyStyle", "Iconpack", "AbcGridSize", "AcbGridWritingDirection", "AcbGridWidth", "LetterBarLocation", "ActionOnFirstTap", "ActionOnClosing", "StartingCategory", "CustomFolder" };
        static readonly string[] Bools = { "UseTodaysBackGround", "ShowIcons", "CachedIcons", "UseAbcGrid", "OverrideLetterBarLocation", "CloseAfterLaunch", "ChangeCategoryAfterDeactived", "UseOnlyCustomFolder", "ReplaceFolderView" };

        static AppSettings ReadSettings()
        {
            AppSettings settings = new AppSettings();
            settings.ReadFromFile(Device.ExeFolder + @"\settings.cfg");
            return settings;
        }

        static List<string> Choices(AppSettings settings, string key)
        {
            // Single fails the test when the key is missing or appears twice. 11 is the length of
            // StringList(, so for StringList(Minimize,Close) the text up to the next ) is
            // Minimize,Close, which is then split on commas.
            string rest = settings.settings_.Single(s => s.Key == key).RestOfLine;
            string list = rest.Substring(rest.IndexOf("StringList(") + 11);
            return AppSettings.parseElementsFromString(list.Substring(0, list.IndexOf(')')), ',');
        }

        [Fact]
        public void SettingsHoldEveryKeyWithItsTypeAndChoicesTheCodeParses()
        {
            AppSettings settings = ReadSettings();
            foreach (string key in Strings) { settings.GetString(key); }
            foreach (string key in Bools) { settings.GetBoolean(key); }
            Assert.Equal(10, settings.GetInt("ShowLetterBar_MinItemsOnList"));
            Assert.Equal("Dark.xml", settings.GetString("SkinFile"));
            Assert.Equal("All Programs", settings.GetString("StartingCategory"));

            foreach (string choice in Choices(settings, "IconTransParencyStyle")) { Enum.Parse(typeof(KListControl.TransparencyStyle), choice, true); }
            foreach (string choice in Choices(settings, "ActionOnFirstTap")) { Enum.Parse(typeof(KListControl.Action), choice, true); }
            // Letter bar choices are single words that must name a member once joined to Top. For
            // example, Left must give TopLeft.
            foreach (string choice in Choices(settings, "LetterBarLocation")) { Enum.Parse(typeof(ContentAlignment), "Top" + choice, true); }
            Assert.Contains("From left to right", Choices(settings, "AcbGridWritingDirection"));
            // Grid sizes must look like 5x6, and widths must be exactly two digits followed by a
            // percent sign.
            Assert.All(Choices(settings, "AbcGridSize"), choice => Assert.Matches(@"^\d+x\d+$", choice));
            Assert.All(Choices(settings, "AcbGridWidth"), choice => Assert.Matches(@"^\d\d%$", choice));
            Assert.Equal(new List<string> { "Minimize", "Close" }, Choices(settings, "ActionOnClosing"));
        }

        [Fact]
        public void OptionsSaveATappedChoiceAndReportItsActionsAndSetOnlyGoesBackToFalse()
        {
            using (new Restore("settings.cfg"))
            using (mainForm form = Device.NewForm())
            using (SlaveDialog dialog = new SlaveDialog(form))
            {
                OptionList options = new OptionList(dialog, @"\settings.cfg");
                options.Size = dialog.ClientSize;
                dialog.Controls.Add(options);
                options.MakeAll();
                options.Reset();
                dialog.Show();
                options.Focus();
                // Pumping lets the shown dialog lay out before the taps. SettingItemHeight is read
                // afterwards, so row positions use the laid-out height.
                Device.Pump(200);
                int row = options.SettingItemHeight;
                // General is open: its fifth row is CloseAfterLaunch; then Appearance opens, and
                // its eighth row is the one-shot FlushIconCache.
                Device.Tap(options, 10, 4 * row + 5);
                Device.Tap(options, 10, 8 * row + 5);
                // Row 15 is the Appearance header at row 8 plus seven rows. Each y adds 5 pixels,
                // so every tap lands inside its row rather than on a border.
                Device.Tap(options, 10, 15 * row + 5);
                // A label too wide for its row, with no space to break at, is still drawn.
                object closeAfterLaunch = Device.Get<System.Collections.IList>(options, "items")[4];
                // Forty W's with no space give the label no place to break. Render only has to
                // draw it without throwing.
                Device.Set(closeAfterLaunch, "text_", new string('W', 40));
                using (Bitmap picture = new Bitmap(options.Width, options.Height))
                using (Graphics g = Graphics.FromImage(picture)) { Device.Call(closeAfterLaunch, "Render", g, 0); }
                // SaveToFile returns the follow-up actions the taps call for, in this order.
                List<string> actions = options.SaveToFile(@"\settings.cfg", false);
                dialog.Close();

                Assert.Equal(new List<string> { "RefreshList", "FlushIcons", "ScanFolders" }, actions);
                AppSettings saved = ReadSettings();
                // The tapped CloseAfterLaunch saves as false, the one-shot FlushIconCache is back
                // to false, and the Appearance header is saved as -.
                Assert.False(saved.GetBoolean("CloseAfterLaunch"));
                Assert.False(saved.GetBoolean("FlushIconCache"));
                Assert.Equal("-", saved.GetString("Appearance"));
            }
        }

        [Fact]
        public void SettingsWriteFontsAndColorsInTheFormTheyAreReadIn()
        {
            // This is a round trip through a temporary file. Font(name,size,style) and
            // Color(r,g,b) must be written so that a second read gives the same size, style and
            // colour.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "Title:Font(Arial,12,Bold)\nShade:Color(10,20,30)\n");
            AppSettings settings = new AppSettings();
            settings.ReadFromFile(file);
            settings.WriteToFile(file, false);
            AppSettings saved = new AppSettings();
            saved.ReadFromFile(file);
            File.Delete(file);
            Assert.Equal(12f, saved.GetFont("Title").Size);
            Assert.Equal(FontStyle.Bold, saved.GetFont("Title").Style);
            Assert.Equal(Color.FromArgb(10, 20, 30), saved.GetColor("Shade"));
        }

        [Theory]
        [InlineData(240, 320, 40, 19)]
        [InlineData(480, 640, 80, 38)]
        public void SkinHoldsEveryKeyAtBothSizes(int width, int height, int itemHeight, int letterBar)
        {
            string file = Device.ExeFolder + @"\skins\Dark.xml";
            Skin skin = new Skin();
            skin.readFile(file, width, height);
            // The skin file is closed once read, also when it is refused below.
            File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            skin.BuildSkin();
            foreach (string font in new[] { "DefaultFont", "ListFont", "LetterBarFont", "LetterGridFont", "LetterHeaderFont", "CategoryNameFont" }) { skin.GetFont(font); }
            foreach (string color in new[] { "DefaultFont", "ListFont", "LetterBarFont", "LetterHeaderFont", "CategoryNameFont", "ListLineColor", "BorderColor", "SelectionColor", "BackGroundColor", "LetterHeaderBackGroundColor" }) { skin.GetColor(color); }
            Assert.True(skin.GetBoolean("UseRelativeDistants"));
            Enum.Parse(typeof(ContentAlignment), "Top" + skin.GetString("LetterBarDefaultPositition"), true);
            Enum.Parse(typeof(ContentAlignment), "Top" + skin.GetString("CategoryNameAlign"), true);
            Point resolution = new Point(width, height);
            Assert.InRange(skin.GetRelativePoint("LetterHeaderLocation", resolution).X, 0, width);
            skin.GetRelativePoint("LetterBarTextLocationL", resolution);
            skin.GetRelativePoint("LetterBarTextLocationR", resolution);
            // ListItemHeight is rounded down to tens before comparing, so at height 320 anything
            // from 40 to 49 passes. LetterBarWidth must be exact: 19 at width 240 and 38 at width
            // 480.
            Assert.Equal(itemHeight, skin.GetRelativeInt("ListItemHeight", height) / 10 * 10);
            Assert.Equal(letterBar, skin.GetRelativeInt("LetterBarWidth", width));
            skin.GetRelativeInt("ListLeftMargin", width);
            skin.GetRelativeInt("ListRightMargin", width);

            Bitmap background = skin.GetBitmap("BackGround");
            Bitmap darker = skin.GetBitmap("MenuBackGround");
            Assert.Equal(new Size(width, height), background.Size);
            // MenuBackGround must be darker than BackGround at the same pixel. This skin has no
            // ListSelectedItem bitmap.
            Assert.True(darker.GetPixel(10, 10).GetBrightness() < background.GetPixel(10, 10).GetBrightness());
            Assert.Null(skin.GetBitmap("ListSelectedItem"));
            skin.Dispose();

            // 320 by 240 swaps width and height, and the skin refuses that screen with this exact
            // message. The exclusive open that follows shows the refused read also closed the
            // file.
            Exception unsupported = Assert.Throws<Exception>(() => new Skin().readFile(Device.ExeFolder + @"\skins\Dark.xml", 320, 240));
            Assert.Equal("Chosen skin doesn't support your screen.", unsupported.Message);
            File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Theory]
        [InlineData("English.lng")]
        [InlineData("German.lng")]
        public void LanguageNamesEveryMenuAndSetting(string file)
        {
            // Every menu name and every key in settings.cfg, headers included, must have an entry.
            // The key is passed as the message, so a failure names the missing one.
            SortedList<string, string> language = Language.ReadFromFile(Device.ExeFolder + @"\languages\" + file);
            foreach (string key in new[] { "Close", "Menu", "Categories", "Options", "Help", "About", "Exit", "Run", "CopyToCategory", "RemoveFromCategory" })
            {
                Assert.True(language.ContainsKey(key), key);
            }
            foreach (AppSettings.Setting setting in ReadSettings().settings_)
            {
                Assert.True(language.ContainsKey(setting.Key), setting.Key);
            }
        }
    }
}
