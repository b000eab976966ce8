/*
 * Shows a dialog with a badge's serial number and Bluetooth pairing state, and offers one button
 * that flips that state. The caller sets SerialNumber and CurrentMode before showing the dialog.
 * OnLoad builds the texts from them, so values set after loading are not shown. The switch button
 * inverts CurrentMode and closes with OK. Cancel leaves CurrentMode untouched. So after an OK
 * result, CurrentMode holds the mode to send to the badge.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using dBadge2_Upgrade_Utility.ResourceModel.Strings;

namespace dBadge2_Upgrade_Utility.BluetoothModel
{
    /// <summary>
    /// Shows a badge's Bluetooth pairing state and offers to switch it; OK means switch.
    /// </summary>
    public class BluetoothForm : Form
    {
        private Label label = new Label();
        private Button switchButton = new Button();

        public BluetoothForm()
        {
            this.Text = SRGeneral.Bluetooth;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(300, 100);

            this.label.Location = new Point(12, 12);
            this.label.Size = new Size(276, 45);
            this.switchButton.DialogResult = DialogResult.OK;
            // Flipping before the dialog closes is what turns CurrentMode into the chosen mode on
            // OK; e.g. true on entry becomes false, so the caller sends "off".
            this.switchButton.Click += (sender, e) => CurrentMode = !CurrentMode;
            this.switchButton.Location = new Point(132, 65);
            this.switchButton.Size = new Size(75, 23);
            Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(213, 65), Size = new Size(75, 23) };
            this.Controls.Add(this.label);
            this.Controls.Add(this.switchButton);
            this.Controls.Add(cancelButton);
            this.CancelButton = cancelButton;
        }

        public string SerialNumber { get; set; }

        /// <summary>
        /// True while pairing is enabled; once the dialog returns OK, the mode the user chose.
        /// </summary>
        public bool CurrentMode { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            this.label.Text = SRGeneral.dBadge2Device + "\n" + SRGeneral.Dbadge2SerialNumber + " " + SerialNumber + "\n" + SRGeneral.BluetoothIsCurrently + " " + (CurrentMode ? SRGeneral.Enabled : SRGeneral.Disabled);
            // The button names the opposite of the present state: Disable while pairing is
            // enabled, Enable while it is disabled.
            this.switchButton.Text = CurrentMode ? SRGeneral.Disable : SRGeneral.Enable;
            base.OnLoad(e);
        }
    }
}
