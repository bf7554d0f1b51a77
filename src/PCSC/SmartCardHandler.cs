using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Utilities;

namespace PCSC
{
    /// <summary>
    /// Wraps the PC/SC calls; each public call clears the last error first, so LastErrorSuccess
    /// reflects only that call.
    /// </summary>
    class SmartCardHandler : Error
    {
        /// <summary>
        /// Receive buffer size for an escape response; longer responses cannot be returned.
        /// </summary>
        private const int MaxEscapeResponseBytes = 65535;

        private SmartCardReader _selectedReader = null;
        private readonly List<string> _readerList = new List<string>();
        private readonly byte[] _msNull = new byte[0];
        private readonly bool _filterReaders = true;

        public SmartCardHandler()
        {
        }

        //
        // Establish SmartCard context
        //
        public bool EstablishContext(int scope)
        {
            ClearLastError();

            int nRetCode = WinSCardCommandHelper.EstablishContext(scope);
            if (nRetCode != WinSCardDefines.SCARD_S_SUCCESS)
            {
                SetLastSmartCardError(nRetCode);
            }

            return LastErrorSuccess;
        }

        //
        // Release SmartCard context
        //
        public bool ReleaseContext()
        {
            ClearLastError();

            int nRetCode = WinSCardCommandHelper.ReleaseContext();
            if (nRetCode != WinSCardDefines.SCARD_S_SUCCESS)
            {
                SetLastSmartCardError(nRetCode);
            }

            return LastErrorSuccess;
        }

        //
        // Get a list of SmartCard Readers
        //
        public bool GetReaderList(ref List<string> readerList)
        {
            ClearLastError();

            // The full list is kept privately so SetSelectedReader can match any reader, even one
            // hidden by the filter.
            _readerList.Clear();
            readerList.Clear();

            // SmartCard reader list
            byte[] byReaderList = ListReaders();
            if (byReaderList != null)
            {
                // Split out reader names into a list
                string[] readerArray = new ASCIIEncoding().GetString(byReaderList).Split('\x0');
                foreach (string reader in readerArray)
                {
                    _readerList.Add(reader);

                    if (_filterReaders == true)
                    {
                        // Only names containing "CIR", "USBNFC4" or "DFU" are offered to the
                        // caller.
                        if ((reader.Contains("CIR") == true) || (reader.Contains("USBNFC4") == true) || (reader.Contains("DFU") == true))
                        {
                            readerList.Add(reader);
                        }
                    }
                    else
                    {
                        readerList.Add(reader);
                    }
                }
            }

            return LastErrorSuccess;
        }

        //
        // Get SmartCard reader list
        //
        private byte[] ListReaders()
        {
            byte[] readerList = null;

            // The first call passes a zero size to learn the buffer length, and the second call
            // fills the buffer.
            uint readerSize = 0;
            int nRetCode = WinSCardCommandHelper.ListReaders(_msNull, _msNull, ref readerSize);
            if (nRetCode != WinSCardDefines.SCARD_S_SUCCESS)
            {
                SetLastSmartCardError(nRetCode);
            }
            else
            {
                // Get the reader name
                readerList = new byte[readerSize];
                nRetCode = WinSCardCommandHelper.ListReaders(_msNull, readerList, ref readerSize);

                if (nRetCode != WinSCardDefines.SCARD_S_SUCCESS)
                {
                    SetLastSmartCardError(nRetCode);
                }
            }

            // Null when the size query fails. If the second call fails, an unfilled buffer is
            // returned and the error is set.
            return readerList;
        }

        //
        // Selected reader functions
        //
        public bool ReaderSelected
        {
            get { return _selectedReader != null; }
        }
        //
        // Tease out reader details if required
        //
        public SmartCardReader SelectedReader
        {
            get { return _selectedReader; }
        }

        public void ClearSelectedReader()
        {
            _selectedReader = null;
        }

        public bool SetSelectedReader(string readerName)
        {
            // Here for compatibility with existing calls.
            return SetSelectedReader(readerName, false);
        }

        /// <summary>
        /// When doNotGetReaderInformation is true the reader is never contacted and only the name
        /// is stored.
        /// </summary>
        public bool SetSelectedReader(string readerName, bool doNotGetReaderInformation)
        {
            bool readerFound = false;

            ClearLastError();

            // Clear existing reader details
            _selectedReader = null;

            // Run through readers for a reader match and get the reader details
            foreach (string reader in _readerList)
            {
                // The match is exact and case sensitive; if names repeat, the last match wins.
                if (reader.Equals(readerName))
                {
                    readerFound = true;

                    // Get the details for the reader
                    SelectReader(reader, doNotGetReaderInformation);
                }
            }

            // Reader structure needs to be a valid reader
            if (!readerFound)
            {
                SetLastError(ErrorCode.SmartCardReaderNotFound);
            }

            return readerFound;
        }


        //
        // Connect to the selected reader
        //
        public bool ConnectToSelectedReader()
        {
            ClearLastError();

            if (ReaderSelected)
            {
                // Connect using direct share mode
                Connect(_selectedReader.ReaderName, WinSCardDefines.SCARD_SHARE_DIRECT);
            }
            else
            {
                SetLastError(ErrorCode.SmartCardReaderNotFound);
            }

            return LastErrorSuccess;
        }

        //
        // Send an escape command
        //
        public byte[] SendEscapeCommand(byte[] command)
        {
            byte[] returnData = null;
            byte[] recvBuff = new byte[MaxEscapeResponseBytes];
            int bytesReturned = 0;

            ClearLastError();

            // Send escape command to smartcard driver
            int nRetCode = WinSCardCommandHelper.SendEscapeCommand(command, recvBuff, out bytesReturned);
            if (nRetCode == WinSCardDefines.SCARD_S_SUCCESS)
            {
                if (bytesReturned > 0)
                {
                    // Copy the data to the return array
                    returnData = new byte[bytesReturned];
                    Array.Copy(recvBuff, returnData, bytesReturned);
                }
            }
            else
            {
                SetLastSmartCardError(nRetCode);
            }

            return returnData;
        }

        //
        // Disconnect from the selected reader
        //
        public void Disconnect()
        {
            ClearLastError();

            // Disconnect from the smartcard and power it down
            WinSCardCommandHelper.Disconnect(WinSCardDefines.SCARD_UNPOWER_CARD);
        }


        //
        // Sets the selected structure with the info for the specified reader
        // NOTE: This needs to be done before a connection is established.
        //
        private void SelectReader(string readerName, bool doNotGetReaderInformation)
        {
            if (doNotGetReaderInformation)
            {
                _selectedReader = new SmartCardReader(readerName, false);
            }
            else
            {
                bool hasProblem = false;

                // Read Data
                SmartCardReader reader = GetReaderInformation(readerName);
                // A null result means the first read failed, so escape commands are enabled and
                // the read is tried once more.
                if (reader == null)
                {
                    // Try an escape command thats suppported in later smartcard drivers
                    Helper.EnableEscapeCommand();

                    // Read Data
                    reader = GetReaderInformation(readerName);
                    hasProblem = reader == null;
                }

                // If both reads fail, a reader with only its name and HasProblem set is stored, so
                // ReaderSelected is still true.
                if (hasProblem)
                {
                    _selectedReader = new SmartCardReader(readerName, hasProblem);
                }
                else
                {
                    _selectedReader = reader;
                }
            }
        }

        //
        // Get reader information
        //
        private SmartCardReader GetReaderInformation(string readerName)
        {
            // Returns null when the connect or the firmware read fails. The serial number and boot
            // loader reads are best effort and leave empty strings on failure.
            SmartCardReader reader = null;

            string firmwareVersion = "";
            string serialNumber = "";
            string cir415BootLoaderVersion = "";
            // Stays set when the connect fails.
            bool hasProblem = true;

            // Connect to the Smart Card in direct mode
            if (Connect(readerName, WinSCardDefines.SCARD_SHARE_DIRECT))
            {
                // Get info added in CIR509
                firmwareVersion = GetFirmwareVersion(readerName);
                // Only the firmware read is checked.
                hasProblem = !LastErrorSuccess;

                // Get info added in CIR511
                if (!hasProblem)
                {
                    serialNumber = GetSerialNumber(readerName);

                    if (readerName.Contains("CIR415"))
                    {
                        cir415BootLoaderVersion = GetCIR415BootLoaderVersion(readerName);
                    }
                }

                // End Direct Session
                Disconnect();
            }

            // If there is a problem the new information wont be available
            if (!hasProblem)
            {
                reader = new SmartCardReader(readerName, firmwareVersion, serialNumber, cir415BootLoaderVersion);
            }

            return reader;
        }

        //
        // Connect to the specified reader with the given share mode
        //
        private bool Connect(string readerName, int shareMode)
        {
            // If a handle already exists no new connect is made, even for a different reader or
            // share mode.
            ClearLastError();

            // No need to connect if the card is already connected.
            if (!WinSCardCommandHelper.CardConnected)
            {
                // Connect to the SmartCard with the specified share mode
                int protocol;
                // A direct connection needs no card, so no protocol is requested; otherwise T=0 or
                // T=1 is allowed.
                if (shareMode == WinSCardDefines.SCARD_SHARE_DIRECT)
                {
                    protocol = WinSCardDefines.SCARD_PROTOCOL_UNDEFINED;
                }
                else
                {
                    protocol = (WinSCardDefines.SCARD_PROTOCOL_T0 | WinSCardDefines.SCARD_PROTOCOL_T1);
                }
                int nRetCode = WinSCardCommandHelper.Connect(readerName, shareMode, protocol);
                if (nRetCode != WinSCardDefines.SCARD_S_SUCCESS)
                {
                    SetLastSmartCardError(nRetCode);
                }
            }

            return LastErrorSuccess;
        }

        //
        // Get the firmware version of the reader by using an escape command
        //
        private string GetFirmwareVersion(string readerName)
        {
            string firmwareVersion = String.Empty;

            // Save connection state, and connect if not already connected.
            bool previouslyConnected = WinSCardCommandHelper.CardConnected;
            // Connects only when needed and disconnects afterwards only in that case, leaving a
            // caller's connection open.
            if (!previouslyConnected)
            {
                Connect(readerName, WinSCardDefines.SCARD_SHARE_DIRECT);
            }

            // No need to connect if the card is already connected.
            if (WinSCardCommandHelper.CardConnected)
            {
                // Get firmware version
                byte[] cmd_data = SendEscapeCommand(new byte[] { 0xFF, 0x00, 0x01, 0x00, 0x00 });
                // The last two bytes are dropped. For example, a 10-byte response gives an
                // 8-character string.
                if (LastErrorSuccess && cmd_data != null && cmd_data.Length > 0)
                {
                    // Ignore the length and read the firmware version in its raw form
                    // It may not always have a readable version so add it as normal characters
                    // rather than digits
                    firmwareVersion = Helper.ByteArrayToAsciiString(cmd_data, cmd_data.Length - 2);
                }

                if (!previouslyConnected)
                {
                    Disconnect();
                }
            }

            return firmwareVersion;
        }

        //
        // Get the serial number of the reader by using an escape command
        //
        private string GetSerialNumber(string readerName)
        {
            string serialNumber = "";

            // Save connection state, and connect if not already connected.
            bool previouslyConnected = WinSCardCommandHelper.CardConnected;
            if (!previouslyConnected)
            {
                Connect(readerName, WinSCardDefines.SCARD_SHARE_DIRECT);
            }

            // No need to connect if the card is already connected.
            if (WinSCardCommandHelper.CardConnected)
            {
                // Get serial number data from reader
                byte[] cmd_data = SendEscapeCommand(new byte[] { 0xFF, 0x00, 0x02, 0x00, 0x00 });
                if (LastErrorSuccess && cmd_data != null && cmd_data.Length > 0)
                {
                    // Ignore the length and read the serial number in its raw form
                    // It may not always have a readable version so add it as normal characters
                    // rather than digits
                    serialNumber = Helper.ByteArrayToAsciiString(cmd_data, cmd_data.Length - 2);
                }

                if (!previouslyConnected)
                {
                    Disconnect();
                }
            }

            return serialNumber;
        }

        //
        // Get the CIR415 boot loader version of the reader by using an escape command
        //
        private string GetCIR415BootLoaderVersion(string readerName)
        {
            string bootLoaderVersion = "";

            // Save connection state, and connect if not already connected.
            bool previouslyConnected = WinSCardCommandHelper.CardConnected;
            if (!previouslyConnected)
            {
                Connect(readerName, WinSCardDefines.SCARD_SHARE_DIRECT);
            }

            // No need to connect if the card is already connected.
            if (WinSCardCommandHelper.CardConnected)
            {
                // Get boot loader version data from reader
                byte[] cmd_data = SendEscapeCommand(new byte[] { 0xFF, 0x00, 0xA1, 0x00, 0x00 });
                if (LastErrorSuccess && cmd_data != null && cmd_data.Length > 0)
                {
                    // Ignore the length and read the boot loader version in its raw form
                    // It may not always have a readable version so add it as normal characters
                    // rather than digits
                    bootLoaderVersion = Helper.ByteArrayToAsciiString(cmd_data, cmd_data.Length - 2);
                }

                if (!previouslyConnected)
                {
                    Disconnect();
                }
            }

            return bootLoaderVersion;
        }
    }
}
