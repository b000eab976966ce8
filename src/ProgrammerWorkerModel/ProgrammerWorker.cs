using System.ComponentModel;
using System.IO.Ports;
using dBadge2_Upgrade_Utility.DBadge2Model;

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
            public EResult result = EResult.ER_FAILED;
        }

        public ProgrammerWorker()
        {
            this.WorkerReportsProgress = true;
            this.WorkerSupportsCancellation = true;
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            StartParameter param = (StartParameter)e.Argument;
            CompletedParameter completed = new CompletedParameter(param.OperatingMode);
            switch (param.OperatingMode)
            {
                case EOperatingModeType.EOM_SEARCH:
                    Search();
                    completed.result = CompletedParameter.EResult.ER_PASSED;
                    break;
            }
            completed.cancelled = this.CancellationPending;
            e.Result = completed;
        }

        /// <summary>
        /// Asks every serial port for INFO and reports each badge that answers.
        /// </summary>
        private void Search()
        {
            string[] portNames = SerialPort.GetPortNames();
            for (int i = 0; (i < portNames.Length) && !this.CancellationPending; i++)
            {
                using (DBadge2 badge = new DBadge2(portNames[i]))
                {
                    if (badge.Open() && badge.ReadInfo())
                    {
                        ProgressParameter progress = new ProgressParameter(EOperatingModeType.EOM_SEARCH);
                        progress.portName = portNames[i];
                        progress.firmwareVersion = badge.FirmwareVersion;
                        progress.serialNumber = badge.SerialNumber;
                        progress.batteryVoltage = badge.BatteryVoltage;
                        progress.bluetoothStatus = badge.BluetoothEnabled;
                        progress.deviceType = badge.Blank ? ProgressParameter.EDeviceType.ED_BLANK : ProgressParameter.EDeviceType.ED_PROGRAMMED;
                        this.ReportProgress((i + 1) * 100 / portNames.Length, progress);
                    }
                }
            }
        }

        protected override void OnProgressChanged(ProgressChangedEventArgs e)
        {
            MainForm.Instance.ProgrammerProgressChanged(e.ProgressPercentage, (ProgressParameter)e.UserState);
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            MainForm.Instance.ProgrammerCompleted((CompletedParameter)e.Result);
        }
    }
}
