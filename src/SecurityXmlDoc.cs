/*
 * Holds the security settings in memory and converts them to and from XML. Parse starts from the
 * defaults of the nested element classes and overwrites only the sections present in the text,
 * while ToString always writes every section. Both use the same element and attribute names and
 * the same value formats, so text written by ToString is read back by Parse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Seagull.Security
{
    /// <summary>
    /// The security settings document: whether security is on, where the settings are stored, and
    /// the rights of each account. ToString gives the whole XML text, which is also what is stored.
    /// </summary>
    internal class SecurityXmlDoc
    {
        private SecurityElement _security = new SecurityElement();
        private SecurityStorageElement _securityStorage = new SecurityStorageElement();
        /// <summary>
        /// Case-insensitive ordinal keys: "Admin" and "ADMIN" name one entry.
        /// </summary>
        private Dictionary<string, UserRightElement> _userRights = new Dictionary<string, UserRightElement>(StringComparer.OrdinalIgnoreCase);

        public SecurityElement Security
        {
            get { return _security; }
        }

        public SecurityStorageElement SecurityStorage
        {
            get { return _securityStorage; }
        }

        /// <summary>
        /// Keyed by account name.
        /// </summary>
        public Dictionary<string, UserRightElement> UserRights
        {
            get { return _userRights; }
        }

        /// <summary>
        /// Malformed XML, an unknown application name or a non-numeric Allow or Deny throws out of
        /// Parse; no partly read document is returned.
        /// </summary>
        public static SecurityXmlDoc Parse(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            XmlElement root = document.DocumentElement;
            SecurityXmlDoc doc = new SecurityXmlDoc();
            // Sections are looked up as direct children of the root, whatever the root is named; a
            // missing section keeps its defaults.
            XmlElement security = root["Security"];
            if (security != null)
            {
                // Only the exact lowercase text "true" turns security on; "True", "1" or a missing
                // attribute leave it off.
                doc.Security.SecurityEnabled = security.GetAttribute("SecurityEnabled") == "true";
            }
            XmlElement storage = root["SecurityStorage"];
            if (storage != null)
            {
                // A missing attribute reads as an empty string and still replaces the default, so
                // a SecurityStorage element without Method leaves Method empty, not "Local".
                doc.SecurityStorage.Method = storage.GetAttribute("Method");
                doc.SecurityStorage.FileName = storage.GetAttribute("FileName");
                doc.SecurityStorage.ErrorHandling = storage.GetAttribute("ErrorHandling");
            }
            XmlElement userRights = root["UserRights"];
            if (userRights != null)
            {
                // GetElementsByTagName matches descendants at any depth, not only direct children.
                foreach (XmlElement user in userRights.GetElementsByTagName("UserRight"))
                {
                    UserRightElement ure = new UserRightElement(user.GetAttribute("Name"), user.GetAttribute("Domain"), user.GetAttribute("SID"));
                    foreach (XmlElement application in user.GetElementsByTagName("Application"))
                    {
                        SecurityApplication app = (SecurityApplication)Enum.Parse(typeof(SecurityApplication), application.GetAttribute("Name"));
                        // Decimal text, as ToString writes it; "3" gives a mask with bits 0 and 1
                        // set.
                        ure.Application[app].Allow = uint.Parse(application.GetAttribute("Allow"));
                        ure.Application[app].Deny = uint.Parse(application.GetAttribute("Deny"));
                    }
                    // A later UserRight with the same name, in any case, replaces the earlier one.
                    doc.UserRights[ure.Name] = ure;
                }
            }
            return doc;
        }

        public override string ToString()
        {
            StringWriter text = new StringWriter();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            // Disposing the writer flushes the last end tags into the StringWriter, so the text is
            // read only after this block ends.
            using (XmlWriter writer = XmlWriter.Create(text, settings))
            {
                writer.WriteStartElement("SecurityXml");
                writer.WriteStartElement("Security");
                // Lowercase, the only form Parse reads as on.
                writer.WriteAttributeString("SecurityEnabled", _security.SecurityEnabled ? "true" : "false");
                writer.WriteEndElement();
                writer.WriteStartElement("SecurityStorage");
                writer.WriteAttributeString("Method", _securityStorage.Method);
                writer.WriteAttributeString("FileName", _securityStorage.FileName);
                writer.WriteAttributeString("ErrorHandling", _securityStorage.ErrorHandling);
                writer.WriteEndElement();
                writer.WriteStartElement("UserRights");
                foreach (UserRightElement ure in _userRights.Values)
                {
                    writer.WriteStartElement("UserRight");
                    writer.WriteAttributeString("Name", ure.Name);
                    writer.WriteAttributeString("Domain", ure.Domain);
                    writer.WriteAttributeString("SID", ure.SID);
                    foreach (KeyValuePair<SecurityApplication, ApplicationRights> pair in ure.Application)
                    {
                        writer.WriteStartElement("Application");
                        writer.WriteAttributeString("Name", pair.Key.ToString());
                        // Decimal text, so uint.Parse in Parse reads it back.
                        writer.WriteAttributeString("Allow", pair.Value.Allow.ToString());
                        writer.WriteAttributeString("Deny", pair.Value.Deny.ToString());
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            return text.ToString();
        }

        /// <summary>
        /// SecurityEnabled starts false, so a document without a Security section has security off.
        /// </summary>
        internal class SecurityElement
        {
            public bool SecurityEnabled;
        }

        /// <summary>
        /// Method is "Local", "File" or "Database"; ErrorHandling is "Deny_All" or "Use_Cache".
        /// </summary>
        internal class SecurityStorageElement
        {
            /// <summary>
            /// These defaults last only while no SecurityStorage element has been parsed.
            /// </summary>
            public string Method = "Local";
            public string FileName = string.Empty;
            public string ErrorHandling = "Deny_All";
        }
    }
}
