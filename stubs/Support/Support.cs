// Stand-in for Seagull.BtSystem.Support, the host label-printing system's support library, which
// cannot be had here. It holds only the members the Security Center calls: the edition and licence
// (nothing is activated here, so every check refuses), the help viewer (it writes the topic asked
// for to standard output), a string comparison, and the system database setup of the host (a small
// dialog that stores the connection string).
using System;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Seagull.BtSystem.Support
{
    public enum BtEdition
    {
        Unlicensed,
        Professional
    }

    public static class Licensing
    {
        public enum SecurityFeature
        {
            Logging,
            DigitalSignatures,
            Encryption
        }

        /// <summary>
        /// No licence is activated on this installation, so no feature is licensed.
        /// </summary>
        public static bool IsFeatureLicensed(SecurityFeature feature)
        {
            return false;
        }

        public static bool IsTrial
        {
            get { return true; }
        }

        public static BtEdition Edition
        {
            get { return BtEdition.Unlicensed; }
        }
    }

    public static class HelpUtility
    {
        public static void ShowTopic(IWin32Window owner, string topic)
        {
            Console.WriteLine("Help topic: " + topic);
        }
    }

    public static class StringExtensions
    {
        public static bool EqualInvariantCultureIgnoreCase(this string value, string other)
        {
            return string.Compare(value, other, true, CultureInfo.InvariantCulture) == 0;
        }
    }

    /// <summary>
    /// The host's system database setup: asks for the connection string and stores it where the
    /// system database reads it.
    /// </summary>
    public class DatabaseSetupForm : Form
    {
        public const string KeyName = @"SOFTWARE\Seagull Scientific\System Database";
        public const string ValueName = "ConnectionString";

        private TextBox textBoxConnectionString;
        private Button buttonOK;
        private Button buttonCancel;

        public DatabaseSetupForm()
        {
            this.Text = "System Database Setup";
            this.textBoxConnectionString = new TextBox();
            this.textBoxConnectionString.Name = "textBoxConnectionString";
            this.textBoxConnectionString.SetBounds(12, 12, 360, 20);
            this.buttonOK = new Button();
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Text = "OK";
            this.buttonOK.SetBounds(216, 44, 75, 23);
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel = new Button();
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.SetBounds(297, 44, 75, 23);
            this.Controls.AddRange(new Control[] { this.textBoxConnectionString, this.buttonOK, this.buttonCancel });
            this.ClientSize = new System.Drawing.Size(384, 79);
            this.CancelButton = this.buttonCancel;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyName))
            {
                if (key != null)
                {
                    this.textBoxConnectionString.Text = key.GetValue(ValueName) as string;
                }
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyName))
            {
                key.SetValue(ValueName, this.textBoxConnectionString.Text);
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        public static DialogResult Run(IWin32Window owner, string cultureName)
        {
            using (DatabaseSetupForm form = new DatabaseSetupForm())
            {
                return form.ShowDialog(owner);
            }
        }
    }
}
