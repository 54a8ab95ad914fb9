/*
 * Lists the accounts of a security document and, for the selected one, shows each application's
 * allow and deny bit masks as checkbox columns in a permission report. DataIn must come first,
 * because every handler works on the document it stores by reference. The list text is used as the
 * UserRights key, so selecting, removing and checking all find the account through it. A checkbox
 * change copies the masks straight back into the selected account's ApplicationRights; adding and
 * removing edit the UserRights dictionary directly, and each of these raises Modified.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Seagull.Security
{
    /// <summary>
    /// The User Rights tab: the accounts of the document and the allow and deny boxes of the one
    /// selected. Every change is written into that account's UserRightElement at once.
    /// </summary>
    internal class UserRightsPage : UserControl
    {
        private SecurityXmlDoc _xmlDoc;
        private Label labelAccounts;
        private ListBox listBoxAccounts;
        private Button buttonAdd;
        private Button buttonRemove;
        private Button buttonEffectiveRights;
        private PermissonReportControl permissionReportControl;

        public event ModifiedEventHandler Modified;

        public UserRightsPage()
        {
            InitializeComponent();
            this.permissionReportControl.InitializeReport();
            // Checkboxes start disabled because no account is selected until DataIn fills the
            // list.
            this.permissionReportControl.EnableCheckBoxes(false);
            this.permissionReportControl.ItemChecked += new EventHandler(this.permissionReportControl_ItemChecked);
        }

        public void DataIn(SecurityXmlDoc xmlDoc)
        {
            _xmlDoc = xmlDoc;
            // The list is rebuilt with nothing selected, so ShowSelectedAccount below disables
            // Remove and the checkboxes.
            listBoxAccounts.Items.Clear();
            foreach (UserRightElement ure in _xmlDoc.UserRights.Values)
            {
                // SelectedAccount later looks this text up as the UserRights key.
                listBoxAccounts.Items.Add(ure.Name);
            }
            ShowSelectedAccount();
        }

        private UserRightElement SelectedAccount
        {
            get
            {
                string name = listBoxAccounts.SelectedItem as string;
                // The list text doubles as the dictionary key; a name that is not a key would
                // throw KeyNotFoundException here.
                return name == null ? null : _xmlDoc.UserRights[name];
            }
        }

        private void ShowSelectedAccount()
        {
            UserRightElement ure = SelectedAccount;
            buttonRemove.Enabled = ure != null;
            // With no selection the checkboxes are disabled and the report is not refilled, so it
            // keeps what it showed last.
            permissionReportControl.EnableCheckBoxes(ure != null);
            if (ure != null)
            {
                foreach (SecurityApplication application in ure.Application.Keys)
                {
                    // Each application's Allow and Deny masks go into their own checkbox column,
                    // and Populate below redraws the report once for all of them.
                    permissionReportControl.SetPermissions(application, ure.Application[application].Allow, PermissonReportControl.ColumnIndex.AllowCheckbox);
                    permissionReportControl.SetPermissions(application, ure.Application[application].Deny, PermissonReportControl.ColumnIndex.DenyCheckbox);
                }
                permissionReportControl.Populate();
            }
        }

        private void OnModified()
        {
            if (Modified != null)
            {
                Modified(this, EventArgs.Empty);
            }
        }

        private void permissionReportControl_ItemChecked(object sender, EventArgs e)
        {
            UserRightElement ure = SelectedAccount;
            if (ure == null)
            {
                return;
            }
            // The handler receives no detail of which box changed, so the masks of every
            // application are rebuilt from the current checkbox states.
            foreach (SecurityApplication application in ure.Application.Keys)
            {
                ure.Application[application].Allow = permissionReportControl.GetPermissions(application, PermissonReportControl.ColumnIndex.AllowCheckbox);
                ure.Application[application].Deny = permissionReportControl.GetPermissions(application, PermissonReportControl.ColumnIndex.DenyCheckbox);
            }
            OnModified();
        }

        private void listBoxAccounts_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowSelectedAccount();
        }

        /// <summary>
        /// A new account starts with no rights. An account already listed is not added again.
        /// </summary>
        private void buttonAdd_Click(object sender, EventArgs e)
        {
            AddSecurityGroupForm addSecurityGroupForm = new AddSecurityGroupForm();
            // Several accounts can be chosen; each is selected in turn below, so the last one
            // chosen is the one shown.
            addSecurityGroupForm.MultiSelect = true;
            if (addSecurityGroupForm.ShowDialog(this) == DialogResult.OK)
            {
                foreach (UserAccount account in addSecurityGroupForm.SelectedAccounts)
                {
                    // The check uses the name alone; an account whose name is already a key, even
                    // from another domain, is only selected, not added.
                    if (!_xmlDoc.UserRights.ContainsKey(account.Name))
                    {
                        _xmlDoc.UserRights.Add(account.Name, new UserRightElement(account.Name, account.Domain, account.SID));
                        listBoxAccounts.Items.Add(account.Name);
                    }
                    listBoxAccounts.SelectedItem = account.Name;
                }
                // Raised after any OK, even when every chosen account was already listed.
                OnModified();
            }
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            UserRightElement ure = SelectedAccount;
            if (ure != null)
            {
                _xmlDoc.UserRights.Remove(ure.Name);
                // Removing the selected item leaves nothing selected, so ShowSelectedAccount then
                // disables Remove and the checkboxes.
                listBoxAccounts.Items.Remove(ure.Name);
                ShowSelectedAccount();
                OnModified();
            }
        }

        /// <summary>
        /// Accounts with a domain are looked up by SID, the others by name.
        /// </summary>
        private void buttonEffectiveRights_Click(object sender, EventArgs e)
        {
            // The form receives every account in the document, not just the selected one, and
            // opens on the selected one when there is one.
            UsersEffectiveRightsForm form = new UsersEffectiveRightsForm(new SecurityManager());
            foreach (UserRightElement ure in _xmlDoc.UserRights.Values)
            {
                if (String.IsNullOrEmpty(ure.Domain))
                {
                    // With no domain, the name itself serves as the lookup value.
                    form.AddUser(ure.Name, ure.Name, false);
                }
                else
                {
                    form.AddUser(ure.Name, ure.SID, true);
                }
            }
            if (SelectedAccount != null)
            {
                form.GroupOrUserName = SelectedAccount.Name;
            }
            form.ShowDialog(this);
        }

        private void InitializeComponent()
        {
            this.labelAccounts = new Label();
            this.listBoxAccounts = new ListBox();
            this.buttonAdd = new Button();
            this.buttonRemove = new Button();
            this.buttonEffectiveRights = new Button();
            this.permissionReportControl = new PermissonReportControl();
            this.SuspendLayout();
            // 
            // labelAccounts
            // 
            this.labelAccounts.AutoSize = true;
            this.labelAccounts.Location = new Point(3, 6);
            this.labelAccounts.Name = "labelAccounts";
            this.labelAccounts.Text = "&Users and groups:";
            // 
            // listBoxAccounts
            // 
            this.listBoxAccounts.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.listBoxAccounts.IntegralHeight = false;
            this.listBoxAccounts.Location = new Point(6, 24);
            this.listBoxAccounts.Name = "listBoxAccounts";
            this.listBoxAccounts.Size = new Size(278, 100);
            this.listBoxAccounts.SelectedIndexChanged += new EventHandler(this.listBoxAccounts_SelectedIndexChanged);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonAdd.Location = new Point(290, 24);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new Size(107, 23);
            this.buttonAdd.Text = "A&dd...";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);
            // 
            // buttonRemove
            // 
            this.buttonRemove.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonRemove.Location = new Point(290, 53);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new Size(107, 23);
            this.buttonRemove.Text = "&Remove";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new EventHandler(this.buttonRemove_Click);
            // 
            // buttonEffectiveRights
            // 
            this.buttonEffectiveRights.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonEffectiveRights.Location = new Point(290, 101);
            this.buttonEffectiveRights.Name = "buttonEffectiveRights";
            this.buttonEffectiveRights.Size = new Size(107, 23);
            this.buttonEffectiveRights.Text = "&Effective Rights...";
            this.buttonEffectiveRights.UseVisualStyleBackColor = true;
            this.buttonEffectiveRights.Click += new EventHandler(this.buttonEffectiveRights_Click);
            // 
            // permissionReportControl
            // 
            this.permissionReportControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.permissionReportControl.Location = new Point(6, 132);
            this.permissionReportControl.Name = "permissionReportControl";
            this.permissionReportControl.Size = new Size(391, 200);
            // 
            // UserRightsPage
            // 
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.labelAccounts);
            this.Controls.Add(this.listBoxAccounts);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonEffectiveRights);
            this.Controls.Add(this.permissionReportControl);
            this.Name = "UserRightsPage";
            this.Size = new Size(400, 335);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
