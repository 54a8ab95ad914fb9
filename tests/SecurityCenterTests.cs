/*
 * Exercises the Security Center form as a user would, starting from reset storage each time. One
 * test starts the program through its entry point. One turns storage security on and applies it,
 * then reads the saved document back. One presses Help on each tab and reads what the help viewer
 * writes to standard output. Nothing is licensed, so only the User Rights and Encryption tabs
 * appear, and Encryption shows the activation page.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Seagull.BtSystem.Support;
using Xunit;

namespace Seagull.Security.Tests
{
    public class SecurityCenterTests
    {
        public SecurityCenterTests()
        {
            Ui.ResetStorage();
        }

        [Fact]
        public void StartShowsUserRightsAndEncryptionActivationOnly()
        {
            string tabs = null;
            Control encryption = null;
            // The handler reads the tab names and then closes the form so the run can end.
            Ui.Pending shown = Ui.When("SecurityCenterForm", form =>
            {
                TabControl tabControl = Ui.Get<TabControl>(form, "tabControl1");
                tabs = "";
                foreach (TabPage tab in tabControl.TabPages)
                {
                    tabs += tab.Name + ";";
                }
                encryption = Ui.Get<TabPage>(form, "tabEncryption").Controls[0];
                form.Close();
            });
            // Program.Main is static and non-public, so it is called through reflection on the
            // assembly that holds StorageManager.
            typeof(StorageManager).Assembly.GetType("Seagull.Security.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            shown.Check();
            Assert.Equal("tabUserRights;tabEncryption;", tabs);
            // Because no feature is licensed, the Encryption tab holds an UnlicensedFeaturePage
            // showing the ActivationRequired text.
            UnlicensedFeaturePage page = Assert.IsType<UnlicensedFeaturePage>(encryption);
            Assert.Equal(Properties.Resources.ActivationRequired, page.Message);
        }

        [Fact]
        public void ApplySavesTheDocumentAndTheNextStartReadsIt()
        {
            using (SecurityCenterForm form = new SecurityCenterForm(StorageManager.GetSecurityXmlDocument(), Licensing.Edition))
            {
                form.Show();
                Button apply = Ui.Get<Button>(form, "buttonApply");
                // Apply stays off until something changes.
                Assert.False(apply.Enabled);

                Ui.Pending storage = Ui.When("ModifyStorageSecurityForm", dialog =>
                {
                    Ui.Get<CheckBox>(dialog, "checkBoxEnableSecurity").Checked = true;
                    Ui.Click(dialog, "buttonOK");
                });
                Ui.Click(form, "buttonModifySecurityStorage");
                storage.Check();
                Assert.True(apply.Enabled);
                // The dialog's change is held by the form, and nothing reaches the local file
                // until Apply.
                Assert.False(File.Exists(StorageManager.LocalFile));

                apply.PerformClick();
                // Apply writes the file and then disables itself again.
                Assert.False(apply.Enabled);
                Assert.True(File.Exists(StorageManager.LocalFile));
            }
            // A fresh read, made after the form is gone, shows what Apply stored: security on and
            // the Local method.
            SecurityXmlDoc read = StorageManager.GetSecurityXmlDocument();
            Assert.True(read.Security.SecurityEnabled);
            Assert.Equal("Local", read.SecurityStorage.Method);
        }

        [Fact]
        public void HelpShowsTheTopicOfEachTab()
        {
            // The help viewer writes to standard output, so Console.Out is swapped for a
            // StringWriter. The finally block restores it even if the form throws.
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                using (SecurityCenterForm form = new SecurityCenterForm(StorageManager.GetSecurityXmlDocument(), Licensing.Edition))
                {
                    form.Show();
                    TabControl tabControl = Ui.Get<TabControl>(form, "tabControl1");
                    foreach (TabPage page in tabControl.TabPages)
                    {
                        tabControl.SelectedTab = page;
                        Ui.Click(form, "buttonHelp");
                    }
                }
            }
            finally
            {
                Console.SetOut(console);
            }
            // The output has one line per tab, in tab order, each naming that page's help topic.
            Assert.Equal("Help topic: SecCenterUserRightsPage.html" + Environment.NewLine + "Help topic: SecCenterEncryptionPage.html" + Environment.NewLine, output.ToString());
        }
    }
}
