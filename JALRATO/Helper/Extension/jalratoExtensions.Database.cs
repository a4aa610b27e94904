/*
 * Builds the ADO.NET commands used against the SQLite store. CreateSQLCommand makes a command on
 * the connection, carrying its current transaction, and the other methods set text and add
 * parameters on such commands. The pbs_RFMSC fetch, fetch-all and delete helpers share one private
 * builder, RFMSCCommand. It appends a WHERE on the database and table names and, when a key is
 * given, on the key fields. The inserted id is read by a separate query on the same connection, so
 * it must run right after the insert.
 */
using System;
using System.Data;
using JALRATO.Database;
using Microsoft.Data.Sqlite;

namespace JALRATO.Helper.Extension
{
    /// <summary>Command, parameter and pbs_RFMSC extensions of the database layer (see JALRATO.Database).</summary>
    public static partial class jalratoExtensions
    {
        public static IDbCommand CreateSQLCommand(this IDbConnection cn, CommandType pType = CommandType.Text)
        {
            // The cast throws InvalidCastException unless cn is a SqliteConnection; the
            // transaction is taken only when cn is a DBConnection, otherwise it stays null.
            return new DBCommand { Connection = (SqliteConnection)cn, Transaction = (cn as DBConnection)?.CurrentTransaction, CommandType = pType };
        }

        /// <summary>Sets the command; a stored procedure's text is loaded from pbs_PROCEDURE and run as text.</summary>
        public static void SetDBCommand(this IDbCommand cm, CommandType pType, string pCommandText)
        {
            cm.CommandType = pType;
            cm.CommandText = pCommandText;
        }

        public static IDbDataParameter AddWithValue(this IDataParameterCollection p, string pName, object pValue)
        {
            // A null value becomes DBNull.Value, so the parameter sends a database NULL instead of
            // being left without a value.
            var prm = new DBParameter(pName, pValue ?? DBNull.Value);
            p.Add(prm);
            return prm;
        }

        /// <summary>An output parameter is not bound on SQLite: it is returned without being added.</summary>
        public static IDbDataParameter AddWithValue(this IDataParameterCollection p, string pName, object pValue, ParameterDirection pDirection)
        {
            if (pDirection != ParameterDirection.Input)
            {
                return new DBParameter(pName, pValue ?? DBNull.Value) { Direction = pDirection };
            }
            return p.AddWithValue(pName, pValue);
        }

        /// <summary>The id of the row the command inserted (SQLite: last_insert_rowid()).</summary>
        public static int GetReturnIdAsInteger(this IDbCommand cm, string pParamName)
        {
            using (var id = cm.Connection.CreateSQLCommand())
            {
                id.CommandText = "SELECT last_insert_rowid()";
                // last_insert_rowid() is kept per connection, hence the query on cm's own
                // connection; Convert.ToInt32 throws OverflowException for a rowid above
                // int.MaxValue.
                return Convert.ToInt32(id.ExecuteScalar());
            }
        }

        public static IDbCommand Get_RFMSCFetchCommand(this IDbConnection cn, string pDB, string pTB, string pKey)
        {
            return RFMSCCommand(cn, "SELECT * FROM pbs_RFMSC", pDB, pTB, pKey);
        }

        public static IDbCommand Get_RFMSC_FetchAllCommand(this IDbConnection cn, string pDB, string pTB)
        {
            return RFMSCCommand(cn, "SELECT * FROM pbs_RFMSC", pDB, pTB, null);
        }

        public static IDbCommand Get_RFMSC_DeleteCommand(this IDbConnection cn, string pDB, string pTB, string pKey)
        {
            return RFMSCCommand(cn, "DELETE FROM pbs_RFMSC", pDB, pTB, pKey);
        }

        /// <summary>The pbs_RFMSC upsert; the caller adds @PBS_DB, @PBS_TB, @KEY_FIELDS, @LOOKUP, @UPDATED, @PSM_DATA.</summary>
        public static IDbCommand Get_pbs_RFMSC_InsertUpdateCommand(this IDbConnection cn)
        {
            var cm = cn.CreateSQLCommand();
            cm.SetDBCommand(CommandType.StoredProcedure, "pbs_RFMSC_InsertUpdate");
            return cm;
        }

        private static IDbCommand RFMSCCommand(IDbConnection cn, string pSQL, string pDB, string pTB, string pKey)
        {
            var cm = cn.CreateSQLCommand();
            // With pKey "x" the text ends "WHERE PBS_DB = @PBS_DB AND PBS_TB = @PBS_TB AND
            // KEY_FIELDS = @KEY_FIELDS"; with null, the key test and its parameter are left out,
            // so every key of that table matches.
            cm.CommandText = pSQL + " WHERE PBS_DB = @PBS_DB AND PBS_TB = @PBS_TB" + (pKey == null ? "" : " AND KEY_FIELDS = @KEY_FIELDS");
            cm.Parameters.AddWithValue("@PBS_DB", pDB);
            cm.Parameters.AddWithValue("@PBS_TB", pTB);
            if (pKey != null)
            {
                cm.Parameters.AddWithValue("@KEY_FIELDS", pKey);
            }
            return cm;
        }
    }
}
