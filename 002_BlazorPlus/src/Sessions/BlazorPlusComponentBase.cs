/*
 * Routes each UI event on the component through the injected session, passing a render callback
 * that calls StateHasChanged unless the running handler asked to skip rendering.
 */
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace BlazorPlus
{
    /// <summary>
    /// BlazorPlus框架提供的ComponentBase
    /// </summary>
    public abstract class BlazorPlusComponentBase : ComponentBase, IHandleEvent
    {

        /// <summary>
        /// Blazor会话对象
        /// </summary>
        [Inject]
        public BlazorSession Session
        {
            get;
            set;
        }

        /// <summary>
        /// 停止当前事件处理完成后继续渲染(用于卸载组件过程中)
        /// </summary>
        protected void StopRenderForCurrentEvent()
        {
            this.currentEventStopRender = true;
        }
        Task IHandleEvent.HandleEventAsync(EventCallbackWorkItem item, object arg)
        {
            // Clears any leftover skip request so each event starts out rendering normally.
            this.currentEventStopRender = false;
            return Session.HandleEventAsync(item, arg, this.EmptyRender);
        }

        private bool currentEventStopRender;
        private void EmptyRender()
        {
            // A skip request suppresses exactly one render; the flag is cleared so later callbacks
            // render again.
            if (currentEventStopRender == true)
            {
                currentEventStopRender = false;
                return;
            }
            StateHasChanged();
        }


    }
}
