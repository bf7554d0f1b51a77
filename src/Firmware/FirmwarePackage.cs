/*
 * Validates one firmware package folder and derives its identity from the hex file name. The
 * constructor chains the checks in order: find the single hex file and parse it, then parse
 * "path.ini" and "cs.ini", then take the reader name from path.ini and the model name and version
 * from the hex file name. A failure at any step skips the later ones and is logged. PackageOK
 * reports the outcome, and the other properties expose what was found.
 */
namespace Firmware
{
    using System;
    using System.IO;
    using Utilities;

    /// <summary>
    /// One package folder holds exactly one .hex file, "path.ini" and optionally "cs.ini". It is
    /// usable only if the hex file, "path.ini" and any "cs.ini" parse and a reader name and version
    /// are found.
    /// </summary>
    class FirmwarePackage
    {
        /// <summary>
        /// Stays null unless the hex file is found and valid, and _firmwareHexFile likewise stays
        /// null when no single hex file is found.
        /// </summary>
        ConfigIni _configIni;
        CheckConfigIni _checkConfigIni;
        FirmwareHexFile _firmwareHexFile;
        /// <summary>
        /// Starts false and is narrowed step by step. FirmwarePackages keeps only packages where it
        /// ends true.
        /// </summary>
        bool _packageOK;

        string _readerName = "";
        string _readerModelName = "";
        string _firmwareVersion = "";

        string _packageName = "";

        public FirmwarePackage(string firmwarePackagePath)
        {
            string firmwareHexFileName = this.FindFirmwareHexFile(firmwarePackagePath);
            Logger.AddLine("Initialising firmware package at [{0}]", firmwarePackagePath);

            _packageOK = false;
            if (!string.IsNullOrEmpty(firmwareHexFileName))
            {
                _firmwareHexFile = new FirmwareHexFile(firmwarePackagePath, firmwareHexFileName);
                if (_firmwareHexFile.FileValid)
                {
                    _configIni = new ConfigIni(firmwarePackagePath);
                    _checkConfigIni = new CheckConfigIni(firmwarePackagePath);

                    _packageOK = _configIni.FileValid;
                    if (!_packageOK)
                    {
                        Logger.AddLine("Failed - Firmware config file invalid!");
                    }

                    // A missing cs.ini is allowed; one that is present must be valid.
                    if (_checkConfigIni.FilePresent)
                    {
                        _packageOK &= _checkConfigIni.FileValid;
                        if (!_packageOK)
                        {
                            Logger.AddLine("Failed - Firmware check config file invalid!");
                        }
                    }

                    if (_packageOK)
                    {
                        _readerName = _configIni.ReaderName;
                        _readerModelName = this.GetReaderModelName(firmwareHexFileName);
                        _firmwareVersion = this.GetFirmwareVersion(firmwareHexFileName);
                        // Built before the emptiness check below, so a rejected package can still
                        // hold a partial name. Reader name "ABC 1" and version "0102" give "ABC
                        // 1_FW0102".
                        _packageName = _readerName.Trim() + "_FW" + _firmwareVersion.Trim();
                        // The model name is not checked, so a package whose file name lacks "CIR"
                        // is still accepted with an empty model.
                        _packageOK = (!string.IsNullOrEmpty(_readerName) && !string.IsNullOrEmpty(_firmwareVersion));
                        if (!_packageOK)
                        {
                            Logger.AddLine("Failed - Firmware package reader name or firmware version invalid!");
                        }
                    }
                }
                else
                {
                    Logger.AddLine("Failed - Firmware hex file invalid!");
                }
            }
            else
            {
                Logger.AddLine("Failed - Firmware hex file not found!");
            }

            if (_packageOK)
            {
                Logger.AddLine("Success; package name = [{0}]!", _packageName);
            }
        }

        public bool PackageOK
        {
            get { return _packageOK; }
        }

        public string PackageName
        {
            get { return _packageName; }
        }

        public string ReaderName
        {
            get { return _readerName; }
        }

        public string ReaderModelName
        {
            get { return _readerModelName; }
        }

        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
        }

        public string ReaderModelAndFirmwareVersion
        {
            // With model "CIR315" and version "0102" this is "CIR315_0102", and with an empty
            // model it is "_0102".
            get { return _readerModelName + "_" + _firmwareVersion; }
        }

        public FirmwareHexFile FirmwareHexFile
        {
            get { return _firmwareHexFile; }
        }

        public ConfigIni ConfigIni
        {
            get { return _configIni; }
        }

        public CheckConfigIni CheckConfigIni
        {
            get { return _checkConfigIni; }
        }

        private string FindFirmwareHexFile(string firmwarePackagePath)
        {
            string firmwareHexFileName = string.Empty;

            string hexFilter = "*.hex";
            string[] hexFiles = Directory.GetFiles(firmwarePackagePath, hexFilter);
            if (hexFiles != null)
            {
                // Zero or several .hex files both give an empty name, which the constructor treats
                // as not found. Only the file name is returned, and FirmwareHexFile joins it back
                // to the folder.
                if (hexFiles.Length == 1)
                {
                    firmwareHexFileName = Path.GetFileName(hexFiles[0]);
                }
            }
            return firmwareHexFileName;
        }

        /// <summary>
        /// Takes the text from "CIR" up to the next underscore, then drops letters just before that
        /// underscore. For "CIR315A_V0102_x.hex", iStart is 0 and iEnd is 7; the letter "A" at 6
        /// moves iEnd to 6, and the digit at 5 stops the loop, giving "CIR315". Without "CIR",
        /// without a later underscore, or with only letters in between, the result is empty.
        /// </summary>
        private string GetReaderModelName(string firmwareHexFileName)
        {
            string readerModelName = string.Empty;

            int iStart = firmwareHexFileName.IndexOf("CIR");
            int iEnd = firmwareHexFileName.IndexOf("_", iStart + 1);
            while ((iEnd > 0) && Char.IsLetter(firmwareHexFileName, iEnd - 1))
            {
                iEnd--;
            }

            if (iStart > -1 && iEnd > iStart)
            {
                readerModelName = firmwareHexFileName.Substring(iStart, iEnd - iStart);
            }
            return readerModelName;
        }

        /// <summary>
        /// Takes the text between "_V" and the next underscore. "CIR315A_V0102_x.hex" gives "0102".
        /// Without "_V", or with no underscore after it, the version is empty and the package is
        /// rejected.
        /// </summary>
        private string GetFirmwareVersion(string firmwareHexFileName)
        {
            string firmwareVersion = string.Empty;

            int iStart = firmwareHexFileName.IndexOf("_V");
            if (iStart > -1)
            {
                iStart = iStart + 2;
            }
            // The search begins one past the first version character, so the version is at least
            // one character long.
            int iEnd = firmwareHexFileName.IndexOf("_", iStart + 1);
            if (iStart > -1 && iEnd > iStart)
            {
                firmwareVersion = firmwareHexFileName.Substring(iStart, iEnd - iStart);
            }
            return firmwareVersion;
        }
    }
}
