/*
 * Fills a new database with sample data. LoadIfNewAsync does nothing if the SQLite file named by
 * the main connection string already exists. Otherwise it signs in and switches entity through
 * Login, then calls LoadAsync. LoadAsync saves each hand-over person and then that person's time
 * table, then the unit. Last it inserts the buyer row with plain SQL, into a table whose name ends
 * with the current entity code.
 */
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Csla;
using JALRATO;
using JALRATO.BO.CRM.TimeTable;
using JALRATO.BO.RE;
using JALRATO.Database;
using JALRATO.Helper.Extension;
using JALRATO.Interfaces;
using Microsoft.Data.Sqlite;
using AppointmentBooking.VM;

namespace AppointmentBooking
{
    /// <summary>
    /// The sample data a new database gets, so that a new user can book at once: two hand-over staff with
    /// working-day time tables (8:00-17:00 in 1:30 slots), one buyer and one unit.
    /// </summary>
    public static class SampleData
    {
        public const string UnitId = "A1203";
        public const string BuyerId = "CUS001";
        public const string HandOverId = "1";

        public static async Task LoadIfNewAsync()
        {
            // The test is whether the file exists, so any existing file, even one with no rows,
            // skips the seeding.
            if (File.Exists(new SqliteConnectionStringBuilder(Ctx.AppConfig.MainConnectionString).DataSource)) return;
            await Login.LoginAsync();
            // SwitchEntityAsync sets CurrentBECode, and the buyer INSERT builds its table name
            // from that code, so this must come before LoadAsync.
            await Login.SwitchEntityAsync();
            await LoadAsync();
        }

        public static async Task LoadAsync()
        {
            foreach (var (code, name) in new[] { ("HO01", "Nguyen Van An"), ("HO02", "Tran Thi Binh") })
            {
                var emp = await HandOverPerson.NewHandOverPersonAsync(code);
                emp.Name = name;
                await ((IEditable)emp).SaveBOAsync();

                var table = await TIMETBL.NewTIMETBLAsync("");
                table.Description = "Working days of " + name;
                table.HandoverPerson = code;
                table.DayType = "Working Day";
                table.EffectiveDate = "2020-01-01";
                // Starts run from 8:00 in steps of 90 minutes while they are before 17:00. That
                // gives 8:00, 9:30, 11:00, 12:30, 14:00 and 15:30, six slots, the last ending at
                // 17:00.
                for (var from = DateTime.Today.AddHours(8); from < DateTime.Today.AddHours(17); from = from.AddMinutes(90))
                {
                    // The end time is passed as DateTime.ToString text, so its format follows the
                    // current culture.
                    var slot = DataPortal.Create<TimeSlot>("T", from, from.AddMinutes(90).ToString());
                    // Slots are numbered from 1 by the count before each add.
                    slot.No = table.TimeSlots.Count + 1;
                    table.TimeSlots.Add(slot);
                }
                await table.SaveBOAsync();
            }

            var unit = await PRO.NewPROAsync(UnitId);
            unit.Caption = "Apartment A-12.03";
            unit.AnalP2 = "Tower A";
            await unit.SaveBOAsync();

            // the buyer (CUS has no save of its own)
            using (var cn = ConnectionFactory.GetDBConnection())
            using (var cm = cn.CreateSQLCommand(CommandType.Text))
            {
                // Only the table name is concatenated. The values go in as parameters.
                cm.SetDBCommand(CommandType.Text, "INSERT INTO pbs_CRM_CUS_" + Ctx.EntityInfo.CurrentBECode + " (CUS_CODE, NAME, EMAIL) VALUES (@CUS_CODE, @NAME, @EMAIL)");
                cm.Parameters.AddWithValue("@CUS_CODE", BuyerId);
                cm.Parameters.AddWithValue("@NAME", "Le Thi Lan");
                cm.Parameters.AddWithValue("@EMAIL", "lan.le@example.com");
                cm.ExecuteNonQuery();
            }
        }
    }
}
