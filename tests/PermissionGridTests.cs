/*
 * Drives the permission grid on its own, inside a plain host form. Tests click check boxes,
 * right-click at a row's height and choose a menu item, then read per-application bit masks back
 * through GetPermissions. Designer bits are 1 Open, 2 Print, 4 Modify and 8 Save, and Printing has
 * two bits, so "all" means 15 or 3. Allow and deny stay exclusive for each permission, and linked
 * permissions change together. Each test gets a new form and control, which Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AxXtremeReportControl;
using XtremeReportControl;
using Xunit;

namespace Seagull.Security.Tests
{
    public class PermissionGridTests : IDisposable
    {
        private const int Allow = PermissonReportControl.ColumnIndex.AllowCheckbox;
        private const int Deny = PermissonReportControl.ColumnIndex.DenyCheckbox;
        private Form _host = new Form();
        private PermissonReportControl _control = new PermissonReportControl();
        private AxReportControl _grid;
        /// <summary>
        /// Counts ItemChecked events: one per click, even when linked boxes change along with it.
        /// </summary>
        private int _itemChecked;

        public PermissionGridTests()
        {
            _control.Dock = DockStyle.Fill;
            _host.ClientSize = new System.Drawing.Size(400, 300);
            _host.Controls.Add(_control);
            _control.ItemChecked += delegate { _itemChecked++; };
            // Rows are built before the form is shown, and the inner grid is fetched after that.
            _control.InitializeReport();
            _host.Show();
            _grid = Ui.Get<AxReportControl>(_control, "reportControl");
        }

        public void Dispose()
        {
            // Disposing the host form also disposes the control it contains.
            _host.Dispose();
        }

        private uint Get(SecurityApplication application, int column)
        {
            // Returns the mask of this application's permissions that are checked in the given
            // column.
            return _control.GetPermissions(application, column);
        }

        /// <summary>
        /// Right-clicks at y, then clicks the menu item with the given text in the section named.
        /// </summary>
        private List<string> Menu(int y, string section, string item)
        {
            // Section headers are ToolStripLabels, and both sections repeat the same item texts.
            // The loop therefore tracks the current section and takes the first matching item
            // under it. The returned texts include the labels and the separator's empty text.
            Ui.Mouse(_grid, 10, y, MouseButtons.Right);
            ContextMenuStrip menu = Ui.Get<ContextMenuStrip>(_control, "contextMenu");
            List<string> texts = new List<string>();
            string current = null;
            ToolStripItem chosen = null;
            foreach (ToolStripItem menuItem in menu.Items)
            {
                texts.Add(menuItem.Text);
                if (menuItem is ToolStripLabel)
                {
                    current = menuItem.Text;
                }
                else if (current == section && menuItem.Text == item && chosen == null)
                {
                    chosen = menuItem;
                }
            }
            chosen.PerformClick();
            menu.Close();
            return texts;
        }

        private int GroupY(string caption)
        {
            // Gives the y of the group row with this caption, as a target for right-clicks.
            return Ui.RowY(_grid, row => row.GroupRow && row.Caption == caption);
        }

        [Fact]
        public void LinkedPermissionsFollowAndAllowDenyStayExclusive()
        {
            Ui.ClickBox(_control, SecurityPermission.DesignerSaveDocuments, Deny);
            Assert.Equal(8u, Get(SecurityApplication.Designer, Deny));

            // Allowing Save clears its deny and allows Modify and Open, which Save needs.
            Ui.ClickBox(_control, SecurityPermission.DesignerSaveDocuments, Allow);
            // Save needs Modify and Open, so allowing 8 pulls in 4 and 1: 1+4+8 = 13.
            Assert.Equal(1u + 4 + 8, Get(SecurityApplication.Designer, Allow));
            Assert.Equal(0u, Get(SecurityApplication.Designer, Deny));
            // Two clicks raise two events, although more boxes changed.
            Assert.Equal(2, _itemChecked);

            // Clearing Open clears what needs it.
            Ui.ClickBox(_control, SecurityPermission.DesignerOpenDocuments, Allow);
            // Modify and Save need Open, so clearing Open clears all three.
            Assert.Equal(0u, Get(SecurityApplication.Designer, Allow));

            // Denying Open denies Modify and Save too, and clears their allow boxes.
            Ui.ClickBox(_control, SecurityPermission.DesignerModifyDocuments, Allow);
            Ui.ClickBox(_control, SecurityPermission.DesignerOpenDocuments, Deny);
            Assert.Equal(0u, Get(SecurityApplication.Designer, Allow));
            Assert.Equal(1u + 4 + 8, Get(SecurityApplication.Designer, Deny));
            Assert.Equal(0u, Get(SecurityApplication.Printing, Allow) | Get(SecurityApplication.Printing, Deny));
        }

        [Fact]
        public void MenuActsOnTheClickedApplicationOrOnAll()
        {
            // The menu holds the clicked application's section, a separator with empty text, and
            // then the all-applications section. Allow All on Printing sets both of its bits,
            // giving 3.
            List<string> texts = Menu(GroupY("Printing"), "Printing only", "&Allow All");
            Assert.Equal(new[] { "Printing only", "&Allow All", "&Deny All", "&Uncheck All", "&Reset to Defaults", "",
                "All applications", "&Allow All", "&Deny All", "&Uncheck All", "&Reset to Defaults" }, texts);
            Assert.Equal(3u, Get(SecurityApplication.Printing, Allow));
            Assert.Equal(0u, Get(SecurityApplication.Designer, Allow));

            // An item row stands for its application.
            Menu(Ui.RowY(_grid, row => !row.GroupRow && (SecurityPermission)row.Record.Tag == SecurityPermission.DesignerPrintDocuments), "Designer only", "&Deny All");
            // Deny All on Designer sets all four of its bits, 15, and Printing's allow stays at 3.
            Assert.Equal(15u, Get(SecurityApplication.Designer, Deny));
            Assert.Equal(3u, Get(SecurityApplication.Printing, Allow));

            // The empty space below the rows offers the all-applications section only.
            texts = Menu(_grid.Height - 2, "All applications", "&Deny All");
            Assert.Equal(new[] { "All applications", "&Allow All", "&Deny All", "&Uncheck All", "&Reset to Defaults" }, texts);
            Assert.Equal(0u, Get(SecurityApplication.Printing, Allow));
            Assert.Equal(3u, Get(SecurityApplication.Printing, Deny));

            // Uncheck All clears only Designer's deny, so Printing keeps 3.
            Menu(GroupY("Designer"), "Designer only", "&Uncheck All");
            Assert.Equal(0u, Get(SecurityApplication.Designer, Deny));
            Assert.Equal(3u, Get(SecurityApplication.Printing, Deny));
        }

        [Fact]
        public void ResetToDefaultsAllowsTheDefaultsAndClearsDeny()
        {
            // uint.MaxValue denies everything, yet GetPermissions later reports only Printing's
            // own bits, 3.
            _control.SetPermissions(SecurityApplication.Designer, uint.MaxValue, Deny);
            _control.SetPermissions(SecurityApplication.Printing, uint.MaxValue, Deny);
            Menu(GroupY("Designer"), "Designer only", "&Reset to Defaults");
            // Designer's defaults are Open and Print, 1+2. The reset also clears Designer's deny
            // and leaves Printing alone.
            Assert.Equal(1u + 2, Get(SecurityApplication.Designer, Allow));
            Assert.Equal(0u, Get(SecurityApplication.Designer, Deny));
            Assert.Equal(3u, Get(SecurityApplication.Printing, Deny));

            // The all-applications section acts on every application even when opened on the
            // Designer row. Printing's default is 1, and its deny is cleared.
            Menu(GroupY("Designer"), "All applications", "&Reset to Defaults");
            Assert.Equal(1u, Get(SecurityApplication.Printing, Allow));
            Assert.Equal(0u, Get(SecurityApplication.Printing, Deny));
        }

        [Fact]
        public void SingleCheckboxModeOffersCheckAndUncheckOnly()
        {
            // With only the action column shown, the menu offers just Check All and Uncheck All.
            // Check All on Printing sets its two bits, giving 3.
            _control.ShowColumn(PermissonReportControl.ColumnIndex.ActionCheckbox, true);
            _control.ShowColumn(Allow, false);
            _control.ShowColumn(Deny, false);
            List<string> texts = Menu(GroupY("Printing"), "Printing only", "&Check All");
            Assert.Equal(new[] { "Printing only", "&Check All", "&Uncheck All", "", "All applications", "&Check All", "&Uncheck All" }, texts);
            Assert.Equal(3u, Get(SecurityApplication.Printing, PermissonReportControl.ColumnIndex.ActionCheckbox));
            Assert.Equal(0u, Get(SecurityApplication.Designer, PermissonReportControl.ColumnIndex.ActionCheckbox));
        }

        [Fact]
        public void SetPermissionsRoundTripsAndShowsEffectiveIcons()
        {
            _control.SetPermissions(SecurityApplication.Designer, 5, Allow);
            Assert.Equal(5u, Get(SecurityApplication.Designer, Allow));
            Assert.Equal(0u, Get(SecurityApplication.Printing, Allow));

            // In the effective column a set bit shows icon 2 and a clear bit shows icon 1, but
            // only for the application given. With 5 = Open|Modify, the Designer records Open,
            // Print, Modify and Save show 2, 1, 2, 1. Printing got no value, so its two records
            // show 0.
            _control.AddEffectiveRightsIcons();
            _control.SetPermissions(SecurityApplication.Designer, 5, PermissonReportControl.ColumnIndex.EffectiveRights);
            List<int> icons = new List<int>();
            foreach (ReportRecord record in _grid.Records)
            {
                icons.Add(record[PermissonReportControl.ColumnIndex.EffectiveRights].Icon);
            }
            Assert.Equal(new[] { 2, 1, 2, 1, 0, 0 }, icons);

            // Clearing returns every effective icon to 0.
            _control.ClearEffectivePermissions();
            Assert.DoesNotContain(_grid.Records.Cast<ReportRecord>(), record => record[PermissonReportControl.ColumnIndex.EffectiveRights].Icon != 0);
        }
    }
}
