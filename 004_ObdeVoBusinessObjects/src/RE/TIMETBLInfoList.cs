using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Csla.Data;
using JALRATO.BO.CRM.TimeTable;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.Services;
using JALRATO.SmartData;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// The time tables (TIMETBL rows, cached) and the time table of a hand-over person on a date.
    /// </summary>
    public class TIMETBLInfoList
    {
        private class Row
        {
            internal string Code, DayType, DayOfWeek;
            internal int EffectiveDate, Date;
            internal string Slots;
        }

        private static List<Row> _rows;
        private static string _DTB = string.Empty;
        private static readonly object _lock = new object();

        public static void InvalidateCache()
        {
            _rows = null;
        }

        private static List<Row> GetRows()
        {
            string dtb = Ctx.EntityInfo.GetMasterEntityCode(typeof(TIMETBL));
            lock (_lock)
            {
                if (_rows != null && _DTB == dtb) return _rows;
                var rows = new List<Row>();
                using (var cn = ConnectionFactory.GetDBConnection(true))
                using (var cm = cn.CreateSQLCommand(CommandType.Text))
                {
                    cm.SetDBCommand(CommandType.Text, "SELECT * FROM velvatix_CRM_TIMETABLE_" + dtb);
                    using (var dr = new SafeDataReader(cm.ExecuteReader()))
                    {
                        while (dr.Read())
                        {
                            rows.Add(new Row
                            {
                                Code = dr.GetString("CODE").TrimEnd(),
                                DayType = dr.GetString("DAY_TYPE").TrimEnd(),
                                DayOfWeek = dr.GetString("DAY_OF_WEEK").TrimEnd(),
                                EffectiveDate = dr.GetInt32("EFFECTIVE_DATE"),
                                Date = dr.GetInt32("DATE"),
                                Slots = dr.GetString("TIME_SLOTS")
                            });
                        }
                    }
                }
                _DTB = dtb;
                _rows = rows;
                return rows;
            }
        }

        /// <summary>
        /// Time table of a resource on a date (yyyyMMdd or yyyy-MM-dd): the slots of its TIMETBL row for that exact date,
        /// else of the row for the weekday (MON..SUN), else of the row for the day type (Working Day/Weekend);
        /// among several rows, the one with the latest effective date not after the date.
        /// </summary>
        public static TimeTable GetTimeTable(string pResource, string pDate)
        {
            var date = new SmartDate(pDate).Date;
            int day = new SmartDate(pDate).DBValueInt;
            string dow = date.DayOfWeek.ToString().Substring(0, 3).ToUpperInvariant();
            string dayType = date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday ? "Weekend" : "Working Day";

            var rows = GetRows().Where(r => r.Code == pResource && r.EffectiveDate <= day).ToList();
            var row = Latest(rows.Where(r => r.Date == day))
                   ?? Latest(rows.Where(r => r.Date == 0 && Has(r.DayOfWeek, dow)))
                   ?? Latest(rows.Where(r => r.Date == 0 && string.IsNullOrEmpty(r.DayOfWeek) && Has(r.DayType, dayType)));

            return new TimeTable(pResource, day.ToString(), row == null ? new List<TimeSlot>() : ReadSlots(row.Slots));
        }

        public static Task<TimeTable> GetTimeTableAsync(string pResource, string pDate)
        {
            return Task.FromResult(GetTimeTable(pResource, pDate));
        }

        private static Row Latest(IEnumerable<Row> pRows)
        {
            return pRows.OrderByDescending(r => r.EffectiveDate).FirstOrDefault();
        }

        private static bool Has(string pList, string pValue)
        {
            return pList.Split(new[] { ',', ';' }).Any(s => string.Equals(s.Trim(), pValue, StringComparison.OrdinalIgnoreCase));
        }

        private static List<TimeSlot> ReadSlots(string pData)
        {
            var slots = new List<TimeSlot>();
            try
            {
                foreach (var element in XElement.Parse(Compressor.Decompress(pData)).Descendants("ts"))
                {
                    slots.Add(TimeSlot.FromXML(element));
                }
            }
            catch (Exception)
            {
                // Unreadable slot data gives no slots here; TIMETBL refuses to load it
            }
            return slots;
        }
    }
}
