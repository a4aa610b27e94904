/*
 * Runs the handover booking page for one unit and buyer. OnInitialized reads the unit, buyer and
 * handover ids from a Base64-encoded query string. After the first render, the page signs in,
 * loads names, the existing booking and the slot summary, and moves the start date to the first
 * day with free slots. Changing the date goes through the BookedDate setter into UpdateSlotsAsync,
 * which reloads the summary only when the new date lies in a different period from vm.BookedDate;
 * vm.BookedDate is synced after each later render. Existing non-cancelled appointments in certain
 * states redirect to /confirm, and a successful submission redirects to /Notify.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Blazored.Toast.Services;
using JALRATO.Helper.Exceptions;
using JALRATO.Helper.Extension;
using JALRATO.BO.CRM;
using JALRATO.BO.RE;
using AppointmentBooking.VM;

namespace AppointmentBooking
{
    [Route("/")]
    [Route("/Booking")]
    public partial class Booking : ComponentBase
    {
        #region Properties
        [Inject] private NavigationManager nav { get; set; }
        [Inject] private IToastService toastService { get; set; }
        [Inject] private Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Holds the slot summary, the existing booking and the waiting status. It is created in
        /// OnInitialized, so it exists before the first render uses it.
        /// </summary>
        private AppointmentBooking.VM.AppointmentVM vm;
        /// <summary>
        /// These start empty and are filled from the query string in OnInitialized or from the
        /// lookups after the first render.
        /// </summary>
        private string unitid = string.Empty;
        private string unitName = string.Empty;
        private string buyerid = string.Empty;
        private string buyerName = string.Empty;
        private string buyerEmail = string.Empty;
        private string handoverid = string.Empty;
        private string Anal_P2 = string.Empty;

        /// <summary>
        /// Starts eight days ahead, the same first day that OnCustomDisabledDate allows; for
        /// example, a today of the 10th gives the 18th.
        /// </summary>
        private DateTime bookedDate = DateTime.Today.AddDays(8);
        /// <summary>
        /// The setter acts only on a real change. It clears BookedSlot because a slot from another
        /// day no longer applies, then starts UpdateSlotsAsync without awaiting it, so the render
        /// continues and the refreshed slots appear once vm raises PropertyChanged.
        /// </summary>
        [Parameter]
        public DateTime BookedDate
        {
            get { return bookedDate; }
            set
            {
                if (value != bookedDate)
                {
                    bookedDate = value;
                    this.BookedSlot = null;
                    this.UpdateSlotsAsync().TaskFireAndForget();
                }
            }

        }

        /// <summary>
        /// A null BookedSlot means no time has been chosen; CheckValidation reports this case.
        /// </summary>
        [Parameter] public AppointmentVM.Timeslot BookedSlot { get; set; }

        /// <summary>
        /// Calls the script function DecorateInput after every render. Any exception from the call
        /// is swallowed so that it does not reach the renderer.
        /// </summary>
        protected override async void OnAfterRender(bool firstRender)
        {
            try
            {
                await JSRuntime.InvokeVoidAsync("DecorateInput");
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Everything after the first '?' is Base64-decoded back into a plain query string and
        /// reattached, so the link carries its ids encoded. If the URL has no '?', decodetag stays
        /// empty, the query is empty and every id falls back to its default.
        /// </summary>
        protected override void OnInitialized()
        {
            Uri currentUri = nav.ToAbsoluteUri(nav.Uri);
            var datatag = currentUri.ToString().Split("?");
            string decodetag = "";
            if (datatag.Length > 1)
            {
                decodetag = "?" + JALRATO.Helper.Extension.SerializationExtension.Base64DeserializeString(datatag[1]);
            }

            var UriQuery = new Uri(datatag[0] + decodetag);
            var query = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(UriQuery.Query);
            if (query.TryGetValue("unitid", out var unitValue))
            {
                // StringValues converts implicitly to string; a key repeated in the query gives
                // its values joined by commas.
                unitid = unitValue;
            }
            else
            {
                unitid = "NO_UNIT_INFO";
            }

            if (query.TryGetValue("buyerid", out var buyerValue))
            {
                buyerid = buyerValue;
            }
            else
            {
                // A missing buyerid switches to a fixed guest id and guest email.
                buyerid = "S0000004";    // guest
                buyerEmail = "guest@booking.example";
            }

            if (query.TryGetValue("handoverid", out var handoverValue))
            {
                handoverid = handoverValue;
            }
            else
            {
                handoverid = "99999";    // DEFAULT
            }

            vm = new AppointmentBooking.VM.AppointmentVM();
            // Every vm property change triggers a rerender, which is how waiting messages and
            // newly loaded slot data reach the page.
            vm.PropertyChanged += (sender, e) => { this.StateHasChanged(); };
        }

        /// <summary>
        /// The first render does the whole setup and then returns. Later renders only copy
        /// BookedDate into vm.BookedDate, which is the date UpdateSlotsAsync compares against.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender)
                {
                    // The page signs out, signs in and then switches entity, and this order
                    // completes before any data lookup below runs.
                    vm.Waiting("Đăng nhập...");
                    await JALRATO.Security.Logout.SignOutAsync();
                    await AppointmentBooking.VM.Login.LoginAsync();
                    await AppointmentBooking.VM.Login.SwitchEntityAsync();
                    vm.Waiting("Tìm các cuộc hẹn đã đặt");
                    // A missing unitid was already replaced by a placeholder, so this is skipped
                    // only when the query carries an empty unitid value.
                    if (!string.IsNullOrEmpty(unitid))
                    {
                        // Check Booking
                        await vm.LoadBookingIdIfExistsAsync(unitid, buyerid, handoverid);

                        // Lay ten nguoi mua            
                        JALRATO.BO.CRM.CUS cus = await JALRATO.BO.CRM.CUS.GetCUSAsync(buyerid);
                        buyerName = cus.Name.Nz(buyerid);
                        buyerEmail = cus.Email.Nz(buyerEmail);

                        // Lay ten unite
                        JALRATO.BO.RE.PRO pro = await JALRATO.BO.RE.PRO.GetPROAsync(unitid);
                        unitName = pro.Caption.Nz(unitid);
                        Anal_P2 = pro.AnalP2.Nz("");
                    }
                    vm.Waiting($"Tìm các slot còn trống trong tháng {BookedDate:MM/yyyy} ...");
                    await Task.Delay(50);
                    await vm.LoadBookingSummaryAsync(bookedDate);
                    // Advances the backing field one day at a time until a day has free slots,
                    // stopping one month after the first bookable date. Writing the field directly
                    // bypasses the setter, so no slot reset or UpdateSlotsAsync runs. On reaching
                    // the 1st of a month it loads that month's summary; for example, starting on
                    // the 18th with nothing free, the 1st of the next month triggers a load.
                    while (vm.GetFreeTimeSlotsAt(bookedDate).Count == 0 && bookedDate < DateTime.Today.AddDays(8).AddMonths(1))
                    {
                        bookedDate = bookedDate.AddDays(1); if (bookedDate.Day == 1) await vm.LoadBookingSummaryAsync(bookedDate);
                    }

                    var filters_App = new System.Collections.Generic.Dictionary<string, string>();
                    filters_App.Add("LocationId", unitid);
                    filters_App.Add("VisitorId", buyerid);
                    filters_App.Add("Status", "<>Cancel");
                    // Non-cancelled appointments of this unit and buyer; only the last one in the
                    // list decides whether the page redirects.
                    JALRATO.BO.RE.APTMInfoList theAptmList = await JALRATO.BO.RE.APTMInfoList.GetInfoListAsync(filters_App);
                    if (theAptmList.Count != 0)
                    {
                        JALRATO.BO.RE.APTMInfo _aptm = theAptmList.LastOrDefault();
                        // The page stays when the last appointment has no ResourceId and a status
                        // of "" or "Appointment". It redirects when a ResourceId is set and the
                        // status is not "Done": for example, "R1" with "Appointment" redirects,
                        // while "R1" with "Done" stays. With no ResourceId, any other status also
                        // redirects.
                        if ((_aptm.ResourceId == "") && ((_aptm.Status == "") || (_aptm.Status == "Appointment")))
                        {

                        }
                        else
                        {
                            if ((_aptm.ResourceId == "") || (_aptm.Status != "Done"))
                            {
                                JALRATO.BO.RE.HandOverPerson emp = await JALRATO.BO.RE.HandOverPerson.GetHandOverPersonAsync(_aptm.ResourceId);
                                // Builds key=value pairs joined by '&' and compresses the whole
                                // string into one query token for /confirm.
                                string _token = JALRATO.Services.Compressor.Compress($"unitid={unitid}" + "&" + $"buyerid={buyerid}" + "&" + $"unitName={unitName}" + "&" + $"analP2={Anal_P2}" + "&" + $"Apdate={_aptm.ApDate}" + "&" + $"FromTime={_aptm.FromTime}" + "&" + $"ToTime={_aptm.ToTime}" + "&" + $"EmpName={emp.Name}");
                                nav.NavigateTo($"/confirm?{_token}", false);
                            }

                        }
                    }

                    // Returning here means vm.BookedDate is first synced on the second render.
                    this.vm.Done();
                    return;
                }

                vm.BookedDate = BookedDate;
            }
            catch (Exception exc)
            {
                toastService.ShowError(exc.Message);
                vm.Done();
            }
        }


        // Load free timeslots
        async Task UpdateSlotsAsync()
        {
            // Reloads only when the new date falls in a different period from vm.BookedDate. Since
            // vm.BookedDate lags until the next render, several date changes within one period
            // reuse the summary already loaded.
            try
            {
                /// check change period

                if (vm.BookedDate.ToSunPeriod() != BookedDate.ToSunPeriod())
                {
                    vm.Waiting($"Đang xác định thời gian trống trong tháng: {BookedDate:MM/yyyy} ...");
                    await vm.LoadBookingSummaryAsync(BookedDate);
                    this.vm.Done();
                }
            }
            catch (Exception exc)
            {
                toastService.ShowError(exc.Message);
                vm.Done();
            }
        }

        // Open the confirmation page if a reception staff member is already assigned
        async Task<bool> CheckAssigned()
        {
            // Returns true after showing a warning and navigating to /confirm when the last
            // non-cancelled appointment has a ResourceId, an empty Assistant and a status other
            // than "Done". The caller then skips booking. This differs from the first-render check
            // by also requiring an empty Assistant.
            var filters_App = new System.Collections.Generic.Dictionary<string, string>();
            filters_App.Add("LocationId", unitid);
            filters_App.Add("VisitorId", buyerid);
            filters_App.Add("Status", "<>Cancel");
            JALRATO.BO.RE.APTMInfoList appointments = await JALRATO.BO.RE.APTMInfoList.GetInfoListAsync(filters_App);
            if (appointments.Count != 0)
            {
                JALRATO.BO.RE.APTMInfo _aptm = appointments.LastOrDefault();
                if ((_aptm.ResourceId != "") && (_aptm.Assistant == "") && (_aptm.Status != "Done"))
                {
                    toastService.ShowWarning("Appointment cannot be changed, because there is already a reception staff./ (Không thể thay đổi lịch hẹn, vì đã có nhân viên tiếp nhận.)");
                    JALRATO.BO.RE.HandOverPerson emp = await JALRATO.BO.RE.HandOverPerson.GetHandOverPersonAsync(_aptm.ResourceId);
                    string _token = JALRATO.Services.Compressor.Compress($"unitid={unitid}" + "&" + $"buyerid={buyerid}" + "&" + $"unitName={unitName}" + "&" + $"analP2={Anal_P2}" + "&" + $"Apdate={_aptm.ApDate}" + "&" + $"FromTime={_aptm.FromTime}" + "&" + $"ToTime={_aptm.ToTime}" + "&" + $"EmpName={emp.Name}");
                    nav.NavigateTo($"/confirm?{_token}", false);
                    return true;
                }
            }
            return false;
        }


        // Validate before booking
        void CheckValidation(string pUnitId, string pBuyerId)
        {
            // Checks run in this order and each one reports through WarningAndStop followed by
            // return, so at most the first failing check is reported from here.
            if (BookedDate == default(DateTime))
            {
                ExceptionThower.WarningAndStop("Xin chọn ngày cần đặt lịch hẹn\nPlease select aa date ");
                return;
            }
            if (BookedDate < DateTime.Today)
            {
                ExceptionThower.WarningAndStop($"Không thể đặt lịch hẹn trong quá khứ\nCan not select a date in the past");
                return;
            }
            if (this.BookedSlot == null)
            {
                ExceptionThower.WarningAndStop($"Xin chọn thời gian hẹn tại ngày {BookedDate:dddd dd-MMM-yyyy}" + "\nPlease select time");
                return;
            }
            if (string.IsNullOrWhiteSpace(pUnitId))
            {
                ExceptionThower.WarningAndStop("Mã unit cần bàn giao đang không có giá trị" + "\nThe Unit Code need to handover is null ");
                return;
            }
            if (string.IsNullOrWhiteSpace(pBuyerId))
            {
                ExceptionThower.WarningAndStop("Mã người mua unit cần bàn giao đang không có giá trị" + "\nThe Buyer Code need to handover is null");
                return;
            }
        }

        /// <summary>
        /// Flow: check for an assigned staff member, copy the date and time into vm, validate,
        /// count existing appointments in the slot against the staff count, submit, then navigate
        /// to /Notify. Every path ends in the finally block.
        /// </summary>
        async Task SubmitBookingAsync()
        {
            try
            {
                bool IsAssigned = await CheckAssigned();
                if (!IsAssigned)
                {
                    vm.BookedDate = BookedDate;
                    if (this.BookedSlot == null)
                    {
                        // With no slot chosen, BookedTime becomes a single space; CheckValidation,
                        // which runs next, reports the missing time.
                        vm.BookedTime = " ";
                    }
                    else
                    {
                        vm.Waiting($"Đang đặt lịch hẹn ngày {BookedDate:yyyy-MM-dd} {BookedSlot.BookedTime}.");
                        toastService.ShowSuccess("Making an appointment on " + BookedDate.ToString("dd-MM-yyyy") + " " + BookedSlot.BookedTime + "/ Đang đặt lịch hẹn ngày " + BookedDate.ToString("dd-MM-yyyy") + " " + BookedSlot.BookedTime);
                        await Task.Delay(20);

                        vm.BookedTime = BookedSlot.BookedTime;
                    }

                    CheckValidation(this.unitid, this.buyerid);

                    #region kiểm tra TRÙNG Ạ
                    JALRATO.BO.RE.HandOverPersonInfoList staff = JALRATO.BO.RE.HandOverPersonInfoList.GetInfoList();

                    System.Collections.Generic.Dictionary<string, string> filters = new System.Collections.Generic.Dictionary<string, string>();
                    filters.Add("ApDate", BookedDate.ToString("yyyy-MM-dd"));
                    // The pattern ^[^-]+ keeps the text before the first '-', trimmed; for
                    // example, "08:00 - 09:00" gives "08:00".
                    filters.Add("FromTime", BookedSlot.BookedTime.GetTextByRegExp("^[^-]+", true).Trim());
                    filters.Add("Status", "<>Cancel");
                    vm.Waiting($"Đang kiểm tra lịch hẹn còn trống mới nhất tại ngày {BookedDate:yyyy-MM-dd} {BookedSlot.BookedTime}.");
                    await Task.Delay(50);
                    // Load appointments already booked in this slot
                    JALRATO.BO.RE.APTMInfoList theAptm_Slot = await JALRATO.BO.RE.APTMInfoList.GetInfoListAsync(filters);
                    System.Collections.Generic.List<AppointmentVM.Timeslot> timeslots = new System.Collections.Generic.List<AppointmentVM.Timeslot>();
                    // When the slot already has appointments, the summary and slot list are
                    // reloaded so the page reflects the latest availability.
                    if (theAptm_Slot.Count != 0)
                    {
                        vm.Waiting($"Thời gian hẹn {BookedDate} {BookedSlot.BookedTime} đã được đặt trước. Tải lại thời gian trống mới nhất...");
                        await Task.Delay(50);
                        await vm.LoadBookingSummaryAsync(BookedDate);
                        await UpdateSlotsAsync();
                        timeslots = vm.GetFreeTimeSlotsAt(BookedDate);
                        this.vm.Done();
                    }

                    #endregion

                    #region Chặn cập nhật nếu số lượng App bằng số lượng nhân viên tiếp nhận
                    // Booking goes ahead only while the non-cancelled appointments in this slot
                    // are fewer than the handover staff. With 3 staff, 2 existing appointments
                    // allow one more booking, while 3 raise the "already booked" warning.
                    if (theAptm_Slot.Count < staff.Count)
                    {
                        vm.Waiting($"Đang đặt lịch hẹn vào ngày {BookedDate} {BookedSlot.BookedTime}.");
                        await Task.Delay(50);
                        var scheduleBooking = await vm.SubmitBookingAsync(unitid, buyerid, handoverid, buyerEmail);
                        toastService.ShowSuccess("The Appointment on " + scheduleBooking.ApDate + " at " + DateTime.Parse(scheduleBooking.FromTime).ToString("HH:mm tt") + " to " + DateTime.Parse(scheduleBooking.ToTime).ToString("HH:mm tt") + " have been booked/ (Cuộc hẹn vào ngày " + scheduleBooking.ApDate + " lúc " + DateTime.Parse(scheduleBooking.FromTime).ToString("HH:mm tt") + " - " + DateTime.Parse(scheduleBooking.ToTime).ToString("HH:mm tt") + " đã được đặt)");

                        if (scheduleBooking != null)
                        {
                            // The token carries the new appointment's line number, ids, date,
                            // times and unit labels to /Notify.
                            string _token = JALRATO.Services.Compressor.Compress($"LineNo={scheduleBooking.LineNo}" + "&" + $"VisitorId={scheduleBooking.CustomerId}" + "&" + $"LocationId={scheduleBooking.PropertyId}" + "&" + $"ApDate={scheduleBooking.ApDate}" + "&" + $"FromTime={scheduleBooking.FromTime}" + "&" + $"ToTime={scheduleBooking.ToTime}" + "&" + $"UnitName={unitName}" + "&" + $"AnalP2={Anal_P2}");
                            nav.NavigateTo($"/Notify?{_token}", false);
                        }
                    }
                    else
                    {
                        ExceptionThower.WarningAndStop("Cuộc hẹn đã được đặt, vui lòng chọn khung giờ khác");
                    }
                    #endregion
                }
            }
            catch (Exception exc)
            {
                toastService.ShowError(exc.Message);
            }
            finally
            {
                // Clears the waiting state after success, failure or a redirect alike.
                vm.Done();
            }
        }

        /// <summary>
        /// The window runs from today+8 to the same day number one month later, clamped to that
        /// month's length. If the first bookable day is the 31st and the next month has 30 days,
        /// the last day is the 30th. For December, the month wraps to January of the next year.
        /// </summary>
        void OnCustomDisabledDate(DevExpress.Blazor.CalendarCustomDisabledDateEventArgs args)
        {
            DateTime firstBookableDate = DateTime.Today.AddDays(8);
            int monthExpand = firstBookableDate.Month + 1;
            int yearExpand = 0;
            if (monthExpand == 13)
            {
                monthExpand = 1;
                yearExpand = firstBookableDate.Year + 1;
            }
            else
            {
                yearExpand = firstBookableDate.Year;
            }
            DateTime lastBookableDate = new DateTime();
            if (firstBookableDate.Day > DateTime.DaysInMonth(yearExpand, monthExpand))
            {
                lastBookableDate = new DateTime(yearExpand, monthExpand, DateTime.DaysInMonth(yearExpand, monthExpand));
            }
            else
            {
                lastBookableDate = new DateTime(yearExpand, monthExpand, firstBookableDate.Day);
            }

            // toRange is the number of days from today to the last bookable day. Dates before
            // today+8, after today+toRange.Days, or in the weekend list are disabled.
            TimeSpan toRange = lastBookableDate - DateTime.Today;
            // Min Max date
            if (args.Date < DateTime.Today.AddDays(8) || args.Date > DateTime.Today.AddDays(toRange.Days) || GetDisabledDates(toRange).Exists(d => DaysEqual(d, args.Date)))
            {
                args.IsDisabled = true;
                return;
            }

            // Sunperiod & vm.BookingPeriod
            if (args.Date.ToSunPeriod().ToInteger() == vm.BookedDate.ToSunPeriod().ToInteger())
            {
                args.IsDisabled = vm.GetFreeTimeSlotsAt(args.Date).Count == 0;
                return;
            }

            args.IsDisabled = false;

        }
        /// <summary>
        /// Compares year and day of year only, so any time-of-day parts are ignored.
        /// </summary>
        private bool DaysEqual(DateTime date1, DateTime date2)
        {
            return date1.Year == date2.Year && date1.DayOfYear == date2.DayOfYear;
        }

        /// <summary>
        /// Walks each day from today+8 to today+range.Days, passes it as a one-element object array
        /// to IsWeekEnd_Imp's Evaluate, and collects the days for which the returned object casts
        /// to true.
        /// </summary>
        private System.Collections.Generic.List<DateTime> GetDisabledDates(TimeSpan range)
        {
            System.Collections.Generic.List<Object> paraGetDayOfWeek = new System.Collections.Generic.List<object>();
            var result = new System.Collections.Generic.List<DateTime>();
            for (DateTime date = DateTime.Today.AddDays(8); date <= DateTime.Today.AddDays(range.Days); date = date.AddDays(1))
            {
                paraGetDayOfWeek.Clear();
                paraGetDayOfWeek.Add(date);
                Object IsWeekEnd = new JALRATO.Report.Tags.IsWeekEnd_Imp().Evaluate(paraGetDayOfWeek.ToArray());
                if ((bool)IsWeekEnd == true)
                {
                    result.Add(date);
                }
            }
            return result;
        }

        #endregion
    }
}
