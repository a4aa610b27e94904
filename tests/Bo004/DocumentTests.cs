/*
 * Exercises units (PRO) and hand-over check lists (HOCHK) against the temporary database from
 * TempDatabase. Units are saved through a shared helper, then read back, filtered through
 * PROInfoList, copied to the local store and deleted. The check-list test first builds the chain a
 * unit needs, in order: a numbering sequence lookup, a hand-over person, a profile with check
 * items, and a property type naming that profile. Only then does it save a unit of that type and
 * generate a check list from it. The generated list is then numbered, saved, printed, stored
 * locally and removed.
 */
using System.Linq;
using System.Threading.Tasks;
using Csla;
using JALRATO.BO;
using JALRATO.BO.RE;
using JALRATO.Interfaces;
using Xunit;

namespace Enterprise.Tests.Bo004
{
    /// <summary>Units, hand-over profiles and the hand-over check lists generated from them.</summary>
    [Collection("Database")]
    public class DocumentTests : IClassFixture<TempDatabase>
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so these invalidations run before each one.
        /// Cached lists are then reloaded from the database rather than answered from an earlier
        /// test.
        /// </summary>
        public DocumentTests()
        {
            HOPInfoList.InvalidateCache();
            PropTypeInfoList.InvalidateCache();
            PROInfoList.InvalidateCache();
            HandOverPersonInfoList.InvalidateCache();
            // Only the SEQ category is dropped from the lookup cache, because the check-list
            // numbering sequence is saved as a LOOKUP in that category.
            LOOKUPInfoList.InvalidateCategoryCache(SEQ.Category);
        }

        /// <summary>
        /// The caption is derived from the id, so U1 gives "Unit U1". Purchaser and contract number
        /// later become the client and contract of a generated check list. The object returned by
        /// SaveBOAsync is what comes back, cast to PRO.
        /// </summary>
        private static async Task<PRO> SaveUnitAsync(string pId, string pType)
        {
            var pro = await PRO.NewPROAsync(pId);
            pro.Caption = "Unit " + pId;
            pro.PropType = pType;
            pro.Purchaser = "C1";
            pro.ContrNo = "CT1";
            pro.AnalP2 = "A";
            return (PRO)await pro.SaveBOAsync();
        }

        [Fact]
        public async Task Unit_is_saved_listed_copied_to_the_local_store_and_deleted()
        {
            var pro = await SaveUnitAsync("U1", "APT");
            await SaveUnitAsync("U2", "SHOP");

            var back = await PRO.GetPROAsync("U1");
            Assert.Equal(("Unit U1", "A"), (back.Caption, back.AnalP2));
            // Null criteria list every unit. The PropType filter keeps only U2, the single SHOP
            // unit.
            Assert.Contains(await PROInfoList.GetInfoListAsync(null), i => i.Caption == "Unit U2");
            Assert.Equal("U2", (await PROInfoList.GetInfoListAsync(new() { ["PropType"] = "SHOP" })).Single().PropertyId);
            Assert.True(PROInfoList.ContainsCode("U1"));

            // The copy is taken before the database delete, so the fetch that follows can only be
            // answered from the local store. After DeleteInLocalStorageAsync a fetch yields an
            // object with an empty caption, not null.
            ISupportLocalStorage local = back;
            await local.CopyToLocalStorageAsync();
            await PRO.DeletePROAsync("U1");
            Assert.False(await PRO.ExistsAsync("U1"));
            Assert.Equal("Unit U1", ((PRO)await local.FetchFromLocalStorageAsync("U1")).Caption);
            await local.DeleteInLocalStorageAsync("U1");
            Assert.Equal("", ((PRO)await local.FetchFromLocalStorageAsync("U1")).Caption);
        }

        [Fact]
        public async Task Check_list_is_generated_from_the_hand_over_profile_of_the_unit_type_numbered_and_saved()
        {
            // LookupAlt holds the last number used. A check list generated with this sequence gets
            // the next one: HO0009 gives HO0010.
            var seq = await LOOKUP.NewLOOKUPAsync(SEQ.Category, "HOSEQ");
            seq.LookupAlt = "HO0009";
            await seq.SaveBOAsync();
            var emp = await HandOverPerson.NewHandOverPersonAsync("E1");
            emp.Name = "Anna";
            await ((IEditable)emp).SaveBOAsync();
            var hop = await HOP.NewHOPAsync("HOP1");
            hop.Description = "Apartment hand-over";
            hop.Sequence = "HOSEQ";
            hop.PersonInChargeFormula = "E1";
            hop.PurchaserFormula = "=Purchaser";
            // Items are added in reverse ("2" Keys before "1" Doors), so the "Doors,Keys"
            // assertion shows the generated list is ordered by number and not by insertion.
            foreach (var (no, what) in new[] { ("2", "Keys"), ("1", "Doors") })
            {
                var ci = DataPortal.Create<HOP.CheckItem>();
                ci.LineNo = no;
                ci.Sorting = no;
                ci.Description = what;
                hop.CheckItems.Add(ci);
            }
            await hop.SaveBOAsync();
            var pt = await PropType.NewPropTypeAsync("APT");
            pt.Description = "Apartment";
            pt.HandOverProfile = "HOP1";
            await ((IEditable)pt).SaveBOAsync();
            var unit = await SaveUnitAsync("U3", "APT");

            // The provisional number carries a "?" prefix until a reference is taken. Person in
            // charge comes from the literal formula E1, client from "=Purchaser" (C1), and
            // contract from the unit's ContrNo.
            var ho = await HOCHK.GenerateHOAsync(new HandOverStatus.UnitHandOver(unit), "2026-12-20");
            Assert.Equal(("?HO0010", "E1", "C1", "CT1"), (ho.CheckListNo, ho.PersonInCharge, ho.ClientCode, ho.ContractNo));
            Assert.Equal("Doors,Keys", string.Join(",", ho.CheckItems.Select(i => i.CheckItem)));
            // Taking the reference drops the "?" and advances the sequence, so the profile's
            // estimate moves from HO0010 to HO0011.
            await ((ISupportAutoReference)ho).TakeNextReferenceAsync();
            Assert.Equal("HO0010", ho.CheckListNo);
            Assert.Equal("HO0011", HOPInfoList.GetHOPInfo("HOP1").EstimateSeqNumber());
            ho = (HOCHK)await ho.SaveBOAsync();

            var back = await HOCHK.GetHOCHKAsync(ho.LineNo);
            Assert.Equal("HO0010", back.CheckListNo);
            Assert.Equal(new[] { "Doors", "Keys" }, back.CheckItems.Select(i => i.CheckItem));
            var item = back.CheckItems.First();
            // The new status is written at once, as the direct HOCHI fetch shows, without saving
            // the parent list.
            await item.ResetStatusAsync("Done");
            Assert.Equal("Done", (await HOCHI.GetHOCHIAsync(item.LineNo)).Status);
            // The print data set relates the HOCHK row to its two item rows through the
            // CheckListNo relation.
            var print = await ((ISupportDocumentDataSet)back).GetDataSetAsync();
            Assert.Equal(2, print.Tables["HOCHK"].Rows[0].GetChildRows("CheckListNo").Length);

            ISupportLocalStorage local = back;
            await local.CopyToLocalStorageAsync();
            var copy = await HOCHK.GetHOCHKFromLocalStorageAsync(back.LineNo);
            Assert.Equal(("HO0010", 2), (copy.CheckListNo, copy.CheckItems.Count));
            await local.DeleteInLocalStorageAsync(back.LineNo);
            // After the local copy is deleted, a fetch returns a check list with no items rather
            // than null.
            Assert.Empty((await HOCHK.GetHOCHKFromLocalStorageAsync(back.LineNo)).CheckItems);

            // Line number "1" was saved, but the assertion expects it back as "001".
            Assert.Equal("Doors", (await HOP.GetHOPAsync("HOP1")).CheckItems.Single(c => c.LineNo == "001").Description);
            await HOP.DeleteHOPAsync("HOP1");
            Assert.False(await HOP.ExistsAsync("HOP1"));
            // Deleting the check list also removes its items, so the HOCHI row is gone too.
            await HOCHK.DeleteHOCHKAsync(back.LineNo);
            Assert.False(await HOCHK.ExistsAsync(back.LineNo) || await HOCHI.ExistsAsync(item.LineNo));
        }
    }
}
