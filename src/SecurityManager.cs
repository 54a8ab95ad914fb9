using System.Collections.Generic;

namespace Seagull.Security
{
    /// <summary>
    /// Entry point for host programs: which of a set of permissions a user has, from the saved
    /// security settings.
    /// </summary>
    public class SecurityManager
    {
        private EffectivePermissionsManager _permissionsManager = new EffectivePermissionsManager();

        /// <summary>
        /// Returns the permissions granted to the user, looked up by SID or by account name. While
        /// security is off every permission is granted.
        /// </summary>
        public List<SecurityPermission> HasPermissions(string lookupValue, bool bySID, List<SecurityPermission> permissions)
        {
            List<SecurityPermission> granted = new List<SecurityPermission>();
            bool securityEnabled = SecurityDocCache.CachedDoc.Security.SecurityEnabled;
            foreach (SecurityPermission permission in permissions)
            {
                if (!securityEnabled
                    || (bySID ? _permissionsManager.userHasPermissionBySID(lookupValue, permission) : _permissionsManager.userHasPermission(lookupValue, permission)))
                {
                    granted.Add(permission);
                }
            }
            return granted;
        }
    }
}
