/*
 * Runs SQL text on the main database through short-lived connections. Each call opens its own
 * connection from ConnectionFactory, creates a command on it, runs the text, and disposes both
 * before it returns. The scalar method gives an int; the other two give the affected-row count.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using JALRATO.Helper.Extension;

namespace JALRATO.Database
{
    /// <summary>Runs plain SQL text on the main database (the connection name is always "" here: the main database).</summary>
    public static class SQLCommander
    {
        public static async Task<int> GetScalarIntegerAsync(string pSQL, string pConnectionName = "")
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            using (var cm = (DbCommand)cn.CreateSQLCommand())
            {
                cm.CommandText = pSQL;
                var value = await cm.ExecuteScalarAsync();
                // No row or an SQL NULL gives 0. A value outside the int range makes
                // Convert.ToInt32 throw.
                return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
            }
        }

        public static int RunInsertUpdate(string pSQL, string pConnectionName)
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            using (var cm = cn.CreateSQLCommand())
            {
                cm.CommandText = pSQL;
                return cm.ExecuteNonQuery();
            }
        }

        public static async Task<int> RunInsertUpdateAsync(string pSQL, string pConnectionName)
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            using (var cm = (DbCommand)cn.CreateSQLCommand())
            {
                cm.CommandText = pSQL;
                return await cm.ExecuteNonQueryAsync();
            }
        }
    }
}
