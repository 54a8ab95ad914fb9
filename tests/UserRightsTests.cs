/*
 * Tests the User Rights tab of the Security Center. Accounts are added through the picker dialog,
 * and permission boxes are clicked at the places the grid shows them. After Apply, the saved
 * settings are checked through StorageManager. Each test starts from no local settings file and a
 * reloaded cache.
 */
using System.Linq;
using System.Windows.Forms;
using Seagull.BtSystem.Support;
using Xunit;

namespace Seagull.Security.Tests
{
    public class UserRightsTests
    {
        /// <summary>
        /// Column indexes that ClickBox uses to add up column widths and find the box's x position.
        /// </summary>
        private const int Allow = PermissonReportControl.ColumnIndex.AllowCheckbox;
        private const int Deny = PermissonReportControl.ColumnIndex.DenyCheckbox;

        public UserRightsTests()
        {
            Ui.ResetStorage();
        }

        /// <summary>
        /// Adds accounts through User Rights > Add and the picker, as a user does.
        /// </summary>
        internal static void AddAccounts(UserRightsPage page, params string[] names)
        {
            // The picker is modal, so its answer is queued before Add is clicked.
            Ui.Pending picker = Ui.When("AddSecurityGroupForm", dialog =>
            {
                // Find fills the account list, and accounts can only be selected after that.
                Ui.Click(dialog, "buttonFind");
                foreach (string name in names)
                {
                    // First throws if the name is not listed. The exception closes the picker, and
                    // Check then fails the test.
                    Ui.Get<ListView>(dialog, "listViewAccounts").Items.Cast<ListViewItem>().First(item => item.Text == name).Selected = true;
                }
                Ui.Click(dialog, "buttonOK");
            });
            Ui.Click(page, "buttonAdd");
            picker.Check();
        }

        [Fact]
        public void RightsSetOnTheTabAreSavedAndReadBack()
        {
            using (SecurityCenterForm form = new SecurityCenterForm(StorageManager.GetSecurityXmlDocument(), Licensing.Edition))
            {
                form.Show();
                UserRightsPage page = Ui.Get<UserRightsPage>(form, "userRightsPage");
                PermissonReportControl grid = Ui.Get<PermissonReportControl>(page, "permissionReportControl");
                ListBox accounts = Ui.Get<ListBox>(page, "listBoxAccounts");
                // These two accounts must be found by the picker on the machine that runs the
                // test.
                AddAccounts(page, "postgres", "Everyone");
                // Sorted first, because the test does not fix the order in which the list shows
                // them.
                Assert.Equal(new[] { "Everyone", "postgres" }, accounts.Items.Cast<string>().OrderBy(name => name).ToArray());

                // Selecting an account loads its boxes into the grid, so the click below sets that
                // account's right.
                accounts.SelectedItem = "postgres";
                Ui.ClickBox(grid, SecurityPermission.DesignerSaveDocuments, Allow);
                accounts.SelectedItem = "Everyone";
                Ui.ClickBox(grid, SecurityPermission.DesignerPrintDocuments, Deny);
                Ui.Click(form, "buttonApply");
            }
            SecurityXmlDoc read = StorageManager.GetSecurityXmlDocument();
            // A single Allow click on saving documents is expected to give 13, the sum of bits 1,
            // 4 and 8.
            Assert.Equal(1u + 4 + 8, read.UserRights["postgres"].Application[SecurityApplication.Designer].Allow);
            Assert.Equal("", read.UserRights["postgres"].SID);
            Assert.Equal(2u, read.UserRights["Everyone"].Application[SecurityApplication.Designer].Deny);
            // Everyone is saved with the well-known world SID, while postgres has an empty SID.
            Assert.Equal("S-1-1-0", read.UserRights["Everyone"].SID);
            // A Deny click leaves that account's Allow value at zero.
            Assert.Equal(0u, read.UserRights["Everyone"].Application[SecurityApplication.Designer].Allow);
        }

        [Fact]
        public void EachAccountShowsItsOwnBoxesAndChangesMarkTheFormModified()
        {
            SecurityXmlDoc doc = new SecurityXmlDoc();
            doc.UserRights.Add("root", new UserRightElement("root", "", ""));
            doc.UserRights.Add("Everyone", new UserRightElement("Everyone", "", "S-1-1-0"));
            doc.UserRights["root"].Application[SecurityApplication.Printing].Allow = 3;
            StorageManager.Save(doc);
            using (SecurityCenterForm form = new SecurityCenterForm(StorageManager.GetSecurityXmlDocument(), Licensing.Edition))
            {
                form.Show();
                UserRightsPage page = Ui.Get<UserRightsPage>(form, "userRightsPage");
                PermissonReportControl grid = Ui.Get<PermissonReportControl>(page, "permissionReportControl");
                ListBox accounts = Ui.Get<ListBox>(page, "listBoxAccounts");
                Button apply = Ui.Get<Button>(form, "buttonApply");
                // With no account selected, the grid shows no boxes set, even though root has
                // Printing 3.
                Assert.Equal(0u, grid.GetPermissions(SecurityApplication.Printing, Allow));

                accounts.SelectedItem = "root";
                Assert.Equal(3u, grid.GetPermissions(SecurityApplication.Printing, Allow));
                accounts.SelectedItem = "Everyone";
                Assert.Equal(0u, grid.GetPermissions(SecurityApplication.Printing, Allow));
                // Switching accounts alone is not a change, so Apply stays disabled.
                Assert.False(apply.Enabled);

                Ui.ClickBox(grid, SecurityPermission.PrintingPrint, Deny);
                Assert.True(apply.Enabled);

                // Removing an account is a change too; without Apply the file keeps it.
                Ui.Click(page, "buttonRemove");
                // Remove acts on the selected account, Everyone, and leaves only root in the list.
                Assert.Equal(new[] { "root" }, accounts.Items.Cast<string>().ToArray());
                // The file still holds Everyone, because nothing was applied.
                Assert.True(StorageManager.GetSecurityXmlDocument().UserRights.ContainsKey("Everyone"));
            }
        }
    }
}
