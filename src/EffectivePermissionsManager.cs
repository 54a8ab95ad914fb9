/*
 * Keeps per-application, per-user effective-rights bitmasks in memory and answers permission
 * checks from them. A check splits a SecurityPermission into an application and a bit, then looks
 * up the user's cached mask. On a miss it builds or reuses that application's SecurityBase
 * descriptor from the shared security document, reads the rights and caches them. A background
 * thread started by the constructor re-reads cached masks when they age out. When the document has
 * been reloaded, it discards all descriptors, and they are rebuilt on demand. Stop ends the
 * polling loop and disposes the descriptors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Threading;

namespace Seagull.Security
{
    class EffectivePermissionsManager
    {
        /// <summary>
        /// One descriptor per application, built lazily from the security document; this dictionary
        /// is also the lock object guarding both caches.
        /// </summary>
        private Dictionary<SecurityApplication, SecurityBase> _cacheSD = new Dictionary<SecurityApplication, SecurityBase>();
        /// <summary>
        /// Maps each SecurityApplication to a Hashtable from a user name or SID string to a
        /// CachedPermission.
        /// </summary>
        private Hashtable _applicationPermissions = new Hashtable();
        private Thread pollingThread;
        private bool _running = true;
        /// <summary>
        /// Time stamp of the document the descriptors were built from; starting at tick 0 means the
        /// first poll sees a newer time and forces a full refresh.
        /// </summary>
        private DateTime _cacheFileLastUpdate = new DateTime(0);

        public EffectivePermissionsManager()
        {
            // The poller is a background thread, so it does not keep the process alive, and it
            // starts as soon as the object is constructed.
            pollingThread = new Thread(new ThreadStart(UpdatePermissions));
            pollingThread.IsBackground = true;
            pollingThread.Name = "Security EPM Poller";
            pollingThread.Start();
        }

        public void Stop()
        {
            // The loop tests this flag only at the top of each pass, so the thread may finish a
            // pass and a 6 second sleep before leaving.
            _running = false;
            // Disposes and drops the descriptors; the cached masks in _applicationPermissions
            // remain.
            clearCachedSD();
        }

        private void UpdatePermissions()
        {
            // Set when the document changed, so the following pass refreshes every cached entry
            // regardless of its age.
            bool forceUpdate = false;
            while (_running)
            {
                // Reloads the document only if the cache detects a change; otherwise the current
                // document and its time stamp stay as they are.
                SecurityDocCache.Refresh(RefreshCondition.OnFileChanged);
                // A newer load time means descriptors built from the previous document are stale,
                // so they are disposed and rebuilt lazily by GetCachedSecurityDescriptor.
                if (SecurityDocCache.CachedDocLastUpdateTime > _cacheFileLastUpdate)
                {
                    clearCachedSD();
                    forceUpdate = true;
                    _cacheFileLastUpdate = SecurityDocCache.CachedDocLastUpdateTime;
                }

                // Entries are updated in place and never removed. The pass holds the lock the
                // adders hold, so the key collections are not modified while being enumerated here.
                lock (_cacheSD)
                foreach (SecurityApplication app in _applicationPermissions.Keys)
                {
                    Hashtable ht = _applicationPermissions[app] as Hashtable;
                    foreach (string userID in ht.Keys)
                    {
                        CachedPermission permBits = ht[userID] as CachedPermission;
                        DateTime now = DateTime.Now;
                        TimeSpan timediff = now - permBits.LastUpdatedTime;
                        // Minutes is the minutes component of the age: an entry updated 5 minutes
                        // 10 seconds ago gives 5 and is re-read, one updated 3 minutes ago is kept
                        // unless forceUpdate is set.
                        if (timediff.Minutes > 4 || forceUpdate)
                        {
                            // Called while holding _cacheSD; the lock is reentrant, so the nested
                            // lock inside does not block this thread.
                            SecurityBase sd = GetCachedSecurityDescriptor(app);
                            uint actualPermission = 0;
                            // The flag stored when the entry was added selects SID or name lookup,
                            // matching how the user was first checked.
                            if (permBits.SIDUser)
                            {
                                actualPermission = sd.GetEffectiveRightsForUserSID(userID);
                            }
                            else
                            {
                                actualPermission = sd.GetEffectiveRightsForUserName(userID);
                            }
                            // The existing CachedPermission is updated in place, so the Hashtable
                            // keys being enumerated are not changed.
                            permBits.EffectiveRights = actualPermission;
                            permBits.LastUpdatedTime = now;
                        }
                    }
                }
                // Cleared only after the whole pass, so every entry of every application was
                // refreshed once against the new document.
                if (forceUpdate)
                {
                    forceUpdate = false;
                }

                // Pass interval of 6000 ms, so an entry can keep its old mask up to that long past
                // the age limit.
                Thread.Sleep(6000);
            }
        }

        /// <summary>
        /// Checks a user by account name. A cached mask answers directly. On a miss, the mask is
        /// computed from the application's descriptor under the cache lock and stored with the SID
        /// flag false, so the poller later refreshes it by name. The result is true when the
        /// permission's bit is set: id 3 gives bit 0x8, and 0x0C &amp; 0x08 is non-zero, so true.
        /// </summary>
        public bool userHasPermission(string user, SecurityPermission permission)
        {
            bool hasPermission = false;
            uint bits = 0;

            SecurityApplication app = GetSecurityApplication(permission);
            uint permissionBits = GetPermissionBit(permission);

            bool contains = ContainsCachedPermission(app, user);
            if (contains)
            {
                bits = GetCachedPermission(app, user);
                hasPermission = (bits & permissionBits) != 0;
            }
            else
            {
                SecurityBase sd;
                lock(_cacheSD)
                {
                    sd = GetCachedSecurityDescriptor(app);
                    bits = sd.GetEffectiveRightsForUserName(user);
                    AddCachedPermission(app, user, bits, false);
                }
                hasPermission = (bits & permissionBits) != 0;
            }
            return hasPermission;
        }

        /// <summary>
        /// Same flow as userHasPermission, but keyed by a SID string, read through
        /// GetEffectiveRightsForUserSID and stored with the SID flag true. A name and a SID for the
        /// same account become separate cache entries.
        /// </summary>
        public bool userHasPermissionBySID(string userSID, SecurityPermission permission)
        {
            bool hasPermission = false;
            uint bits = 0;

            SecurityApplication app = GetSecurityApplication(permission);
            uint permissionBits = GetPermissionBit(permission);

            bool contains = ContainsCachedPermission(app, userSID);
            if (contains)
            {
                bits = GetCachedPermission(app, userSID);
                hasPermission = (bits & permissionBits) != 0;
            }
            else
            {
                SecurityBase sd;
                lock (_cacheSD)
                {
                    sd = GetCachedSecurityDescriptor(app);
                    bits = sd.GetEffectiveRightsForUserSID(userSID);
                    AddCachedPermission(app, userSID, bits, true);
                }
                hasPermission = (bits & permissionBits) != 0;
            }
            return hasPermission;
        }

        internal static SecurityApplication GetSecurityApplication(SecurityPermission permission)
        {
            // The bits selected by SecurityMask.Application are shifted right by 16 to give the
            // plain enum value.
            uint app = ((uint)permission & SecurityMask.Application) >> 16;
            return (SecurityApplication)app;
        }

        internal static uint GetPermissionId(SecurityPermission permission)
        {
            // The part selected by SecurityMask.Permission is a bit index within the application's
            // rights mask, not a mask itself.
            return (uint)permission & SecurityMask.Permission;
        }

        internal static uint GetPermissionBit(SecurityPermission permission)
        {
            // Turns the index into a single-bit mask: index 3 gives 1 << 3 = 0x8. C# takes an int
            // shift count modulo 32, so index 32 would give 0x1 again.
            int bit = (int)GetPermissionId(permission);
            return (uint)(0x1 << bit);
        }

        internal static SecurityPermission GetSecurityPermission(SecurityApplication application, uint id)
        {
            // Inverse of the two splits: application 2 and id 3 give (2 << 16) + 3 = 131075.
            return (SecurityPermission)(((int)application << 16) + (int)id);
        }

        /// <summary>
        /// Returns the descriptor for an application, building it on first request from every user
        /// right in the cached document. All allow entries are added in a first pass and all deny
        /// entries in a second, so each deny is added after every allow. An exception while adding
        /// one user's entry skips only that entry. The result stays cached until clearCachedSD.
        /// </summary>
        internal SecurityBase GetCachedSecurityDescriptor(SecurityApplication application)
        {
            lock (_cacheSD)
            {
                if (!_cacheSD.ContainsKey(application))
                {
                    SecurityXmlDoc xmld = SecurityDocCache.CachedDoc;
                    SecurityBase sd = new SecurityBase();

                    foreach (UserRightElement ure in xmld.UserRights.Values)
                    {
                        try
                        {

                            // Accounts without a domain are added by name; accounts with a domain
                            // use the stored SID.
                            if (String.IsNullOrEmpty(ure.Domain))
                            {
                                sd.AddAccessAceByName(ure.Name, ure.Application[application].Allow);
                            }
                            else
                            {
                                sd.AddAccessAceBySID(ure.SID, ure.Application[application].Allow);
                            }
                        }
                        catch (Exception)
                        {
                            //Lets ignore if we don't find username and continue with other permissions.
                        }
                    }

                    foreach (UserRightElement ure in xmld.UserRights.Values)
                    {
                        try
                        {
                            if (String.IsNullOrEmpty(ure.Domain))
                            {
                                sd.AddDenyAceByName(ure.Name, ure.Application[application].Deny);
                            }
                            else
                            {
                                sd.AddDenyAceBySID(ure.SID, ure.Application[application].Deny);
                            }
                        }
                        catch (Win32Exception)
                        {
                            //Lets ignore if we don't find acct and continue with other permissions.
                        }
                        catch (Exception)
                        {
                            //Lets ignore if we don't find username and continue with other permissions.
                        }
                    }

                    _cacheSD.Add(application, sd);
                }
                return _cacheSD[application];

            }
        }

        /// <summary>
        /// Disposes every descriptor before clearing, so the dictionary never holds disposed
        /// objects; the next GetCachedSecurityDescriptor call rebuilds from the current document.
        /// </summary>
        private void clearCachedSD()
        {
            lock (_cacheSD)
            {
                foreach (SecurityBase sb in _cacheSD.Values)
                {
                    sb.Dispose();
                }
                _cacheSD.Clear();
            }
        }

        /// <summary>
        /// Effective rights of one user for one application, with the time they were read and
        /// whether the key is a SID.
        /// </summary>
        private class CachedPermission
        {
            private DateTime _time;
            private uint _effectiveRights;
            private bool _SIDuser;

            public CachedPermission(DateTime lastUpdated, uint effectiveRights, bool SIDuser)
            {
                _time = lastUpdated;
                _effectiveRights = effectiveRights;
                _SIDuser = SIDuser;
            }

            public bool SIDUser { get { return _SIDuser; } }

            public DateTime LastUpdatedTime
            {
                get
                {
                    lock (objectLock)
                    {
                        return _time;
                    }
                }
                set
                {
                    lock (objectLock)
                    {
                        _time = value;
                    }
                }
            }

            public uint EffectiveRights
            {
                get
                {
                    lock (objectLock)
                    {
                        return _effectiveRights;
                    }
                }
                set
                {
                    lock (objectLock)
                    {
                        _effectiveRights = value;
                    }
                }
            }
            /// <summary>
            /// Static, so this one lock is shared by all CachedPermission instances.
            /// </summary>
            private static object objectLock = new object();
        }

        private void AddCachedPermission(SecurityApplication app, string userID, uint permission, bool SIDuser)
        {
            // Callers hold _cacheSD, which serialises this two-level insert with the poller's
            // enumeration.
            if (!_applicationPermissions.ContainsKey(app))
            {
                Hashtable ht = new Hashtable();
                _applicationPermissions.Add(app, ht);
            }

            CachedPermission userCachedPermission = new CachedPermission(DateTime.Now, permission, SIDuser);

            // If the key is already present, the existing entry and its time stamp are kept and
            // the new mask is discarded.
            if (!(_applicationPermissions[app] as Hashtable).ContainsKey(userID))
            {
                (_applicationPermissions[app] as Hashtable).Add(userID, userCachedPermission);
            }
        }

        /// <summary>
        /// True only when both the application table and the user key exist.
        /// </summary>
        private bool ContainsCachedPermission(SecurityApplication app, string userID)
        {
            bool contains = false;
            if (_applicationPermissions.ContainsKey(app))
            {
                if ((_applicationPermissions[app] as Hashtable).ContainsKey(userID))
                {
                    contains = true;
                }
            }
            return contains;
        }

        /// <summary>
        /// Returns 0, meaning no rights, when the application or the user is not cached.
        /// </summary>
        private uint GetCachedPermission(SecurityApplication app, string userID)
        {
            uint permissions = 0;

            if (_applicationPermissions.ContainsKey(app))
            {
                if ((_applicationPermissions[app] as Hashtable).ContainsKey(userID))
                {
                    permissions = ((_applicationPermissions[app] as Hashtable)[userID] as CachedPermission).EffectiveRights;
                }
            }

            return permissions;
        }
    }
}
