using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Csla;
using JALRATO;
using JALRATO.BO.CRM;
using JALRATO.BO.CRM.TimeTable;
using JALRATO.BO.RE;
using JALRATO.Interfaces;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;

// A program of its own calling the real-estate business objects (004): the settings, as the booking site reads them, then the objects' factory methods.
Ctx.Configure(new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build());
// start from a fresh database file (a new file gets its tables on first use)
File.Delete(new SqliteConnectionStringBuilder(Ctx.AppConfig.MainConnectionString).DataSource);

// a project, a block in it and a floor in the block
var prj = await PRJ.NewPRJAsync("RIVER");
prj.Name = "River Towers";
await prj.SaveBOAsync();
var blk = await BLK.NewBLKAsync("A");
blk.Description = "Tower A";
blk.ProjectCode = "RIVER";
await blk.SaveBOAsync();
var flr = await FLR.NewFLRAsync("A12");
flr.Description = "Floor 12";
flr.BlockCode = "A";
await flr.SaveBOAsync();
var prjBack = await PRJ.GetPRJAsync("RIVER");
var blkBack = await BLK.GetBLKAsync("A");
var flrBack = await FLR.GetFLRAsync("A12");
Console.WriteLine($"PRJ {prjBack.ProjectCode}: {prjBack.Name}");
Console.WriteLine($"BLK {blkBack.BlockCode}: {blkBack.Description}, project {blkBack.ProjectCode}");
Console.WriteLine($"FLR {flrBack.FloorCode}: {flrBack.Description}, block {flrBack.BlockCode}");

// units on that floor, listed by type through PROInfoList
foreach (var (id, type) in new[] { ("A1201", "APT"), ("A1202", "APT"), ("A1203", "SHOP") })
{
    var unit = await PRO.NewPROAsync(id);
    unit.Caption = "Unit " + id;
    unit.PropType = type;
    unit.Block = "A";
    unit.Floor = "A12";
    await unit.SaveBOAsync();
}
foreach (var unit in await PROInfoList.GetInfoListAsync(new Dictionary<string, string> { ["PropType"] = "APT" }))
    Console.WriteLine($"PRO {unit.PropertyId}: {unit.Caption}, {unit.PropType}");

// a hand-over person with a working-day time table, and the free slots of a date
var person = await HandOverPerson.NewHandOverPersonAsync("HO01");
person.Name = "Nguyen Van An";
await ((IEditable)person).SaveBOAsync();
var table = await TIMETBL.NewTIMETBLAsync("");
table.Description = "Working days";
table.HandoverPerson = "HO01";
table.DayType = "Working Day";
table.EffectiveDate = "2026-01-01";
foreach (var hour in new[] { 8, 10, 13, 15 })
    table.TimeSlots.Add(DataPortal.Create<TimeSlot>("T", DateTime.Today.AddHours(hour), DateTime.Today.AddHours(hour + 1.5).ToString()));
await table.SaveBOAsync();
Console.WriteLine($"HandOverPerson HO01: {(await HandOverPerson.GetHandOverPersonAsync("HO01")).Name}");
ISchedulingResource resource = HandOverPersonInfoList.GetHandOverPersonInfo("HO01");
var free = await resource.GetTimeTableAtAsync("2026-12-14");
Console.WriteLine($"TimeTable of HO01 on 2026-12-14: {string.Join(", ", free.TimeSlots.Select(s => s.ToString()))}");
return 0;
