using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Principal;

namespace Seagull.Security
{
    /// <summary>
    /// Allow and deny entries of one application, each a bit mask for an account key: the SID of a
    /// built-in or directory account, or the name of a local account. A user's rights are the
    /// allow masks of all its keys less their deny masks.
    /// </summary>
    internal class SecurityBase : IDisposable
    {
        private const int ERROR_NONE_MAPPED = 1332;
        private List<KeyValuePair<string, uint>> _allow = new List<KeyValuePair<string, uint>>();
        private List<KeyValuePair<string, uint>> _deny = new List<KeyValuePair<string, uint>>();

        public void AddAccessAceByName(string name, uint mask)
        {
            _allow.Add(new KeyValuePair<string, uint>(ResolveName(name), mask));
        }

        public void AddAccessAceBySID(string sid, uint mask)
        {
            _allow.Add(new KeyValuePair<string, uint>(new SecurityIdentifier(sid).Value, mask));
        }

        public void AddDenyAceByName(string name, uint mask)
        {
            _deny.Add(new KeyValuePair<string, uint>(ResolveName(name), mask));
        }

        public void AddDenyAceBySID(string sid, uint mask)
        {
            _deny.Add(new KeyValuePair<string, uint>(new SecurityIdentifier(sid).Value, mask));
        }

        /// <summary>
        /// Keys of the user: the account, a local user's local groups, and the built-in groups.
        /// </summary>
        public uint GetEffectiveRightsForUserName(string name)
        {
            string key = ResolveName(name);
            List<string> keys = LocalAccountManager.GetGroups(key);
            keys.Add(key);
            return GetEffectiveRights(keys);
        }

        public uint GetEffectiveRightsForUserSID(string sid)
        {
            List<string> keys = new List<string>();
            keys.Add(new SecurityIdentifier(sid).Value);
            return GetEffectiveRights(keys);
        }

        /// <summary>
        /// Holds nothing to release: the entries are managed lists.
        /// </summary>
        public void Dispose()
        {
        }

        private uint GetEffectiveRights(List<string> keys)
        {
            foreach (UserAccount account in BuiltInAccountManager.Find(string.Empty))
            {
                keys.Add(account.SID);
            }
            uint allow = 0;
            uint deny = 0;
            foreach (KeyValuePair<string, uint> ace in _allow)
            {
                if (keys.Exists(key => key.Equals(ace.Key, StringComparison.OrdinalIgnoreCase)))
                {
                    allow |= ace.Value;
                }
            }
            foreach (KeyValuePair<string, uint> ace in _deny)
            {
                if (keys.Exists(key => key.Equals(ace.Key, StringComparison.OrdinalIgnoreCase)))
                {
                    deny |= ace.Value;
                }
            }
            return allow & ~deny;
        }

        /// <summary>
        /// A built-in account gives its SID and a local account its name. Any other name throws
        /// Win32Exception 1332 (no mapping between account names and security IDs).
        /// </summary>
        private static string ResolveName(string name)
        {
            foreach (UserAccount account in BuiltInAccountManager.Find(name))
            {
                if (account.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return account.SID;
                }
            }
            foreach (UserAccount account in LocalAccountManager.Find(name))
            {
                if (account.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return account.Name;
                }
            }
            throw new Win32Exception(ERROR_NONE_MAPPED);
        }
    }
}
