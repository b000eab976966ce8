namespace dBadge2_Upgrade_Utility.DBadge2Model
{
    /// <summary>
    /// One badge on a serial port.
    /// </summary>
    public class DBadge2
    {
        /// <summary>
        /// Volts; a badge whose battery is under this is not erased or programmed.
        /// </summary>
        public const double BATTERY_PROGRAMMING_LOCKOUT_LIMIT = 3.5;
    }
}
