/*
 * Builds the booking page by hand through the render tree builder. The page has a bilingual header
 * that greets the buyer and names the unit, a body with a date editor and a time-slot drop-down,
 * and a footer with appointment notices and a confirm button. The date editor is two-way bound to
 * BookedDate, whose setter clears BookedSlot and may reload slot data, so each render asks vm for
 * the free slots of whatever date is current. TimeslotColumns supplies one shared column layout to
 * both drop-down variants, and the confirm button hands control to SubmitBookingAsync.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using DevExpress.Blazor;
using JALRATO.Helper.Extension;
using AppointmentBooking.VM;

namespace AppointmentBooking
{
    public partial class Booking
    {
        /// <summary>
        /// Inline style shared by the four bold spans that show the buyer name and the unit number,
        /// so changing it restyles all of them together.
        /// </summary>
        private const string HighlightStyle = "color:#171549;font-weight:700";

        /// <summary>
        /// Blazor diffs successive renders by these sequence numbers, so each must stay tied to its
        /// source position and be unique within this method. Gaps between numbers are harmless, but
        /// reusing a number for a different element or component would mismatch nodes between
        /// renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Example: Anal_P2 "B" gives "(B)", shown after the unit name and a space. An empty
            // Anal_P2 gives "", so only the name and a trailing space appear.
            string unitSuffix = string.IsNullOrEmpty(Anal_P2) ? "" : "(" + Anal_P2 + ")";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            // The empty half-width column pushes the booking section into the right half on medium
            // and large screens; on small screens both columns take the full width (col-sm-12).
            builder.AddMarkupContent(2, "<div class=\"col-lg-6 col-md-6 col-sm-12\"></div>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col-lg-6 col-md-6 col-sm-12");
            builder.OpenElement(6, "section");
            builder.AddAttribute(7, "id", "handover-booking");
            builder.AddAttribute(8, "class", "background-handoverbooking");

            // Header
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "header-main-booking");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "text-header-english");
            builder.OpenElement(16, "p");
            builder.AddContent(17, "WELCOME ");
            builder.OpenElement(18, "b");
            builder.AddAttribute(19, "style", HighlightStyle);
            builder.AddContent(20, "Mr./Ms. ");
            // buyerName starts as string.Empty and is filled only by the lookups in
            // OnAfterRenderAsync, so the first render shows the greeting without a name.
            builder.AddContent(21, buyerName.ToUpper());
            builder.CloseElement();
            builder.AddMarkupContent(22, "<br> ");
            builder.AddMarkupContent(23, "<b style=\"font-weight:400\">TO HANDOVER BOOKING WEBSITE</b>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "text-header-vietnamese");
            builder.OpenElement(29, "p");
            // AddMarkupContent inserts its string as raw HTML, while AddContent text is
            // HTML-encoded. Fixed labels use markup, but buyer and unit names always go through
            // AddContent.
            builder.AddMarkupContent(30, "CHÀO MỪNG ");
            builder.OpenElement(31, "b");
            builder.AddAttribute(32, "style", HighlightStyle);
            builder.AddMarkupContent(33, "ÔNG (BÀ) ");
            builder.AddContent(34, buyerName.ToUpper());
            builder.CloseElement();
            builder.AddMarkupContent(35, " ĐẾN VỚI TRANG WEB  ĐẶT LỊCH BÀN GIAO");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "text-header-booking-english");
            builder.OpenElement(41, "p");
            // The <br> here becomes a real line break because this string is markup, not text
            // content.
            builder.AddMarkupContent(42, "Please select Date and Time Handover Booking <br> Unit Number ");
            builder.OpenElement(43, "b");
            builder.AddAttribute(44, "style", HighlightStyle);
            builder.AddContent(45, unitName.ToUpper());
            builder.AddContent(46, " ");
            builder.AddContent(47, unitSuffix);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "text-header-booking-vietnamese");
            builder.OpenElement(53, "p");
            builder.AddMarkupContent(54, "Vui lòng chọn ngày và giờ cho lịch bàn giao <br> Căn hộ số ");
            builder.OpenElement(55, "b");
            builder.AddAttribute(56, "style", HighlightStyle);
            builder.AddContent(57, unitName.ToUpper());
            builder.AddContent(58, " ");
            builder.AddContent(59, unitSuffix);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Body: date and time selection
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "body-main-booking");
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "row");

            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "col-sm-12 col-md-6");
            builder.AddMarkupContent(72, "<label>BOOKING DATE | NGÀY BÀN GIAO</label>\r\n");
            // Date, DateChanged and DateExpression together are the expanded form of a two-way
            // bind. DateChanged assigns through the BookedDate setter, so picking a day also
            // clears the chosen slot and may start a summary reload.
            builder.OpenComponent<DxDateEdit<DateTime>>(73);
            builder.AddAttribute(74, "DisplayFormat", "dd-MM-yyyy");
            builder.AddAttribute(75, "Format", "dd-MM-yyyy");
            // Called for each calendar day. It disables days outside the bookable window, weekend
            // days and, within the loaded period, days without free slots.
            builder.AddAttribute(76, "CustomDisabledDate", new Action<CalendarCustomDisabledDateEventArgs>(OnCustomDisabledDate));
            builder.AddAttribute(77, "NullText", "Booking is not available on holidays and weekends. Please select a working day.");
            builder.AddAttribute(78, "Date", BookedDate);
            builder.AddAttribute(79, "DateChanged", EventCallback.Factory.Create<DateTime>(this, value => BookedDate = value));
            builder.AddAttribute(80, "DateExpression", (Expression<Func<DateTime>>)(() => BookedDate));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "col-sm-12 col-md-6");
            builder.AddMarkupContent(86, "<label>BOOKING TIME | GIỜ BÀN GIAO</label>\r\n");
            // Computed on every render from the summary vm already holds for BookedDate; the slot
            // list changes only after vm has loaded data for that date's period.
            List<AppointmentVM.Timeslot> freeSlots = vm.GetFreeTimeSlotsAt(BookedDate);
            // When there are no free slots, a read-only combo with no Data shows the "no slot"
            // NullText. The two branches use different sequence numbers (88 vs 105), so switching
            // branches replaces the combo instance instead of updating it in place.
            if (freeSlots.Count == 0)
            {
                builder.OpenComponent<DxComboBox<AppointmentVM.Timeslot, AppointmentVM.Timeslot>>(88);
                builder.AddAttribute(89, "DropDownWidthMode", DropDownWidthMode.ContentOrEditorWidth);
                builder.AddAttribute(90, "EditFormat", "{0}");
                builder.AddAttribute(91, "FilteringMode", DataGridFilteringMode.Contains);
                builder.AddAttribute(92, "NullText", "No slot for this date / Hết lịch hôm nay");
                builder.AddAttribute(93, "ReadOnly", true);
                builder.AddAttribute(94, "ChildContent", (RenderFragment)TimeslotColumns);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<DxComboBox<AppointmentVM.Timeslot, AppointmentVM.Timeslot>>(105);
                builder.AddAttribute(106, "DropDownWidthMode", DropDownWidthMode.ContentOrEditorWidth);
                builder.AddAttribute(107, "EditFormat", "{0}");
                builder.AddAttribute(108, "NullText", "Please select booking time/ Vui lòng chọn giờ bàn giao");
                builder.AddAttribute(109, "Data", (IEnumerable<AppointmentVM.Timeslot>)freeSlots);
                builder.AddAttribute(110, "FilteringMode", DataGridFilteringMode.Contains);
                // Two-way binding to BookedSlot, which has a plain setter; picking a slot only
                // stores it for SubmitBookingAsync to read.
                builder.AddAttribute(111, "Value", BookedSlot);
                builder.AddAttribute(112, "ValueChanged", EventCallback.Factory.Create<AppointmentVM.Timeslot>(this, value => BookedSlot = value));
                builder.AddAttribute(113, "ValueExpression", (Expression<Func<AppointmentVM.Timeslot>>)(() => BookedSlot));
                builder.AddAttribute(114, "ChildContent", (RenderFragment)TimeslotColumns);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Footer: notices and confirmation
            builder.OpenElement(128, "div");
            builder.AddAttribute(129, "class", "footer-main-booking");
            builder.OpenElement(131, "div");
            builder.AddAttribute(132, "class", "text-notice");

            // A BookingId that converts to 0 means no existing appointment. That shows the two "no
            // appointment" paragraphs, while a non-zero id shows the paragraph with OldBookedDate
            // and OldBookedTime instead. Blazor writes a boolean hidden attribute when it is true
            // and omits it when it is false.
            bool hasBooking = vm.BookingId.ToInteger() != 0;
            builder.OpenElement(134, "p");
            builder.AddAttribute(135, "hidden", hasBooking);
            builder.AddMarkupContent(136, "You don't any appointment / Bạn chưa có cuộc hẹn nào");
            builder.CloseElement();
            builder.OpenElement(138, "p");
            builder.AddAttribute(139, "hidden", hasBooking);
            builder.AddMarkupContent(140, "Bạn chưa có cuộc hẹn nào");
            builder.CloseElement();
            builder.OpenElement(142, "p");
            // The status line is hidden whenever StatusMessage is null or empty.
            builder.AddAttribute(143, "hidden", string.IsNullOrEmpty(vm.StatusMessage));
            builder.AddContent(144, vm.StatusMessage);
            builder.CloseElement();
            builder.OpenElement(146, "p");
            builder.AddAttribute(147, "hidden", !hasBooking);
            builder.AddMarkupContent(148, "\r\n                        Bạn đang có cuộc hẹn tại ngày ");
            builder.AddContent(149, vm.OldBookedDate.ToString("dd-MM-yyyy"));
            builder.AddContent(150, " ");
            builder.AddContent(151, vm.OldBookedTime);
            builder.AddMarkupContent(152, "\r\n                        <br>\r\n                        You have an appointment on ");
            builder.AddContent(153, vm.OldBookedDate.ToString("dd-MM-yyyy"));
            builder.AddContent(154, " ");
            builder.AddContent(155, vm.OldBookedTime);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(159, "div");
            builder.AddAttribute(160, "class", "button-confirm");
            builder.OpenElement(162, "button");
            builder.AddAttribute(163, "class", "btn");
            // The EventCallback is created with this component as receiver, so Blazor rerenders
            // the component after the task returned by SubmitBookingAsync completes.
            builder.AddAttribute(164, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitBookingAsync));
            builder.AddMarkupContent(165, "Confirm/ Xác nhận");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Closes the section, the right-hand column and the outer row, in the reverse of the
            // order they were opened; every Open call must be matched by a Close.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Columns shown in the time slot drop-down
        private void TimeslotColumns(RenderTreeBuilder builder)
        {
            // A RenderFragment has its own sequence space, so the numbering restarts at 0. The
            // FieldName strings must match property names on Timeslot: BookedTime appears in a
            // fixed 90px column, followed by Description.
            builder.OpenComponent<DxListEditorColumn>(0);
            builder.AddAttribute(1, "FieldName", "BookedTime");
            builder.AddAttribute(2, "Width", "90px");
            builder.CloseComponent();
            builder.OpenComponent<DxListEditorColumn>(3);
            builder.AddAttribute(4, "FieldName", "Description");
            builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
