/*
 * Checks the static IniFile store against the INI file beside the program's assembly, covering
 * reading, dirty tracking and writing. The constructor deletes that file and calls App.Reset, so
 * each test starts with no file and with IniFile holding no sections and not dirty. These tests
 * share one path and IniFile's static state, so they rely on the assembly-wide setting that runs
 * tests one at a time.
 */
using System.IO;
using dBadge2_Upgrade_Utility.IniFileModel;
using Xunit;

namespace dBadge2_Upgrade_Utility.Tests
{
    public class IniFileTests
    {
        public IniFileTests()
        {
            File.Delete(App.IniPath);
            // Without the reset, sections cached by an earlier test would stay, and the file
            // written below would never be read.
            App.Reset();
        }

        [Fact]
        public void ReadsSectionsAndKeysWhateverTheirCaseAndSpacing()
        {
            // The line before any section, the line without '=' and the spaces around section
            // names, keys and values are what the asserts below expect to be passed over or
            // trimmed.
            File.WriteAllText(App.IniPath, "top=ignored\n [mainForm] \n BinaryPath = /tmp/a.bin \nno pair here\n[other]\nbinaryPath=/tmp/b.bin\n");
            Assert.Equal("/tmp/a.bin", IniFile.ReadString("MAINFORM", "binarypath", "default"));
            Assert.Equal("/tmp/b.bin", IniFile.ReadString("other", "binaryPath", "default"));
            // top comes before any section, so it belongs to none and is not found under mainForm.
            Assert.Equal("default", IniFile.ReadString("mainForm", "top", "default"));
            Assert.Equal("default", IniFile.ReadString("missing", "binaryPath", "default"));
        }

        [Fact]
        public void OnlyAChangedValueMakesItDirtyAndWriteClearsIt()
        {
            File.WriteAllText(App.IniPath, "[mainForm]\nwindowPosition=1, 2\n");
            // Writing the value the file already holds leaves IsDirty false.
            IniFile.WriteString("mainForm", "windowPosition", "1, 2");
            Assert.False(IniFile.IsDirty);
            // Nothing reaches the file before Write.
            IniFile.WriteString("mainForm", "windowPosition", "3, 4");
            IniFile.WriteString("new", "key", "value");
            Assert.True(IniFile.IsDirty);
            Assert.DoesNotContain("3, 4", File.ReadAllText(App.IniPath));

            Assert.True(IniFile.Write());
            Assert.False(IniFile.IsDirty);
            // Reset drops the cached sections, so the reads below come from what Write put in the
            // file.
            App.Reset();
            Assert.Equal("3, 4", IniFile.ReadString("mainForm", "windowPosition", null));
            Assert.Equal("value", IniFile.ReadString("new", "key", null));
        }

        [Fact]
        public void AFailedWriteSaysSoAndStaysDirty()
        {
            // A folder at the INI path makes the write fail; the finally removes it so that later
            // tests can create the file.
            Directory.CreateDirectory(App.IniPath);
            try
            {
                IniFile.WriteString("mainForm", "windowPosition", "3, 4");
                Assert.False(IniFile.Write());
                Assert.True(IniFile.IsDirty);
            }
            finally
            {
                Directory.Delete(App.IniPath);
            }
        }
    }
}
