using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using dBadge2_Upgrade_Utility.BluetoothModel;
using dBadge2_Upgrade_Utility.InfoListViewModel;
using dBadge2_Upgrade_Utility.ProgrammerWorkerModel;
using dBadge2_Upgrade_Utility.ResourceModel.Strings;
using Xunit;

namespace dBadge2_Upgrade_Utility.Tests
{
    public class OperationTests : IDisposable
    {
        private static readonly string Firmware = Path.Combine(Path.GetTempPath(), "firmware-program.bin");

        /// <summary>
        /// 200 bytes, so four blocks, whose sum is 19900.
        /// </summary>
        public OperationTests()
        {
            // The bytes are 0 to 199, one each, so the sum is 199·200/2 = 19900, the figure the
            // badge reports after programming.
            File.WriteAllBytes(Firmware, Enumerable.Range(0, 200).Select(i => (byte)i).ToArray());
            // binaryPath is the key under which the Open test saw the chosen file stored, so the
            // program starts with this firmware chosen.
            File.WriteAllText(App.IniPath, "[mainForm]\nbinaryPath=" + Firmware + "\n");
        }

        /// <summary>
        /// Ends the copy that a restart started.
        /// </summary>
        public void Dispose()
        {
            // Each numeric folder under /proc is a process, and its cmdline file holds its
            // arguments separated by NUL characters, which Contains still searches.
            foreach (string folder in Directory.GetDirectories("/proc").Where(f => Regex.IsMatch(Path.GetFileName(f), "^[0-9]+$")))
            {
                // A process can end after the listing; reading its cmdline then throws
                // IOException, which the catch passes over.
                try
                {
                    string commandLine = File.ReadAllText(Path.Combine(folder, "cmdline"));
                    // The copy that the restart started carries /scan, while the copy App runs is
                    // invoked inside this test process rather than as its own process.
                    if (commandLine.Contains("dBadge2_Upgrade_Utility.exe") && commandLine.Contains("/scan"))
                    {
                        Process.GetProcessById(int.Parse(Path.GetFileName(folder))).Kill();
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static PortInfoListViewItem SearchOne(App app)
        {
            // Single fails the test unless the search lists exactly one badge.
            return (SearchTests.Search(app).Single());
        }

        /// <summary>
        /// The restarted copy searches at once, and finds the badge programmed.
        /// </summary>
        private static void AssertProgrammedAndRestarted(App app, Badge badge)
        {
            // Answering the restart message lets this copy end; Ended then waits up to 30 seconds
            // for it.
            Assert.Equal(SRGeneral.AppRestartCaption, app.Answer(SRGeneral.AppRestartText, DialogResult.OK));
            Assert.True(app.Ended());
            // The log must show these lines in this order: the badge running its application, then
            // an INFO request answered with APP.
            string log = badge.WaitForLog("programmed: the application runs\n> OK\n< INFO\n> APP ");
            // 200 bytes and a sum of 19900 match the file the constructor wrote, so the whole
            // image arrived.
            Assert.Contains("image: 200 bytes, sum 19900", log);
        }

        [Fact]
        public void EraseLeavesTheBadgeBlank()
        {
            // The arguments are serial, firmware version, battery voltage and Bluetooth, in the
            // order Badge's constructor lists; without a final blank the badge is listed as
            // programmed.
            using (Badge badge = new Badge("/dev/ttyACM0", "A1001 2.10 3.9 1"))
            using (App app = new App())
            {
                SearchOne(app);
                app.Click(app.ToolStrip.eraseButton);
                // Rows waits until the program is idle again, and the retry waits until the listed
                // badge shows as blank.
                Assert.True(App.WaitFor(() => SearchTests.Rows(app).SingleOrDefault(r => r.DeviceType == ProgrammerWorker.ProgressParameter.EDeviceType.ED_BLANK)) != null);
                badge.WaitForLog("< ERASE\nerased: the bootloader runs\n> OK");
            }
        }

        [Fact]
        public void ProgramSendsTheFirmwareAndRestarts()
        {
            // With blank the badge starts erased; on a programmed badge Program stays disabled, as
            // SearchTests checks.
            using (Badge badge = new Badge("/dev/ttyACM0", "A1001 2.10 3.9 1 blank"))
            using (App app = new App())
            {
                SearchOne(app);
                app.Click(app.ToolStrip.programButton);
                AssertProgrammedAndRestarted(app, badge);
                // Each of the four blocks went as one DATA command.
                Assert.Equal(4, Regex.Matches(badge.Log, "< DATA ").Count);
            }
        }

        [Fact]
        public void EraseProgramErasesThenPrograms()
        {
            using (Badge badge = new Badge("/dev/ttyACM0", "A1001 2.10 3.9 1"))
            using (App app = new App())
            {
                SearchOne(app);
                app.Click(app.ToolStrip.eraseProgramButton);
                AssertProgrammedAndRestarted(app, badge);
                // Programming alone would not log this line, so its presence shows the erase ran
                // first.
                Assert.Contains("erased: the bootloader runs", badge.Log);
            }
        }

        [Fact]
        public void EraseProgramProgramsTheErasedBadgeAlone()
        {
            using (Badge first = new Badge("/dev/ttyACM0", "A1001 2.10 3.9 1"))
            using (Badge second = new Badge("/dev/ttyACM1", "A1002 2.10 3.9 1"))
            using (App app = new App())
            {
                // The second listed badge, so that the search after the erase lists the other first.
                SearchTests.Search(app);
                // Row 1 is selected through the list's SelectedItem setter, and the port is read
                // from that row, since the search's listing order is not fixed.
                string port = app.Ui(() => ((PortInfoListViewItem)(app.List.SelectedItem = (BrightIdeasSoftware.OLVListItem)app.List.Items[1]).RowObject).PortName);
                app.Click(app.ToolStrip.eraseProgramButton);
                AssertProgrammedAndRestarted(app, port == "/dev/ttyACM0" ? first : second);
                // The badge that was not chosen must not have been erased.
                Assert.DoesNotContain("ERASE", (port == "/dev/ttyACM0" ? second : first).Log);
            }
        }

        [Fact]
        public void ProgramWithoutAFirmwareFileSaysSoAndFails()
        {
            // binaryPath now names a file that does not exist.
            File.WriteAllText(App.IniPath, "[mainForm]\nbinaryPath=" + Firmware + ".missing\n");
            using (Badge badge = new Badge("/dev/ttyACM0", "A1001 2.10 3.9 1 blank"))
            using (App app = new App())
            {
                SearchOne(app);
                app.Click(app.ToolStrip.programButton);
                // Answer waits for each message in turn: first the blank-device text, then the
                // restart request.
                app.Answer(SRGeneral.BlankDevice, DialogResult.OK);
                Assert.Equal(SRGeneral.RestartAppCaption, app.Answer(SRGeneral.RestartAppText, DialogResult.OK));
                // No programming command reached the badge.
                Assert.DoesNotContain("PROG", badge.Log);
            }
        }

        [Fact]
        public void SyncTimeSendsThisPcsTime()
        {
            using (Badge badge = new Badge("/dev/ttyACM0", "A1001 2.10 3.9 1"))
            using (App app = new App())
            {
                SearchOne(app);
                app.Click(app.ToolStrip.syncTimeButton);
                Assert.Equal(SRGeneral.SyncTimeOkCaption, app.Answer(SRGeneral.SyncTimeOkText, DialogResult.OK));
                // The badge logs the time it was set to as yyyy-MM-ddTHH:mm:ss; that time must lie
                // between 0 and 30 seconds before now.
                DateTime sent = DateTime.ParseExact(Regex.Match(badge.WaitForLog("time set: "), "time set: (.*)\n").Groups[1].Value, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                Assert.InRange((DateTime.Now - sent).TotalSeconds, 0, 30);
            }
        }

        [Fact]
        public void ABadgeThatAnswersErrFailsTheOperation()
        {
            // app is created inside the first using so that the first badge is there for its
            // search, but it must outlive that badge, hence the Dispose in finally.
            App app = null;
            try
            {
                using (new Badge("/dev/ttyACM0", "A1001 2.10 3.9 1"))
                {
                    app = new App();
                    SearchOne(app);
                }
                // Another badge, blank, now answers on the listed one's port.
                using (Badge badge = new Badge("/dev/ttyACM0", "A1001 2.10 3.9 1 blank"))
                {
                    app.Click(app.ToolStrip.syncTimeButton);
                    Assert.Equal(SRGeneral.SyncTimeFailCaption, app.Answer(SRGeneral.SyncTimeFailText, DialogResult.OK));
                    // The blank badge received TIME and answered ERR, which the program reports as
                    // a failed sync.
                    Assert.Contains("< TIME ", badge.WaitForLog("> ERR"));
                }
            }
            finally
            {
                app.Dispose();
            }
        }

        [Fact]
        public void BluetoothSwitchesThePairing()
        {
            using (Badge badge = new Badge("/dev/ttyACM0", "A1001 2.10 3.9 1"))
            using (App app = new App())
            {
                SearchOne(app);
                app.Click(app.ToolStrip.bluetoothButton);
                BluetoothForm form = app.Dialog<BluetoothForm>();
                // The form's only label states the current setting, and the badge was started with
                // Bluetooth on.
                Assert.Contains(SRGeneral.BluetoothIsCurrently + " " + SRGeneral.Enabled, app.Ui(() => form.Controls.OfType<Label>().Single().Text));
                Button disable = app.Ui(() => form.Controls.OfType<Button>().Single(b => b.Text == SRGeneral.Disable));
                // BeginInvoke is used because the click leads to a modal message box.
                app.Form.BeginInvoke((Action)disable.PerformClick);
                Assert.Equal(SRGeneral.BluetoothUpdateOkCaption, app.Answer(SRGeneral.BluetoothUpdateOkText, DialogResult.OK));
                // The retry waits for the listed row to show Bluetooth off.
                Assert.Equal("Bluetooth Disabled", App.WaitFor(() => SearchTests.Rows(app).SingleOrDefault(r => !r.BluetoothMode)).Column5);
                // The badge itself logs the switch.
                badge.WaitForLog("bluetooth: off");
            }
        }
    }
}
