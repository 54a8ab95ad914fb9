/*
 * Holds one account as found by a lookup: name, logon name, caption, domain, SID string and
 * account type. String fields start empty rather than null, so fields a lookup doesn't fill read
 * as empty.
 */
namespace Seagull.Security
{
    internal class UserAccount
    {
        private string _caption = string.Empty;
        private string _displayName = string.Empty;
        private string _domain = string.Empty;
        private string _logonName = string.Empty;
        private string _sid = string.Empty;
        /// <summary>
        /// Has no initializer, so it holds the enum's default until AccountType is set.
        /// </summary>
        private AccountType _type;

        public string Caption
        {
            get
            {
                return this._caption;
            }
            set
            {
                this._caption = value;
            }
        }

        public string Domain
        {
            get
            {
                return this._domain;
            }
            set
            {
                this._domain = value;
            }
        }

        public AccountType AccountType
        {
            get
            {
                return this._type;
            }
            set
            {
                this._type = value;
            }
        }

        public string LogonName
        {
            get
            {
                return this._logonName;
            }
            set
            {
                this._logonName = value;
            }
        }

        /// <summary>
        /// Backed by _displayName, though ActiveDirectoryManager falls back to cn when an object
        /// has no display name.
        /// </summary>
        public string Name
        {
            get
            {
                return this._displayName;
            }
            set
            {
                this._displayName = value;
            }
        }

        /// <summary>
        /// Holds the SID in string form, or empty when none was given.
        /// </summary>
        public string SID
        {
            get
            {
                return this._sid;
            }
            set
            {
                this._sid = value;
            }
        }
    }
}
