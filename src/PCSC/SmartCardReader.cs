/*
 * Holds what is known about one reader: its name, optional firmware, serial and boot loader
 * strings, and flags derived from the name. Every constructor sets the fields and then runs the
 * same three checks in order: DFU mode, CIR415 age, then model name. The CIR415 check reads the
 * boot loader field, so it must follow that assignment. The model name check reads the DFU flag,
 * so it must come last. Apart from these checks, nothing changes the fields after construction.
 */
using System;

namespace PCSC
{
    class SmartCardReader
    {
        private readonly string _readerName = "";
        /// <summary>
        /// Left empty when neither naming rule can find a model in the reader name.
        /// </summary>
        private string _readerModelName = string.Empty;
        private readonly string _firmwareVersion = "";
        private readonly string _serialNumber = "";
        private readonly string _cir415BootLoaderVersion = "";
        /// <summary>
        /// False from both identity constructors; only the name-only constructor takes it from its
        /// caller.
        /// </summary>
        private readonly bool _hasProblem;
        private bool _isInDFUMode;
        private bool _isCIR415;
        private bool _isOldCIR415;

        //
        // Constructors
        //
        public SmartCardReader(string readerName, string firmwareVersion, string serialNumber)
        {
            _readerName = readerName;
            _firmwareVersion = firmwareVersion;
            _serialNumber = serialNumber;
            _cir415BootLoaderVersion = "";
            _hasProblem = false;

            CheckIsInDFUMode();
            CheckIsCIR415();
            GetReaderModelName();
        }


        public SmartCardReader(string readerName, string firmwareVersion, string serialNumber, string cir415BootLoaderVersion)
        {
            _readerName = readerName;
            _firmwareVersion = firmwareVersion;
            _serialNumber = serialNumber;
            _cir415BootLoaderVersion = cir415BootLoaderVersion;
            _hasProblem = false;

            CheckIsInDFUMode();
            CheckIsCIR415();
            GetReaderModelName();
        }

        /// <summary>
        /// Used when no identity could be read. The boot loader string is empty, so any name
        /// containing CIR415 is marked as an old CIR415.
        /// </summary>
        public SmartCardReader(string readerName, bool hasProblem)
        {
            _readerName = readerName;
            _firmwareVersion = "";
            _serialNumber = "";
            _cir415BootLoaderVersion = "";
            _hasProblem = hasProblem;

            CheckIsInDFUMode();
            CheckIsCIR415();
            GetReaderModelName();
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
        public string SerialNumber
        {
            get { return _serialNumber; }
        }
        public string Cir415BootLoaderVersion
        {
            get { return _cir415BootLoaderVersion; }
        }
        public bool IsInDFUMode
        {
            get { return _isInDFUMode; }
        }
        public bool IsCIR415
        {
            get { return _isCIR415; }
        }
        public bool IsOldCIR415
        {
            get { return _isOldCIR415; }
        }
        public bool HasProblem
        {
            get { return _hasProblem; }
        }

        //
        // Check if the reader is in DFU mode or not
        //
        private void CheckIsInDFUMode()
        {
            _isInDFUMode = _readerName.Contains("DFU");
        }

        //
        // Check if the reader is a CIR415 or not
        //
        private void CheckIsCIR415()
        {
            _isCIR415 = _readerName.Contains("CIR415");
            if (_isCIR415)
            {
                // An empty boot loader counts as old. Otherwise the string is compared with
                // CompareTo, character by character rather than numerically, so "CIR415_BL_101.09"
                // is old and "CIR415_BL_102.01" is not.
                _isOldCIR415 = (_cir415BootLoaderVersion.Length == 0) || (_cir415BootLoaderVersion.CompareTo("CIR415_BL_102.01") < 0);
            }
            else
            {
                _isOldCIR415 = false;
            }
        }

        //
        // Get reader model name
        //
        private void GetReaderModelName()
        {
            if (IsInDFUMode)
            {
                GetDFUReaderModelName();
            }
            else
            {
                GetPCSCReaderModelName();
            }
        }

        //
        // Get DFU reader model name
        //
        private void GetDFUReaderModelName()
        {
            // Only reached when the name contains DFU. The model is the text from CIR up to the
            // next DFU, trimmed; for "X CIR415 DFU 0" that is "CIR415". Without CIR the start is
            // -1 and the model stays empty.
            int startCharIndex = ReaderName.IndexOf("CIR");
            int endCharIndex = ReaderName.IndexOf("DFU", startCharIndex+1);
            if ((startCharIndex > -1) && (endCharIndex > startCharIndex))
            {
                _readerModelName = ReaderName.Substring(startCharIndex, endCharIndex - startCharIndex).Trim();
            }
        }

        //
        // Get PCSC reader model name
        //
        private void GetPCSCReaderModelName()
        {
            // The loop below strips trailing digits, so "ACME CIR415 PICC 0" becomes "ACME CIR415
            // PICC " and, after trimming, "ACME CIR415 PICC".
            int startCharIndex = 0;
            int endCharIndex = ReaderName.Length;

            // Remove any trailing numbers from the end
            while ((endCharIndex > 0) && (Char.IsDigit(ReaderName[(endCharIndex - 1)])))
            {
                endCharIndex--;
            }

            // if anything left then that's the model name
            if (endCharIndex > startCharIndex)
            {
                // The start is 0, so endCharIndex serves as the length. A name made only of digits
                // leaves the model empty.
                _readerModelName = ReaderName.Substring(startCharIndex, endCharIndex).Trim();
            }

            // Remove any ' ICC' from the end
            if (_readerModelName.EndsWith(" ICC") ||
                _readerModelName.EndsWith(" SAM"))
            {
                _readerModelName = _readerModelName.Substring(0, _readerModelName.Length - 4);
            }
            else
            {
                // Remove any ' PICC' from the end
                if (_readerModelName.EndsWith(" PICC"))
                {
                    _readerModelName = _readerModelName.Substring(0, _readerModelName.Length - 5);
                }
            }
        }
    }
}
