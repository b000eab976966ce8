using System;
using System.Windows.Forms;

namespace dBadge2_Upgrade_Utility
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The worker and the dialogs reach the window through MainForm.Instance, so it is the
            // one that runs.
            Application.Run(MainForm.Instance);
        }
    }
}
