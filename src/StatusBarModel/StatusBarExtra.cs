/*
 * Combines a text label, a progress bar and a Cancel button into one status control; the bar and
 * button start visible until hidden. The progress range and value are passed straight through to
 * the ProgressBar. A Cancel click is raised again as CancelClick, with this control as the sender.
 */
using System;
using System.Windows.Forms;

namespace dBadge2_Upgrade_Utility.StatusBarModel
{
    /// <summary>
    /// The status bar: a text, and a progress bar and a Cancel button that are shown on demand.
    /// </summary>
    public class StatusBarExtra : UserControl
    {
        /// <summary>
        /// Flags, so both items can be switched in one call by combining them with |.
        /// </summary>
        [Flags]
        public enum EStatusDisplayItem
        {
            E_SDI_PROGRESS_BAR = 1,
            E_SDI_CANCEL_BUTTON = 2,
        }

        private Label label = new Label();
        private ProgressBar progressBar = new ProgressBar();
        private Button cancelButton = new Button();

        public event EventHandler CancelClick;

        public StatusBarExtra()
        {
            this.label.Dock = DockStyle.Fill;
            this.label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.progressBar.Dock = DockStyle.Right;
            this.progressBar.Width = 200;
            // Both are docked right; the Cancel button, added last, takes the far right and the
            // progress bar sits to its left.
            this.cancelButton.Dock = DockStyle.Right;
            this.cancelButton.Text = "Cancel";
            // With no handler attached, a click does nothing; the null check avoids raising an
            // event that has no subscribers.
            this.cancelButton.Click += (sender, e) => { if (CancelClick != null) { CancelClick(this, e); } };
            // Docked controls are laid out from the last added, so the label takes what is left.
            this.Controls.Add(this.label);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.cancelButton);
        }

        public string LabelText
        {
            get { return (this.label.Text); }
            set { this.label.Text = value; }
        }

        public int ProgressMin
        {
            get { return (this.progressBar.Minimum); }
            set { this.progressBar.Minimum = value; }
        }

        public int ProgressMax
        {
            get { return (this.progressBar.Maximum); }
            set { this.progressBar.Maximum = value; }
        }

        public int ProgressValue
        {
            get { return (this.progressBar.Value); }
            // ProgressBar throws ArgumentOutOfRangeException for a value outside Minimum to
            // Maximum, so set the range before the value.
            set { this.progressBar.Value = value; }
        }

        public void ShowStatusItems(EStatusDisplayItem items)
        {
            SetStatusItemsVisible(items, true);
        }

        public void HideStatusItems(EStatusDisplayItem items)
        {
            SetStatusItemsVisible(items, false);
        }

        /// <summary>
        /// Only items whose flag is present change, and the others keep their state; e.g.
        /// E_SDI_PROGRESS_BAR | E_SDI_CANCEL_BUTTON, value 3, switches both.
        /// </summary>
        private void SetStatusItemsVisible(EStatusDisplayItem items, bool visible)
        {
            if ((items & EStatusDisplayItem.E_SDI_PROGRESS_BAR) != 0)
            {
                this.progressBar.Visible = visible;
            }
            if ((items & EStatusDisplayItem.E_SDI_CANCEL_BUTTON) != 0)
            {
                this.cancelButton.Visible = visible;
            }
        }
    }
}
