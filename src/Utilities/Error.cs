/*
 * Keeps the most recent failure of an operation as an ErrorCode, plus a message string for
 * exceptions and for PC/SC smart card failures, and by default writes each recorded error to the
 * log through Logger. Callers record an error with one of the SetLast... overloads and then read
 * LastError, LastErrorSuccess or LastErrorString. Overloads without a logError flag use
 * _logErrors, which starts true and is not changed here. Smart card codes are turned into text by
 * the PCSC library's WinSCardHelper. ErrorCodeExtensions maps codes to localised resource strings
 * via LanguageHelper.
 */
using System;
using System.Text;
using PCSC;
using WinSCard = PCSC.WinSCardHelper;

namespace Utilities
{
    class Error
    {
        #region Private member variables
        private ErrorCode _lastError;
        /// <summary>
        /// Both message strings survive later code changes, but LastErrorString shows each one only
        /// while its matching code (ExceptionOccured or SmartCardReaderHasProblem) is current, so
        /// an old message never appears under another code.
        /// </summary>
        private string _lastExceptionString;
        private string _lastSmartCardErrorString;
        /// <summary>
        /// Default for every overload that takes no logError argument.
        /// </summary>
        private bool _logErrors = true;
        #endregion

        #region Construction
        public Error()
        {
            // Starts in the NoError state with empty messages, so LastErrorSuccess is true before
            // any call.
            ClearLastError();
        }
        #endregion

        #region public member functions
        public void ClearLastError()
        {
            // Also resets both messages, unlike SetLastError, which changes only the code.
            _lastError = ErrorCode.NoError;
            _lastExceptionString = string.Empty;
            _lastSmartCardErrorString = string.Empty;
        }

        public void SetLastError(ErrorCode errorCode)
        {
            SetLastError(errorCode, _logErrors);
        }

        public void SetLastError(ErrorCode errorCode, bool logError)
        {
            _lastError = errorCode;

            // NoError is never logged, so a success code can be set without writing to the log.
            // The log line uses LastErrorString, which already reflects the new code.
            if (logError && errorCode != ErrorCode.NoError)
            {
                Logger.AddLine("エラー: {0}", LastErrorString);
            }
        }

        /// <summary>
        /// Logs the caller's own formatted message instead of LastErrorString, and does so even for
        /// NoError; the message strings keep their earlier values.
        /// </summary>
        public void SetLastError(ErrorCode errorCode, string format, params object[] args)
        {
            _lastError = errorCode;

            if (_logErrors)
            {
                Logger.AddLine(format, args);
            }
        }

        public ErrorCode LastError
        {
            get { return _lastError; }
        }

        public bool LastErrorSuccess
        {
            get { return _lastError == ErrorCode.NoError; }
        }

        public void SetLastExceptionError(Exception ex)
        {
            SetLastExceptionError(ex, _logErrors);
        }

        public void SetLastExceptionError(Exception ex, bool logError)
        {
            string exceptionString = ex.Message;

            // Only one level of InnerException is added: the inner message follows the outer one
            // in parentheses after a label, and deeper causes are dropped.
            if (ex.InnerException != null)
            {
                exceptionString += " (原因: " + ex.InnerException.Message + ")";
            }

            SetLastExceptionError(exceptionString, logError);
        }

        public void SetLastSmartCardError(int scardError)
        {
            SetLastSmartCardError(scardError, _logErrors);
        }

        public void SetLastSmartCardError(int scardError, bool logError)
        {
            // Every smart card failure is recorded under the single code
            // SmartCardReaderHasProblem; the PC/SC code itself survives only as its translated
            // message.
            _lastError = ErrorCode.SmartCardReaderHasProblem;
            _lastSmartCardErrorString = WinSCard.GetScardErrorMessage(scardError);

            if (logError)
            {
                // Logged under the same prefix as exception errors.
                Logger.AddLine("例外エラー発生: {0}", _lastSmartCardErrorString);
            }
        }

        public void SetLastExceptionError(string exceptionString)
        {
            SetLastExceptionError(exceptionString, _logErrors);
        }

        public void SetLastExceptionError(string exceptionString, bool logError)
        {
            _lastError = ErrorCode.ExceptionOccured;
            _lastExceptionString = exceptionString;

            if (logError)
            {
                Logger.AddLine("例外エラー発生: {0}", exceptionString);
            }
        }

        public string LastExceptionString
        {
            get { return _lastExceptionString; }
        }

        public string LastSmartCardErrorString
        {
            get { return _lastSmartCardErrorString; }
        }

        public string LastErrorString
        {
            get
            {
                // Enum ToString gives the member name, for example "ExceptionOccured", and the
                // matching message is appended after a space.
                string lastErrorString = _lastError.ToString();

                if (_lastError == ErrorCode.ExceptionOccured)
                {
                    lastErrorString += " " + _lastExceptionString;
                }
                else if (_lastError == ErrorCode.SmartCardReaderHasProblem)
                {
                    lastErrorString += " " + _lastSmartCardErrorString;
                }

                return lastErrorString;
            }
        }
        #endregion
    }
    
    static class ErrorCodeExtensions
    {
        /// <summary>
        /// Looks up each listed code in the resources under the key "ErrorCode" plus the member
        /// name. LanguageHelper.GetString gives an empty string for a missing key, and codes not
        /// listed fall back to the enum member name.
        /// </summary>
        private static string ToString(ErrorCode errorCode)
        {
            string errorString = "";
            switch (errorCode)
            {
                case ErrorCode.NoError: errorString = LanguageHelper.GetString("ErrorCodeNoError"); break;
                case ErrorCode.InvalidParameter: errorString = LanguageHelper.GetString("ErrorCodeInvalidParameter"); break;
                case ErrorCode.InvalidNullParameter: errorString = LanguageHelper.GetString("ErrorCodeInvalidNullParameter"); break;
                case ErrorCode.ExceptionOccured: errorString = LanguageHelper.GetString("ErrorCodeExceptionOccured"); break;
                case ErrorCode.FileCannotCreateFile: errorString = LanguageHelper.GetString("ErrorCodeFileCannotCreateFile"); break;
                case ErrorCode.SmartCardReaderNotFound: errorString = LanguageHelper.GetString("ErrorCodeSmartCardReaderNotFound"); break;
                case ErrorCode.SmartCardNoReaderSelected: errorString = LanguageHelper.GetString("ErrorCodeSmartCardNoReaderSelected"); break;
                case ErrorCode.SmartCardReaderHasProblem: errorString = LanguageHelper.GetString("ErrorCodeSmartCardReaderHasProblem"); break;
                case ErrorCode.SmartCardInvalidResponseLength: errorString = LanguageHelper.GetString("ErrorCodeSmartCardInvalidResponseLength"); break;
                case ErrorCode.SmartCardInvalidResponse: errorString = LanguageHelper.GetString("ErrorCodeSmartCardInvalidResponse"); break;
                case ErrorCode.SmartCardTimeoutOccured: errorString = LanguageHelper.GetString("ErrorCodeSmartCardTimeoutOccured"); break;
                case ErrorCode.FirmwarePackageCorrupt: errorString = LanguageHelper.GetString("ErrorCodeFirmwarePackageCorrupt"); break;
                case ErrorCode.ReaderModeDFUInvalidResponse: errorString = LanguageHelper.GetString("ErrorCodeReaderModeDFUInvalidResponse"); break;
                case ErrorCode.ReaderModeDFUReaderNotFound: errorString = LanguageHelper.GetString("ErrorCodeReaderModeDFUReaderNotFound"); break;
                case ErrorCode.AuthenticateInvalidResponse: errorString = LanguageHelper.GetString("ErrorCodeAuthenticateInvalidResponse"); break;
                case ErrorCode.FirmwareUpdateInvalidResponse: errorString = LanguageHelper.GetString("ErrorCodeFirmwareUpdateInvalidResponse"); break;
                case ErrorCode.FirmwareVerificationInvalidResponse: errorString = LanguageHelper.GetString("ErrorCodeFirmwareVerificationInvalidResponse"); break;
                case ErrorCode.ReaderModeAppInvalidResponse: errorString = LanguageHelper.GetString("ErrorCodeReaderModeAppInvalidResponse"); break;
                case ErrorCode.ReaderModeAppReaderNotFound: errorString = LanguageHelper.GetString("ErrorCodeReaderModeAppReaderNotFound"); break;
                case ErrorCode.ReaderConfigurationInvalidResponse: errorString = LanguageHelper.GetString("ErrorCodeReaderConfigurationInvalidResponse"); break;
                case ErrorCode.ReaderConfigVerificationInvalidResponse: errorString = LanguageHelper.GetString("ErrorCodeReaderConfigVerificationInvalidResponse"); break;
                case ErrorCode.FirmwareUpdateFailed: errorString = LanguageHelper.GetString("ErrorCodeFirmwareUpdateFailed"); break;
                default: errorString = errorCode.ToString(); break;
            }
            return errorString;
        }
    }
}
