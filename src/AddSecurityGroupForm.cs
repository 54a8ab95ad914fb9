/*
 * A modal account picker: Find, which Enter also runs because it is the accept button, clears the
 * list and refills it with the directory search results (when that search returns a list) followed
 * by the local account results, each row tagged with its account. OK stays disabled until a row is
 * selected and returns DialogResult.OK, after which callers read SelectedAccounts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Seagull.Security
{
    /// <summary>
    /// Finds accounts by the start of their name among the directory, built-in and local accounts,
    /// and returns the ones selected.
    /// </summary>
    internal class AddSecurityGroupForm : Form
    {
        private Label labelDescription;
        private Label labelName;
        private TextBox textBoxName;
        private Button buttonFind;
        private ListView listViewAccounts;
        private ColumnHeader columnName;
        private ColumnHeader columnType;
        private Button buttonOK;
        private Button buttonCancel;

        public AddSecurityGroupForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When false, only one row can be selected, so SelectedAccounts then holds at most one
        /// account.
        /// </summary>
        public bool MultiSelect
        {
            get { return listViewAccounts.MultiSelect; }
            set { listViewAccounts.MultiSelect = value; }
        }

        /// <summary>
        /// Builds a new list on each read from the Tag that buttonFind_Click stores on every row;
        /// it is empty when nothing is selected.
        /// </summary>
        public List<UserAccount> SelectedAccounts
        {
            get
            {
                List<UserAccount> accounts = new List<UserAccount>();
                foreach (ListViewItem item in listViewAccounts.SelectedItems)
                {
                    accounts.Add((UserAccount)item.Tag);
                }
                return accounts;
            }
        }

        public void SetTitle(string title)
        {
            Text = title;
        }

        public void SetDescription(string description)
        {
            labelDescription.Text = description;
        }

        private void buttonFind_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            listViewAccounts.Items.Clear();
            List<UserAccount> accounts = new List<UserAccount>();
            // A null result is skipped, so only local accounts are listed; the text goes to the
            // managers as typed, and an empty box lists every local account.
            List<UserAccount> directoryAccounts = ActiveDirectoryManager.Find(textBoxName.Text);
            if (directoryAccounts != null)
            {
                accounts.AddRange(directoryAccounts);
            }
            accounts.AddRange(LocalAccountManager.Find(textBoxName.Text));
            foreach (UserAccount account in accounts)
            {
                ListViewItem item = new ListViewItem(new string[] { account.Name, account.AccountType.ToString() });
                item.Tag = account;
                listViewAccounts.Items.Add(item);
            }
            Cursor.Current = Cursors.Default;
            // The list was just cleared, so any earlier selection is gone and this leaves OK
            // disabled until the user picks again.
            UpdateOK();
        }

        private void listViewAccounts_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateOK();
        }

        private void UpdateOK()
        {
            buttonOK.Enabled = listViewAccounts.SelectedItems.Count > 0;
        }

        private void InitializeComponent()
        {
            this.labelDescription = new Label();
            this.labelName = new Label();
            this.textBoxName = new TextBox();
            this.buttonFind = new Button();
            this.listViewAccounts = new ListView();
            this.columnName = new ColumnHeader();
            this.columnType = new ColumnHeader();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // labelDescription
            // 
            this.labelDescription.Location = new Point(12, 9);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new Size(400, 30);
            this.labelDescription.Text = "Enter the start of a user or group name and click Find.";
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new Point(12, 48);
            this.labelName.Name = "labelName";
            this.labelName.Text = "&Name:";
            // 
            // textBoxName
            // 
            this.textBoxName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxName.Location = new Point(70, 45);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new Size(261, 20);
            // 
            // buttonFind
            // 
            this.buttonFind.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonFind.Location = new Point(337, 43);
            this.buttonFind.Name = "buttonFind";
            this.buttonFind.Size = new Size(75, 23);
            this.buttonFind.Text = "&Find";
            this.buttonFind.UseVisualStyleBackColor = true;
            this.buttonFind.Click += new EventHandler(this.buttonFind_Click);
            // 
            // listViewAccounts
            // 
            this.listViewAccounts.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listViewAccounts.Columns.AddRange(new ColumnHeader[] { this.columnName, this.columnType });
            this.listViewAccounts.FullRowSelect = true;
            this.listViewAccounts.HideSelection = false;
            this.listViewAccounts.Location = new Point(12, 75);
            this.listViewAccounts.Name = "listViewAccounts";
            this.listViewAccounts.Size = new Size(400, 200);
            this.listViewAccounts.View = View.Details;
            this.listViewAccounts.SelectedIndexChanged += new EventHandler(this.listViewAccounts_SelectedIndexChanged);
            this.columnName.Text = "Name";
            this.columnName.Width = 280;
            this.columnType.Text = "Type";
            this.columnType.Width = 100;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new Point(256, 285);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(337, 285);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // AddSecurityGroupForm
            // 
            this.AcceptButton = this.buttonFind;
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(424, 320);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.buttonFind);
            this.Controls.Add(this.listViewAccounts);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddSecurityGroupForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Select Users or Groups";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
