using System;
using System.Globalization;
using System.IO;
using System.IO.Ports;

namespace dBadge2_Upgrade_Utility.DBadge2Model
{
    /// <summary>
    /// One badge on a serial port: 115200 baud 8N1, one command line and one answer line, each
    /// ending in "\r\n".
    ///   INFO                  APP firmware serial batteryVolts bluetooth(0|1), from a programmed
    ///                         badge; BOOT bootloaderVersion serial, from a blank one (its
    ///                         bootloader runs)
    ///   ERASE                 OK: the application is dropped and the bootloader restarts
    ///   TIME yyyy-MM-ddTHH:mm:ss   OK: the badge's clock is set
    ///   BT 0|1                OK: Bluetooth pairing off or on
    /// Bootloader only:
    ///   PROG length           OK: an image of this many bytes follows
    ///   DATA hex              OK for each block of at most 64 bytes
    ///   END sum               OK when the length and the sum of all bytes mod 65536 match, and
    ///                         the new application runs; else ERR
    /// Anything not valid in the badge's present state answers ERR.
    /// </summary>
    public class DBadge2 : IDisposable
    {
        /// <summary>
        /// Volts; a badge whose battery is under this is not erased or programmed.
        /// </summary>
        public const double BATTERY_PROGRAMMING_LOCKOUT_LIMIT = 3.5;

        private const int BLOCK_SIZE = 64;

        private SerialPort port;

        public DBadge2(string portName)
        {
            // A short timeout, so that a port that never answers is passed over quickly.
            this.port = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One) { NewLine = "\r\n", ReadTimeout = 500, WriteTimeout = 500 };
        }

        public string FirmwareVersion { get; private set; }
        public string SerialNumber { get; private set; }
        /// <summary>
        /// NaN from a blank badge.
        /// </summary>
        public double BatteryVoltage { get; private set; }
        public bool BluetoothEnabled { get; private set; }
        public bool Blank { get; private set; }

        /// <summary>
        /// False when the port cannot be opened.
        /// </summary>
        public bool Open()
        {
            try
            {
                this.port.Open();
                this.port.DiscardInBuffer();
                return (true);
            }
            catch (Exception)
            {
                return (false);
            }
        }

        /// <summary>
        /// Sends one command; the answer, or null when none came.
        /// </summary>
        private string Command(string command)
        {
            try
            {
                this.port.WriteLine(command);
                return (this.port.ReadLine().Trim());
            }
            catch (Exception ex) when ((ex is TimeoutException) || (ex is IOException) || (ex is InvalidOperationException))
            {
                return (null);
            }
        }

        /// <summary>
        /// Asks INFO; false when the answer is not a badge's.
        /// </summary>
        public bool ReadInfo()
        {
            string answer = Command("INFO");
            string[] words = (answer == null) ? new string[0] : answer.Split(' ');
            double battery;
            if ((words.Length == 5) && (words[0] == "APP") && double.TryParse(words[3], NumberStyles.Float, CultureInfo.InvariantCulture, out battery) && ((words[4] == "0") || (words[4] == "1")))
            {
                FirmwareVersion = words[1];
                SerialNumber = words[2];
                BatteryVoltage = battery;
                BluetoothEnabled = words[4] == "1";
                Blank = false;
                return (true);
            }
            if ((words.Length == 3) && (words[0] == "BOOT"))
            {
                FirmwareVersion = words[1];
                SerialNumber = words[2];
                BatteryVoltage = double.NaN;
                BluetoothEnabled = false;
                Blank = true;
                return (true);
            }
            return (false);
        }

        private bool CommandOk(string command)
        {
            return (Command(command) == "OK");
        }

        /// <summary>
        /// Drops the application; the badge restarts in its bootloader.
        /// </summary>
        public bool Erase()
        {
            return (CommandOk("ERASE"));
        }

        public bool SetTime(DateTime time)
        {
            return (CommandOk("TIME " + time.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)));
        }

        public bool SetBluetooth(bool enabled)
        {
            return (CommandOk("BT " + (enabled ? "1" : "0")));
        }

        /// <summary>
        /// Sends an application image to the bootloader in blocks, telling the share sent after
        /// each block.
        /// </summary>
        public bool Program(byte[] image, Action<int> progress)
        {
            if (!CommandOk("PROG " + image.Length))
            {
                return (false);
            }
            int sum = 0;
            for (int offset = 0; offset < image.Length; offset += BLOCK_SIZE)
            {
                int length = Math.Min(BLOCK_SIZE, image.Length - offset);
                if (!CommandOk("DATA " + BitConverter.ToString(image, offset, length).Replace("-", "")))
                {
                    return (false);
                }
                for (int i = offset; i < offset + length; i++)
                {
                    sum = (sum + image[i]) % 65536;
                }
                progress((offset + length) * 100 / image.Length);
            }
            return (CommandOk("END " + sum));
        }

        public void Dispose()
        {
            this.port.Dispose();
        }
    }
}
