/*
 * Checks save, read, filter and delete for the master data, plus two rules. First, the unfiltered
 * block list stays cached until a block is saved. Second, a floor with only its code set cannot be
 * saved. UpdatedBy is expected to carry TESTER, the user code that TempDatabase sets in Ctx. Each
 * class has its own temporary database, so counts such as the single work-order type see only this
 * class's rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JALRATO.BO;
using JALRATO.BO.EAM;
using JALRATO.BO.RE;
using JALRATO.Interfaces;
using Xunit;

namespace Enterprise.Tests.Bo004
{
    /// <summary>The 004 master data: projects, blocks, floors (own tables), profiles, event and work-order types (pbs_RFMSC), lookups.</summary>
    [Collection("Database")]
    public class MasterDataTests : IClassFixture<TempDatabase>
    {
        [Fact]
        public async Task Project_block_floor_are_saved_listed_and_deleted()
        {
            var prj = await PRJ.NewPRJAsync("P1");
            prj.Name = "Tower";
            await prj.SaveBOAsync();
            var blk = await BLK.NewBLKAsync("B1");
            blk.Description = "Block 1";
            blk.ProjectCode = "P1";
            await blk.SaveBOAsync();
            var flr = await FLR.NewFLRAsync("F1");
            flr.Description = "Floor 1";
            flr.BlockCode = "B1";
            await flr.SaveBOAsync();

            // UpdatedBy is stamped on save from the current user code.
            Assert.Equal(("Tower", "TESTER"), ((await PRJ.GetPRJAsync("P1")).Name, (await PRJ.GetPRJAsync("P1")).UpdatedBy));
            Assert.Equal("TESTER", (await FLR.GetFLRAsync("F1")).UpdatedBy);
            Assert.Equal("P1", (await BLK.GetBLKAsync("B1")).ProjectCode);
            // The ProjectCode filter yields the one block of P1. No floor belongs to B2, so that
            // filter returns an empty list.
            Assert.Single(await BLKInfoList.GetInfoListAsync(new() { ["ProjectCode"] = "P1" }));
            Assert.Empty(await FLRInfoList.GetInfoListAsync(new() { ["BlockCode"] = "B2" }));

            // The project is deleted while its block still exists, and the delete succeeds.
            await PRJ.DeletePRJAsync("P1");
            await BLK.DeleteBLKAsync("B1");
            await FLR.DeleteFLRAsync("F1");
            Assert.False(await PRJ.ExistsAsync("P1") || await BLK.ExistsAsync("B1") || await FLR.ExistsAsync("F1"));
        }

        [Fact]
        public async Task Unfiltered_info_list_is_cached_until_the_object_saves()
        {
            // Invalidating first makes the baseline count come from the database as it is now.
            BLKInfoList.InvalidateCache();
            int count = (await BLKInfoList.GetInfoListAsync(null)).Count;
            // The raw insert bypasses BLK. The cached unfiltered list keeps the old count, while a
            // filtered query reaches the database and finds the row under column BLOCK_CODE.
            JALRATO.Database.SQLCommander.RunInsertUpdate("INSERT INTO pbs_RE_BLOCK_DEMO (BLOCK_CODE) VALUES ('RAW')", "");
            Assert.Equal(count, (await BLKInfoList.GetInfoListAsync(null)).Count);
            Assert.Equal("RAW", (await BLKInfoList.GetInfoListAsync(new() { ["BlockCode"] = "RAW" })).Single()["BLOCK_CODE"]);

            var blk = await BLK.NewBLKAsync("B7");
            blk.Description = "Block 7";
            await blk.SaveBOAsync();
            // Saving B7 drops the cache, so the reload counts both the raw row and B7: count + 2.
            Assert.Equal(count + 2, (await BLKInfoList.GetInfoListAsync(null)).Count);
        }

        [Fact]
        public async Task A_required_field_blocks_the_save()
        {
            // With only its code set, the floor is not savable. SaveBOAsync throws and no row is
            // written.
            var flr = await FLR.NewFLRAsync("F9");
            Assert.False(flr.IsSavable);
            await Assert.ThrowsAnyAsync<System.Exception>(() => flr.SaveBOAsync());
            Assert.False(await FLR.ExistsAsync("F9"));
        }

        [Fact]
        public async Task Event_and_work_order_types_are_kept_in_the_generic_store()
        {
            var evt = await EVT.NewEVTAsync("HANDOVER");
            evt.Descriptn = "Hand-over";
            evt.NameEvValue0 = "Price";
            await evt.SaveBOAsync();
            var wot = await WOT.NewWOTAsync("CORWO");
            wot.Descriptn = "Corrective";
            await wot.SaveBOAsync();

            Assert.Equal("Price", (await EVT.GetEVTAsync("HANDOVER")).NameEvValue0);
            // Passing false makes an unknown code give null instead of an error, as the NONE
            // lookup shows.
            Assert.Equal("Price", EVTInfoList.GetEVTInfo("HANDOVER", false).NameEvValue0);
            Assert.Null(EVTInfoList.GetEVTInfo("NONE", false));
            Assert.Equal("Corrective", (await WOT.GetWOTAsync("CORWO")).Descriptn);
            Assert.Single(WOTInfoList.GetInfoList());

            await EVT.DeleteEVTAsync("HANDOVER");
            await WOT.DeleteWOTAsync("CORWO");
            Assert.False(await EVT.ExistsAsync("HANDOVER") || await WOT.ExistsAsync("CORWO"));
        }

        [Fact]
        public async Task Lookup_kept_statuses_and_property_types()
        {
            var st = await HOStatus.NewHOStatusAsync("READY");
            st.Description = "Ready";
            st.Sorting = "2";
            await ((IEditable)st).SaveBOAsync();
            var pt = await PropType.NewPropTypeAsync("APT");
            pt.Description = "Apartment";
            pt.HandOverProfile = "HOP1";
            await ((IEditable)pt).SaveBOAsync();

            Assert.Equal("2", (await HOStatus.GetHOStatusAsync("READY")).Sorting);
            // The description is looked up by code through the status info list.
            Assert.Equal("Ready", HOStatusInfoList.GetDescription("READY"));
            Assert.Equal("HOP1", PropTypeInfoList.GetPropTypeInfo("APT").HandOverProfile);

            await HOStatus.DeleteHOStatusAsync("READY");
            await PropType.DeletePropTypeAsync("APT");
            Assert.False(await HOStatus.ExistsAsync("READY") || await PropType.ExistsAsync("APT"));
            // The delete also updates the property-type list, so the code is no longer found.
            Assert.False(PropTypeInfoList.ContainsCode("APT", out _));
        }
    }
}
