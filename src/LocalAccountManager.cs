using System;
using System.Collections.Generic;
using System.IO;

namespace Seagull.Security
{
    /// <summary>
    /// This machine's local users (/etc/passwd) and groups (/etc/group). They have no SID and no
    /// domain, so rights are matched by name.
    /// </summary>
    internal static class LocalAccountManager
    {
        private const string PasswdFile = "/etc/passwd";
        private const string GroupFile = "/etc/group";

        /// <summary>
        /// The users, then the groups, whose name starts with name, in any case. An empty name
        /// gives them all.
        /// </summary>
        public static List<UserAccount> Find(string name)
        {
            List<UserAccount> list = new List<UserAccount>();
            AddAccounts(list, PasswdFile, AccountType.User, name ?? string.Empty);
            AddAccounts(list, GroupFile, AccountType.Group, name ?? string.Empty);
            return list;
        }

        /// <summary>
        /// The local groups of a local user: its primary group and the groups that list it as a
        /// member.
        /// </summary>
        public static List<string> GetGroups(string userName)
        {
            string primaryGroupId = null;
            foreach (string[] fields in ReadEntries(PasswdFile))
            {
                if (fields.Length > 3 && fields[0].Equals(userName, StringComparison.OrdinalIgnoreCase))
                {
                    primaryGroupId = fields[3];
                }
            }
            List<string> groups = new List<string>();
            foreach (string[] fields in ReadEntries(GroupFile))
            {
                if (fields.Length > 3 && (fields[2] == primaryGroupId
                    || Array.Exists(fields[3].Split(','), member => member.Equals(userName, StringComparison.OrdinalIgnoreCase))))
                {
                    groups.Add(fields[0]);
                }
            }
            return groups;
        }

        private static void AddAccounts(List<UserAccount> list, string fileName, AccountType type, string name)
        {
            foreach (string[] fields in ReadEntries(fileName))
            {
                if (fields[0].StartsWith(name, StringComparison.OrdinalIgnoreCase))
                {
                    UserAccount account = new UserAccount();
                    account.Name = fields[0];
                    account.LogonName = fields[0];
                    account.AccountType = type;
                    list.Add(account);
                }
            }
        }

        private static IEnumerable<string[]> ReadEntries(string fileName)
        {
            if (!File.Exists(fileName))
            {
                yield break;
            }
            foreach (string line in File.ReadAllLines(fileName))
            {
                if (line.Length > 0 && !line.StartsWith("#"))
                {
                    yield return line.Split(':');
                }
            }
        }
    }
}
