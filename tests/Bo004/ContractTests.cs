/*
 * Database tests of real-estate objects: contracts with payment plan lines and owners, standalone
 * plan lines, rental contracts with prices, feedback with follow-up lines, property events whose
 * captions come from their event type and lookup rows, and concurrent event saves. xUnit makes a
 * new instance for each test, so the constructor clears the event type cache and the LA_CATEGORY
 * and LA_ND lookup caches before every test. This makes captions come from rows saved in that
 * test. Saved headers and child lines are expected to carry "TESTER" as UpdatedBy.
 */
using System.Linq;
using System.Threading.Tasks;
using JALRATO.BO;
using JALRATO.BO.RE;
using Xunit;

namespace Enterprise.Tests.Bo004
{
    /// <summary>Contracts with their child lines, feedback with follow-ups, property events.</summary>
    [Collection("Database")]
    public class ContractTests : IClassFixture<TempDatabase>
    {
        public ContractTests()
        {
            EVTInfoList.InvalidateCache();
            LOOKUPInfoList.InvalidateCategoryCache("LA_CATEGORY");
            LOOKUPInfoList.InvalidateCategoryCache("LA_ND");
        }

        [Fact]
        public async Task Sales_contract_keeps_its_payment_plan_and_owners()
        {
            var ctr = await CTR.NewCTRAsync("K1");
            ctr.ClientId = "C1";
            ctr.ContractType = "SALE";
            ctr.SignedBy = "E1";
            foreach (var amt in new[] { "100", "200" })
            {
                // Each plan line is made from its contract and added to PaymentPlan. Saving the
                // contract saves the lines.
                var cpp = CPP.NewChildCPP(ctr);
                cpp.TransAmt = amt;
                ctr.PaymentPlan.Add(cpp);
            }
            ctr.ContractOwners.Add(CNT.NewCNT());
            ctr.ContractOwners[0].Name = "Owner";
            await ctr.SaveBOAsync();

            var back = await CTR.GetCTRAsync("K1");
            Assert.Equal(("C1", 2, "Owner"), (back.ClientId, back.PaymentPlan.Count, back.ContractOwners.Single().Name));
            // Child lines get the UpdatedBy stamp too, not only the header.
            Assert.Equal(("SALE", "E1", "TESTER"), (back.ContractType, back.SignedBy, back.PaymentPlan[0].UpdatedBy));
            // One save writes both the removal of a line and the edit to the line that is left.
            back.PaymentPlan.RemoveAt(0);
            back.PaymentPlan[0].Description = "Last";
            await back.SaveBOAsync();
            Assert.Equal("Last", (await CTR.GetCTRAsync("K1")).PaymentPlan.Single().Description);
            // The info list, read from the database, confirms the removed line is gone.
            Assert.Single(await CPPInfoList.GetInfoListAsync(new() { ["ContractId"] = "K1" }));

            await CTR.DeleteCTRAsync("K1");
            Assert.False(await CTR.ExistsAsync("K1"));
        }

        [Fact]
        public async Task Payment_plan_line_on_its_own()
        {
            var cpp = await CPP.NewCPPAsync("");
            cpp.ContractId = "K2";
            cpp.PayDate = "2026-03-01";
            cpp = (CPP)await cpp.SaveBOAsync();

            // A PayDate set as 2026-03-01 is read back as 01-03-2026, day first. LineNo is not a
            // string here, so it is converted for each call.
            Assert.Equal("01-03-2026", (await CPP.GetCPPAsync(cpp.LineNo.ToString())).PayDate);
            await CPP.DeleteCPPAsync(cpp.LineNo.ToString());
            Assert.False(await CPP.ExistsAsync(cpp.LineNo.ToString()));
        }

        [Fact]
        public async Task Rental_contract_keeps_its_prices()
        {
            var rc = await RENTCTR.NewRENTCTRAsync("R1");
            rc.ClientId = "C1";
            // One chained assignment gives the contract, start and fee dates the same value.
            rc.ContrDate = rc.StartDate = rc.FeeDate = "2026-01-01";
            rc.EndDate = "2026-12-31";
            var price = RentingPrice.NewRentingPrice();
            price.FromDate = "2026-01-01";
            price.Amount = 500m;
            rc.Prices.Add(price);
            await rc.SaveBOAsync();

            var back = await RENTCTR.GetRENTCTRAsync("R1");
            // Unlike the plan line's PayDate, the price's FromDate comes back in the form it was
            // set.
            Assert.Equal(("C1", 500m, "2026-01-01"), (back.ClientId, back.Prices.Single().Amount, back.Prices.Single().FromDate));
            Assert.Equal("TESTER", back.UpdatedBy);
            Assert.True(await RENTCTR.ExistsAsync("R1"));
            await RENTCTR.DeleteRENTCTRAsync("R1");
            Assert.False(await RENTCTR.ExistsAsync("R1"));
        }

        [Fact]
        public async Task Feedback_keeps_its_follow_up_lines()
        {
            var fbk = await FBK.NewFBKAsync("");
            fbk.FeedbackContent = "Leaking tap";
            foreach (var (day, what) in new[] { ("2026-12-01", "Plumber called"), ("2026-12-02", "Tap replaced") })
            {
                var line = FBKD.NewChildFBKD("");
                line.PerformanceDate = day;
                line.Descriptn = what;
                fbk.Details.Add(line);
            }
            // The details are taken from the returned object, so d carries its saved LineNo for
            // the check after the delete.
            fbk = (FBK)await fbk.SaveBOAsync();
            var d = fbk.Details.First();

            var back = await FBK.GetFBKAsync(fbk.LineNo);
            Assert.Equal(("Leaking tap", "Plumber called,Tap replaced"), (back.FeedbackContent, string.Join(",", back.Details.Select(l => l.Descriptn))));
            Assert.Equal(("TESTER", "TESTER"), (back.UpdatedBy, back.Details.First().UpdatedBy));
            back.Notes = "Closed";
            await back.SaveBOAsync();
            // Saving only the header keeps both follow-up lines.
            Assert.Equal(("Closed", 2), ((await FBK.GetFBKAsync(fbk.LineNo)).Notes, back.Details.Count));
            await FBK.DeleteFBKAsync(fbk.LineNo);
            // Deleting the feedback removes its follow-up lines as well.
            Assert.False(await FBK.ExistsAsync(fbk.LineNo) || await FBKD.ExistsAsync(d.LineNo));
        }

        [Fact]
        public async Task Property_event_takes_its_captions_from_the_event_type()
        {
            var evt = await EVT.NewEVTAsync("INSPECT");
            evt.Descriptn = "Inspection";
            // The event type sets one caption as text and three analysis slots. The lookups below
            // give A0 the caption Area under LA_ND, and ZONE the caption Zone under LA_CATEGORY.
            evt.NameEvValue0 = "Score";
            evt.EvAnalysis0 = "A0";
            evt.EvAnalysis1 = "ZONE";
            evt.EvAnalysis2 = "!";
            await evt.SaveBOAsync();
            foreach (var (cat, code, text) in new[] { ("LA_ND", "A0", "Area"), ("LA_CATEGORY", "ZONE", "Zone") })
            {
                var l = await LOOKUP.NewLOOKUPAsync(cat, code);
                l.Descriptn = text;
                await l.SaveBOAsync();
            }
            var pev = await PEV.NewPEVAsync("");
            pev.EventType = "INSPECT";
            pev.EventDate = "2026-12-01";
            pev.Descriptn = "Yearly";
            pev = (PEV)await pev.SaveBOAsync();

            var back = await PEV.GetPEVAsync(pev.LineNo.ToString());
            Assert.Equal("INSPECT", back.EventType);
            // Traced: EvValue0 shows Score, NcRe0 shows A0's lookup Area, and NcRe1 shows ZONE's
            // lookup Zone. NcRe2 has no lookup row saved, so it shows "!" as set.
            Assert.Equal(new[] { "Score", "Area", "Zone", "!" }, new[] { "EvValue0", "NcRe0", "NcRe1", "NcRe2" }.Select(back.GetCaption));
            await PEV.DeletePEVAsync(pev.LineNo.ToString());
            Assert.False(await PEV.ExistsAsync(pev.LineNo.ToString()));
        }

        [Fact]
        public async Task Property_events_saved_at_once_keep_their_own_lines()
        {
            // Twenty saves run at once on pool threads. Distinct results mean no two saves got the
            // same LineNo.
            var saves = Enumerable.Range(0, 20).Select(i => Task.Run(async () =>
            {
                var pev = await PEV.NewPEVAsync("");
                pev.EventType = "INSPECT";
                pev.EventDate = "2026-12-01";
                pev.Descriptn = "Yearly";
                return ((PEV)await pev.SaveBOAsync()).LineNo;
            }));
            Assert.Equal(20, (await Task.WhenAll(saves)).Distinct().Count());
        }
    }
}
