using System.Windows.Forms;

namespace dBadge2_Upgrade_Utility.MessageBoxModel
{
    /// <summary>
    /// What MessageBoxExtra hands back: the button pressed and the state of its checkbox.
    /// </summary>
    public class DialogResultExtra
    {
        public DialogResultExtra(DialogResult dialogResult, bool checkboxChecked)
        {
            DialogResult = dialogResult;
            CheckboxChecked = checkboxChecked;
        }

        public DialogResult DialogResult { get; private set; }
        public bool CheckboxChecked { get; private set; }
    }
}
