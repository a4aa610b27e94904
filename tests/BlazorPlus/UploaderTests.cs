/*
 * Tests both steps of an upload. The query step passes the browser's file list to
 * ProcessQueryUploadAsync and returns only the files it did not cancel. The upload step posts a
 * file body to BlazorSession's handler, which routes it by element id to ProcessSingleUploadAsync;
 * calling AbortUpload there asks the client to cancel that file.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BlazorPlus;
using Bunit;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace Enterprise.Tests.BlazorPlus
{
    public class UploaderTests : BlazorPlusContext
    {
        [Fact]
        public async Task QueryStepCancelsRefusedFiles()
        {
            var cut = Render<BlazorUploader>();
            cut.Instance.ProcessQueryUploadAsync = files => { foreach (var f in files.Where(f => f.FileName.EndsWith(".exe"))) f.Cancel = true; return Task.CompletedTask; };
            // Descriptors are joined by "|". The accepted one comes back unchanged, including the
            // colon inside its name.
            Assert.Equal("1:5:text/plain:a:b.txt", await cut.InvokeAsync(() => cut.Instance.BlazorUploaderQueryUploadAsync("1:5:text/plain:a:b.txt|2:3:x:c.exe")));
            // When every file is refused the result is null, not an empty string.
            Assert.Null(await cut.InvokeAsync(() => cut.Instance.BlazorUploaderQueryUploadAsync("2:3:x:c.exe")));
        }

        // the script posts each file to the handler with the session's id and token, as BlazorPlus_Session handed them over
        [Fact]
        public async Task FilesReachProcessSingleUploadThroughTheHandlerAndAbortCancelsOnTheClient()
        {
            var cut = Render<BlazorUploader>();
            string got = null;
            cut.Instance.ProcessSingleUploadAsync = async f => { got = f.FileName + ":" + await new StreamReader(f.Stream).ReadToEndAsync(); f.AbortUpload(); };
            await cut.InvokeAsync(() => cut.Instance.BlazorUploaderQueryUploadAsync("7:5:text/plain:a.txt"));
            var args = JSInterop.Invocations["BlazorPlus_Session"].Single().Arguments;
            var ctx = new DefaultHttpContext();
            ctx.Request.QueryString = QueryString.Create(new[] { new System.Collections.Generic.KeyValuePair<string, string>("session", args[1] + ":" + args[2]),
                new("invoke", "element"), new("element", cut.Instance.ElementId), new("fileinfo", "7:5:text/plain:a.txt") });
            ctx.Request.Body = new MemoryStream(Encoding.UTF8.GetBytes("hello"));
            ctx.Request.ContentLength = 5;
            await BlazorSession.ProcessRequestAsync(ctx);
            Assert.Equal("a.txt:hello", got);
            var cancel = JSInterop.Invocations["BlazorPlus_VoidEval"].Last().Arguments;
            Assert.Contains("cancel_upload", (string)cancel[0]);
            // The cancel arguments are the element id and that file number.
            Assert.Equal(new object[] { cut.Instance.ElementId, 7 }, (object[])cancel[1]);
        }
    }
}
