/*
 * Checks the local-store round trip for work-order types, lookup-kept objects and check items:
 * copy, delete in the database, fetch the copy, then delete the copy. A fetch after
 * DeleteInLocalStorageAsync is expected to give an empty object, so the tests compare a field with
 * "" rather than null. Statuses and hand-over persons are read back through LOOKUP's local store
 * under their lookup categories. The last test shows cached defaults surviving a raw SQL update
 * until ModuleCheckin.CheckIn resets them.
 */
using System.Linq;
using System.Threading.Tasks;
using JALRATO.BO;
using JALRATO.BO.EAM;
using JALRATO.BO.RE;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using Xunit;

namespace Enterprise.Tests.Bo004
{
    /// <summary>The offline copies in the local store, and the caches the module check-in resets.</summary>
    [Collection("Database")]
    public class LocalStorageTests : IClassFixture<TempDatabase>
    {
        /// <summary>
        /// Runs before each test, clearing the caches these tests read so one test's data cannot
        /// answer another.
        /// </summary>
        public LocalStorageTests()
        {
            HandOverPersonInfoList.InvalidateCache();
            HOStatusInfoList.InvalidateCache();
            RED.InvalidateCache();
        }

        /// <summary>
        /// The live LOOKUP serves only as the entry to the local store. The value returned is the
        /// stored copy fetched by code, not the database row.
        /// </summary>
        private static async Task<LOOKUP> LocalLookupAsync(string pCategory, string pCode)
        {
            return (LOOKUP)await ((ISupportLocalStorage)await LOOKUP.GetLOOKUPAsync(pCategory, pCode)).FetchFromLocalStorageAsync(pCode);
        }

        [Fact]
        public async Task Work_order_type_round_trip()
        {
            var wot = await WOT.NewWOTAsync("INSP");
            wot.Descriptn = "Inspection";
            await wot.SaveBOAsync();
            ISupportLocalStorage local = wot;
            await local.CopyToLocalStorageAsync();
            // With the database row gone, GetWOTFromLocalStorageAsync can only answer from the
            // local store.
            await WOT.DeleteWOTAsync("INSP");

            var copy = await WOT.GetWOTFromLocalStorageAsync("INSP");
            // The copy reports IsNew as true, so it is not treated as a row that exists in the
            // database.
            Assert.Equal(("Inspection", true), (copy.Descriptn, copy.IsNew));
            await local.DeleteInLocalStorageAsync("INSP");
            Assert.Equal("", (await WOT.GetWOTFromLocalStorageAsync("INSP")).Descriptn);
        }

        [Fact]
        public async Task Lookup_kept_objects_are_copied_through_their_lookup()
        {
            var st = await HOStatus.NewHOStatusAsync("DONE");
            st.Description = "Handed over";
            await ((IEditable)st).SaveBOAsync();
            await ((ISupportLocalStorage)st).CopyToLocalStorageAsync();
            var emp = await HandOverPerson.NewHandOverPersonAsync("E5");
            emp.Name = "Chi";
            await ((IEditable)emp).SaveBOAsync();
            // A hand-over person is copied through the static helper, from its cached info entry
            // rather than from the edited object.
            await HandOverPerson.CopyToLocalStorageFromAsync(HandOverPersonInfoList.GetHandOverPersonInfo("E5"));

            // Status copies land in lookup category HOSTATUS and hand-over persons in CRM_RESRC,
            // both read back through their Descriptn.
            Assert.Equal("Handed over", (await LocalLookupAsync("HOSTATUS", "DONE")).Descriptn);
            Assert.Equal("Chi", (await LocalLookupAsync("CRM_RESRC", "E5")).Descriptn);
            await ((ISupportLocalStorage)await LOOKUP.GetLOOKUPAsync("CRM_RESRC", "E5")).DeleteInLocalStorageAsync("E5");
            Assert.Equal("", (await LocalLookupAsync("CRM_RESRC", "E5")).Descriptn);
        }

        [Fact]
        public async Task Check_item_takes_its_work_report_into_the_local_store()
        {
            // Inserts a work report straight into pbs_RFMSC through the insert-update command,
            // with company DEMO, table FRP and key WO1. A check item can then reference it by
            // work-order number.
            using (var cn = ConnectionFactory.GetDBConnection())
            using (var cm = cn.Get_pbs_RFMSC_InsertUpdateCommand())
            {
                foreach (var (n, v) in new[] { ("@PBS_DB", (object)"DEMO"), ("@PBS_TB", "FRP"), ("@KEY_FIELDS", "WO1"), ("@LOOKUP", ""), ("@UPDATED", 20261201), ("@PSM_DATA", "<d/>") })
                    cm.Parameters.AddWithValue(n, v);
                cm.ExecuteNonQuery();
            }
            var item = await HOCHI.NewHOCHIAsync("");
            item.CheckItem = "Window";
            item.WoNum = "WO1";
            item = (HOCHI)await item.SaveBOAsync();
            // Copying the item also copies the work report named by its WoNum. Deleting the item's
            // copy removes the report's copy as well, as the final assertion checks.
            await ((ISupportLocalStorage)item).CopyToLocalStorageAsync();

            var copy = (HOCHI)await ((ISupportLocalStorage)item).FetchFromLocalStorageAsync(item.LineNo);
            Assert.Equal(("Window", "WO1"), (copy.CheckItem, copy.WoNum));
            var rep = (FREP)await ((ISupportLocalStorage)await FREP.GetFREPAsync("WO1")).FetchFromLocalStorageAsync("WO1");
            Assert.Equal("<d/>", rep.Data);
            await ((ISupportLocalStorage)item).DeleteInLocalStorageAsync(item.LineNo);
            Assert.Equal("", ((FREP)await ((ISupportLocalStorage)rep).FetchFromLocalStorageAsync("WO1")).Data);
        }

        [Fact]
        public async Task Module_check_in_resets_the_defaults()
        {
            // RED reads each default from a lookup in RED.Category whose code is the property
            // name.
            var url = await LOOKUP.NewLOOKUPAsync(RED.Category, nameof(RED.CreateNewEventUrl));
            url.Descriptn = "/pev/new";
            await url.SaveBOAsync();
            Assert.Equal("/pev/new", RED.GetRED().CreateNewEventUrl);

            // The raw UPDATE bypasses the business objects, so RED keeps serving its cached value.
            // The new value appears only after ModuleCheckin.CheckIn resets the cache.
            SQLCommander.RunInsertUpdate("UPDATE pbs_LOOKUP SET DESCRIPTN = '/events/new' WHERE CATEGORY = 'RED'", "");
            Assert.Equal("/pev/new", RED.GetRED().CreateNewEventUrl);
            ModuleCheckin.CheckIn();
            Assert.Equal("/events/new", RED.GetRED().CreateNewEventUrl);
        }
    }
}
