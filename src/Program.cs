using System;
using System.Windows.Forms;
using Seagull.BtSystem.Support;

namespace Seagull.Security
{
    internal static class Program
    {
        /// <summary>
        /// Opens the Security Center on the settings read from storage.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            using (SecurityCenterForm form = new SecurityCenterForm(StorageManager.GetSecurityXmlDocument(), Licensing.Edition))
            {
                form.ShowDialog();
            }
        }
    }
}
