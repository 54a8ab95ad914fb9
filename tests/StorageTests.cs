/*
 * Tests where security settings are kept: in the local file, in a shared file, or in the system
 * database. Each test drives the Security Center and the Modify Security Storage dialog through
 * Ui, and reads the result back through StorageManager. The dialogs and message boxes are modal,
 * so each answer is queued with Ui.When or Ui.Answer before the click that opens them, and checked
 * after that click returns. Each test starts with no local settings file and an empty temporary
 * folder, and Dispose removes that folder again.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Npgsql;
using Seagull.BtSystem.Support;
using Xunit;

namespace Seagull.Security.Tests
{
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// Points at a local PostgreSQL server, which the system database tests need to be running.
        /// </summary>
        private const string ConnectionString = "Host=localhost;Username=postgres;Password=security;Database=postgres";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty folder.
        /// </summary>
        private string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public StorageTests()
        {
            // Deletes any local settings file and reloads the cache, so no test sees settings
            // saved by an earlier one.
            Ui.ResetStorage();
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Deletes recursively, so the shared file and anything else written into the folder go
            // with it.
            Directory.Delete(_folder, true);
            // One test puts a directory where the local file belongs so that the file cannot be
            // written. If that test stops before removing it, this keeps the directory from
            // breaking later tests.
            if (Directory.Exists(StorageManager.LocalFile))
            {
                Directory.Delete(StorageManager.LocalFile);
            }
        }

        private string Shared
        {
            get { return Path.Combine(_folder, "shared.xml"); }
        }

        private static SecurityXmlDoc RootMayPrint()
        {
            // Security is on and only root holds a right, the Printing allow value 1, which the
            // tests can recognise when they read the settings back.
            SecurityXmlDoc doc = new SecurityXmlDoc();
            doc.Security.SecurityEnabled = true;
            doc.UserRights.Add("root", new UserRightElement("root", "", ""));
            doc.UserRights["root"].Application[SecurityApplication.Printing].Allow = 1;
            return doc;
        }

        /// <summary>
        /// Clicks OK in the storage dialog and answers a message box, if one comes, with answer.
        /// Gives the message shown, or null.
        /// </summary>
        private static string PressOK(Form dialog, string answer)
        {
            // The answer is queued before the click because the click does not return until the
            // message box closes. Stopping the timer afterwards keeps an answer that was never
            // used from catching a later box. If no box came, Seen stays false and null is
            // returned.
            Ui.Pending box = Ui.Answer(answer);
            Ui.Click(dialog, "buttonOK");
            box.Timer.Stop();
            return box.Seen ? box.Text : null;
        }

        /// <summary>
        /// Opens Modify Security Storage from the Security Center, with security on and the shared
        /// file named, then runs act on the dialog.
        /// </summary>
        private static SecurityCenterForm ModifyStorage(string sharedFile, Action<Form> act)
        {
            // Starts from whatever settings StorageManager gives at this point, which is often
            // nothing after ResetStorage.
            SecurityCenterForm form = new SecurityCenterForm(StorageManager.GetSecurityXmlDocument(), Licensing.Edition);
            form.Show();
            // Registered before the click, because the storage dialog is modal and Click at the
            // end only returns once the dialog closes.
            Ui.Pending storage = Ui.When("ModifyStorageSecurityForm", dialog =>
            {
                Ui.Get<CheckBox>(dialog, "checkBoxEnableSecurity").Checked = true;
                Ui.Get<RadioButton>(dialog, "radioButtonSharedFile").Checked = true;
                Ui.Get<TextBox>(dialog, "textBoxSharedFileName").Text = sharedFile;
                act(dialog);
                // When act leaves the dialog open, for example after a refused name, Cancel closes
                // it so that the click below can return.
                if (dialog.Visible)
                {
                    Ui.Click(dialog, "buttonCancel");
                }
            });
            Ui.Click(form, "buttonModifySecurityStorage");
            // Rethrows an assertion that failed inside act, and fails the test if the dialog never
            // appeared.
            storage.Check();
            // The form is still shown, and the caller must dispose it.
            return form;
        }

        [Fact]
        public void SharedFileChecksRefuseBadNames()
        {
            // The content is not a settings document, so the full path gets past the name checks
            // and fails only when the file is read.
            File.WriteAllText(Shared, "not a security document");
            string[] messages = new string[3];
            bool stayedOpen = true;
            // Three names are tried in one dialog: a bare name with no folder, the local settings
            // path, and an unreadable file. Each refusal leaves the dialog open for the next
            // attempt.
            ModifyStorage("shared.xml", dialog =>
            {
                messages[0] = PressOK(dialog, "OK");
                Ui.Get<TextBox>(dialog, "textBoxSharedFileName").Text = StorageManager.LocalFile;
                messages[1] = PressOK(dialog, "OK");
                Ui.Get<TextBox>(dialog, "textBoxSharedFileName").Text = Shared;
                messages[2] = PressOK(dialog, "OK");
                stayedOpen = dialog.Visible;
            }).Dispose();
            Assert.Contains("\"shared.xml\" is not a valid file name", messages[0]);
            Assert.Contains(Properties.Resources.ErrorLocalSelected, messages[1]);
            Assert.StartsWith("The shared file cannot be read", messages[2]);
            // Shows that the last refusal also kept the dialog open instead of accepting the file.
            Assert.True(stayedOpen);
        }

        [Fact]
        public void NewSharedFileIsCreatedAndApplyWritesBothFiles()
        {
            string message = null;
            // The folder is empty, so the shared file does not exist yet, and OK creates it.
            using (SecurityCenterForm form = ModifyStorage(Shared, dialog => message = PressOK(dialog, "OK")))
            {
                Assert.Contains("has been created", message);
                Ui.Click(form, "buttonApply");
            }
            // After Apply, the local file and the shared file have the same content.
            Assert.Equal(File.ReadAllText(StorageManager.LocalFile), File.ReadAllText(Shared));
            SecurityXmlDoc read = StorageManager.GetSecurityXmlDocument();
            Assert.Equal("File", read.SecurityStorage.Method);
            Assert.Equal(Shared, read.SecurityStorage.FileName);
        }

        [Fact]
        public void ExistingSharedFileIsTakenOverOnYes()
        {
            // The shared file already holds root's Printing right, so the dialog has settings to
            // offer for takeover.
            File.WriteAllText(Shared, RootMayPrint().ToString());
            bool openAfterNo = false;
            using (SecurityCenterForm form = ModifyStorage(Shared, dialog =>
            {
                // Answering No keeps the dialog open. Yes then takes over the file's settings, so
                // the account list below shows only root.
                Assert.Contains("already holds security settings", PressOK(dialog, "No"));
                openAfterNo = dialog.Visible;
                PressOK(dialog, "Yes");
            }))
            {
                Assert.Equal(new[] { "root" }, Ui.Get<ListBox>(Ui.Get<UserRightsPage>(form, "userRightsPage"), "listBoxAccounts").Items.Cast<string>());
                Ui.Click(form, "buttonApply");
            }
            Assert.True(openAfterNo);
            // Reads the local file directly, not through the chosen storage. The string passed by
            // ref is not checked.
            SecurityXmlDoc read = StorageManager.GetSecurityXmlFile(StorageManager.LocalFile, ref Unused);
            Assert.Equal(1u, read.UserRights["root"].Application[SecurityApplication.Printing].Allow);
            Assert.Equal("File", read.SecurityStorage.Method);
        }

        /// <summary>
        /// Receives the string that GetSecurityXmlFile sets by ref. No test reads it.
        /// </summary>
        private static string Unused;

        [Fact]
        public void MissingSharedFileGivesTheCacheOrNoRights()
        {
            SecurityXmlDoc doc = RootMayPrint();
            doc.SecurityStorage.Method = "File";
            doc.SecurityStorage.FileName = Shared;
            doc.SecurityStorage.ErrorHandling = "Use_Cache";
            // The shared file is then deleted, so the following read cannot find it and has to
            // fall back.
            StorageManager.Save(doc);
            File.Delete(Shared);
            // With Use_Cache, the cached settings still give root.
            Assert.True(StorageManager.GetSecurityXmlDocument().UserRights.ContainsKey("root"));

            // With Deny_All, the same missing file gives no accounts while security stays on, so
            // no one holds any right.
            doc.SecurityStorage.ErrorHandling = "Deny_All";
            StorageManager.Save(doc);
            File.Delete(Shared);
            SecurityXmlDoc denied = StorageManager.GetSecurityXmlDocument();
            Assert.Empty(denied.UserRights);
            Assert.True(denied.Security.SecurityEnabled);
        }

        [Fact]
        public void EnableSecurityOffSavesLocalAndClosesTheSecurityCenter()
        {
            SecurityXmlDoc doc = RootMayPrint();
            doc.SecurityStorage.Method = "File";
            doc.SecurityStorage.FileName = Shared;
            StorageManager.Save(doc);
            using (SecurityCenterForm form = new SecurityCenterForm(StorageManager.GetSecurityXmlDocument(), Licensing.Edition))
            {
                // While the local file can't be written, neither path closes the Security Center.
                File.Delete(StorageManager.LocalFile);
                // A directory under the local file's name makes every write of that file fail.
                Directory.CreateDirectory(StorageManager.LocalFile);
                Ui.Pending storage = null;
                Ui.Pending retry = null;
                // ShowDialog below blocks, so all the steps run from a timer inside its loop. The
                // storage answer and each error answer are queued before the click that triggers
                // them.
                Ui.Pending center = Ui.When("SecurityCenterForm", shown =>
                {
                    storage = Ui.When("ModifyStorageSecurityForm", dialog =>
                    {
                        Ui.Get<CheckBox>(dialog, "checkBoxEnableSecurity").Checked = false;
                        Ui.Click(dialog, "buttonOK");
                    });
                    Ui.Pending error = Ui.Answer("OK");
                    Ui.Click(shown, "buttonModifySecurityStorage");
                    // Confirms that saving with security off raised an error message instead of
                    // closing the Security Center.
                    error.Check();
                    error = Ui.Answer("OK");
                    Ui.Click(shown, "buttonOK");
                    error.Check();
                    // Registered last, so it fires on a later tick and finds the Security Center
                    // still open after the refused OK.
                    retry = Ui.When("SecurityCenterForm", again =>
                    {
                        // With the directory gone the local file can be written, so this OK
                        // succeeds and closes the Security Center.
                        Directory.Delete(StorageManager.LocalFile);
                        Ui.Click(again, "buttonOK");
                    });
                });
                Assert.Equal(DialogResult.OK, form.ShowDialog());
                // Checked first, because storage and retry are only assigned inside this callback.
                // A failure there is reported before they are used.
                center.Check();
                storage.Check();
                retry.Check();
            }
            SecurityXmlDoc read = StorageManager.GetSecurityXmlFile(StorageManager.LocalFile, ref Unused);
            // Turning security off stores the settings locally, even though they named a shared
            // file before.
            Assert.False(read.Security.SecurityEnabled);
            Assert.Equal("Local", read.SecurityStorage.Method);
        }

        private static void DropSettingsTable()
        {
            // Removes the settings table, so the database holds no security settings.
            using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand("DROP TABLE IF EXISTS security_settings", connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the storage dialog of the Professional edition on doc: Database Setup stores the
        /// connection string, then System database and OK. Gives the message shown, or null.
        /// </summary>
        private static string ChooseDatabase(ModifyStorageSecurityForm dialog, SecurityXmlDoc doc, string connectionString, string answer)
        {
            string message = null;
            // Loads doc into the dialog before it is shown. Passing null as the first argument is
            // what these tests do.
            dialog.DataIn(null, doc);
            // ShowDialog below blocks, so the setup runs from the timer inside its loop.
            Ui.Pending run = Ui.When("ModifyStorageSecurityForm", shown =>
            {
                Ui.Get<CheckBox>(shown, "checkBoxEnableSecurity").Checked = true;
                Ui.Get<RadioButton>(shown, "radioButtonSystemDatabase").Checked = true;
                // Database Setup is modal too, so its answer is queued before its button is
                // clicked.
                Ui.Pending setup = Ui.When("DatabaseSetupForm", form =>
                {
                    Ui.Get<TextBox>(form, "textBoxConnectionString").Text = connectionString;
                    Ui.Click(form, "buttonOK");
                });
                Ui.Click(shown, "buttonDatabaseSetup");
                setup.Check();
                message = PressOK(shown, answer);
                if (shown.Visible)
                {
                    Ui.Click(shown, "buttonCancel");
                }
            });
            dialog.ShowDialog();
            run.Check();
            return message;
        }

        [Fact]
        public void SystemDatabaseStoresTheSettingsAndOffersThemToTakeOver()
        {
            DropSettingsTable();
            using (ModifyStorageSecurityForm dialog = new ModifyStorageSecurityForm(false, BtEdition.Professional))
            {
                // Nothing listens on port 1, so the connection fails, and the dialog's result is
                // not OK.
                Assert.Contains("Cannot connect to the system database", ChooseDatabase(dialog, new SecurityXmlDoc(), "Host=localhost;Port=1;Username=postgres", "OK"));
                Assert.NotEqual(DialogResult.OK, dialog.DialogResult);
            }
            using (ModifyStorageSecurityForm dialog = new ModifyStorageSecurityForm(false, BtEdition.Professional))
            {
                // The table was just dropped, so OK finds no settings there. The dialog then keeps
                // its own document with the Database method, and Save stores it.
                Assert.StartsWith("The system database holds no security settings", ChooseDatabase(dialog, RootMayPrint(), ConnectionString, "OK"));
                Assert.Equal("Database", dialog.XmlDoc.SecurityStorage.Method);
                StorageManager.Save(dialog.XmlDoc);
            }

            // Started afresh, the settings come from the database, where they may name another
            // method; the takeover gives them the dialog's.
            File.Delete(StorageManager.LocalFile);
            SystemDatabase.Save(RootMayPrint());
            using (ModifyStorageSecurityForm dialog = new ModifyStorageSecurityForm(false, BtEdition.Professional))
            {
                // Yes takes over the database's settings, including root's Printing right, into
                // the dialog's document.
                Assert.Contains("already holds security settings", ChooseDatabase(dialog, StorageManager.GetSecurityXmlDocument(), ConnectionString, "Yes"));
                Assert.Equal(1u, dialog.XmlDoc.UserRights["root"].Application[SecurityApplication.Printing].Allow);
                StorageManager.Save(dialog.XmlDoc);
            }
            // Renames root to daemon in the local copy only. Root is still found afterwards, so
            // the settings are read from the database, not from the local file.
            File.WriteAllText(StorageManager.LocalFile, File.ReadAllText(StorageManager.LocalFile).Replace("root", "daemon"));
            Assert.True(StorageManager.GetSecurityXmlDocument().UserRights.ContainsKey("root"));
        }
    }
}
