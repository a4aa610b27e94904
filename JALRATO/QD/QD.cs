/*
 * Builds the SELECT text of a named system query. GetSystemQD picks the FROM part, filters and
 * selected columns are collected on the instance, and BuildSQL puts them together. BuildSQL fills
 * in the company code and reads the real columns of the first table through a fresh database
 * connection. Each filter whose guessed column exists there becomes one condition, and the
 * conditions are joined with AND. They are added after a WHERE already in the FROM part, or start
 * a new one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.QD
{
    /// <summary>
    /// Query definition: the SELECT of a system query with a WHERE built from a filter dictionary. Each key is a
    /// column (key.GuessFieldName(): LocationId -> LOCATION_ID; keys that are not a column of the table, such as
    /// "$Entity", are left out); a value may start with &lt;&gt;, &gt;=, &lt;=, &gt; or &lt;, else it is an equality;
    /// a yyyy-MM-dd date becomes the int yyyyMMdd and an H:mm time the int HHmm, as the columns hold them.
    /// </summary>
    public class QD
    {
        // system query code -> FROM part; XXX is the company code (XL_DTB)
        private static readonly Dictionary<string, string> _systemQueries = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["VBKG_QUERY"] = "pbs_CRM_VISIT_BOOKING_XXX",
            ["MEDIA_QUERY"] = "pbs_CRM_MEDIA_XXX",
            ["NOTI_QUERY"] = "pbs_CRM_NOTIFICATION_XXX",
            ["CRN_QUERY"] = "pbs_CRM_CRN_XXX",
            ["PROM_QUERY"] = "pbs_CRM_PROM_XXX",
            ["LOG_QUERY"] = "pbs_CRM_LOG_XXX",
            ["NRSTATUS_QUERY"] = "pbs_CRM_NREADSTATUS_XXX",
            ["NEWS_QUERY"] = "pbs_CRM_NEWS_XXX",
            ["PRJ_QUERY"] = "pbs_RE_PROJECT_XXX",
            ["HOCHK_QUERY"] = "pbs_RE_HOCHKLIST_XXX WHERE REC_TYPE = 'H'",
            ["HOCHI_QUERY"] = "pbs_RE_HOCHKLIST_XXX WHERE REC_TYPE = 'D'",
            ["FBK_QUERY"] = "pbs_RE_FBK_XXX",
            ["FBKD_QUERY"] = "pbs_RE_FBKD_XXX",
            ["RENTCTR_QUERY"] = "pbs_RE_RENTCTR_XXX",
            ["FLR_QUERY"] = "pbs_RE_FLOOR_XXX",
            ["BLK_QUERY"] = "pbs_RE_BLOCK_XXX",
            ["TIMETBL_QUERY"] = "velvatix_CRM_TIMETABLE_XXX",
            ["APTM_QUERY"] = "pbs_CRM_APPOINTMENT_XXX",
            ["PEV_QUERY"] = "pbs_REM_EVENT WHERE DTB = 'XXX'",
            ["CPP_QUERY"] = "pbs_CONTRACT_PAYMENT_PLAN WHERE DTB = 'XXX'",
            ["PRO_QUERY"] = "pbs_REM_PROPERTY WHERE DTB = 'XXX'",
            ["CTR_QUERY"] = "pbs_CONTRACT WHERE DTB = 'XXX'",
        };

        /// <summary>
        /// "=" is not listed, so a value with none of these prefixes becomes an equality.
        /// Two-character operators come first so that "&gt;=5" is read as "&gt;=" and "5", not as
        /// "&gt;" and "=5".
        /// </summary>
        private static readonly string[] _operators = { "<>", ">=", "<=", ">", "<" };

        /// <summary>
        /// Set only by GetSystemQD, and BuildSQL needs it, so instances are meant to come from
        /// there.
        /// </summary>
        private string _from;
        /// <summary>
        /// Filter key to raw value text. Keys are kept as given and are mapped to columns only in
        /// BuildSQL.
        /// </summary>
        private readonly Dictionary<string, string> _filters = new Dictionary<string, string>();
        /// <summary>
        /// Columns to select, in the order added; when it is empty the query selects *.
        /// </summary>
        private readonly List<string> _fields = new List<string>();

        public string Descriptn { get; set; }
        public string AnalQ0 { get; set; }
        public string XL_DTB { get; set; }

        public static QD GetSystemQD(string pCode)
        {
            // Codes match without regard to case. An unknown code throws KeyNotFoundException from
            // the dictionary lookup.
            return new QD { _from = _systemQueries[pCode] };
        }

        public void InsertUpdateFilterDictionary(Dictionary<string, string> pFilters)
        {
            foreach (var filter in pFilters)
            {
                // A key already present takes the new value, so repeated calls merge filters and
                // the last value wins.
                _filters[filter.Key] = filter.Value;
            }
        }

        public void AddSelectedField(string pField)
        {
            _fields.Add(pField);
        }

        /// <summary>The SELECT text (the callers pass no arguments or empty ones).</summary>
        public string BuildSQL(string pArg1 = "", string pArg2 = "")
        {
            // Single quotes are doubled because the code lands inside quoted SQL literals such as
            // DTB = 'XXX'.
            var dtb = (string.IsNullOrEmpty(XL_DTB) ? Ctx.EntityInfo.CurrentBECode : XL_DTB).Replace("'", "''");
            var from = _from.Replace("XXX", dtb);
            // Only the text before the first space is the table name, so a FROM part carrying its
            // own WHERE still yields just the table.
            var columns = TableColumns(from.Split(' ')[0]);
            var where = new List<string>();
            foreach (var filter in _filters)
            {
                var column = filter.Key.GuessFieldName();
                // The column set ignores case, so a guessed upper-case name matches a column
                // declared in lower case.
                if (columns.Contains(column))
                {
                    where.Add(Condition(column, filter.Value ?? string.Empty));
                }
            }
            var sql = "SELECT " + (_fields.Count == 0 ? "*" : string.Join(", ", _fields)) + " FROM " + from;
            // Example: FROM "T WHERE DTB = 'A'" with one kept filter gives "SELECT * FROM T WHERE
            // DTB = 'A' AND COL = 'x'".
            return where.Count == 0 ? sql : sql + (from.Contains(" WHERE ") ? " AND " : " WHERE ") + string.Join(" AND ", where);
        }

        private static string Condition(string pColumn, string pValue)
        {
            // The operator prefix is cut off, and the rest is tested first as a date, then as a
            // time, else quoted as text.
            var op = _operators.FirstOrDefault(o => pValue.StartsWith(o)) ?? "=";
            var value = op == "=" ? pValue : pValue.Substring(op.Length);
            if (DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                // Dates and times are written unquoted as numbers to match the int columns.
                return pColumn + " " + op + " " + date.ToString("yyyyMMdd");
            }
            if (DateTime.TryParseExact(value, "H:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
            {
                // Example: "<9:30" gives "COL < 930". H:mm accepts 9:30 and 14:05 but not 9:5,
                // which falls through to a quoted text.
                return pColumn + " " + op + " " + (time.Hour * 100 + time.Minute);
            }
            // Quotes inside the value are doubled so the literal stays closed. Plain numbers are
            // compared as quoted text here too.
            return pColumn + " " + op + " '" + value.Replace("'", "''") + "'";
        }

        private static HashSet<string> TableColumns(string pTable)
        {
            var columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var cn = ConnectionFactory.GetDBConnection())
            using (var cm = cn.CreateSQLCommand())
            {
                // Lists the column names of the table, with the name passed as a parameter. An
                // unknown table gives no rows, so every filter is dropped.
                cm.CommandText = "SELECT name FROM pragma_table_info(@TABLE)";
                cm.Parameters.AddWithValue("@TABLE", pTable);
                using (var dr = cm.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        columns.Add(dr.GetString(0));
                    }
                }
            }
            return columns;
        }
    }
}
