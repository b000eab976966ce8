/*
 * Builds a fixed-size About dialog showing the product name and version taken from Application,
 * with one OK button that closes it with DialogResult.OK and that Enter also presses.
 */
using System.Drawing;
using System.Windows.Forms;

namespace dBadge2_Upgrade_Utility.AboutModel
{
    /// <summary>
    /// The About box: the product's name and version.
    /// </summary>
    public class AboutForm : Form
    {
        public AboutForm()
        {
            this.Text = "About " + Application.ProductName;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            // CenterParent only places the dialog over its owner when it is shown modally with
            // ShowDialog.
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(300, 100);

            // The label is 40 pixels high, enough for the two lines split by the newline.
            Label label = new Label { Location = new Point(12, 12), Size = new Size(276, 40), Text = Application.ProductName + "\nVersion " + Application.ProductVersion };
            Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(213, 65), Size = new Size(75, 23) };
            this.Controls.Add(label);
            this.Controls.Add(okButton);
            this.AcceptButton = okButton;
        }
    }
}
