/*
 * Windows Forms front end that lists PC/SC smart-card readers, shows the selected reader's
 * firmware and serial number, and offers matching firmware packages to install. Reader changes
 * flow from the reader combo through SelectReader into RefreshReaderInformation and
 * RefreshFirmwareList, which read state from SmartCardHandler and FirmwarePackages. An update
 * starts in UpdateFirmware and hands off to FirmwareUpdater, which reports back through
 * OnFirmwareUpdateProgressChanged. That callback disables the controls at start, rewrites the
 * progress line in the output box, and re-enables the controls and reloads the readers at the end.
 * The refresh methods check whether their combos are enabled, so they do nothing while an update
 * holds the controls disabled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using Utilities;
using PCSC;
using Firmware;

namespace CircleReaderUpdateTool
{
    public class CircleReaderUpdateToolForm : Form, IFWUpdateProgressListener
    {
        /// <summary>
        /// Outcome picked by RefreshReaderInformation and mapped to text and an icon by
        /// SetReaderStatusText.
        /// </summary>
        enum ReaderStatus
        {
            StatusOK = 0,
            StatusNotOK,
            StatusNoReaderSelected,
            StatusNewerFirmwareAvailable,
            StatusCIR415TooOld
        }

        private readonly SmartCardHandler _smartCardHandler;
        private readonly FirmwareUpdater  _firmwareUpdater;
        private readonly FirmwarePackages _firmwarePackages;

        /// <summary>
        /// Last reader name that SelectReader acted on; a combo event only triggers a refresh when
        /// the chosen name differs from it.
        /// </summary>
        private string _originalSelectedReader = String.Empty;
        /// <summary>
        /// Set while RefreshReaders clears and refills the reader combo, so the
        /// SelectedIndexChanged events this raises return early in SelectReader.
        /// </summary>
        private bool   _refreshingReaders = false;

        /// <summary>
        /// Column width that step labels are padded or cut to. It is set at FWUpdateStart and is 0
        /// until then.
        /// </summary>
        private int    _dots = 0;
        /// <summary>
        /// Run of dot characters, _dots long, appended to each step label before it is cut to the
        /// column width.
        /// </summary>
        private string _dotsString = String.Empty;

        public CircleReaderUpdateToolForm()
        {
            Logger.AddLine(LanguageHelper.GetString("ProgramStart"));

            _smartCardHandler = new SmartCardHandler();
            _firmwareUpdater  = new FirmwareUpdater(this, _smartCardHandler);
            _firmwarePackages = new FirmwarePackages();
            
            // Must run before Output.Initialise below, because progressRichTextBox is created
            // here.
            InitializeComponent();
            // set title
            Text = Helper.GetApplicationTitle();

            // establish PC/SC context
            _smartCardHandler.EstablishContext(ReaderType.ReaderTypeAll);
            // Subscribes the form to the updater's step and progress callbacks, which drive
            // OnFirmwareUpdateProgressChanged.
            _firmwareUpdater.AddFWUpdateProgressListener(this);

            Output.Initialise(progressRichTextBox);
        }

        #region Events
        /// <summary>
        /// Called for each update step, possibly many times with rising progress. It maps the step
        /// to a localized label and keeps one live output line per step, rewriting it in place.
        /// FWUpdateStart and FWUpdateCompleted toggle the controls. Steps that leave str empty
        /// write nothing: the start step, unknown steps, and a completed step with a failing
        /// result.
        /// </summary>
        void IFWUpdateProgressListener.OnFirmwareUpdateProgressChanged(FirmwareUpdateStep step, int progress, ErrorCode result)
        {
            string str = "";
            switch (step)
            {
                case FirmwareUpdateStep.FWUpdateStart:
                    // A narrower column is used for Japanese, presumably because its characters
                    // are wider, so the dotted line fits the box.
                    _dots = LanguageHelper.CurrentLanguage == LanguageHelper.Language.Japanese ? 35 : 60;
                    _dotsString = new string(LanguageHelper.GetCharacter("Dot"), _dots);
                    EnableControls(false);
                    break;
                case FirmwareUpdateStep.FWUpdateInitialise:
                    str = LanguageHelper.GetString("FWUpdateInitializing");
                    break;
                case FirmwareUpdateStep.FWUpdateReaderDFUMode:
                    str = LanguageHelper.GetString("FWUpdateReaderDFUMode");
                    break;
                case FirmwareUpdateStep.FWUpdateAuthenticate:
                    str = LanguageHelper.GetString("FWUpdateAuthenticate");
                    break;
                case FirmwareUpdateStep.FWUpdateUpdatingFirmware:
                    str = LanguageHelper.GetString("FWUpdateUpdatingFirmware");
                    break;
                case FirmwareUpdateStep.FWUpdateVerifyingFirmware:
                    str = LanguageHelper.GetString("FWUpdateVerifyingFirmware");
                    break;
                case FirmwareUpdateStep.FWUpdateReaderAppMode:
                    str = LanguageHelper.GetString("FWUpdateReaderAppMode");
                    break;
                case FirmwareUpdateStep.FWUpdateConfigReader:
                    str = LanguageHelper.GetString("FWUpdateConfigReader");
                    break;
                case FirmwareUpdateStep.FWUpdateCheckConfigReader:
                    str = LanguageHelper.GetString("FWUpdateCheckConfigReader");
                    break;
                case FirmwareUpdateStep.FWUpdateCompleted:
                    // Runs whatever the result, so a failed update also gives the user back the
                    // controls. It has to come before RefreshReaders further down, because that
                    // method does nothing while comboReaders is disabled.
                    EnableControls(true);
                    if (result == ErrorCode.Success)
                    {
                        str = LanguageHelper.GetString("FWUpdateCompleted");
                    }
                    break;
                default:
                    break;
            }

            if (!String.IsNullOrEmpty(str))
            {
                // On failure, the step's live line is replaced with a failure message, and the
                // error code name goes on its own line.
                if (result != ErrorCode.Success)
                {
                    // A progress below 100 shows the percentage reached. At 100 or more the step
                    // is reported as failed without a percentage.
                    if (progress < 100)
                    {
                        Output.ReplaceLastLine("{0} failed at {1}%!\n", str, progress);
                    }
                    else
                    {
                        Output.ReplaceLastLine("{0} {1}!\n", str, LanguageHelper.GetString("Failed"));
                    }
                    Output.AddLine(result.ToString());
                }
                else
                {
                    // Success on the final step reloads the reader list, so the new firmware
                    // version shows.
                    if (step == FirmwareUpdateStep.FWUpdateCompleted)
                    {
                        Output.AddLine(str);
                        Logger.AddLine(str);
                        RefreshReaders();
                    }
                    else
                    {
                        // Pads the label with dots and cuts it to the column width. With _dots at
                        // 60, a 12-character label becomes the label plus 48 dots, and the
                        // percentage follows. A label longer than _dots is itself truncated.
                        string baseString = str + _dotsString;
                        baseString = baseString.Substring(0, _dots);
                        if (progress == 0)
                        {
                            // The log gets one line when a step begins at 0%, not one per
                            // percentage, while the screen line is rewritten each time.
                            Logger.AddLine("{0}>", baseString);
                        }
                        if (progress < 100)
                        {
                            Output.ReplaceLastLine("{0}{1}%", baseString, progress);
                        }
                        else
                        {
                            // At 100% the percentage is replaced by the localized "Done" and a
                            // newline, so the next step starts a fresh line.
                            Output.ReplaceLastLine("{0}{1}\n", baseString, LanguageHelper.GetString("Done"));
                            Logger.AddLine("{0}Ok", baseString);
                        }
                    }
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// The first reader scan happens once the window is visible, not in the constructor.
        /// </summary>
        private void CircleReaderUpdateTool_Shown(object sender, EventArgs e)
        {
            RefreshReaders();
        }

        private void clearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Output.Clear();
        }

        private void openLogLocationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Logger.OpenLogPath();
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            RefreshReaders();
        }

        /// <summary>
        /// Passes false, so only a real change of reader name triggers a full refresh.
        /// </summary>
        private void comboReaders_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectReader(false);
        }

        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            UpdateFirmware();
        }

        /// <summary>
        /// Closing is cancelled while an update is in progress. Otherwise the PC/SC context opened
        /// in the constructor is released.
        /// </summary>
        private void CircleReaderUpdateToolForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_firmwareUpdater.IsFirmwareUpdateRunning)
            {
                e.Cancel = true;
                MessageBox.Show(LanguageHelper.GetString("YouShallNotPass"), 
                                Helper.GetApplicationTitle(), 
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Warning);
            }
            else
            {
                _smartCardHandler.ReleaseContext();
                Logger.AddLine(LanguageHelper.GetString("ProgramExit"));
            }
        }
        #endregion

        #region Help
        /// <summary>
        /// Toggled through ControlHelper, and the enabled state also works as a lock:
        /// RefreshReaders and RefreshFirmwareList check it and do nothing while an update runs.
        /// </summary>
        private void EnableControls(bool enabled)
        {
            ControlHelper.SetEnabled(comboReaders, enabled);
            ControlHelper.SetEnabled(comboFirmware, enabled);
            ControlHelper.SetEnabled(buttonRefresh, enabled);
            ControlHelper.SetEnabled(buttonUpdate, enabled);
        }

        /// <summary>
        /// Syncs SmartCardHandler's selected reader with the combo text. With alwaysRefresh true
        /// (from RefreshReaders), it always selects the reader and refreshes the details. With
        /// false (from a combo event), it refreshes only if the name differs from
        /// _originalSelectedReader. It still reselects in the handler when the handler has none or
        /// holds a different reader.
        /// </summary>
        private void SelectReader(bool alwaysRefresh)
        {
            // Drops the combo events raised while RefreshReaders refills the list.
            if (_refreshingReaders)
            {
                return;
            }

            var readerChanged = false;
            var readerName    = ControlHelper.GetSelectedItemString(comboReaders);
            // An empty selection changes nothing.
            if (!String.IsNullOrEmpty(readerName))
            {
                if (alwaysRefresh)
                {
                    _smartCardHandler.SetSelectedReader(readerName);
                    _originalSelectedReader = readerName;
                }
                else
                {
                    if (!_originalSelectedReader.Equals(readerName))
                    {
                        readerChanged = true;
                        _originalSelectedReader = readerName;
                    }
                    if (!_smartCardHandler.ReaderSelected)
                    {
                        _smartCardHandler.SetSelectedReader(readerName);
                    }
                    else if (!readerName.Equals(_smartCardHandler.SelectedReader.ReaderName))
                    {
                        _smartCardHandler.SetSelectedReader(readerName);
                    }
                }
                
                if (readerChanged || alwaysRefresh)
                {
                    RefreshSelectedReader();
                }
            }
        }

        /// <summary>
        /// Rebuilds the reader combo from the PC/SC reader list and picks the first entry. If the
        /// list is empty or cannot be read, a localized placeholder item is shown and the handler's
        /// selection is cleared. In both cases the information and firmware panes are refreshed.
        /// </summary>
        private void RefreshReaders()
        {
            // Skipped while the combo is disabled, such as during an update.
            if (comboReaders.Enabled)
            {
                var readers = new List<string>();
                _refreshingReaders = true;
                ControlHelper.Clear(comboReaders);
                // A false return and an empty list are handled the same way.
                if (_smartCardHandler.GetReaderList(ref readers))
                {
                    if (readers.Count == 0)
                    {
                        ControlHelper.AddItem(comboReaders, LanguageHelper.GetString("NoReadersConnected"));
                        ControlHelper.SelectedIndex(comboReaders, 0);
                        _smartCardHandler.ClearSelectedReader();
                        RefreshSelectedReader();
                    }
                    else
                    {
                        foreach (var readerName in readers)
                        {
                            ControlHelper.AddItem(comboReaders, readerName);
                        }
                        ControlHelper.SelectedIndex(comboReaders, 0);
                        // The guard must be lowered before SelectReader(true), which would
                        // otherwise return at once without selecting or refreshing.
                        _refreshingReaders = false;
                        SelectReader(true);
                    }
                }
                else
                {
                    ControlHelper.AddItem(comboReaders, LanguageHelper.GetString("NoReadersConnected"));
                    ControlHelper.SelectedIndex(comboReaders, 0);
                    _smartCardHandler.ClearSelectedReader();
                    RefreshSelectedReader();
                }    
                _refreshingReaders = false;
            }
        }

        /// <summary>
        /// Reader details come first, then the firmware list, which reads the same selected reader.
        /// </summary>
        private void RefreshSelectedReader()
        {
            RefreshReaderInformation();
            RefreshFirmwareList();
        }

        /// <summary>
        /// Fills the information labels and picks a status, checking in order: a read problem
        /// (NotOK), DFU mode (dashes, status OK), an old CIR415, then whether a newer package
        /// exists. With no reader selected, the labels are reset.
        /// </summary>
        private void RefreshReaderInformation()
        {
            if (_smartCardHandler.ReaderSelected)
            {
                var smartCardReader = _smartCardHandler.SelectedReader;
                var name            = smartCardReader.ReaderName;
                var firmware        = smartCardReader.FirmwareVersion;
                var serialNumber    = smartCardReader.SerialNumber;
                var status          = ReaderStatus.StatusOK;
                
                ControlHelper.SetText(valueReaderConnected, name);
                if (smartCardReader.HasProblem)
                {
                    status = ReaderStatus.StatusNotOK;
                    ControlHelper.SetText(valueFirmwareVersion, LanguageHelper.GetString("CouldNotGetFirmwareVersion"));
                    ControlHelper.SetText(valueSerialNumber, LanguageHelper.GetString("CouldNotGetSerialNumber"));
                }
                else if (smartCardReader.IsInDFUMode)
                {
                    ControlHelper.SetText(valueFirmwareVersion, "-");
                    ControlHelper.SetText(valueSerialNumber, "-");
                }
                else
                {
                    ControlHelper.SetText(valueFirmwareVersion, firmware);
                    if (!String.IsNullOrEmpty(serialNumber))
                    {
                        ControlHelper.SetText(valueSerialNumber, serialNumber);
                    }
                    else
                    {
                        ControlHelper.SetText(valueSerialNumber, "-");
                    }
                    // An old CIR415 is checked before the newer-firmware test, so such a reader
                    // never shows the newer-firmware status. RefreshFirmwareList also offers it no
                    // packages.
                    if (smartCardReader.IsOldCIR415)
                    {
                        status = ReaderStatus.StatusCIR415TooOld;
                    }
                    else if (ReaderHasNewerFirmware(smartCardReader.ReaderModelName, firmware))
                    {
                        status = ReaderStatus.StatusNewerFirmwareAvailable;
                    }
                }
                SetReaderStatusText(status);
            }
            else
            {
                ControlHelper.ResetText(valueReaderConnected);
                ControlHelper.ResetText(valueFirmwareVersion);
                ControlHelper.ResetText(valueSerialNumber);
                SetReaderStatusText(ReaderStatus.StatusNoReaderSelected);
            }
        }

        private bool ReaderHasNewerFirmware(string readerName, string firmwareVersion)
        {
            return _firmwarePackages.HasNewerFirmware(readerName, firmwareVersion);
        }

        /// <summary>
        /// StatusCIR415TooOld shows the same text and icon as StatusOK. StatusNoReaderSelected
        /// leaves image null, which clears the icon. The same text also becomes the tooltip.
        /// </summary>
        private void SetReaderStatusText(ReaderStatus status)
        {
            var text                = string.Empty;
            Image  image            = null;

            switch (status)
            {
                case ReaderStatus.StatusOK:
                case ReaderStatus.StatusCIR415TooOld:
                    text  = LanguageHelper.GetString("Ok");
                    image = CircleReaderUpdateTool.Properties.Resources.ok_icon;
                    break;
                case ReaderStatus.StatusNotOK:
                    text  = LanguageHelper.GetString("CouldNotGetReaderDetails");
                    image = CircleReaderUpdateTool.Properties.Resources.error_icon;
                    break;
                case ReaderStatus.StatusNoReaderSelected:
                    text = LanguageHelper.GetString("NoReaderSelected");
                    break;
                case ReaderStatus.StatusNewerFirmwareAvailable:
                    text  = LanguageHelper.GetString("NewerFirmwareAvailable");
                    image = CircleReaderUpdateTool.Properties.Resources.information_icon;
                    break;
            }
            ControlHelper.SetToolTipText(valueReaderStatus, toolTip, text);
            ControlHelper.SetText(valueReaderStatus, text);
            ControlHelper.SetImage(iconReaderStatus, image);
        }

        /// <summary>
        /// Lists packages that suit the selected reader. Readers with a problem or an old CIR415
        /// get none. In DFU mode a package matches when its model name contains the reader's model
        /// name. Otherwise the reader's model name is compared with the package's reader name.
        /// </summary>
        private void RefreshFirmwareList()
        {
            if (comboFirmware.Enabled == true)
            {
                var readerName      = string.Empty;
                var firmwareVersion = string.Empty;

                ControlHelper.Clear(comboFirmware);
                if (_smartCardHandler.ReaderSelected)
                {
                    var smartCardReader = _smartCardHandler.SelectedReader;
                    // Package matching uses the model name, as RefreshReaderInformation does.
                    readerName          = smartCardReader.ReaderModelName;
                    firmwareVersion     = smartCardReader.FirmwareVersion;
                    // Leaves the list empty for these readers, so the placeholder below is shown
                    // and Update is disabled.
                    if (!smartCardReader.HasProblem && !smartCardReader.IsOldCIR415)
                    {
                        if (smartCardReader.IsInDFUMode)
                        {
                            foreach (FirmwarePackage firmwarePackage in _firmwarePackages.GetAllFirmwarePackages)
                            {
                                if (firmwarePackage.ReaderModelName.Contains(readerName))
                                {
                                    ControlHelper.AddItem(comboFirmware, firmwarePackage.PackageName);
                                }
                            }
                        }
                        else
                        {
                            var found = false;
                            foreach (FirmwarePackage firmwarePackage in _firmwarePackages.GetAllFirmwarePackages)
                            {
                                // Names containing CIR315 need an exact match. Other names match
                                // by substring. For example, a model name "X-100" would match a
                                // package reader name "X".
                                if (readerName.Contains("CIR315"))
                                {
                                    found = readerName.Equals(firmwarePackage.ReaderName);
                                }
                                else
                                {
                                    found = readerName.Contains(firmwarePackage.ReaderName);
                                }
                                if (found)
                                {
                                    ControlHelper.AddItem(comboFirmware, firmwarePackage.PackageName);
                                }
                            }
                        }
                    }
                }

                // With nothing matched, a placeholder is shown and Update disabled, so the
                // placeholder text can never be passed to GetFirmwarePackage.
                if (ControlHelper.ItemCount(comboFirmware) == 0)
                {
                    ControlHelper.AddItem(comboFirmware, LanguageHelper.GetString("NoFirmwareFound"));
                    ControlHelper.SelectedIndex(comboFirmware, 0);
                    ControlHelper.SetEnabled(buttonUpdate, false);
                }
                else
                {
                    ControlHelper.SelectedIndex(comboFirmware, 0);
                    ControlHelper.SetEnabled(buttonUpdate, true);
                    // Runs only when at least one package is listed, after the first entry is
                    // selected.
                    CheckForNewerFirmware(readerName, firmwareVersion);
                }
            }
        }

        /// <summary>
        /// Asks FirmwarePackages for a newer package name. If one exists and differs from the
        /// current version string, the user is prompted through ControlHelper's message box; OK
        /// selects that package in the combo. Cancel keeps the first entry.
        /// </summary>
        private void CheckForNewerFirmware(string readerName, string firmwareVersion)
        {
            var firmware = _firmwarePackages.GetNewerFirmwarePackageName(readerName, firmwareVersion);
            if (!String.IsNullOrEmpty(firmware))
            {
                if (!firmwareVersion.Equals(firmware))
                {
                    var result = ControlHelper.BackgroundThreadMessageBox(this,
                                    LanguageHelper.GetString("NewerFirmwareFound"),
                                    Helper.GetApplicationTitle(), 
                                    MessageBoxButtons.OKCancel);
                    if (result == DialogResult.OK)
                    {
                        ControlHelper.SetSelectedItem(comboFirmware, firmware);
                    }
                }
            }
        }

        /// <summary>
        /// Needs a selected reader and the user's OK on the disclaimer. The package is looked up by
        /// the combo's text, and the reader and package are written to the output and log before
        /// FirmwareUpdater takes over.
        /// </summary>
        private void UpdateFirmware()
        {
            if (_smartCardHandler.ReaderSelected)
            {
                var result = MessageBox.Show(LanguageHelper.GetString("Disclaimer"), 
                                            Helper.GetApplicationTitle(), 
                                            MessageBoxButtons.OKCancel, 
                                            MessageBoxIcon.Warning);
                if (result == DialogResult.OK)
                {
                    var packageName = ControlHelper.GetSelectedItemString(comboFirmware);
                    FirmwarePackage firmwarePackage = _firmwarePackages.GetFirmwarePackage(packageName);

                    OutputReaderInformation(_smartCardHandler.SelectedReader, firmwarePackage.PackageName);

                    _firmwareUpdater.UpdateFirmware(firmwarePackage);
                }
            }
        }

        /// <summary>
        /// Clears the output box and writes the same reader details twice: to the screen with
        /// trailing newlines, and to the log file without them. The log call uses the localized
        /// UpdateToFirmwarePackage string as its format, with the package name as its argument.
        /// </summary>
        private void OutputReaderInformation(SmartCardReader smartCardReader, string firmwarePackageName)
        {
            Output.Clear();
            Output.AddLine(LanguageHelper.GetString("UpdatingFirmware"));
            Output.AddLine("{0}: {1}\n", LanguageHelper.GetString("ReaderConnected"), smartCardReader.ReaderName);
            Output.AddLine("{0}: {1}\n", LanguageHelper.GetString("FirmwareVersion"), smartCardReader.FirmwareVersion);
            // A missing serial number is shown as a dash, as in the information pane.
            if (String.IsNullOrEmpty(smartCardReader.SerialNumber))
            {
                Output.AddLine("{0}:    -\n", LanguageHelper.GetString("SerialNumber"));
            }
            else
            {
                Output.AddLine("{0}:    {1}\n", LanguageHelper.GetString("SerialNumber"), smartCardReader.SerialNumber);
            }
            Output.AddLine(LanguageHelper.GetString("UpdateToFirmwarePackage") + "\n", firmwarePackageName);

            Logger.AddLine(LanguageHelper.GetString("UpdatingFirmware"));
            Logger.AddLine("{0}: {1}", LanguageHelper.GetString("ReaderConnected"), smartCardReader.ReaderName);
            Logger.AddLine("{0}: {1}", LanguageHelper.GetString("FirmwareVersion"), smartCardReader.FirmwareVersion);
            if (String.IsNullOrEmpty(smartCardReader.SerialNumber))
            {
                Logger.AddLine("{0}:    -", LanguageHelper.GetString("SerialNumber"));
            }
            else
            {
                Logger.AddLine("{0}:    {1}", LanguageHelper.GetString("SerialNumber"), smartCardReader.SerialNumber);
            }
            Logger.AddLine(LanguageHelper.GetString("UpdateToFirmwarePackage"), firmwarePackageName);
        }
        #endregion

        #region Form Designer
        /// <summary>
        /// Standard designer disposal; components owns the tooltip created in InitializeComponent.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout. It creates every control, loads localized text and positions from
        /// the form's resources, and connects the menu, button, combo, Shown and FormClosing
        /// handlers to the event methods above.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CircleReaderUpdateToolForm));
            this.mainMenu = new System.Windows.Forms.MenuStrip();
            this.outputToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loggingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.outputToLogFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openLogLocationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectReaderLab = new System.Windows.Forms.Label();
            this.comboReaders = new System.Windows.Forms.ComboBox();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.progressGroupBox = new System.Windows.Forms.GroupBox();
            this.progressRichTextBox = new MyRichTextBox();
            this.informationGroupBox = new System.Windows.Forms.GroupBox();
            this.logoPB = new System.Windows.Forms.PictureBox();
            this.iconReaderStatus = new System.Windows.Forms.Label();
            this.valueReaderStatus = new System.Windows.Forms.Label();
            this.valueSerialNumber = new System.Windows.Forms.Label();
            this.valueFirmwareVersion = new System.Windows.Forms.Label();
            this.valueReaderConnected = new System.Windows.Forms.Label();
            this.labelReaderStatus = new System.Windows.Forms.Label();
            this.labelSerialNumber = new System.Windows.Forms.Label();
            this.labelFirmware = new System.Windows.Forms.Label();
            this.labelReaderConnected = new System.Windows.Forms.Label();
            this.firmwareUpdateGroupBox = new System.Windows.Forms.GroupBox();
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.comboFirmware = new System.Windows.Forms.ComboBox();
            this.labelFirmwareUpdate = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.mainMenu.SuspendLayout();
            this.progressGroupBox.SuspendLayout();
            this.informationGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.logoPB)).BeginInit();
            this.firmwareUpdateGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.mainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.outputToolStripMenuItem});
            resources.ApplyResources(this.mainMenu, "mainMenu");
            this.mainMenu.Name = "mainMenu";
            // 
            // outputToolStripMenuItem
            // 
            this.outputToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.loggingToolStripMenuItem,
            this.clearToolStripMenuItem});
            this.outputToolStripMenuItem.Name = "outputToolStripMenuItem";
            resources.ApplyResources(this.outputToolStripMenuItem, "outputToolStripMenuItem");
            // 
            // loggingToolStripMenuItem
            // 
            this.loggingToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.outputToLogFileToolStripMenuItem,
            this.openLogLocationToolStripMenuItem});
            this.loggingToolStripMenuItem.Name = "loggingToolStripMenuItem";
            resources.ApplyResources(this.loggingToolStripMenuItem, "loggingToolStripMenuItem");
            // 
            // outputToLogFileToolStripMenuItem
            // 
            this.outputToLogFileToolStripMenuItem.Checked = true;
            this.outputToLogFileToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.outputToLogFileToolStripMenuItem.Name = "outputToLogFileToolStripMenuItem";
            resources.ApplyResources(this.outputToLogFileToolStripMenuItem, "outputToLogFileToolStripMenuItem");
            // 
            // openLogLocationToolStripMenuItem
            // 
            this.openLogLocationToolStripMenuItem.Name = "openLogLocationToolStripMenuItem";
            resources.ApplyResources(this.openLogLocationToolStripMenuItem, "openLogLocationToolStripMenuItem");
            this.openLogLocationToolStripMenuItem.Click += new System.EventHandler(this.openLogLocationToolStripMenuItem_Click);
            // 
            // clearToolStripMenuItem
            // 
            this.clearToolStripMenuItem.Name = "clearToolStripMenuItem";
            resources.ApplyResources(this.clearToolStripMenuItem, "clearToolStripMenuItem");
            this.clearToolStripMenuItem.Click += new System.EventHandler(this.clearToolStripMenuItem_Click);
            // 
            // selectReaderLab
            // 
            resources.ApplyResources(this.selectReaderLab, "selectReaderLab");
            this.selectReaderLab.Name = "selectReaderLab";
            // 
            // comboReaders
            // 
            this.comboReaders.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboReaders.FormattingEnabled = true;
            resources.ApplyResources(this.comboReaders, "comboReaders");
            this.comboReaders.Name = "comboReaders";
            this.comboReaders.SelectedIndexChanged += new System.EventHandler(this.comboReaders_SelectedIndexChanged);
            // 
            // buttonRefresh
            // 
            resources.ApplyResources(this.buttonRefresh, "buttonRefresh");
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // progressGroupBox
            // 
            this.progressGroupBox.Controls.Add(this.progressRichTextBox);
            this.progressGroupBox.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.progressGroupBox, "progressGroupBox");
            this.progressGroupBox.Name = "progressGroupBox";
            this.progressGroupBox.TabStop = false;
            // 
            // progressRichTextBox
            // 
            this.progressRichTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.progressRichTextBox, "progressRichTextBox");
            this.progressRichTextBox.Name = "progressRichTextBox";
            this.progressRichTextBox.ReadOnly = true;
            this.progressRichTextBox.TabStop = false;
            // 
            // informationGroupBox
            // 
            this.informationGroupBox.Controls.Add(this.logoPB);
            this.informationGroupBox.Controls.Add(this.iconReaderStatus);
            this.informationGroupBox.Controls.Add(this.valueReaderStatus);
            this.informationGroupBox.Controls.Add(this.valueSerialNumber);
            this.informationGroupBox.Controls.Add(this.valueFirmwareVersion);
            this.informationGroupBox.Controls.Add(this.valueReaderConnected);
            this.informationGroupBox.Controls.Add(this.labelReaderStatus);
            this.informationGroupBox.Controls.Add(this.labelSerialNumber);
            this.informationGroupBox.Controls.Add(this.labelFirmware);
            this.informationGroupBox.Controls.Add(this.labelReaderConnected);
            this.informationGroupBox.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.informationGroupBox, "informationGroupBox");
            this.informationGroupBox.Name = "informationGroupBox";
            this.informationGroupBox.TabStop = false;
            // 
            // logoPB
            // 
            this.logoPB.Image = global::CircleReaderUpdateTool.Properties.Resources.sytemex_logo;
            resources.ApplyResources(this.logoPB, "logoPB");
            this.logoPB.Name = "logoPB";
            this.logoPB.TabStop = false;
            // 
            // iconReaderStatus
            // 
            this.iconReaderStatus.Image = global::CircleReaderUpdateTool.Properties.Resources.ok_icon;
            resources.ApplyResources(this.iconReaderStatus, "iconReaderStatus");
            this.iconReaderStatus.Name = "iconReaderStatus";
            // 
            // valueReaderStatus
            // 
            resources.ApplyResources(this.valueReaderStatus, "valueReaderStatus");
            this.valueReaderStatus.Name = "valueReaderStatus";
            // 
            // valueSerialNumber
            // 
            resources.ApplyResources(this.valueSerialNumber, "valueSerialNumber");
            this.valueSerialNumber.Name = "valueSerialNumber";
            // 
            // valueFirmwareVersion
            // 
            resources.ApplyResources(this.valueFirmwareVersion, "valueFirmwareVersion");
            this.valueFirmwareVersion.Name = "valueFirmwareVersion";
            // 
            // valueReaderConnected
            // 
            resources.ApplyResources(this.valueReaderConnected, "valueReaderConnected");
            this.valueReaderConnected.Name = "valueReaderConnected";
            // 
            // labelReaderStatus
            // 
            resources.ApplyResources(this.labelReaderStatus, "labelReaderStatus");
            this.labelReaderStatus.Name = "labelReaderStatus";
            // 
            // labelSerialNumber
            // 
            resources.ApplyResources(this.labelSerialNumber, "labelSerialNumber");
            this.labelSerialNumber.Name = "labelSerialNumber";
            // 
            // labelFirmware
            // 
            resources.ApplyResources(this.labelFirmware, "labelFirmware");
            this.labelFirmware.Name = "labelFirmware";
            // 
            // labelReaderConnected
            // 
            resources.ApplyResources(this.labelReaderConnected, "labelReaderConnected");
            this.labelReaderConnected.Name = "labelReaderConnected";
            // 
            // firmwareUpdateGroupBox
            // 
            this.firmwareUpdateGroupBox.Controls.Add(this.buttonUpdate);
            this.firmwareUpdateGroupBox.Controls.Add(this.comboFirmware);
            this.firmwareUpdateGroupBox.Controls.Add(this.labelFirmwareUpdate);
            this.firmwareUpdateGroupBox.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.firmwareUpdateGroupBox, "firmwareUpdateGroupBox");
            this.firmwareUpdateGroupBox.Name = "firmwareUpdateGroupBox";
            this.firmwareUpdateGroupBox.TabStop = false;
            // 
            // buttonUpdate
            // 
            resources.ApplyResources(this.buttonUpdate, "buttonUpdate");
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
            // 
            // comboFirmware
            // 
            this.comboFirmware.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboFirmware.FormattingEnabled = true;
            resources.ApplyResources(this.comboFirmware, "comboFirmware");
            this.comboFirmware.Name = "comboFirmware";
            // 
            // labelFirmwareUpdate
            // 
            resources.ApplyResources(this.labelFirmwareUpdate, "labelFirmwareUpdate");
            this.labelFirmwareUpdate.Name = "labelFirmwareUpdate";
            // 
            // CircleReaderUpdateToolForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.firmwareUpdateGroupBox);
            this.Controls.Add(this.progressGroupBox);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.comboReaders);
            this.Controls.Add(this.selectReaderLab);
            this.Controls.Add(this.mainMenu);
            this.Controls.Add(this.informationGroupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MainMenuStrip = this.mainMenu;
            this.MaximizeBox = false;
            this.Name = "CircleReaderUpdateToolForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CircleReaderUpdateToolForm_FormClosing);
            this.Shown += new System.EventHandler(this.CircleReaderUpdateTool_Shown);
            this.mainMenu.ResumeLayout(false);
            this.mainMenu.PerformLayout();
            this.progressGroupBox.ResumeLayout(false);
            this.informationGroupBox.ResumeLayout(false);
            this.informationGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.logoPB)).EndInit();
            this.firmwareUpdateGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region Form Designer Variables
        /// <summary>
        /// Container that owns non-control components, here the tooltip, so Dispose can release
        /// them.
        /// </summary>
        private IContainer components;
        private MenuStrip mainMenu;
        private Label selectReaderLab;
        /// <summary>
        /// Reader list, in DropDownList style so only listed names can be picked. Its Enabled state
        /// also gates RefreshReaders.
        /// </summary>
        private ComboBox comboReaders;
        private Button buttonRefresh;
        private GroupBox progressGroupBox;
        /// <summary>
        /// Output box that Output writes to and rewrites during an update.
        /// </summary>
        private MyRichTextBox progressRichTextBox;
        private GroupBox informationGroupBox;
        private Label labelReaderConnected;
        private Label labelReaderStatus;
        private Label labelSerialNumber;
        private Label labelFirmware;
        private Label valueReaderConnected;
        private Label valueFirmwareVersion;
        /// <summary>
        /// Shows the status text from SetReaderStatusText, which also attaches it as this label's
        /// tooltip.
        /// </summary>
        private Label valueReaderStatus;
        private Label valueSerialNumber;
        private GroupBox firmwareUpdateGroupBox;
        private ToolTip toolTip;
        /// <summary>
        /// A label used only to show the status icon; SetReaderStatusText changes or clears its
        /// image.
        /// </summary>
        private Label iconReaderStatus;
        private Label labelFirmwareUpdate;
        /// <summary>
        /// Package list filled by RefreshFirmwareList. Its selected text is the name UpdateFirmware
        /// looks up.
        /// </summary>
        private ComboBox comboFirmware;
        private ToolStripMenuItem outputToolStripMenuItem;
        private ToolStripMenuItem loggingToolStripMenuItem;
        /// <summary>
        /// Starts checked. The code shown here never reads the check, so it does not decide whether
        /// Logger writes.
        /// </summary>
        private ToolStripMenuItem outputToLogFileToolStripMenuItem;
        private ToolStripMenuItem openLogLocationToolStripMenuItem;
        private ToolStripMenuItem clearToolStripMenuItem;
        private PictureBox logoPB;
        /// <summary>
        /// Enabled only while the package list holds real entries, and disabled during an update.
        /// </summary>
        private Button buttonUpdate;
        #endregion
    }
}
