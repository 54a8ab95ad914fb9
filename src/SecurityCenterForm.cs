/*
 * Dialog that shows one SecurityXmlDoc on tabs for user rights, logging, digital signatures and
 * encryption, whose pages edit the shared document and raise Modified. Changes are detected by
 * comparing the hash of the document's string form with the hash taken when the form opened or
 * last saved. OnModified refreshes the current hash and the Apply button, and Apply saves through
 * StorageManager only when the two hashes differ. At load, tabs for unlicensed features are
 * removed, except that a trial shows a notice in place of the encryption page.
 */
namespace Seagull.Security
{
    using Seagull.BtSystem.Support;
    using Seagull.Security.Logging;
    using Seagull.Security.Pages.DigitalSignatures;
    using Seagull.Security.Pages.Encryption;
    using Seagull.Security.Properties;
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    internal class SecurityCenterForm : Form
    {
        private IContainer components = null;
        private BtEdition _edition;
        /// <summary>
        /// Hash of the document text as of the last OnModified. It is compared with _oldHashCode,
        /// the hash at construction or at the last successful save, and equal hashes count as no
        /// change.
        /// </summary>
        private int _newHashCode = 0;
        private int _oldHashCode = 0;
        /// <summary>
        /// Null until the first load, where it is set from the storage method only if still null;
        /// it is set again after each successful save.
        /// </summary>
        private bool? _reloadLocalXml = null;
        private TableLayoutPanel BaseTableLayout;
        private Button buttonApply;
        private Button buttonCancel;
        private Button buttonHelp;
        private Button buttonModifySecurityStorage;
        private Button buttonOK;
        private DigitalSignaturePage digitalSignaturePage;
        private EncryptionPage encryptionPage;
        private FlowLayoutPanel layoutPanelButtons;
        private FlowLayoutPanel layoutPanelModifySecurityStorage;
        private TableLayoutPanel LayoutPanel;
        private LoggingPage loggingPage;
        private TabControl tabControl1;
        private TabPage tabDigitalSignatures;
        private TabPage tabEncryption;
        private TabPage tabLogging;
        private TabPage tabUserRights;
        private SecurityXmlDoc _xmlDoc;
        private UnlicensedFeaturePage unlicensedFeaturePage = new UnlicensedFeaturePage();
        private UserRightsPage userRightsPage;

        /// <summary>
        /// The document must not be null, since its text is hashed here to set the unchanged
        /// baseline.
        /// </summary>
        public SecurityCenterForm(SecurityXmlDoc xmlDoc, BtEdition edition)
        {
            this._xmlDoc = xmlDoc;
            this._edition = edition;
            this.InitializeComponent();
            this.userRightsPage.Modified += new ModifiedEventHandler(this.page_Modified);
            this.loggingPage.Modified += new ModifiedEventHandler(this.page_Modified);
            this.digitalSignaturePage.Modified += new ModifiedEventHandler(this.page_Modified);
            this.encryptionPage.Modified += new ModifiedEventHandler(this.page_Modified);
            this.Icon = Resources.SecurityCenterIcon;
            this._oldHashCode = this._xmlDoc.ToString().GetHashCode();
            this.unlicensedFeaturePage.Dock = DockStyle.Fill;
        }

        private void buttonApply_Click(object sender, EventArgs e)
        {
            this.Apply();
        }

        /// <summary>
        /// Opens the help topic that matches whichever tab is selected.
        /// </summary>
        private void buttonHelp_Click(object sender, EventArgs e)
        {
            if (this.tabControl1.SelectedTab == this.tabUserRights)
            {
                HelpUtility.ShowTopic(this, "SecCenterUserRightsPage.html");
            }
            else if (this.tabControl1.SelectedTab == this.tabLogging)
            {
                HelpUtility.ShowTopic(this, "SecCenterLoggingPage.html");
            }
            else if (this.tabControl1.SelectedTab == this.tabDigitalSignatures)
            {
                HelpUtility.ShowTopic(this, "SecCenterElectronicSignaturesPage.html");
            }
            else if (this.tabControl1.SelectedTab == this.tabEncryption)
            {
                HelpUtility.ShowTopic(this, "SecCenterEncryptionPage.html");
            }
        }

        private void buttonModifySecurityStorage_Click(object sender, EventArgs e)
        {
            ModifyStorageSecurityForm form = new ModifyStorageSecurityForm(false, this._edition);
            form.DataIn(this, this._xmlDoc);
            // When security has been switched off, the change is saved at once and, unless the save
            // fails and leaves it pending, the dialog closes with OK instead of leaving the other
            // tabs open.
            if (form.ShowDialog(this) == DialogResult.OK)
            {
                // Recomputes the hash so the Apply button and Apply itself see what the storage
                // dialog changed in the document.
                this.OnModified();
                if (!this._xmlDoc.Security.SecurityEnabled)
                {
                    this.Apply();
                    if (this._newHashCode == this._oldHashCode)
                    {
                        base.DialogResult = DialogResult.OK;
                        base.Close();
                    }
                }
            }
            form.Dispose();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // The form closes with OK once Apply has saved the change, or had none to save. A
            // failed save leaves the change pending and the form open.
            this.Apply();
            if (this._newHashCode == this._oldHashCode)
            {
                // Setting DialogResult on the modal form is what closes it; the OK button has no
                // DialogResult of its own.
                base.DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// LoadSecurityXmlDoc also runs this, with null arguments. It ends with OnModified, so
        /// Apply starts enabled only if the document text differs from the baseline.
        /// </summary>
        private void SecurityCenterForm_Load(object sender, EventArgs e)
        {
            if (!Licensing.IsFeatureLicensed(Licensing.SecurityFeature.Logging))
            {
                this.tabControl1.Controls.Remove(this.tabLogging);
            }
            if (!Licensing.IsFeatureLicensed(Licensing.SecurityFeature.DigitalSignatures))
            {
                this.tabControl1.Controls.Remove(this.tabDigitalSignatures);
            }
            if (!Licensing.IsFeatureLicensed(Licensing.SecurityFeature.Encryption))
            {
                if (Licensing.IsTrial)
                {
                    this.tabEncryption.Controls.Remove(this.encryptionPage);
                    this.tabEncryption.Controls.Add(this.unlicensedFeaturePage);
                    this.unlicensedFeaturePage.Message = Resources.ActivationRequired;
                }
                else
                {
                    this.tabControl1.Controls.Remove(this.tabEncryption);
                }
            }
            if (this._xmlDoc != null)
            {
                this.userRightsPage.DataIn(this._xmlDoc);
                this.loggingPage.DataIn(this._xmlDoc);
                this.digitalSignaturePage.DataIn(this._xmlDoc);
                this.encryptionPage.DataIn(this._xmlDoc);
                if (!this._reloadLocalXml.HasValue)
                {
                    this._reloadLocalXml = this._xmlDoc.SecurityStorage.Method == "Local";
                }
            }
            this.OnModified();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Does nothing when the hashes match. The baseline hash is updated only after both the
        /// save and the cache permission reset succeed, so if either throws, the message is shown
        /// and the change stays pending with Apply still enabled.
        /// </summary>
        private void Apply()
        {
            if (this._newHashCode != this._oldHashCode)
            {
                try
                {
                    StorageManager.Save(this._xmlDoc);
                    StorageManager.ResetCacheFilePermissions();
                    this.buttonApply.Enabled = false;
                    this._oldHashCode = this._newHashCode;
                    this._reloadLocalXml = this._xmlDoc.SecurityStorage.Method == "Local";
                }
                catch (Exception exception)
                {
                    SecurityMessage.Show(SecurityMessage.MsgNum.ErrorOnApply, exception.Message);
                }
            }
        }

        /// <summary>
        /// Cancel carries DialogResult.Cancel and closes the form without saving. OK has none, so
        /// whether the form closes on OK depends on its click handler.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SecurityCenterForm));
            this.BaseTableLayout = new TableLayoutPanel();
            this.LayoutPanel = new TableLayoutPanel();
            this.layoutPanelModifySecurityStorage = new FlowLayoutPanel();
            this.buttonModifySecurityStorage = new Button();
            this.layoutPanelButtons = new FlowLayoutPanel();
            this.buttonHelp = new Button();
            this.buttonCancel = new Button();
            this.buttonApply = new Button();
            this.buttonOK = new Button();
            this.tabControl1 = new TabControl();
            this.tabUserRights = new TabPage();
            this.userRightsPage = new UserRightsPage();
            this.tabLogging = new TabPage();
            this.loggingPage = new LoggingPage();
            this.tabDigitalSignatures = new TabPage();
            this.digitalSignaturePage = new DigitalSignaturePage();
            this.tabEncryption = new TabPage();
            this.encryptionPage = new EncryptionPage();
            this.BaseTableLayout.SuspendLayout();
            this.LayoutPanel.SuspendLayout();
            this.layoutPanelModifySecurityStorage.SuspendLayout();
            this.layoutPanelButtons.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabUserRights.SuspendLayout();
            this.tabLogging.SuspendLayout();
            this.tabDigitalSignatures.SuspendLayout();
            this.tabEncryption.SuspendLayout();
            base.SuspendLayout();
            resources.ApplyResources(this.BaseTableLayout, "BaseTableLayout");
            this.BaseTableLayout.Controls.Add(this.LayoutPanel, 0, 1);
            this.BaseTableLayout.Controls.Add(this.tabControl1, 0, 0);
            this.BaseTableLayout.Name = "BaseTableLayout";
            resources.ApplyResources(this.LayoutPanel, "LayoutPanel");
            this.LayoutPanel.Controls.Add(this.layoutPanelModifySecurityStorage, 0, 0);
            this.LayoutPanel.Controls.Add(this.layoutPanelButtons, 1, 0);
            this.LayoutPanel.Name = "LayoutPanel";
            this.layoutPanelModifySecurityStorage.Controls.Add(this.buttonModifySecurityStorage);
            resources.ApplyResources(this.layoutPanelModifySecurityStorage, "layoutPanelModifySecurityStorage");
            this.layoutPanelModifySecurityStorage.Name = "layoutPanelModifySecurityStorage";
            resources.ApplyResources(this.buttonModifySecurityStorage, "buttonModifySecurityStorage");
            this.buttonModifySecurityStorage.Name = "buttonModifySecurityStorage";
            this.buttonModifySecurityStorage.UseVisualStyleBackColor = true;
            this.buttonModifySecurityStorage.Click += new EventHandler(this.buttonModifySecurityStorage_Click);
            this.layoutPanelButtons.Controls.Add(this.buttonHelp);
            this.layoutPanelButtons.Controls.Add(this.buttonCancel);
            this.layoutPanelButtons.Controls.Add(this.buttonApply);
            this.layoutPanelButtons.Controls.Add(this.buttonOK);
            resources.ApplyResources(this.layoutPanelButtons, "layoutPanelButtons");
            this.layoutPanelButtons.Name = "layoutPanelButtons";
            resources.ApplyResources(this.buttonHelp, "buttonHelp");
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new EventHandler(this.buttonHelp_Click);
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.buttonApply, "buttonApply");
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.UseVisualStyleBackColor = true;
            this.buttonApply.Click += new EventHandler(this.buttonApply_Click);
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.tabControl1.Controls.Add(this.tabUserRights);
            this.tabControl1.Controls.Add(this.tabLogging);
            this.tabControl1.Controls.Add(this.tabDigitalSignatures);
            this.tabControl1.Controls.Add(this.tabEncryption);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.MinimumSize = new System.Drawing.Size(300, 300);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabUserRights.Controls.Add(this.userRightsPage);
            resources.ApplyResources(this.tabUserRights, "tabUserRights");
            this.tabUserRights.Name = "tabUserRights";
            this.tabUserRights.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.userRightsPage, "userRightsPage");
            this.userRightsPage.Name = "userRightsPage";
            this.tabLogging.Controls.Add(this.loggingPage);
            resources.ApplyResources(this.tabLogging, "tabLogging");
            this.tabLogging.Name = "tabLogging";
            this.tabLogging.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.loggingPage, "loggingPage");
            this.loggingPage.Name = "loggingPage";
            this.tabDigitalSignatures.Controls.Add(this.digitalSignaturePage);
            resources.ApplyResources(this.tabDigitalSignatures, "tabDigitalSignatures");
            this.tabDigitalSignatures.Name = "tabDigitalSignatures";
            this.tabDigitalSignatures.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.digitalSignaturePage, "digitalSignaturePage");
            this.digitalSignaturePage.Name = "digitalSignaturePage";
            this.tabEncryption.Controls.Add(this.encryptionPage);
            resources.ApplyResources(this.tabEncryption, "tabEncryption");
            this.tabEncryption.Name = "tabEncryption";
            this.tabEncryption.UseVisualStyleBackColor = true;
            resources.ApplyResources(this.encryptionPage, "encryptionPage");
            this.encryptionPage.Name = "encryptionPage";
            resources.ApplyResources(this, "$this");
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.BaseTableLayout);
            base.Name = "SecurityCenterForm";
            base.Load += new EventHandler(this.SecurityCenterForm_Load);
            this.BaseTableLayout.ResumeLayout(false);
            this.LayoutPanel.ResumeLayout(false);
            this.layoutPanelModifySecurityStorage.ResumeLayout(false);
            this.layoutPanelModifySecurityStorage.PerformLayout();
            this.layoutPanelButtons.ResumeLayout(false);
            this.layoutPanelButtons.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabUserRights.ResumeLayout(false);
            this.tabLogging.ResumeLayout(false);
            this.tabDigitalSignatures.ResumeLayout(false);
            this.tabEncryption.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Swaps in another document and reruns the load steps. The baseline hash is not retaken,
        /// so a document whose text differs from the one opened or last saved shows as modified.
        /// </summary>
        public void LoadSecurityXmlDoc(SecurityXmlDoc xmlDoc)
        {
            this._xmlDoc = xmlDoc;
            this.SecurityCenterForm_Load(null, null);
        }

        /// <summary>
        /// Runs after every page edit and at load; Apply is enabled exactly while the current text
        /// hash differs from the baseline.
        /// </summary>
        private void OnModified()
        {
            this._newHashCode = this._xmlDoc.ToString().GetHashCode();
            this.buttonApply.Enabled = this._newHashCode != this._oldHashCode;
        }

        private void page_Modified(object sender, EventArgs e)
        {
            this.OnModified();
        }

        /// <summary>
        /// Returns false when the storage method was never read, as when the form loaded without a
        /// document.
        /// </summary>
        public bool ReloadLocalXml
        {
            get
            {
                return this._reloadLocalXml.GetValueOrDefault(false);
            }
        }
    }
}
