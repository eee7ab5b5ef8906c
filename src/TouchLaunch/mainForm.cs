/*
 * Builds a touch launcher window that lists the .lnk shortcuts of the Start Menu folder, and
 * optionally of a custom folder, as a scrolling list filtered by categories that are read from
 * text files. The constructor runs a fixed sequence: categories first, then settings, which pick a
 * starting category from them, then the skin, which sizes the form and list, then the programs,
 * which use the skin's background and row height, then the menus and their translated texts, and
 * last the visible list. Sideways gestures switch category, and the letter bar or letter grid
 * scrolls to a letter. A context menu runs, copies or removes an item. Category edits stay in
 * memory in shortcutlists until the form closes, when writeCategories writes each list back to its
 * file, and the settings dialog reports which parts changed so only those steps are rerun.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using T_ContextMenuNS;
using abcGrid;
using abcScroll;
using Scroller;
using TransparentObjects;
using BitmapTools;
using Skins;
using AppSettingsNS;
using Languages;
using Filetools;
using Icontools;
using KListItem = Scroller.KListControl.KListItem;

namespace TouchLaunch
{
    /// <summary>
    /// Main launcher window; it implements IControlBackground through the three read-only image
    /// properties at the end of the class.
    /// </summary>
    public class mainForm : Form, IControlBackground
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;
        private KListControl mainList;
        private System.Windows.Forms.MenuItem menuItemClose;
        private abcScroll.abcScroll abcIndexer;
        private TransparentLabel overlayIndexShow;
        private abcGrid.abcGrid abcGridIndexer;
        private System.Windows.Forms.MenuItem menuMain;

        /// <summary>
        /// Import of the minimize method
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "ShowWindow")]
        static extern int ShowWindow(IntPtr hWnd, int nCmdShow);
        /// <summary>
        /// 6 is the Win32 show command that minimizes a window without closing it; ShowWindow comes
        /// from coredll.dll, the Windows CE system library.
        /// </summary>
        const int SW_MINIMIZED = 6;

        /// <summary>
        /// Minimizes through ShowWindow on the form's native handle, so the process keeps running
        /// and its loaded lists stay in memory; used by the Close soft key and on deactivation when
        /// the closing action is Minimize.
        /// </summary>
        public void Minimize()
        {
            ShowWindow(this.Handle, SW_MINIMIZED);
        }

        /// <summary>
        /// Version text passed to the About dialog.
        /// </summary>
        private string versionnum = "0.0.4.9";

        /// <summary>
        /// Standardpaths
        /// </summary>
        const string skinSubPath = @"\skins\";
        /// <summary>
        /// Joined to execpath and the chosen pack name in readPrograms to find the icon pack
        /// folder.
        /// </summary>
        const string iconsSubPath = @"\iconpacks\";
        const string categoriesSubPath = @"\categories\";
        const string settingsFileName = "settings.xml";

        //some context menu items
        T_ContextMenu mainMenu = new T_ContextMenu();
        /// <summary>
        /// Items of the context menu opened by the Menu soft key; CreateMainMenu adds them as
        /// Categories, Options, Help, About, Exit, and ReadLanguage relies on those indexes 0 to 4.
        /// </summary>
        T_MenuItem menuItemExit = new T_MenuItem();
        T_MenuItem menuItemAbout = new T_MenuItem();
        T_MenuItem menuItemOptions = new T_MenuItem();
        T_MenuItem menuItemCategories = new T_MenuItem();
        T_MenuItem menuItemHelp = new T_MenuItem();
        const string skinFilePattern = "*.xml";

        //Some paths
        string execpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Falls back to the fixed \Windows\Start Menu folder when the special-folder lookup
        /// returns an empty string.
        /// </summary>
        string startPath = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) != "" ? Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) : @"\Windows\Start Menu";
        /// <summary>
        /// Extra folder scanned for shortcuts in readPrograms; empty means none. Filled from the
        /// CustomFolder setting.
        /// </summary>
        string customPath = "";
        /// <summary>
        /// Ends with a backslash, so folderview.cfg and folderview.exe are appended to it directly.
        /// </summary>
        string settingsPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\settings\\";
        /// <summary>
        /// Has no trailing backslash, so writeCategories adds one before each file name.
        /// </summary>
        string categoriesPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\categories";

        //settings defaults
        string skinFile = "Dark.xml";
        string iconspack = "None";
        bool minimizeOnClosing = true;
        bool closeAfterLaunch = true;
        /// <summary>
        /// The letter bar is shown only when the current list holds more items than this.
        /// </summary>
        int abc_list_item_min = 10;
        bool showIcons = true;
        string startCategory = "";
        bool returnStartCategory = true;
        string currentLanguage = "English.lng";
        /// <summary>
        /// lang_allProg is not read from the language file, so the first category always keeps this
        /// name and buildList can compare against it.
        /// </summary>
        string lang_run = "Run";
        string lang_cptoct = "Copy to Category";
        string lang_rmfromct = "Remove from Category";
        string lang_allProg = "All Programs";
        /// <summary>
        /// Category names in display order; index 0 is always lang_allProg, which showContext and
        /// the starting-category fallback rely on.
        /// </summary>
        List<string> categories = new List<string>();

        //mainWindowItems
        private Bitmap background = null;
        private Bitmap darkerbackground = null;
        private Bitmap brighterbackground = null;
        bool useTodaysBg = false;
        Font CategoryNameLabelFont = new Font("Tahoma", 20, FontStyle.Bold);
        Color CategoryNameLabelFontColor = Color.WhiteSmoke;

        /// <summary>
        /// Set once writeCategories has written the files; later calls then write nothing.
        /// </summary>
        bool settingsSaved = false;
        bool useAbcGrid = false;
        bool useOnlyCustomFolder = false;
        bool showTasks = false;
        ContentAlignment CategoryNameAlign = ContentAlignment.TopCenter;
        bool excludeFiles = false;
        bool overrideLetterBarDefault = false;
        bool useCachedIcons = false;
        ContentAlignment overridedLetterBarLoc = ContentAlignment.TopCenter;
        Point CategoryNameLabelLocation = new Point(0, 0);
        /// <summary>
        /// Index into categories of the list being shown; buildList reads it and the gesture, menu,
        /// settings and deactivation handlers change it.
        /// </summary>
        int currentCategory = 0;
        /// <summary>
        /// True while this form shows one of its own modal dialogs, so mainForm_Deactivated does
        /// not minimize or close the launcher behind it.
        /// </summary>
        bool otherDialogOn = false;

        /// <summary>
        /// Every shortcut found by readPrograms as a list item, in name order; buildList shows all
        /// of them or only those named in the current category.
        /// </summary>
        List<KListItem> allPrograms = null;
        /// <summary>
        /// Maps a category file name to the sorted item texts it holds; the keys are the same
        /// strings as in categories, except lang_allProg and TaskList, which have no list here.
        /// </summary>
        SortedList<string, List<string>> shortcutlists = null;

        /// <summary>
        /// The order of these calls is needed: readSettings picks the start category from the list
        /// readCategories built, skinSetup places the list and letter bar using the settings,
        /// readPrograms samples the skin's background and row height for icon transparency, and
        /// ReadLanguage renames items that CreateMainMenu has already added.
        /// </summary>
        public mainForm()
        {
            background = null;
            this.InitializeComponent();
            this.readCategories();
            this.readSettings();
            this.skinSetup(execpath + skinSubPath + skinFile);
            this.readPrograms();
            this.CreateMainMenu();
            this.ReadLanguage();
            this.buildList();

        }

        /// <summary>
        /// Disposes the designer container only on explicit disposal, not when called from the
        /// finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls and wires their events: a tap on the list runs its item and a right
        /// tap opens the context menu, left and right gestures change category, and the letter bar
        /// and grid report hover, choice and cancel. The 240 by 268 size set here is temporary,
        /// because skinSetup later resizes the form to the screen.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItemClose = new System.Windows.Forms.MenuItem();
            this.menuMain = new System.Windows.Forms.MenuItem();
            this.overlayIndexShow = new TransparentLabel();
            this.abcIndexer = new abcScroll.abcScroll();
            this.abcGridIndexer = new abcGrid.abcGrid();
            this.mainList = new KListControl();
            this.SuspendLayout();
            // 
            // mainList
            // 
            this.mainList.MaxVelocity = 15;
            this.mainList.Name = "mainList";
            this.mainList.TabIndex = 1;
            this.mainList.SelectedItemClicked += new EventHandler(this.runShortcut);
            this.mainList.SelectedItemRightClicked += new EventHandler(this.showContext);
            this.mainList.GestureToLeft += new EventHandler(this.PrevCategory);
            this.mainList.GestureToRight += new EventHandler(this.NextCategory);
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItemClose);
            this.mainMenu1.MenuItems.Add(this.menuMain);
            // 
            // menuItemClose
            // 
            this.menuItemClose.Text = "Close";
            this.menuItemClose.Click += new EventHandler(this.menuItemClose_Click);
            // 
            // menuMain
            // 
            this.menuMain.Click += new EventHandler(this.MainMenu_Clicked);
            this.menuMain.Text = "Menu";
            // 
            // overlayIndexShow
            // 
            this.overlayIndexShow.Enabled = false;
            this.overlayIndexShow.Name = "overlayIndexShow";
            this.overlayIndexShow.Text = "A";
            this.overlayIndexShow.TextAlign = ContentAlignment.TopCenter;
            this.overlayIndexShow.Visible = false;
            // 
            // abcIndexer
            // 
            this.abcIndexer.Name = "abcIndexer";
            this.abcIndexer.MouseMove += new MouseEventHandler(this.abchover);
            this.abcIndexer.ValueChanged += new EventHandler(this.abcconfirm);
            this.abcIndexer.Click += new EventHandler(this.abcIndexerClick);
            // 
            // abcGridIndexer
            // 
            this.abcGridIndexer.AnimationSpeed = 10;
            this.abcGridIndexer.Name = "abcGridIndexer";
            this.abcGridIndexer.TabIndex = 0;
            this.abcGridIndexer.Value = 'A';
            this.abcGridIndexer.MouseMove += new MouseEventHandler(this.abcGridhover);
            this.abcGridIndexer.ValueChanged += new EventHandler(this.abcGridconfirm);
            this.abcGridIndexer.Canceled += new EventHandler(this.abcGridCanceled);
            // 
            // mainForm
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.DimGray;
            this.ClientSize = new Size(240, 268);
            // No frame of its own, as on the device: the client area is the form less its menu bar.
            this.FormBorderStyle = FormBorderStyle.None;
            this.Controls.Add(this.abcGridIndexer);
            this.Controls.Add(this.abcIndexer);
            this.Controls.Add(this.overlayIndexShow);
            this.Controls.Add(this.mainList);
            this.Menu = this.mainMenu1;
            this.Name = "mainForm";
            this.Text = "TouchLaunch";
            this.Deactivate += new EventHandler(this.mainForm_Deactivated);
            this.Activated += new EventHandler(this.mainForm_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.mainForm_Closing);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Fills the Menu soft key's context menu; the add order fixes the indexes that
        /// ReadLanguage uses.
        /// </summary>
        private void CreateMainMenu()
        {
            menuItemCategories.Text = "Categories";
            menuItemCategories.Click += new EventHandler(this.menuItemCategories_Click);
            this.mainMenu.MenuItems.Add(menuItemCategories);
            menuItemOptions.Text = "Options";
            menuItemOptions.Click += new EventHandler(this.menuOptions_Click);
            this.mainMenu.MenuItems.Add(menuItemOptions);
            menuItemHelp.Text="Help";
            menuItemHelp.Click+=new EventHandler(this.menuHelp_Click);
            this.mainMenu.MenuItems.Add(menuItemHelp);
            menuItemAbout.Text = "About";
            menuItemAbout.Click += new EventHandler(this.menuAbout_Click);
            this.mainMenu.MenuItems.Add(menuItemAbout);
            menuItemExit.Text = "Exit";
            menuItemExit.Click += new EventHandler(this.menuItemExit_Click);
            this.mainMenu.MenuItems.Add(menuItemExit);
        }

        //read settings from the settings file
        private void readSettings()
        {
            // Reads settings.cfg next to the executable; the parsing below relies on each value
            // being in its expected form, and Int32.Parse or Enum.Parse throw if it is not.
            AppSettings readSettings = new AppSettings();
            readSettings.ReadFromFile(execpath + @"\settings.cfg");

            currentLanguage = readSettings.GetString("Language");
            skinFile = readSettings.GetString("SkinFile");
            useTodaysBg = readSettings.GetBoolean("UseTodaysBackGround");
            showIcons = readSettings.GetBoolean("ShowIcons");
            this.mainList.ShowIcons = showIcons;
            useCachedIcons = readSettings.GetBoolean("CachedIcons");
            // Enum.Parse with ignoreCase true maps the stored text to the list's transparency
            // style.
            mainList.IconTransparency = (KListControl.TransparencyStyle)Enum.Parse(mainList.IconTransparency.GetType(), readSettings.GetString("IconTransParencyStyle"), true);
            iconspack = readSettings.GetString("Iconpack");
            useAbcGrid = readSettings.GetBoolean("UseAbcGrid");
            // Stored as columns x rows: "4x6" gives 4 columns from the text before the x and 6
            // rows from the text after it.
            string abcgridsize = readSettings.GetString("AbcGridSize");
            this.abcGridIndexer.columns = Int32.Parse(abcgridsize.Substring(0, abcgridsize.IndexOf('x')));
            this.abcGridIndexer.rows = Int32.Parse(abcgridsize.Substring(abcgridsize.IndexOf('x') + 1));
            // Only the exact text "From left to right" turns horizontal drawing off; any other
            // value turns it on.
            if (readSettings.GetString("AcbGridWritingDirection") == "From left to right") { this.abcGridIndexer.horizontaldraw = false; } else { this.abcGridIndexer.horizontaldraw = true; }
            // Stored with a trailing percent sign that is cut off: "80%" gives 80, and on a
            // 240-pixel-wide form the grid becomes 192 pixels wide. The form's width at the moment
            // of the call is used.
            int gridWidthPercent = Int32.Parse(readSettings.GetString("AcbGridWidth").Substring(0, readSettings.GetString("AcbGridWidth").Length - 1));
            this.abcGridIndexer.Width = (int)(this.Width * (gridWidthPercent / 100f));
            overrideLetterBarDefault = readSettings.GetBoolean("OverrideLetterBarLocation");
            // Only the horizontal part is stored; prefixing Top turns "Right" into
            // ContentAlignment.TopRight.
            overridedLetterBarLoc = (ContentAlignment)Enum.Parse(ContentAlignment.TopCenter.GetType(), "Top" + readSettings.GetString("LetterBarLocation"), true);
            mainList.FirstTap = (KListControl.Action)Enum.Parse(mainList.FirstTap.GetType(), readSettings.GetString("ActionOnFirstTap"), true);
            closeAfterLaunch = readSettings.GetBoolean("CloseAfterLaunch");
            // Reset first, so any value other than Minimize means closing.
            minimizeOnClosing = false;
            string actionOnClosing = readSettings.GetString("ActionOnClosing");
            if (actionOnClosing == "Minimize") { minimizeOnClosing = true; }
            startCategory = readSettings.GetString("StartingCategory");
            // An unknown or empty starting category falls back to index 0, the all-programs entry,
            // and startCategory is rewritten to that name so mainForm_Deactivated can always find
            // it with IndexOf.
            if (categories.Contains(startCategory))
            {
                currentCategory = categories.IndexOf(startCategory);
            }
            else
            {
                currentCategory = 0;
                startCategory = categories[0];
            }
            returnStartCategory = readSettings.GetBoolean("ChangeCategoryAfterDeactived");
            useOnlyCustomFolder = readSettings.GetBoolean("UseOnlyCustomFolder");
            customPath = readSettings.GetString("CustomFolder");
            abc_list_item_min = readSettings.GetInt("ShowLetterBar_MinItemsOnList");
        }

        /// <summary>
        /// Applies the language file only when it exists, so the English defaults remain otherwise.
        /// A key missing from an existing file makes the SortedList indexer throw
        /// KeyNotFoundException.
        /// </summary>
        private void ReadLanguage()
        {
            FileInfo languageFile = new FileInfo(execpath + @"\languages\" + currentLanguage);
            if (languageFile.Exists)
            {
                SortedList<string, string> language = Language.ReadFromFile(languageFile.FullName);
                // mainMenu1 is the soft-key bar with Close at 0 and Menu at 1; mainMenu is the
                // context menu in the order set by CreateMainMenu.
                this.mainMenu1.MenuItems[0].Text = language["Close"];
                this.mainMenu1.MenuItems[1].Text = language["Menu"];
                this.mainMenu.MenuItems[0].Text = language["Categories"];
                this.mainMenu.MenuItems[1].Text = language["Options"];
                this.mainMenu.MenuItems[2].Text = language["Help"];
                this.mainMenu.MenuItems[3].Text = language["About"];
                this.mainMenu.MenuItems[4].Text = language["Exit"];
                lang_run = language["Run"];
                lang_cptoct = language["CopyToCategory"];
                lang_rmfromct = language["RemoveFromCategory"];
            }

        }

        //raed skin and make necessary changes
        private bool skinSetup(string skinfile)
        {
            // Returns false and leaves the current look unchanged when reading or building the
            // skin fails; the exception message is shown to the user.
            Skin skin = new Skin();

            try
            {
                // The skin is read for the primary screen's full size.
                skin.readFile(skinfile, Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }

            try
            {
                skin.BuildSkin();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }

            // Old bitmaps are released before they are replaced: darkerbackground together with
            // background, and brighterbackground only if set.
            if (background != null)
            {
                background.Dispose();
                darkerbackground.Dispose();
                if (brighterbackground != null)
                {
                    brighterbackground.Dispose();
                }
            }
            background = null;
            darkerbackground = null;
            brighterbackground = null;

            this.abcGridIndexer.Enabled = false;
            this.Font = skin.GetFont("DefaultFont");
            this.mainList.Font = skin.GetFont("ListFont");
            this.abcIndexer.Font = skin.GetFont("LetterBarFont");
            this.abcGridIndexer.Font = skin.GetFont("LetterGridFont");
            this.overlayIndexShow.Font = skin.GetFont("LetterHeaderFont");
            this.CategoryNameLabelFont = skin.GetFont("CategoryNameFont");


            // Colors are looked up under the same keys as the fonts above.
            this.ForeColor = skin.GetColor("DefaultFont");
            this.mainList.ForeColor = skin.GetColor("ListFont");
            this.abcIndexer.ForeColor = skin.GetColor("LetterBarFont");
            this.abcGridIndexer.ForeColor = this.abcIndexer.ForeColor;
            this.overlayIndexShow.ForeColor = skin.GetColor("LetterHeaderFont");
            this.CategoryNameLabelFontColor = skin.GetColor("CategoryNameFont");
            // The second argument scales with the width before the resize below: 5 at 240 pixels
            // and 10 at 480.
            this.overlayIndexShow.AutoResize(true, 5 * Width / 240);
            // The form covers the full screen width and the working-area height, and the letter
            // bar and list then take the whole client height.
            this.Width = Screen.PrimaryScreen.Bounds.Width;
            this.Height = Screen.PrimaryScreen.WorkingArea.Height;
            this.abcIndexer.Height = this.ClientSize.Height;
            this.mainList.Height = this.ClientSize.Height;

            // Width and height after resizing, used as the base for relative skin values.
            Point resolution = new Point(this.Width, this.Height);
            bool useWidthHeight = skin.GetBoolean("UseRelativeDistants");
            // The skin's default bar position, where "Left" becomes TopLeft; a location overridden
            // in the settings replaces it.
            ContentAlignment letterBarAlign = (ContentAlignment)Enum.Parse(ContentAlignment.TopCenter.GetType(), "Top" + skin.GetString("LetterBarDefaultPositition"), true);
            if (overrideLetterBarDefault) { letterBarAlign = this.overridedLetterBarLoc; }
            // With relative distances each value is scaled from the screen size; otherwise the
            // skin's values are taken as pixels.
            if (useWidthHeight)
            {
                Point letterBarTextOffset = skin.GetRelativePoint("LetterBarTextLocationL", resolution);
                // The right-hand text offset is used only for TopRight, while TopLeft and
                // TopCenter use the left one.
                if (letterBarAlign == ContentAlignment.TopRight) { letterBarTextOffset = skin.GetRelativePoint("LetterBarTextLocationR", resolution); }

                this.abcIndexer.TextOffset = letterBarTextOffset;
                this.abcIndexer.Width = skin.GetRelativeInt("LetterBarWidth", resolution.X);
                this.overlayIndexShow.Location = skin.GetRelativePoint("LetterHeaderLocation", resolution);
                // The skin gives the header's centre, and subtracting half the width and height
                // moves it to the top-left corner: centre (120, 100) with a 60 by 40 label gives
                // (90, 80).
                this.overlayIndexShow.Location = new Point(this.overlayIndexShow.Location.X - this.overlayIndexShow.Width / 2, this.overlayIndexShow.Location.Y - this.overlayIndexShow.Height / 2);
                // Row height scales with the full screen height, not the working area.
                this.mainList.ItemHeight = skin.GetRelativeInt("ListItemHeight", Screen.PrimaryScreen.Bounds.Height);
                // Integer division rounds the row height down to a multiple of 10, so 47 becomes
                // 40.
                this.mainList.ItemHeight = this.mainList.ItemHeight / 10 * 10;
                this.mainList.LeftMargin = skin.GetRelativeInt("ListLeftMargin", resolution.X);
                this.mainList.RightMargin = skin.GetRelativeInt("ListRightMargin", resolution.X);
            }
            else
            {
                this.abcIndexer.TextOffset = skin.GetPoint("LetterBarTextLocationL");
                if (letterBarAlign == ContentAlignment.TopRight) { this.abcIndexer.TextOffset = skin.GetPoint("LetterBarTextLocationR"); }
                this.abcIndexer.Width = skin.GetInt("LetterBarWidth");
                this.overlayIndexShow.Location = skin.GetPoint("LetterHeaderLocation");
                this.mainList.ItemHeight = skin.GetInt("ListItemHeight");
                this.mainList.ItemHeight = this.mainList.ItemHeight / 10 * 10;
                this.mainList.LeftMargin = skin.GetInt("ListLeftMargin");
                this.mainList.RightMargin = skin.GetInt("ListRightMargin");
            }
            // Only TopLeft puts the bar at the left edge; any other alignment, TopCenter included,
            // puts it at the right edge.
            if (letterBarAlign == ContentAlignment.TopLeft)
            {
                this.abcIndexer.Location = new Point(0, 0);
            }
            else
            {
                this.abcIndexer.Location = new Point(this.Width - this.abcIndexer.Width, 0);
            }
            // The list fills the width the bar leaves.
            this.mainList.Width = resolution.X - this.abcIndexer.Width;

            // The side is decided from the bar's position. In the left half, the list starts right
            // of the bar and the bar and grid slide out to the left; otherwise the list starts at
            // x 0 and they slide to the right.
            if (this.abcIndexer.Location.X < resolution.X / 2)
            {
                this.abcIndexer.Anchor = AnchorStyles.Left;
                this.mainList.Anchor = AnchorStyles.Right;
                this.mainList.Location = new Point(this.abcIndexer.Width, 0);
                this.abcIndexer.HidingStyle = abcScroll.abcScroll.hideType.toLeft;
                this.abcGridIndexer.HidingStyle = abcGrid.abcGrid.hideType.toLeft;
                this.abcGridIndexer.Location = new Point(0, 0);
            }
            else
            {
                this.abcIndexer.Anchor = AnchorStyles.Right;
                this.mainList.Anchor = AnchorStyles.Left;
                this.mainList.Location = new Point(0, 0);
                this.abcIndexer.HidingStyle = abcScroll.abcScroll.hideType.toRight;
                this.abcGridIndexer.HidingStyle = abcGrid.abcGrid.hideType.toRight;
                // Aligns the grid's right edge with the form's, using the width readSettings gave
                // it.
                this.abcGridIndexer.Location = new Point(this.Width - this.abcGridIndexer.Width, 0);
            }

            // The category name alignment follows the same Top prefix rule, so "Left" becomes
            // TopLeft.
            string categoryAlignName = "Top" + skin.GetString("CategoryNameAlign");
            CategoryNameAlign = (ContentAlignment)Enum.Parse(ContentAlignment.TopCenter.GetType(), categoryAlignName, true);

            // The border color also outlines the context menu and grid, the selection color also
            // marks the grid and menu choice, and every main control takes the skin's background
            // color.
            this.mainList.SeparatorColor = skin.GetColor("ListLineColor");
            this.overlayIndexShow.BordersColor = skin.GetColor("BorderColor");
            this.mainMenu.BorderColor = this.overlayIndexShow.BordersColor;
            this.abcGridIndexer.lineColor = this.overlayIndexShow.BordersColor;
            this.mainList.SelectedItemBackColor = skin.GetColor("SelectionColor");
            this.abcGridIndexer.SelectedColor = this.mainList.SelectedItemBackColor;
            this.mainMenu.SelectionColor = this.mainList.SelectedItemBackColor;
            this.BackColor = skin.GetColor("BackGroundColor");
            this.mainList.BackColor = this.BackColor;
            this.abcGridIndexer.BackColor = this.BackColor;
            this.abcIndexer.BackColor = this.BackColor;
            this.overlayIndexShow.BackColor = skin.GetColor("LetterHeaderBackGroundColor");

            // Skin bitmaps are used only without today's background. They are dropped when smaller
            // than the working area in both directions, for example 200 by 200 on a 240 by 268
            // area, and OnPaint then falls back to BackColor.
            if (!useTodaysBg)
            {
                this.background = skin.GetBitmap("BackGround");
                this.darkerbackground = skin.GetBitmap("MenuBackGround");
                if (this.background != null)
                {
                    if (this.background.Width < Screen.PrimaryScreen.WorkingArea.Width && this.background.Height < Screen.PrimaryScreen.WorkingArea.Height)
                    {
                        this.background.Dispose();
                        this.darkerbackground.Dispose();
                        this.background = null;
                        this.darkerbackground = null;
                    }
                }
            }
            this.mainList.SelectedItemBackGroundImage = skin.GetBitmap("ListSelectedItem");

            // Four candidate files in \Windows are tried in order, three of them with the screen
            // size in the name, such as 240_320. The last candidate is used even if it does not
            // exist, and any load failure turns the option off.
            if (useTodaysBg)
            {
                String scrRes = Screen.PrimaryScreen.Bounds.Width.ToString() + "_" + Screen.PrimaryScreen.Bounds.Height.ToString();
                string imageloc = @"\Windows\tdywater_" + scrRes + ".gif";
                string altimg = @"\Windows\stwater_" + scrRes + @".jpg";
                string altimg2 = @"\Windows\Default_stwater.gif";
                string altimg3 = @"\Windows\Default_stwater_" + scrRes + @".gif";
                FileInfo imgInfo = new FileInfo(imageloc);
                if (!imgInfo.Exists) { imgInfo = new FileInfo(altimg); }
                if (!imgInfo.Exists) { imgInfo = new FileInfo(altimg2); }
                if (!imgInfo.Exists) { imgInfo = new FileInfo(altimg3); }
                try
                {
                    background = new Bitmap(imgInfo.FullName);
                    // The menu variant is the same image darkened with an argument of 30.
                    darkerbackground = new Bitmap(background.Darken(30));
                }
                catch
                {
                    this.background = null;
                    this.darkerbackground = null;
                    useTodaysBg = false;
                    MessageBox.Show("Couldn't use todays' background!");
                }
            }
            this.overlayIndexShow.BordersWidth = 1;
            this.Update();
            // The letter bar's animation and the grid are reset and the form invalidated so
            // everything repaints with the new look.
            this.abcIndexer.resetAni();
            this.abcIndexer.Update();
            this.abcIndexer.Refresh();
            this.abcGridIndexer.Reset();
            this.Invalidate();
            skin.Dispose();
            return true;

        }

        /// <summary>
        /// Clears both the category names and their lists, lang_allProg included, so readCategories
        /// has to run again before buildList.
        /// </summary>
        private void emptyCategories()
        {
            categories.Clear();
            shortcutlists.Clear();
        }

        /// <summary>
        /// Each file in the categories folder becomes one category named after the file, listed
        /// after lang_allProg, and after TaskList when showTasks is set, in the order GetFiles
        /// returns. Every line is an item text; a repeated line is kept once and the list is
        /// sorted. A file that cannot be opened aborts with an exception naming it.
        /// </summary>
        private void readCategories()
        {
            // A fresh map on each call, but categories is not cleared here, so calling again
            // without emptyCategories repeats its names.
            shortcutlists = new SortedList<string, List<string>>();

            DirectoryInfo workingDirectory = new DirectoryInfo(categoriesPath);
            FileInfo[] allFiles = workingDirectory.GetFiles();
            categories.Add(lang_allProg);
            if (this.showTasks) { categories.Add("TaskList"); }
            foreach (FileInfo myFile in allFiles)
            {
                categories.Add(myFile.Name);
                List<string> templist = new List<string>();
                StreamReader sr;
                try
                {
                    sr = new StreamReader(myFile.FullName);
                }
                catch
                {
                    throw new Exception("Error reading category file: " + myFile.Name);
                }
                while (!sr.EndOfStream)
                {
                    string newLine = sr.ReadLine();
                    if (!templist.Contains(newLine)) { templist.Add(newLine); }
                }
                sr.Close();
                templist.Sort();
                shortcutlists.Add(myFile.Name, templist);
            }
        }

        /// <summary>
        /// Overwrites each category's file with its list, sorted and without empty lines: a list
        /// holding "Mail", "" and "Calc" is written as Calc then Mail. Runs on Closing, and
        /// settingsSaved limits it to one write per run.
        /// </summary>
        private void writeCategories()
        {
            if (!this.settingsSaved)
            {
                for (int i = 0; i < shortcutlists.Count; i++)
                {
                    KeyValuePair<string, List<string>> newEntry = new KeyValuePair<string, List<string>>(shortcutlists.Keys[i], shortcutlists.Values[i]);
                    List<string> templist = newEntry.Value;
                    templist.Sort();
                    StreamWriter sr;
                    try
                    {
                        sr = new StreamWriter(categoriesPath + @"\" + newEntry.Key, false);
                    }
                    catch
                    {
                        throw new Exception("Error writing category file: " + newEntry.Key);
                    }
                    foreach (string line in templist)
                    {
                        if (line != "")
                        {
                            sr.WriteLine(line);
                        }
                    }
                    sr.Flush();
                    sr.Close();
                }
                this.settingsSaved = true;
            }
        }

        //read programs file names and paths and create a shortcut list
        private void readPrograms()
        {
            // Shortcut icons are extracted at high resolution only on screens exactly 480 pixels
            // wide.
            bool highRes = false;
            if (Screen.PrimaryScreen.Bounds.Width == 480) { highRes = true; }
            allPrograms = new List<KListItem>();

            FileList<MyFileInfo> newList = new FileList<MyFileInfo>();
            // Start Menu shortcuts are skipped when only the custom folder is wanted, and the
            // custom folder is scanned only when it is set and exists.
            if (!useOnlyCustomFolder)
            {
                newList.BuildList(startPath, 0, "*.lnk");
            }

            if (customPath != "")
            {
                DirectoryInfo workingDirectory = new DirectoryInfo(customPath);
                if (workingDirectory.Exists)
                {
                    newList.BuildList(customPath, 0, "*.lnk");
                }
            }
            // Entries are excluded by file name: always icon.lnk, then each line of exclude.txt in
            // the settings folder. A missing or unreadable exclude file is ignored.
            newList.Exclude("icon.lnk");
            newList.SortByName();

            excludeFiles = true;
            if (excludeFiles)
            {
                try
                {
                    using (StreamReader sr = new StreamReader(settingsPath + @"\exclude.txt"))
                    {
                        while (!sr.EndOfStream)
                        {
                            string newLine = sr.ReadLine();

                            newList.Exclude(newLine);
                        }
                    }
                }
                catch { }
            }

            FileInfo[] filelist = null;
            // With an icon pack chosen, its folder's files are the candidates for replacing
            // shortcut icons; a missing pack folder makes GetFiles throw.
            if (iconspack != "None")
            {
                DirectoryInfo iconDirectory = new DirectoryInfo(execpath + @iconsSubPath + @iconspack);
                filelist = iconDirectory.GetFiles();
            }
            // Black is the key color for extracted icons. For PNG icons the key is the average
            // color of a strip at the left of the background, ItemHeight wide, or BackColor when
            // there is no background image.
            this.mainList.TransParencyColor = Color.FromArgb(0x0, 0x0, 0x0);
            if (background != null)
            {
                this.mainList.PngTransParencyColor = background.GetAverageColor(new Rectangle(0, 0, mainList.ItemHeight, background.Height), 5, 5);
            }
            else { this.mainList.PngTransParencyColor = this.BackColor; }
            // cacheempty means the cache file was just created: nothing is looked up or added
            // during the loop, and every icon is stored afterwards. cacheUpdated marks that the
            // file must be rewritten. The cache is used only when icons are shown.
            bool cacheUpdated = false;
            bool cacheempty = false;
            BitmapCache<string, Bitmap> myCache = null;
            if (useCachedIcons)
            {
                myCache = new BitmapCache<string, Bitmap>();
                if (showIcons)
                {
                    FileInfo check = new FileInfo(execpath + @"\iconcache.dat");
                    if (!check.Exists)
                    {
                        check.Create().Close();
                        cacheUpdated = true;
                        cacheempty = true;
                    }
                    if (!cacheUpdated)
                    {
                        try
                        {
                            myCache.ReadCacheFromFile(execpath + @"\iconcache.dat");
                        }
                        catch { }
                    }
                }
            }
            foreach (MyFileInfo shortcut in newList)
            {
                // Shortcuts whose files no longer exist are left out.
                if (shortcut.Exists())
                {
                    if (showIcons)
                    {
                        Bitmap newIcon = null;
                        string newIconFile = null;
                        if (filelist != null)
                            foreach (FileInfo iconFile in filelist)
                            {
                                // Pack file and shortcut are matched on their names without the
                                // last four characters, the extension, so Mail.png matches
                                // Mail.lnk.
                                string iconName = iconFile.Name.Substring(0, iconFile.Name.Length - 4);
                                string shortcutName = shortcut.GetName().Substring(0, shortcut.GetName().Length - 4);

                                if (shortcutName == iconName) 
                                { 
                                    newIconFile = iconFile.FullName;
                                    break;
                                }
                            }
                        // Priority for the icon is a pack file, then a cached bitmap, then
                        // extraction from the shortcut. The cache is keyed by the shortcut's full
                        // path and is consulted only when it holds entries.
                        if (!cacheempty && (newIconFile == null) && (newIcon == null) && (myCache != null))
                        {
                            if (myCache.Count != 0)
                            {
                                if (myCache.ContainsKey(shortcut.GetFullName()))
                                {
                                    // A copy is taken so the item keeps its icon after the cache
                                    // bitmaps are disposed at the end.
                                    newIcon = new Bitmap(myCache[shortcut.GetFullName()]);
                                }
                            }
                        }
                        if (newIcon == null)
                        {
                            try
                            {
                                // An extraction failure leaves the item without an icon rather
                                // than stopping the scan.
                                newIcon = Icontools.Icontools.GetIconFromShortcut(shortcut.GetFullName(), this.mainList.TransParencyColor, highRes);
                                // New extractions are added only to a cache that was loaded with
                                // entries and lacks this path.
                                if ((useCachedIcons) && (!cacheempty) && (myCache != null))
                                {
                                    if (myCache.Count != 0)
                                    {
                                        if (!myCache.ContainsKey(shortcut.GetFullName()))
                                        {
                                            myCache.Add(shortcut.GetFullName(), new Bitmap(newIcon));
                                            cacheUpdated = true;
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                newIcon = null;
                            }
                        }
                        // Each item is labelled with the shortcut name minus its four-character
                        // extension, so Calculator.lnk shows as Calculator; this text is what
                        // category files store.
                        KListItem item = null;
                        if (newIconFile != null)
                        { 
                            item = new KListItem(mainList, newIconFile,
                             shortcut.GetName().Substring(0, shortcut.GetName().Length - 4), shortcut);
                        }
                        else if (newIcon != null)
                        {
                            item = new KListItem(mainList, newIcon,
                                shortcut.GetName().Substring(0, shortcut.GetName().Length - 4), shortcut);
                        }
                        else { item = new KListItem(mainList, shortcut.GetName().Substring(0, shortcut.GetName().Length - 4), shortcut); }
                        this.allPrograms.Add(item);
                    }
                    else
                    {
                        KListItem item = new KListItem(mainList, shortcut.GetName().Substring(0, shortcut.GetName().Length - 4), shortcut);
                        allPrograms.Add(item);
                    }
                }
            }
            // When the cache was just created, the icon on every item is now stored at once, each
            // as a copy.
            if (useCachedIcons)
            {
                if (cacheempty)
                {
                    foreach (KListItem item in allPrograms)
                    {
                        if (item.Icon != null)
                        {
                            if (myCache != null)
                            {
                                myCache.Add(((MyFileInfo)item.Value).GetFullName(), new Bitmap(item.Icon));
                                cacheUpdated = true;
                            }
                        }
                    }
                }
                // The file is rewritten only when something was added, and never when the cache is
                // empty. The cache bitmaps are then disposed, which leaves the items' own copies
                // intact.
                if (myCache != null)
                {
                    if (myCache.Count != 0)
                    {
                        if (cacheUpdated)
                        {
                            try
                            {
                                myCache.WriteCacheToFile(execpath + @"\iconcache.dat");
                            }
                            catch { }
                        }
                    }
                    foreach (KeyValuePair<string, Bitmap> image in myCache)
                    {
                        image.Value.Dispose();
                    }
                    myCache.Clear();
                    myCache = null;
                }
            }
        }

        //build a list of shortcuts from a given category
        private void buildList()
        {
            // Rebuilds the visible list for currentCategory: all programs, or those whose display
            // text appears in that category's list, keeping allPrograms' name order and numbering
            // rows from 0.
            this.mainList.Clear();
            int ListCounter = 0;

            if (categories[currentCategory] == lang_allProg)
            {
                foreach (KListItem item in allPrograms)
                {
                    item.XIndex = 0;
                    item.YIndex = ListCounter;
                    this.mainList.AddItem(item);
                    ListCounter++;
                }
            }
            else
            {
                this.shortcutlists[categories[currentCategory]].Sort();
                foreach (KListItem item in allPrograms)
                {
                    // Membership is checked with List.Contains on the display text, so the case
                    // must match exactly.
                    if (shortcutlists[categories[currentCategory]].Contains(item.Text))
                    {
                        item.XIndex = 0;
                        item.YIndex = ListCounter;
                        this.mainList.AddItem(item);
                        ListCounter++;
                    }
                }
            }
            // The letter index is rebuilt for the new items. The bar appears only above
            // abc_list_item_min items: with a minimum of 10, 10 items hide it and 11 show it.
            this.mainList.BuildScrollIndex();
            if (this.mainList.Count > this.abc_list_item_min) { this.abcIndexer.show(); } else { this.abcIndexer.hide(); }
            // A splash label with the category name is laid over the list. A previous one is
            // disposed only while it is still the first control, since BringToFront below puts
            // each new label at index 0 of Controls.
            splashLabel newcat = new splashLabel(this.mainList.Location, CategoryNameLabelFont, CategoryNameLabelFontColor, categories[currentCategory],7);
            newcat.Width = mainList.Width;
            if (this.Controls[0].GetType() == newcat.GetType()) { this.Controls[0].Dispose(); }
            // The list is refreshed before its foreground image is copied as the label's backdrop.
            this.mainList.Refresh();
            newcat.x = this.mainList.Location.X;
            newcat.y = this.mainList.Location.Y;
            newcat.ovBg = new Bitmap(this.mainList.ForegroundImage);
            newcat.TextAlign = this.CategoryNameAlign;
            this.Controls.Add(newcat);
            newcat.BringToFront();
            newcat.beginCountdown();
        }

        /// <summary>
        /// A tap on the letter bar opens the letter grid only when the grid is enabled in the
        /// settings.
        /// </summary>
        private void abcIndexerClick(object sender, EventArgs e)
        {
            if (this.useAbcGrid) { this.abcGridIndexer.show(); }
        }

        private void abchover(object sender, MouseEventArgs e)
        {
            // Mono sends a move without a button after the release; only a finger on the bar shows
            // the letter.
            if (!useAbcGrid && e.Button != MouseButtons.None)
            {
                this.overlayIndexShow.Visible = true;
                this.overlayIndexShow.BringToFront();
                this.overlayIndexShow.Text = abcIndexer.Value.ToString();
            }
        }

        /// <summary>
        /// Shows the letter under the finger on the grid in the header overlay; Refresh draws it at
        /// once during the drag.
        /// </summary>
        private void abcGridhover(object sender, MouseEventArgs e)
        {
            this.overlayIndexShow.Visible = true;
            this.overlayIndexShow.Text = this.abcGridIndexer.Value.ToString();
            this.overlayIndexShow.BringToFront();
            this.overlayIndexShow.Refresh();
        }

        /// <summary>
        /// Letter-bar choice, ignored in grid mode. scrollIndex holds one row per letter starting
        /// at A, and subtracting 65, the character code of A, gives the slot, so C gives 2.
        /// </summary>
        private void abcconfirm(object sender, EventArgs e)
        {
            if (!this.useAbcGrid)
            {
                this.overlayIndexShow.Visible = false;
                this.overlayIndexShow.SendToBack();
                this.mainList.ScrollToIndex(this.mainList.scrollIndex[this.abcIndexer.Value - 65]);
            }
        }

        /// <summary>
        /// Does the same scroll as the letter bar, for the letter chosen on the grid.
        /// </summary>
        private void abcGridconfirm(object sender, EventArgs e)
        {
            this.overlayIndexShow.Visible = false;
            this.overlayIndexShow.SendToBack();
            this.mainList.ScrollToIndex(this.mainList.scrollIndex[this.abcGridIndexer.Value - 65]);
        }

        /// <summary>
        /// Cancel only hides the overlay, and the list does not move.
        /// </summary>
        private void abcGridCanceled(object sender, System.EventArgs e)
        {
            this.overlayIndexShow.Visible = false;
            this.overlayIndexShow.SendToBack();
        }

        /// <summary>
        /// Runs the selected shortcut if its file still exists; the Run item of the context menu
        /// uses this too.
        /// </summary>
        private void runShortcut(object sender, EventArgs e)
        {
            MyFileInfo shortcut = (MyFileInfo)this.mainList.SelectedItem.Value;
            if (shortcut.Exists())
            {
                shortcut.Run();
            }
        }


        /// <summary>
        /// Steps back with wrap-around: with three categories, 0 goes to 2.
        /// </summary>
        private void PrevCategory(object sender, EventArgs e)
        {
            if (this.currentCategory > 0) { this.currentCategory--; } else { this.currentCategory = this.categories.Count - 1; }
            buildList();
        }

        /// <summary>
        /// Steps forward with wrap-around: with three categories, 2 goes to 0.
        /// </summary>
        private void NextCategory(object sender, EventArgs e)
        {
            if (this.currentCategory < this.categories.Count - 1) { this.currentCategory++; } else { this.currentCategory = 0; }
            buildList();
        }

        /// <summary>
        /// Index 0 is the all-programs list, so there the item can only be copied to a category,
        /// while in any other category it can be removed. The menu opens at the form's right edge,
        /// at the height of the last touch.
        /// </summary>
        private void showContext(object sender, EventArgs e)
        {
            T_ContextMenu menu = new T_ContextMenu();
            menu.SelectionColor = this.mainList.SelectedItemBackColor;
            menu.BorderColor = this.mainList.SeparatorColor;
            T_MenuItem runItem = new T_MenuItem();
            runItem.Text = this.lang_run;
            runItem.Click += new EventHandler(this.runShortcut);
            menu.MenuItems.Add(runItem);
            if (this.currentCategory != 0)
            {
                T_MenuItem removeItem = new T_MenuItem();
                removeItem.Text = this.lang_rmfromct;
                removeItem.Click += new EventHandler(this.DeleteFromCategory_Click);
                menu.MenuItems.Add(removeItem);
            }
            else
            {
                T_MenuItem copyItem = new T_MenuItem();
                copyItem.Text = this.lang_cptoct;
                copyItem.Click += new EventHandler(this.CopyToCategoryMenu_Click);
                menu.MenuItems.Add(copyItem);
            }
            menu.Show(this, new Point(this.Width, this.mainList.LastMousePoint.Y));
        }

        /// <summary>
        /// Removes the item's text from the current category in memory only and rebuilds the list;
        /// the file changes when writeCategories runs on closing.
        /// </summary>
        private void DeleteFromCategory_Click(object sender, System.EventArgs e)
        {
            ((T_MenuItem)sender).Checked = true;
            if (this.mainList.SelectedItem != null) { this.shortcutlists[this.categories[this.currentCategory]].Remove(this.mainList.SelectedItem.Text); }
            this.buildList();
        }

        /// <summary>
        /// Second-level menu listing every category except all programs; its title line has no
        /// click handler.
        /// </summary>
        private void CopyToCategoryMenu_Click(object sender, System.EventArgs e)
        {
            ((T_MenuItem)sender).Checked = true;
            T_ContextMenu menu = new T_ContextMenu();
            menu.SelectionColor = this.mainList.SelectedItemBackColor;
            menu.BorderColor = this.mainList.SeparatorColor;
            T_MenuItem titleItem = new T_MenuItem();
            titleItem.Text = this.lang_cptoct + ":";
            menu.MenuItems.Add(titleItem);
            foreach (string cat in this.categories)
            {
                if (cat != this.lang_allProg)
                {
                    T_MenuItem thisItem = new T_MenuItem();
                    thisItem.Text = cat;
                    thisItem.Click += new EventHandler(this.CopyToCategoryItem_Click);
                    menu.MenuItems.Add(thisItem);
                }
            }
            menu.Show(this, new Point(this.Width, this.mainList.LastMousePoint.Y));
        }

        /// <summary>
        /// The clicked item's text is the category name and so its key in shortcutlists. The name
        /// is appended unsorted; buildList and writeCategories sort the list before use.
        /// </summary>
        private void CopyToCategoryItem_Click(object sender, EventArgs e)
        {
            shortcutlists[((T_MenuItem)sender).Text].Add(this.mainList.SelectedItem.Text);
        }

        /// <summary>
        /// Saves category edits when the form closes.
        /// </summary>
        private void mainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.writeCategories();
        }

        /// <summary>
        /// Does nothing while one of the launcher's own dialogs is open. Otherwise it returns to
        /// the starting category when that option is set. Then, if the launcher should close after
        /// launching, it minimizes or closes by the closing action.
        /// </summary>
        private void mainForm_Deactivated(object sender, EventArgs e)
        {
            if (!this.otherDialogOn)
            {
                if ((this.returnStartCategory) && (this.categories[this.currentCategory] != this.startCategory)) { this.currentCategory = this.categories.IndexOf(this.startCategory); buildList(); }
                if (closeAfterLaunch)
                {
                    if (minimizeOnClosing) { this.Minimize(); } else { this.Close(); }
                }
            }
        }

        private void mainForm_Activated(object sender, System.EventArgs e)
        {
            
        }

        /// <summary>
        /// Toggles the replacement. When both files are in \Windows, they are deleted after
        /// read-only and hidden are cleared, since FileInfo.Delete refuses a read-only file.
        /// Otherwise a cfg holding this executable's path is written to the settings folder, and
        /// both files are copied from there into \Windows, overwriting.
        /// </summary>
        private void ReplaceFolderView()
        {
            FileInfo FolderViewInWindows = new FileInfo("\\Windows\\folderview.exe");
            FileInfo FolderViewCfgInWindows = new FileInfo("\\Windows\\folderview.cfg");
            if ((FolderViewCfgInWindows.Exists) && (FolderViewInWindows.Exists))
            {
                try
                {
                    FolderViewInWindows.Attributes = FolderViewInWindows.Attributes & ~(FileAttributes.ReadOnly | FileAttributes.Hidden);
                    FolderViewInWindows.Delete();
                    FolderViewCfgInWindows.Attributes = FolderViewCfgInWindows.Attributes & ~(FileAttributes.ReadOnly | FileAttributes.Hidden);
                    FolderViewCfgInWindows.Delete();
                }
                catch
                {
                    MessageBox.Show("Error deleting folderview.exe or folderview.cfg. Please try again.");
                }
            }
            else
            {
                // The cfg is written before the copy so that the copied file names this launcher.
                StreamWriter cfgWriter = new StreamWriter(settingsPath +"folderview.cfg", false);
                cfgWriter.WriteLine(execpath + @"\TouchLaunch.exe");
                cfgWriter.Flush();
                cfgWriter.Close();
                // Attributes of existing targets are cleared so that CopyTo with overwrite can
                // replace them.
                if (FolderViewInWindows.Exists) { FolderViewInWindows.Attributes = FolderViewInWindows.Attributes & ~(FileAttributes.ReadOnly | FileAttributes.Hidden); }
                if (FolderViewCfgInWindows.Exists) { FolderViewCfgInWindows.Attributes = FolderViewCfgInWindows.Attributes & ~(FileAttributes.ReadOnly | FileAttributes.Hidden); }
                try
                {
                    FolderViewInWindows = new FileInfo(settingsPath+"folderview.exe");
                    FolderViewInWindows.CopyTo("\\Windows\\folderview.exe", true);
                    FolderViewCfgInWindows = new FileInfo(settingsPath + "folderview.cfg");
                    FolderViewCfgInWindows.CopyTo("\\Windows\\folderview.cfg", true);
                }
                catch
                {
                    MessageBox.Show("Action didn't work. Try again.");
                }
            }
        }
        /// <summary>
        /// Before the dialog opens, ReplaceFolderView in settings.cfg is set from whether
        /// \Windows\folderview.cfg exists, so the option shows the current state.
        /// </summary>
        private void menuOptions_Click(object sender, System.EventArgs e)
        {
            FileInfo FolderViewCfgInWindows = new FileInfo("\\Windows\\folderview.cfg");
            AppSettings settings = new AppSettings();
            settings.ReadFromFile(execpath + @"\settings.cfg");
            if (FolderViewCfgInWindows.Exists) { settings.SetBoolean("ReplaceFolderView", true); } else { settings.SetBoolean("ReplaceFolderView", false); }
            settings.WriteToFile(execpath + @"\settings.cfg", false);
            settings.Dispose();
            SlaveDialog settingsForm = new SlaveDialog(this);
            OptionList settingsOptionlist = new OptionList(settingsForm, @"\settings.cfg");
            settingsOptionlist.Size = settingsForm.ClientSize;
            settingsOptionlist.SelectedColor = this.mainList.SelectedItemBackColor;
            settingsOptionlist.LineColor = this.mainList.SeparatorColor;
            settingsForm.Controls.Add(settingsOptionlist);
            settingsOptionlist.Parent = settingsForm;
            settingsOptionlist.MakeAll();
            settingsOptionlist.Reset();

            // Set before ShowDialog so the deactivation this causes does not minimize or close the
            // launcher.
            this.otherDialogOn = true;
            settingsForm.ShowDialog();
            // SaveToFile returns tags naming the parts to reload; null or an empty list means
            // nothing to do.
            List<string> changes =settingsOptionlist.SaveToFile(@"\settings.cfg",false);

            if (changes != null)
            {
                if (changes.Count != 0)
                {
                    // Settings are reread first so that the later steps use the new values; this
                    // also resets currentCategory to the starting category.
                    this.readSettings();
                    // The cache file is deleted before any rescan, so that ScanFolders creates it
                    // again and refills it from fresh icons.
                    if (changes.Contains("FlushIcons"))
                    {
                        FileInfo iconcache = new FileInfo(execpath + @"\iconcache.dat");
                        if (iconcache.Exists)
                        {
                            try
                            {
                                iconcache.Delete();
                            }
                            catch
                            {
                                MessageBox.Show("Deleting file iconcache.dat failed.");
                            }
                        }
                    }
                    if (changes.Contains("ReadLanguage")) { this.ReadLanguage(); }
                    // Each tag reruns its step, always in this order, whatever order the tags came
                    // in.
                    if (changes.Contains("ScanFolders")) { this.readPrograms(); }
                    if (changes.Contains("ReadSkin")) { this.skinSetup(execpath + skinSubPath + skinFile); }
                    if (changes.Contains("RefreshList")) { this.buildList(); }
                    if (changes.Contains("ReplaceFolderview")) { this.ReplaceFolderView(); }
                }
            }
            settingsOptionlist.Dispose();
            settingsForm.Dispose();
            this.otherDialogOn = false;
        }

        /// <summary>
        /// Close soft key: minimizes or closes depending on the closing action, while only Exit
        /// always closes.
        /// </summary>
        private void menuItemClose_Click(object sender, EventArgs e)
        {
            if (this.minimizeOnClosing) { this.Minimize(); } else { this.Close(); }
        }

        /// <summary>
        /// Closing raises the Closing event, which saves the categories.
        /// </summary>
        private void menuItemExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// otherDialogOn keeps deactivation from hiding the launcher while About is shown.
        /// </summary>
        private void menuAbout_Click(object sender, EventArgs e)
        {
            AboutDialog about = new AboutDialog(this, versionnum, skinFile);
            this.otherDialogOn = true;
            about.ShowDialog();
            about.Dispose();
            this.otherDialogOn = false;
        }

        /// <summary>
        /// Lists every file of the help folder by name; a missing folder makes GetFiles throw.
        /// </summary>
        private void menuHelp_Click(object sender, EventArgs e)
        {
            DirectoryInfo workingDirectory = new DirectoryInfo(execpath + @"\help");
            FileInfo[] allFiles = workingDirectory.GetFiles();

            T_ContextMenu helpMenu = new T_ContextMenu();

            foreach (FileInfo file in allFiles)
            {
                T_MenuItem newItem = new T_MenuItem();
                newItem.Text = file.Name;
                newItem.Click += new System.EventHandler(menuHelpItem_Click);
                helpMenu.MenuItems.Add(newItem);
            }
            helpMenu.ShowMiddle(this);

        }
        private void menuHelpItem_Click(object sender, System.EventArgs e)
        {
            // The item text is the file name, so joining it to the help folder gives the path
            // back; the path is quoted so a name with spaces stays one argument.
            string helpFile = execpath + @"\help\" + (((T_MenuItem)sender).Text);
            Process textViewer = new Process();
            textViewer.StartInfo = new ProcessStartInfo("xdg-open", "\"" + helpFile + "\"");
            textViewer.Start();

        }

        /// <summary>
        /// Item texts are the category names, so IndexOf finds the chosen index.
        /// </summary>
        private void menuCategory_Click(object sender, System.EventArgs e)
        {
            currentCategory = categories.IndexOf(((T_MenuItem)sender).Text);
            buildList();
        }

        /// <summary>
        /// Items follow the order of categories, so currentCategory indexes the item to check.
        /// </summary>
        private void menuItemCategories_Click(object sender, System.EventArgs e)
        {
            T_ContextMenu categoryMenu = new T_ContextMenu();
            categoryMenu.SelectionColor = this.mainMenu.SelectionColor;

            foreach (string cat in categories)
            {
                T_MenuItem newItem = new T_MenuItem();
                newItem.Text = cat;
                newItem.Click += new System.EventHandler(menuCategory_Click);
                categoryMenu.MenuItems.Add(newItem);
            }
            categoryMenu.MenuItems[currentCategory].Checked = true;
            categoryMenu.ShowMiddle(this);
        }
        /// <summary>
        /// The context menu is shown at the bottom right only while its Enabled is false; otherwise
        /// the form takes the focus.
        /// </summary>
        private void MainMenu_Clicked(object sender, System.EventArgs e)
        {
            if (!mainMenu.Enabled) { mainMenu.ShowOnRightBottom(this); } else { this.Focus(); }
        }
        /// <summary>
        /// Draws the background bitmap unscaled at the top-left and skips the base painting;
        /// without one, it clears to BackColor and lets the base paint.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            if (this.background != null)
            {
                e.Graphics.DrawImage(this.background, 0, 0);
            }
            else
            {
                e.Graphics.Clear(this.BackColor);
                base.OnPaint(e);
            }
        }

        #region Properties

        /// <summary>
        /// Read-only access to the bitmaps skinSetup set; any of them may be null.
        /// </summary>
        public Image BackgroundImage
        {
            get { return this.background; }
        }

        public Image DarkerBackgroundImage
        {
            get { return this.darkerbackground; }
        }

        public Image BrighterBackgroundImage
        {
            get { return this.brighterbackground; }
        }

        #endregion

    }
}
