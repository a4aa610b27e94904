using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using JALRATO.BO.RE;
using JALRATO.Helper.Extension;
using JALRATO.SmartData;

namespace AppointmentBooking.VM
{
    /// <summary>
    /// State of the booking page: the free hand-over slots of the loaded month, the buyer's booking, a status message.
    /// </summary>
    public class AppointmentVM : INotifyPropertyChanged
    {
        /// <summary>A free slot of a day: "8:00 - 9:30" and the room left.</summary>
        public class Timeslot
        {
            public string BookedTime { get; set; }
            public string Description { get; set; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime BookedDate { get; set; }
        public string BookedTime { get; set; }
        public string BookingId { get; private set; } = "";
        public DateTime OldBookedDate { get; private set; }
        public string OldBookedTime { get; private set; } = "";
        public string StatusMessage { get; private set; } = "";

        private Dictionary<DateTime, List<Timeslot>> _freeSlots = new Dictionary<DateTime, List<Timeslot>>();

        public void Waiting(string pMessage)
        {
            StatusMessage = pMessage;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusMessage)));
        }

        public void Done() => Waiting("");

        /// <summary>The buyer's latest non-cancelled appointment for the unit, if any.</summary>
        public async Task LoadBookingIdIfExistsAsync(string pUnitId, string pBuyerId, string pHandOverId)
        {
            var filters = new Dictionary<string, string> { { "LocationId", pUnitId }, { "VisitorId", pBuyerId }, { "Status", "<>Cancel" } };
            var last = (await APTMInfoList.GetInfoListAsync(filters)).LastOrDefault();
            BookingId = last?.LineNo ?? "";
            if (last != null)
            {
                OldBookedDate = ToDateTime(last.ApDate);
                OldBookedTime = last.FromTime + " - " + last.ToTime;
            }
        }

        /// <summary>
        /// Free slots of every day in the month of the date: the slots of the hand-over staff's time tables that day,
        /// each with room while its non-cancelled appointments are fewer than the staff whose time table holds it.
        /// </summary>
        public async Task LoadBookingSummaryAsync(DateTime pDate)
        {
            var booked = await APTMInfoList.GetInfoListAsync(new Dictionary<string, string> { { "Status", "<>Cancel" } });
            var staff = HandOverPersonInfoList.GetInfoList();
            var freeSlots = new Dictionary<DateTime, List<Timeslot>>();
            for (var day = new DateTime(pDate.Year, pDate.Month, 1); day.Month == pDate.Month; day = day.AddDays(1))
            {
                var offered = new List<(TimeSpan From, TimeSpan To)>();
                foreach (var emp in staff)
                {
                    var table = await TIMETBLInfoList.GetTimeTableAsync(emp.EmplCode, day.ToSunDate().ToString());
                    offered.AddRange(table.TimeSlots.Select(s => (TimeSpan.Parse(s.FromTime), TimeSpan.Parse(s.ToTime))));
                }
                freeSlots[day] = offered.GroupBy(s => s).OrderBy(g => g.Key.From)
                    .Select(g => (Slot: g.Key, Room: g.Count() - booked.Count(a => ToDateTime(a.ApDate) == day && TimeSpan.Parse(a.FromTime) == g.Key.From)))
                    .Where(s => s.Room > 0)
                    .Select(s => new Timeslot { BookedTime = $"{s.Slot.From:h\\:mm} - {s.Slot.To:h\\:mm}", Description = $"({s.Room} slot available)" })
                    .ToList();
            }
            _freeSlots = freeSlots;
        }

        public List<Timeslot> GetFreeTimeSlotsAt(DateTime pDate)
        {
            return _freeSlots.TryGetValue(pDate.Date, out var slots) ? slots.ToList() : new List<Timeslot>();
        }

        /// <summary>Saves a new appointment at BookedDate and BookedTime ("8:00 - 9:30").</summary>
        public async Task<APTM> SubmitBookingAsync(string pUnitId, string pBuyerId, string pHandOverId, string pEmail)
        {
            var times = BookedTime.Split('-');
            var aptm = await APTM.NewAPTMAsync("");
            aptm.PropertyId = pUnitId;
            aptm.CustomerId = pBuyerId;
            aptm.HandOverId = pHandOverId;
            aptm.Email = pEmail;
            aptm.ApDate = BookedDate.ToString("yyyy-MM-dd");
            aptm.FromTime = times[0].Trim();
            aptm.ToTime = times[1].Trim();
            return (APTM)await aptm.SaveBOAsync();
        }

        private static DateTime ToDateTime(string pDate) => DateTime.ParseExact(new SmartDate(pDate).DBValueInt.ToString(), "yyyyMMdd", null);
    }
}
