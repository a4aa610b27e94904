/*
 * Hands out numbers from sequences stored as pbs_LOOKUP rows of category SEQ, where LOOKUP_ALT
 * holds the last number given. TakeNumberAsync reads that value, works out its successor with
 * Next, and writes it back. It then drops the SEQ category from the LOOKUPInfoList cache, so
 * cached lookups show the new value. PeekNumber does the same read and step without writing
 * anything. SEQInfoList checks whether a sequence code exists by asking LOOKUP with the same
 * category.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using JALRATO.Database;
using JALRATO.Helper.Extension;

namespace JALRATO.BO
{
    /// <summary>
    /// Numbering sequences, kept as lookups of category SEQ: the code, and the last number taken (LookupAlt), e.g. HO00012.
    /// </summary>
    public class SEQ
    {
        /// <summary>
        /// Used both for the queries here and by SEQInfoList.
        /// </summary>
        internal const string Category = "SEQ";
        /// <summary>
        /// A static lock: two calls in this process cannot read the same last number. It does not
        /// reach other processes that use the same database.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>Takes the next number of the sequence: the last one with its trailing digits counted up (HO00012 -> HO00013).</summary>
        public static Task<string> TakeNumberAsync(string pSeqCode)
        {
            lock (_lock)
            {
                // The read in LastNumber and the write below each open their own connection.
                string next = Next(LastNumber(pSeqCode));
                using (var cn = ConnectionFactory.GetDBConnection())
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.CommandText = "UPDATE pbs_LOOKUP SET LOOKUP_ALT = @NEXT WHERE DTB = @DTB AND CATEGORY = @CATEGORY AND CODE = @CODE";
                    cm.Parameters.AddWithValue("@NEXT", next);
                    cm.Parameters.AddWithValue("@DTB", Ctx.EntityInfo.GetMasterEntityCode(typeof(SEQ)));
                    cm.Parameters.AddWithValue("@CATEGORY", Category);
                    cm.Parameters.AddWithValue("@CODE", pSeqCode);
                    cm.ExecuteNonQuery();
                }
                // Without this, LOOKUPInfoList would keep serving the old LOOKUP_ALT for the SEQ
                // category.
                LOOKUPInfoList.InvalidateCategoryCache(Category);
                return Task.FromResult(next);
            }
        }

        /// <summary>The number TakeNumberAsync would give now.</summary>
        internal static string PeekNumber(string pSeqCode) => Next(LastNumber(pSeqCode));

        private static string LastNumber(string pSeqCode)
        {
            using (var cn = ConnectionFactory.GetDBConnection())
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                cm.CommandText = "SELECT LOOKUP_ALT FROM pbs_LOOKUP WHERE DTB = @DTB AND CATEGORY = @CATEGORY AND CODE = @CODE";
                cm.Parameters.AddWithValue("@DTB", Ctx.EntityInfo.GetMasterEntityCode(typeof(SEQ)));
                cm.Parameters.AddWithValue("@CATEGORY", Category);
                cm.Parameters.AddWithValue("@CODE", pSeqCode);
                // A missing row or a NULL value gives an empty string, and Next then returns "1".
                // Trim removes blank padding.
                return (cm.ExecuteScalar() as string ?? string.Empty).Trim();
            }
        }

        internal static string Next(string pLast)
        {
            // A lazy prefix followed by greedy trailing digits. Example: "HO00012" gives prefix
            // "HO", digits "00012", n = 12, and the result "HO00013". "HO99" becomes "HO100", so
            // the width grows. "ABC" becomes "ABC1". Digits too large for a long make long.Parse
            // throw OverflowException.
            var m = Regex.Match(pLast, @"^(.*?)(\d*)$");
            string digits = m.Groups[2].Value;
            long n = digits.Length == 0 ? 0 : long.Parse(digits);
            // The number is padded back to the old digit count, and to at least one digit.
            return m.Groups[1].Value + (n + 1).ToString().PadLeft(Math.Max(digits.Length, 1), '0');
        }
    }

    /// <summary>The numbering sequences (lookups of category SEQ).</summary>
    public class SEQInfoList
    {
        /// <summary>
        /// Asks LOOKUP whether the code exists under category SEQ.
        /// </summary>
        public static Task<bool> ContainsCodeAsync(string pSeqCode) => LOOKUP.ExistsAsync(SEQ.Category, pSeqCode);
    }
}
