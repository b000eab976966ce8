/*
 * Checks the search for badges on /dev/ttyACM ports: what it lists for each badge, which buttons
 * it then enables, its warnings, cancelling, ports that are not badges, and a start with /scan.
 * Search and Rows are also used by OperationTests. Rows waits until the status bar reads Idle with
 * Search enabled again, then reads every row object from the virtual list in list order.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using BrightIdeasSoftware;
using dBadge2_Upgrade_Utility.InfoListViewModel;
using dBadge2_Upgrade_Utility.ProgrammerWorkerModel;
using dBadge2_Upgrade_Utility.ResourceModel.Strings;
using Xunit;

namespace dBadge2_Upgrade_Utility.Tests
{
    public class SearchTests
    {
        /// <summary>
        /// Clicks Search and waits for its end; the list's rows.
        /// </summary>
        public static PortInfoListViewItem[] Search(App app)
        {
            app.Click(app.ToolStrip.searchButton);
            return (Rows(app));
        }

        public static PortInfoListViewItem[] Rows(App app)
        {
            // Both conditions are read in one call on the window thread, so they are seen at the
            // same moment; the retry goes on until both hold.
            App.WaitFor(() => app.Ui(() => app.StatusBar.LabelText == SRGeneral.Idle && app.ToolStrip.searchButton.Enabled) ? app : null);
            // VirtualListSize is the row count; each item is made on demand, and its RowObject is
            // the PortInfoListViewItem that the program listed.
            return (app.Ui(() => Enumerable.Range(0, app.List.VirtualListSize).Select(i => (PortInfoListViewItem)((OLVListItem)app.List.Items[i]).RowObject).ToArray()));
        }

        [Fact]
        public void SearchListsEveryBadgeAndSelectsTheFirst()
        {
            using (new Badge("/dev/ttyACM0", "A1001 2.10 3.9 1"))
            using (new Badge("/dev/ttyACM1", "A1002 2.11 4.0 0"))
            using (App app = new App())
            {
                // Sorting by port name keeps the asserts independent of list order.
                PortInfoListViewItem[] rows = Search(app).OrderBy(r => r.PortName).ToArray();
                Assert.Equal(new[] { "/dev/ttyACM0", "/dev/ttyACM1" }, rows.Select(r => r.PortName));
                // Per these asserts, 3.9 shows as '3.9 V' and 4.0 as '4 V', without trailing
                // zeros, while 1 and 0 give Bluetooth Enabled and Disabled.
                Assert.Equal(new[] { "Serial No.: A1001", "2.10", "3.9 V", "Bluetooth Enabled" }, new[] { rows[0].Column2, rows[0].Column3, rows[0].Column4, rows[0].Column5 });
                Assert.Equal(new[] { "Serial No.: A1002", "2.11", "4 V", "Bluetooth Disabled" }, new[] { rows[1].Column2, rows[1].Column3, rows[1].Column4, rows[1].Column5 });
                Assert.All(rows, r => Assert.Equal(ProgrammerWorker.ProgressParameter.EDeviceType.ED_PROGRAMMED, r.DeviceType));

                // The first row is selected; for a programmed badge, Erase, Sync Time and
                // Bluetooth are enabled while Program stays disabled.
                Assert.Equal(0, app.Ui(() => app.List.SelectedIndices[0]));
                Assert.True(app.Ui(() => app.ToolStrip.eraseButton.Enabled && app.ToolStrip.syncTimeButton.Enabled && app.ToolStrip.bluetoothButton.Enabled));
                Assert.False(app.Ui(() => app.ToolStrip.programButton.Enabled));
            }
        }

        [Fact]
        public void ALowBatteryWarnsAndKeepsEraseOff()
        {
            // 3.2 V is expected to count as low, while 3.9 V in the other tests does not.
            using (new Badge("/dev/ttyACM0", "A1001 2.10 3.2 1"))
            using (App app = new App())
            {
                app.Click(app.ToolStrip.searchButton);
                Assert.Equal(SRGeneral.BatteryLowCaption, app.Answer(SRGeneral.BatteryLowText, DialogResult.OK));
                Assert.Equal("3.2", Rows(app).Single().BatteryVoltage);
                // A low battery leaves both buttons that erase disabled, while Sync Time stays
                // enabled.
                Assert.False(app.Ui(() => app.ToolStrip.eraseButton.Enabled || app.ToolStrip.eraseProgramButton.Enabled));
                Assert.True(app.Ui(() => app.ToolStrip.syncTimeButton.Enabled));
            }
        }

        [Fact]
        public void NoBadgeSaysSo()
        {
            using (App app = new App())
            {
                app.Click(app.ToolStrip.searchButton);
                // With no badge port, the search ends with this message and the list stays empty.
                Assert.Equal(SRGeneral.NoDevicesCaption, app.Answer(SRGeneral.NoDevicesText, DialogResult.OK));
                Assert.Empty(Rows(app));
            }
        }

        [Fact]
        public void CancelStopsTheSearch()
        {
            // Ports that never answer keep the search going long enough.
            using (Badge.Running("/dev/ttyACM0", "sleep 600"))
            using (Badge.Running("/dev/ttyACM1", "sleep 600"))
            using (Badge.Running("/dev/ttyACM2", "sleep 600"))
            using (App app = new App())
            {
                app.Click(app.ToolStrip.searchButton);
                // The cancel button sits in the status bar and is expected to be visible during
                // the search and hidden after the cancel message; Single throws if two are
                // visible.
                Button cancel = App.WaitFor(() => app.Ui(() => app.StatusBar.Controls.OfType<Button>().SingleOrDefault(b => b.Visible)));
                app.Form.BeginInvoke((Action)cancel.PerformClick);
                Assert.Equal(SRGeneral.SearchCancelledCaption, app.Answer(SRGeneral.SearchCancelledText, DialogResult.OK));
                Assert.False(app.Ui(() => cancel.Visible));
            }
        }

        [Fact]
        public void PortsThatAreNoBadgesArePassedOver()
        {
            // A port that never answers and one that echoes everything back are both left out, so
            // only the blank badge is listed.
            using (Badge.Running("/dev/ttyACM0", "sleep 600"))
            using (Badge.Running("/dev/ttyACM1", "cat"))
            using (new Badge("/dev/ttyACM2", "B2001 2.10 3.9 0 blank"))
            using (App app = new App())
            {
                PortInfoListViewItem blank = Search(app).Single();
                Assert.Equal("/dev/ttyACM2", blank.PortName);
                Assert.Equal(ProgrammerWorker.ProgressParameter.EDeviceType.ED_BLANK, blank.DeviceType);
                // For a blank badge, the asserted firmware and battery texts differ from the 2.10
                // and 3.9 passed to badge.sh.
                Assert.Equal("207.099.000", blank.FirmwareVersion);
                Assert.Equal("-.---", blank.BatteryVoltage);
            }
        }

        [Fact]
        public void StartedWithScanItSearchesAtOnce()
        {
            using (Badge badge = new Badge("/dev/ttyACM0", "A1001 2.10 3.9 1"))
            using (Process program = Process.Start("mono", typeof(MainForm).Assembly.Location + " /scan"))
            {
                try
                {
                    // The test passes once the badge has received an INFO request, that is, once a
                    // search has reached it.
                    badge.WaitForLog("< INFO");
                }
                finally
                {
                    program.Kill();
                }
            }
        }
    }
}
