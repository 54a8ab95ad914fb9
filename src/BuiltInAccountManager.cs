using System;
using System.Collections.Generic;

namespace Seagull.Security
{
    /// <summary>
    /// The built-in groups that every account belongs to.
    /// </summary>
    internal static class BuiltInAccountManager
    {
        private static readonly string[,] _accounts = { { "Everyone", "S-1-1-0" }, { "Authenticated Users", "S-1-5-11" } };

        /// <summary>
        /// The accounts whose name starts with name, in any case. An empty name gives them all.
        /// </summary>
        public static List<UserAccount> Find(string name)
        {
            List<UserAccount> list = new List<UserAccount>();
            for (int i = 0; i < _accounts.GetLength(0); i++)
            {
                if (_accounts[i, 0].StartsWith(name ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                {
                    UserAccount account = new UserAccount();
                    account.Name = _accounts[i, 0];
                    account.LogonName = _accounts[i, 0];
                    account.SID = _accounts[i, 1];
                    account.AccountType = AccountType.Group;
                    list.Add(account);
                }
            }
            return list;
        }
    }
}
