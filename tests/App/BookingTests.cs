/*
 * Drives the booking page with bUnit against a database filled with sample data, then reads the
 * stored appointments and free-slot counts back through APTMInfoList and AppointmentVM. The
 * constructor sets the entity and user the page's login reads, loads the sample data only when the
 * main connection string differs from the one last loaded into, and registers loose JS interop and
 * the toast service. OpenBooking opens the page with an encoded query token and waits until its
 * first load is done, so each test starts from a ready page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using AppointmentBooking;
using AppointmentBooking.VM;
using Blazored.Toast;
using Bunit;
using JALRATO.BO.RE;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Enterprise.Tests.App
{
    // The booking page and its view model through the real business objects, on a temporary database with the sample data
    [Collection("Database")]
    public class BookingTests : BunitContext, IClassFixture<TempDatabase>
    {
        /// <summary>
        /// Static, so it is shared by every instance of the class: later instances on the same
        /// connection string skip reloading the sample data.
        /// </summary>
        private static string _loadedInto;

        public BookingTests(TempDatabase db)
        {
            // the settings the page's login takes the user and entity from
            JALRATO.Ctx.AppConfig.Entity = JALRATO.Ctx.EntityInfo.CurrentBECode = "DEMO";
            JALRATO.Ctx.AppConfig.User = "TESTER";
            if (_loadedInto != JALRATO.Ctx.AppConfig.MainConnectionString)
            {
                SampleData.LoadAsync().GetAwaiter().GetResult();
                _loadedInto = JALRATO.Ctx.AppConfig.MainConnectionString;
            }
            JSInterop.Mode = JSRuntimeMode.Loose;
            Services.AddBlazoredToast();
        }

        private IRenderedComponent<Booking> OpenBooking()
        {
            // The unit, buyer and handover ids are joined as query text, UTF-8 encoded,
            // Base64-encoded and then appended whole after the '?'.
            var token = Convert.ToBase64String(Encoding.UTF8.GetBytes($"unitid={SampleData.UnitId}&buyerid={SampleData.BuyerId}&handoverid={SampleData.HandOverId}"));
            Services.GetRequiredService<NavigationManager>().NavigateTo("/Booking?" + token);
            var cut = Render<Booking>();
            // Each wait allows up to ten seconds because the page loads its data asynchronously;
            // the combo box losing its disabled attribute shows the slots are ready.
            cut.WaitForAssertion(() => Assert.Contains("LE THI LAN", cut.Markup), TimeSpan.FromSeconds(10));
            cut.WaitForAssertion(() => Assert.Contains("APARTMENT A-12.03 (Tower A)", cut.Markup), TimeSpan.FromSeconds(10));
            cut.WaitForAssertion(() => Assert.False(cut.Find(".dx-combobox-text").HasAttribute("disabled")), TimeSpan.FromSeconds(10));
            cut.WaitForAssertion(() => Assert.True(cut.FindAll(".text-notice p")[2].HasAttribute("hidden")), TimeSpan.FromSeconds(10));	// the first render's loading is done
            return cut;
        }

        /// <summary>
        /// Reads the free count out of a slot description, so '13:30 - 15:00 (2 slot available)'
        /// gives 2; with no '(n slot' in the text, int.Parse gets an empty string and throws.
        /// </summary>
        private static int Room(string pText) => int.Parse(Regex.Match(pText, @"\((\d+) slot").Groups[1].Value);

        [Fact]
        public void BookingASlotStoresItAndItsRoomDrops()
        {
            var cut = OpenBooking();
            cut.Find(".dx-combobox-text").Click();
            // The first row of the opened slot list; its free count is read before the click so
            // the drop can be checked afterwards.
            var row = cut.FindAll(".dx-combobox-list tr")[0];
            int room = Room(row.TextContent);
            row.Click();
            var date = cut.Instance.BookedDate;
            var slot = cut.Instance.BookedSlot.BookedTime;
            cut.Find(".button-confirm button").Click();

            var nav = Services.GetRequiredService<NavigationManager>();
            // Booking navigates to the Notify page, and waiting for that means the appointment has
            // been stored before it is read back.
            cut.WaitForAssertion(() => Assert.Contains("/Notify?", nav.Uri), TimeSpan.FromSeconds(10));
            var stored = APTMInfoList.GetInfoListAsync(new Dictionary<string, string> { { "LocationId", SampleData.UnitId }, { "VisitorId", SampleData.BuyerId } }).Result.Last();
            // The stored from and to times are formatted as 'h:mm - h:mm' so they compare with the
            // slot text chosen on the page.
            Assert.Equal(slot, TimeSpan.Parse(stored.FromTime).ToString(@"h\:mm") + " - " + TimeSpan.Parse(stored.ToTime).ToString(@"h\:mm"));

            // A fresh view model reloads the day's bookings, so the count comes from the database
            // and not from the page's state.
            var vm = new AppointmentVM();
            vm.LoadBookingSummaryAsync(date).Wait();
            Assert.Equal(room - 1, Room(vm.GetFreeTimeSlotsAt(date).Single(s => s.BookedTime == slot).Description));
        }

        [Fact]
        public void ConfirmWithNoSlotChosenWarns()
        {
            // The toast container is rendered before the page so the warning toast appears in its
            // markup.
            var toasts = Render<BlazoredToasts>();
            var cut = OpenBooking();
            cut.Find(".button-confirm button").Click();
            toasts.WaitForAssertion(() => Assert.Contains("Please select time", toasts.Markup), TimeSpan.FromSeconds(10));
        }

        [Fact]
        public void SlotHasRoomWhileBookingsAreFewerThanTheStaffHoldingIt()
        {
            // the first Monday of a month past the page's booking range, so the other tests leave it alone
            var monday = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(3);
            // Moves forward to the Monday: if the 1st is a Thursday (4), (1 - 4 + 7) % 7 = 3 days
            // later; if it is already Monday, 0 days.
            monday = monday.AddDays(((int)DayOfWeek.Monday - (int)monday.DayOfWeek + 7) % 7);
            var vm = new AppointmentVM();
            vm.LoadBookingSummaryAsync(monday).Wait();
            var slots = vm.GetFreeTimeSlotsAt(monday);
            // The sample data gives this Monday six slots with room for two each, and the Saturday
            // five days later none.
            Assert.Equal(6, slots.Count);
            Assert.All(slots, s => Assert.Equal("(2 slot available)", s.Description));
            Assert.Empty(vm.GetFreeTimeSlotsAt(monday.AddDays(5)));

            vm.BookedDate = monday;
            vm.BookedTime = slots[0].BookedTime;
            // Two bookings of the first slot by different buyers use up its room of two, so it
            // drops out and the other five remain in order.
            vm.SubmitBookingAsync(SampleData.UnitId, SampleData.BuyerId, "1", "").Wait();
            vm.SubmitBookingAsync(SampleData.UnitId, "CUS002", "1", "").Wait();
            vm.LoadBookingSummaryAsync(monday).Wait();
            Assert.Equal(slots.Skip(1).Select(s => s.BookedTime), vm.GetFreeTimeSlotsAt(monday).Select(s => s.BookedTime));
        }
    }
}
