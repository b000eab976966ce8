/*
 * Runs one badge job for each RunWorkerAsync call. The start parameter picks the job: searching
 * every serial port, or erasing, programming, setting the clock or setting Bluetooth on one port.
 * Search results and programming percentages are sent through ReportProgress as ProgressParameter
 * objects. The outcome is sent as a CompletedParameter, and both go on to MainForm.Instance. Each
 * job opens its own DBadge2 and disposes it, so no port stays open between jobs. Cancellation
 * stops only a search, between ports; every job records whether it was asked.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using dBadge2_Upgrade_Utility.DBadge2Model;
using dBadge2_Upgrade_Utility.IniFileModel;
using dBadge2_Upgrade_Utility.ResourceModel.Strings;

namespace dBadge2_Upgrade_Utility.ProgrammerWorkerModel
{
    /// <summary>
    /// Runs the badge jobs off the window's thread, and hands their progress and their end to
    /// MainForm.Instance on the window's thread.
    /// </summary>
    public class ProgrammerWorker : BackgroundWorker
    {
        public enum EOperatingModeType
        {
            EOM_SEARCH,
            EOM_REBOOT,
            EOM_PROGRAM,
            EOM_SET_TIME,
            EOM_UPDATE_BLUETOOTH,
        }

        /// <summary>
        /// PortName is read by every job except search, and BluetoothMode only by
        /// EOM_UPDATE_BLUETOOTH.
        /// </summary>
        public class StartParameter
        {
            public StartParameter(EOperatingModeType operatingMode)
            {
                OperatingMode = operatingMode;
            }

            public EOperatingModeType OperatingMode { get; private set; }
            public string PortName { get; set; }
            public ProgressParameter.EDeviceType DeviceType { get; set; }
            public bool BluetoothMode { get; set; }
        }

        /// <summary>
        /// For a search, one of these is sent for each badge found, with its details. For
        /// programming only OperatingMode is set, and the percentage travels in the event itself.
        /// </summary>
        public class ProgressParameter
        {
            public enum EDeviceType
            {
                ED_BLANK,
                ED_PROGRAMMED,
            }

            public ProgressParameter(EOperatingModeType operatingMode)
            {
                OperatingMode = operatingMode;
            }

            public EOperatingModeType OperatingMode { get; private set; }
            public string portName;
            public string firmwareVersion;
            public string serialNumber;
            /// <summary>
            /// NaN is also what a blank badge reports, so a value that is never set reads as no
            /// voltage.
            /// </summary>
            public double batteryVoltage = double.NaN;
            public bool bluetoothStatus;
            public EDeviceType deviceType;
        }

        public class CompletedParameter
        {
            public enum EResult
            {
                ER_PASSED,
                ER_FAILED,
            }

            public CompletedParameter(EOperatingModeType operatingMode)
            {
                OperatingMode = operatingMode;
            }

            public EOperatingModeType OperatingMode { get; private set; }
            public bool cancelled;
            /// <summary>
            /// A job starts as failed and counts as passed only when OnDoWork sets it so.
            /// </summary>
            public EResult result = EResult.ER_FAILED;
        }

        public ProgrammerWorker()
        {
            // Both must be true, or ReportProgress and CancelAsync throw
            // InvalidOperationException.
            this.WorkerReportsProgress = true;
            this.WorkerSupportsCancellation = true;
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            StartParameter param = (StartParameter)e.Argument;
            CompletedParameter completed = new CompletedParameter(param.OperatingMode);
            bool passed = false;
            switch (param.OperatingMode)
            {
                case EOperatingModeType.EOM_SEARCH:
                    // A search counts as passed even when no badge answers; the badges found
                    // arrive only through progress reports.
                    Search();
                    passed = true;
                    break;
                case EOperatingModeType.EOM_REBOOT:
                    // Only the erase is done here; the badge then restarts in its bootloader and
                    // reads as blank on the next search.
                    passed = OnBadge(param, badge => badge.Erase());
                    break;
                case EOperatingModeType.EOM_PROGRAM:
                    // The file is read before any port is opened, so a missing or empty file fails
                    // the job without touching the badge.
                    byte[] image = ReadFirmware();
                    // Each block sends its percentage; e.g. a 200-byte image in 64-byte blocks
                    // reports 32, 64, 96 and 100, and image being null skips OnBadge entirely.
                    passed = (image != null) && OnBadge(param, badge => badge.Program(image, percentage => this.ReportProgress(percentage, new ProgressParameter(EOperatingModeType.EOM_PROGRAM))));
                    break;
                case EOperatingModeType.EOM_SET_TIME:
                    // DateTime.Now is the PC's local time at the moment the job runs, not when it
                    // was queued.
                    passed = OnBadge(param, badge => badge.SetTime(DateTime.Now));
                    break;
                case EOperatingModeType.EOM_UPDATE_BLUETOOTH:
                    // BluetoothMode is the state to set, not a request to flip the current one.
                    passed = OnBadge(param, badge => badge.SetBluetooth(param.BluetoothMode));
                    break;
            }
            completed.result = passed ? CompletedParameter.EResult.ER_PASSED : CompletedParameter.EResult.ER_FAILED;
            // cancelled only records whether a cancel was asked by the end; result is set
            // independently, so a job can be both passed and cancelled.
            completed.cancelled = this.CancellationPending;
            e.Result = completed;
        }

        /// <summary>
        /// Opens the start parameter's port and carries out one operation on its badge.
        /// </summary>
        private static bool OnBadge(StartParameter param, Func<DBadge2, bool> operation)
        {
            // Disposing the badge closes its port even when the operation throws, so the next job
            // can open it again.
            using (DBadge2 badge = new DBadge2(param.PortName))
            {
                // When the port cannot be opened, the operation is not called and the job fails.
                return (badge.Open() && operation(badge));
            }
        }

        /// <summary>
        /// The firmware file chosen with Open; null, after telling the user, when it is missing,
        /// not a file or empty.
        /// </summary>
        private static byte[] ReadFirmware()
        {
            string path = IniFile.ReadString("mainForm", "binaryPath", MainForm.DefaultBinaryPath);
            // A missing file is treated like an empty one, so both get the same message and a null
            // result.
            byte[] image = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
            if (image.Length == 0)
            {
                MainForm.Instance.ShowMessageBoxExtra(SRGeneral.BlankDevice, SRGeneral.BinaryTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return (null);
            }
            return (image);
        }

        /// <summary>
        /// Asks every serial port for INFO and reports each badge that answers.
        /// </summary>
        private void Search()
        {
            string[] portNames = SerialPort.GetPortNames();
            // Cancellation is checked before each port, so the port being asked finishes first,
            // which can take up to its 500 ms timeouts.
            for (int i = 0; (i < portNames.Length) && !this.CancellationPending; i++)
            {
                using (DBadge2 badge = new DBadge2(portNames[i]))
                {
                    // Ports that cannot be opened, stay silent, or answer with anything other than
                    // a badge's INFO are passed over without a report.
                    if (badge.Open() && badge.ReadInfo())
                    {
                        ProgressParameter progress = new ProgressParameter(EOperatingModeType.EOM_SEARCH);
                        progress.portName = portNames[i];
                        progress.firmwareVersion = badge.FirmwareVersion;
                        progress.serialNumber = badge.SerialNumber;
                        progress.batteryVoltage = badge.BatteryVoltage;
                        progress.bluetoothStatus = badge.BluetoothEnabled;
                        progress.deviceType = badge.Blank ? ProgressParameter.EDeviceType.ED_BLANK : ProgressParameter.EDeviceType.ED_PROGRAMMED;
                        // The percentage counts ports asked so far but is only sent when a badge
                        // answers; e.g. a badge on the second of four ports reports 50.
                        this.ReportProgress((i + 1) * 100 / portNames.Length, progress);
                    }
                }
            }
        }

        protected override void OnProgressChanged(ProgressChangedEventArgs e)
        {
            // Every ReportProgress call in this class passes a ProgressParameter as user state, so
            // the cast holds for them.
            MainForm.Instance.ProgrammerProgressChanged(e.ProgressPercentage, (ProgressParameter)e.UserState);
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            // e.Result is the CompletedParameter stored at the end of OnDoWork.
            MainForm.Instance.ProgrammerCompleted((CompletedParameter)e.Result);
        }
    }
}
