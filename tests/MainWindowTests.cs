/*
 * Drives the running program's main window through App, covering where it opens, the Open dialog
 * for the firmware file, About, and Exit with its question and its saving of settings. Each test
 * starts with no INI file, writing one first where the start position matters. App runs the
 * program on its own window thread, so every control read goes through app.Ui. Every click goes
 * through app.Click, which does not wait, because each click here opens a modal dialog that the
 * test then finds with Dialog or answers with Answer.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using dBadge2_Upgrade_Utility.AboutModel;
using dBadge2_Upgrade_Utility.IniFileModel;
using dBadge2_Upgrade_Utility.MessageBoxModel;
using dBadge2_Upgrade_Utility.ResourceModel.Strings;
using Xunit;

namespace dBadge2_Upgrade_Utility.Tests
{
    public class MainWindowTests
    {
        public MainWindowTests()
        {
            File.Delete(App.IniPath);
        }

        [Fact]
        public void StartShowsTheWindowWhereItWasLeft()
        {
            // 120, 80 is the stored position, and the assert below expects the window to open
            // exactly there.
            File.WriteAllText(App.IniPath, "[mainForm]\nwindowPosition=120, 80\n");
            using (App app = new App())
            {
                Assert.Equal("dBadge2 Upgrade Utility", app.Ui(() => app.Form.Text));
                Assert.Equal(new System.Drawing.Point(120, 80), app.Ui(() => app.Form.Location));
                Assert.True(app.Ui(() => app.ToolStrip.Visible && app.List.Visible && app.StatusBar.Visible));
                // Started without /scan, so no search runs.
                Assert.Equal("Ready", app.Ui(() => app.StatusBar.LabelText));
                // With no badge listed, Erase stays disabled.
                Assert.False(app.Ui(() => app.ToolStrip.eraseButton.Enabled));
            }
        }

        [Fact]
        public void OpenStoresTheChosenFirmwareFileAndOffersItAgain()
        {
            string firmware = Path.Combine(Path.GetTempPath(), "firmware-open.bin");
            File.WriteAllBytes(firmware, new byte[] { 1, 2, 3 });
            using (App app = new App())
            {
                app.Click(app.ToolStrip.binaryFileButton);
                Form dialog = app.Dialog<Form>(f => f.Text == SRGeneral.BinaryTitle);
                app.Ui(() => FileNameBox(dialog).Text = firmware);
                // Ui takes a function with a result, so the click returns a dummy 0.
                app.Ui(() => { dialog.Controls.OfType<Button>().Single(b => b.Text == "Open").PerformClick(); return (0); });
                // The path reaches IniFile only after the dialog has closed and its handler has
                // run, hence the retry; the read runs on the window thread through Ui.
                Assert.Equal(firmware, App.WaitFor(() => app.Ui(() => IniFile.ReadString("mainForm", "binaryPath", null))));

                app.Click(app.ToolStrip.binaryFileButton);
                dialog = app.Dialog<Form>(f => f.Text == SRGeneral.BinaryTitle);
                // The second opening offers the stored file by its name alone, without the folder.
                Assert.Equal("firmware-open.bin", app.Ui(() => FileNameBox(dialog).Text));
            }
        }

        private static ComboBox FileNameBox(Form dialog)
        {
            // Picks the editable box whose type is exactly ComboBox, not a subclass; Single throws
            // if the dialog has none or more than one.
            return (dialog.Controls.OfType<ComboBox>().Single(c => (c.DropDownStyle == ComboBoxStyle.DropDown) && (c.GetType() == typeof(ComboBox))));
        }

        [Fact]
        public void AboutShowsTheProductNameAndVersion()
        {
            using (App app = new App())
            {
                app.Click(app.ToolStrip.aboutButton);
                AboutForm about = app.Dialog<AboutForm>();
                string text = app.Ui(() => string.Join("\n", about.Controls.OfType<Label>().Select(l => l.Text)));
                // The labels are joined in control order, so adding or reordering a label changes
                // this string.
                Assert.Equal("dBadge2 Upgrade Utility\nVersion 1.0.0", text);
                app.Ui(() => { about.Controls.OfType<Button>().Single().PerformClick(); return (0); });
                // The test ends only once About has closed from its own button.
                App.WaitFor(() => about.Visible ? null : about);
            }
        }

        [Fact]
        public void ExitAsksFirstAndSavesTheWindowPosition()
        {
            using (App app = new App())
            {
                app.Click(app.ToolStrip.exitButton);
                // No keeps the program running and writes nothing: the INI file, deleted before
                // the test, still does not exist.
                Assert.Equal(SRGeneral.ClosingApplicationCaption, app.Answer(SRGeneral.ClosingApplicationText, DialogResult.No));
                Assert.True(app.Running);
                Assert.False(File.Exists(App.IniPath));

                app.Ui(() => app.Form.Location = new System.Drawing.Point(40, 30));
                app.Click(app.ToolStrip.exitButton);
                app.Answer(SRGeneral.ClosingApplicationText, DialogResult.Yes);
                Assert.True(app.Ended());
                // Yes ends the program, and the file holds the position set just before.
                Assert.Contains("windowPosition=40, 30", File.ReadAllText(App.IniPath));
            }
        }

        [Fact]
        public void ExitAsksWhetherToCloseWhenTheSettingsCannotBeWritten()
        {
            // A folder at the INI path makes saving fail on exit.
            Directory.CreateDirectory(App.IniPath);
            try
            {
                using (App app = new App())
                {
                    app.Click(app.ToolStrip.exitButton);
                    app.Answer(SRGeneral.ClosingApplicationText, DialogResult.Yes);
                    // Answering No to the write error keeps the window open; the second round
                    // answers Yes, and the program ends without its settings.
                    Assert.Equal(SRIniFile.ErrorWritingIniCaption, app.Answer(SRIniFile.ErrorWritingIniText, DialogResult.No));
                    Assert.True(app.Running);

                    app.Click(app.ToolStrip.exitButton);
                    app.Answer(SRGeneral.ClosingApplicationText, DialogResult.Yes);
                    app.Answer(SRIniFile.ErrorWritingIniText, DialogResult.Yes);
                    Assert.True(app.Ended());
                }
            }
            finally
            {
                Directory.Delete(App.IniPath);
            }
        }
    }
}
