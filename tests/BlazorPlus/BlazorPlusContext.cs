using System.Threading.Tasks;
using BlazorPlus;
using Bunit;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.BlazorPlus
{
    // a bUnit context whose circuit has its BlazorSession, made on the renderer's thread as a host's first component does
    public abstract class BlazorPlusContext : BunitContext
    {
        BlazorSession session;

        protected BlazorPlusContext()
        {
            JSInterop.Mode = JSRuntimeMode.Loose;
            Services.AddScoped<BlazorSession>();
        }

        protected BlazorSession Session => session ??= Renderer.Dispatcher.InvokeAsync(() => Services.GetRequiredService<BlazorSession>()).Result;

        protected Task OnRenderer(System.Action action) => Renderer.Dispatcher.InvokeAsync(action);
    }
}
