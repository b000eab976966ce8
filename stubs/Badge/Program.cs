// Stand-in for a dBadge2 badge, the device itself: plays one badge on its standard input and
// output, following the protocol written down at the top of DBadge2Model/DBadge2.cs, and logs
// each command and each change of state on its standard error.
//   Badge.exe SERIAL FIRMWARE BATTERY BLUETOOTH(0|1) [blank]
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Badge
{
    public static class Program
    {
        private const string BootloaderVersion = "207.099.000";

        public static void Main(string[] args)
        {
            string serial = args[0];
            string firmware = args[1];
            string battery = args[2];
            bool bluetooth = args[3] == "1";
            bool blank = (args.Length > 4) && (args[4] == "blank");
            List<byte> image = null;
            int imageLength = 0;

            Console.Error.WriteLine("badge " + serial + ": " + (blank ? "the bootloader runs" : "application " + firmware + " runs"));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                Console.Error.WriteLine("< " + line);
                string[] words = line.Split(' ');
                string answer = "ERR";
                switch (words[0])
                {
                    case "INFO":
                        answer = blank ? string.Join(" ", "BOOT", BootloaderVersion, serial) : string.Join(" ", "APP", firmware, serial, battery, bluetooth ? "1" : "0");
                        break;
                    case "ERASE":
                        if (!blank)
                        {
                            blank = true;
                            Console.Error.WriteLine("erased: the bootloader runs");
                            answer = "OK";
                        }
                        break;
                    case "TIME":
                        DateTime time;
                        if (!blank && (words.Length == 2) && DateTime.TryParseExact(words[1], "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                        {
                            // The time is only checked and logged, never kept: this stub has no
                            // clock, while the badge, by the protocol written in DBadge2, sets its
                            // clock on TIME.
                            Console.Error.WriteLine("time set: " + words[1]);
                            answer = "OK";
                        }
                        break;
                    case "BT":
                        if (!blank && (words.Length == 2) && ((words[1] == "0") || (words[1] == "1")))
                        {
                            bluetooth = words[1] == "1";
                            Console.Error.WriteLine("bluetooth: " + (bluetooth ? "on" : "off"));
                            answer = "OK";
                        }
                        break;
                    case "PROG":
                        if (blank && (words.Length == 2) && int.TryParse(words[1], out imageLength) && (imageLength > 0))
                        {
                            image = new List<byte>();
                            Console.Error.WriteLine("programming: " + imageLength + " bytes");
                            answer = "OK";
                        }
                        break;
                    case "DATA":
                        if (blank && (image != null) && (words.Length == 2) && (words[1].Length % 2 == 0) && (words[1].Length <= 128) && (image.Count + words[1].Length / 2 <= imageLength))
                        {
                            try
                            {
                                for (int i = 0; i < words[1].Length; i += 2)
                                {
                                    image.Add(byte.Parse(words[1].Substring(i, 2), NumberStyles.HexNumber));
                                }
                                answer = "OK";
                            }
                            catch (FormatException)
                            {
                            }
                        }
                        break;
                    case "END":
                        int sum = 0;
                        if (blank && (image != null) && (words.Length == 2))
                        {
                            foreach (byte b in image)
                            {
                                sum = (sum + b) % 65536;
                            }
                            Console.Error.WriteLine("image: " + image.Count + " bytes, sum " + sum);
                            if ((image.Count == imageLength) && (words[1] == sum.ToString(CultureInfo.InvariantCulture)))
                            {
                                blank = false;
                                Console.Error.WriteLine("programmed: the application runs");
                                answer = "OK";
                            }
                            image = null;
                        }
                        break;
                }
                Console.Error.WriteLine("> " + answer);
                Console.Out.Write(answer + "\r\n");
                Console.Out.Flush();
            }
        }
    }
}
