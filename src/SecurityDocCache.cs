/*
 * Holds the single loaded security document for the process in static fields and decides when to
 * reload it. Refresh reloads it through StorageManager when forced or when IsUpdateRequired finds
 * a reason: there is no document yet, the local file has appeared or disappeared, the local file
 * is newer, or the monitor has raised its flag. The monitor thread starts on first use of the
 * class. Every 10 seconds it checks whether the shared store named by the document became
 * available, unavailable or newer, and raises that flag. Shared state is read and written under
 * _lock.
 */
using System;
using System.IO;
using System.Threading;

namespace Seagull.Security
{
    internal class SecurityDocCache
    {
        private static SecurityXmlDoc _cachedDoc = null;
        private static DateTime _cachedDocLastUpdateTime = new DateTime(0);

        /// <summary>
        /// Last observed availability of the shared store; a change in either direction counts as a
        /// reason to reload.
        /// </summary>
        private static bool _sharedAvailable = true;
        private static bool _localAvailable = true;

        private static Thread _monitorThread = null;
        /// <summary>
        /// Set by the monitor thread and cleared by Refresh; accessed through UpdateRequired.
        /// </summary>
        private static bool _doUpdate = false;
        private static object _lock = new object();

        static SecurityDocCache()
        {
            ThreadStart start = new ThreadStart(DoStorageMonitor);

            _monitorThread = new Thread(start);
            _monitorThread.IsBackground = true;
            _monitorThread.Name = "Security Doc Cache Monitor";

            _monitorThread.Start();
        }

        private static bool UpdateRequired
        {
            get
            {
                bool update;

                lock(_lock)
                {
                    update = _doUpdate;
                }
                
                return update;
            }
            set
            {
                lock(_lock)
                {
                    _doUpdate = value;
                }
            }
        }

        /// <summary>
        /// Loads the document on first access; Refresh is called while _lock is already held, which
        /// works because the lock is reentrant.
        /// </summary>
        public static SecurityXmlDoc CachedDoc
        {
            get
            {
                SecurityXmlDoc doc;
                lock(_lock)
                {
                    if (_cachedDoc == null)
                        Refresh(RefreshCondition.Always);

                    doc = _cachedDoc;
                }

                return doc;
            }
        }
        public static DateTime CachedDocLastUpdateTime
        {
            get
            {
                DateTime time;

                lock(_lock)
                {
                    if (_cachedDoc == null)
                        Refresh(RefreshCondition.Always);

                    time = _cachedDocLastUpdateTime;
                }
                return time;
            }
        }
        /// <summary>
        /// Returns true only when a load happened. The time stamp is the load time, not the store's
        /// write time, so each load makes it newer, and EffectivePermissionsManager treats that as
        /// a new document.
        /// </summary>
        public static bool Refresh(RefreshCondition condition)
        {
            lock(_lock)
            {
                if ((!IsUpdateRequired()) && (condition != RefreshCondition.Always))
                    return false;

                _cachedDoc = StorageManager.GetSecurityXmlDocument();
                _cachedDocLastUpdateTime = DateTime.Now;
                UpdateRequired = false;
            }
            return true;
        }

        private static bool IsUpdateRequired()
        {
            if (_cachedDoc == null)
                return true;

            // A local file appearing or disappearing forces a reload even when no write time has
            // moved.
            if (File.Exists(StorageManager.LocalFile) != _localAvailable)
            {
                _localAvailable = File.Exists(StorageManager.LocalFile);
                return true;
            }

            if (_localAvailable)
            {
                if (StorageManager.GetLastWriteTime(StorageManager.LocalFile) > _cachedDocLastUpdateTime)
                    return true;
            }

            if (UpdateRequired) 
                return true;

            return false;
        }

        private static void DoStorageMonitor()
        {
            while(true)
            {
                if (!UpdateRequired)
                {
                    SecurityXmlDoc doc;
                    DateTime lastUpdateTime;

                    lock(_lock)
                    {
                        // Snapshot taken under the lock; the check then runs outside it, so
                        // Refresh callers are not held while the database or file is probed.
                        doc = _cachedDoc;
                        lastUpdateTime = _cachedDocLastUpdateTime;
                    }

                    if (CheckUpdateRequired(doc, lastUpdateTime))
                    {
                        lock (_lock)
                        {
                            // If a Refresh ran during the check, the time stamp differs and the
                            // flag is not raised for a document that is already newer.
                            if (lastUpdateTime == _cachedDocLastUpdateTime)
                                UpdateRequired = true;
                        }
                    }
                }

                Thread.Sleep(10000);
            }
        }

        private static bool CheckUpdateRequired(SecurityXmlDoc doc, DateTime lastUpdateTime)
        {
            if (doc == null)
                return true;

            // Only the "Database" and "File" methods are checked; any other method never raises
            // the flag here.
            if (doc.SecurityStorage.Method == "Database")
            {
                string s = null;

                bool serverAvailable = SystemDatabase.CanConnect(ref s);

                // A change in availability is reported once; the stored value is updated, so the
                // next poll compares against the new state.
                if (serverAvailable != _sharedAvailable)
                {
                    _sharedAvailable = serverAvailable;
                    return true;
                }

                if ((serverAvailable) && (SystemDatabase.GetLastWriteTime() > lastUpdateTime))
                {
                    return true;
                }
            }

            if (doc.SecurityStorage.Method == "File")
            {
                bool fileExists = File.Exists(doc.SecurityStorage.FileName);

                if (fileExists != _sharedAvailable)
                {
                    _sharedAvailable = fileExists;
                    return true;
                }

                if ((fileExists) && (StorageManager.GetLastWriteTime(doc.SecurityStorage.FileName) > lastUpdateTime))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
