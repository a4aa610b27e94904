using System.Threading;
using System.Threading.Tasks;
using BlazorPlus;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Enterprise.Tests.BlazorPlus
{
    // a bUnit context whose circuit has its BlazorSession, made on the renderer's thread as a host's first component does
    public abstract class BlazorPlusContext : BunitContext
    {
        BlazorSession session;

        // the session makes its BlazorPlus_Session call from a pool thread and bUnit records JS calls without a lock: the session is handed out
        // only once that call is recorded, and the browser answers it only when a test says so (AnswerSession), so no pool thread races the test
        sealed class SessionCall : JSRuntimeInvocationHandlerBase<string>
        {
            internal readonly ManualResetEventSlim Made = new();
            internal readonly TaskCompletionSource<string> Answer = new();
            /// <summary>
            /// Matches only BlazorPlus_Session and is not a catch-all, so other calls fall to Loose
            /// mode.
            /// </summary>
            internal SessionCall() : base(i => i.Identifier == "BlazorPlus_Session", false) { }
            protected override Task<string> HandleAsync(JSRuntimeInvocation invocation) { Made.Set(); return Answer.Task; }
        }
        readonly SessionCall call = new();

        static BlazorPlusContext() => DefaultWaitTimeout = System.TimeSpan.FromSeconds(10);	// the WaitFor... checks, on a CI machine that may be small and busy

        protected BlazorPlusContext()
        {
            JSInterop.Mode = JSRuntimeMode.Loose;
            JSInterop.AddInvocationHandler(call);
            // Scoped, so there is one session per test context. The factory waits up to 30 s for
            // the session's call before handing it out.
            Services.AddScoped(sp => { var s = new BlazorSession(sp.GetRequiredService<IJSRuntime>(), sp.GetRequiredService<NavigationManager>()); return call.Made.Wait(30000) ? s : throw new System.TimeoutException("no BlazorPlus_Session call"); });
        }

        protected BlazorSession Session => session ??= Renderer.Dispatcher.InvokeAsync(() => Services.GetRequiredService<BlazorSession>()).Result;

        protected Task OnRenderer(System.Action action) => Renderer.Dispatcher.InvokeAsync(action);

        // the browser's answer, once the renderer's queued work is done; given on a bare thread (no context), the rest of the session's start runs there before this returns
        protected void AnswerSession(string json)
        {
            // The session must exist and have made its call before that call is answered.
            _ = Session;
            OnRenderer(() => { }).Wait();
            // The TaskCompletionSource was made without RunContinuationsAsynchronously, so
            // SetResult runs the awaiting code inline on this thread and Join waits for it.
            var answer = new Thread(() => call.Answer.SetResult(json));
            answer.Start();
            answer.Join();
        }
    }
}
