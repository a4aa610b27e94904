using BlazorPlus;
using Bunit;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.BlazorPlus
{
    // a bUnit context with the circuit's BlazorSession made on the renderer's thread, as a host's first component does
    public abstract class BlazorPlusContext : BunitContext
    {
        protected readonly BlazorSession Session;

        protected BlazorPlusContext()
        {
            JSInterop.Mode = JSRuntimeMode.Loose;
            Services.AddScoped<BlazorSession>();
            Session = Renderer.Dispatcher.InvokeAsync(() => Services.GetRequiredService<BlazorSession>()).Result;
        }
    }
}
