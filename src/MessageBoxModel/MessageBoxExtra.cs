/*
 * Builds a message dialog by hand: an icon, word-wrapped text, an optional checkbox, and either a
 * single OK button or Yes and No buttons. These are laid out top to bottom, and the window size is
 * computed from the measured text. The ShowDialog here hides Form's own, so it only runs when
 * called through a MessageBoxExtra reference. It returns the pressed button together with the
 * checkbox state read after the dialog closes.
 */
using System.Drawing;
using System.Windows.Forms;

namespace dBadge2_Upgrade_Utility.MessageBoxModel
{
    /// <summary>
    /// A message box that can also offer a checkbox, whose state comes back with the result.
    /// </summary>
    public class MessageBoxExtra : Form
    {
        private CheckBox checkBox = new CheckBox();

        public MessageBoxExtra(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, bool showCheckboxOption, string checkboxOptionText, bool checkboxChecked)
        {
            this.Text = caption;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;

            PictureBox picture = new PictureBox { Location = new Point(12, 12), Size = new Size(32, 32), Image = GetIcon(icon) };
            Label label = new Label { Location = new Point(56, 12), Text = text };
            // The text is measured wrapped at 360 pixels wide with no height limit, so a long
            // message grows the label downward rather than sideways.
            label.Size = TextRenderer.MeasureText(text, label.Font, new Size(360, 0), TextFormatFlags.WordBreak);
            this.Controls.Add(picture);
            this.Controls.Add(label);
            // y is the top of the next row: below the taller of the 32-pixel icon and the label,
            // plus a 12-pixel gap; e.g. a 50-pixel label gives 12 + 50 + 12 = 74.
            int y = 12 + System.Math.Max(32, label.Height) + 12;

            this.checkBox.Text = checkboxOptionText;
            this.checkBox.Checked = checkboxChecked;
            // The checkbox is always added, only hidden when not offered, so ShowDialog can read
            // Checked either way; hidden, it simply returns the initial value.
            this.checkBox.Visible = showCheckboxOption;
            this.checkBox.AutoSize = true;
            this.checkBox.Location = new Point(56, y);
            this.Controls.Add(this.checkBox);
            // Only a visible checkbox takes up vertical space before the buttons.
            if (showCheckboxOption)
            {
                y += this.checkBox.PreferredSize.Height + 12;
            }

            // MainForm asks with OK and with YesNo.
            DialogResult[] results = (buttons == MessageBoxButtons.YesNo) ? new DialogResult[] { DialogResult.Yes, DialogResult.No } : new DialogResult[] { DialogResult.OK };
            // Each button slot is 87 pixels, a 75-pixel button plus a 12-pixel gap. The width is
            // the larger of label plus margins and the button row; e.g. Yes and No alone need 12 +
            // 2 × 87 = 186.
            int width = System.Math.Max(56 + label.Width + 12, 12 + results.Length * 87);
            for (int i = 0; i < results.Length; i++)
            {
                // Captions come from the enum names, so they read "Yes", "No" or "OK" whatever the
                // language of the rest of the text.
                Button button = new Button { Text = results[i].ToString(), DialogResult = results[i], Size = new Size(75, 23) };
                // The buttons are right-aligned: the last one starts 87 pixels before the right
                // edge, so its 75-pixel width ends 12 pixels short of it.
                button.Location = new Point(width - (results.Length - i) * 87, y);
                this.Controls.Add(button);
                if (i == 0)
                {
                    // Enter presses the first button, which is OK or Yes.
                    this.AcceptButton = button;
                }
            }
            // The height adds the 23-pixel button row and a 12-pixel bottom margin below y.
            this.ClientSize = new Size(width, y + 23 + 12);
        }

        private static Image GetIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Question:
                    return (SystemIcons.Question.ToBitmap());
                case MessageBoxIcon.Warning:
                    return (SystemIcons.Warning.ToBitmap());
                case MessageBoxIcon.Error:
                    return (SystemIcons.Error.ToBitmap());
                case MessageBoxIcon.Information:
                    return (SystemIcons.Information.ToBitmap());
                default:
                    // Any other icon, such as None, leaves the picture empty, but its 32-pixel
                    // space and the label's 56-pixel indent stay.
                    return (null);
            }
        }

        public new DialogResultExtra ShowDialog()
        {
            DialogResult result = base.ShowDialog();
            // Checked is read once the modal loop has ended; ShowDialog does not dispose the form,
            // so the checkbox can still be read.
            return (new DialogResultExtra(result, this.checkBox.Checked));
        }
    }
}
