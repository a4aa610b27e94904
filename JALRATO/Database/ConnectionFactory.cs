using System.Data;

namespace JALRATO.Database
{
    /// <summary>Connections to the main database (SQLite, Ctx.AppConfig.MainConnectionString).</summary>
    public static class ConnectionFactory
    {
        /// <summary>Opens the main database; there is only the one database here, so OnPremise changes nothing.</summary>
        public static IDbConnection GetDBConnection(bool OnPremise = false)
        {
            return SqliteProvider.Open(Ctx.AppConfig.MainConnectionString);
        }
    }
}
