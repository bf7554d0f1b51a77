/*
 * Loads a firmware .hex file and keeps the bytes of each record line. The constructor builds the
 * path and calls ReadHexFile, which reads the file through FileHelper and hands each line to
 * ParseLine. The first unreadable line stops the scan and leaves FileValid false.
 */
namespace Firmware
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Utilities;

    class FirmwareHexFile
    {
        bool _filePresent = false;
        bool _fileValid = false;
        List<byte[]> _firmwareLines = new List<byte[]>();

        public FirmwareHexFile(string hexFilePath, string hexFileName)
        {
            string hexFilePathName;
            // An empty folder path means the current directory.
            if (hexFilePath.Length == 0)
            {
                hexFilePathName = Path.Combine(".", hexFileName);
            }
            else
            {
                hexFilePathName = Path.Combine(hexFilePath, hexFileName);
            }
            this.ReadHexFile(hexFilePathName);
        }

        public bool FileValid
        {
            get { return _fileValid; }
        }

        public bool FilePresent
        {
            get { return _filePresent; }
        }

        public List<byte[]> FirmwareLines
        {
            get { return _firmwareLines; }
        }

        private void ReadHexFile(string hexFilePathName)
        {
            FileHelper fileHelper = new FileHelper();
            FileHelper.FileStatus fileStatus = fileHelper.ReadFile(hexFilePathName);
            if (fileStatus == FileHelper.FileStatus.ReadSuccess)
            {
                // The file counts as present only when the read succeeds.
                _filePresent = true;
                foreach (string line in fileHelper.Lines)
                {
                    // FileValid reflects the last line parsed, so a file that reads successfully
                    // but has no lines stays invalid.
                    _fileValid = this.ParseLine(line);
                    if (!_fileValid)
                    {
                        break;
                    }
                }
            }
            else
            {
                _fileValid = false;
                if (fileStatus == FileHelper.FileStatus.FileNotFound)
                {
                    _filePresent = false;
                }
            }
        }

        private bool ParseLine(string line)
        {
            bool ok = true;

            string firstCharacter = ":";
            // Lines not starting with a colon are skipped and still count as valid. For the
            // others, the text after the colon is converted and stored, and a null conversion
            // result fails the file.
            if (line.StartsWith(firstCharacter))
            {
                byte[] byLine = Helper.HexStringToByteArray(line.Substring(1));
                ok = (byLine != null);
                if (ok)
                {
                    _firmwareLines.Add(byLine);
                }
            }
            return ok;
        }
    }

}
