/*
 * Gives file operations a status code instead of exceptions. Each public method first resets the
 * shared _fileStatus to StatusOK, runs the IO call and, on failure, maps the exception to a
 * FileStatus through SetFileStatusFromException. The same value is returned and stays readable as
 * LastStatus until the next call. SetPathFileName stores a target file for the one-argument
 * AppendLineToFile, and ReadFile keeps the lines it read for the Lines property.
 */
using System;
using System.IO;

namespace Utilities
{
    class FileHelper
    {
        #region Local definitions
        public enum FileStatus
        {
            UnknownStatus = 0,
            StatusOK = 1,
            ReadSuccess = 2,
            ReadFailed = 3,
            FileNotFound = 4,
            InvalidPath = 5,
            PathTooLong = 6,
            NotAFile = 7,
            FileIsEmpty = 8,
            AccessDenied = 9
        }
        #endregion

        #region Private member variables
        private string _filePathName = string.Empty;
        private string[] _lines;
        private FileStatus _fileStatus;
        #endregion

        #region Public methods
        public FileStatus SetPathFileName(string filePathName)
        {
            _fileStatus = FileStatus.StatusOK;

            string path = Path.GetDirectoryName(filePathName);

            // The directory part must already exist. GetDirectoryName returns null for a root path
            // such as C:\, which is treated as an invalid path.
            if (path == null || !Directory.Exists(path))
            {
                _fileStatus = FileStatus.InvalidPath;
            }
            else if (path.Equals(filePathName))
            {
                _fileStatus = FileStatus.NotAFile;
            }
            else
            {
                // The stored name changes only on success, so a rejected call keeps any earlier
                // target.
                _filePathName = filePathName;
            }

            return _fileStatus;
        }

        public FileStatus CreateDirectory(string pathName)
        {
            _fileStatus = FileStatus.StatusOK;

            if (!Directory.Exists(pathName))
            {
                try
                {
                    Directory.CreateDirectory(pathName);
                }
                catch (Exception ex)
                {
                    // DirectoryNotFoundException and PathTooLongException derive from IOException,
                    // so here they also end as InvalidPath rather than the finer codes the shared
                    // mapper would give.
                    if (ex is IOException)
                    {
                        _fileStatus = FileStatus.InvalidPath;
                    }
                    else
                    {
                        SetFileStatusFromException(ex);
                    }
                }
            }

            return _fileStatus;
        }

        public FileStatus AppendLineToFile(string line)
        {
            _fileStatus = FileStatus.StatusOK;

            if (!string.IsNullOrEmpty(_filePathName))
            {
                // The inner call overwrites _fileStatus, which is what this method returns, so its
                // outcome passes through even though its return value is discarded.
                AppendLineToFile(_filePathName, line);
            }
            else
            {
                _fileStatus = FileStatus.FileNotFound;
            }
            
            return _fileStatus;
        }

        public FileStatus AppendLineToFile(string filePathName, string line)
        {
            _fileStatus = FileStatus.StatusOK;

            try
            {
                // File.AppendText creates the file if it is missing, and the file is opened anew
                // for each line, so nothing stays open between calls.
                using (StreamWriter sw = File.AppendText(filePathName))
                {
                    sw.WriteLine(line);
                }
            }
            catch (Exception ex)
            {
                SetFileStatusFromException(ex);
            }

            return _fileStatus;
        }


        public FileStatus ReadFile(string filePathName)
        {
            _fileStatus = FileStatus.StatusOK;

            try
            {
                // _lines is replaced only when the read succeeds; after a failure Lines still
                // holds the earlier content, or null if nothing has been read.
                _lines = System.IO.File.ReadAllLines(filePathName);
                if (_lines.Length == 0)
                {
                    _fileStatus = FileStatus.FileIsEmpty;
                }
                else
                {
                    _fileStatus = FileStatus.ReadSuccess;
                }
            }
            catch (Exception ex)
            {
                SetFileStatusFromException(ex);
            }
            
            return _fileStatus;
        }

        #endregion

        #region Public properties
        public FileStatus LastStatus
        {
            get { return _fileStatus; }
        }

        public string[] Lines
        {
            get { return _lines; }
        }
        #endregion
        #region Private helper functions
        private void SetFileStatusFromException(Exception ex)
        {
            _fileStatus = FileStatus.ReadFailed;

            // Order matters: DirectoryNotFoundException, PathTooLongException and
            // FileNotFoundException all derive from IOException, so they are tested before the
            // generic IOException branch. Anything unmatched, including write failures, keeps
            // ReadFailed.
            if (ex is ArgumentException || ex is DirectoryNotFoundException || ex is NotSupportedException)
            {
                _fileStatus = FileStatus.InvalidPath;
            }
            else if (ex is PathTooLongException)
            {
                _fileStatus = FileStatus.PathTooLong;
            }
            else if (ex is FileNotFoundException)
            {
                _fileStatus = FileStatus.FileNotFound;
            }
            else if (ex is IOException)
            {
                _fileStatus = FileStatus.ReadFailed;
            }
            else if (ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
            {
                _fileStatus = FileStatus.AccessDenied;
            }
        }
        #endregion
    }
}
