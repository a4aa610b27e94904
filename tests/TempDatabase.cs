using System;
using System.IO;
using JALRATO;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// A temporary SQLite database (main and local file) for one test class: Ctx points at it, company "DEMO".
    /// Use as IClassFixture&lt;TempDatabase&gt; on classes in [Collection("Database")] (Ctx is static, so they run one at a time).
    /// </summary>
    public sealed class TempDatabase : IDisposable
    {
        /// <summary>
        /// A fresh directory for each fixture, so no class reads another class's files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "enterprise-tests-" + Guid.NewGuid().ToString("N"));

        public TempDatabase()
        {
            Directory.CreateDirectory(_dir);
            Ctx.AppConfig.MainConnectionString = "Data Source=" + Path.Combine(_dir, "main.db");
            Ctx.AppConfig.LocalConnectionString = "Data Source=" + Path.Combine(_dir, "local.db");
            Ctx.AppConfig.APIServer = null;
            Ctx.EntityInfo.CurrentBECode = "DEMO";
            Ctx.UserInfo.CurrentUserCode = "TESTER";
        }

        public void Dispose()
        {
            // Pooled SQLite connections keep the files open, so clear them first or the delete
            // fails.
            SqliteConnection.ClearAllPools();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// Classes in this collection never run in parallel, because each one points the static Ctx at
    /// its own database.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection { }
}
