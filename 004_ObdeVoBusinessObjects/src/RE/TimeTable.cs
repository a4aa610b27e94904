using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JALRATO.BO.CRM.TimeTable;

namespace JALRATO.BO.RE
{
    /// <summary>
    /// The time table of one resource on one date: its time slots, less the ones its booked appointments take.
    /// </summary>
    [Serializable]
    public class TimeTable
    {
        internal TimeTable(string pResourceCode, string pDate, IEnumerable<TimeSlot> pSlots)
        {
            ResourceCode = pResourceCode;
            Date = pDate;
            // Slots are ordered by start minute, whatever their stored order.
            TimeSlots = pSlots.OrderBy(s => TimeSlot.Minutes(s.FromTime)).ToList();
        }

        public string ResourceCode { get; }

        /// <summary>The date as yyyyMMdd</summary>
        public string Date { get; }

        /// <summary>The free slots of the day</summary>
        public List<TimeSlot> TimeSlots { get; }

        /// <summary>
        /// Takes out of the time table every slot that overlaps one of the appointments (APTMInfo items).
        /// </summary>
        public void AddAppointments(object pAppointments)
        {
            // Anything that isn't a sequence leaves the slots unchanged, and items that aren't
            // APTMInfo are skipped.
            if (!(pAppointments is IEnumerable list)) return;
            foreach (var aptm in list.OfType<APTMInfo>())
            {
                int from = Minutes(aptm.FromHHmm);
                // An appointment with no length, or one ending before it starts, counts as its
                // first minute, so it still takes out the slot it falls in.
                int to = aptm.ToHHmm > aptm.FromHHmm ? Minutes(aptm.ToHHmm) : from + 1;
                // Ranges are half open, so a slot ending at 09:30 stays when the appointment
                // starts at 0930.
                TimeSlots.RemoveAll(s => TimeSlot.Minutes(s.FromTime) < to && from < TimeSlot.Minutes(s.ToTime));
            }
        }

        private static int Minutes(int pHHmm)
        {
            // 1345 gives 13 * 60 + 45 = 825.
            return pHHmm / 100 * 60 + pHHmm % 100;
        }
    }
}
