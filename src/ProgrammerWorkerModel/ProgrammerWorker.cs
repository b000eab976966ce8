using System.ComponentModel;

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
            completed.cancelled = this.CancellationPending;
            e.Result = completed;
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
