/*
 * Shows which security permissions a chosen user or group effectively holds, one bitmask per
 * application, in a read-only report. On load, a background worker gathers account names from the
 * directory (when reachable) and from the local machine into an autocomplete list and a
 * name-to-lookup map. The combo box selection, the select dialog, leaving the combo box and a
 * typing debounce timer all resolve a name through that map and call
 * LoadEffectivePermissionsForUser. The map is locked on each access because the worker writes it
 * while the UI thread reads it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using Seagull.Security.Properties;


namespace Seagull.Security
{
	public class UsersEffectiveRightsForm : Form
	{
		#region Member Variables

		/// <summary>
		/// UTC tick count of the latest edit to the combo box text; zero means no edit is pending,
		/// and the timer tick then does nothing.
		/// </summary>
		private long _lastTextChange;
		private string _groupOrUserName = String.Empty;
		private SecurityManager _securityMan;
		private AutoCompleteStringCollection _autoCompleteUserList = new AutoCompleteStringCollection();
		/// <summary>
		/// Maps a display name to how the account is looked up: by SID for directory accounts and
		/// picked accounts that have one, otherwise by name. Insertions check ContainsKey first, so
		/// the first entry for a name is kept.
		/// </summary>
		private Dictionary<string, AccountInfo> _userNameToLookupValueCollection = new Dictionary<string, AccountInfo>();

		/// <summary>
		/// Fills the autocomplete list and the lookup map off the UI thread; cancellation is
		/// enabled so closing the form can stop the directory enumeration early.
		/// </summary>
		private BackgroundWorker _autoCompleteWorker = new BackgroundWorker();

		#endregion Member Variables

		#region Designer Variables

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private PermissonReportControl effectiveRightsReportControl;
		private System.Windows.Forms.Label groupUserNameLabel;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.Button closeButton;
		private System.Windows.Forms.Label informationLabel;
		private System.Windows.Forms.ComboBox groupUserNameComboBox;
		private System.Windows.Forms.Button selectButton;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		private System.Windows.Forms.Timer selectUserTimer;

		#endregion Designer Variables

		#region Constructors

		/// <summary>
		/// The report is set up for display only: the checkbox columns are hidden and just the
		/// effective rights column is shown. The worker is wired here but only started in the Load
		/// handler.
		/// </summary>
		public UsersEffectiveRightsForm(SecurityManager securityManager)
		{
			InitializeComponent();
			_securityMan = securityManager;
			this.effectiveRightsReportControl.ShowColumn(PermissonReportControl.ColumnIndex.ActionCheckbox, false);
			this.effectiveRightsReportControl.ShowColumn(PermissonReportControl.ColumnIndex.AllowCheckbox, false);
			this.effectiveRightsReportControl.ShowColumn(PermissonReportControl.ColumnIndex.DenyCheckbox, false);
			this.effectiveRightsReportControl.ShowColumn(PermissonReportControl.ColumnIndex.EffectiveRights, true);
            this.effectiveRightsReportControl.ShowContextMenu=false;
            this.effectiveRightsReportControl.AddEffectiveRightsIcons();
			this.effectiveRightsReportControl.InitializeReport();

			_autoCompleteWorker.WorkerReportsProgress = false;
			_autoCompleteWorker.WorkerSupportsCancellation = true;
			_autoCompleteWorker.DoWork += new DoWorkEventHandler(LoadAutoCompleteData);
			_autoCompleteWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_autoCompleteWorker_RunWorkerCompleted);
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Read in the Load handler, so it must be set before the form is shown to preselect a
		/// name.
		/// </summary>
		public string GroupOrUserName
		{
			get { return _groupOrUserName; }
			set { _groupOrUserName = value; }
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Runs on the worker thread. Cancellation is checked once per directory account, and any
		/// exception sets Cancel, so the completion handler leaves the autocomplete source unset.
		/// </summary>
		private void LoadAutoCompleteData(object sender, DoWorkEventArgs e)
		{
            
			try
			{
                // Look up users from AD if the machine is connected to an AD domain
                if (ActiveDirectoryManager.CanConnect())
                {
                    foreach (UserAccount userAccount in ActiveDirectoryManager.Find(""))
                    {
                        if (_autoCompleteWorker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                        _autoCompleteUserList.Add(userAccount.Name);
                        // Directory accounts are added first, so when a local account has the same
                        // name, the directory SID entry wins. The map is shared with the UI thread.
                        lock (_userNameToLookupValueCollection)
                        if (!_userNameToLookupValueCollection.ContainsKey(userAccount.Name))
                        {
                            _userNameToLookupValueCollection.Add(userAccount.Name, new AccountInfo(userAccount.SID, true));
                        }
                    }
                }


                // Look up local users.
                foreach (UserAccount userAccount in LocalAccountManager.Find(""))
                {
                    _autoCompleteUserList.Add(userAccount.Name);
                    lock (_userNameToLookupValueCollection)
                    if (!_userNameToLookupValueCollection.ContainsKey(userAccount.Name))
                    {
                        // Local accounts are looked up by name with BySID false, unlike directory
                        // accounts, which use their SID.
                        _userNameToLookupValueCollection.Add(userAccount.Name, new AccountInfo(userAccount.Name, false));
                    }
                }
			}
			catch (Exception)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Runs on the UI thread. The collected names become the suggestion source only when the
		/// worker was not cancelled, while the wait cursor is cleared in both cases.
		/// </summary>
		private void _autoCompleteWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (!e.Cancelled)
			{
				groupUserNameComboBox.AutoCompleteCustomSource = _autoCompleteUserList;
				groupUserNameComboBox.AutoCompleteMode = AutoCompleteMode.Suggest;
				groupUserNameComboBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
			}
			this.UseWaitCursor = false;
		}

		private void UsersEffectiveRightsForm_Load(object sender, EventArgs e)
		{
			// The wait cursor stays on until the worker completes.
			UseWaitCursor = true;

			_autoCompleteWorker.RunWorkerAsync();

			if (!String.IsNullOrEmpty(GroupOrUserName))
			{
				// IndexOf returns -1 when the name is not among the items. A match changes the
				// selection, and the SelectedIndexChanged handler then loads that account's
				// permissions.
				groupUserNameComboBox.SelectedIndex = groupUserNameComboBox.Items.IndexOf(GroupOrUserName);
			}
			this.effectiveRightsReportControl.ReadOnlyActionBoxes(PermissonReportControl.ColumnIndex.AllowCheckbox);
		}

		/// <summary>
		/// Asks the SecurityManager which of all known permissions the account holds, then ORs each
		/// granted permission's bit into its application's mask. For example, two grants in one
		/// application with bits 0x1 and 0x4 give 0x5. Any failure, such as a name missing from the
		/// map, clears the report instead.
		/// </summary>
		private void LoadEffectivePermissionsForUser(string user)
		{
			try
			{
				List<SecurityPermission> permissions = new List<SecurityPermission>();
                foreach (SecurityPermission securityPermission in SecurityPermissions.PermissionMap.Keys)
				{
					permissions.Add(securityPermission);
				}

				AccountInfo accountInfo;
				// The worker may still be adding entries while this runs.
				lock (_userNameToLookupValueCollection)
				accountInfo = _userNameToLookupValueCollection[user];
				List<SecurityPermission> effectivePermsList = _securityMan.HasPermissions(accountInfo.LookupValue, accountInfo.BySID, permissions) as List<SecurityPermission>;

				Dictionary<SecurityApplication, uint> permissionsDict = new Dictionary<SecurityApplication, uint>();
				// Every application starts at 0, so an application with no grants is reset in the
				// report rather than keeping the previous account's rights.
				foreach (SecurityApplication securityApplication in Enum.GetValues(typeof(SecurityApplication)))
				{
					permissionsDict.Add(securityApplication, 0);
				}

                foreach (SecurityPermission securityPermission in effectivePermsList)
				{
					permissionsDict[EffectivePermissionsManager.GetSecurityApplication(securityPermission)] |= EffectivePermissionsManager.GetPermissionBit(securityPermission);
				}

                foreach (SecurityApplication securityApplication in permissionsDict.Keys)
				{
                    effectiveRightsReportControl.SetPermissions(securityApplication, permissionsDict[securityApplication], PermissonReportControl.ColumnIndex.EffectiveRights);
				}
                effectiveRightsReportControl.Populate();
			}
			catch
			{
				effectiveRightsReportControl.ClearEffectivePermissions();
				effectiveRightsReportControl.Populate();
			}
		}

		/// <summary>
		/// Stops the worker before closing. The form closes with OK, overriding the Cancel result
		/// set on the button in the designer.
		/// </summary>
		private void closeButton_Click(object sender, EventArgs e)
		{

			if (_autoCompleteWorker.IsBusy)
			{
				_autoCompleteWorker.CancelAsync();
			}

			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// Registers a name with its lookup value and lists it in the combo box. A duplicate name
		/// makes Dictionary.Add throw; the exception is swallowed and the combo box is left
		/// unchanged.
		/// </summary>
		internal void AddUser(string name, string lookupValue, bool bySID)
		{
			try
			{
				lock (_userNameToLookupValueCollection)
				_userNameToLookupValueCollection.Add(name, new AccountInfo(lookupValue, bySID));
				groupUserNameComboBox.Items.Add(name);
			}
			catch
			{

			}
		}

		private void groupUserNameComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			string userName = groupUserNameComboBox.Items[groupUserNameComboBox.SelectedIndex] as string;
			LoadEffectivePermissionsForUser(userName);
			effectiveRightsReportControl.Update();
		}

		/// <summary>
		/// Opens a single-selection account picker and loads the rights of the first selected
		/// account.
		/// </summary>
		private void selectButton_Click(object sender, EventArgs e)
		{

			AddSecurityGroupForm addSecurityGroupForm = new AddSecurityGroupForm();
			addSecurityGroupForm.MultiSelect = false;
			addSecurityGroupForm.SetTitle(Resources.SelectUser);
			addSecurityGroupForm.SetDescription(Resources.SelectUserDescription);
			if (addSecurityGroupForm.ShowDialog(this) == DialogResult.OK)
			{
				UserAccount account = addSecurityGroupForm.SelectedAccounts[0];
				groupUserNameComboBox.Text = account.Name;
				if (!groupUserNameComboBox.Items.Contains(account.Name))
				{
					groupUserNameComboBox.Items.Add(account.Name);
				}
				lock (_userNameToLookupValueCollection)
				if (!_userNameToLookupValueCollection.ContainsKey(account.Name))
				{
					// Accounts without a SID are looked up by logon name. An entry already in the
					// map is kept as it is.
					if (String.IsNullOrEmpty(account.SID))
					{
						_userNameToLookupValueCollection.Add(account.Name, new AccountInfo(account.LogonName, false));
					}
					else
					{
						_userNameToLookupValueCollection.Add(account.Name, new AccountInfo(account.SID, true));
					}
				}
				LoadEffectivePermissionsForUser(account.Name);
				effectiveRightsReportControl.Update();
			}
		}

		/// <summary>
		/// Polled every 75 ms while the combo box has focus. It reloads only once the text has been
		/// unchanged for more than 0.5 s, then resets the stamp so the same edit is not loaded
		/// twice. For example, with edits at 0 s and 0.3 s, the reload happens on the first tick
		/// after 0.8 s.
		/// </summary>
		private void selectUserTimer_Tick(object sender, EventArgs e)
		{
			if (_lastTextChange == 0)
			{
				return;
			}
			long currentTime = DateTime.UtcNow.Ticks;
			if ((currentTime - _lastTextChange) > TimeSpan.FromSeconds(0.5).Ticks)
			{
				_lastTextChange = 0;
				LoadEffectivePermissionsForUser(groupUserNameComboBox.Text);
			}
		}

		private void groupUserNameComboBox_TextChanged(object sender, EventArgs e)
		{
			_lastTextChange = DateTime.UtcNow.Ticks;
		}

		private void groupUserNameComboBox_Enter(object sender, EventArgs e)
		{
            // Polling runs only while the combo box has focus; Leave stops it.
            selectUserTimer.Start();
		}

		private void groupUserNameComboBox_Leave(object sender, EventArgs e)
		{
			// Leaving loads the typed name at once, so the pending stamp is cleared.
			selectUserTimer.Stop();
			_lastTextChange = 0;
			string userName = groupUserNameComboBox.Text; 
			LoadEffectivePermissionsForUser(userName);
		}

		#endregion Methods

		#region Designer

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				// The components container owns the debounce timer, so disposing it disposes the
				// timer too.
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Every control starts with the wait cursor, which is cleared through the form when the
		/// worker completes. The combo box starts in Append mode and switches to Suggest with the
		/// custom source at that point.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UsersEffectiveRightsForm));
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.effectiveRightsReportControl = new PermissonReportControl();
			this.informationLabel = new System.Windows.Forms.Label();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.closeButton = new System.Windows.Forms.Button();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.selectButton = new System.Windows.Forms.Button();
			this.groupUserNameComboBox = new System.Windows.Forms.ComboBox();
			this.groupUserNameLabel = new System.Windows.Forms.Label();
			this.selectUserTimer = new System.Windows.Forms.Timer(this.components);
			this.tableLayoutPanel1.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.effectiveRightsReportControl, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.informationLabel, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 1);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.UseWaitCursor = true;
			// 
			// effectiveRightsReportControl
			// 
			this.effectiveRightsReportControl.ActionColumnWidth = 180;
			resources.ApplyResources(this.effectiveRightsReportControl, "effectiveRightsReportControl");
			this.effectiveRightsReportControl.Name = "effectiveRightsReportControl";
			this.effectiveRightsReportControl.ShowContextMenu = true;
			this.effectiveRightsReportControl.UseWaitCursor = true;
			// 
			// informationLabel
			// 
			resources.ApplyResources(this.informationLabel, "informationLabel");
			this.informationLabel.Name = "informationLabel";
			this.informationLabel.UseWaitCursor = true;
			// 
			// flowLayoutPanel1
			// 
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Controls.Add(this.closeButton);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.UseWaitCursor = true;
			// 
			// closeButton
			// 
			resources.ApplyResources(this.closeButton, "closeButton");
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeButton.Name = "closeButton";
			this.closeButton.UseVisualStyleBackColor = true;
			this.closeButton.UseWaitCursor = true;
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// tableLayoutPanel2
			// 
			resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
			this.tableLayoutPanel2.Controls.Add(this.selectButton, 2, 0);
			this.tableLayoutPanel2.Controls.Add(this.groupUserNameComboBox, 1, 0);
			this.tableLayoutPanel2.Controls.Add(this.groupUserNameLabel, 0, 0);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.UseWaitCursor = true;
			// 
			// selectButton
			// 
			resources.ApplyResources(this.selectButton, "selectButton");
			this.selectButton.Name = "selectButton";
			this.selectButton.UseVisualStyleBackColor = true;
			this.selectButton.UseWaitCursor = true;
			this.selectButton.Click += new System.EventHandler(this.selectButton_Click);
			// 
			// groupUserNameComboBox
			// 
			this.groupUserNameComboBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Append;
			resources.ApplyResources(this.groupUserNameComboBox, "groupUserNameComboBox");
			this.groupUserNameComboBox.FormattingEnabled = true;
			this.groupUserNameComboBox.Name = "groupUserNameComboBox";
			this.groupUserNameComboBox.UseWaitCursor = true;
			this.groupUserNameComboBox.SelectedIndexChanged += new System.EventHandler(this.groupUserNameComboBox_SelectedIndexChanged);
			this.groupUserNameComboBox.Leave += new System.EventHandler(this.groupUserNameComboBox_Leave);
			this.groupUserNameComboBox.Enter += new System.EventHandler(this.groupUserNameComboBox_Enter);
			this.groupUserNameComboBox.TextChanged += new System.EventHandler(this.groupUserNameComboBox_TextChanged);
			// 
			// groupUserNameLabel
			// 
			resources.ApplyResources(this.groupUserNameLabel, "groupUserNameLabel");
			this.groupUserNameLabel.Name = "groupUserNameLabel";
			this.groupUserNameLabel.UseWaitCursor = true;
			// 
			// selectUserTimer
			// 
			this.selectUserTimer.Interval = 75;
			this.selectUserTimer.Tick += new System.EventHandler(this.selectUserTimer_Tick);
			// 
			// UsersEffectiveRightsForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.closeButton;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "UsersEffectiveRightsForm";
			this.ShowIcon = false;
			this.UseWaitCursor = true;
			this.Load += new System.EventHandler(this.UsersEffectiveRightsForm_Load);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion Designer

		/// <summary>
		/// An immutable pair of the lookup string and whether it is a SID, passed unchanged to
		/// HasPermissions.
		/// </summary>
		private class AccountInfo
		{
			#region Member Variables
            private bool _bySID;
            private string _lookupValue = String.Empty;
			#endregion Member Variables
			public AccountInfo(string lookupValue, bool bySID)
			{
				_lookupValue = lookupValue;
				_bySID = bySID;
			}
			public string LookupValue
			{
				get { return _lookupValue; }
			}
			public bool BySID
			{
				get { return _bySID; }
			}
		}
	}
}
