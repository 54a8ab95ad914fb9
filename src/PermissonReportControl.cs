/*
 * Shows the security permissions as a grid of checkboxes inside an ActiveX report control, grouped
 * by application, and converts between those checkboxes and per-application permission bit masks.
 * The constructor creates and sets up the columns. InitializeReport then adds one record per entry
 * of the permission map, and only after that do GetPermissions and SetPermissions act.
 * SetPermissions and the context menu handlers change items and mark the grid dirty, and Populate
 * rebuilds it while keeping the scroll position. When the user ticks an allow or deny box,
 * EnforcePermissionLinks carries the change through linked permissions before ItemChecked is
 * raised, and a right click rebuilds the menu for the application under the mouse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using AxXtremeReportControl;
using XtremeReportControl;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using Seagull.Security.Properties;

namespace Seagull.Security
{
    internal class PermissonReportControl : UserControl
    {
        #region ENUMERATIONS ///////////////////////////////////////////////////

        /// <summary>
        /// Column item indexes, which also serve as the positions of the items within each record;
        /// LoadData adds items in this order and every record[index] lookup in this class relies on
        /// it.
        /// </summary>
        public class ColumnIndex
        {
            public const int ActionCheckbox = 0;
            public const int Action = 1;
            public const int Application = 2;
            public const int AllowCheckbox = 3;
            public const int DenyCheckbox = 4;
            public const int EffectiveRights = 5;
        }

        /// <summary>
        /// Icon ids under which AddEffectiveRightsIcons loads the two bitmaps and which
        /// SetPermissions assigns to effective rights cells.
        /// </summary>
        public class EffectiveRightsIcons
        {
            public const int denyAction = 1;
            public const int allowAction = 2;
        }

        #endregion ENUMERATIONS ////////////////////////////////////////////////

        #region CONSTANTS //////////////////////////////////////////////////////

        #endregion CONSTANTS ///////////////////////////////////////////////////

        #region MEMBERS ////////////////////////////////////////////////////////

        ReportColumn _columnActionCheckbox;
        ReportColumn _columnAction;
        ReportColumn _columnApplication;
        ReportColumn _columnAllowCheckbox;
        ReportColumn _columnDenyCheckbox;
        ReportColumn _effectiveRights;

        /// <summary>
        /// Set by LoadData; until then GetPermissions returns 0 and SetPermissions returns at once.
        /// </summary>
        bool _initialized = false;
        /// <summary>
        /// Dirty flag set by SetPermissions and ClearEffectivePermissions and cleared by Populate.
        /// </summary>
        bool _populate = false;

        int _scrollPosition = 0;
        /// <summary>
        /// Current state for EnableCheckBoxes, which acts only when a call changes it.
        /// </summary>
        bool _checksEnabled = true;
        private int _actionColumnWidth = 180;
        /// <summary>
        /// Application name under the last right click, written by SetupContextMenu and read by the
        /// menu handlers; empty when the click hit no row.
        /// </summary>
        private string _application = String.Empty;
        /// <summary>
        /// When false, the mouse-down handler returns before doing anything.
        /// </summary>
        private bool _showContextMenu = true;

        #endregion MEMBERS /////////////////////////////////////////////////////

        #region PROPERTIES /////////////////////////////////////////////////////

        /// <summary>
        /// Keeps the width in the field and pushes it straight to the action column, which the
        /// constructor has created by then; InitializeControl uses the field value, 180 by default,
        /// as the starting width.
        /// </summary>
        public int ActionColumnWidth
        {
            get { return _actionColumnWidth; }
            set { _actionColumnWidth = value; _columnAction.Width = value; }
        }

        public bool ShowContextMenu
        {
            get
            {
                return _showContextMenu;
            }
            set
            {
                _showContextMenu = value;
            }
        }

        #endregion PROPERTIES //////////////////////////////////////////////////

        #region EVENT DELEGATE /////////////////////////////////////////////////

        #endregion EVENT DELEGATE //////////////////////////////////////////////

        #region EVENTS /////////////////////////////////////////////////////////

        /// <summary>
        /// Raised after a user check and after each menu action; handlers receive null as the
        /// EventArgs.
        /// </summary>
        internal event EventHandler ItemChecked;

        #endregion EVENTS //////////////////////////////////////////////////////

        #region CONSTRUCTORS ///////////////////////////////////////////////////

        /// <summary>
        /// InitializeComponent must come first because InitializeControl sets up reportControl,
        /// which it creates. No records exist until InitializeReport runs.
        /// </summary>
        public PermissonReportControl()
        {
            InitializeComponent();
            InitializeControl();
        }

        #endregion CONSTRUCTORS ////////////////////////////////////////////////

        #region PUBLIC METHODS /////////////////////////////////////////////////

        /// <summary>
        /// Looks up the column by one of the ColumnIndex values. Hiding allow or deny also switches
        /// the context menu and its handlers to single action checkbox mode, since they test the
        /// visibility of both columns.
        /// </summary>
        public void ShowColumn(int columnIndex, Boolean visible)
        {
            reportControl.Columns.get_Column(columnIndex).Visible = visible;
        }

        /// <summary>
        /// Adds one record per permission map entry each time it is called, marks the control
        /// initialized and populates it; GetPermissions and SetPermissions do nothing until this
        /// has run.
        /// </summary>
        public void InitializeReport()
        {
            LoadData();
        }

        /// <summary>
        /// Rebuilds the grid only when SetPermissions or ClearEffectivePermissions has marked it
        /// dirty, so callers can make many changes and pay for one rebuild. The top row index is
        /// saved first and written back afterwards so the view keeps its place, and the flag is
        /// cleared so a second call does nothing.
        /// </summary>
        public void Populate()
        {
            if (_populate)
            {
                RememberScrollPosition();
                this.reportControl.Populate();
                RestoreScrollPosition();
                _populate = false;
            }
        }

        /// <summary>
        /// Does nothing when the state is unchanged; the field starts true, so a first call with
        /// true has no effect. Disabling makes every checkbox read-only and unchecks it, and
        /// enabling again does not bring the old ticks back. Items without a checkbox are greyed or
        /// restored through their text color instead. Group rows are skipped because they carry no
        /// record items.
        /// </summary>
        public void EnableCheckBoxes(bool enable)
        {
            if (enable != _checksEnabled)
            {
                _checksEnabled = enable;

                Color textColor = enable ? SystemColors.ControlText : SystemColors.GrayText;
                // ToArgb packs alpha into the top byte; the mask keeps only the low 24 color bits,
                // so for example 0xFF808080 becomes 0x00808080.
                uint textColorCode = (uint)(textColor.ToArgb() & 0x00FFFFFF);

                foreach (ReportRow row in this.reportControl.Rows)
                {
                    if (!row.GroupRow)
                    {
                        foreach (ReportRecordItem item in row.Record)
                        {
                            if (item.HasCheckbox)
                            {
                                item.Editable = enable;
                                if (!enable)
                                {
                                    item.Checked = false;
                                }
                            }
                            else
                            {
                                item.ForeColor = textColorCode;
                            }
                        }
                    }
                }
                // Rebuilds at once through the report control rather than through this class's
                // Populate, which would do nothing unless the dirty flag were set.
                this.reportControl.Populate();
            }
        }

        /// <summary>
        /// Makes the item in the given column read-only in every record row, whether or not it has
        /// a checkbox, so the user can no longer toggle it.
        /// </summary>
        public void ReadOnlyActionBoxes(int columnIndex)
        {
            foreach (ReportRow row in this.reportControl.Rows)
            {
                if (!row.GroupRow)
                {
                    row.Record[columnIndex].Editable = false;
                }
            }
        }

        /// <summary>
        /// Sets only items that have a checkbox and ends with Redraw rather than Populate. It sets
        /// Checked directly, so this method runs neither EnforcePermissionLinks nor ItemChecked.
        /// </summary>
        public void CheckAll(bool check, int columnIndex)
        {
            foreach (ReportRow row in this.reportControl.Rows)
            {
                if (!row.GroupRow)
                {
                    ReportRecordItem item = row.Record[columnIndex];

                    if (item.HasCheckbox)
                    {
                        item.Checked = check;
                    }
                }
            }
            this.reportControl.Redraw();
        }

        /// <summary>
        /// Builds a bit mask for one application from one checkbox column: every record row whose
        /// permission belongs to the application and whose item in that column is checked adds its
        /// permission bit with OR. For example, checked permissions with bits 0x1 and 0x4 give 0x5.
        /// Returns 0 before InitializeReport, and also when nothing is checked.
        /// </summary>
        public UInt32 GetPermissions(SecurityApplication application, int columnIndex)
        {
            if (!_initialized)
            {
                return 0;
            }

            UInt32 permissions = 0;

            foreach (ReportRow row in this.reportControl.Rows)
            {
                if (!row.GroupRow)
                {
                    ReportRecord record = row.Record;
                    // Tag holds the SecurityPermission stored by LoadData.
                    SecurityPermission permission = (SecurityPermission)record.Tag;
                    if (EffectivePermissionsManager.GetSecurityApplication(permission) == application)
                    {
                        if (record[columnIndex].Checked)
                        {
                            permissions |= EffectivePermissionsManager.GetPermissionBit(permission);
                        }
                    }
                }
            }

            return permissions;
        }

        /// <summary>
        /// Does the reverse of GetPermissions: an item is checked when every bit of its permission
        /// bit is set in the mask, so UInt32.MaxValue checks every permission of the application
        /// and 0 clears them. For the effective rights column the same test picks the allow or deny
        /// icon instead of a checkbox state. Nothing is shown until Populate is called, which the
        /// dirty flag set here makes effective.
        /// </summary>
        public void SetPermissions(SecurityApplication application, UInt32 permissions, int columnIndex)
        {
            if (!_initialized)
            {
                return;
            }

            foreach (ReportRow row in this.reportControl.Rows)
            {
                if (!row.GroupRow)
                {
                    SecurityPermission permission = (SecurityPermission)row.Record.Tag;
                    if (EffectivePermissionsManager.GetSecurityApplication(permission) == application)
                    {
                        UInt32 bit = EffectivePermissionsManager.GetPermissionBit(permission);

                        if (columnIndex == ColumnIndex.EffectiveRights)
                        {
                            try
                            {
                                // With permissions 0x5, a permission with bit 0x4 gets the allow
                                // icon and one with bit 0x2 gets the deny icon.
                                if (((permissions & bit) == bit))
                                {
                                    row.Record[columnIndex].Icon = EffectiveRightsIcons.allowAction;
                                }
                                else
                                {
                                    row.Record[columnIndex].Icon = EffectiveRightsIcons.denyAction;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        else
                        {
                            row.Record[columnIndex].Checked = (permissions & bit) == bit;
                        }

                        // Set per matching row, so a call that matches no row leaves the flag as
                        // it was.
                        _populate = true;
                    }
                }
            }
        }

        /// <summary>
        /// Icon 0 is neither of the two ids loaded by AddEffectiveRightsIcons, and the dirty flag
        /// is set so the next Populate shows the change.
        /// </summary>
        public void ClearEffectivePermissions()
        {
            foreach (ReportRow row in this.reportControl.Rows)
            {
                if (!row.GroupRow)
                {
                    row.Record[ColumnIndex.EffectiveRights].Icon = 0;
                }
            }
            _populate = true;
        }

        #endregion PUBLIC METHODS //////////////////////////////////////////////

        #region INITIALIZATION /////////////////////////////////////////////////

        /// <summary>
        /// Pairs with RestoreScrollPosition around a rebuild; the index is held in _scrollPosition
        /// between the two calls.
        /// </summary>
        private void RememberScrollPosition()
        {
            _scrollPosition = this.reportControl.TopRowIndex;
        }

        private void RestoreScrollPosition()
        {
            this.reportControl.TopRowIndex = _scrollPosition;
        }

        /// <summary>
        /// Runs from the constructor after InitializeComponent has created reportControl. Each
        /// column is added with its ColumnIndex value as item index, and LoadData adds record items
        /// in the same order, so record[ColumnIndex.X] reaches the matching cell.
        /// </summary>
        private void InitializeControl()
        {
            this.reportControl.BorderStyle = XTPReportBorderStyle.xtpReportBorderSingle;
            this.reportControl.AllowColumnRemove = false;
            this.reportControl.AllowColumnReorder = false;
            this.reportControl.AllowColumnSort = false;
            this.reportControl.SelectionEnable = false;
            this.reportControl.ShowRowFocus = false;
            this.reportControl.PaintManager.ColumnStyle = XTPReportColumnStyle.xtpReportColumnExplorer;

            // Widths are 8, the action width, 5 and 30 for each of the last three; the application
            // column is hidden and only serves grouping.
            _columnActionCheckbox = this.reportControl.Columns.Add(ColumnIndex.ActionCheckbox, string.Empty, 8, true);
            _columnAction = this.reportControl.Columns.Add(ColumnIndex.Action, Resources._Action, _actionColumnWidth, true);
            _columnApplication = this.reportControl.Columns.Add(ColumnIndex.Application, Resources._Application, 5, true);
            _columnAllowCheckbox = this.reportControl.Columns.Add(ColumnIndex.AllowCheckbox, Resources._Allow, 30, true);
            _columnDenyCheckbox = this.reportControl.Columns.Add(ColumnIndex.DenyCheckbox, Resources._Deny, 30, true);
            _effectiveRights = this.reportControl.Columns.Add(ColumnIndex.EffectiveRights, Resources._Allowed, 30, true);

            // By default only action, allow and deny are visible. ShowColumn switches the others
            // on, such as the action checkbox column for single-checkbox mode.
            _columnActionCheckbox.Visible = false;
            _columnAction.Visible = true;
            _columnApplication.Visible = false;
            _columnAllowCheckbox.Visible = true;
            _columnDenyCheckbox.Visible = true;
            _effectiveRights.Visible = false;

            _columnActionCheckbox.Sortable = false;
            _columnAction.Sortable = false;
            _columnAllowCheckbox.Sortable = false;
            _columnDenyCheckbox.Sortable = false;
            _effectiveRights.Sortable = false;

            _columnActionCheckbox.HeaderAlignment = XTPColumnAlignment.xtpAlignmentCenter;
            _columnAllowCheckbox.HeaderAlignment = XTPColumnAlignment.xtpAlignmentCenter;
            _columnDenyCheckbox.HeaderAlignment = XTPColumnAlignment.xtpAlignmentCenter;
            _effectiveRights.HeaderAlignment = XTPColumnAlignment.xtpAlignmentCenter;

            // Grouping by the application column turns the rows into one group row per application
            // with its records beneath; every row loop in this class skips those group rows.
            this.reportControl.GroupsOrder.Add(_columnApplication);
            this.reportControl.MultipleSelection = false;
        }

        /// <summary>
        /// Adds six items per record in ColumnIndex order: the action checkbox, the action text,
        /// the application name, then allow, deny and the effective rights cell, which has no
        /// checkbox and is not editable. The permission is kept in record.Tag, from which every
        /// other method reads it back.
        /// </summary>
        private void LoadData()
        {
            foreach (KeyValuePair<SecurityPermission, string> pair in SecurityPermissions.PermissionMap)
            {
                SecurityPermission permission = pair.Key;
                string action = pair.Value;

                ReportRecord record = this.reportControl.Records.Add();
                ReportRecordItem item = record.AddItem(string.Empty);

                item.HasCheckbox = true;
                item.Editable = true;
                record.AddItem(action);
                SecurityApplication application = EffectivePermissionsManager.GetSecurityApplication(permission);
                // The name comes from ApplicationMap; GetSecurityApplicationFromString later
                // searches the same map to turn it back into the enum value.
                string applicationStr = SecurityPermissions.ApplicationMap[application];
                ReportRecordItem group = record.AddItem(applicationStr);
                // This group caption is the application name. GroupsOrder on the application
                // column uses it to build one group per application. The context menu later reads
                // the same text back from the application column.
                group.GroupCaption = applicationStr;
                ReportRecordItem allowCheckbox = record.AddItem(string.Empty);
                allowCheckbox.HasCheckbox = true;
                allowCheckbox.Editable = true;
                allowCheckbox.Alignment = XTPColumnAlignment.xtpAlignmentIconCenter;
                ReportRecordItem denyCheckbox = record.AddItem(string.Empty);
                denyCheckbox.HasCheckbox = true;
                denyCheckbox.Editable = true;
                denyCheckbox.Alignment = XTPColumnAlignment.xtpAlignmentIconCenter;
                ReportRecordItem effectiveRights = record.AddItem(string.Empty);
                effectiveRights.HasCheckbox = false;
                effectiveRights.Editable = false;
                effectiveRights.Alignment = XTPColumnAlignment.xtpAlignmentIconCenter;
                record.Tag = permission;
            }

            // Set before Populate, so permission reads from here on see the new records.
            _initialized = true;
            this.reportControl.Populate();
        }

        /// <summary>
        /// Keeps allow and deny consistent with the permission link map when an allow or deny
        /// checkbox changes; other columns return at once. Ticking one side first clears the other
        /// side of the same record and runs this method for that change too. Then, when allow
        /// becomes checked or deny becomes unchecked, every record whose link list contains this
        /// permission is set to the same state; otherwise every permission in this permission's own
        /// link list is. Recursion happens only when a checkbox really changes, so records that
        /// already match end that branch.
        /// </summary>
        private void EnforcePermissionLinks(ReportRecordItem item)
        {
            if (!((item.Index == ColumnIndex.AllowCheckbox) ||
                (item.Index == ColumnIndex.DenyCheckbox)))
            {
                return;
            }

            SecurityPermission permission = (SecurityPermission)item.Record.Tag;
            // True for the allow column, false for the deny column.
            bool allowOverride = item.Index == ColumnIndex.AllowCheckbox;

            if (item.Checked) // Unselect opposite column
            {
                int oppositeColumn = allowOverride ? ColumnIndex.DenyCheckbox : ColumnIndex.AllowCheckbox;
                ReportRecordItem oppositeCheckbox = item.Record[oppositeColumn];
                if (oppositeCheckbox.Checked)
                {
                    oppositeCheckbox.Checked = false;
                    EnforcePermissionLinks(oppositeCheckbox);
                }
            }

            // Example: the user ticks Allow on P, and Q's link list holds P. Deny on P, if set, is
            // cleared first and that change clears Q's Deny. Here Checked equals allowOverride, so
            // Q's Allow is ticked and its own links are followed in turn.
            bool checkPermissions = item.Checked == allowOverride;
            if (checkPermissions)
            {
                // Restrictive to Permissive
                foreach (ReportRecord record in this.reportControl.Records)
                {
                    SecurityPermission subordinatePermission = (SecurityPermission)record.Tag;
                    if (SecurityPermissions.PermissionLinkMap.ContainsKey(subordinatePermission))
                    {
                        foreach (SecurityPermission checkPermission in SecurityPermissions.PermissionLinkMap[subordinatePermission])
                        {
                            // Only the first occurrence of this permission in a list matters; the
                            // break ends the scan of that list whether or not the item changed.
                            if (checkPermission == permission)
                            {
                                ReportRecordItem subordinateItem = record[item.Index];
                                if (subordinateItem.Checked == item.Checked)
                                {
                                    break;
                                }
                                else
                                {
                                    subordinateItem.Checked = item.Checked;
                                    EnforcePermissionLinks(subordinateItem);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Permissive to Restrictive
                if (SecurityPermissions.PermissionLinkMap.ContainsKey(permission))
                {
                    // Example: the user unticks Allow on P, and P's link list holds R, so R's
                    // Allow is unticked and R's own links are followed.
                    foreach (SecurityPermission restrictive in SecurityPermissions.PermissionLinkMap[permission])
                    {
                        foreach (ReportRecord record in this.reportControl.Records)
                        {
                            // LoadData adds one record per permission, so the break after the
                            // first matching record leaves no other record to check.
                            if (restrictive == (SecurityPermission)record.Tag)
                            {
                                ReportRecordItem subordinateItem = record[item.Index];
                                if (subordinateItem.Checked != item.Checked)
                                {
                                    subordinateItem.Checked = item.Checked;
                                    EnforcePermissionLinks(subordinateItem);
                                    break;
                                }
                                else
                                {
                                    break;
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// LoadBitmap takes a file name, so each resource bitmap is saved as BMP to a new temp
        /// file, loaded under the icon id that SetPermissions assigns, and the file is then
        /// deleted. GetTempFileName has already created an empty file, which OpenOrCreate opens and
        /// writes into.
        /// </summary>
        internal void AddEffectiveRightsIcons()
        {
            Bitmap iconAllow = Resources.OK1;
            Bitmap iconDeny = Resources.deny;
            string allowIconFile = Path.GetTempFileName();
            string denyIconFile = Path.GetTempFileName();

            using (FileStream stream = new FileStream(allowIconFile, FileMode.OpenOrCreate))
            {
                iconAllow.Save(stream, ImageFormat.Bmp);
            }
            using (FileStream stream = new FileStream(denyIconFile, FileMode.OpenOrCreate))
            {
                iconDeny.Save(stream, ImageFormat.Bmp);
            }

            reportControl.Icons.LoadBitmap(allowIconFile, EffectiveRightsIcons.allowAction, XTPImageState.xtpImageNormal);
            reportControl.Icons.LoadBitmap(denyIconFile, EffectiveRightsIcons.denyAction, XTPImageState.xtpImageNormal);

            File.Delete(allowIconFile);
            File.Delete(denyIconFile);
        }

        #endregion INITIALIZATION //////////////////////////////////////////////

        #region EVENT HANDLERS /////////////////////////////////////////////////

        private void PermissonReportControl_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs the link rules first so ItemChecked listeners see the grid after all linked boxes
        /// have been updated.
        /// </summary>
        private void reportControl_ItemCheck(object sender, _DReportControlEvents_ItemCheckEvent e)
        {
            EnforcePermissionLinks(e.item);
            this.ItemChecked(this, null);
        }

        /// <summary>
        /// Handles only right clicks, and only when ShowContextMenu is on and a menu is attached.
        /// The hit test decides which application the menu offers: a group row uses its first child
        /// record, an item uses its own record, and a hit with no row clears the selection and
        /// builds the menu without an application section. The menu is shown only for group and
        /// item hits, so clicks elsewhere show nothing.
        /// </summary>
        private void reportControl_MouseDownEvent(object sender, _DReportControlEvents_MouseDownEvent e)
        {
            if (!_showContextMenu)
            {
                return;
            }

            if (e.button == 2) // right click
            {
                if (this.reportControl.ContextMenuStrip == null)
                {
                    return;
                }

                this.reportControl.Focus();

                ReportHitTestInfo info = this.reportControl.HitTest(e.x, e.y);
                if (info != null)
                {
                    switch (info.ht)
                    {
                        case XTPReportHitTestInfoCode.xtpReportHitTestGroup:
                        case XTPReportHitTestInfoCode.xtpReportHitTestItem:
                            if (info.Row == null)
                            {
                                this.reportControl.SelectedRows.DeleteAll();
                                SetupContextMenu(String.Empty);
                            }
                            else if (info.Row.GroupRow)
                            {
                                // Row 0 of Childs is the first record under the group, and its
                                // application column holds the name shared by the whole group.
                                ReportRecord record = info.Row.Childs.get_Row(0).Record;
                                SetupContextMenu((string)record[ColumnIndex.Application].Value);
                            }
                            else
                            {
                                ReportRecord record = info.Row.Record;
                                SetupContextMenu((string)record[ColumnIndex.Application].Value);
                            }
                            break;
                        default:
                            break;
                    }

                    switch (info.ht)
                    {
                        case XTPReportHitTestInfoCode.xtpReportHitTestGroup:
                        case XTPReportHitTestInfoCode.xtpReportHitTestItem:
                            this.reportControl.ContextMenuStrip.Show(this.reportControl, e.x, e.y);
                            break;
                    }
                }
            }
        }

        #endregion EVENT HANDLERS //////////////////////////////////////////////

        #region METHODS ////////////////////////////////////////////////////////

        /// <summary>
        /// The full allow, deny, uncheck and reset menu appears only when both the allow and deny
        /// columns are visible. Otherwise the single action checkbox column is used and only check and
        /// uncheck are offered. The application name is stored for the click handlers, and an empty
        /// name leaves out the per-application section.
        /// </summary>
        private void SetupContextMenu(string application)
        {
            // The menu is rebuilt on every right click; clearing first keeps items and their click
            // handlers from piling up.
            this.contextMenu.Items.Clear();
            // Stored here because the click handlers get only a sender and event args; they read
            // the name back from this field.
            _application = application;

            if (this.reportControl.Columns.get_Column(ColumnIndex.AllowCheckbox).Visible && this.reportControl.Columns.get_Column(ColumnIndex.DenyCheckbox).Visible)
            {
                if (!String.IsNullOrEmpty(application))
                {
                    AddContextMenuDivider(this.contextMenu, String.Format(Resources.Application_Only, application));
                    AddContextMenuItem(this.contextMenu, Resources._AllowAll, this.AllowAllForApplication);
                    AddContextMenuItem(this.contextMenu, Resources._DenyAll, this.DenyAllForApplication);
                    AddContextMenuItem(this.contextMenu, Resources._UncheckAll, this.UncheckAllForApplication);
                    AddContextMenuItem(this.contextMenu, Resources._Reset_to_defaults, this.ResetToDefaultForApplication);
                    this.contextMenu.Items.Add(new ToolStripSeparator());
                }

                AddContextMenuDivider(this.contextMenu, Resources.All_Applications);
                AddContextMenuItem(this.contextMenu, Resources._AllowAll, this.AllowAll);
                AddContextMenuItem(this.contextMenu, Resources._DenyAll, this.DenyAll);
                AddContextMenuItem(this.contextMenu, Resources._UncheckAll, this.UncheckAll);
                AddContextMenuItem(this.contextMenu, Resources._Reset_to_defaults, this.ResetToDefault);
            }
            else
            {
                if (!String.IsNullOrEmpty(application))
                {
                    AddContextMenuDivider(this.contextMenu, String.Format(Resources.Application_Only, application));
                    AddContextMenuItem(this.contextMenu, Resources._CheckAll, this.AllowAllForApplication);
                    AddContextMenuItem(this.contextMenu, Resources._UncheckAll, this.UncheckAllForApplication);
                    this.contextMenu.Items.Add(new ToolStripSeparator());
                }

                AddContextMenuDivider(this.contextMenu, Resources.All_Applications);
                AddContextMenuItem(this.contextMenu, Resources._CheckAll, this.AllowAll);
                AddContextMenuItem(this.contextMenu, Resources._UncheckAll, this.UncheckAll);
            }
        }

        /// <summary>
        /// A bold label serves as a section heading; unlike the menu items it has no click handler.
        /// </summary>
        private void AddContextMenuDivider(ContextMenuStrip menu, string caption)
        {
            ToolStripLabel label = new ToolStripLabel(caption);
            label.Font = new Font(label.Font, FontStyle.Bold);
            menu.Items.Add(label);
        }

        private void AddContextMenuItem(ContextMenuStrip menu, string caption, EventHandler clickEvent)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(caption);
            item.Click += clickEvent;
            menu.Items.Add(item);
        }

        /// <summary>
        /// Does nothing without an application name. In two-column mode it ticks every allow box of
        /// the application and clears its deny boxes; in single mode it ticks the action checkbox
        /// column. These SetPermissions calls do not go through EnforcePermissionLinks. ItemChecked
        /// is raised, and Populate then shows the rows SetPermissions marked dirty.
        /// </summary>
        private void AllowAllForApplication(object sender, EventArgs ev)
        {
            if (String.IsNullOrEmpty(_application))
            {
                return;
            }

            if (this.reportControl.Columns.get_Column(ColumnIndex.AllowCheckbox).Visible && this.reportControl.Columns.get_Column(ColumnIndex.DenyCheckbox).Visible)
            {
                SetPermissions(GetSecurityApplicationFromString(_application), UInt32.MaxValue, ColumnIndex.AllowCheckbox);
                SetPermissions(GetSecurityApplicationFromString(_application), 0, ColumnIndex.DenyCheckbox);
            }
            else
            {
                SetPermissions(GetSecurityApplicationFromString(_application), UInt32.MaxValue, ColumnIndex.ActionCheckbox);
            }

            this.ItemChecked(this, null);
            Populate();
        }

        /// <summary>
        /// Works like AllowAllForApplication but for every SecurityApplication enum value, with no
        /// stored name needed; the visibility test is repeated for each value.
        /// </summary>
        private void AllowAll(object sender, EventArgs ev)
        {
            foreach (SecurityApplication application in Enum.GetValues(typeof(SecurityApplication)))
            {
                if (this.reportControl.Columns.get_Column(ColumnIndex.AllowCheckbox).Visible && this.reportControl.Columns.get_Column(ColumnIndex.DenyCheckbox).Visible)
                {
                    SetPermissions(application, UInt32.MaxValue, ColumnIndex.AllowCheckbox);
                    SetPermissions(application, 0, ColumnIndex.DenyCheckbox);
                }
                else
                {
                    SetPermissions(application, UInt32.MaxValue, ColumnIndex.ActionCheckbox);
                }
            }

            this.ItemChecked(this, null);
            Populate();
        }

        /// <summary>
        /// Ticks every deny box of the application first and then clears every allow box, the
        /// reverse of AllowAllForApplication in two-column mode.
        /// </summary>
        private void DenyAllForApplication(object sender, EventArgs ev)
        {
            if (String.IsNullOrEmpty(_application))
            {
                return;
            }
            SetPermissions(GetSecurityApplicationFromString(_application), UInt32.MaxValue, ColumnIndex.DenyCheckbox);
            SetPermissions(GetSecurityApplicationFromString(_application), 0, ColumnIndex.AllowCheckbox);
            this.ItemChecked(this, null);
            Populate();
        }

        /// <summary>
        /// Deny items are added to the menu only when both allow and deny columns are visible, so
        /// both columns are used without checking.
        /// </summary>
        private void DenyAll(object sender, EventArgs ev)
        {
            foreach (SecurityApplication application in Enum.GetValues(typeof(SecurityApplication)))
            {
                SetPermissions(application, UInt32.MaxValue, ColumnIndex.DenyCheckbox);
                SetPermissions(application, 0, ColumnIndex.AllowCheckbox);
            }
            this.ItemChecked(this, null);
            Populate();
        }

        /// <summary>
        /// Clears both columns in two-column mode or only the action checkbox column otherwise,
        /// then raises ItemChecked and repopulates.
        /// </summary>
        private void UncheckAllForApplication(object sender, EventArgs ev)
        {
            if (String.IsNullOrEmpty(_application))
            {
                return;
            }

            if (this.reportControl.Columns.get_Column(ColumnIndex.AllowCheckbox).Visible && this.reportControl.Columns.get_Column(ColumnIndex.DenyCheckbox).Visible)
            {
                SetPermissions(GetSecurityApplicationFromString(_application), 0, ColumnIndex.DenyCheckbox);
                SetPermissions(GetSecurityApplicationFromString(_application), 0, ColumnIndex.AllowCheckbox);
            }
            else
            {
                SetPermissions(GetSecurityApplicationFromString(_application), 0, ColumnIndex.ActionCheckbox);
            }

            this.ItemChecked(this, null);
            Populate();
        }

        /// <summary>
        /// Applies the UncheckAllForApplication rule to each SecurityApplication value.
        /// </summary>
        private void UncheckAll(object sender, EventArgs ev)
        {
            foreach (SecurityApplication application in Enum.GetValues(typeof(SecurityApplication)))
            {
                if (this.reportControl.Columns.get_Column(ColumnIndex.AllowCheckbox).Visible && this.reportControl.Columns.get_Column(ColumnIndex.DenyCheckbox).Visible)
                {
                    SetPermissions(application, 0, ColumnIndex.DenyCheckbox);
                    SetPermissions(application, 0, ColumnIndex.AllowCheckbox);
                }
                else
                {
                    SetPermissions(application, 0, ColumnIndex.ActionCheckbox);
                }
            }

            this.ItemChecked(this, null);
            Populate();
        }

        /// <summary>
        /// The default mask from SecurityPermissions goes into the allow column with the same bit
        /// test as SetPermissions, and deny is cleared, so a permission whose bit is missing from
        /// the default ends with neither box ticked.
        /// </summary>
        private void ResetToDefaultForApplication(object sender, EventArgs ev)
        {
            if (String.IsNullOrEmpty(_application))
            {
                return;
            }

            SecurityApplication application = GetSecurityApplicationFromString(_application);
            UInt32 permissions = SecurityPermissions.GetDefaultApplicationPermissions(application);

            SetPermissions(application, permissions, ColumnIndex.AllowCheckbox);
            SetPermissions(application, 0, ColumnIndex.DenyCheckbox);

            this.ItemChecked(this, null);
            Populate();
        }

        /// <summary>
        /// Applies the per-application reset to each SecurityApplication value, each with its own
        /// default mask.
        /// </summary>
        private void ResetToDefault(object sender, EventArgs ev)
        {
            foreach (SecurityApplication application in Enum.GetValues(typeof(SecurityApplication)))
            {
                UInt32 permissions = SecurityPermissions.GetDefaultApplicationPermissions(application);

                SetPermissions(application, permissions, ColumnIndex.AllowCheckbox);
                SetPermissions(application, 0, ColumnIndex.DenyCheckbox);
            }

            this.ItemChecked(this, null);
            Populate();
        }

        /// <summary>
        /// Searches ApplicationMap in order for the first entry whose name equals the given string
        /// exactly, using the ordinal comparison of string.Equals, and returns the enum value 0
        /// when none matches. Equals is called on the argument, so callers check for null or empty
        /// first. The name normally comes from the application column that LoadData filled from
        /// this same map.
        /// </summary>
        private SecurityApplication GetSecurityApplicationFromString(string application)
        {
            foreach (KeyValuePair<SecurityApplication, string> pair in SecurityPermissions.ApplicationMap)
            {
                if (application.Equals(pair.Value))
                {
                    return pair.Key;
                }
            }

            return 0;
        }

        #endregion METHODS /////////////////////////////////////////////////////

        #region COMPONENT DESIGNER /////////////////////////////////////////////

        /// <summary>
        /// The context menu is created with this container, so disposing the container disposes the
        /// menu.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        protected AxXtremeReportControl.AxReportControl reportControl;
        private System.Windows.Forms.ContextMenuStrip contextMenu;

        /// <summary>
        /// Disposes the component container only when disposing; the report control sits in
        /// Controls and is disposed by the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the report control and the context menu, restores the control's saved state and
        /// layout from resources, attaches the menu and hooks MouseDownEvent and ItemCheck to this
        /// class's handlers. It must run before InitializeControl, which uses reportControl.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PermissonReportControl));
            this.reportControl = new AxXtremeReportControl.AxReportControl();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.reportControl)).BeginInit();
            this.SuspendLayout();
            // 
            // reportControl
            // 
            this.reportControl.ContextMenuStrip = this.contextMenu;
            resources.ApplyResources(this.reportControl, "reportControl");
            this.reportControl.Name = "reportControl";
            this.reportControl.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("reportControl.OcxState")));
            this.reportControl.MouseDownEvent += new AxXtremeReportControl._DReportControlEvents_MouseDownEventHandler(this.reportControl_MouseDownEvent);
            this.reportControl.ItemCheck += new AxXtremeReportControl._DReportControlEvents_ItemCheckEventHandler(this.reportControl_ItemCheck);
            // 
            // contextMenu
            // 
            this.contextMenu.Name = "contextMenu";
            resources.ApplyResources(this.contextMenu, "contextMenu");
            // 
            // PermissonReportControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.reportControl);
            this.Name = "PermissonReportControl";
            this.Load += new System.EventHandler(this.PermissonReportControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.reportControl)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion COMPONENT DESIGNER //////////////////////////////////////////
    }
}
