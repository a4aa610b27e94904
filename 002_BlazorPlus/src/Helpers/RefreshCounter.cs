/*
 * Renders a span that shows how many times the component has rendered, gray while idle and yellow
 * while a client-triggered refresh is pending. After every render it calls the client's
 * BlazorPlus_Init with the element id, passing a DotNetObjectReference only on the first render
 * and queuing that reference with the session for disposal. A client click enters
 * RefreshCounterClientClick, which marks the refresh, re-renders and pushes a back handler; that
 * handler pops it, clears the flag and re-renders. Dispose releases the reference and tells the
 * client through BlazorPlus_Dispose.
 */
using BlazorPlus.Runtime;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

using System.Dynamic;
using System;

using BlazorPlus;

namespace BlazorPlus.Helpers
{
    public class RefreshCounter:ComponentBase, IDisposable
    {
        static long _autoIncId = 0;
        /// <summary>
        /// The shared counter is bumped with Interlocked so each instance in the process gets a
        /// distinct id, such as RefreshCounter_1 for the first.
        /// </summary>
        string elementId=$"RefreshCounter_{Interlocked.Increment(ref _autoIncId)}";

        private BlazorSession _Session;
        [Inject]
        BlazorSession Session
        {
            get => _Session;
            set => _Session=value;
        }

        int _counter=0;
        /// <summary>
        /// _refresh counts parameter sets and is written to data-psc, so a new parameter set
        /// changes the DOM even when nothing else did.
        /// </summary>
        int _refresh=0;

        [Parameter]
        public object Argument
        {
            get => _argument;
            set => _argument=value;
        }
        private object _argument;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            _counter++;
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "id", elementId);
            builder.AddAttribute(2, "data-argument", Convert.ToString(Argument));
            builder.AddAttribute(3, "data-psc", _refresh);
            builder.AddAttribute(4, "style", GetBackgroundStyle());
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "style", "color:red");
            builder.AddContent(7, _counter);
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnParametersSet()
        {
            _refresh++; // this will update dom, shows dirty
        }
        void IDisposable.Dispose()
        {
            _disposeCount++;
            // Only a component that has rendered holds a reference; nulling it makes a second
            // Dispose do nothing.
            if (dotNetRefNode != null)
            {
                dotNetRefNode.Value.Dispose();
                Session.RemoveDisposable(dotNetRefNode);
                dotNetRefNode=null;
                Session.InvokeFunction("BlazorPlus_Dispose",elementId,_disposeCount);
            }
        }


        protected override void OnAfterRender(bool firstRender)
        {
            DotNetObjectReference<RefreshCounter> dotnet = firstRender?DotNetObjectReference.Create(this):null;
            if (dotnet != null)
            {
                dotNetRefNode=Session.QueueDisposable(dotnet);
            }
            Session.InvokeFunction("BlazorPlus_Init",elementId,dotnet);
        }
        DualLinkedNode<IDisposable> dotNetRefNode;
        int _disposeCount;
        bool _refreshing = false;

        string GetBackgroundStyle()
        {
            if (!_refreshing)
                return "background-color:gray";
            return "background-color:yellow";
        }


        /// <summary>
        /// generate a virtual ui refresh, similar to Control.Refresh
        /// </summary>
        [JSInvokable]
        public void RefreshCounterClientClick(string arg)
        {
            // Clicks are ignored until a back handler clears the flag.
            if (_refreshing)
                return;
            _refreshing=true;

            Argument=arg;
            StateHasChanged();
            Session.InvokeFunction("BlazorPlus_PushBackHandler",  elementId,"_RefreshCounter_BackHandlerAsync","hello");
        }

        [JSInvokable]
        public string _RefreshCounter_BackHandler(string param,string mode)
        {
#pragma warning disable 4014
            // Schedules PopBackLaterAsync on the renderer's context without awaiting and returns
            // at once, so the pop happens about 1.5 seconds later.
            InvokeAsync(PopBackLaterAsync);
#pragma warning restore 4014
            return "DEBUG:"+param;
        }

        async Task PopBackLaterAsync()
        {
            await Task.Delay(1500);
            await Session.JSRuntime.InvokeVoidAsync("BlazorPlus_PopBack",elementId);
            _refreshing=false;
            StateHasChanged();
        }

        [JSInvokable]
        public async Task<string> _RefreshCounter_BackHandlerAsync(string param,string mode)
        {
            await Task.Delay(100);
            await Session.JSRuntime.InvokeVoidAsync("BlazorPlus_PopBack",elementId);
            _refreshing=false;
            StateHasChanged();
            return "DEBUG:"+param;
        }

    }
}
