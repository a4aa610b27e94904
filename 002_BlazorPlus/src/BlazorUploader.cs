/*
 * Renders a file input and, after each render, initialises its browser script with the element id,
 * a .NET object reference and a callback token. When the script calls
 * BlazorUploaderQueryUploadAsync with a '|'-separated file list, an element handler is registered
 * on the session and ProcessQueryUploadAsync may cancel files. Each upload request then reaches
 * UploadingRequestHandleAsync, which moves to the render thread and hands the request body to
 * ProcessSingleUploadAsync. Dispose releases the reference and removes the handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Primitives;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BlazorPlus
{
    public class BlazorUploader : ComponentBase,  IDisposable
    {
        #region 属性

        [Inject]
        public BlazorSession Session { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> AdditionAttributes { get; set; }

        static long s_indexerProvider = 0;

        /// <summary>
        /// Interlocked.Increment on the shared static counter gives every instance its own id, e.g.
        /// BlazorUploader_1 then BlazorUploader_2.
        /// </summary>
        readonly string _elementId = "BlazorUploader_" + Interlocked.Increment(ref s_indexerProvider).ToString();

        public string ElementId => _elementId;

        internal string _callbackToken = System.Guid.NewGuid().ToString();
        #endregion

        #region 渲染 <input type='file' id='xxx' />

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "id", ElementId);
            builder.AddAttribute(2, "type", "file");
            if (AdditionAttributes != null)
                builder.AddMultipleAttributes(5, AdditionAttributes);
            builder.CloseElement();
        }
        #endregion

        #region 交互

        DualLinkedNode<IDisposable> _dotNetRefNode = null;

        protected override void OnAfterRender(bool firstRender)
        {
            // A reference is created and queued on the session only while _dotNetRefNode is null;
            // later renders still call BlazorPlus_Init but pass null for it.
            DotNetObjectReference<BlazorUploader> dotNetRef = _dotNetRefNode == null ? DotNetObjectReference.Create<BlazorUploader>(this) : null;
            if(dotNetRef!= null)
                _dotNetRefNode = Session.QueueDisposable(dotNetRef);

            Session.InvokeFunction("BlazorPlus_Init", this.ElementId,  dotNetRef, _callbackToken);
        }

        [JSInvokable]
        public void BlazorUploaderProcess(string way,string info, byte[] data)
            { Session.ConsoleInfo(way, info, data?.Length); }

        #endregion

        #region BlazorUploaderQueryUploadAsync

        public Func<BlazorUploaderFile[], Task> ProcessQueryUploadAsync { get; set; }


        [JSInvokable]
        public async Task<string> BlazorUploaderQueryUploadAsync(string info)
        {
            // The handler is registered before any filtering, so it is in place even when no
            // filter is set and info is returned unchanged.
            if (info == null) throw new ArgumentNullException(nameof(info));

            //绑定，当上传时处理
            Session.SetElementHandler(ElementId, UploadingRequestHandleAsync);
            //是否过滤
            if (ProcessQueryUploadAsync == null)
                return info;//没有过滤事件


            var infoList = info.Split('|').Select(s => new BlazorUploaderFile(s)).ToArray();
            await ProcessQueryUploadAsync(infoList);

            //看能不能删除所有文件（初始化文件失败，或者上传失败等），全部删除可以返回null；

            if (infoList.All(v => v.Cancel))
                return null;
            // All cancelled returns null, none cancelled returns info as is, otherwise the kept
            // files are re-serialised and joined; e.g. cancelling b in a|b|c leaves the strings
            // for a and c.
            if (!infoList.Any(v => v.Cancel))
                return info;

            return string.Join("|", infoList.Where(v => !v.Cancel).Select(v => v.ToString()).ToArray());
        }
        #endregion

        #region UploadingRequestHandleAsync
        Task UploadingRequestHandleAsync(HttpContext ctx)
        {
            if (ProcessSingleUploadAsync == null)
            {
                Session.ConsoleError("BlazorUploader.ProcessSingleUploadAsync is not set");
                return Task.FromException(new Exception("BlazorUploader.ProcessSingleUploadAsync is not set"));
            }

            Task tsk = null;
            // tsk is assigned inside the callback, so the returned task is whatever was assigned
            // by the time InvokeInRenderThread returns.
            Session.InvokeInRenderThread(() => {
                 tsk = RenderThreadRequestHandleAsync(ctx);
            });
            return tsk;

        }


        #endregion

        public Func<BlazorUploaderFile, Task> ProcessSingleUploadAsync { get; set; }

        async Task RenderThreadRequestHandleAsync(HttpContext ctx)
        {
            await Task.Yield();
            ctx.Response.ContentType = "text/plain";

            // The file comes from the first fileinfo query value, and the declared Content-Length
            // must equal its FileSize, else the request fails.
            var file = new BlazorUploaderFile(ctx.Request.Query["fileinfo"][0]);
            if (ctx.Request.ContentLength != file.FileSize)
                throw new Exception("Invalid Request.");
            file.Stream = ctx.Request.Body;
            // OnAbort asks the browser element to cancel this file's upload and flushes that
            // script to the client.
            file.OnAbort = () => {
                {
                    Session.EvalCode("document.getElementById(arguments[0]).cancel_upload(arguments[1])", ElementId, file.FileId);
                    Session.FlushToClient();
                }
            };

            try
            {
                await this.ProcessSingleUploadAsync(file);
            }
            catch (Exception)
            {
                // The browser is told to cancel before the exception is rethrown, so the request
                // task still faults.
                file.OnAbort();
                throw;
            }
        }

        #region Dispose

        int _disposeCount = 0;

        void Dispose()
        {
            // After the first disposal the node is null, so later calls return here, though
            // _disposeCount still increments first.
            if (_dotNetRefNode == null) return;

            _dotNetRefNode.Value.Dispose();
            Session.RemoveDisposable(_dotNetRefNode);
            _dotNetRefNode = null;

            Session.InvokeFunction("BlazorPlus_Dispose", ElementId, _disposeCount);
            Session.RemoveElementHandler(ElementId);
        }

        void IDisposable.Dispose()
        {
            _disposeCount++;
            Dispose();
        }
        #endregion
    }


}
