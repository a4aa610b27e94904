using System;
using System.Data;
using Microsoft.Data.Sqlite;

namespace JALRATO.Database
{
    /// <summary>
    /// SQLite command that also takes CommandType.StoredProcedure: the procedure's text is loaded from the
    /// pbs_PROCEDURE table (NAME, SQL_TEXT) when its name is set as CommandText, and runs as a text command.
    /// </summary>
    public class DBCommand : SqliteCommand
    {
        private bool _procedure;

        /// <summary>
        /// Set this before CommandText, whose setter reads the flag to decide whether to look the
        /// name up. Any value but StoredProcedure reads back as Text.
        /// </summary>
        public override CommandType CommandType
        {
            get => _procedure ? CommandType.StoredProcedure : CommandType.Text;
            set => _procedure = value == CommandType.StoredProcedure;
        }

        public override string CommandText
        {
            get => base.CommandText;
            // The lookup runs at assignment, so Connection must already be set. Reading
            // CommandText afterwards gives the procedure's SQL, not its name.
            set => base.CommandText = _procedure ? ProcedureText(value) : value;
        }

        private string ProcedureText(string pName)
        {
            using (var cm = Connection.CreateCommand())
            {
                // Microsoft.Data.Sqlite rejects a command that lacks the connection's pending
                // transaction.
                cm.Transaction = Transaction;
                cm.CommandText = "SELECT SQL_TEXT FROM pbs_PROCEDURE WHERE NAME = @NAME";
                cm.Parameters.AddWithValue("@NAME", pName);
                // A missing row and a NULL SQL_TEXT both throw.
                return cm.ExecuteScalar() as string ?? throw new InvalidOperationException("Stored procedure not found: " + pName);
            }
        }
    }

    /// <summary>SQLite connection whose open transaction the commands made by CreateSQLCommand join.</summary>
    public class DBConnection : SqliteConnection
    {
        public DBConnection(string pConnectionString) : base(pConnectionString) { }

        public SqliteTransaction CurrentTransaction => Transaction;
    }

    /// <summary>
    /// SQLite binds input parameters only; this parameter also takes ParameterDirection.Output (set by the callers on
    /// @LINE_NO). The insert procedures do not use it: GetReturnIdAsInteger gives the new row id instead.
    /// </summary>
    public class DBParameter : SqliteParameter
    {
        private ParameterDirection _direction = ParameterDirection.Input;

        public DBParameter(string pName, object pValue) : base(pName, pValue) { }

        public override ParameterDirection Direction
        {
            get => _direction;
            // Kept in this field rather than passed to the base, so a non-Input direction can be
            // set.
            set => _direction = value;
        }
    }
}
