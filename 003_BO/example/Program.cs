using System;
using System.Collections.Generic;
using System.IO;
using JALRATO;
using JALRATO.BO.CRM;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;

// A program of its own calling the CRM business objects (003_BO): the settings, as the booking site reads them, then the objects' factory methods.
Ctx.Configure(new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json").Build());
// start from a fresh database file (a new file gets its tables on first use)
File.Delete(new SqliteConnectionStringBuilder(Ctx.AppConfig.MainConnectionString).DataSource);

// a news post with two media links, saved and read back
var news = await NEWS.NewNEWSAsync("");
news.Category = "EVENT";
news.Title = "Open house";
news.Body = "Come and see the show flat";
foreach (var (name, url) in new[] { ("photo", "https://example.com/show-flat.jpg"), ("floor plan", "https://example.com/plan.pdf") })
{
    var media = news.Medias.AddNew();
    media.MediaName = name;
    media.Url = url;
}
var saved = (NEWS)await news.SaveBOAsync();
var back = await NEWS.GetNEWSAsync(saved.LineNo);
Console.WriteLine($"NEWS {back.LineNo}: {back.Category} \"{back.Title}\"");
foreach (var media in back.Medias)
    Console.WriteLine($"MEDIA {media.LineNo} of NEWS {media.ParentId}: {media.MediaName} {media.Url}");

// customer concerns, saved and listed by customer through their info list
foreach (var (customer, concern) in new[] { ("C1", "noise"), ("C2", "parking"), ("C2", "lift") })
{
    var crn = await CRN.NewCRNAsync("");
    crn.CusCode = customer;
    crn.Concern01 = concern;
    crn.RecordDate = "2026-12-01";
    await crn.SaveBOAsync();
}
foreach (var crn in await CRNInfoList.GetInfoListAsync(new Dictionary<string, string> { ["CusCode"] = "C2" }))
    Console.WriteLine($"CRN {crn.LineNo}: customer {crn.CusCode}, {crn.Concern01}, {crn.RecordDate}");
return 0;
