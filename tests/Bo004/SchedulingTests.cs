/*
 * Tests the hand-over scheduling objects against a temporary database: staff kept as lookups, time
 * tables resolved per date, appointments booked, filtered, noticed and copied to local storage.
 * Each test saves its own rows through the business objects, then reads them back through the info
 * lists or the scheduling interface. The info lists and lookup categories keep static caches, so
 * the constructor clears them before every test and later reads see only rows saved in that test's
 * run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Csla;
using JALRATO.BO;
using JALRATO.BO.CRM;
using JALRATO.BO.CRM.TimeTable;
using JALRATO.BO.RE;
using JALRATO.Interfaces;
using JALRATO.Services;
using Xunit;

namespace Enterprise.Tests.Bo004
{
    /// <summary>Hand-over staff, their time tables and appointments: what the booking page rests on.</summary>
    [Collection("Database")]
    public class SchedulingTests : IClassFixture<TempDatabase>
    {
        /// <summary>
        /// xUnit builds a new instance per test, so this runs before each one. TIMETBLInfoList
        /// holds its rows in a static list that is only reloaded when the entity code changes, so
        /// without these calls a test would resolve time tables from rows cached by an earlier
        /// test.
        /// </summary>
        public SchedulingTests()
        {
            HandOverPersonInfoList.InvalidateCache();
            TIMETBLInfoList.InvalidateCache();
            APTMInfoList.InvalidateCache();
            LOOKUPInfoList.InvalidateCategoryCache(Settings.Category);
            LOOKUPInfoList.InvalidateCategoryCache(FormatedTextInfoList.Category);
        }

        private static async Task<HandOverPerson> SaveStaffAsync(string pCode, string pName, string pSuspend = "")
        {
            var emp = await HandOverPerson.NewHandOverPersonAsync(pCode);
            emp.Name = pName;
            emp.Suspend = pSuspend;
            await ((IEditable)emp).SaveBOAsync();
            return emp;
        }

        private static async Task<TIMETBL> SaveTimeTableAsync(string pEmpl, Action<TIMETBL> pSet, params string[] pSlots)
        {
            var tt = await TIMETBL.NewTIMETBLAsync("");
            tt.HandoverPerson = pEmpl;
            tt.EffectiveDate = "2026-01-01";
            pSet(tt);
            foreach (var s in pSlots)
                tt.TimeSlots.Add(DataPortal.Create<TimeSlot>("T", DateTime.Parse("2026-01-01 " + s.Split('-')[0]), "2026-01-01 " + s.Split('-')[1]));
            return (TIMETBL)await tt.SaveBOAsync();
        }

        private static async Task<APTM> SaveAppointmentAsync(string pEmpl, string pDate, string pFrom, string pTo, string pUnit = "U1", string pEmail = "")
        {
            var ap = await APTM.NewAPTMAsync("");
            ap.ApDate = pDate;
            ap.FromTime = pFrom;
            ap.ToTime = pTo;
            ap.EmplCode = pEmpl;
            ap.PropertyId = pUnit;
            ap.CustomerId = "C1";
            ap.Email = pEmail;
            return (APTM)await ap.SaveBOAsync();
        }

        private static async Task SaveLookupAsync(string pCategory, string pCode, string pText, string pText1 = "")
        {
            var criteria = new Dictionary<string, string> { ["LookupCategory"] = pCategory, ["Code"] = pCode };
            var lkp = (LOOKUP)await JALRATO.CORE.BOFactory.CreateBOIfNotExistsAsync("JALRATO.BO.LOOKUP", criteria);
            lkp.Descriptn = pText;
            lkp.Descriptn1 = pText1;
            // The lookup may already exist from an earlier call with the same category and code,
            // so it is written only when a value actually changed.
            if (lkp.IsDirty) await lkp.SaveBOAsync();
        }

        [Fact]
        public async Task Hand_over_person_is_kept_as_a_lookup()
        {
            await SaveStaffAsync("E1", "Anna", "Y");
            // A second new person with a code already saved must fail, and the message must say
            // "already exists".
            Assert.Contains("already exists", (await Assert.ThrowsAnyAsync<Exception>(() => HandOverPerson.NewHandOverPersonAsync("E1"))).Message);

            Assert.Equal("Anna", (await HandOverPerson.GetHandOverPersonAsync("E1")).Name);
            Assert.Single(HandOverPersonInfoList.GetInfoList());
            Assert.Equal("Y", HandOverPersonInfoList.GetHandOverPersonInfo("E1").Suspend);

            await HandOverPerson.DeleteHandOverPersonAsync("E1");
            Assert.False(await HandOverPerson.ExistsAsync("E1"));
            Assert.Empty(HandOverPersonInfoList.GetInfoList());
        }

        [Fact]
        public async Task Time_table_of_a_date_is_the_exact_date_row_else_the_weekday_row_else_the_day_type_row_less_the_appointments()
        {
            await SaveStaffAsync("E2", "Binh");
            // The row is kept so the test can later fetch, edit, corrupt and delete it by its line
            // number.
            var weekday = await SaveTimeTableAsync("E2", t => t.DayOfWeek = "MON,TUE,WED,THU,FRI", "8:00-9:30", "9:30-11:00", "13:00-14:30");
            await SaveTimeTableAsync("E2", t => t.Date = "2026-12-14", "13:00-14:00");
            await SaveTimeTableAsync("E2", t => t.DayType = "Weekend", "9:00-10:00");
            // The TUE row belongs to E9, so the code filter must keep it out of E2's Tuesday.
            await SaveTimeTableAsync("E9", t => t.DayOfWeek = "TUE", "7:00-8:00");
            await SaveAppointmentAsync("E2", "2026-12-15", "8:30", "9:00");
            // The 13:00 appointment is saved as cancelled, so the 13:00 - 14:30 slot it covers
            // must still be offered.
            var cancelled = await SaveAppointmentAsync("E2", "2026-12-15", "13:00", "14:30");
            cancelled.Status = "Cancel";
            cancelled.Notes = "Cancelled";
            await cancelled.SaveBOAsync();

            var fetched = await TIMETBL.GetTIMETBLAsync(weekday.LineNo);
            Assert.Equal(3, fetched.TimeSlots.Count);
            fetched.Description = "Office hours";
            await fetched.SaveBOAsync();
            // A re-save that only changes the description must keep all three slots.
            Assert.Equal(("Office hours", 3), ((await TIMETBL.GetTIMETBLAsync(weekday.LineNo)).Description, fetched.TimeSlots.Count));
            ISchedulingResource res = HandOverPersonInfoList.GetHandOverPersonInfo("E2");
            string Slots(TimeTable t) => string.Join(" ", t.TimeSlots.Select(s => s.ToString()));
            // 2026-12-14 is a Monday that has its own date row, so that row's single slot wins
            // over the weekday row.
            Assert.Equal("13:00 - 14:00", Slots(res.GetTimeTableAt("2026-12-14")));
            // Tuesday 2026-12-15 uses the weekday row; 8:00 - 9:30 is dropped because the
            // 8:30-9:00 appointment falls inside it, and 13:00 - 14:30 stays because that
            // appointment was cancelled.
            Assert.Equal("9:30 - 11:00 13:00 - 14:30", Slots(await res.GetTimeTableAtAsync("2026-12-15")));
            Assert.Equal("8:00 - 9:30 9:30 - 11:00 13:00 - 14:30", Slots(res.GetTimeTableAt("2026-12-16")));
            // 2026-12-19 is a Saturday; the weekday row does not list SAT, so E2's Weekend
            // day-type row supplies 9:00 - 10:00.
            Assert.Equal("9:00 - 10:00", Slots(res.GetTimeTableAt("2026-12-19")));
            // Every row takes effect on 2026-01-01, after this date, so no row applies and the
            // list is empty.
            Assert.Empty(res.GetTimeTableAt("2025-12-16").TimeSlots);

            // Slot data that cannot be read is written straight into the row; fetching the TIMETBL
            // must then fail, whereas the info list would only return no slots.
            await JALRATO.Database.SQLCommander.RunInsertUpdateAsync("UPDATE velvatix_CRM_TIMETABLE_DEMO SET TIME_SLOTS = 'not slots' WHERE LINE_NO = " + weekday.LineNo, "");
            await Assert.ThrowsAnyAsync<Exception>(() => TIMETBL.GetTIMETBLAsync(weekday.LineNo));

            await TIMETBL.DeleteTIMETBLAsync(weekday.LineNo);
            Assert.False(await TIMETBL.ExistsAsync(weekday.LineNo));
        }

        [Fact]
        public async Task Time_table_script_generates_the_slots_of_the_day()
        {
            var tt = await TIMETBL.NewTIMETBLAsync("");
            // GenerateTimeSlots is non-public, so it is invoked by reflection and awaited as the
            // Task it returns.
            await (Task)typeof(TIMETBL).GetMethod("GenerateTimeSlots", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tt, null);
            // Six 90-minute slots run back to back from 8:00 to 17:00, numbered 1 to 6.
            Assert.Equal("8:00 - 9:30,9:30 - 11:00,11:00 - 12:30,12:30 - 14:00,14:00 - 15:30,15:30 - 17:00", string.Join(",", tt.TimeSlots));
            Assert.Equal(6, tt.TimeSlots.Last().No);
        }

        [Fact]
        public async Task Appointment_is_booked_listed_by_filter_and_noticed()
        {
            // Notices go to a fresh temporary log file, so the checks that follow read only what
            // this test wrote.
            TextLogger.LogFile = Path.GetTempFileName();
            await SaveLookupAsync(Settings.Category, nameof(Settings.SendAppointmentNotification), "Y");

            var ap = await SaveAppointmentAsync("", "2026-12-17", "8:00", "9:30", "U7", "buyer@example.com");
            Assert.Contains("buyer@example.com", File.ReadAllText(TextLogger.LogFile));
            var back = await APTM.GetAPTMAsync(ap.LineNo);
            Assert.Equal(("2026-12-17", "8:00", "9:30", "U7"), (back.ApDate, back.FromTime, back.ToTime, back.PropertyId));
            Assert.True(await APTM.ExistsAsync(ap.LineNo));

            // A filter value starting with "<>" asks for rows whose field is not equal to it, so
            // cancelled appointments are left out.
            var mine = await APTMInfoList.GetInfoListAsync(new() { ["LocationId"] = "U7", ["VisitorId"] = "C1", ["Status"] = "<>Cancel" });
            Assert.Equal(("", "8:00", "9:30"), (mine.LastOrDefault().ResourceId, mine.LastOrDefault().FromTime, mine.LastOrDefault().ToTime));
            Assert.Single(await APTMInfoList.GetInfoListAsync(new() { ["ApDate"] = "2026-12-17", ["FromTime"] = "8:00", ["Status"] = "<>Cancel" }));
            // The only appointment on that date starts at 8:00, so the ">9:00" filter matches
            // nothing.
            Assert.Empty(await APTMInfoList.GetInfoListAsync(new() { ["ApDate"] = "2026-12-17", ["FromTime"] = ">9:00" }));
            Assert.Single(await ((ISupportQueryInfoList)ap).GetInfoListAsync(new() { ["PropertyId"] = "U7" }));

            await APTM.DeleteAPTMAsync(ap.LineNo);
            Assert.False(await APTM.ExistsAsync(ap.LineNo));
        }

        [Fact]
        public async Task Appointment_notice_takes_its_template()
        {
            TextLogger.LogFile = Path.GetTempFileName();
            await SaveLookupAsync(Settings.Category, nameof(Settings.SendAppointmentNotification), "Y");
            await SaveLookupAsync(FormatedTextInfoList.Category, "APTM_NOTICE", "Hand-over of {PropertyId}", "Dear {Recipient}, see you at {FromTime}");

            await SaveAppointmentAsync("", "2026-12-21", "14:00", "15:30", "U8", "c8@example.com");
            string log = File.ReadAllText(TextLogger.LogFile);
            Assert.Contains("Hand-over of U8", log);
            // {Recipient} is filled with the appointment's e-mail address, and {FromTime} with its
            // start time.
            Assert.Contains("Dear c8@example.com, see you at 14:00", log);
        }

        [Fact]
        public async Task Appointment_local_storage_round_trip()
        {
            var ap = await SaveAppointmentAsync("E3", "2026-12-18", "9:30", "11:00");
            ISupportLocalStorage local = ap;
            await local.CopyToLocalStorageAsync();
            // Deleting the database row shows that the fetch below is served from local storage
            // alone.
            await APTM.DeleteAPTMAsync(ap.LineNo);

            var copy = (APTM)await local.FetchFromLocalStorageAsync(ap.LineNo);
            Assert.Equal(("2026-12-18", "9:30", "E3"), (copy.ApDate, copy.FromTime, copy.EmplCode));
            await local.DeleteInLocalStorageAsync(ap.LineNo);
            // Once the local copy is gone, the fetch returns an empty appointment rather than
            // throwing.
            Assert.Equal("", ((APTM)await local.FetchFromLocalStorageAsync(ap.LineNo)).ApDate);
        }
    }
}
