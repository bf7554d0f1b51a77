/*
 * Reads the package configuration "path.ini" and extracts one reader name plus any "cmd" command
 * lines. Both "rdn" and "name" are accepted as the name key, matched without regard to case. The
 * value passes through GetReaderName, which trims a trailing interface suffix. Parsing stops and
 * FileValid is cleared at the first duplicate name, name line without a value, or malformed
 * command line, and ClearIniLines then runs in every case.
 */
namespace Firmware
{
    using System;
    using System.Collections.Generic;
    using Utilities;

    class ConfigIni : Ini
    {
        readonly string _readerNameKeyCIR315 = "rdn";
        readonly string _readerNameKeyOthers = "name";
        readonly string _commandKey = "cmd";

        string _readerName = "";
        List<IniCommand> _commandList = new List<IniCommand>();

        public ConfigIni(string iniPath)
            : base(iniPath, "path.ini")
        {
            if (this.FilePresent && this.FileValid)
            {
                this.parseIniContents();
            }

            this.ClearIniLines();
        }

        public string ReaderName
        {
            get { return _readerName; }
        }

        public List<IniCommand> Commands
        {
            get { return _commandList; }
        }

        private void parseIniContents()
        {
            foreach (string[] iniLine in this.IniLines)
            {
                if (iniLine[0].Equals(_readerNameKeyCIR315, StringComparison.OrdinalIgnoreCase) ||
                    iniLine[0].Equals(_readerNameKeyOthers, StringComparison.OrdinalIgnoreCase))
                {
                    // A second name line is rejected only while a non-empty name is stored. If the
                    // first value reduced to an empty string, a later name line is still accepted.
                    if (string.IsNullOrEmpty(_readerName))
                    {
                        if (iniLine.Length >= 2)
                        {
                            GetReaderName(iniLine[1]);
                        }
                        else
                        {
                            this.FileValid = false;
                            break;
                        }
                    }
                    else
                    {
                        this.FileValid = false;
                        break;
                    }
                }
                else if (iniLine[0].Equals(_commandKey, StringComparison.OrdinalIgnoreCase))
                {
                    if (iniLine.Length >= 3)
                    {
                        string strCommand = Helper.RemoveWhiteSpace(iniLine[1]);
                        string strResponse = Helper.RemoveWhiteSpace(iniLine[2]);
                        byte[] byCommand = Helper.HexStringToByteArray(strCommand);
                        // The null check is what rejects a command the hex conversion cannot read.
                        // The response is only checked, not converted, and is stored as text.
                        if ((byCommand != null) && Helper.IsValidHexString(strResponse, true))
                        {
                            if (iniLine.Length == 4)
                            {
                                _commandList.Add(new IniCommand(byCommand, strResponse, iniLine[3]));
                            }
                            else
                            {
                                _commandList.Add(new IniCommand(byCommand, strResponse));
                            }
                        }
                        else
                        {
                            this.FileValid = false;
                            break;
                        }
                    }
                    else
                    {
                        this.FileValid = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only the first matching suffix is removed: " ICC" and " SAM" are four characters and "
        /// PICC" is five, so "ABC 1 PICC" and "ABC 1 ICC" both become "ABC 1". A value with none of
        /// them is kept whole. The " ICC" test cannot match " PICC" because the character before
        /// "ICC" there is "P", not a space. Case matters in these tests.
        /// </summary>
        private void GetReaderName(string iniReaderName)
        {
            if (iniReaderName.EndsWith(" ICC") || iniReaderName.EndsWith(" SAM"))
            {
                _readerName = iniReaderName.Substring(0, iniReaderName.Length - 4);
            }
            else
                if (iniReaderName.EndsWith(" PICC"))
                {
                    _readerName = iniReaderName.Substring(0, iniReaderName.Length - 5);
                }
                else
                {
                    _readerName = iniReaderName;
                }
        }
    }
}
