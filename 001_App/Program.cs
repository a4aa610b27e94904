/*
 * Starts the booking web host. Settings go into Ctx before anything reads them, then the app is
 * built, sample data is added and the interactive components are mapped.
 */
using Blazored.Toast;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

var builder = WebApplication.CreateBuilder(args);
JALRATO.Ctx.Configure(builder.Configuration);
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddBlazoredToast();

var app = builder.Build();
// This is awaited before Run, so no request is served until the data exists.
await AppointmentBooking.SampleData.LoadIfNewAsync();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<AppointmentBooking.Components.App>().AddInteractiveServerRenderMode();
app.Run();

public partial class Program { }
