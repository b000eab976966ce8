/*
 * Builds the main toolbar as ten image-over-text buttons, added in a fixed order. Each button is
 * built from localized footer, header and body strings and a bitmap named by file under the
 * resource image folder. Each button is a public field, so Click handlers can be attached to it
 * and Responsive set on it from outside.
 */
using System.Windows.Forms;
using dBadge2_Upgrade_Utility.ResourceModel;
using dBadge2_Upgrade_Utility.ResourceModel.Strings;

namespace dBadge2_Upgrade_Utility.ToolStripExtraModel
{
    /// <summary>
    /// The main window's toolbar: one button for each job, each labelled with its Footer text and
    /// with its Header and Text as tooltip.
    /// </summary>
    public class ToolStripExtra : ToolStrip
    {
        /// <summary>
        /// A toolbar button whose reaction to clicks can be turned off; it is greyed while off.
        /// </summary>
        public class ToolStripButtonExtra : ToolStripButton
        {
            /// <summary>
            /// The footer becomes the caption under the image, and the header and text become two
            /// tooltip lines split by a newline.
            /// </summary>
            public ToolStripButtonExtra(string footer, string header, string text, string imageName)
            {
                this.Text = footer;
                this.ToolTipText = header + "\n" + text;
                // imageName is appended to Resources.ImageFolder as given; e.g. "search.png" is
                // looked up as ImageFolder followed by search.png.
                this.Image = Resources.GetBitmap(Resources.ImageFolder + imageName);
                this.TextImageRelation = TextImageRelation.ImageAboveText;
            }

            /// <summary>
            /// Responsive is Enabled under another name: while false, the button raises no Click
            /// and is drawn greyed.
            /// </summary>
            public bool Responsive
            {
                get { return (this.Enabled); }
                set { this.Enabled = value; }
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so every button already exists when
        /// AddRange adds it.
        /// </summary>
        public ToolStripButtonExtra searchButton = new ToolStripButtonExtra(SRToolTip.SearchButtonFooter, SRToolTip.SearchButtonHeader, SRToolTip.SearchButtonText, "search.png");
        public ToolStripButtonExtra eraseButton = new ToolStripButtonExtra(SRToolTip.EraseButtonFooter, SRToolTip.EraseButtonHeader, SRToolTip.EraseButtonText, "erase.png");
        public ToolStripButtonExtra programButton = new ToolStripButtonExtra(SRToolTip.ProgramButtonFooter, SRToolTip.ProgramButtonHeader, SRToolTip.ProgramButtonText, "program.png");
        public ToolStripButtonExtra eraseProgramButton = new ToolStripButtonExtra(SRToolTip.EraseProgramButtonFooter, SRToolTip.EraseProgramButtonHeader, SRToolTip.EraseProgramButtonText, "eraseProgram.png");
        public ToolStripButtonExtra syncTimeButton = new ToolStripButtonExtra(SRToolTip.SetClockButtonFooter, SRToolTip.SetClockButtonHeader, SRToolTip.SetClockButtonText, "syncTime.png");
        public ToolStripButtonExtra binaryFileButton = new ToolStripButtonExtra(SRToolTip.BinaryFileButtonFooter, SRToolTip.BinaryFileButtonHeader, SRToolTip.BinaryFileButtonText, "binaryFile.png");
        public ToolStripButtonExtra binaryDownloadButton = new ToolStripButtonExtra(SRToolTip.BinaryDownloadButtonFooter, SRToolTip.BinaryDownloadButtonHeader, SRToolTip.BinaryDownloadButtonText, "binaryDownload.png");
        public ToolStripButtonExtra bluetoothButton = new ToolStripButtonExtra(SRToolTip.BluetoothButtonFooter, SRToolTip.BluetoothButtonHeader, SRToolTip.BluetoothButtonText, "bluetooth.png");
        public ToolStripButtonExtra aboutButton = new ToolStripButtonExtra(SRToolTip.AboutButtonFooter, SRToolTip.AboutButtonHeader, SRToolTip.AboutButtonText, "about.png");
        public ToolStripButtonExtra exitButton = new ToolStripButtonExtra(SRToolTip.ExitButtonFooter, SRToolTip.ExitButtonHeader, SRToolTip.ExitButtonText, "exit.png");

        public ToolStripExtra()
        {
            // With the grip hidden, the toolbar offers no handle for dragging it.
            this.GripStyle = ToolStripGripStyle.Hidden;
            // The order of this array is the left-to-right order of the buttons on the toolbar.
            this.Items.AddRange(new ToolStripItem[] { searchButton, eraseButton, programButton, eraseProgramButton, syncTimeButton, binaryFileButton, binaryDownloadButton, bluetoothButton, aboutButton, exitButton });
        }
    }
}
