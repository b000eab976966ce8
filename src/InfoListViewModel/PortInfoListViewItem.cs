/*
 * Holds one found badge's details as set by the caller and turns them into the five column texts
 * of the main list only when a column is read.
 */
using dBadge2_Upgrade_Utility.ProgrammerWorkerModel;
using dBadge2_Upgrade_Utility.ResourceModel.Strings;

namespace dBadge2_Upgrade_Utility.InfoListViewModel
{
    /// <summary>
    /// A badge found on a serial port.
    /// </summary>
    public class PortInfoListViewItem : InfoListViewItem
    {
        public string PortName { get; set; }
        public string FirmwareVersion { get; set; }
        public string SerialNumber { get; set; }
        public string BatteryVoltage { get; set; }
        public bool BluetoothMode { get; set; }
        /// <summary>
        /// DeviceType appears in no column; it carries whether the badge answered as blank or as
        /// programmed.
        /// </summary>
        public ProgrammerWorker.ProgressParameter.EDeviceType DeviceType { get; set; }

        public override string Column1 { get { return (PortName); } }
        public override string Column2 { get { return (SRGeneral.Dbadge2SerialNumber + " " + SerialNumber); } }
        public override string Column3 { get { return (FirmwareVersion); } }
        /// <summary>
        /// BatteryVoltage is already text, and a null value still gives " V".
        /// </summary>
        public override string Column4 { get { return (BatteryVoltage + " V"); } }
        public override string Column5 { get { return (SRGeneral.Bluetooth + " " + (BluetoothMode ? SRGeneral.Enabled : SRGeneral.Disabled)); } }
    }
}
