/*
 * Loads settings from a line-based text file of the form key:Type(value)rest and keeps each line
 * as a Setting so it can be written back in order. The value is also parsed into a typed sorted
 * list chosen by the Type text. Callers read and change values through the Get/Set accessors,
 * which touch only the typed lists. UpdateValues or WriteToFile copies those typed values back
 * into the Setting lines before output, while WriteToFileWithoutUpdate writes the lines as they
 * stand. Empty lines and lines starting with '#' are dropped on reading, so they are not written
 * back.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using SD = System.Drawing;

namespace AppSettingsNS
{
    class AppSettings : IDisposable
    {
        const string IntS = "Int";
        const string BoolS = "Bool";
        const string StringS = "String";
        const string FontS = "Font";
        const string ColorS = "Color";
        const string BitmapS = "Bitmap";
        const string PointS = "Point";
        const string StringListS = "StringList";

        /// <summary>
        /// Layout characters of a setting line; Setting.WholeLine uses the same four characters to
        /// rebuild a line.
        /// </summary>
        public const char keyseparator = ':';
        public const char valueseparator = ',';
        public const char valuebegin = '(';
        public const char valueend = ')';

        /// <summary>
        /// Every parsed line in file order, including those whose Type matches no typed list; null
        /// until ReadFromFile runs.
        /// </summary>
        public List<Setting> settings_;

        /// <summary>
        /// One lookup per value type, keyed by the setting key. SortedList.Add throws on a key
        /// already present, and the indexer throws KeyNotFoundException for a missing one.
        /// </summary>
        private SortedList<string, SD.Font> fonts_ = new SortedList<string, SD.Font>();
        private SortedList<string, SD.Color> colors_ = new SortedList<string, SD.Color>();
        private SortedList<string, SD.Bitmap> bitmaps_ = new SortedList<string, SD.Bitmap>();
        private SortedList<string, int> integers_ = new SortedList<string, int>();
        private SortedList<string, bool> booleans_ = new SortedList<string, bool>();
        private SortedList<string, string> strings_ = new SortedList<string, string>();
        private SortedList<string, SD.Point> points_ = new SortedList<string, SD.Point>();
        private SortedList<string, List<string>> stringlists_ = new SortedList<string, List<string>>();
        /// <summary>
        /// Holds the raw value text of Bitmap lines; the Bitmap objects used by GetBitmap,
        /// SetBitmap and Dispose live in bitmaps_.
        /// </summary>
        private SortedList<string, string> bitmapnames_ = new SortedList<string, string>();

        public AppSettings()
        {

        }


        #region interface Members

        public void Dispose()
        {
            // Disposes each bitmap in bitmaps_; GetBitmap hands out copies, so bitmaps held by
            // callers are separate objects.
            foreach (KeyValuePair<string, SD.Bitmap> kv in bitmaps_)
                kv.Value.Dispose();
        }

        #endregion

        public void ReadFromFile(string fileName)
        {
            System.IO.StreamReader sr;
            try
            {
                // Any failure to open the file is reported as one generic exception naming the
                // file; the original cause is not kept.
                sr = new System.IO.StreamReader(fileName);
            }
            catch 
            {
                throw (new Exception("Error opening file: " + fileName));   
            }
            using (sr)
            {
                int linecounter = 0;
                Exception exception = new Exception("Error reading " + fileName + " at line " + linecounter.ToString() + ".");

                // make sure the list is empty
                if (settings_ != null)
                    settings_.Clear();
                // settings_ starts empty for this file, but the typed lists are not cleared here,
                // so a key already held in the typed list for its type makes Add throw.
                settings_ = new List<Setting>();
                while (!sr.EndOfStream)
                {
                    linecounter++;
                    exception = new Exception("Error reading " + fileName + " at line " + linecounter.ToString() + ".");
                    string sLine = sr.ReadLine();
                    if (sLine == null)
                        throw exception;
                    // Skip empty lines
                    if (sLine.Length == 0)
                        continue;
                    // Comment lines are skipped without being stored, so writing back does not
                    // reproduce them.
                    if (sLine[0] == '#')
                        // Skip comment lines
                        continue;
                    try
                    {
                        int begin = 0;
                        // Each part is cut at the first occurrence of its separator in the whole
                        // line: 'Width:Int(640) # w' gives key 'Width', type 'Int', value '640'
                        // and rest ' # w'. A value containing ')' ends at that character. A
                        // missing separator gives IndexOf -1, which makes Substring throw, and the
                        // line-numbered exception is raised.
                        int end = sLine.IndexOf(keyseparator);
                        string key = sLine.Substring(begin, end - begin);
                        begin = end + 1;

                        end = sLine.IndexOf(valuebegin);
                        string type = sLine.Substring(begin, end - begin);
                        begin = end + 1;

                        end = sLine.IndexOf(valueend);
                        string str = sLine.Substring(begin, end - begin);
                        string rest = "";
                        if (sLine.Length > end + 1)
                            rest = sLine.Substring(end + 1, sLine.Length - end - 1);
                        // The line is kept whatever its type; a Type matching none of the branches
                        // below is stored only here and written back unchanged.
                        settings_.Add(new Setting(key, type, str, rest));

                        // Numbers are parsed with the current culture; a value that fails to
                        // parse, or a key repeated within one type, raises the line-numbered
                        // exception.
                        if (type == IntS)
                            integers_.Add(key, int.Parse(str));
                        else if (type == BoolS)
                            booleans_.Add(key, bool.Parse(str));
                        else if (type == StringS)
                            strings_.Add(key, str);
                        else if (type == "FoldedSeparator")
                            strings_.Add(key, str);
                        else if (type == PointS)
                        {
                            // A Point value 'X,Y' such as '10,20' becomes Point(10,20); fewer than
                            // two parts throws.
                            List<string> parsed = parseElementsFromString(str, valueseparator);
                            points_.Add(key, new SD.Point(int.Parse(parsed[0]), int.Parse(parsed[1])));
                        }
                        else if (type == FontS)
                        {
                            // A Font value is 'name,size,style', for example 'Arial,10,Bold'; the
                            // style name is matched ignoring case.
                            List<string> parsed = parseElementsFromString(str, valueseparator);

                            fonts_.Add(key, new SD.Font(parsed[0], float.Parse(parsed[1]),
                                      (SD.FontStyle)Enum.Parse(typeof(SD.FontStyle), parsed[2], true)));
                        }

                        else if (type == ColorS)
                        {
                            List<string> parsed = parseElementsFromString(str, valueseparator);
                            // Three parts, red, green and blue, each from 0 to 255, for example
                            // '255,128,0'; this FromArgb overload sets alpha to 255.
                            colors_.Add(key, SD.Color.FromArgb(int.Parse(parsed[0]), int.Parse(parsed[1]), int.Parse(parsed[2])));
                        }
                        else if (type == BitmapS)
                            bitmapnames_.Add(key, str);
                        else if (type == StringListS)
                        {
                            // A StringList value 'a,b,c' becomes three strings; see
                            // parseElementsFromString for how empty parts are handled.
                            List<string> parsed = parseElementsFromString(str, valueseparator);
                            stringlists_.Add(key, parsed);
                        }
                    }
                    catch
                    {
                        throw (exception);
                    }
                }
                sr.Close();
            }
        }

        /// <summary>
        /// When there are no settings, nothing is written and the file is not opened or created;
        /// append true adds after the existing content.
        /// </summary>
        public void WriteToFile(string fileName, bool append)
        {

            // this just outputs the settings data linelist to the setup file...
            if (settings_ == null || settings_.Count == 0)
                return;

            System.IO.StreamWriter sw;
            try
            {
                sw = new System.IO.StreamWriter(fileName, append);
            }
            catch
            {
                throw (new Exception("Error writing file: " + fileName));
            }
            using (sw)
            {
                // make sure the settings contain updatd values, as defined in the XXXs_ List
                foreach (Setting i_set in settings_)
                {
                    // Rebuilds each value from its typed list, while FoldedSeparator, Bitmap and
                    // unknown types keep the text read from the file. Keys added only through the
                    // setters have no Setting line and are not written.
                    if (i_set.Type == IntS) i_set.Value = integers_[i_set.Key].ToString();
                    else if (i_set.Type == BoolS) i_set.Value = booleans_[i_set.Key].ToString();
                    else if (i_set.Type == StringS) i_set.Value = strings_[i_set.Key];
                    else if (i_set.Type == "FoldedSeparator") ;
                    else if (i_set.Type == PointS) i_set.Value = points_[i_set.Key].X.ToString() + valueseparator + points_[i_set.Key].Y.ToString();
                    else if (i_set.Type == FontS) i_set.Value = fonts_[i_set.Key].Name + valueseparator + fonts_[i_set.Key].Size.ToString() + valueseparator + fonts_[i_set.Key].Style.ToString();
                    else if (i_set.Type == ColorS) i_set.Value = colors_[i_set.Key].R.ToString() + valueseparator + colors_[i_set.Key].G.ToString() + valueseparator + colors_[i_set.Key].B.ToString();
                    else if (i_set.Type == BitmapS) ;
                    else if (i_set.Type == StringListS)
                    {
                        // Joins with the separator and drops the trailing one: ['a','b'] gives
                        // 'a,b,' and then 'a,b'. An empty list gives an empty value.
                        i_set.Value = "";
                        foreach(string str in stringlists_[i_set.Key])
                            i_set.Value = i_set.Value + str + valueseparator;
                        if (i_set.Value.Length > 0)
                            i_set.Value = i_set.Value.Substring(0, i_set.Value.Length - 1);
                    }
                    // The whole line goes out, so any text that followed the closing bracket on
                    // reading is kept.
                    sw.WriteLine(i_set.WholeLine);
                }
                sw.Flush();
                sw.Close();
            }
        }

        /// <summary>
        /// Same refresh as WriteToFile without writing anything; settings_ has to be non-null, so
        /// call it after ReadFromFile.
        /// </summary>
        public void UpdateValues()
        {
            // updates seettings lines from the typed lists

            // make sure the settings contain updatd values, as defined in the XXXs_ List
            foreach (Setting i_set in settings_)
            {
                if (i_set.Type == IntS) i_set.Value = integers_[i_set.Key].ToString();
                else if (i_set.Type == BoolS) i_set.Value = booleans_[i_set.Key].ToString();
                else if (i_set.Type == StringS) i_set.Value = strings_[i_set.Key];
                else if (i_set.Type == "FoldedSeparator") ;
                else if (i_set.Type == PointS) i_set.Value = points_[i_set.Key].X.ToString() + valueseparator + points_[i_set.Key].Y.ToString();
                else if (i_set.Type == FontS) i_set.Value = fonts_[i_set.Key].Name + valueseparator + fonts_[i_set.Key].Size.ToString() + valueseparator + fonts_[i_set.Key].Style.ToString();
                else if (i_set.Type == ColorS) i_set.Value = colors_[i_set.Key].R.ToString() + valueseparator + colors_[i_set.Key].G.ToString() + valueseparator + colors_[i_set.Key].B.ToString();
                else if (i_set.Type == BitmapS) ;
                else if (i_set.Type == StringListS)
                {
                    i_set.Value = "";
                    foreach (string str in stringlists_[i_set.Key])
                        i_set.Value = i_set.Value + str + valueseparator;
                    if (i_set.Value.Length > 0)
                        i_set.Value = i_set.Value.Substring(0, i_set.Value.Length - 1);
                }
            }
        }
        /// <summary>
        /// Writes each Setting's current Value, so changes made through the setters only appear if
        /// UpdateValues ran first.
        /// </summary>
        public void WriteToFileWithoutUpdate(string fileName, bool append)
        {
            //this does not update the setting list before saving it

            // this just outputs the settings data linelist to the setup file...
            if (settings_ == null || settings_.Count == 0)
                return;

            System.IO.StreamWriter sw;
            try
            {
                sw = new System.IO.StreamWriter(fileName, append);
            }
            catch
            {
                throw (new Exception("Error writing file: " + fileName));
            }
            foreach (Setting i_set in settings_)
                sw.WriteLine(i_set.WholeLine);
            sw.Flush();
            sw.Close();
        }

        #region Accessors

        public SD.Font GetFont(string key)
        {
            // Getters index the typed list directly and throw KeyNotFoundException for an unknown
            // key.
            return fonts_[key];
        }
        public SD.Color GetColor(string key)
        {
            return colors_[key];
        }
        public SD.Bitmap GetBitmap(string key)
        {
            // Returns a new Bitmap copied from the stored one, so the caller owns it and the
            // stored bitmap stays for Dispose; returns null when the key is missing.
            if (bitmaps_.ContainsKey(key))
                return new SD.Bitmap(bitmaps_[key]);
            else
                return null;
        }
        public int GetInt(string key)
        {
            return integers_[key];
        }
        public bool GetBoolean(string key)
        {
            return booleans_[key];
        }
        public string GetString(string key)
        {
            return strings_[key];
        }
        public SD.Point GetPoint(string key)
        {
            return points_[key];
        }
        public List<string> GetStringList(string key)
        {
            // Returns the stored list itself, not a copy, so changes made to it are picked up by
            // the next update or write.
            return stringlists_[key];
        }


        public void SetFont(string key, SD.Font value)
        {
            // Setters add the key if it is new and overwrite it otherwise; a new key can be read
            // back but has no line in settings_.
            fonts_[key] = value;
        }
        public void SetColor(string key, SD.Color value)
        {
            colors_[key] = value;
        }
        public void SetBitmap(string key, SD.Bitmap value)
        {
            // Only replaces a bitmap under an existing key; an unknown key is ignored.
            if (bitmaps_.ContainsKey(key))
                bitmaps_[key] = value;
        }
        public void SetInt(string key, int value)
        {
            integers_[key] = value;
        }
        public void SetBoolean(string key, bool value)
        {
            booleans_[key] = value;
        }
        public void SetString(string key, string value)
        {
            strings_[key] = value;
        }
        public void SetPoint(string key, SD.Point value)
        {
            points_[key] = value;
        }
        public void SetStringList(string key, List<string> value)
        {
            stringlists_[key] = value;
        }

        #endregion

        #region Public Utils
        // Splits a separator-delimited string into a list of strings
        public static List<string> parseElementsFromString(string sourcestring, char separator)
        {
            // Cuts off the text before each separator until none remains, then adds a non-empty
            // tail last. 'a,,b,' yields 'a', '' and 'b', and an empty string yields an empty list.
            List<string> finalarray = new List<string>();
            while (true)
            {
                bool separatorfound = false;
                // Scans the whole remaining string on each pass only to learn whether another
                // separator exists.
                foreach (char ch in sourcestring)
                    if (ch == separator)
                        separatorfound = true;
                if (!separatorfound)
                    break;
                string tocopy = sourcestring.Substring(0, sourcestring.IndexOf(separator));
                finalarray.Add(tocopy);
                sourcestring = sourcestring.Substring(sourcestring.IndexOf(separator) + 1);
            }
            if (sourcestring.Length != 0)
                finalarray.Add(sourcestring);

            return finalarray;
        }
        #endregion
   
    
        
        #region Inner Setting Class

        /// <summary>
        /// One line of the file, split into key, type, value and the remainder after ')'; only
        /// Value can change after construction.
        /// </summary>
        public class Setting
        {
            private String key_;
            private String type_;
            private String value_;
            private String rest_;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="key">The setting key</param>
            /// <param name="type">The data type</param>
            /// <param name="value">The setting value</param>
            public Setting(String key, String type, String value, String rest)
            {
                this.key_ = key;
                this.type_ = type;
                this.value_ = value;
                this.rest_ = rest;
            }

            /// <summary>
            /// Read only accessor for setting key
            /// </summary>
            public String Key
            {
                get { return key_; }
            }

            /// <summary>
            /// Read only accessor for setting data type
            /// </summary>
            public String Type
            {
                get { return type_; }
            }

            /// <summary>
            /// Read/Write accessor for setting value
            /// </summary>
            public String Value
            {
                get { return value_; }
                set { value_ = value; }
            }
            /// <summary>
            /// Read only accessor for comments at the rest of the line
            /// </summary>
            public String RestOfLine
            {
                get { return rest_; }
            }

            /// <summary>
            /// Read only accessor for the whole setting line including comments
            /// </summary>
            public String WholeLine
            {
                // Reassembles the line: key 'Width', type 'Int', value '800' and rest ' # w' give
                // 'Width:Int(800) # w', which is the line as read but with the new value.
                get { return key_ + keyseparator + type_ + valuebegin + value_ + valueend + rest_; }
            }
        }

        #endregion

    }
}
