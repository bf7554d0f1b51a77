/*
===============================================================================
 Class : Ini
===============================================================================
*/

#region using
using System.IO;
using System.Collections.Generic;
using Utilities;
#endregion

namespace Firmware
{
    /// <summary>
    /// Reads a text file once at construction and keeps each line holding a '#' as an array of its
    /// non-empty '#'-separated fields. It records whether the file was read and whether every line
    /// parsed. FileValid, FilePresent and IniLines expose the result. Nothing re-reads the file
    /// afterwards, so ClearIniLines only empties the list in memory.
    /// </summary>
    class Ini
    {
        bool _filePresent = false;
        bool _fileValid = false;

        /// <summary>
        /// Each entry holds at least two fields, because ParseLine rejects any shorter split.
        /// </summary>
        List<string[]> _iniLines = new List<string[]>();

        /*
        ===============================================================================
         Constructor
        ===============================================================================
        */
        public Ini(string iniPath, string iniFileName)
        {
            string iniPathFileName;

            // An empty path resolves the file name against the current directory, so ("",
            // "config.ini") reads "./config.ini".
            if (iniPath.Length == 0)
            {
                iniPathFileName = Path.Combine(".", iniFileName);
            }
            else
            {
                iniPathFileName = Path.Combine(iniPath, iniFileName);
            }

            ReadIniFile(iniPathFileName);
        }

        /*
        ===============================================================================
         Property: FileValid
        ===============================================================================
        */
        public bool FileValid
        {
            get { return _fileValid; }
            // Derived classes can use this setter to override the parse result.
            protected set { _fileValid = value; }
        }

        /*
        ===============================================================================
         Property: FilePresent
        ===============================================================================
        */
        public bool FilePresent
        {
            get { return _filePresent; }
        }

        /*
        ===============================================================================
         Property: IniLines
        ===============================================================================
        */
        public List<string[]> IniLines
        {
            // Returns the live list, not a copy, so changes made by callers affect this object.
            get { return _iniLines; }
        }

        /*
        ===============================================================================
         Function: ClearIniLines
        ===============================================================================
        */
        public void ClearIniLines()
        {
            // FilePresent and FileValid keep their values.
            _iniLines.Clear();
        }


        /*
        ===============================================================================
         Function: ReadIniFile
        ===============================================================================
        */
        private void ReadIniFile(string iniPathName)
        {
            FileHelper fileHelper = new FileHelper();
            FileHelper.FileStatus fileStatus = fileHelper.ReadFile(iniPathName);

            if (fileStatus == FileHelper.FileStatus.ReadSuccess)
            {
                _filePresent = true;

                foreach (string line in fileHelper.Lines)
                {
                    // Validity follows the latest parsed line, and parsing stops at the first bad
                    // one, so lines parsed before it stay in _iniLines. A file with no lines
                    // leaves _fileValid false from its initializer.
                    _fileValid = ParseLine(line);

                    if (!_fileValid)
                    {
                        break;
                    }
                }
            }

            else
            {
                _fileValid = false;

                // Other read failures leave _filePresent unchanged, which is false here since this
                // runs only from the constructor.
                if (fileStatus == FileHelper.FileStatus.FileNotFound)
                {
                    _filePresent = false;
                }
            }
        }

        /*
        ===============================================================================
         Function: ParseLine
        ===============================================================================
        */
        private bool ParseLine(string line)
        {
            // Starts true, so a line with no separator is skipped without marking the file
            // invalid.
            bool lineOK = true;

            string fieldSeparator = "#";

            // ignore any lines that do not contain a separator
            if (line.Contains(fieldSeparator))
            {
                char[] fieldSeparatorChars = fieldSeparator.ToCharArray();

                // RemoveEmptyEntries drops empty fields. So "FF00##9000" gives two fields and
                // passes, while "FF00#" gives one and fails the check below.
                string[] components = line.Split(fieldSeparatorChars, System.StringSplitOptions.RemoveEmptyEntries);
                lineOK = (components.Length > 1);

                if (lineOK)
                {
                    _iniLines.Add(components);
                }
            }

            return lineOK;
        }
    }
}
