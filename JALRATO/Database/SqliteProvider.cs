using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace JALRATO.Database
{
    /// <summary>
    /// Connections to the local (offline) store, and the opening of any SQLite database: the first time a
    /// (connection string, company code) is opened in the process, the embedded Schema.sql is run on it with XXX
    /// replaced by the company code, so that a new file becomes a working database.
    /// </summary>
    public static class SqliteProvider
    {
        /// <summary>
        /// Keys are the connection string, "|" and the company, and they live only in this process.
        /// After a restart Schema.sql runs again on an existing file, so it must tolerate that.
        /// </summary>
        private static readonly HashSet<string> _created = new HashSet<string>();
        private static string _schema;

        public static IDbConnection GetConnection()
        {
            return Open(Ctx.AppConfig.LocalConnectionString);
        }

        internal static IDbConnection Open(string pConnectionString)
        {
            var cn = new DBConnection(pConnectionString);
            cn.Open();
            var company = Ctx.EntityInfo.CurrentBECode;
            // The lock is held across the script run, so two opens of the same key never both run
            // it.
            lock (_created)
            {
                if (!_created.Contains(pConnectionString + "|" + company))
                {
                    // If the script throws, the key is not recorded and the next Open runs the
                    // script again.
                    using (var tr = cn.BeginTransaction())
                    using (var cm = cn.CreateCommand())
                    {
                        cm.Transaction = tr;
                        cm.CommandText = Schema().Replace("XXX", company);
                        cm.ExecuteNonQuery();
                        tr.Commit();
                    }
                    _created.Add(pConnectionString + "|" + company);
                }
            }
            return cn;
        }

        private static string Schema()
        {
            if (_schema == null)
            {
                var asm = typeof(SqliteProvider).Assembly;
                // First throws if no resource name ends with Schema.sql.
                var name = asm.GetManifestResourceNames().First(n => n.EndsWith("Schema.sql"));
                using (var reader = new StreamReader(asm.GetManifestResourceStream(name)))
                {
                    _schema = reader.ReadToEnd();
                }
            }
            return _schema;
        }
    }
}
