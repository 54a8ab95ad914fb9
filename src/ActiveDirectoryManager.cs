/*
 * Looks up groups, users and computers in the directory through LDAP searches and turns each
 * result into a UserAccount. Find merges built-in accounts with the group and user search results.
 * Each search builds a prefix filter from the escaped name and loads only the attributes it reads
 * back, then passes every result to AddUserAccount, which picks the name, logon name, caption,
 * domain and string SID. Search failures are swallowed, so a caller gets fewer or no accounts
 * rather than an exception.
 */
namespace Seagull.Security
{
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.Security.Principal;
    using System.Text;

    internal static class ActiveDirectoryManager
    {
        /// <summary>
        /// These attribute names are used both in PropertiesToLoad and to read values back, so a
        /// search must load a name here for AddUserAccount to see it.
        /// </summary>
        private static readonly string _canonicalnameProperty = "canonicalname";
        private static readonly string _cnProperty = "cn";
        private static readonly string _displaynameProperty = "displayname";
        private static readonly string _objectsidProperty = "objectsid";
        private static readonly string _samaccountnameProperty = "samaccountname";
        private static readonly string _userprincipalnameProperty = "userprincipalname";

        /// <summary>
        /// Name prefers displayname and falls back to cn, staying empty if both are absent. Caption
        /// comes only from userprincipalname, so groups and computers, whose searches don't load
        /// it, keep an empty Caption. The objectsid value is read directly rather than through
        /// GetProperty, so the search must have loaded it.
        /// </summary>
        private static void AddUserAccount(ref List<UserAccount> accountList, SearchResult searchResult, AccountType acctType)
        {
            string displayName = GetProperty(searchResult, _displaynameProperty);
            string cn = GetProperty(searchResult, _cnProperty);
            string samAccountName = GetProperty(searchResult, _samaccountnameProperty);
            string userPrincipalName = GetProperty(searchResult, _userprincipalnameProperty);
            byte[] sid = searchResult.Properties[_objectsidProperty][0] as byte[];
            string canonicalName = GetProperty(searchResult, _canonicalnameProperty);
            UserAccount item = new UserAccount();
            if (!string.IsNullOrEmpty(displayName))
            {
                item.Name = displayName;
            }
            else if (!string.IsNullOrEmpty(cn))
            {
                item.Name = cn;
            }
            if (!string.IsNullOrEmpty(samAccountName))
            {
                item.LogonName = samAccountName;
            }
            if (!string.IsNullOrEmpty(userPrincipalName))
            {
                item.Caption = userPrincipalName;
            }
            if (!string.IsNullOrEmpty(canonicalName))
            {
                // The domain is the part of the canonical name before the first slash, e.g.
                // 'corp.local/Users/Sales' gives 'corp.local'.
                item.Domain = canonicalName.Split(new char[] { '/' })[0];
            }
            // The binary SID becomes its 'S-1-…' string form; a zero-length value leaves SID
            // empty.
            if (sid.Length > 0)
            {
                SecurityIdentifier identifier = new SecurityIdentifier(sid, 0);
                item.SID = identifier.ToString();
            }
            item.AccountType = acctType;
            accountList.Add(item);
        }

        /// <summary>
        /// Searches from the default root for any single object. Returns true only if one comes
        /// back, and false both on no result and on any exception, such as no reachable domain.
        /// </summary>
        public static bool CanConnect()
        {
            try
            {
                if (new DirectorySearcher().FindOne() != null)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Results come in the order built-in, groups, users, and duplicates are kept. When all
        /// three lists are empty the method returns null rather than an empty list, so callers must
        /// check for null.
        /// </summary>
        public static List<UserAccount> Find(string name)
        {
            List<UserAccount> accounts = null;
            List<UserAccount> builtInAccounts = BuiltInAccountManager.Find(name);
            List<UserAccount> groupAccounts = FindGroupAccounts(name);
            List<UserAccount> userAccounts = FindUserAccounts(name);
            if (((groupAccounts.Count > 0) || (userAccounts.Count > 0)) || (builtInAccounts.Count > 0))
            {
                accounts = new List<UserAccount>();
                accounts.AddRange(builtInAccounts);
                accounts.AddRange(groupAccounts);
                accounts.AddRange(userAccounts);
            }
            return accounts;
        }

        /// <summary>
        /// Searches computer objects without loading displayname or userprincipalname, so Name
        /// falls back to cn and Caption stays empty.
        /// </summary>
        private static List<UserAccount> FindComputers(string computerName)
        {
            List<UserAccount> accountList = new List<UserAccount>();
            try
            {
                DirectorySearcher searcher = new DirectorySearcher();
                searcher.Filter = GenerateFilter("computer", computerName);
                searcher.PropertiesToLoad.Add(_cnProperty);
                searcher.PropertiesToLoad.Add(_samaccountnameProperty);
                searcher.PropertiesToLoad.Add(_objectsidProperty);
                searcher.PropertiesToLoad.Add(_canonicalnameProperty);
                foreach (SearchResult result in searcher.FindAll())
                {
                    AddUserAccount(ref accountList, result, AccountType.Computer);
                }
                searcher.Dispose();
            }
            catch (Exception)
            {
            }
            return accountList;
        }

        private static List<UserAccount> FindGroupAccounts(string groupName)
        {
            List<UserAccount> accountList = new List<UserAccount>();
            try
            {
                // With no path given, the entry and searcher start at the default root of the
                // domain the process runs in.
                DirectoryEntry entry = new DirectoryEntry();
                DirectorySearcher searcher = new DirectorySearcher(entry);
                searcher.Filter = GenerateFilter("group", groupName);
                searcher.PropertiesToLoad.Add(_displaynameProperty);
                searcher.PropertiesToLoad.Add(_cnProperty);
                searcher.PropertiesToLoad.Add(_samaccountnameProperty);
                searcher.PropertiesToLoad.Add(_objectsidProperty);
                searcher.PropertiesToLoad.Add(_canonicalnameProperty);
                foreach (SearchResult result in searcher.FindAll())
                {
                    AddUserAccount(ref accountList, result, AccountType.Group);
                }
                searcher.Dispose();
            }
            catch (Exception)
            {
            }
            return accountList;
        }

        /// <summary>
        /// Works like the group search but for user objects, and it also loads userprincipalname so
        /// AddUserAccount can set Caption.
        /// </summary>
        private static List<UserAccount> FindUserAccounts(string userName)
        {
            List<UserAccount> accountList = new List<UserAccount>();
            try
            {
                DirectoryEntry entry = new DirectoryEntry();
                DirectorySearcher searcher = new DirectorySearcher(entry);
                searcher.Filter = GenerateFilter("user", userName);
                searcher.PropertiesToLoad.Add(_displaynameProperty);
                searcher.PropertiesToLoad.Add(_cnProperty);
                searcher.PropertiesToLoad.Add(_samaccountnameProperty);
                searcher.PropertiesToLoad.Add(_userprincipalnameProperty);
                searcher.PropertiesToLoad.Add(_objectsidProperty);
                searcher.PropertiesToLoad.Add(_canonicalnameProperty);
                foreach (SearchResult result in searcher.FindAll())
                {
                    AddUserAccount(ref accountList, result, AccountType.User);
                }
                searcher.Dispose();
            }
            catch (Exception)
            {
            }
            return accountList;
        }

        /// <summary>
        /// An empty or null name matches every object of the class. Otherwise the escaped name is a
        /// prefix test on displayname, cn or samaccountname, e.g. ('user', 'ab*') gives
        /// (&amp;(objectClass=user)(|(displayname=ab\2a*)(cn=ab\2a*)(samaccountname=ab\2a*))).
        /// </summary>
        private static string GenerateFilter(string objectClass, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Format("(objectClass={0})", objectClass);
            }
            return string.Format("(&(objectClass={0})(|(displayname={1}*)(cn={1}*)(samaccountname={1}*)))", objectClass, EscapeFilterValue(name));
        }

        /// <summary>
        /// Replaces backslash, asterisk, parentheses and NUL with backslash-hex escapes so that
        /// user text matches literally and can't change the filter's structure. Backslash is
        /// escaped as well, or a backslash in the input would be read as the start of an escape.
        /// Other characters pass through unchanged.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            StringBuilder builder = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\':
                        builder.Append(@"\5c");
                        break;
                    case '*':
                        builder.Append(@"\2a");
                        break;
                    case '(':
                        builder.Append(@"\28");
                        break;
                    case ')':
                        builder.Append(@"\29");
                        break;
                    case '\0':
                        builder.Append(@"\00");
                        break;
                    default:
                        builder.Append(c);
                        break;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns the first value of a loaded attribute as a string, or an empty string when the
        /// result lacks it, so callers can test with IsNullOrEmpty.
        /// </summary>
        private static string GetProperty(SearchResult searchResult, string propertyName)
        {
            if (!searchResult.Properties.Contains(propertyName))
            {
                return string.Empty;
            }
            return searchResult.Properties[propertyName][0].ToString();
        }
    }
}
