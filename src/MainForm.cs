/*
 * Main window that finds devices on serial ports and starts erase, program, time-sync and
 * Bluetooth-mode jobs on one shared ProgrammerWorker. A toolbar handler reads the selected
 * PortInfoListViewItem, fills a StartParameter with its port name and device type, and calls
 * RunWorkerAsync. Results come back through ProgrammerProgressChanged and ProgrammerCompleted,
 * which update the status bar and list and chain follow-up jobs: a reboot or Bluetooth update
 * triggers a fresh search, an erase-then-program request programs the same serial number after
 * that search, and a passed program job closes and relaunches the application. Every button's
 * state is recomputed from the worker's IsBusy flag and the selected row. Window position and the
 * last binary path persist in the INI file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Windows.Forms;
using dBadge2_Upgrade_Utility.DBadge2Model;
using dBadge2_Upgrade_Utility.InfoListViewModel;
using dBadge2_Upgrade_Utility.CommandLineModel;
using dBadge2_Upgrade_Utility.IniFileModel;
using dBadge2_Upgrade_Utility.ProgrammerWorkerModel;
using dBadge2_Upgrade_Utility.StatusBarModel;
using dBadge2_Upgrade_Utility.ToolStripExtraModel;

namespace dBadge2_Upgrade_Utility
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// When true, MainForm_FormClosing skips the "really close?" question; nothing else reads
        /// it.
        /// </summary>
        private bool silentExit;
        /// <summary>
        /// Set by ProgrammerCompleted after a passed program job; makes FormClosing skip the
        /// confirmation and call PerformRestart once settings have been written.
        /// </summary>
        private bool restart;
        /// <summary>
        /// True from an erase-then-program click until the search that follows the erase's reboot
        /// completes. ProgrammerCompleted's search branch reads it, programs the matching badge,
        /// and clears it.
        /// </summary>
        private bool performEraseProgramCycle;
        /// <summary>
        /// Serial number of the row most recently erased. After the re-search it is how the
        /// erase-then-program cycle finds the same device, since the list is rebuilt and row
        /// objects are new.
        /// </summary>
        private string erasedSerialNumber;
        /// <summary>
        /// Backing store for Instance; stays null until the getter is first read.
        /// </summary>
        private static MainForm instance;
        /// <summary>
        /// One worker serves every operation, so only one job can run at a time; IsBusy gates every
        /// button and the list.
        /// </summary>
        private ProgrammerWorker programmerWorker = new ProgrammerWorker();
        /// <summary>
        /// Rows shown in treeListView. During a search each progress report appends one entry, but
        /// the view only re-reads the list when the search completes.
        /// </summary>
        private List<InfoListViewItem> infoList = new List<InfoListViewItem>();
        /// <summary>
        /// Shallow copy of infoList taken at the start of each search, before infoList is cleared.
        /// </summary>
        private List<InfoListViewItem> infoListBackup = new List<InfoListViewItem>();

        #region Construction/Destruction

        /// <summary>
        /// Lazily created shared form. The first read constructs it and later reads return the same
        /// object; the public constructor can still make separate instances.
        /// </summary>
        public static MainForm Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MainForm();
                }
                return (instance);
            }
        }

        /// <summary>
        /// InitializeComponent must run first because it creates the child controls; the Text
        /// assignment then overrides the designer's caption.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            // Force this instance of the strings...
            this.Text = Application.ProductName;
        }

        /// <summary>
        /// Fallback folder for the binary-file dialog. binaryFileButton_Click also compares the
        /// stored path against it to tell "never chosen" from a saved file path.
        /// </summary>
        public static string DefaultBinaryPath
        {
            get { return (Environment.GetFolderPath(Environment.SpecialFolder.Personal)); }
        }

        #endregion

        #region Form Events

        /// <summary>
        /// Runs once when the form loads. It restores the window position, hides the progress bar
        /// and cancel button, wires toolbar events, sets up the list columns, and optionally starts
        /// a search.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // Load-up the INI-file-stored settings...
            string[] xyStr = IniFile.ReadString("mainForm", "windowPosition", "-1, -1").Split(new char[] { ',' });
            // Default "-1, -1" splits into "-1" and " -1". int.TryParse accepts the leading space,
            // but the >= 0 tests reject both values, so the designer position stays. A stored
            // "120, 80" moves the window to (120, 80).
            int xPos, yPos;
            if ((xyStr != null) && (xyStr.Length >= 2) && int.TryParse(xyStr[0], out xPos) && int.TryParse(xyStr[1], out yPos) && (xPos >= 0) && (yPos >= 0))
            {
                this.Location = new Point(xPos, yPos);
            }

            // Get the UI in a known state...
            statusBar.HideStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR | StatusBarExtra.EStatusDisplayItem.E_SDI_CANCEL_BUTTON);
            // Subscribes each button handler exactly once. Calling PrepareGui a second time would
            // double-subscribe, and each click would run twice.
            PrepareGui();

            // Finish loading...
            PrepareTreeListView();

            // Scan for dBadge2?...
            if (CommandLine.ParameterExists("scan"))
            {
                // A relaunch from PerformRestart passes "/scan", so the new copy searches straight
                // away; sender and args are unused by the handler.
                searchButton_Click(null, null);
            }
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Close sequence: ask for confirmation unless a silent or restart exit, save settings, and
        /// let the user cancel if the INI write fails. Then relaunch if a restart was requested.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Confirm if desired...
            if (!silentExit && !this.restart && (ShowMessageBoxExtra(dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.ClosingApplicationText, dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.ClosingApplicationCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question).DialogResult != DialogResult.Yes))
            {
                // Answering anything but Yes keeps the form open, and nothing is saved.
                e.Cancel = true;
                return;
            }

            // Save-off persistent settings...
            IniFile.WriteString("mainForm", "windowPosition", string.Format("{0}, {1}", this.Location.X, this.Location.Y));
            // Only a dirty INI is written. If writing fails, answering Yes closes anyway and loses
            // the unsaved settings, while any other answer cancels the close.
            if (IniFile.IsDirty && !IniFile.Write() && (ShowMessageBoxExtra(dBadge2_Upgrade_Utility.ResourceModel.Strings.SRIniFile.ErrorWritingIniText, dBadge2_Upgrade_Utility.ResourceModel.Strings.SRIniFile.ErrorWritingIniCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question).DialogResult != DialogResult.Yes))
            {
                e.Cancel = true;
                return;
            }

            // Restart requested?...
            if (this.restart)
            {
                // Settings are written above before the relaunch, so the new process can read the
                // window position just saved.
                PerformRestart();
            }
        }

        /// <summary>
        /// Asks the worker to stop when the window is gone. If no job is running the request has no
        /// effect on the UI.
        /// </summary>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.programmerWorker.CancelAsync();
        }

        #endregion

        #region Misc. Functions

        /// <summary>
        /// Starts a second copy of this executable in search mode. The current copy carries on
        /// closing, because FormClosing called this.
        /// </summary>
        private void PerformRestart()
        {
            // The executing assembly's file path is handed to Process.Start as the file to run.
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = Assembly.GetExecutingAssembly().Location;
            // "/scan" is checked by MainForm_Load with CommandLine.ParameterExists, so the
            // new copy starts searching for badges right away.
            psi.Arguments = "/scan";
            // The using block only releases the Process handle at once; the started program keeps
            // running.
            using (Process.Start(psi)) { }
        }

        #endregion

        #region TreeListView MultiColumn/Delegates

        /// <summary>
        /// Wires ObjectListView callbacks, display options and five columns. The AspectName values
        /// are property names that ObjectListView reads from each row object, so InfoListViewItem
        /// rows must expose Column1 to Column5.
        /// </summary>
        private void PrepareTreeListView()
        {
            // Callbacks...
            this.treeListView.CanExpandGetter = ITLVCanExpandGetter;
            // TreeListView asks CanExpandGetter whether a row has an expand glyph and
            // ChildrenGetter for its child rows; both come from InfoListViewItem.subItems.
            this.treeListView.ChildrenGetter = ITLVChildrenGetter;
            this.treeListView.SelectedIndexChanged += treeListView_SelectedIndexChanged;

            // General stuff...
            this.treeListView.HeaderStyle = ColumnHeaderStyle.None;
            this.treeListView.FullRowSelect = true;
            this.treeListView.UseAlternatingBackColors = true;
            this.treeListView.RowHeight = 24;

            // Columns, yo!
            BrightIdeasSoftware.OLVColumn column1 = new BrightIdeasSoftware.OLVColumn { AspectName = "Column1", Width = 200, Text = "Column 1" };
            BrightIdeasSoftware.OLVColumn column2 = new BrightIdeasSoftware.OLVColumn { AspectName = "Column2", Width = 180, Text = "Column 2" };
            BrightIdeasSoftware.OLVColumn column3 = new BrightIdeasSoftware.OLVColumn { AspectName = "Column3", Width = 120, Text = "Column 3" };
            BrightIdeasSoftware.OLVColumn column4 = new BrightIdeasSoftware.OLVColumn { AspectName = "Column4", Width = 120, Text = "Column 4" };
            BrightIdeasSoftware.OLVColumn column5 = new BrightIdeasSoftware.OLVColumn { AspectName = "Column5", Width = 100, Text = "Column 5", FillsFreeSpace = true };
            this.treeListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { column1, column2, column3, column4, column5 });

            // Sets the list's enabled state once at start-up; afterwards it is refreshed on
            // selection change.
            UpdateTreeListViewGuiState();
        }

        /// <summary>
        /// A row can expand only when it is an InfoListViewItem with at least one sub-item. Any
        /// other object, or null, reports false.
        /// </summary>
        private bool ITLVCanExpandGetter(object obj)
        {
            InfoListViewItem item = obj as InfoListViewItem;
            if (item == null)
            {
                return (false);
            }
            return (item.subItems.Count > 0);
        }

        /// <summary>
        /// Returns the item's own subItems list, not a copy. Non-InfoListViewItem input yields a
        /// new empty list, so the view never gets null.
        /// </summary>
        private List<InfoListViewItem> ITLVChildrenGetter(object obj)
        {
            InfoListViewItem item = obj as InfoListViewItem;
            if (item == null)
            {
                return (new List<InfoListViewItem>());
            }
            return (item.subItems);
        }

        /// <summary>
        /// Disables the whole list while a job runs, so the selection that a running job was
        /// started from can't be changed mid-operation.
        /// </summary>
        private void UpdateTreeListViewGuiState()
        {
            bool enabled = true;

            // Busy?...
            if (this.programmerWorker.IsBusy)
            {
                enabled = false;
            }

            // Update...
            this.treeListView.Enabled = enabled;
        }

        /// <summary>
        /// Most button rules depend on the selected row, so both the toolbar and the list state are
        /// recomputed whenever the selection changes.
        /// </summary>
        private void treeListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateToolStripGuiState();
            UpdateTreeListViewGuiState();
        }

        #endregion

        #region ToolStrip

        /// <summary>
        /// Hooks every toolbar button and the status-bar cancel button to its handler. It then
        /// applies the initial button states, with no selection and an idle worker.
        /// </summary>
        private void PrepareGui()
        {
            this.toolStripExtra.searchButton.Click += searchButton_Click;
            this.toolStripExtra.eraseButton.Click += eraseButton_Click;
            this.toolStripExtra.programButton.Click += programButton_Click;
            this.toolStripExtra.eraseProgramButton.Click += eraseProgramButton_Click;
            this.toolStripExtra.syncTimeButton.Click += syncTimeButton_Click;
            this.toolStripExtra.binaryFileButton.Click += binaryFileButton_Click;
            this.toolStripExtra.binaryDownloadButton.Click += binaryDownloadButton_Click;
            this.toolStripExtra.bluetoothButton.Click += bluetoothButton_Click;
            this.toolStripExtra.aboutButton.Click += aboutButton_Click;
            this.toolStripExtra.exitButton.Click += exitButton_Click;
            this.statusBar.CancelClick += statusBar_CancelClick;
            UpdateToolStripGuiState();
        }

        /// <summary>
        /// Recomputes every button; called after each job starts, after each completion and on
        /// selection change. Each Update method decides only from IsBusy and the selected row.
        /// </summary>
        private void UpdateToolStripGuiState()
        {
            UpdateSearchButtonState();
            UpdateEraseButtonState();
            UpdateProgramButtonState();
            UpdateEraseProgramButtonState();
            UpdateSyncTimeButtonState();
            UpdateBinaryFileButtonState();
            UpdateBinaryDownloadButtonState();
            UpdateBluetoothButtonState();
            UpdateAboutButtonState();
            UpdateExitButtonState();
        }

        /// <summary>
        /// Search needs nothing selected; it is blocked only while a job runs.
        /// </summary>
        private void UpdateSearchButtonState()
        {
            // Button is generally enabled...
            bool enabled = true;

            // ...but not if we're busy...
            if (this.programmerWorker.IsBusy)
            {
                enabled = false;
            }

            // Update...
            this.toolStripExtra.searchButton.Responsive = enabled;
        }

        /// <summary>
        /// Erase needs an idle worker and a selected PortInfoListViewItem. Then, in order, voltage
        /// not below the lockout limit, device type programmed, and firmware version not starting
        /// with the checked prefix.
        /// </summary>
        private void UpdateEraseButtonState()
        {
            // Button is generally enabled...
            bool enabled = true;

            // ...but not if we're busy...
            if (this.programmerWorker.IsBusy)
            {
                enabled = false;
            }

            // ...or nothing is selected...
            if (this.treeListView.SelectedItem == null)
            {
                enabled = false;
            }
            else
            {
                // Rows that are not PortInfoListViewItem, such as other InfoListViewItem kinds,
                // never enable erase.
                PortInfoListViewItem portItem = this.treeListView.SelectedItem.RowObject as PortInfoListViewItem;
                if (portItem == null)
                {
                    enabled = false;
                }
                else
                {
                    // ...or if the battery voltage is no good...
                    double dVoltage = double.NaN;
                    try { dVoltage = Convert.ToDouble(portItem.BatteryVoltage); }
                    catch { }
                    // Example: a reading below the limit disables the button here, and the else-if
                    // chain then skips the device type and firmware checks.
                    if (!double.IsNaN(dVoltage) && (dVoltage < DBadge2.BATTERY_PROGRAMMING_LOCKOUT_LIMIT))
                    {
                        enabled = false;
                    }

                    // ...or if it's 'blank'...
                    else if (portItem.DeviceType != ProgrammerWorker.ProgressParameter.EDeviceType.ED_PROGRAMMED)
                    {
                        enabled = false;
                    }

                    // ...or its a bootloader...
                    else if (portItem.FirmwareVersion.StartsWith("207.099"))
                    {
                        enabled = false;
                    }
                }
            }

            // Update...
            this.toolStripExtra.eraseButton.Responsive = enabled;
        }

        /// <summary>
        /// Program is offered only for blank devices. programButton_Click also handles programmed
        /// devices, but only the erase-then-program cycle, which calls it directly, reaches that
        /// branch.
        /// </summary>
        private void UpdateProgramButtonState()
        {
            // Button is generally enabled...
            bool enabled = true;

            // ...but not if we're busy...
            if (this.programmerWorker.IsBusy)
            {
                enabled = false;
            }

            // ...or we can't get any port info...
            if (this.treeListView.SelectedItem == null)
            {
                enabled = false;
            }
            else
            {
                // Same row check as erase, but program has no battery-voltage or firmware-prefix
                // test.
                PortInfoListViewItem portItem = this.treeListView.SelectedItem.RowObject as PortInfoListViewItem;
                if (portItem == null)
                {
                    enabled = false;
                }
                else
                {
                    // ...or if it's NOT 'blank'...
                    if (portItem.DeviceType != ProgrammerWorker.ProgressParameter.EDeviceType.ED_BLANK)
                    {
                        enabled = false;
                    }
                }
            }

            // Update...
            this.toolStripExtra.programButton.Responsive = enabled;
        }

        /// <summary>
        /// Same rules as UpdateEraseButtonState, because this button starts with an erase.
        /// </summary>
        private void UpdateEraseProgramButtonState()
        {
            // Button is generally enabled...
            bool enabled = true;

            // ...but not if we're busy...
            if (this.programmerWorker.IsBusy)
            {
                enabled = false;
            }

            // ...or nothing is selected...
            if (this.treeListView.SelectedItem == null)
            {
                enabled = false;
            }
            else
            {
                PortInfoListViewItem portItem = this.treeListView.SelectedItem.RowObject as PortInfoListViewItem;
                if (portItem == null)
                {
                    enabled = false;
                }
                else
                {
                    // ...or if the battery voltage is no good...
                    double dVoltage = double.NaN;
                    // An unparsable voltage leaves NaN and does not block, exactly as for the
                    // erase button.
                    try { dVoltage = Convert.ToDouble(portItem.BatteryVoltage); }
                    catch { }
                    if (!double.IsNaN(dVoltage) && (dVoltage < DBadge2.BATTERY_PROGRAMMING_LOCKOUT_LIMIT))
                    {
                        enabled = false;
                    }

                    // ...or if it's 'blank'...
                    else if (portItem.DeviceType != ProgrammerWorker.ProgressParameter.EDeviceType.ED_PROGRAMMED)
                    {
                        enabled = false;
                    }

                    // ...or its a bootloader...
                    else if (portItem.FirmwareVersion.StartsWith("207.099"))
                    {
                        enabled = false;
                    }
                }
            }

            // Update...
            this.toolStripExtra.eraseProgramButton.Responsive = enabled;
        }

        /// <summary>
        /// Time sync needs a programmed device whose firmware version does not start with the
        /// checked prefix; battery voltage is not considered.
        /// </summary>
        private void UpdateSyncTimeButtonState()
        {
            // Button is generally enabled...
            bool enabled = true;

            // ...but not if we're busy...
            if (this.programmerWorker.IsBusy)
            {
                enabled = false;
            }

            // ...or nothing is selected...
            if (this.treeListView.SelectedItem == null)
            {
                enabled = false;
            }
            else
            {
                PortInfoListViewItem portItem = this.treeListView.SelectedItem.RowObject as PortInfoListViewItem;
                if (portItem == null)
                {
                    enabled = false;
                }
                else
                {
                    // ...or if it doesn't support 'sync time'...
                    if (portItem.DeviceType != ProgrammerWorker.ProgressParameter.EDeviceType.ED_PROGRAMMED)
                    {
                        enabled = false;
                    }

                    // ...or its a bootloader...
                    else if (portItem.FirmwareVersion.StartsWith("207.099"))
                    {
                        enabled = false;
                    }
                }
            }

            // Update...
            this.toolStripExtra.syncTimeButton.Responsive = enabled;
        }

        /// <summary>
        /// Choosing a binary file is blocked only while a job runs.
        /// </summary>
        private void UpdateBinaryFileButtonState()
        {
            // Button is generally enabled...
            bool enabled = true;

            // ...but not if we're busy...
            if (this.programmerWorker.IsBusy)
            {
                enabled = false;
            }

            // Update...
            this.toolStripExtra.binaryFileButton.Responsive = enabled;
        }

        private void UpdateBinaryDownloadButtonState()
        {
            // Button is generally disabled...
            bool enabled = false;

            // ...and also if we're busy...
            if (this.programmerWorker.IsBusy)
            {
                enabled = false;
            }

            // Update...
            this.toolStripExtra.binaryDownloadButton.Responsive = enabled;
        }

        /// <summary>
        /// Bluetooth needs an idle worker and a selected programmed PortInfoListViewItem; neither
        /// voltage nor firmware prefix is checked. The else-if chain stops at the first failing
        /// condition.
        /// </summary>
        private void UpdateBluetoothButtonState()
        {
            // Button is generally enabled...
            bool enabled = true;

            // ...but not if we're busy...
            if (this.programmerWorker.IsBusy)
            {
                enabled = false;
            }
            else if (this.treeListView.SelectedItem == null)    // ...but not if nothing is selected...
            {
                enabled = false;
            }
            else
            {
                PortInfoListViewItem portItem = this.treeListView.SelectedItem.RowObject as PortInfoListViewItem;
                if (portItem == null)
                {
                    enabled = false;
                }
                else
                {
                    // ...or if it doesn't support 'bluetooth'...
                    if (portItem.DeviceType != ProgrammerWorker.ProgressParameter.EDeviceType.ED_PROGRAMMED)
                    {
                        enabled = false;
                    }
                }
            }

            // Update...
            this.toolStripExtra.bluetoothButton.Responsive = enabled;
        }

        /// <summary>
        /// About is blocked while busy, like every other button.
        /// </summary>
        private void UpdateAboutButtonState()
        {
            // Button is generally enabled...
            bool enabled = true;

            // ...but not if we're busy...
            if (this.programmerWorker.IsBusy)
            {
                enabled = false;
            }

            // Update...
            this.toolStripExtra.aboutButton.Responsive = enabled;
        }

        /// <summary>
        /// Exit is blocked while a job runs. The window's close box is not covered by this and
        /// still goes through FormClosing.
        /// </summary>
        private void UpdateExitButtonState()
        {
            // Button is generally enabled...
            bool enabled = true;

            // ...but not if we're busy...
            if (this.programmerWorker.IsBusy)
            {
                enabled = false;
            }

            // Update...
            this.toolStripExtra.exitButton.Responsive = enabled;
        }

        #endregion

        #region ToolStrip Events

        /// <summary>
        /// Starts a search. The list is emptied at once and refilled by progress reports, and the
        /// cancel button is shown only here, so search is the one job the status bar can cancel.
        /// </summary>
        private void searchButton_Click(object sender, EventArgs e)
        {
            // Backup current list...
            this.infoListBackup = new List<InfoListViewItem>(this.infoList);

            // Clear found port information...
            this.infoList.Clear();
            // Passing the now-empty list clears the rows on screen before the worker starts adding
            // to infoList.
            this.treeListView.SetObjects(infoList);

            // Get the UI readied...
            this.statusBar.ShowStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR | StatusBarExtra.EStatusDisplayItem.E_SDI_CANCEL_BUTTON);
            this.statusBar.LabelText = dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.Searching;
            this.statusBar.ProgressValue = this.statusBar.ProgressMin;

            // Start-it up!...
            ProgrammerWorker.StartParameter param = new ProgrammerWorker.StartParameter(ProgrammerWorker.EOperatingModeType.EOM_SEARCH);
            // Button states are refreshed right after starting, so IsBusy now disables the buttons
            // while the search runs.
            this.programmerWorker.RunWorkerAsync(param);
            UpdateToolStripGuiState();
        }

        /// <summary>
        /// Erase is requested as an EOM_REBOOT job and only for programmed devices. Its completion
        /// starts a new search, which the erase-then-program cycle relies on.
        /// </summary>
        private void eraseButton_Click(object sender, EventArgs e)
        {
            if (this.treeListView.SelectedItem == null)
            {
                return;
            }
            PortInfoListViewItem portItem = this.treeListView.SelectedItem.RowObject as PortInfoListViewItem;
            if (portItem == null)
            {
                return;
            }

            // Prepare to start the 'worker thread'...
            ProgrammerWorker.StartParameter param = null;
            // Any device type other than programmed leaves param null, and the method returns
            // without starting a job.
            switch (portItem.DeviceType)
            {
                // If it's 'programmed'...
                case ProgrammerWorker.ProgressParameter.EDeviceType.ED_PROGRAMMED:
                    // Request 'erase'...
                    this.statusBar.LabelText = dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.Erasing;
                    // Progress is reset, and only the progress bar is shown, with no cancel button
                    // for this job.
                    this.statusBar.ProgressValue = this.statusBar.ProgressMin;
                    this.statusBar.ShowStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR);
                    param = new ProgrammerWorker.StartParameter(ProgrammerWorker.EOperatingModeType.EOM_REBOOT);
                    break;

                // If it's anything else, default to 'failed'...
                default:
                    break;
            }
            if (param == null)
            {
                return;
            }

            // Provide COM port details...
            param.PortName = portItem.PortName;
            param.DeviceType = portItem.DeviceType;
            // Remembered so that ProgrammerCompleted can find this device again after the reboot's
            // re-search, when the list holds new row objects.
            this.erasedSerialNumber = portItem.SerialNumber;

            // Start-it up!...
            this.programmerWorker.RunWorkerAsync(param);
            UpdateToolStripGuiState();
        }

        /// <summary>
        /// Blank devices get EOM_PROGRAM. Programmed devices get EOM_REBOOT, whose completion
        /// re-searches, so programming always lands on a device reported as blank.
        /// </summary>
        private void programButton_Click(object sender, EventArgs e)
        {
            if (this.treeListView.SelectedItem == null)
            {
                return;
            }
            PortInfoListViewItem portItem = this.treeListView.SelectedItem.RowObject as PortInfoListViewItem;
            if (portItem == null)
            {
                return;
            }

            // Prepare to start the 'worker thread'...
            ProgrammerWorker.StartParameter param;
            // Unlike the erase and sync paths, ProgressValue is not reset here, so the bar starts
            // from whatever value the last job left.
            switch (portItem.DeviceType)
            {
                // If it's 'blank'...
                case ProgrammerWorker.ProgressParameter.EDeviceType.ED_BLANK:
                    // Request 'program'...
                    this.statusBar.LabelText = dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.Programming;
                    this.statusBar.ShowStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR);
                    param = new ProgrammerWorker.StartParameter(ProgrammerWorker.EOperatingModeType.EOM_PROGRAM);
                    break;

                // If it's 'programmed'...
                case ProgrammerWorker.ProgressParameter.EDeviceType.ED_PROGRAMMED:
                    // Request 'program'...
                    this.statusBar.LabelText = dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.Programming;
                    this.statusBar.ShowStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR);
                    param = new ProgrammerWorker.StartParameter(ProgrammerWorker.EOperatingModeType.EOM_REBOOT);
                    break;

                // If it's anything else, default to 'failed'...
                default:
                    // Other device types start nothing and leave the buttons unchanged.
                    return;
            }

            // Provide COM port details...
            param.PortName = portItem.PortName;
            param.DeviceType = portItem.DeviceType;

            // Start-it up!...
            this.programmerWorker.RunWorkerAsync(param);
            UpdateToolStripGuiState();
        }

        /// <summary>
        /// The flag must be set before the erase starts, because it is read only when the search
        /// that follows the erase's reboot completes. Trace: EOM_REBOOT completes, a search starts,
        /// the search completes, and a row with the same serial is programmed.
        /// </summary>
        private void eraseProgramButton_Click(object sender, EventArgs e)
        {
            // Erase, then program after...
            this.performEraseProgramCycle = true;
            // If the selected device is not programmed, eraseButton_Click returns without a job
            // and the flag stays set until the next search completes.
            eraseButton_Click(null, null);
        }

        /// <summary>
        /// Starts an EOM_SET_TIME job for a programmed device; other device types return with
        /// nothing started.
        /// </summary>
        private void syncTimeButton_Click(object sender, EventArgs e)
        {
            if (this.treeListView.SelectedItem == null)
            {
                return;
            }
            PortInfoListViewItem portItem = this.treeListView.SelectedItem.RowObject as PortInfoListViewItem;
            if (portItem == null)
            {
                return;
            }

            // Prepare to start the 'worker thread'...
            ProgrammerWorker.StartParameter param = null;
            switch (portItem.DeviceType)
            {
                // If it's 'programmed'...
                case ProgrammerWorker.ProgressParameter.EDeviceType.ED_PROGRAMMED:
                    // Request 'sync time'...
                    this.statusBar.LabelText = dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.SetTime;
                    this.statusBar.ProgressValue = this.statusBar.ProgressMin;
                    this.statusBar.ShowStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR);
                    param = new ProgrammerWorker.StartParameter(ProgrammerWorker.EOperatingModeType.EOM_SET_TIME);
                    break;

                // If it's anything else, default to 'failed'...
                default:
                    return;
            }
            if (param == null)
            {
                return;
            }

            // Provide COM port details...
            param.PortName = portItem.PortName;
            param.DeviceType = portItem.DeviceType;

            // Start-it up!...
            this.programmerWorker.RunWorkerAsync(param);
            UpdateToolStripGuiState();
        }

        /// <summary>
        /// Lets the user pick a binary and stores its full path under mainForm/binaryPath. Nothing
        /// is stored when the dialog is cancelled.
        /// </summary>
        private void binaryFileButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.AddExtension = true;
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            ofd.DefaultExt = "bin";
            ofd.Filter = dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.BinaryFilter;
            // The dialog is set up completely before ShowDialog, and FileName is read before
            // Dispose.
            ofd.FilterIndex = 0;

            // First time through, the default directory is used...
            String defPath = IniFile.ReadString("mainForm", "binaryPath", DefaultBinaryPath);
            // The INI default is DefaultBinaryPath itself, so on first use the comparison below is
            // false and the folder is used as-is.
            ofd.InitialDirectory = defPath;
            // When a file was saved before, the stored value is a full file path: its folder is
            // the initial directory, and its file name part is put in the name box.
            if (!defPath.Equals(DefaultBinaryPath))
            {
                // Example: a stored path ending in "\fw.bin" opens the folder holding it with
                // "fw.bin" pre-filled.
                ofd.InitialDirectory = Path.GetDirectoryName(defPath);
                ofd.FileName = Path.GetFileName(defPath);
            }

            ofd.Multiselect = false;
            ofd.Title = dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.BinaryTitle;
            // Modal, so the method blocks here until the user closes the dialog.
            DialogResult res = ofd.ShowDialog();
            String fileName = ofd.FileName;
            ofd.Dispose();
            if (res != DialogResult.OK)
            {
                return;
            }

            // Only the path is saved here; the next dialog opens from it.
            IniFile.WriteString("mainForm", "binaryPath", fileName);
        }

        private void binaryDownloadButton_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shows the Bluetooth dialog seeded with the row's serial number and current mode. After
        /// OK, it starts an EOM_UPDATE_BLUETOOTH job carrying the chosen mode.
        /// </summary>
        private void bluetoothButton_Click(object sender, EventArgs e)
        {
            if (this.treeListView.SelectedItem == null)
            {
                return;
            }
            PortInfoListViewItem portItem = this.treeListView.SelectedItem.RowObject as PortInfoListViewItem;
            if (portItem == null)
            {
                return;
            }

            BluetoothModel.BluetoothForm bluetoothForm = new BluetoothModel.BluetoothForm();
            bluetoothForm.SerialNumber = portItem.SerialNumber;
            bluetoothForm.CurrentMode = portItem.BluetoothMode;
            // Cancelling the dialog starts no job and leaves the status bar untouched.
            DialogResult result = bluetoothForm.ShowDialog();
            bluetoothForm.Dispose();
            if (result != DialogResult.OK)
            {
                return;
            }

            // Prepare to start the 'worker thread'...
            ProgrammerWorker.StartParameter param = null;
            // Only programmed devices get a job; any other type leaves param null and returns.
            switch (portItem.DeviceType)
            {
                // If it's 'programmed'...
                case ProgrammerWorker.ProgressParameter.EDeviceType.ED_PROGRAMMED:
                    this.statusBar.LabelText = dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.UpdatingBluetoothStatus.FormatWith("");
                    this.statusBar.ProgressValue = this.statusBar.ProgressMin;
                    this.statusBar.ShowStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR);
                    param = new ProgrammerWorker.StartParameter(ProgrammerWorker.EOperatingModeType.EOM_UPDATE_BLUETOOTH);
                    break;

                // If it's anything else, default to 'failed'...
                default:
                    break;
            }
            if (param == null)
            {
                return;
            }

            // Provide COM port details...
            param.PortName = portItem.PortName;
            param.DeviceType = portItem.DeviceType;
            // The mode the user chose in the dialog...
            param.BluetoothMode = bluetoothForm.CurrentMode;

            // Start-it up!...
            this.programmerWorker.RunWorkerAsync(param);
            UpdateToolStripGuiState();
        }

        /// <summary>
        /// Modal About box; disposed once it closes because ShowDialog forms are not disposed
        /// automatically.
        /// </summary>
        private void aboutButton_Click(object sender, EventArgs e)
        {
            dBadge2_Upgrade_Utility.AboutModel.AboutForm f = new dBadge2_Upgrade_Utility.AboutModel.AboutForm();

            // Show it...
            f.ShowDialog();
            f.Dispose();
        }

        /// <summary>
        /// Close runs MainForm_FormClosing, so the confirmation and settings save apply here as
        /// well.
        /// </summary>
        private void exitButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #endregion

        #region StatusBar Events

        /// <summary>
        /// Only visible during a search, so this cancels searches; ProgrammerCompleted then sees
        /// completed.cancelled.
        /// </summary>
        private void statusBar_CancelClick(object sender, EventArgs e)
        {
            this.programmerWorker.CancelAsync();
        }

        #endregion

        #region ProgrammerWorker Interface

        /// <summary>
        /// Receives per-step progress for the running job. Every mode moves the progress bar, and
        /// search mode also records one found device per report. Modes not listed fall into the
        /// empty default.
        /// </summary>
        public void ProgrammerProgressChanged(int percentage, ProgrammerWorker.ProgressParameter progress)
        {
            // Operating mode - specific regular updates...
            switch (progress.OperatingMode)
            {
                default:
                    break;

                // Search→
                case ProgrammerWorker.EOperatingModeType.EOM_SEARCH:
                    // Update the progress bar...
                    this.statusBar.ProgressValue = percentage;

                    // Add the port to the found list...
                    PortInfoListViewItem item = new PortInfoListViewItem();
                    // Fields are copied into a new PortInfoListViewItem. The row becomes visible
                    // only when ProgrammerCompleted calls SetObjects.
                    item.PortName = progress.portName;
                    item.FirmwareVersion = progress.firmwareVersion;
                    item.SerialNumber = progress.serialNumber;
                    // An unknown voltage becomes the placeholder "-.---", which the button-state
                    // methods later fail to parse and treat as not blocking.
                    item.BatteryVoltage = double.IsNaN(progress.batteryVoltage) ? "-.---" : progress.batteryVoltage.ToString();
                    item.BluetoothMode = progress.bluetoothStatus;
                    item.DeviceType = progress.deviceType;
                    this.infoList.Add(item);

                    // Check battery voltage...
                    if (progress.batteryVoltage < DBadge2.BATTERY_PROGRAMMING_LOCKOUT_LIMIT)
                    {
                        ShowMessageBoxExtra(dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.BatteryLowText, dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.BatteryLowCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    break;

                // Reboot→
                case ProgrammerWorker.EOperatingModeType.EOM_REBOOT:
                    // Update the progress bar...
                    this.statusBar.ProgressValue = percentage;
                    break;

                // Program→
                case ProgrammerWorker.EOperatingModeType.EOM_PROGRAM:
                    // Update the progress bar...
                    this.statusBar.ProgressValue = percentage;
                    break;

                // Sync Time→
                case ProgrammerWorker.EOperatingModeType.EOM_SET_TIME:
                    // Update the progress bar...
                    this.statusBar.ProgressValue = percentage;
                    break;

                // Bluetooth→
                case ProgrammerWorker.EOperatingModeType.EOM_UPDATE_BLUETOOTH:
                    // Update the progress bar...
                    this.statusBar.ProgressValue = percentage;
                    break;
            }
        }

        /// <summary>
        /// Handles the end of each job by mode. It resets the status bar, reports the outcome, and
        /// may chain another job, and it always finishes by recomputing the button states.
        /// </summary>
        public void ProgrammerCompleted(ProgrammerWorker.CompletedParameter completed)
        {
            // Operating mode - specific regular updates...
            switch (completed.OperatingMode)
            {
                // Search→
                case ProgrammerWorker.EOperatingModeType.EOM_SEARCH:
                    // Update the list...
                    this.treeListView.SetObjects(infoList);
                    // Selecting the first row makes the button states follow that badge.
                    if (this.treeListView.Items.Count > 0)
                    {
                        // With the first row selected, the toolbar state reflects a real device
                        // instead of "nothing selected".
                        this.treeListView.SelectedItem = (BrightIdeasSoftware.OLVListItem)this.treeListView.Items[0];
                        this.treeListView.Focus();
                    }

                    // Update the UI...
                    if (completed.cancelled)
                    {
                        // A cancelled search reports cancellation even if some devices were found.
                        // The "no devices" message appears only for an uncancelled search with an
                        // empty list.
                        ShowMessageBoxExtra(dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.SearchCancelledText, dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.SearchCancelledCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else if (this.treeListView.Items.Count == 0)
                    {
                        ShowMessageBoxExtra(dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.NoDevicesText, dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.NoDevicesCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    // Hides both the progress bar and the cancel button, which searchButton_Click
                    // showed.
                    this.statusBar.HideStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR | StatusBarExtra.EStatusDisplayItem.E_SDI_CANCEL_BUTTON);
                    this.statusBar.LabelText = dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.Idle;

                    // Special case...
                    if (this.performEraseProgramCycle)
                    {
                        // Program after erase, the erased badge only, unless the search was cancelled...
                        for (int i = 0; (i < this.treeListView.Items.Count) && !completed.cancelled; i++)
                        {
                            // Searches the rebuilt rows by serial number. Only the first match is
                            // programmed, and a cancelled search or missing serial programs
                            // nothing.
                            BrightIdeasSoftware.OLVListItem olvItem = (BrightIdeasSoftware.OLVListItem)this.treeListView.Items[i];
                            PortInfoListViewItem erasedItem = olvItem.RowObject as PortInfoListViewItem;
                            if ((erasedItem != null) && (erasedItem.SerialNumber == this.erasedSerialNumber))
                            {
                                // programButton_Click reads the current selection...
                                this.treeListView.SelectedItem = olvItem;
                                // programButton_Click reads the selection just set. A blank device
                                // gets EOM_PROGRAM and a programmed one gets another reboot.
                                programButton_Click(null, null);
                                break;
                            }
                        }
                        // Cleared whether or not a match was programmed, so a later reboot's
                        // search cannot trigger programming again.
                        this.performEraseProgramCycle = false;
                    }
                    break;

                // Reboot→
                case ProgrammerWorker.EOperatingModeType.EOM_REBOOT:
                    // Update the UI...
                    searchButton_Click(null, null);
                    // After a reboot the device may report a new type or firmware, so the list is
                    // rebuilt by a fresh search; the status bar is left for that search to set.
                    break;

                // Program→
                case ProgrammerWorker.EOperatingModeType.EOM_PROGRAM:
                    // Update the UI...
                    this.statusBar.LabelText = dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.Idle;
                    // The list is emptied whether or not programming passed.
                    this.infoList.Clear();
                    this.treeListView.SetObjects(infoList);
                    this.statusBar.HideStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR | StatusBarExtra.EStatusDisplayItem.E_SDI_CANCEL_BUTTON);
                    if (completed.result == ProgrammerWorker.CompletedParameter.EResult.ER_PASSED)
                    {
                        ShowMessageBoxExtra(dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.AppRestartText, dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.AppRestartCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // Setting restart before Close makes FormClosing skip the confirmation and
                        // call PerformRestart, so the new copy starts with "/scan".
                        this.restart = true;
                        this.Close();
                    }
                    else
                    {
                        // On failure the form stays open with an empty list, ready for a new
                        // search.
                        ShowMessageBoxExtra(dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.RestartAppText, dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.RestartAppCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    break;

                // Sync Time→
                case ProgrammerWorker.EOperatingModeType.EOM_SET_TIME:
                    // Update the UI...
                    this.statusBar.LabelText = dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.Idle;
                    // The list is kept as it was; only the status bar and a result message change.
                    this.statusBar.HideStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR | StatusBarExtra.EStatusDisplayItem.E_SDI_CANCEL_BUTTON);
                    if (completed.result == ProgrammerWorker.CompletedParameter.EResult.ER_PASSED)
                    {
                        ShowMessageBoxExtra(dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.SyncTimeOkText, dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.SyncTimeOkCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        ShowMessageBoxExtra(dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.SyncTimeFailText, dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.SyncTimeFailCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    break;

                // Bluetooth→
                case ProgrammerWorker.EOperatingModeType.EOM_UPDATE_BLUETOOTH:
                    // Update the UI...
                    this.statusBar.LabelText = dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.Idle;
                    this.statusBar.HideStatusItems(StatusBarExtra.EStatusDisplayItem.E_SDI_PROGRESS_BAR | StatusBarExtra.EStatusDisplayItem.E_SDI_CANCEL_BUTTON);
                    if (completed.result == ProgrammerWorker.CompletedParameter.EResult.ER_PASSED)
                    {
                        ShowMessageBoxExtra(dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.BluetoothUpdateOkText, dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.BluetoothUpdateOkCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        ShowMessageBoxExtra(dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.BluetoothUpdateFailText, dBadge2_Upgrade_Utility.ResourceModel.Strings.SRGeneral.BluetoothUpdateFailCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    // A new search follows either outcome, so the list shows the device's
                    // Bluetooth mode as it now reports it.
                    searchButton_Click(null, null);
                    break;
            }
            // Runs after every mode, including the ones that just started another job, so buttons
            // reflect the worker's current IsBusy.
            UpdateToolStripGuiState();
        }

        #endregion

        #region Auxillary MessageBoxExtra

        /// <summary>
        /// Delegate matching ShowMessageBoxExtraHidden's signature so the method can pass itself to
        /// Control.Invoke.
        /// </summary>
        public delegate MessageBoxModel.DialogResultExtra ShowMessageBoxExtraHiddenDelegate(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, bool showCheckboxOption, string checkboxOptionText, bool checkboxChecked);
        /// <summary>
        /// Shows a MessageBoxExtra on the form's UI thread and returns its result. A call from
        /// another thread is marshalled with Invoke, which blocks that thread until the user
        /// answers.
        /// </summary>
        public MessageBoxModel.DialogResultExtra ShowMessageBoxExtraHidden(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, bool showCheckboxOption, string checkboxOptionText, bool checkboxChecked)
        {
            // Required to be on same thread?...
            if (this.InvokeRequired)
            {
                ShowMessageBoxExtraHiddenDelegate d = new ShowMessageBoxExtraHiddenDelegate(this.ShowMessageBoxExtraHidden);
                // Re-enters this same method on the UI thread, where InvokeRequired is false. The
                // boxed result is cast back to DialogResultExtra.
                return ((MessageBoxModel.DialogResultExtra)this.Invoke(d, new object[] { text, caption, buttons, icon, showCheckboxOption, checkboxOptionText, checkboxChecked }));
            }

            // Present special MessageBox...
            MessageBoxModel.DialogResultExtra ret;
            // The using block disposes the dialog once ShowDialog returns; the result is captured
            // first.
            using (MessageBoxModel.MessageBoxExtra mbx = new MessageBoxModel.MessageBoxExtra(text, caption, buttons, icon, showCheckboxOption, checkboxOptionText, checkboxChecked))
            {
                ret = mbx.ShowDialog();
            }
            return (ret);
        }

        /// <summary>
        /// Full overload with the checkbox option; every overload funnels into
        /// ShowMessageBoxExtraHidden so thread marshalling happens in one place.
        /// </summary>
        public MessageBoxModel.DialogResultExtra ShowMessageBoxExtra(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, bool showCheckboxOption, string checkboxOptionText, bool checkboxChecked)
        {
            return (ShowMessageBoxExtraHidden(text, caption, buttons, icon, showCheckboxOption, checkboxOptionText, checkboxChecked));
        }

        /// <summary>
        /// Overload used throughout this form: no checkbox, empty checkbox text, unchecked.
        /// </summary>
        public MessageBoxModel.DialogResultExtra ShowMessageBoxExtra(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return (ShowMessageBoxExtraHidden(text, caption, buttons, icon, false, string.Empty, false));
        }

        /// <summary>
        /// Shows an empty OK box with the Information icon and no checkbox.
        /// </summary>
        public MessageBoxModel.DialogResultExtra ShowMessageBoxExtra()
        {
            return (ShowMessageBoxExtraHidden(string.Empty, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Information, false, string.Empty, false));
        }

        #endregion
    }
}
