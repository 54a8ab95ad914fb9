/*
 * A modal dialog for choosing whether security is on and where its settings live: a local file, a
 * shared file or the system database, plus what happens on errors. DataIn loads the current
 * choices from a SecurityXmlDoc into the controls. UpdateRadioControls keeps control states in
 * step with the checkbox, the radio buttons and the edition. On OK, ValidateSettings checks the
 * chosen target and may read its rules into a new document. Apply then either writes the choices
 * into the current document or hands the imported one to the calling SecurityCenterForm.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using Seagull.BtSystem.Support;

namespace Seagull.Security
{
	internal class ModifyStorageSecurityForm : Form
    {
        /// <summary>
        /// Optional caller; when set, Apply passes imported documents to it instead of replacing
        /// _xmlDoc.
        /// </summary>
        SecurityCenterForm _configForm;
        /// <summary>
        /// The document being edited; XmlDoc returns it, and Apply writes storage choices into it.
        /// </summary>
        SecurityXmlDoc _xmlDoc;
        /// <summary>
        /// Set only by ValidateSharedFile after the user accepts rules read from an existing
        /// non-empty shared file; when non-null, Apply uses it instead of editing _xmlDoc.
        /// </summary>
        SecurityXmlDoc _sharedDoc;
        /// <summary>
        /// Set only by ValidateDatabase after the user accepts rules read from the database; used
        /// by Apply as _sharedDoc is.
        /// </summary>
        SecurityXmlDoc _dbDoc;
        /// <summary>
        /// The system database option is enabled only when this is BtEdition.Professional.
        /// </summary>
        BtEdition _edition;

        private IContainer components;
        private TableLayoutPanel layoutPanelStorage;
        private FlowLayoutPanel flowLayoutPanel1;
        private CheckBox checkBoxEnableSecurity;
        private GroupBox groupBoxStorage;
        private Label labelSharedFileName;
        private Label labelLocalFileName;
        private TextBox textBoxLocalFileName;
        private RadioButton radioButtonSystemDatabase;
        private RadioButton radioButtonSharedFile;
        private RadioButton radioButtonLocalFile;
        private Button buttonDatabaseSetup;
        private Button buttonBrowse;
        private TextBox textBoxSharedFileName;
        private FlowLayoutPanel flowLayoutPanel2;
        private Button buttonHelp;
        private Button buttonCancel;
        private Button buttonOK;
        private GroupBox errorHandlingGroupBox;
        private RadioButton errorHandlingUseCacheRadioButton;
        private RadioButton errorHandlingDenyRadioButton;
        private Label errorHandlingLabel;

        /// <summary>
        /// showInTaskbar sets both the icon and the taskbar entry. The local file path is shown
        /// read-only for reference.
        /// </summary>
        public ModifyStorageSecurityForm(bool showInTaskbar, BtEdition edition)
        {
            InitializeComponent();
            ShowIcon = showInTaskbar;
            ShowInTaskbar = showInTaskbar;
            Icon = Properties.Resources.SecurityCenterIcon;
            textBoxLocalFileName.Text = StorageManager.LocalFile;
            _edition = edition;
        }

		public SecurityXmlDoc XmlDoc
		{
			get { return _xmlDoc; }
		}

		/// <summary>
		/// Must be called before OK, because the validators and Apply read _xmlDoc. The strings
		/// must match exactly. An unmatched value keeps the current selection, which after
		/// InitializeComponent is Local and Deny_All.
		/// </summary>
		public void DataIn(SecurityCenterForm form, SecurityXmlDoc xmlDoc)
		{
			_configForm = form;
			_xmlDoc = xmlDoc;
            checkBoxEnableSecurity.Checked = _xmlDoc.Security.SecurityEnabled;
            groupBoxStorage.Enabled = _xmlDoc.Security.SecurityEnabled;
            textBoxSharedFileName.Text = _xmlDoc.SecurityStorage.FileName;
			switch (_xmlDoc.SecurityStorage.Method)
			{
				case "Local":
					radioButtonLocalFile.Checked = true;
					break;

				case "File":
					radioButtonSharedFile.Checked = true;
					break;

				case "Database":
					radioButtonSystemDatabase.Checked = true;
					break;
			}
			switch (_xmlDoc.SecurityStorage.ErrorHandling)
			{
				case "Deny_All":
					errorHandlingDenyRadioButton.Checked = true;
					break;

				case "Use_Cache":
					errorHandlingUseCacheRadioButton.Checked = true;
					break;
			}
            SystemDatabase.Refresh();
            UpdateRadioControls();
		}

        /// <summary>
        /// Called only after ValidateSettings succeeds, so _sharedDoc and _dbDoc reflect the
        /// current choice. Turning security off also forces Local storage. When an imported
        /// document is handed to _configForm, _xmlDoc is left as it was.
        /// </summary>
        void Apply()
		{
            _xmlDoc.Security.SecurityEnabled = checkBoxEnableSecurity.Checked;
			if (radioButtonLocalFile.Checked || !checkBoxEnableSecurity.Checked)
			{
				if (_xmlDoc.SecurityStorage.Method != "Local")
				{
					// The local document is reloaded only when switching away from a non-local
					// method and the caller asks for it through ReloadLocalXml.
					if (_configForm != null && _configForm.ReloadLocalXml)
					{
						_configForm.LoadSecurityXmlDoc(StorageManager.GetSecurityXmlDocument());
					}
					_xmlDoc.SecurityStorage.Method = "Local";
				}
			}
			else if (radioButtonSharedFile.Checked)
			{
				if (_sharedDoc != null)
				{
					if (_configForm != null)
					{
						_configForm.LoadSecurityXmlDoc(_sharedDoc);
					}
					else
					{
						_xmlDoc = _sharedDoc;
					}
				}
				else
				{
					// No imported document here: the file was just created, was empty, or is
					// already the configured shared file. So only the storage fields of the
					// current rules change.
					_xmlDoc.SecurityStorage.Method = "File";
					_xmlDoc.SecurityStorage.FileName = textBoxSharedFileName.Text;
					if (errorHandlingDenyRadioButton.Checked)
					{
						_xmlDoc.SecurityStorage.ErrorHandling = "Deny_All";
					}
					else
					{
						_xmlDoc.SecurityStorage.ErrorHandling = "Use_Cache";
					}
				}
			}
			else if (radioButtonSystemDatabase.Checked)
			{
				if (_dbDoc != null)
				{
					if (_configForm != null)
					{
						_configForm.LoadSecurityXmlDoc(_dbDoc);
					}
					else
					{
						_xmlDoc = _dbDoc;
					}
				}
				else
				{
                    // Reached when the method was already Database or the database held no
                    // settings; the current rules keep their content.
                    _xmlDoc.SecurityStorage.Method = "Database";
					if (errorHandlingDenyRadioButton.Checked)
					{
						_xmlDoc.SecurityStorage.ErrorHandling = "Deny_All";
					}
					else
					{
						_xmlDoc.SecurityStorage.ErrorHandling = "Use_Cache";
					}
				}
			}
		}

		/// <summary>
		/// Static, so the last browse folder is shared by every instance for the life of the
		/// process.
		/// </summary>
		static string _initialSharedFileDir;
		/// <summary>
		/// Runs again when the form is shown, so control states are right even if DataIn was not
		/// called.
		/// </summary>
		private void ModifyStorageSecurityForm_Load(object sender, EventArgs e)
		{
			UpdateRadioControls();
		}

		private void buttonDatabaseSetup_Click(object sender, EventArgs e)
		{
			// Passes this window's handle and the current UI culture name; the controls are
			// refreshed afterwards in case the setup changed the state.
			SystemDatabase.RunDatabaseSetup(Handle, Application.CurrentCulture.Name);
			UpdateRadioControls();
		}

		/// <summary>
		/// Nothing is applied and the dialog stays open if validation fails.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			if (!ValidateSettings()) return;

			Apply();
			DialogResult = DialogResult.OK;
			Close();
		}

		private void buttonHelp_Click(object sender, EventArgs e)
		{
			HelpUtility.ShowTopic(this, "SecCenterModifyStorageSecurityForm.html");
		}

		private void radioButton_CheckedChanged(object sender, EventArgs e)
		{
			UpdateRadioControls();
		}

		private void buttonBrowse_Click(object sender, EventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = Properties.Resources.XmlFileTypeFilter;
			openFileDialog.Title = Properties.Resources.SelectSharedFile;
			openFileDialog.CheckFileExists = false;
			// CreateSubKey opens the key or creates it if missing, so GetValue can be called
			// without a null check.
			RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Seagull Scientific\Security Center");
			_initialSharedFileDir = key.GetValue("Shared File Directory") as string;
			if (string.IsNullOrEmpty(_initialSharedFileDir))
			{
				// Falls back to the local file's folder when no folder has been saved.
				_initialSharedFileDir = Path.GetDirectoryName(StorageManager.LocalFile);
			}
            openFileDialog.InitialDirectory = _initialSharedFileDir;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
            	// Saves the process's current directory under the value read above, so the next
            	// Browse starts from it.
            	_initialSharedFileDir = Directory.GetCurrentDirectory();
            	key.SetValue("Shared File Directory", _initialSharedFileDir);
                textBoxSharedFileName.Text = openFileDialog.FileName;
            }
            key.Close();
            openFileDialog.Dispose();
		}

		private void checkBoxEnableSecurity_CheckedChanged(object sender, EventArgs e)
		{
			UpdateRadioControls();
		}

		/// <summary>
		/// Example: with security enabled, Shared File chosen and a non-Professional edition, the
		/// shared file name and Browse are enabled. The database option and its setup button stay
		/// disabled, and the error-handling group is enabled. Unchecking security disables
		/// everything in the storage group.
		/// </summary>
		private void UpdateRadioControls()
		{
			groupBoxStorage.Enabled = checkBoxEnableSecurity.Checked;
			radioButtonLocalFile.Enabled = checkBoxEnableSecurity.Checked;
			labelLocalFileName.Enabled = radioButtonLocalFile.Enabled && radioButtonLocalFile.Checked;
			textBoxLocalFileName.Enabled = radioButtonLocalFile.Enabled && radioButtonLocalFile.Checked;
			radioButtonSharedFile.Enabled = checkBoxEnableSecurity.Checked;
			labelSharedFileName.Enabled = radioButtonSharedFile.Enabled && radioButtonSharedFile.Checked;
			textBoxSharedFileName.Enabled = radioButtonSharedFile.Enabled && radioButtonSharedFile.Checked;
			buttonBrowse.Enabled = radioButtonSharedFile.Enabled && radioButtonSharedFile.Checked;
            radioButtonSystemDatabase.Enabled = checkBoxEnableSecurity.Checked && _edition == BtEdition.Professional;
            buttonDatabaseSetup.Enabled = checkBoxEnableSecurity.Checked && _edition == BtEdition.Professional && radioButtonSystemDatabase.Checked;
			errorHandlingGroupBox.Enabled = checkBoxEnableSecurity.Checked && (radioButtonSharedFile.Checked || radioButtonSystemDatabase.Checked);
		}

		/// <summary>
		/// The &amp;&amp; stops at the first failure. Because the storage radios are exclusive, at
		/// most one validator does real work.
		/// </summary>
		private bool ValidateSettings()
		{
			Cursor.Current = Cursors.WaitCursor;
			bool valid = ValidateSharedFile() && ValidateDatabase();
			Cursor.Current = Cursors.Default;
			return valid;
		}

		/// <summary>
		/// Checks run only when the shared file name or the method differs from what the document
		/// already has. A new target must be an absolute path that is not the local file. A missing
		/// file is created empty and accepted. A non-empty file must parse, and the user must
		/// confirm using its rules.
		/// </summary>
		private bool ValidateSharedFile()
		{
			if (!radioButtonSharedFile.Checked) return true;

			string fileName = textBoxSharedFileName.Text;
			if (!fileName.EqualInvariantCultureIgnoreCase(_xmlDoc.SecurityStorage.FileName) || _xmlDoc.SecurityStorage.Method != "File")
			{
				FileInfo fileInfo = null;
				try
				{
					// A relative name such as "rules.xml" is sent to the same catch as a bad path,
					// so both show MSG1003.
					if (!Path.IsPathRooted(fileName))
					{
						throw new Exception();
					}
					fileInfo = new FileInfo(fileName);
				}
				catch
				{
                    SecurityMessage.Show(SecurityMessage.MsgNum.MSG1003, fileName);
                    return false;
				}
                if (fileName.EqualInvariantCultureIgnoreCase(StorageManager.LocalFile))
                {
                    SecurityMessage.Show(SecurityMessage.MsgNum.MSG1012, Properties.Resources.ErrorLocalSelected);
                    return false;
                }
                try
				{
					if (!fileInfo.Exists)
					{
						FileStream fs = null;
						try
						{
							// Opening for write creates the file and proves it is writable; the
							// stream is only disposed.
							fs = File.OpenWrite(fileName);
						}
						finally
						{
							if (fs != null)
							{
								fs.Dispose();
							}
						}
                        SecurityMessage.Show(SecurityMessage.MsgNum.MSG1000, fileName);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    SecurityMessage.Show(SecurityMessage.MsgNum.MSG1007, ex.Message);
                    return false;
                }
				// An existing empty file falls through to return true with no imported document,
				// so Apply treats it like a new file.
				if (fileInfo.Length > 0)
				{
					string msg = null;
					SecurityXmlDoc doc = StorageManager.GetSecurityXmlFile(fileName, ref msg);
					if (doc == null)
					{
	                    SecurityMessage.Show(SecurityMessage.MsgNum.MSG1002, msg);
                        return false;
                    }
                    if (SecurityMessage.Show(SecurityMessage.MsgNum.MSG1001, fileName) != DialogResult.Yes)
                    {
                        return false;
                    }
					// The imported rules take this dialog's storage settings, so they point back
					// at the file they came from.
					doc.Security.SecurityEnabled = true;
					doc.SecurityStorage.Method = "File";
					doc.SecurityStorage.FileName = fileName;
					if (errorHandlingDenyRadioButton.Checked)
					{
						doc.SecurityStorage.ErrorHandling = "Deny_All";
					}
					else
					{
						doc.SecurityStorage.ErrorHandling = "Use_Cache";
					}
					_sharedDoc = doc;
				}
			}
			return true;
		}


		/// <summary>
		/// Runs only when switching to Database from another method. The database must be
		/// configured and reachable. If it holds no settings, MSG1009 is shown but validation
		/// passes, and Apply keeps the current rules.
		/// </summary>
		private bool ValidateDatabase()
		{
			if (!radioButtonSystemDatabase.Checked) return true;

			if (_xmlDoc.SecurityStorage.Method != "Database")
			{
				string msg = null;
				if (SystemDatabase.Configured)
				{
					if (!SystemDatabase.CanConnect(ref msg))
					{
                        SecurityMessage.Show(SecurityMessage.MsgNum.MSG1008, msg);
                        return false;
                    }
					if (!SystemDatabase.HasSettings)
					{
						SecurityMessage.Show(SecurityMessage.MsgNum.MSG1009);
						return true;
					}
					SecurityXmlDoc doc = SystemDatabase.GetSecurityXmlDocument(ref msg);
                    if (doc == null)
                    {
	                    SecurityMessage.Show(SecurityMessage.MsgNum.MSG1010, msg);
                        return false;
                    }
					if (SecurityMessage.Show(SecurityMessage.MsgNum.MSG1011) != DialogResult.Yes)
					{
						return false;
					}
					// As for a shared file, the imported rules take this dialog's storage choices.
					doc.Security.SecurityEnabled = true;
					doc.SecurityStorage.Method = "Database";
					if (errorHandlingDenyRadioButton.Checked)
					{
						doc.SecurityStorage.ErrorHandling = "Deny_All";
					}
					else
					{
						doc.SecurityStorage.ErrorHandling = "Use_Cache";
					}
					_dbDoc = doc;
				}
				else
				{
                    SecurityMessage.Show(SecurityMessage.MsgNum.MSG1013);
                    return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Releases designer components, then the form's own resources.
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
		/// Designer layout. Local storage and Deny_All start checked. Cancel closes with
		/// DialogResult.Cancel without calling Apply. All five radio buttons, including the
		/// error-handling pair, raise radioButton_CheckedChanged.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ModifyStorageSecurityForm));
			this.layoutPanelStorage = new TableLayoutPanel();
			this.flowLayoutPanel1 = new FlowLayoutPanel();
			this.checkBoxEnableSecurity = new CheckBox();
			this.groupBoxStorage = new GroupBox();
			this.buttonDatabaseSetup = new Button();
			this.buttonBrowse = new Button();
			this.textBoxSharedFileName = new TextBox();
			this.labelSharedFileName = new Label();
			this.labelLocalFileName = new Label();
			this.textBoxLocalFileName = new TextBox();
			this.radioButtonSystemDatabase = new RadioButton();
			this.radioButtonSharedFile = new RadioButton();
			this.radioButtonLocalFile = new RadioButton();
			this.flowLayoutPanel2 = new FlowLayoutPanel();
			this.buttonHelp = new Button();
			this.buttonCancel = new Button();
			this.buttonOK = new Button();
			this.errorHandlingGroupBox = new GroupBox();
			this.errorHandlingLabel = new Label();
			this.errorHandlingUseCacheRadioButton = new RadioButton();
			this.errorHandlingDenyRadioButton = new RadioButton();
			this.layoutPanelStorage.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.groupBoxStorage.SuspendLayout();
			this.flowLayoutPanel2.SuspendLayout();
			this.errorHandlingGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// layoutPanelStorage
			// 
			resources.ApplyResources(this.layoutPanelStorage, "layoutPanelStorage");
			this.layoutPanelStorage.Controls.Add(this.flowLayoutPanel1, 0, 0);
			this.layoutPanelStorage.Controls.Add(this.groupBoxStorage, 0, 1);
			this.layoutPanelStorage.Controls.Add(this.flowLayoutPanel2, 0, 3);
			this.layoutPanelStorage.Controls.Add(this.errorHandlingGroupBox, 0, 2);
			this.layoutPanelStorage.Name = "layoutPanelStorage";
			// 
			// flowLayoutPanel1
			// 
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Controls.Add(this.checkBoxEnableSecurity);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// checkBoxEnableSecurity
			// 
			resources.ApplyResources(this.checkBoxEnableSecurity, "checkBoxEnableSecurity");
			this.checkBoxEnableSecurity.Name = "checkBoxEnableSecurity";
			this.checkBoxEnableSecurity.UseVisualStyleBackColor = true;
			this.checkBoxEnableSecurity.CheckedChanged += new EventHandler(this.checkBoxEnableSecurity_CheckedChanged);
			// 
			// groupBoxStorage
			// 
			this.groupBoxStorage.Controls.Add(this.buttonDatabaseSetup);
			this.groupBoxStorage.Controls.Add(this.buttonBrowse);
			this.groupBoxStorage.Controls.Add(this.textBoxSharedFileName);
			this.groupBoxStorage.Controls.Add(this.labelSharedFileName);
			this.groupBoxStorage.Controls.Add(this.labelLocalFileName);
			this.groupBoxStorage.Controls.Add(this.textBoxLocalFileName);
			this.groupBoxStorage.Controls.Add(this.radioButtonSystemDatabase);
			this.groupBoxStorage.Controls.Add(this.radioButtonSharedFile);
			this.groupBoxStorage.Controls.Add(this.radioButtonLocalFile);
			resources.ApplyResources(this.groupBoxStorage, "groupBoxStorage");
			this.groupBoxStorage.Name = "groupBoxStorage";
			this.groupBoxStorage.TabStop = false;
			// 
			// buttonDatabaseSetup
			// 
			resources.ApplyResources(this.buttonDatabaseSetup, "buttonDatabaseSetup");
			this.buttonDatabaseSetup.Name = "buttonDatabaseSetup";
			this.buttonDatabaseSetup.UseVisualStyleBackColor = true;
			this.buttonDatabaseSetup.Click += new EventHandler(this.buttonDatabaseSetup_Click);
			// 
			// buttonBrowse
			// 
			resources.ApplyResources(this.buttonBrowse, "buttonBrowse");
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.UseVisualStyleBackColor = true;
			this.buttonBrowse.Click += new EventHandler(this.buttonBrowse_Click);
			// 
			// textBoxSharedFileName
			// 
			resources.ApplyResources(this.textBoxSharedFileName, "textBoxSharedFileName");
			this.textBoxSharedFileName.Name = "textBoxSharedFileName";
			// 
			// labelSharedFileName
			// 
			resources.ApplyResources(this.labelSharedFileName, "labelSharedFileName");
			this.labelSharedFileName.Name = "labelSharedFileName";
			// 
			// labelLocalFileName
			// 
			resources.ApplyResources(this.labelLocalFileName, "labelLocalFileName");
			this.labelLocalFileName.Name = "labelLocalFileName";
			// 
			// textBoxLocalFileName
			// 
			resources.ApplyResources(this.textBoxLocalFileName, "textBoxLocalFileName");
			this.textBoxLocalFileName.Name = "textBoxLocalFileName";
			this.textBoxLocalFileName.ReadOnly = true;
			// 
			// radioButtonSystemDatabase
			// 
			resources.ApplyResources(this.radioButtonSystemDatabase, "radioButtonSystemDatabase");
			this.radioButtonSystemDatabase.Name = "radioButtonSystemDatabase";
			this.radioButtonSystemDatabase.UseVisualStyleBackColor = true;
			this.radioButtonSystemDatabase.CheckedChanged += new EventHandler(this.radioButton_CheckedChanged);
			// 
			// radioButtonSharedFile
			// 
			resources.ApplyResources(this.radioButtonSharedFile, "radioButtonSharedFile");
			this.radioButtonSharedFile.Name = "radioButtonSharedFile";
			this.radioButtonSharedFile.UseVisualStyleBackColor = true;
			this.radioButtonSharedFile.CheckedChanged += new EventHandler(this.radioButton_CheckedChanged);
			// 
			// radioButtonLocalFile
			// 
			resources.ApplyResources(this.radioButtonLocalFile, "radioButtonLocalFile");
			this.radioButtonLocalFile.Checked = true;
			this.radioButtonLocalFile.Name = "radioButtonLocalFile";
			this.radioButtonLocalFile.TabStop = true;
			this.radioButtonLocalFile.UseVisualStyleBackColor = true;
			this.radioButtonLocalFile.CheckedChanged += new EventHandler(this.radioButton_CheckedChanged);
			// 
			// flowLayoutPanel2
			// 
			this.flowLayoutPanel2.Controls.Add(this.buttonHelp);
			this.flowLayoutPanel2.Controls.Add(this.buttonCancel);
			this.flowLayoutPanel2.Controls.Add(this.buttonOK);
			resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
			this.flowLayoutPanel2.Name = "flowLayoutPanel2";
			// 
			// buttonHelp
			// 
			resources.ApplyResources(this.buttonHelp, "buttonHelp");
			this.buttonHelp.Name = "buttonHelp";
			this.buttonHelp.UseVisualStyleBackColor = true;
			this.buttonHelp.Click += new EventHandler(this.buttonHelp_Click);
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
			// 
			// errorHandlingGroupBox
			// 
			this.errorHandlingGroupBox.Controls.Add(this.errorHandlingLabel);
			this.errorHandlingGroupBox.Controls.Add(this.errorHandlingUseCacheRadioButton);
			this.errorHandlingGroupBox.Controls.Add(this.errorHandlingDenyRadioButton);
			resources.ApplyResources(this.errorHandlingGroupBox, "errorHandlingGroupBox");
			this.errorHandlingGroupBox.Name = "errorHandlingGroupBox";
			this.errorHandlingGroupBox.TabStop = false;
			// 
			// errorHandlingLabel
			// 
			resources.ApplyResources(this.errorHandlingLabel, "errorHandlingLabel");
			this.errorHandlingLabel.Name = "errorHandlingLabel";
			// 
			// errorHandlingUseCacheRadioButton
			// 
			resources.ApplyResources(this.errorHandlingUseCacheRadioButton, "errorHandlingUseCacheRadioButton");
			this.errorHandlingUseCacheRadioButton.Name = "errorHandlingUseCacheRadioButton";
			this.errorHandlingUseCacheRadioButton.UseVisualStyleBackColor = true;
			this.errorHandlingUseCacheRadioButton.CheckedChanged += new EventHandler(this.radioButton_CheckedChanged);
			// 
			// errorHandlingDenyRadioButton
			// 
			resources.ApplyResources(this.errorHandlingDenyRadioButton, "errorHandlingDenyRadioButton");
			this.errorHandlingDenyRadioButton.Checked = true;
			this.errorHandlingDenyRadioButton.Name = "errorHandlingDenyRadioButton";
			this.errorHandlingDenyRadioButton.TabStop = true;
			this.errorHandlingDenyRadioButton.UseVisualStyleBackColor = true;
			this.errorHandlingDenyRadioButton.CheckedChanged += new EventHandler(this.radioButton_CheckedChanged);
			// 
			// ModifyStorageSecurityForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.layoutPanelStorage);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ModifyStorageSecurityForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Load += new EventHandler(this.ModifyStorageSecurityForm_Load);
			this.layoutPanelStorage.ResumeLayout(false);
			this.layoutPanelStorage.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.groupBoxStorage.ResumeLayout(false);
			this.groupBoxStorage.PerformLayout();
			this.flowLayoutPanel2.ResumeLayout(false);
			this.flowLayoutPanel2.PerformLayout();
			this.errorHandlingGroupBox.ResumeLayout(false);
			this.errorHandlingGroupBox.PerformLayout();
			this.ResumeLayout(false);
		}
    }
}
