/*
===============================================================================
 Class : FirmwareUpdater
===============================================================================
*/

#region using
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Resources;
using System.Threading;
using PCSC;
using Utilities;
#endregion

namespace Firmware
{
    /// <summary>
    /// Runs the whole update on a background thread and reports each step to the registered
    /// listeners. A failure in any step stops the later steps. The last error is kept through the
    /// Error base class.
    /// </summary>
    class FirmwareUpdater : Error
    {
        #region Data Members

        /// <summary>
        /// Set true at the start of FirmwareUpdaterProc and false at its end. It is not
        /// synchronised with callers on other threads.
        /// </summary>
        private bool _isFirmwareUpdateRunning = false;
        private FirmwarePackage _currentFirmwarePackage;
        /// <summary>
        /// Listeners are called on the update thread, not the UI thread, in the order they were
        /// added.
        /// </summary>
        private readonly List<IFWUpdateProgressListener> _firmwareUpdateProgressListeners =
            new List<IFWUpdateProgressListener>();
        private readonly Form _owner = null;
        private readonly SmartCardHandler _smartCardHandler = null;
        private const string _dfuNameString = "DFU";

        // AES key for verifying the reader
        private readonly byte[] _readerAESKey = new byte[]
        {
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00
        };

        // AES key for verifying the PC
        private readonly byte[] _pcAESKey = new byte[]
        {
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00
        };

        /// <summary>
        /// Expected hex string for the authentication replies: 32 placeholder characters followed
        /// by the 9000 status word.
        /// </summary>
        private string _authOKString = "XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX9000";

        #endregion

        #region Constructor(s)

        public FirmwareUpdater(Form owner, SmartCardHandler smartCardHandler)
        {
            _owner = owner;
            _smartCardHandler = smartCardHandler;
        }

        #endregion

        #region IProgress Implementation

        /*
        ===============================================================================
         Function: AddFWUpdateProgressListener
        ===============================================================================
        */
        /// <summary>
        ///  add a Firmware Update Progress listener to the list
        /// </summary> 
        public void AddFWUpdateProgressListener(IFWUpdateProgressListener firmwareUpdateProgressListener)
        {
            _firmwareUpdateProgressListeners.Add(firmwareUpdateProgressListener);
        }

        #endregion

        #region IFirmwareUpdate implementation

        /*
        ===============================================================================
         Property: IsFirmwareUpdateRunning
        ===============================================================================
        */
        public bool IsFirmwareUpdateRunning
        {
            get { return _isFirmwareUpdateRunning; }
        }

        /*
        ===============================================================================
         Function: UpdateFirmware
        ===============================================================================
        */
        /// <summary>
        ///  update firmware
        /// </summary> 
        public void UpdateFirmware(FirmwarePackage firmwarePackage)
        {
            // The package is stored in a field so the worker thread can read it. Starting a second
            // update while one runs would overwrite it.
            _currentFirmwarePackage = firmwarePackage;

            // STA is needed because the worker may show a message box through
            // DoWeContinueFirmwareUpdate.
            Thread firmwareUpdateThread = new Thread(FirmwareUpdaterProc);
            firmwareUpdateThread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the process alive, so closing the app ends an
            // update that is still running.
            firmwareUpdateThread.IsBackground = true;
            firmwareUpdateThread.Start();
        }

        /*
        ===============================================================================
         Function: FirmwareUpdaterProc
        ===============================================================================
        */
        /// <summary>
        ///  the thread function for updating the firmware
        /// </summary> 
        private void FirmwareUpdaterProc()
        {
            // The steps run strictly in order, and each one relies on the state left by the one
            // before. For example, authentication needs a connection to the DFU reader, and
            // configuration needs the app-mode reader. The first step that returns false skips
            // every later step.
            bool continueFirmwareUpdate = true;
            _isFirmwareUpdateRunning = true;

            ClearLastError();

            UpdateProgress(FirmwareUpdateStep.FWUpdateStart, 0);

            // see if the setup is OK to update firmware
            if (!AllOk())
            {
                continueFirmwareUpdate = false;
            }

            else if (!ReaderToDFUMode()) // change reader to DFU mode and find reader
            {
                continueFirmwareUpdate = false;
            }

            else if (!Authenticate()) // authenticate reader and then PC
            {
                continueFirmwareUpdate = false;
            }

            else if (!UploadFirmware()) // upload firmware to reader
            {
                continueFirmwareUpdate = false;
            }

            else if (!VerifyFirmware()) // verify firmware on reader
            {
                continueFirmwareUpdate = false;
            }

            else if (!ReaderToAppMode()) // change reader to app mode and find reader
            {
                continueFirmwareUpdate = false;
            }

            else if (!ConfigureReader()) // configure reader
            {
                continueFirmwareUpdate = false;
            }

            else if (!CheckReaderConfiguration()) // verify reader configuration
            {
                continueFirmwareUpdate = false;
            }

            // Disconnect runs whether the steps succeeded or failed, so the reader is never left
            // connected.
            _smartCardHandler.Disconnect();

            if (continueFirmwareUpdate)
            {
                UpdateProgress(FirmwareUpdateStep.FWUpdateCompleted, 100);
            }
            else
            {
                // The last step has already reported its own error code. This adds a general
                // failure code at 100% so listeners always receive a final event.
                UpdateProgress(FirmwareUpdateStep.FWUpdateCompleted, 100, ErrorCode.FirmwareUpdateFailed);
            }

            // Cleared only after the final progress event, so a listener checking
            // IsFirmwareUpdateRunning during that event still sees true.
            _isFirmwareUpdateRunning = false;
        }

        /*
        ===============================================================================
         Function: AllOk
        ===============================================================================
        */
        /// <summary>
        /// check that all if OK to update firmware
        /// returns true to indicate that all is ok
        /// </summary>
        private bool AllOk()
        {
            // The checks run in order: reader selected, package present, package valid. Only the
            // first failure is reported.
            bool isAllOk = true;

            UpdateProgress(FirmwareUpdateStep.FWUpdateInitialise, 0);

            if (!_smartCardHandler.ReaderSelected)
            {
                isAllOk = false;
                UpdateProgress(FirmwareUpdateStep.FWUpdateInitialise, ErrorCode.SmartCardNoReaderSelected);
            }
            else if (_currentFirmwarePackage == null)
            {
                isAllOk = false;
                UpdateProgress(FirmwareUpdateStep.FWUpdateInitialise, ErrorCode.InvalidNullParameter);
            }
            else if (!_currentFirmwarePackage.PackageOK)
            {
                isAllOk = false;
                UpdateProgress(FirmwareUpdateStep.FWUpdateInitialise, ErrorCode.FirmwarePackageCorrupt);
            }
            else
            {
                UpdateProgress(FirmwareUpdateStep.FWUpdateInitialise, 100);
            }

            return isAllOk;
        }

        /*
        ===============================================================================
         Function: ReaderToDFUMode
        ===============================================================================
        */
        /// <summary>
        /// change reader to DFU mode and find reader
        /// returns true to indicate that all was ok
        /// </summary>
        private bool ReaderToDFUMode()
        {
            bool allOk = true;

            UpdateProgress(FirmwareUpdateStep.FWUpdateReaderDFUMode, 0);

            // A failed mode switch has reported its error and stops the update here.
            allOk = ChangeReaderModeToDFU();

            if (allOk)
            {
                UpdateProgress(FirmwareUpdateStep.FWUpdateReaderDFUMode, 10);

                allOk = FindDFUReader();

                // The reader is checked for problems only after a successful find, because
                // SelectedReader is set by FindSmartCardReader.
                if (allOk && _smartCardHandler.SelectedReader.HasProblem)
                {
                    allOk = false;
                    UpdateProgress(FirmwareUpdateStep.FWUpdateReaderDFUMode, ErrorCode.SmartCardReaderHasProblem);
                }
            }

            if (allOk)
            {
                // should have the DFU reader selected, connect to the reader
                if (ConnectReader(FirmwareUpdateStep.FWUpdateReaderDFUMode))
                {
                    UpdateProgress(FirmwareUpdateStep.FWUpdateReaderDFUMode, 100);
                }
                else
                {
                    allOk = false;
                }
            }

            return allOk;
        }

        /*
        ===============================================================================
         Function: ChangeReaderModeToDFU
        ===============================================================================
        */
        /// <summary>
        /// change reader to DFU mode
        /// returns true to indicate that all was ok
        /// </summary>
        private bool ChangeReaderModeToDFU()
        {
            bool allOk = false;

            UpdateProgress(FirmwareUpdateStep.FWUpdateReaderDFUMode, 10);

            if (!IsReaderInDFUMode())
            {
                // The DFU command has to be sent over a connection to the reader while it is still
                // in app mode.
                if (ConnectReader(FirmwareUpdateStep.FWUpdateReaderDFUMode))
                {
                    //                          CLA   INS   P1    P2    LC
                    byte[] changeDFUModeCommand = { 0xff, 0x00, 0xa0, 0x00, 0x00 };
                    allOk = SendEscapeCommand(FirmwareUpdateStep.FWUpdateReaderDFUMode, changeDFUModeCommand);

                    // disconnect from reader and wait
                    _smartCardHandler.Disconnect();
                    // After the switch, the reader re-enumerates under a DFU name. The short wait
                    // gives it time before the reader list is polled.
                    Thread.Sleep(500);
                }
            }

            else // reader already in DFU mode
            {
                // The switch is skipped when the selected reader already reports DFU mode, for
                // example after an earlier run was interrupted.
                allOk = true;
            }

            return allOk;
        }

        /*
        ===============================================================================
         Function: IsReaderInDFUMode
        ===============================================================================
        */
        /// <summary>
        /// check if the selected reader is in DFU mode
        /// returns true if a reader is selected and it is in DFU mode
        /// </summary>
        private bool IsReaderInDFUMode()
        {
            bool readerInDFUMode;

            if (_smartCardHandler.ReaderSelected)
            {
                readerInDFUMode = _smartCardHandler.SelectedReader.IsInDFUMode;
            }
            else
            {
                readerInDFUMode = false;
            }

            return readerInDFUMode;
        }

        /*
        ===============================================================================
         Function: FindDFUReader
        ===============================================================================
        */
        /// <summary>
        /// find reader in DFU mode
        /// return true when found
        /// </summary>
        private bool FindDFUReader()
        {
            bool foundReader = FindSmartCardReader(FirmwareUpdateStep.FWUpdateReaderDFUMode, _dfuNameString);

            if (!foundReader)
            {
                UpdateProgress(FirmwareUpdateStep.FWUpdateReaderDFUMode, ErrorCode.ReaderModeDFUReaderNotFound);
            }

            return foundReader;
        }

        /*
        ===============================================================================
         Function: Authenticate
        ===============================================================================
        */
        /// <summary>
        /// reader and PC authentication
        /// returns true to indicate that all was ok
        /// </summary>
        private bool Authenticate()
        {
            UpdateProgress(FirmwareUpdateStep.FWUpdateAuthenticate, 0);

            bool allOk = AuthenticateReader();

            if (allOk)
            {
                UpdateProgress(FirmwareUpdateStep.FWUpdateAuthenticate, 50);
                allOk = AuthenticatePC();
            }

            if (allOk)
            {
                UpdateProgress(FirmwareUpdateStep.FWUpdateAuthenticate, 100);
            }

            return allOk;
        }

        /*
        ===============================================================================
         Function: AuthenticateReader
        ===============================================================================
        */
        /// <summary>
        /// authenticate to reader
        /// returns true to indicate that all was ok
        /// </summary>
        private bool AuthenticateReader()
        {
            bool allOk = true;

            // A new random 16-byte challenge is used each run, so an earlier reader reply cannot
            // be replayed.
            byte[] random = CryptoHelper.GetRandomBytes(16);

            if (!AuthenticateReaderStep1(random))
            {
                allOk = false;
            }
            else if (!AuthenticateReaderStep2(random))
            {
                allOk = false;
            }

            return allOk;
        }

        /*
        ===============================================================================
         Function: AuthenticateReaderStep1
        ===============================================================================
        */
        /// <summary>
        /// authenticate to reader step 1
        /// returns true to indicate that all was ok
        /// </summary>
        private bool AuthenticateReaderStep1(byte[] random)
        {
            //                   CLA   INS   P1    P2    LC
            byte[] authStep1 = { 0xFF, 0x88, 0x02, 0x00, 0x10 };

            // LC 0x10 matches the 16-byte challenge appended as payload.
            return SendEscapeCommandWithPayload(FirmwareUpdateStep.FWUpdateAuthenticate, authStep1, random);
        }

        /*
        ===============================================================================
         Function: AuthenticateReaderStep2
        ===============================================================================
        */
        /// <summary>
        /// authenticate to reader step 2
        /// returns true to indicate that all was ok
        /// </summary>
        private bool AuthenticateReaderStep2(byte[] random)
        {
            bool allOk = false;

            //                   CLA   INS   P1    P2    LC
            byte[] getAuthStep2 = { 0xff, 0x20, 0x00, 0x00, 0x10 };

            // reader should send back the challenge encrypted with the AES key, and 9000;
            byte[] replyFromAuthentication = SendEscapeCommand(FirmwareUpdateStep.FWUpdateAuthenticate, getAuthStep2, _authOKString);

            // A null reply means the transport failed or the reply did not match _authOKString.
            // Either way it counts as a failure.
            if (replyFromAuthentication != null)
            {
                // work out the hex string we should receive back from the device
                // we should receive the random data, encrypted with the AES key, and 9000;

                byte[] trailer = { 0x90, 0x00 };

                // encrypt the random data with the AES key
                byte[] encryptedRandom = CryptoHelper.AESEncrypt(random, _readerAESKey);

                // then add the 9000 to it
                encryptedRandom = Helper.CombineByteArrays(encryptedRandom, trailer);

                // now compare the opinion with reality
                allOk = Helper.ByteArraysEqual(replyFromAuthentication, encryptedRandom, encryptedRandom.Length);
            }

            if (!allOk)
            {
                UpdateProgress(FirmwareUpdateStep.FWUpdateAuthenticate, ErrorCode.AuthenticateInvalidResponse);
            }

            return allOk;
        }

        /*
        ===============================================================================
         Function: AuthenticatePC
        ===============================================================================
        */
        /// <summary>
        /// authenticate PC to reader
        /// returns true to indicate that all was ok
        /// </summary>
        private bool AuthenticatePC()
        {
            bool allOk;
            // Pre-sized to 16 bytes because step 1 copies into this array in place instead of
            // returning a new one.
            byte[] step1Response = new byte[16];

            allOk = AuthenticatePCStep1(step1Response);

            if (allOk)
            {
                allOk = AuthenticatePCStep2(step1Response);
            }

            return allOk;
        }

        /*
        ===============================================================================
         Function: AuthenticatePCStep1
        ===============================================================================
        */
        /// <summary>
        /// AuthenticatePC Step 1
        /// </summary>
        private bool AuthenticatePCStep1(byte[] step1Response)
        {
            bool authenticateOK = false;

            //                   CLA   INS   P1    P2    LC
            byte[] authStep1 = { 0xFF, 0x84, 0x02, 0x00, 0x10 };

            byte[] response = SendEscapeCommand(FirmwareUpdateStep.FWUpdateAuthenticate, authStep1, _authOKString);

            // should have a 16byte response plus 9000
            if (response != null && response.Length == 18)
            {
                authenticateOK = true;

                // copy the 16bytes from the response to byte[] step1Response, removing the trailing 9000
                Array.Copy(response, step1Response, 16);
            }
            else
            {
                UpdateProgress(FirmwareUpdateStep.FWUpdateAuthenticate, ErrorCode.AuthenticateInvalidResponse);
            }

            return authenticateOK;
        }

        /*
        ===============================================================================
         Function: AuthenticatePCStep2
        ===============================================================================
        */
        /// <summary>
        /// AuthenticatePC Step 2
        /// </summary>
        private bool AuthenticatePCStep2(byte[] step1Result)
        {
            //                           CLA   INS   P1    P2    LC
            byte[] authStep2 = { 0xFF, 0x82, 0x02, 0x00, 0x10 };

            // The PC proves it holds the key by returning the reader's challenge encrypted with
            // _pcAESKey.
            byte[] encryptedStep1 = CryptoHelper.AESEncrypt(step1Result, _pcAESKey);

            bool authenticateOK = SendEscapeCommandWithPayload(FirmwareUpdateStep.FWUpdateAuthenticate, authStep2, encryptedStep1);

            if (!authenticateOK)
            {
                UpdateProgress(FirmwareUpdateStep.FWUpdateAuthenticate, ErrorCode.AuthenticateInvalidResponse);
            }

            return authenticateOK;
        }

        /*
        ===============================================================================
         Function: UploadFirmware
        ===============================================================================
        */
        /// <summary>
        /// upload firmware to reader
        /// returns true to indicate that all was ok
        /// </summary>
        private bool UploadFirmware()
        {
            //                     CLA   INS   P1    P2
            byte[] uploadCommand = { 0xFF, 0xD4, 0x00, 0x00 };

            // Upload and verify send the same hex file lines and differ only in the command
            // header.
            return SendCommandUsingHexFile(
                FirmwareUpdateStep.FWUpdateUpdatingFirmware,
                uploadCommand,
                _currentFirmwarePackage.FirmwareHexFile);
        }

        /*
        ===============================================================================
         Function: VerifyFirmware
        ===============================================================================
        */
        /// <summary>
        /// verify firmware on reader
        /// returns true to indicate that all was ok
        /// </summary>
        private bool VerifyFirmware()
        {
            //                    CLA   INS   P1    P2    
            byte[] verifyCommand = { 0xFF, 0x21, 0x00, 0x00 };

            return SendCommandUsingHexFile(
                FirmwareUpdateStep.FWUpdateVerifyingFirmware,
                verifyCommand,
                _currentFirmwarePackage.FirmwareHexFile);
        }

        /*
        ===============================================================================
         Function: ReaderToAppMode
        ===============================================================================
        */
        /// <summary>
        /// change reader to App mode and find reader
        /// returns true to indicate that all was ok
        /// </summary>
        private bool ReaderToAppMode()
        {
            UpdateProgress(FirmwareUpdateStep.FWUpdateReaderAppMode, 0);

            bool allOk = ChangeReaderModeToApp();

            if (allOk)
            {
                UpdateProgress(FirmwareUpdateStep.FWUpdateReaderAppMode, 10);

                // The reader is found again by the name stored in the package, because it comes
                // back in app mode under a different name than in DFU mode.
                allOk = FindUpdatedReader(_currentFirmwarePackage.ReaderName);

                if (allOk && _smartCardHandler.SelectedReader.HasProblem)
                {
                    allOk = false;
                    UpdateProgress(FirmwareUpdateStep.FWUpdateReaderAppMode, ErrorCode.SmartCardReaderHasProblem);
                }
            }

            if (allOk)
            {
                if (ConnectReader(FirmwareUpdateStep.FWUpdateReaderAppMode))
                {
                    UpdateProgress(FirmwareUpdateStep.FWUpdateReaderAppMode, 100);
                }
                else
                {
                    allOk = false;
                }
            }

            return allOk;
        }

        /*
        ===============================================================================
         Function: ChangeReaderModeToApp
        ===============================================================================
        */
        /// <summary>
        /// change reader to App mode
        /// returns true to indicate that all was ok
        /// </summary>
        private bool ChangeReaderModeToApp()
        {
            //                          CLA   INS   P1    P2    LC    P3
            byte[] changeAppModeCommand = { 0xff, 0x86, 0x00, 0x00, 0x01, 0x01 };
            UpdateProgress(FirmwareUpdateStep.FWUpdateReaderAppMode, 10);

            bool allOk = SendEscapeCommand(FirmwareUpdateStep.FWUpdateReaderAppMode, changeAppModeCommand);

            // The switch to app mode resets the reader, so the current handle is dropped whatever
            // the result, and the reader gets time to re-enumerate.
            _smartCardHandler.Disconnect();
            Thread.Sleep(500);

            return allOk;
        }

        /*
        ===============================================================================
         Function: FindUpdatedReader
        ===============================================================================
        */
        /// <summary>
        /// find the updated reader
        /// return true when found
        /// </summary>
        private bool FindUpdatedReader(string firmwareReaderName)
        {
            bool foundReader = FindSmartCardReader(FirmwareUpdateStep.FWUpdateReaderAppMode, firmwareReaderName);

            if (!foundReader)
            {
                UpdateProgress(FirmwareUpdateStep.FWUpdateReaderAppMode, ErrorCode.ReaderModeAppReaderNotFound);
            }

            return foundReader;
        }

        /*
        ===============================================================================
         Function: ConfigureReader
        ===============================================================================
        */
        /// <summary>
        /// Configure Reader
        /// returns true to indicate that all was ok
        /// </summary>
        private bool ConfigureReader()
        {
            return SendCommands(FirmwareUpdateStep.FWUpdateConfigReader, _currentFirmwarePackage.ConfigIni.Commands);
        }

        /*
        ===============================================================================
         Function: CheckReaderConfiguration
        ===============================================================================
        */
        /// <summary>
        /// Check Reader Configuration
        /// returns true to indicate that all was ok
        /// </summary>
        private bool CheckReaderConfiguration()
        {
            bool allOk = true;
            CheckConfigIni checkConfigIni = _currentFirmwarePackage.CheckConfigIni;

            // The check ini is optional. When the file is absent this step passes without sending
            // anything.
            if (checkConfigIni.FilePresent)
            {
                allOk = SendCommands(FirmwareUpdateStep.FWUpdateCheckConfigReader, checkConfigIni.Commands);
            }

            return allOk;
        }

        /*
        ===============================================================================
         Function: FindSmartCardReader
        ===============================================================================
        */
        /// <summary>
        /// find smart card reader
        /// returns true to indicate that reader found
        /// </summary>
        private bool FindSmartCardReader(FirmwareUpdateStep step, string readerNameToFind)
        {
            List<string> readers = new List<string>();
            bool readerFound = false;
            int nrTries = 0;
            int progress = 10;

            // Polls once a second for up to 9 tries, about 9 seconds. Progress goes 10, 20 … 90.
            // After 9 failures the user can restart the count or give up.
            while (!readerFound && nrTries < 9)
            {
                UpdateProgress(step, progress);

                if (_smartCardHandler.GetReaderList(ref readers))
                {
                    foreach (string reader in readers)
                    {
                        if (reader.Contains(readerNameToFind))
                        {
                            // In app mode, a name match that still contains "DFU" is skipped. This
                            // stops the search from picking the old DFU reader while it is still
                            // listed.
                            if (step == FirmwareUpdateStep.FWUpdateReaderAppMode)
                            {
                                // Hack alert!
                                readerFound = !reader.Contains(_dfuNameString);
                            }
                            else
                            {
                                readerFound = true;
                            }

                            if (readerFound)
                            {
                                // The first matching reader in list order is selected.
                                _smartCardHandler.SetSelectedReader(reader, false);
                                break;
                            }
                        }
                    }
                }
                
                if (!readerFound)
                {
                    ++nrTries;
                    progress += 10;

                    Thread.Sleep(1000);

                    // Cancel leaves nrTries at 9, so the loop ends with readerFound false.
                    if (nrTries == 9)
                    {
                        if (DoWeContinueFirmwareUpdate(step) == DialogResult.OK)
                        {
                            // set count to 0 and try for another 10 seconds
                            nrTries = 0;
                            progress = 10;
                        }
                    }
                }
            }

            return readerFound;
        }

        /*
        ===============================================================================
         Function: DoWeContinueFirmwareUpdate
        ===============================================================================
        */
        /// <summary>
        /// ask user if we should continue firmware update
        /// Returns DialogResult.OK if yes, DialogResult.Cancel if no
        /// </summary>
        private DialogResult DoWeContinueFirmwareUpdate(FirmwareUpdateStep step)
        {
            string caption = Helper.GetApplicationTitle();
            string msg;

            switch (step)
            {
                case FirmwareUpdateStep.FWUpdateReaderDFUMode:
                    {
                        msg = LanguageHelper.GetString("DFUReaderNotFound");
                        break;
                    }
                case FirmwareUpdateStep.FWUpdateReaderAppMode:
                    {
                        msg = LanguageHelper.GetString("UpdatedReaderNotFound");
                        break;
                    }
                default:
                    {
                        msg = LanguageHelper.GetString("ContinueFirmwareUpdate");
                        break;
                    }
            }

            // The message box is shown from the worker thread through a helper that takes the
            // owner form. The thread blocks until the user answers.
            return ControlHelper.BackgroundThreadMessageBox(_owner, msg, caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
        }

        /*
        ===============================================================================
         Function: SendCommandUsingHexFile
        ===============================================================================
        */
        /// <summary>
        /// send commands built from Hex File
        /// </summary>
        private bool SendCommandUsingHexFile(FirmwareUpdateStep step, byte[] command, FirmwareHexFile firmwareHexFile)
        {
            List<byte[]> firmwareLines = firmwareHexFile.FirmwareLines;
            bool result = false;

            float currentCommand;
            // The counts are floats so the percentage division is not integer division.
            float nrCommands = firmwareLines.Count;

            // An empty hex file is reported as a corrupt package, and result stays false.
            if (nrCommands == 0)
            {
                UpdateProgress(step, ErrorCode.FirmwarePackageCorrupt);
            }
            else
            {
                UpdateProgress(step, 0);
                currentCommand = 1;

                // send the firmware line commands
                foreach (byte[] firmwareLine in firmwareLines)
                {
                    // The progress is capped at 99 so that 100 is sent only after success. For
                    // example, line 1 of 200 gives ceil(0.495) = 1, and line 200 gives 99.
                    int updatePercentage = (int)Math.Ceiling((currentCommand++ / nrCommands) * 99);
                    UpdateProgress(step, updatePercentage);

                    // Verification sends only full 32-byte lines. Upload sends every line. If the
                    // verify pass has no 32-byte lines, result stays false.
                    if ((step == FirmwareUpdateStep.FWUpdateUpdatingFirmware) ||
                        ((step == FirmwareUpdateStep.FWUpdateVerifyingFirmware) && (firmwareLine.Length == 32)))
                    {
                        // format of firmware commands is
                        // LL NN NN NN NN NN NN NN NN NN NN NN NN NN NN NN NN NN NN NN NN NN NN NN NN NN NN NN NN NN NN NN NN
                        byte[] commandToSend = new byte[firmwareLine.Length + 1];
                        // The payload is prefixed with its length byte, so a 32-byte line goes out
                        // as 33 bytes.
                        commandToSend[0] = (byte)firmwareLine.Length;
                        Array.Copy(firmwareLine, 0, commandToSend, 1, firmwareLine.Length);
                        result = SendEscapeCommandWithPayload(step, command, commandToSend);

                        if (!result)
                        {
                            break;
                        }
                    }
                }
            }

            if (result)
            {
                UpdateProgress(step, 100);
            }

            return result;
        }

        /*
        ===============================================================================
         Function: SendCommands
        ===============================================================================
        */
        /// <summary>
        /// send commands to reader
        /// </summary>
        private bool SendCommands(FirmwareUpdateStep step, List<IniCommand> commands)
        {
            bool result = false;
            float currentCommand;
            float nrCommands = commands.Count;

            if (nrCommands == 0)
            {
                UpdateProgress(step, ErrorCode.FirmwarePackageCorrupt);
            }
            else
            {
                UpdateProgress(step, 0);
                currentCommand = 1;

                foreach (IniCommand iniCommand in commands)
                {
                    int updatePercentage = (int)Math.Ceiling((currentCommand++ / nrCommands) * 99);
                    UpdateProgress(step, updatePercentage);

                    // Both the reply match and the recorded last error must be successful. The
                    // per-command expected response comes from the ini.
                    result = (SendEscapeCommand(step, iniCommand.Command, iniCommand.Response) != null) && LastErrorSuccess;

                    if (!result)
                    {
                        break;
                    }
                }
            }

            if (result)
            {
                UpdateProgress(step, 100);
            }

            return result;
        }

        /*
        ===============================================================================
         Function: ConnectReader
        ===============================================================================
        */
        /// <summary>
        /// connect to the selected reader
        /// tries five time at half second intervals to connect
        /// </summary>
        private bool ConnectReader(FirmwareUpdateStep step)
        {
            bool connected = false;
            int connectAttempts = 0;

            // Up to 5 attempts with 500 ms between them. The error is reported only on the fifth
            // failure, and there is no sleep after it.
            do
            {
                connected = _smartCardHandler.ConnectToSelectedReader();

                if (!connected)
                {
                    ++connectAttempts;

                    if (connectAttempts == 5)
                    {
                        UpdateProgress(step, _smartCardHandler.LastError);
                    }
                    else
                    {
                        // hack, connect fails sometimes
                        Thread.Sleep(500);
                    }
                }
            }
            while (connectAttempts < 5 && !connected);

            return connected;
        }

        /*
        ===============================================================================
         Function: SendEscapeCommandWithPayload
        ===============================================================================
        */
        /// <summary>
        /// send escape command with payload to reader
        /// </summary>
        private bool SendEscapeCommandWithPayload(FirmwareUpdateStep step, byte[] command, byte[] payload)
        {
            byte[] fullCommand = Helper.CombineByteArrays(command, payload);

            return SendEscapeCommand(step, fullCommand);
        }

        /*
        ===============================================================================
         Function: SendEscapeCommand
        ===============================================================================
        */
        /// <summary>
        /// send escape command to reader
        /// expects returned value to be 9000
        /// </summary>
        private bool SendEscapeCommand(FirmwareUpdateStep step, byte[] command)
        {
            // The returned bytes are discarded, and success is read from the last error set by
            // UpdateProgress. This relies on the three-argument overload always reporting errors
            // through SetLastError.
            SendEscapeCommand(step, command, "9000");

            return LastErrorSuccess;
        }

        /*
        ===============================================================================
         Function: SendEscapeCommand
        ===============================================================================
        */
        /// <summary>
        /// send escape command to reader
        /// check for expected response
        /// if response is not as expected the null byte array will be returned
        /// </summary>
        private byte[] SendEscapeCommand(FirmwareUpdateStep step, byte[] command, string expectedResponse)
        {
            byte[] commandResult = _smartCardHandler.SendEscapeCommand(command);

            if (_smartCardHandler.LastErrorSuccess)
            {
                // A reply that arrives but does not match is mapped to an error code for the
                // current step. It is returned as null, just like a transport failure.
                if (!ResponseOK(commandResult, expectedResponse))
                {
                    ErrorCode errorCode;

                    switch (step)
                    {
                        case FirmwareUpdateStep.FWUpdateAuthenticate:
                            {
                                errorCode = ErrorCode.AuthenticateInvalidResponse;
                                break;
                            }
                        case FirmwareUpdateStep.FWUpdateUpdatingFirmware:
                            {
                                errorCode = ErrorCode.FirmwareUpdateInvalidResponse;
                                break;
                            }
                        case FirmwareUpdateStep.FWUpdateVerifyingFirmware:
                            {
                                errorCode = ErrorCode.FirmwareVerificationInvalidResponse;
                                break;
                            }
                        case FirmwareUpdateStep.FWUpdateConfigReader:
                            {
                                errorCode = ErrorCode.ReaderConfigurationInvalidResponse;
                                break;
                            }
                        case FirmwareUpdateStep.FWUpdateCheckConfigReader:
                            {
                                errorCode = ErrorCode.ReaderConfigVerificationInvalidResponse;
                                break;
                            }
                        default:
                            {
                                errorCode = ErrorCode.SmartCardInvalidResponse;
                                break;
                            }
                    }

                    UpdateProgress(step, errorCode);

                    commandResult = null;
                }
            }
            else
            {
                // On a transport failure the handler's own error code is passed on, and the raw
                // result is returned as is.
                UpdateProgress(step, _smartCardHandler.LastError);
            }

            return commandResult;
        }

        /*
        ===============================================================================
         Function: ResponseOK
        ===============================================================================
        */
        /// <summary>
        /// check if response OK
        /// </summary>
        private bool ResponseOK(byte[] response, string expectedResponse)
        {
            bool ok = false;

            if (response != null)
            {
                ok = Helper.IsHexStringEqual(expectedResponse, response);
            }

            return ok;
        }

        /*
        ===============================================================================
         Function: UpdateProgress
        ===============================================================================
        */
        private void UpdateProgress(FirmwareUpdateStep step, ErrorCode result)
        {
            // An error report always uses progress 100.
            UpdateProgress(step, 100, result);
        }

        /*
        ===============================================================================
         Function: UpdateProgress
        ===============================================================================
        */
        private void UpdateProgress(FirmwareUpdateStep step, int progress)
        {
            UpdateProgress(step, progress, ErrorCode.NoError);
        }

        /*
        ===============================================================================
         Function: UpdateProgress
        ===============================================================================
        */
        private void UpdateProgress(FirmwareUpdateStep step, int progress, ErrorCode result)
        {
            // Every progress event also overwrites the last error, so a later NoError update
            // clears an earlier failure code.
            SetLastError(result);

            foreach (IFWUpdateProgressListener firmwareUpdateProgressListener in _firmwareUpdateProgressListeners)
            {
                firmwareUpdateProgressListener.OnFirmwareUpdateProgressChanged(step, progress, result);
            }
        }
        #endregion
    }
}
