/*
 * Reads the optional check configuration file "cs.ini" from a package folder and turns each "cmd"
 * line into an IniCommand holding the command bytes, the response hex text and, when given, a
 * fourth field. The base Ini supplies the lines and the FilePresent and FileValid flags, and
 * parsing runs only when both are set. A malformed command line clears FileValid.
 */
namespace Firmware
{
    using System;
    using System.Collections.Generic;
    using Utilities;

    class CheckConfigIni : Ini
    {
        readonly string _commandKey = "cmd";

        List<IniCommand> _commandList = new List<IniCommand>();

        public CheckConfigIni(string iniPath)
            : base(iniPath, "cs.ini")
        {
            if (this.FilePresent && this.FileValid)
            {
                this.parseIniContents();
            }

            // Runs whatever the parse outcome. It must stay below parseIniContents, which reads
            // IniLines.
            this.ClearIniLines();
        }

        public List<IniCommand> Commands
        {
            get { return _commandList; }
        }


        private void parseIniContents()
        {
            foreach (string[] iniLine in this.IniLines)
            {
                if (iniLine[0].Equals(_commandKey, StringComparison.OrdinalIgnoreCase))
                {
                    if (iniLine.Length >= 3)
                    {
                        string strCommand = Helper.RemoveWhiteSpace(iniLine[1]);
                        string strResponse = Helper.RemoveWhiteSpace(iniLine[2]);
                        byte[] byCommand = Helper.HexStringToByteArray(strCommand);
                        if ((byCommand != null) && Helper.IsValidHexString(strResponse, true))
                        {
                            // A line with more than four fields is stored as if it had three, so
                            // fields past the fourth are ignored.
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
                            // The break leaves commands added from earlier lines in the list even
                            // though the file is now marked invalid.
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
    }
}
