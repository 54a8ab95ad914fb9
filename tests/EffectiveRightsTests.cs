/*
 * Tests how rights are worked out at three levels: the access-check object, the running
 * SecurityManager and the effective-rights dialog. SaveRights writes one fixed set of rights and
 * refreshes the document cache, so a manager created afterwards sees them at once. Tests that
 * change the rights later either refresh again or, as the Security Center does, only save and then
 * wait for the manager to notice. A deny bit beats an allow bit that reaches the same account
 * directly or through a group, and results come back in the order of All.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AxXtremeReportControl;
using Seagull.BtSystem.Support;
using XtremeReportControl;
using Xunit;

namespace Seagull.Security.Tests
{
    public class EffectiveRightsTests
    {
        /// <summary>
        /// Every permission in PermissionMap key order, which HasPermissions results follow: Open,
        /// then Print, then Save.
        /// </summary>
        private static readonly List<SecurityPermission> All = SecurityPermissions.PermissionMap.Keys.ToList();

        public EffectiveRightsTests()
        {
            // xUnit creates a new instance for each test, so every test starts from reset storage,
            // where security is off.
            Ui.ResetStorage();
        }

        /// <summary>
        /// postgres may open and modify documents, its group ssl-cert may print them, and Everyone
        /// may not modify them.
        /// </summary>
        private static SecurityXmlDoc SaveRights(uint postgresAllow)
        {
            SecurityXmlDoc doc = new SecurityXmlDoc();
            doc.Security.SecurityEnabled = true;
            doc.UserRights.Add("postgres", new UserRightElement("postgres", "", ""));
            doc.UserRights.Add("ssl-cert", new UserRightElement("ssl-cert", "", ""));
            doc.UserRights.Add("Everyone", new UserRightElement("Everyone", "", "S-1-1-0"));
            doc.UserRights["postgres"].Application[SecurityApplication.Designer].Allow = postgresAllow;
            doc.UserRights["ssl-cert"].Application[SecurityApplication.Designer].Allow = 2;
            doc.UserRights["Everyone"].Application[SecurityApplication.Designer].Deny = 4;
            StorageManager.Save(doc);
            // Refreshing with Always makes the saved rights visible to a SecurityManager created
            // right after.
            SecurityDocCache.Refresh(RefreshCondition.Always);
            return doc;
        }

        [Fact]
        public void SecurityBaseDeniesOverAllowsAndCountsGroups()
        {
            using (SecurityBase sd = new SecurityBase())
            {
                sd.AddAccessAceByName("postgres", 1 | 4);
                sd.AddAccessAceByName("ssl-cert", 2);
                sd.AddDenyAceByName("everyone", 4);
                // postgres gets 1|4 directly and 2 through ssl-cert. The deny of 4 to Everyone,
                // matched here in lower case, removes Modify: (1|4|2) & ~4 = 3.
                Assert.Equal(1u | 2, sd.GetEffectiveRightsForUserName("postgres"));
                // root is neither postgres nor in ssl-cert, and Everyone only denies, so root gets
                // nothing.
                Assert.Equal(0u, sd.GetEffectiveRightsForUserName("root"));

                // Every account is an Authenticated User, by name or by SID.
                sd.AddAccessAceBySID("S-1-5-11", 8);
                Assert.Equal(8u, sd.GetEffectiveRightsForUserName("root"));
                // A domain SID with no local account still counts as an Authenticated User.
                Assert.Equal(8u, sd.GetEffectiveRightsForUserSID("S-1-5-21-1-2-3-1001"));

                // An unknown name throws a Win32Exception both when adding an entry and when
                // checking rights. A malformed SID throws an ArgumentException or a subtype of it.
                Win32Exception unknown = Assert.Throws<Win32Exception>(() => sd.AddAccessAceByName("no-such-account", 1));
                Assert.Equal(1332, unknown.NativeErrorCode);
                Assert.Throws<Win32Exception>(() => sd.GetEffectiveRightsForUserName("no-such-account"));
                Assert.ThrowsAny<ArgumentException>(() => sd.GetEffectiveRightsForUserSID("not-a-sid"));
            }
        }

        [Fact]
        public void HasPermissionsByNameAndBySid()
        {
            SecurityXmlDoc doc = SaveRights(1 | 4);
            UserRightElement domainUser = new UserRightElement("bob", "example.local", "S-1-5-21-1-2-3-1001");
            domainUser.Application[SecurityApplication.Printing].Allow = 2;
            doc.UserRights.Add("bob", domainUser);
            StorageManager.Save(doc);
            SecurityDocCache.Refresh(RefreshCondition.Always);

            SecurityManager manager = new SecurityManager();
            // postgres gets Open and Print, as in SaveRights. bob, looked up by SID with the
            // second argument true, gets only Printing bit 2. root gets nothing.
            Assert.Equal(new[] { SecurityPermission.DesignerOpenDocuments, SecurityPermission.DesignerPrintDocuments }, manager.HasPermissions("postgres", false, All).ToArray());
            Assert.Equal(new[] { SecurityPermission.PrintingReprint }, manager.HasPermissions("S-1-5-21-1-2-3-1001", true, All).ToArray());
            Assert.Empty(manager.HasPermissions("root", false, All));
        }

        [Fact]
        public void EverythingIsGrantedWhileSecurityIsOff()
        {
            SecurityManager manager = new SecurityManager();
            // After the reset, security is disabled, so even an unknown account gets every
            // permission, in All order.
            Assert.Equal(All.ToArray(), manager.HasPermissions("no-such-account", false, All).ToArray());
        }

        [Fact]
        public void RunningManagerFollowsASavedChange()
        {
            SecurityXmlDoc doc = SaveRights(1 | 4);
            SecurityManager manager = new SecurityManager();
            // The count of 2 is Open and Print.
            Assert.Equal(2, manager.HasPermissions("postgres", false, All).Count);

            // Saved as the Security Center does, without touching the cache.
            Thread.Sleep(1000);
            doc.UserRights["postgres"].Application[SecurityApplication.Designer].Allow |= 8;
            StorageManager.Save(doc);
            // The manager has to pick up the change by itself. The loop polls every half second
            // until the count moves off 2, or until 30 seconds pass. The result adds Save after
            // Open and Print, while Modify stays denied.
            DateTime end = DateTime.Now.AddSeconds(30);
            while (manager.HasPermissions("postgres", false, All).Count == 2 && DateTime.Now < end)
            {
                Thread.Sleep(500);
            }
            Assert.Equal(new[] { SecurityPermission.DesignerOpenDocuments, SecurityPermission.DesignerPrintDocuments, SecurityPermission.DesignerSaveDocuments },
                manager.HasPermissions("postgres", false, All).ToArray());
        }

        [Fact]
        public void PollerPassesOverTheCacheWhileCallersAddToIt()
        {
            SecurityXmlDoc doc = SaveRights(1 | 4);
            SecurityManager manager = new SecurityManager();
            List<SecurityPermission> open = new List<SecurityPermission> { SecurityPermission.DesignerOpenDocuments };
            int next = 0;
            // Each of 2000 unknown domain SIDs gets nothing, because Everyone only denies. Each
            // query also fills the manager's cache with one more SID.
            for (; next < 2000; next++)
            {
                Assert.Empty(manager.HasPermissions("S-1-5-21-7-7-7-" + next, true, open));
            }

            // Everyone may now open documents. The poller's forced pass recomputes every cached
            // SID while new ones keep arriving.
            doc.UserRights["Everyone"].Application[SecurityApplication.Designer].Allow = 1;
            StorageManager.Save(doc);
            // Refresh updates the document, but the cached SID answers stay empty until the poller
            // recomputes them.
            SecurityDocCache.Refresh(RefreshCondition.Always);
            DateTime end = DateTime.Now.AddSeconds(15);
            // While the first SID still shows nothing, each pass asks about a new SID, so the
            // cache keeps growing during the poller's pass. The loop gives up after 15 seconds.
            while (manager.HasPermissions("S-1-5-21-7-7-7-0", true, open).Count == 0 && DateTime.Now < end)
            {
                manager.HasPermissions("S-1-5-21-7-7-7-" + next++, true, open);
                Thread.Sleep(1);
            }
            Assert.Equal(open, manager.HasPermissions("S-1-5-21-7-7-7-0", true, open));
            // next was incremented after its last query, so this SID has never been asked about
            // and is computed from the changed document.
            Assert.Equal(open, manager.HasPermissions("S-1-5-21-7-7-7-" + next, true, open));
        }

        private static AxReportControl Grid(Form dialog)
        {
            // The effective-rights column sits in the AxReportControl named reportControl, inside
            // the dialog's PermissonReportControl.
            return Ui.Get<AxReportControl>(Ui.Get<PermissonReportControl>(dialog, "effectiveRightsReportControl"), "reportControl");
        }

        private static int[] Icons(Form dialog)
        {
            // Returns one icon per record, in record order: the four Designer permissions, then
            // the two Printing ones.
            return Grid(dialog).Records.Cast<ReportRecord>()
                .Select(record => record[PermissonReportControl.ColumnIndex.EffectiveRights].Icon).ToArray();
        }

        [Fact]
        public void EffectiveRightsButtonShowsTheSelectedAccountsRights()
        {
            SaveRights(1 | 4);
            int[] shown = null;
            int[] unknown = null;
            bool repopulated = false;
            // Selecting postgres in the account list decides whose rights the button shows.
            using (SecurityCenterForm form = new SecurityCenterForm(StorageManager.GetSecurityXmlDocument(), Licensing.Edition))
            {
                form.Show();
                UserRightsPage page = Ui.Get<UserRightsPage>(form, "userRightsPage");
                Ui.Get<ListBox>(page, "listBoxAccounts").SelectedItem = "postgres";
                // Values are copied out of the handler and asserted only after the form is
                // disposed.
                Ui.Pending dialog = Ui.When("UsersEffectiveRightsForm", rights =>
                {
                    shown = Icons(rights);
                    // This row object is compared by reference after the change.
                    ReportRow first = Grid(rights).Rows.get_Row(0);
                    ComboBox name = Ui.Get<ComboBox>(rights, "groupUserNameComboBox");
                    name.Text = "no-such-account";
                    // Leaving the name box with an unknown account clears every icon to 0.
                    Ui.Call(rights, "groupUserNameComboBox_Leave", name, EventArgs.Empty);
                    unknown = Icons(rights);
                    // The cleared column is shown: the grid was populated again.
                    repopulated = first != Grid(rights).Rows.get_Row(0);
                    Ui.Click(rights, "closeButton");
                });
                Ui.Click(page, "buttonEffectiveRights");
                dialog.Check();
            }
            // 2 is the allow icon and 1 the deny icon: open and print documents are allowed.
            Assert.Equal(new[] { 2, 2, 1, 1, 1, 1 }, shown);
            // The Printing records also show the deny icon for postgres, so all six records are
            // cleared.
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, unknown);
            Assert.True(repopulated);
        }
    }
}
