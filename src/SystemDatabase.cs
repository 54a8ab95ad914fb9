/*
 * Reads and writes one shared security document in a PostgreSQL table, using a connection string
 * taken from the local machine registry. The static constructor loads that string once, and
 * Refresh rereads it. Each method that reaches the database opens its own connection through Open
 * and disposes it before returning. Only the row with id 1 is read or written; Save creates the
 * table when it is absent, then inserts or updates that row with the XML and the current local
 * time. The reading members turn failures into false, null with a message, or DateTime.MinValue,
 * while Save lets exceptions reach its caller.
 */
using System;
using Microsoft.Win32;
using Npgsql;
using Seagull.BtSystem.Support;

namespace Seagull.Security
{
    /// <summary>
    /// The system database (PostgreSQL) that holds the shared security document in the
    /// security_settings table. The connection string is kept in the registry by the database
    /// setup.
    /// </summary>
    internal static class SystemDatabase
    {
        private const string KeyName = @"SOFTWARE\Seagull Scientific\System Database";
        private static string _connectionString;

        static SystemDatabase()
        {
            Refresh();
        }

        public static void Refresh()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyName))
            {
                // A missing key, or a value that is not a string, leaves the connection string
                // null, which makes Configured false.
                _connectionString = key == null ? null : key.GetValue("ConnectionString") as string;
            }
        }

        public static bool Configured
        {
            // Only shows that a string was found; it says nothing about whether the server can be
            // reached, which is what CanConnect tests.
            get { return !string.IsNullOrEmpty(_connectionString); }
        }

        public static bool CanConnect(ref string msg)
        {
            try
            {
                // Opening the connection and disposing it at once is the whole test; any exception
                // from opening ends in the catch, with its message passed back.
                using (NpgsqlConnection connection = Open())
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }

        public static bool HasSettings
        {
            get
            {
                try
                {
                    using (NpgsqlConnection connection = Open())
                    using (NpgsqlCommand command = new NpgsqlCommand("SELECT COUNT(*) FROM security_settings", connection))
                    {
                        // COUNT(*) comes back from PostgreSQL as a bigint, hence the conversion to
                        // long; a row with any id counts, not only the row with id 1.
                        return Convert.ToInt64(command.ExecuteScalar()) > 0;
                    }
                }
                catch (Exception)
                {
                    // A missing table and an unreachable server both read as no settings.
                    return false;
                }
            }
        }

        /// <summary>
        /// Null, with the reason in msg, when there are no settings or they can't be read.
        /// </summary>
        public static SecurityXmlDoc GetSecurityXmlDocument(ref string msg)
        {
            try
            {
                using (NpgsqlConnection connection = Open())
                using (NpgsqlCommand command = new NpgsqlCommand("SELECT xml FROM security_settings WHERE id = 1", connection))
                {
                    // With no row for id 1, ExecuteScalar gives null, so the message below is set
                    // instead of parsing.
                    string xml = command.ExecuteScalar() as string;
                    if (xml == null)
                    {
                        msg = "No security settings are stored in the system database.";
                        return null;
                    }
                    // A document that fails to parse is caught below and reported through msg like
                    // any other failure.
                    return SecurityXmlDoc.Parse(xml);
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return null;
            }
        }

        public static DateTime GetLastWriteTime()
        {
            try
            {
                using (NpgsqlConnection connection = Open())
                using (NpgsqlCommand command = new NpgsqlCommand("SELECT last_write_time FROM security_settings WHERE id = 1", connection))
                {
                    object time = command.ExecuteScalar();
                    // A missing row yields null and so DateTime.MinValue, the same value that a
                    // failed query gives.
                    return time is DateTime ? (DateTime)time : DateTime.MinValue;
                }
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        public static void Save(SecurityXmlDoc doc)
        {
            using (NpgsqlConnection connection = Open())
            {
                // Creating the table here lets the first save work against an empty database; the
                // upsert below needs the primary key on id for its ON CONFLICT clause.
                using (NpgsqlCommand command = new NpgsqlCommand("CREATE TABLE IF NOT EXISTS security_settings (id integer PRIMARY KEY, xml text NOT NULL, last_write_time timestamp NOT NULL)", connection))
                {
                    command.ExecuteNonQuery();
                }
                // ON CONFLICT (id) turns the insert into an update once row 1 exists, so repeated
                // saves keep one settings row.
                using (NpgsqlCommand command = new NpgsqlCommand("INSERT INTO security_settings (id, xml, last_write_time) VALUES (1, @xml, @time) " +
                    "ON CONFLICT (id) DO UPDATE SET xml = @xml, last_write_time = @time", connection))
                {
                    command.Parameters.AddWithValue("xml", doc.ToString());
                    // Typed explicitly as timestamp to match the column, and taken from the local
                    // clock; GetLastWriteTime reads this value back.
                    command.Parameters.AddWithValue("time", NpgsqlTypes.NpgsqlDbType.Timestamp, DateTime.Now);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs the host's database setup, then rereads the connection string it stored.
        /// </summary>
        public static void RunDatabaseSetup(IntPtr owner, string cultureName)
        {
            DatabaseSetupForm.Run(new WindowsHandle(owner), cultureName);
            // The setup may have stored a new connection string, so the cached one is reloaded
            // before the next Open.
            Refresh();
        }

        private static NpgsqlConnection Open()
        {
            // The caller owns the returned open connection and must dispose it.
            NpgsqlConnection connection = new NpgsqlConnection(_connectionString);
            connection.Open();
            return connection;
        }
    }
}
