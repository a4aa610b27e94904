/*
 * Integration tests of the CRM business objects on the TempDatabase fixture's SQLite database, in
 * the "Database" collection so they do not run alongside other database test classes. Most follow
 * one cycle: New...Async with an empty key, then SaveBOAsync, which assigns a LineNo and returns
 * the saved object carrying it, then fetch, edit, save, CopyBOAsync, delete and ExistsAsync.
 * Code-keyed objects reject a taken code with BusinessRuleException, some at New and some at save
 * or copy. A few tests write rows with raw SQL through SQLCommander, bypassing the business layer
 * and its caches.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JALRATO.BO.CRM;
using JALRATO.Database;
using JALRATO.Helper.Exceptions;
using Xunit;

namespace Enterprise.Tests.Bo003
{
    /// <summary>The 003 CRM business objects on a temporary SQLite database.</summary>
    [Collection("Database")]
    public class CrmTests : IClassFixture<TempDatabase>
    {
        [Fact]
        public async Task Visit_booking_is_saved_fetched_updated_copied_and_deleted()
        {
            // An empty key leaves numbering to the save. The LineNo is read from the object that
            // SaveBOAsync returns.
            var bk = await VBKG.NewVBKGAsync("");
            bk.RegDate = "2026-12-10"; bk.Name = "Ann"; bk.VisitType = "VIEW"; bk.EstVisitTime = "1:30"; bk.PreferredDate = "2026-12-24";
            var no = ((VBKG)await bk.SaveBOAsync()).LineNo;
            var got = await VBKG.GetVBKGAsync(no);
            // Time and date fields are strings and come back exactly as set.
            Assert.Equal(("Ann", "1:30", "2026-12-24"), (got.Name, got.EstVisitTime, got.PreferredDate));
            got.Name = "Bob";
            await got.SaveBOAsync();
            // A copy made with an empty key takes a new LineNo on its own save. It carries the
            // name already saved as Bob.
            var copy = (VBKG)await (await got.CopyBOAsync("")).SaveBOAsync();
            Assert.NotEqual(no, copy.LineNo);
            // Saving the copy leaves the source row as it was.
            Assert.Equal("Bob", (await VBKG.GetVBKGAsync(no)).Name);
            Assert.Equal("Bob", (await VBKG.GetVBKGAsync(copy.LineNo)).Name);
            await VBKG.DeleteVBKGAsync(no);
            Assert.False(await VBKG.ExistsAsync(no));
        }

        [Fact]
        public async Task Exists_decides_whether_a_new_key_may_be_created()
        {
            var noti = await NOTI.NewNOTIAsync("");
            noti.Title = "Hello";
            var no = ((NOTI)await noti.SaveBOAsync()).LineNo;
            Assert.True(await NOTI.ExistsAsync(no));
            // An empty key never counts as existing.
            Assert.False(await NOTI.ExistsAsync(""));
            // Creating with a key that already exists fails at once, not at save.
            await Assert.ThrowsAsync<BusinessRuleException>(() => NOTI.NewNOTIAsync(no));
        }

        [Fact]
        public async Task Notification_and_its_read_status_are_saved_fetched_copied_and_deleted()
        {
            var noti = await NOTI.NewNOTIAsync("");
            noti.Title = "Open house"; noti.Notice = "Sunday"; noti.NoticeDate = "2026-12-20";
            var no = ((NOTI)await noti.SaveBOAsync()).LineNo;
            var got = await NOTI.GetNOTIAsync(no);
            Assert.Equal(("Open house", "2026-12-20"), (got.Title, got.NoticeDate));
            got.Notice = "Saturday";
            await got.SaveBOAsync();
            var copyNo = ((NOTI)await (await got.CopyBOAsync("")).SaveBOAsync()).LineNo;
            Assert.Equal("Saturday", (await NOTI.GetNOTIAsync(copyNo)).Notice);
            await NOTI.DeleteNOTIAsync(no);
            Assert.False(await NOTI.ExistsAsync(no));

            // The status points at the copy, because the original notification has just been
            // deleted.
            var st = await NRSTATUS.NewNRSTATUSAsync("");
            st.NotificationId = copyNo; st.DeviceNo = "PHONE-1";
            var stNo = ((NRSTATUS)await st.SaveBOAsync()).LineNo;
            var read = await NRSTATUS.GetNRSTATUSAsync(stNo);
            Assert.Equal((copyNo, "PHONE-1"), (read.NotificationId, read.DeviceNo));
            read.DeviceNo = "PHONE-2";
            await read.SaveBOAsync();
            var info = NRSTATUSInfoList.GetInfoList().Single(i => i.LineNo == stNo);
            // With none set, ReadByMuId holds the empty Guid's text. ReadDate is filled in on
            // save.
            Assert.Equal(("PHONE-2", Guid.Empty.ToString()), (info.DeviceNo, info.ReadByMuId));
            Assert.NotEqual("", info.ReadDate);
            var copy = (NRSTATUS)await (await read.CopyBOAsync("")).SaveBOAsync();
            await NRSTATUS.DeleteNRSTATUSAsync(stNo);
            Assert.False(await NRSTATUS.ExistsAsync(stNo));
            // Deleting one status line leaves its copy in place.
            Assert.True(await NRSTATUS.ExistsAsync(copy.LineNo));
        }

        [Fact]
        public async Task Media_link_is_saved_fetched_listed_copied_and_deleted()
        {
            var m = await MEDIA.NewMEDIAAsync("");
            m.MediaName = "plan"; m.MediaType = "PDF"; m.Url = "https://example.com/plan.pdf";
            var no = ((MEDIA)await m.SaveBOAsync()).LineNo;
            var got = await MEDIA.GetMEDIAAsync(no);
            Assert.Equal(("plan", "https://example.com/plan.pdf"), (got.MediaName, got.Url));
            got.Descriptn = "floor plan";
            await got.SaveBOAsync();
            // The info list shows the new description straight after the save.
            Assert.Equal("floor plan", MEDIAInfoList.GetInfoList().Single(i => i.LineNo == no).Descriptn);
            var copyNo = ((MEDIA)await (await got.CopyBOAsync("")).SaveBOAsync()).LineNo;
            await MEDIA.DeleteMEDIAAsync(no);
            Assert.False(await MEDIA.ExistsAsync(no));
            // The copy outlives its source.
            Assert.Equal("plan", (await MEDIA.GetMEDIAAsync(copyNo)).MediaName);
        }

        [Fact]
        public async Task Customer_concerns_are_saved_and_listed_by_filter()
        {
            var no = "";
            // Two concerns are saved, for customers C1 and C2. After the loop, no holds the LineNo
            // of the C2 one.
            foreach (var cus in new[] { "C1", "C2" })
            {
                var crn = await CRN.NewCRNAsync("");
                crn.CusCode = cus; crn.Concern01 = "noise"; crn.RecordDate = "2026-12-01";
                no = ((CRN)await crn.SaveBOAsync()).LineNo;
            }
            var got = await CRN.GetCRNAsync(no);
            Assert.Equal(("C2", "noise", "2026-12-01"), (got.CusCode, got.Concern01, got.RecordDate));
            got.Concern02 = "parking";
            await got.SaveBOAsync();
            var copy = (CRN)await (await got.CopyBOAsync("")).SaveBOAsync();
            // The filter maps a property name to the value to match. For C2 it returns the saved
            // row and its copy, in LineNo order.
            var c2 = (await got.GetInfoListAsync(new() { ["CusCode"] = "C2" })).Cast<CRN>().ToList();
            Assert.Equal(new[] { no, copy.LineNo }, c2.Select(c => c.LineNo));
            Assert.All(c2, c => Assert.Equal("parking", c.Concern02));
            // Each row's doc link reference is "CRN#" followed by its LineNo.
            Assert.Equal(new[] { "CRN#" + no, "CRN#" + copy.LineNo }, c2.Select(c => ((JALRATO.Interfaces.IDocLink)c).GetDocLinkRef()));
            // A null filter returns all three rows: both originals and the copy.
            Assert.Equal(3, (await CRNInfoList.GetInfoListAsync(null)).Count);
            await CRN.DeleteCRNAsync(no);
            Assert.False(await CRN.ExistsAsync(no));
            // After the original is deleted, only the copy is left for C2.
            Assert.Single(await CRNInfoList.GetInfoListAsync(new() { ["CusCode"] = "C2" }));
        }

        [Fact]
        public async Task Promotion_key_is_checked_on_save_and_copy()
        {
            // PROM takes its code from the caller, not from the save.
            var p = await PROM.NewPROMAsync("XMAS");
            p.PromotionName = "Christmas"; p.PromContent = "10% off"; p.StartDate = "2026-12-01"; p.StartTime = "8:00";
            await p.SaveBOAsync();
            var got = await PROM.GetPROMAsync("XMAS");
            Assert.Equal(("Christmas", "10% off", "8:00"), (got.PromotionName, got.PromContent, got.StartTime));
            // Unlike NOTI, creating a PROM with a taken code succeeds; the duplicate fails only
            // when it is saved.
            var dup = await PROM.NewPROMAsync("XMAS");
            dup.PromContent = "dup"; dup.StartDate = "2026-12-01";
            await Assert.ThrowsAsync<BusinessRuleException>(() => dup.SaveBOAsync());
            got.PromContent = "20% off";
            await got.SaveBOAsync();
            Assert.Equal("20% off", (await PROM.GetPROMAsync("XMAS")).PromContent);
            await (await got.CopyBOAsync("NEWYEAR")).SaveBOAsync();
            // Once NEWYEAR exists, copying to it again fails in CopyBOAsync itself.
            await Assert.ThrowsAsync<BusinessRuleException>(() => got.CopyBOAsync("NEWYEAR"));
            await PROM.DeletePROMAsync("XMAS");
            Assert.False(await PROM.ExistsAsync("XMAS"));
            Assert.Equal("20% off", (await PROM.GetPROMAsync("NEWYEAR")).PromContent);
        }

        [Fact]
        public async Task Log_is_saved_fetched_updated_copied_deleted_and_listed()
        {
            var log = await LOG.NewLOGAsync("");
            log.LogType = "CALL"; log.LogMessage = "Called"; log.Descriptn = "first call";
            var no = ((LOG)await log.SaveBOAsync()).LineNo;
            var got = await LOG.GetLOGAsync(no);
            // LogDate is set to today's date as yyyy-MM-dd without being assigned.
            Assert.Equal(("Called", "first call", DateTime.Today.ToString("yyyy-MM-dd")), (got.LogMessage, got.Descriptn, got.LogDate));
            got.LogMessage = "Called back";
            await got.SaveBOAsync();
            var copyNo = ((LOG)await (await got.CopyBOAsync("")).SaveBOAsync()).LineNo;
            var calls = await got.GetInfoListAsync(new() { ["LogType"] = "CALL" });
            // The filtered list holds LOGInfo items, not LOG objects: the original and its copy,
            // in that order.
            Assert.Equal(new[] { no, copyNo }, calls.Cast<LOGInfo>().Select(i => i.LineNo));
            Assert.Empty(await LOGInfoList.GetInfoListAsync(new() { ["LogType"] = "MAIL" }));
            Assert.Equal("Called back", (await LOGInfoList.GetLOGInfoAsync(copyNo)).LogMessage);
            await LOG.DeleteLOGAsync(no);
            Assert.False(await LOG.ExistsAsync(no));
            Assert.True(await LOGInfoList.ContainsCodeAsync(copyNo));
            // An unknown code gives null. With the second argument true, it gives an info item
            // carrying the requested code instead.
            Assert.Null(await LOGInfoList.GetLOGInfoAsync("999999"));
            Assert.Equal("999999", (await LOGInfoList.GetLOGInfoAsync("999999", true)).LineNo);
        }

        [Fact]
        public async Task Unfiltered_log_list_is_cached_until_a_log_is_saved()
        {
            var log = await LOG.NewLOGAsync("");
            log.LogMessage = "Saved";
            await log.SaveBOAsync();
            var before = (await LOGInfoList.GetInfoListAsync(null)).Count;
            // The raw insert goes around the business layer, so the cached unfiltered list still
            // reports the old count.
            SQLCommander.RunInsertUpdate("INSERT INTO pbs_CRM_LOG_DEMO (LOG_TYPE, LOG_MESSAGE) VALUES ('SQL', 'behind the cache')", "");
            Assert.Equal(before, (await LOGInfoList.GetInfoListAsync(null)).Count);
            await (await log.CopyBOAsync("")).SaveBOAsync();
            // Saving a LOG drops the cache, so the reload counts both the saved copy and the raw
            // row: before + 2.
            Assert.Equal(before + 2, (await LOGInfoList.GetInfoListAsync(null)).Count);
        }

        /// <summary>
        /// Derives from LOG only to call its UpdateProspectForLead and
        /// UpdateCustomerCodeForProspect helpers from the test. Each helper returns the number of
        /// rows changed.
        /// </summary>
        private class Relink : LOG
        {
            internal static int LeadToProspect(string pLead, string pProspect) => UpdateProspectForLead(pLead, pProspect);
            internal static int ProspectToCustomer(string pProspect, string pCustomer) => UpdateCustomerCodeForProspect(pProspect, pCustomer);
        }

        [Fact]
        public async Task Logs_follow_a_lead_to_its_prospect_and_the_prospect_to_its_customer()
        {
            var nos = new string[3];
            for (var i = 0; i < 3; i++)
            {
                var log = await LOG.NewLOGAsync("");
                // Logs 0 and 1 belong to lead 901, and log 2 to lead 902.
                log.LogMessage = "visit"; log.LeadId = i < 2 ? "901" : "902";
                nos[i] = ((LOG)await log.SaveBOAsync()).LineNo;
            }
            // An empty lead matches no log, so no rows change.
            Assert.Equal(0, Relink.LeadToProspect("", "70"));
            Assert.Equal(2, Relink.LeadToProspect("901", "70"));
            // The customer code contains a quote, which must reach the database unchanged.
            Assert.Equal(2, Relink.ProspectToCustomer("70", "O'Neil"));
            var logs = await Task.WhenAll(nos.Select(LOG.GetLOGAsync));
            // The log of lead 902 keeps empty prospect and customer codes.
            Assert.Equal(new[] { "70", "70", "" }, logs.Select(l => l.ProspectId));
            Assert.Equal(new[] { "O'Neil", "O'Neil", "" }, logs.Select(l => l.CustomerCode));
        }

        [Fact]
        public async Task A_missing_required_field_stops_the_save()
        {
            var log = await LOG.NewLOGAsync("");
            // A new LOG without a LogMessage is not savable, and SaveBOAsync throws rather than
            // writing it. Elsewhere in this class, setting LogMessage alone is enough to save.
            Assert.False(log.IsSavable);
            await Assert.ThrowsAsync<BusinessRuleException>(() => log.SaveBOAsync());
            var news = await NEWS.NewNEWSAsync("");
            news.Category = "EVENT";
            // A blank media child makes the news invalid even with Category set, so the child's
            // rules block the parent's save.
            news.Medias.AddNew();
            Assert.False(news.IsValid);
            await Assert.ThrowsAsync<BusinessRuleException>(() => news.SaveBOAsync());
        }

        [Fact]
        public async Task Customer_group_is_saved_fetched_listed_copied_and_deleted()
        {
            var cg = await CustomerGroup.NewCustomerGroupAsync("VIP");
            cg.Name = "Important"; cg.AllowTaxCodeDuplication = true;
            await cg.SaveBOAsync();
            var got = await CustomerGroup.GetCustomerGroupAsync("VIP");
            Assert.Equal(("Important", true), (got.Name, got.AllowTaxCodeDuplication));
            got.Name = "Very important";
            await got.SaveBOAsync();
            Assert.Equal("Very important", (await CustomerGroup.GetCustomerGroupAsync("VIP")).Name);
            Assert.Equal("Very important", CustomerGroupInfoList.GetCustomerGroupInfo("VIP").Name);
            // A taken code fails at New, as it does for NOTI.
            await Assert.ThrowsAsync<BusinessRuleException>(() => CustomerGroup.NewCustomerGroupAsync("VIP"));
            await (await got.CopyBOAsync("STD")).SaveBOAsync();
            await Assert.ThrowsAsync<BusinessRuleException>(() => got.CopyBOAsync("STD"));
            // The two codes left are the original VIP and the saved STD copy.
            Assert.Equal(new[] { "STD", "VIP" }, CustomerGroupInfoList.GetInfoList(null).Select(i => i.Code).OrderBy(c => c));
            Assert.True(CustomerGroupInfoList.ContainsCode("STD"));
            Assert.Null(CustomerGroupInfoList.GetCustomerGroupInfo("NONE"));
            // An unknown code gives null, or with true a placeholder carrying that code.
            Assert.Equal("NONE", CustomerGroupInfoList.GetCustomerGroupInfo("NONE", true).Code);
            await CustomerGroup.DeleteCustomerGroupAsync("VIP");
            Assert.False(await CustomerGroup.ExistsAsync("VIP"));
            JALRATO.Ctx.EntityInfo.CurrentBECode = "OTHER";	// another company has groups of its own
            // The finally block restores the DEMO company so later tests see its groups.
            try { Assert.Empty(CustomerGroupInfoList.GetInfoList(null)); Assert.False(CustomerGroupInfoList.ContainsCode("STD")); }
            finally { JALRATO.Ctx.EntityInfo.CurrentBECode = "DEMO"; }
        }

        [Fact]
        public async Task News_is_saved_with_its_media_listed_and_deleted_with_them()
        {
            var news = await NEWS.NewNEWSAsync("");
            news.Category = "EVENT"; news.Title = "Open house"; news.Body = "Come <b>and see</b>";
            // AddNew attaches the media to the news. After the save, its ParentId is the news
            // LineNo.
            var photo = news.Medias.AddNew();
            photo.MediaName = "photo"; photo.Url = "https://example.com/1.jpg";
            var no = ((NEWS)await news.SaveBOAsync()).LineNo;
            var got = await NEWS.GetNEWSAsync(no);
            Assert.Equal(("Open house", "Come <b>and see</b>"), (got.Title, got.Body));
            Assert.Equal(("photo", no), (got.Medias.Single().MediaName, got.Medias.Single().ParentId));
            got.Title = "Open house 2";
            await got.SaveBOAsync();
            got = await NEWS.GetNEWSAsync(no);
            Assert.Equal(("Open house 2", 1), (got.Title, got.Medias.Count));
            // One edit adds a media and removes the first. The save inserts the new row and
            // deletes the removed one, leaving only 2.jpg.
            got.Medias.AddNew().Url = "https://example.com/2.jpg";
            got.Medias.RemoveAt(0);
            await got.SaveBOAsync();
            var left = (await NEWS.GetNEWSAsync(no)).Medias.Single();
            Assert.Equal("https://example.com/2.jpg", left.Url);
            var copy = (NEWS)await (await got.CopyBOAsync("")).SaveBOAsync();
            Assert.Equal("Open house 2", (await NEWS.GetNEWSAsync(copy.LineNo)).Title);
            // The category filter returns NEWS objects: the original and its copy.
            Assert.Equal(2, (await got.GetInfoListAsync(new() { ["Category"] = "EVENT" })).Cast<NEWS>().Count());
            await NEWS.DeleteNEWSAsync(no);
            Assert.False(await NEWS.ExistsAsync(no));
            // Deleting the news also deletes its media rows.
            Assert.False(await MEDIA.ExistsAsync(left.LineNo));
        }

        [Fact]
        public async Task Visit_type_is_saved_fetched_copied_and_deleted_once_per_code()
        {
            var vt = await VisitType.NewVisitTypeAsync("VIEW");
            vt.Descriptn = "Viewing"; vt.EstDuration = "1:30"; vt.ProcessBookingAfterSaving = true;
            await vt.SaveBOAsync();
            var got = await VisitType.GetVisitTypeAsync("VIEW");
            Assert.Equal(("Viewing", "1:30", true), (got.Descriptn, got.EstDuration, got.ProcessBookingAfterSaving));
            // As with PROM, a duplicate code is allowed at New and refused on save.
            var dup = await VisitType.NewVisitTypeAsync("VIEW");
            dup.Descriptn = "Again";
            await Assert.ThrowsAsync<BusinessRuleException>(() => dup.SaveBOAsync());
            got.Descriptn = "Viewing the unit";
            await got.SaveBOAsync();
            await (await got.CopyBOAsync("TOUR")).SaveBOAsync();
            // Once TOUR exists, copying to it again fails in CopyBOAsync.
            await Assert.ThrowsAsync<BusinessRuleException>(() => got.CopyBOAsync("TOUR"));
            await VisitType.DeleteVisitTypeAsync("VIEW");
            Assert.False(await VisitType.ExistsAsync("VIEW"));
            // The copy keeps the description that was saved before copying.
            Assert.Equal("Viewing the unit", (await VisitType.GetVisitTypeAsync("TOUR")).Descriptn);
        }

        [Fact]
        public async Task Customer_gives_name_and_email_or_an_empty_customer_for_an_unknown_code()
        {
            // The customer is inserted with raw SQL, without any CUS object.
            SQLCommander.RunInsertUpdate("INSERT INTO pbs_CRM_CUS_DEMO (CUS_CODE, NAME, EMAIL) VALUES ('B001', 'Ann Buyer', 'ann@example.com')", "");
            var cus = await CUS.GetCUSAsync("B001");
            Assert.Equal(("Ann Buyer", "ann@example.com"), (cus.Name, cus.Email));
            // A code with no row gives an empty customer, not null or an exception.
            var guest = await CUS.GetCUSAsync("S0000004");
            Assert.Equal(("", ""), (guest.Name, guest.Email));
        }
    }
}
