using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// This class is used to load a language file.<br/>
/// The project supports 2 languages (english | german) at the moment, but can be 
/// easily extended by almost every language when the language file is created.<br/>
/// The language file is a textfile named "xyz.lang" <br/>
/// Format of one entry (non empty lines): <br/>
/// - Comment: #comment <br/>
/// - Entry: key:value 
/// @version 1.0 03/11/2010
/// </summary>
namespace Languages
{
    /// <summary>
    /// Reads one file of key:value lines into a sorted list; empty lines and lines starting with
    /// '#' are skipped.
    /// </summary>
    public static class Language
    {
        private const char keyseparator = ':';

        /// <summary>
        /// Reads all comments and entries from the given language file and brings it into a sorted list.
        /// </summary>
        /// <param name="fileName">The name of the language file to read.</param>
        /// <returns></returns>
        public static SortedList<string, string> ReadFromFile(string fileName)
        {
            StreamReader file;
            try
            {
                file = new StreamReader(fileName);
            }
            catch
            {
                throw new Exception("Error opening file: " + fileName);
            }
            using (file)
            {
                int linenumber = 0;
                SortedList<string, string> lang = new SortedList<string, string>();
                while (!file.EndOfStream)
                {
                    linenumber++;
                    String line = file.ReadLine();
                    if (line == null)
                        throw new Exception("Error reading " + fileName + " at line " + linenumber.ToString() + ".");
                    //Recognize comments and skip them, so do empty lines.
                    if (line.Length == 0 || line[0] == '#')
                        continue;
                    try
                    {
                        int start = 0;
                        // Splits at the first ':' only, so "Exit:Quit: now" gives key "Exit" and value
                        // "Quit: now", untrimmed. A line without ':' or a repeated key throws and is
                        // reported with its 1-based line number.
                        int end = line.IndexOf(keyseparator);
                        String key = line.Substring(start, end - start);
                        start = end + 1;
                        String value = line.Substring(start);
                        lang.Add(key, value);
                    }
                    catch
                    {
                        throw new Exception("Error reading " + fileName + " at line " + linenumber.ToString() + ".");
                    }
                }
                file.Close();
                return lang;
            }
        }
    }
}
