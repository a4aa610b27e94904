/*
 * Lists appointments through the system query APTM_QUERY. GetInfoListAsync keeps one static cached
 * list for calls without filters, reading it again when the master entity code changes or after
 * InvalidateCache. Filtered calls always go to the database. Fetch renames filter keys through the
 * alias table, selects all columns and orders rows by date, start time and line number, then turns
 * each row into an APTMInfo. GetBookedAppointmentsByResource builds a date, resource and status
 * filter and returns the list typed as object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Csla;
using Csla.Data;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// Appointments (pbs_CRM_APPOINTMENT_XXX) for a filter dictionary; the unfiltered list is cached until InvalidateCache.
    /// Filter keys are the column-named ones (LocationId, VisitorId, ResourceId, ApDate...) or APTM's property names; values as QD takes them (<>Cancel, yyyy-MM-dd, H:mm).
    /// </summary>
    [Serializable]
    public class APTMInfoList : ReadOnlyListBase<APTMInfoList, APTMInfo>
    {
        // APTM's property names -> the column-named keys
        private static readonly Dictionary<string, string> _aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "PropertyId", "LocationId" }, { "EmplCode", "ResourceId" }, { "CustomerId", "VisitorId" },
            { "TransType", "VisitType" }, { "HandOverId", "BookingNo" }
        };

        /// <summary>
        /// The unfiltered list shared by all callers, the entity code it was loaded for, and the
        /// lock that guards both.
        /// </summary>
        [NonSerialized]
        private static APTMInfoList _list;
        private static string _DTB = string.Empty;
        private static readonly object _cacheLock = new object();

        [RunLocal]
        [Create]
        private void Create()
        { }

        public static Task<APTMInfoList> GetInfoListAsync(Dictionary<string, string> pFilters)
        {
            string dtb = Ctx.EntityInfo.GetMasterEntityCode(typeof(APTM));
            // A null dictionary and an empty one are treated alike: both take the cached path.
            if (pFilters == null || pFilters.Count == 0)
            {
                lock (_cacheLock)
                {
                    // Example: the list was loaded for entity A and a call comes for entity B. The
                    // list is read again and replaces the cached one.
                    if (_list == null || _DTB != dtb)
                    {
                        _list = Fetch(dtb, null);
                        _DTB = dtb;
                    }
                    return Task.FromResult(_list);
                }
            }
            // Filtered results are never cached and are read outside the lock.
            return Task.FromResult(Fetch(dtb, pFilters));
        }

        /// <summary>
        /// The appointments (not cancelled) of a resource on a date.
        /// </summary>
        public static object GetBookedAppointmentsByResource(string pDate, string pResource)
        {
            // SmartDate turns the date text into its own Text form before it is used as a filter
            // value. The keys are already column-named, so no alias applies.
            var filters = new Dictionary<string, string> { { "ApDate", new SmartDate(pDate).Text }, { "ResourceId", pResource }, { "Status", "<>Cancel" } };
            // The APTMInfoList is returned typed as object.
            return Fetch(Ctx.EntityInfo.GetMasterEntityCode(typeof(APTM)), filters);
        }

        public static Task<object> GetBookedAppointmentsByResourceAsync(string pDate, string pResource)
        {
            return Task.FromResult(GetBookedAppointmentsByResource(pDate, pResource));
        }

        public static void InvalidateCache()
        {
            // The next unfiltered call reads the list again. Filtered results are not affected,
            // since they are never cached.
            _list = null;
        }

        private static APTMInfoList Fetch(string pDTB, Dictionary<string, string> pFilters)
        {
            var list = DataPortal.Create<APTMInfoList>();
            // Change events are off and the list is writable only while rows are added. Both are
            // restored at the end.
            list.RaiseListChangedEvents = false;
            list.IsReadOnly = false;
            var qd = QD.QD.GetSystemQD("APTM_QUERY");
            qd.XL_DTB = pDTB;
            if (pFilters != null)
            {
                // Example: {"EmplCode": "R1"} becomes {"ResourceId": "R1"}, and keys without an
                // alias pass through unchanged. If a key and its alias are both given, for
                // instance EmplCode and ResourceId, ToDictionary throws ArgumentException on the
                // duplicate key.
                qd.InsertUpdateFilterDictionary(pFilters.ToDictionary(f => _aliases.TryGetValue(f.Key, out string k) ? k : f.Key, f => f.Value));
            }
            qd.AddSelectedField("*");
            using (var cn = ConnectionFactory.GetDBConnection(true))
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // Appointments with the same date and start time are ordered by line number, so
                // the order is stable from one read to the next.
                cm.SetDBCommand(CommandType.Text, qd.BuildSQL() + " ORDER BY AP_DATE, FROM_TIME, LINE_NO");
                using (var dr = new SafeDataReader(cm.ExecuteReader()))
                {
                    while (dr.Read())
                    {
                        list.Add(APTMInfo.GetAPTMInfo(dr));
                    }
                }
            }
            list.IsReadOnly = true;
            list.RaiseListChangedEvents = true;
            return list;
        }
    }
}
