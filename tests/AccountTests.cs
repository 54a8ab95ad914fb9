/*
 * Checks the three account lookups and the account picker built on them. The built-in and local
 * lookups match a name prefix in any case. The directory lookup has no domain to reach here, so it
 * answers from the built-in accounts. The picker test drives the dialog as a user would: type a
 * prefix, press Find, select rows, then read SelectedAccounts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Seagull.Security.Tests
{
    public class AccountTests
    {
        private static string[] Names(List<UserAccount> accounts)
        {
            return accounts.Select(account => account.Name).ToArray();
        }

        [Fact]
        public void BuiltInAccountsMatchByPrefixInAnyCase()
        {
            // An empty prefix matches every built-in account, with Everyone listed before
            // Authenticated Users, and a miss gives an empty list rather than null.
            Assert.Equal(new[] { "Everyone", "Authenticated Users" }, Names(BuiltInAccountManager.Find("")));
            Assert.Equal(new[] { "Everyone" }, Names(BuiltInAccountManager.Find("eV")));
            Assert.Equal("S-1-1-0", BuiltInAccountManager.Find("ev")[0].SID);
            Assert.Empty(BuiltInAccountManager.Find("nobody-like-this"));
        }

        [Fact]
        public void LocalAccountsMatchByPrefixInAnyCaseWithoutSid()
        {
            List<UserAccount> root = LocalAccountManager.Find("RO");
            Assert.Contains(root, account => account.Name == "root" && account.AccountType == AccountType.User);
            Assert.Contains(root, account => account.Name == "root" && account.AccountType == AccountType.Group);
            // Names come back in their stored lower case even for an upper-case query, and local
            // accounts carry empty strings, not null, for SID and Domain.
            Assert.All(root, account => Assert.True(account.Name.StartsWith("ro") && account.SID == "" && account.Domain == ""));
            Assert.True(LocalAccountManager.Find("").Count > root.Count);
            Assert.Empty(LocalAccountManager.Find("nobody-like-this"));
            // The groups listed for postgres include its own name as well as ssl-cert.
            Assert.Contains("ssl-cert", LocalAccountManager.GetGroups("postgres"));
            Assert.Contains("postgres", LocalAccountManager.GetGroups("postgres"));
        }

        [Fact]
        public void DirectoryFindWithoutDomainGivesBuiltInAccountsOrNull()
        {
            Assert.False(ActiveDirectoryManager.CanConnect());
            Assert.Equal(new[] { "Everyone" }, Names(ActiveDirectoryManager.Find("ev")));
            // Unlike the built-in lookup, a miss here yields null rather than an empty list.
            Assert.Null(ActiveDirectoryManager.Find("nobody-like-this"));
        }

        [Fact]
        public void PickerReturnsTheSelectedAccounts()
        {
            using (AddSecurityGroupForm form = new AddSecurityGroupForm())
            {
                form.MultiSelect = true;
                form.Show();
                Ui.Get<TextBox>(form, "textBoxName").Text = "ev";
                Ui.Click(form, "buttonFind");
                ListView list = Ui.Get<ListView>(form, "listViewAccounts");
                Assert.Equal(new[] { "Everyone" }, list.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray());
                // OK stays disabled until at least one row is selected.
                Assert.False(Ui.Get<Button>(form, "buttonOK").Enabled);

                Ui.Get<TextBox>(form, "textBoxName").Text = "";
                Ui.Click(form, "buttonFind");
                // Built-in accounts are listed first, so row 0 is Everyone. root appears as both a
                // user and a group, so the type column picks the user row. SelectedAccounts
                // follows list order.
                list.Items[0].Selected = true;
                list.Items.Cast<ListViewItem>().First(item => item.Text == "root" && item.SubItems[1].Text == "User").Selected = true;
                Assert.True(Ui.Get<Button>(form, "buttonOK").Enabled);
                Assert.Equal(new[] { "Everyone", "root" }, Names(form.SelectedAccounts));
            }
        }
    }
}
