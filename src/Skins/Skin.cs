using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Windows;
using System.Drawing;
using BitmapTools;


/// <summary>
/// This class is used to manage a skin file and its properties.
/// A skinfile canb have the following elements: <br/>
/// - Color<br/>
/// - Bitmap<br/>
/// - Font<br/>
/// A skinfile has the following structure: <br/>
/// @begin[Resolution] <br/>
/// element-specification => see above elements <br/>
/// @end <br/>
/// You can have more than enrty for a resolution.<br/>
/// Special cases for Bitmaps: <br/>
/// - none -> no bitmap shown <br/>
/// - colorized -> colorized bitmap <br/>
/// @version 1.0 03/30/2010
/// </summary>
namespace Skins
{
    /// <summary>
    /// Holds one skin's values in typed lists keyed by name. readFile fills them for one
    /// resolution, BuildSkin turns the collected bitmap names into bitmaps, and Dispose releases
    /// those bitmaps.
    /// </summary>
    class Skin : IDisposable
    {
        /// <summary>
        /// Both names start with a backslash because Path.GetDirectoryName returns the folder
        /// without a trailing separator.
        /// </summary>
        private const string cachefilename_ = "\\skincache.dat";
        private const string skinssubdir_ = "\\skins";
        private string execPath_;
        private string cachefile_;
        private bool usecache_ = true;
        /// <summary>
        /// A skin entry has the form key:Type(value), for example "Title:Font(Arial,12,Bold)".
        /// </summary>
        private char keyseparator = ':';
        private char valueseparator = ',';
        private char valuebegin = '(';
        private char valueend = ')';
        private SortedList<string, Font> fonts_ = new SortedList<string, Font>();
        private SortedList<string, Color> colors_ = new SortedList<string, Color>();
        private SortedList<string, Bitmap> bitmaps_ = new SortedList<string, Bitmap>();
        private SortedList<string, int> integers_ = new SortedList<string, int>();
        private SortedList<string, bool> booleans_ = new SortedList<string, bool>();
        private SortedList<string, string> strings_ = new SortedList<string, string>();
        private SortedList<string, Point> points_ = new SortedList<string, Point>();
        private SortedList<string, List<string>> stringlists_ = new SortedList<string, List<string>>();
        //Don't save in binarylist because the name is kind of obselete after loading them into a bitmap.
        private SortedList<string, string> bitmapnames_ = new SortedList<string, string>();

        public Skin()
        {
            // Skin bitmaps and the cache file are both resolved relative to the folder of the
            // executing assembly.
            execPath_ = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            cachefile_ = execPath_ + cachefilename_;
        }

        /// <summary>
        /// GetBitmap hands out copies, so disposing here does not touch bitmaps callers already
        /// hold.
        /// </summary>
        public void Dispose()
        {
            foreach (KeyValuePair<string, Bitmap> bitmap in bitmaps_)
            {
                bitmap.Value.Dispose();
            }
        }

        /// <summary>
        /// Gets or sets the flag to use the cached skinfile to make the loading and darkening process faster.
        /// </summary>
        public bool UseCache
        {
            get { return usecache_; }
            set { usecache_ = value; }
        }

        /// <summary>
        /// Reads the skinfile given as a parameter and saves the found elements into several lists which get loaded up when building the skin.
        /// </summary>
        /// <param name="skinFileName">The filename to open and read.</param>
        /// <param name="resWidth">The screen width to load the corresponding skin elements (scalability).</param>
        /// <param name="resHeight">The screen height to load the corresponding skin elements (scalability).</param>
        public void readFile(String skinFileName, int resWidth, int resHeight)
        {
            StreamReader file;
            try
            {
                // The first line is skipped unread and the second must start with
                // ">SUPPORTED_RESOLUTIONS:". Only blocks headed "@begin" directly followed by WxH,
                // e.g. "@begin800x480", are read, and values from every matching block go into the
                // same lists.
                file = new StreamReader(skinFileName);
            }
            catch
            {
                throw (new Exception("Error opening skinfile: " + skinFileName));
            }

            using (file)
            {
                int linenumber = 1;
                Exception ex = new Exception("Error reading " + skinFileName + " at line " + linenumber.ToString() + ".");
                //Read file lines
                file.ReadLine();
                linenumber++;
                ex = new Exception("Error reading " + skinFileName + " at line " + linenumber.ToString() + ".");
                String resolutionLine = file.ReadLine();
                // 23 is the length of the marker; a second line shorter than that throws
                // ArgumentOutOfRangeException here instead of ex.
                if (resolutionLine.Substring(0, 23) != ">SUPPORTED_RESOLUTIONS:")
                    throw ex;
                // Look for supported resolutions
                String currentResolution = resWidth.ToString() + "x" + resHeight.ToString();
                String resolutions = resolutionLine.Substring(23, resolutionLine.Length - 23);
                List<string> resList = parseElementsFromString(resolutions, valueseparator);
                // resMissing stays true when the resolution is not in the list, and leads to the
                // throw below.
                bool resMissing = true;
                foreach (String res in resList)
                {
                    if (res == currentResolution)
                    {
                        resMissing = false;
                        break;
                    }
                }
                // The header test runs before the end-of-stream test, so a matching header on the
                // file's last line still counts as not found.
                while (("@begin" + currentResolution != file.ReadLine()) && !file.EndOfStream)
                    linenumber++;
                if (resMissing || file.EndOfStream)
                    throw (new Exception("Chosen skin doesn't support your screen."));
                linenumber++;
                {
                    String line;
                    int start;
                    int end;
                    string key;
                    string valuetype;
                    string value;
                    while (!file.EndOfStream)
                    {
                        // linenumber counts physical lines so error messages point at the offending
                        // line.
                        linenumber++;
                        ex = new Exception("Error reading " + skinFileName + " at line " + linenumber.ToString() + ".");
                        line = file.ReadLine();
                        if (line == null)
                            throw (ex);
                        //Recognize comments and skip them, so do empty lines.
                        if (line.Length == 0 || line[0] == '#')
                            continue;
                        // Inside a block any other line starting with '@' is ignored, including
                        // another @begin.
                        if (line != "@end" && line[0] == '@')
                            continue;
                        // Reaching @end moves on to the next block for the same resolution; the method
                        // returns when no further block exists.
                        if (line == "@end")
                        {
                            linenumber++;
                            while (("@begin" + currentResolution != file.ReadLine()) && !file.EndOfStream)
                                linenumber++;
                            if (file.EndOfStream)
                                return;
                            linenumber++;
                            continue;
                        }
                        try
                        {
                            // Each field ends at the first occurrence of its delimiter, so keys cannot
                            // contain ':' and values end at the first ')'. A missing delimiter makes
                            // IndexOf return -1, Substring throws, and the catch below reports the
                            // line number.
                            start = 0;
                            end = line.IndexOf(keyseparator);
                            key = line.Substring(start, end - start);
                            start = end + 1;
                            end = line.IndexOf(valuebegin);
                            valuetype = line.Substring(start, end - start);
                            start = end + 1;
                            end = line.IndexOf(valueend);
                            value = line.Substring(start, end - start);
                            //Read out the type of value and parse it.
                            if (valuetype == "Int")
                            {
                                // Add throws on a key already present in the same list, also one from
                                // an earlier block, and that is reported as a read error for this
                                // line.
                                integers_.Add(key, Int32.Parse(value));
                                continue;
                            }
                            if (valuetype == "Bool")
                            {
                                booleans_.Add(key, Boolean.Parse(value));
                                continue;
                            }
                            if (valuetype == "String")
                            {
                                strings_.Add(key, value);
                                continue;
                            }
                            if (valuetype == "Point")
                            {
                                List<string> tokenlist = parseElementsFromString(value, valueseparator);
                                // Tokens beyond the second are ignored; fewer than two throw.
                                points_.Add(key, new Point(Int32.Parse(tokenlist[0]), Int32.Parse(tokenlist[1])));
                                continue;
                            }
                            if (valuetype == "Font")
                            {
                                List<string> tokenlist = parseElementsFromString(value, valueseparator);
                                // Expects name, size and style, e.g. "Arial,12,Bold"; the style is
                                // matched ignoring case and the size is parsed with the current
                                // culture.
                                fonts_.Add(key, new Font(tokenlist[0], float.Parse(tokenlist[1]), (FontStyle)Enum.Parse(typeof(FontStyle), tokenlist[2], true)));
                                continue;
                            }
                            if (valuetype.Equals("Color", StringComparison.OrdinalIgnoreCase))
                            {
                                List<string> tokenlist = parseElementsFromString(value, valueseparator);
                                // Three components red, green, blue, each 0 to 255; alpha is always
                                // 255.
                                colors_.Add(key, Color.FromArgb(Int32.Parse(tokenlist[0]), Int32.Parse(tokenlist[1]), Int32.Parse(tokenlist[2])));
                                continue;
                            }
                            if (valuetype.Equals("Bitmap", StringComparison.OrdinalIgnoreCase))
                            {
                                bitmapnames_.Add(key, value);
                                continue;
                            }
                            if (valuetype.Equals("StringList", StringComparison.OrdinalIgnoreCase))
                            {
                                List<string> tokenlist = parseElementsFromString(value, valueseparator);
                                stringlists_.Add(key, tokenlist);
                                continue;
                            }
                            if (valuetype == "Align")
                            {
                                // Align values share strings_ with String, so an Align and a String
                                // entry may not use the same key.
                                strings_.Add(key, value);
                                continue;
                            }
                            if (valuetype.Equals("Location", StringComparison.OrdinalIgnoreCase))
                            {
                                List<string> tokenlist = parseElementsFromString(value, valueseparator);
                                // Location shares stringlists_ with StringList, so their keys must
                                // differ too.
                                stringlists_.Add(key, tokenlist);
                                continue;
                            }
                        }
                        catch
                        {
                            throw (ex);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Simple check if char c is in string sourcestring.
        /// </summary>
        /// <param name="sourcestring">The string to search in.</param>
        /// <param name="c">The char to seach for.</param>
        /// <returns></returns>
        public bool Contains(string sourcestring, char c)
        {
            // An empty string yields false.
            foreach (char chartobechecked in sourcestring)
            {
                if (chartobechecked == c)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the skin.<br/>
        /// It loads the skincache (if the right flag is set and the cachefile exists), then checks all bitmaps in the skin.
        /// When there is a bitmap in the skin with the "brightened" kind of addition, it checks if its in the cache.
        /// In this case it loads the brightened bitmap from the cache and stores it in the bitmaplist.
        /// In the case it recognizes a bitmap with brightened property for example but the other way round, it is NOT in the cache,
        /// It brightens the bitmap and saves it into the cache.
        /// If no cache is wanted, normal bitmap processing will be done.
        /// At the end it writes the previous changed cache to the file.
        /// </summary>
        public void BuildSkin()
        {
            // Call after readFile. Entries with value "none" are dropped first so they are neither
            // loaded nor cached, and GetBitmap returns null for their keys.
            while (bitmapnames_.ContainsValue("none"))
            {
                bitmapnames_.RemoveAt(bitmapnames_.IndexOfValue("none"));
            }
            if (bitmapnames_.Count == 0)
                return;
            
            bool cachechanged = false;
            BitmapCache<string, Bitmap> skincache = new BitmapCache<string, Bitmap>();

            // The cache is all or nothing: only when every bitmap name is found in it are cached
            // bitmaps used; otherwise everything is rebuilt from disk and the cache file is
            // rewritten with just the current names.
            if (usecache_)
            {
                FileInfo info = new FileInfo(cachefile_);
                if (info.Exists)
                {
                    try
                    {
                        skincache.ReadCacheFromFile(cachefile_);
                    }
                    catch
                    {
                        // A cache file that cannot be parsed stops skin loading instead of being
                        // rebuilt.
                        throw new Exception("Error reading skincache!");
                    }
                }
                else
                    cachechanged = true;
                if (skincache.Count > 0)
                {
                    foreach (KeyValuePair<string, string> bitmapname in bitmapnames_)
                    {
                        if (skincache.ContainsKey(bitmapname.Value))
                            bitmaps_.Add(bitmapname.Key, skincache[bitmapname.Value]);
                        else
                        {
                            cachechanged = true;
                            // These bitmaps belong to skincache as well; the list is emptied so
                            // the rebuild below can add the same keys again.
                            foreach (KeyValuePair<string, Bitmap> entry in bitmaps_)
                            {
                                entry.Value.Dispose();
                            }
                            bitmaps_.Clear();
                            break;
                        }
                    }
                }
                else
                    cachechanged = true;
            }

            if (cachechanged || !usecache_)
            {
                // Drops whatever was read from the cache file, so the rebuilt cache holds only the
                // names of this skin.
                skincache.Dispose();
                foreach (KeyValuePair<string, string> bitmapname in bitmapnames_)
                {
                    try
                    {
                        Bitmap tmpbitmap = null;
                        //Test for transformation
                        if (Contains(bitmapname.Value, '#'))
                        {
                            string bitmappath = bitmapname.Value.Substring(0, bitmapname.Value.IndexOf('#'));
                            // "button.png#D20" gives path "button.png" and change "D20"; the last
                            // two characters give the percent, here 20, so the percent must be
                            // written as two digits, e.g. "#B05" for 5.
                            string kindofchange = bitmapname.Value.Substring(bitmapname.Value.IndexOf('#') + 1, bitmapname.Value.Length - bitmapname.Value.IndexOf('#') - 1);
                            // The loaded file and the changed copy are released once tmpbitmap
                            // holds the result.
                            if (kindofchange[0] == 'D')
                                using (Bitmap source = new Bitmap((execPath_ + skinssubdir_ + "\\" + bitmappath).Replace('\\', '/')), changed = ControlBitmapExtensions.Darken(source, Int32.Parse(kindofchange.Substring(kindofchange.Length - 2))))
                                    tmpbitmap = new Bitmap(changed);
                            else if (kindofchange[0] == 'B')
                                using (Bitmap source = new Bitmap((execPath_ + skinssubdir_ + "\\" + bitmappath).Replace('\\', '/')), changed = ControlBitmapExtensions.Brighten(source, Int32.Parse(kindofchange.Substring(kindofchange.Length - 2))))
                                    tmpbitmap = new Bitmap(changed);
                        }
                        else
                            tmpbitmap = new Bitmap((execPath_ + skinssubdir_ + "\\" + bitmapname.Value).Replace('\\', '/'));

                        bitmaps_.Add(bitmapname.Key, tmpbitmap);
                        if (cachechanged && usecache_)
                            skincache.Add(bitmapname.Value, new Bitmap(tmpbitmap)); 
                    }
                    catch
                    {
                        throw new Exception("Error opening bitmap: " + bitmapname.Value);
                    }
                }
            }

            if (cachechanged && usecache_)
            {
                // The cache copies are disposed only after they have been written.
                skincache.WriteCacheToFile(cachefile_);
                skincache.Dispose();
            }
        }

        /// <summary>
        /// Gets the font corresponding to the given key from the skin.
        /// </summary>
        /// <param name="key">The key to read the corresponding font.</param>
        /// <returns></returns>
        public Font GetFont(string key)
        {
            // Like the other getters, throws KeyNotFoundException when the key was not read from
            // the skin.
            return fonts_[key];
        }

        /// <summary>
        /// Gets the color corresponding to the given key from the skin.
        /// </summary>
        /// <param name="key">The key to read the corresponding color.</param>
        /// <returns></returns>
        public Color GetColor(string key)
        {
            return colors_[key];
        }

        /// <summary>
        /// Gets the bitmap corresponding to the given key from the skin.
        /// </summary>
        /// <param name="key">The key to read the corresponding bitmap.</param>
        /// <returns></returns>
        public Bitmap GetBitmap(string key)
        {
            // Returns a new copy the caller owns and must dispose; null for unknown keys and for
            // "none" bitmaps.
            if (bitmaps_.ContainsKey(key))
                return new Bitmap(bitmaps_[key]);
            else
                return null;
        }

        ///<summary>
        /// Gets the int corresponding to the given key from the skin.
        /// </summary>
        /// <param name="key">The key to read the corresponding int.</param>
        public int GetInt(string key)
        {
            return integers_[key];
        }

        /// <summary>
        /// Calculates the relative int from the percentual value by the skin.
        /// </summary>
        /// <param name="key">The key to read the corresponding int.</param>
        /// <param name="max">The maximum which somehow should be the result of the relative int.</param>
        /// <returns></returns>
        public int GetRelativeInt(string key, int max)
        {
            // The stored int is a percentage of max, truncated toward zero: 25 of 480 gives 120,
            // 33 of 50 gives 16.
            return (int)((integers_[key] / 100f) * max);
        }

        /// <summary>
        /// Gets the boolean corresponding to the given key from the skin.
        /// </summary>
        /// <param name="key">The key to read the corresponding boolean.</param>
        /// <returns></returns>
        public bool GetBoolean(string key)
        {
            return booleans_[key];
        }

        /// <summary>
        /// Gets the string corresponding to the given key from the skin.
        /// </summary>
        /// <param name="key">The key to read the corresponding string.</param>
        /// <returns></returns>
        public string GetString(string key)
        {
            return strings_[key];
        }

        /// <summary>
        /// Gets the point corresponding to the given key from the skin.
        /// </summary>
        /// <param name="key">The key to read the corresponding point.</param>
        /// <returns></returns>
        public Point GetPoint(string key)
        {
            return points_[key];
        }

        /// <summary>
        /// Gets the relative point corresponding to the given key from the skin.
        /// </summary>
        /// <param name="key">The key to read the corresponding point.</param>
        /// <param name="bounds">The bounds which somehow should be the resullt of the relative point.</param>
        /// <returns></returns>
        public Point GetRelativePoint(string key, Point bounds)
        {
            Point point = points_[key];
            // Both coordinates are percentages of bounds: (50,10) with bounds (800,480) gives
            // (400,48).
            return new Point((int)((point.X / 100f) * bounds.X), (int)((point.Y / 100f) * bounds.Y));
        }

        /// <summary>
        /// Gets the string list corresponding to the given key from the skin.
        /// </summary>
        /// <param name="key">The key to read the corresponding string list.</param>
        /// <returns></returns>
        public List<string> GetStringList(string key)
        {
            return stringlists_[key];
        }

        /// <summary>
        /// Parses elements from string and saves them in a temporary list.
        /// </summary>
        /// <param name="sourcestring">The string to parse from.</param>
        /// <param name="separator">The char to use as separator.</param>
        /// <returns></returns>
        private static List<string> parseElementsFromString(string sourcestring, char separator)
        {
            // Splits on every separator without trimming. "800x480,1024x600" gives two tokens;
            // "a,,b" keeps the empty middle token; a trailing empty token is dropped, so "a,"
            // gives one token and "" gives an empty list.
            List<string> tokenlist = new List<string>();
            while (true)
            {
                bool sep_found = false;
                foreach (char charfound in sourcestring)
                {
                    if (charfound == separator)
                    {
                        sep_found = true;
                    }
                }
                if (!sep_found)
                    break;
                String token = sourcestring.Substring(0, sourcestring.IndexOf(separator));
                tokenlist.Add(token);
                sourcestring = sourcestring.Substring(sourcestring.IndexOf(separator) + 1);
            }
            //Lastelement
            if (sourcestring.Length != 0)
                tokenlist.Add(sourcestring);
            return tokenlist;
        }
    }
}
