using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace dBadge2_Upgrade_Utility.Tests
{
    /// <summary>
    /// A stand-in badge on a serial port name, started with stubs/badge.sh; or, with socat alone,
    /// a port that runs some other command.
    /// </summary>
    public sealed class Badge : IDisposable
    {
        public static readonly string Stubs = FindStubs();
        private readonly Process process;
        private readonly StringBuilder log = new StringBuilder();
        private readonly string port;

        private Badge(string port, string fileName, string arguments)
        {
            this.port = port;
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardError = true };
            process = Process.Start(info);
            process.ErrorDataReceived += (sender, e) => { lock (log) { log.AppendLine(e.Data); } };
            process.BeginErrorReadLine();
            App.WaitFor(() => File.Exists(port) ? port : null);
        }

        /// <summary>
        /// SERIAL FIRMWARE BATTERY BLUETOOTH [blank], as stubs/badge.sh takes them.
        /// </summary>
        public Badge(string port, string arguments) : this(port, "bash", Path.Combine(Stubs, "badge.sh") + " " + port + " " + arguments)
        {
            // Ready once it has told its state.
            WaitForLog("badge ");
        }

        public static Badge Running(string port, string command)
        {
            return (new Badge(port, "socat", "PTY,link=" + port + ",raw,echo=0,ignoreeof \"EXEC:" + command + "\""));
        }

        public string Log
        {
            get { lock (log) { return (log.ToString()); } }
        }

        public string WaitForLog(string text)
        {
            return (App.WaitFor(() => Log.Contains(text) ? Log : null));
        }

        private static string FindStubs()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "stubs", "badge.sh")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            }
            return (Path.Combine(folder, "stubs"));
        }

        /// <summary>
        /// socat passes SIGTERM on and removes the port's link.
        /// </summary>
        public void Dispose()
        {
            Process.Start("kill", process.Id.ToString()).WaitForExit();
            process.WaitForExit();
            App.WaitFor(() => File.Exists(port) ? null : port);
        }
    }
}
