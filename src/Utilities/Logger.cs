/*
 * Writes log files named with a timestamp under a Logs folder next to the executable, one line per
 * AddLine call. The first call to AddLine or OpenLogPath creates the folder and fixes the file
 * name for the rest of the run. Every line then goes through the shared FileHelper, which opens
 * and closes the file for each write.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Utilities
{
    static class Logger
    {

        #region Private member variables
        private static FileHelper _fileHelper = new FileHelper();
        private static string _logFilePathName = string.Empty;
        #endregion

        #region public member functions
        public static void OpenLogPath()
        {
            InitialiseFilePathName();
            string logPath = Path.GetDirectoryName(_logFilePathName);
            // Mono's shell execute does not hand a folder on to the desktop's opener, so on Unix
            // the opener is started by name.
            var processStartInfo = Environment.OSVersion.Platform == PlatformID.Unix
                ? new ProcessStartInfo("xdg-open", "\"" + logPath + "\"")
                : new ProcessStartInfo(logPath);
            processStartInfo.UseShellExecute = true;
            Process.Start(processStartInfo);
        }


        public static void AddLine(string format, params object[] arguments)
        {
            // string.Format throws FormatException if the format refers to more arguments than are
            // given.
            AddLine(string.Format(format, arguments));
        }

        public static void AddLine(string line)
        {
            InitialiseFilePathName();
            _fileHelper.AppendLineToFile(line);
        }
        #endregion

        private static void InitialiseFilePathName()
        {
            if (string.IsNullOrEmpty(_logFilePathName))
            {
                DateTime now = DateTime.Now;

                _logFilePathName = Helper.GetApplicationPath("Logs");

                // If the folder cannot be created, the field keeps the folder path, so the name is
                // not rebuilt later and the FileHelper has no target file. AddLine then writes
                // nothing, and OpenLogPath opens the application folder instead.
                if (_fileHelper.CreateDirectory(_logFilePathName) == FileHelper.FileStatus.StatusOK)
                {
                    // The month abbreviation follows the thread's current culture, which
                    // SetLanguage may have changed.
                    _logFilePathName =
                        System.IO.Path.Combine(_logFilePathName, "CircleReaderFirmwareTool_" + now.ToString("ddMMMyyyy_HHmmss") + ".log");
                    _fileHelper.SetPathFileName(_logFilePathName);
                }
            }
        }
    }
}
