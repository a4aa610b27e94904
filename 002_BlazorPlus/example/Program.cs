using BlazorPlus;
using BlazorPlusExample.Components;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

// the host's part: the session per circuit, the handler path (script and uploads), the script on the page, the shared container in Routes
var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets(); // serves _framework/blazor.web.js from a build in any environment
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddScoped<BlazorSession>();

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.Map("/_blazorplus", (RequestDelegate)BlazorSession.ProcessRequestAsync);
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();
