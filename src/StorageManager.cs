using System;
using System.IO;

namespace Seagull.Security
{
    /// <summary>
    /// Reads and writes the security document. The local file always holds the last settings seen
    /// on this machine; with the File or Database method the shared copy is the master and the
    /// local file is its cache.
    /// </summary>
    internal static class StorageManager
    {
        public static string LocalFile
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Seagull Scientific", "Security Center", "SecuritySettings.xml");
            }
        }

        /// <summary>
        /// The local copy, or for the File and Database methods the shared copy, which then also
        /// refreshes the local copy. When the shared copy can't be read, Use_Cache gives the local
        /// copy and Deny_All the same settings with no rights.
        /// </summary>
        public static SecurityXmlDoc GetSecurityXmlDocument()
        {
            string msg = null;
            SecurityXmlDoc doc = null;
            if (File.Exists(LocalFile))
            {
                doc = GetSecurityXmlFile(LocalFile, ref msg);
            }
            if (doc == null)
            {
                return new SecurityXmlDoc();
            }
            SecurityXmlDoc shared;
            switch (doc.SecurityStorage.Method)
            {
                case "File":
                    shared = GetSecurityXmlFile(doc.SecurityStorage.FileName, ref msg);
                    break;
                case "Database":
                    shared = SystemDatabase.GetSecurityXmlDocument(ref msg);
                    break;
                default:
                    return doc;
            }
            if (shared != null)
            {
                WriteFile(LocalFile, shared);
                return shared;
            }
            if (doc.SecurityStorage.ErrorHandling != "Use_Cache")
            {
                doc.UserRights.Clear();
            }
            return doc;
        }

        /// <summary>
        /// Null, with the reason in msg, when the file can't be read as a security document.
        /// </summary>
        public static SecurityXmlDoc GetSecurityXmlFile(string fileName, ref string msg)
        {
            try
            {
                return SecurityXmlDoc.Parse(File.ReadAllText(fileName));
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return null;
            }
        }

        public static DateTime GetLastWriteTime(string fileName)
        {
            return File.GetLastWriteTime(fileName);
        }

        public static void Save(SecurityXmlDoc doc)
        {
            if (doc.SecurityStorage.Method == "File")
            {
                WriteFile(doc.SecurityStorage.FileName, doc);
            }
            else if (doc.SecurityStorage.Method == "Database")
            {
                SystemDatabase.Save(doc);
            }
            WriteFile(LocalFile, doc);
        }

        /// <summary>
        /// Makes the local file writable again, so the next save can replace it.
        /// </summary>
        public static void ResetCacheFilePermissions()
        {
            if (File.Exists(LocalFile))
            {
                File.SetAttributes(LocalFile, FileAttributes.Normal);
            }
        }

        private static void WriteFile(string fileName, SecurityXmlDoc doc)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            File.WriteAllText(fileName, doc.ToString());
        }
    }
}
