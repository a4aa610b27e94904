/*
 * Tests how a browser session starts and how the session's HTTP handler serves its script. Json
 * builds the start payload a browser sends, and Start passes it to AnswerSession and reads the
 * resulting Session.Browser. The uid tests check whether the session keeps the given uid, or makes
 * a new one and sends it to the client through BlazorPlus_Session_SetBrowserUID.
 */
using System;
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
    public class SessionTests : BlazorPlusContext
    {
        /// <summary>
        /// A null uid is written as JSON null, not as a string. scriptmap is a JSON object held
        /// inside a string, which is why its escaping is doubled. tzo "-60" is expected back as the
        /// integer -60.
        /// </summary>
        static string Json(string uid) => "{\"touchui\":\"yes\",\"tzo\":\"-60\",\"argument\":\"tab2\",\"browseruid\":" + (uid == null ? "null" : "\"" + uid + "\"")
            + ",\"scriptmap\":\"{\\\"/a.js\\\":\\\"1\\\"}\",\"cachemap\":\"{}\"}";

        // the session's start has run to its end when AnswerSession returns (Browser is not touched before)
        BlazorBrowser Start(string uid)
        {
            AnswerSession(Json(uid));
            return Session.Browser;
        }

        [Fact]
        public void SessionStartReadsTheBrowserFactsAndKeepsItsUid()
        {
            // The uid is 16 Guid bytes, then the ASCII marker, then 8 bytes of ticks from a day
            // ago, all Base64 encoded.
            var data = Guid.NewGuid().ToByteArray().Concat(Encoding.ASCII.GetBytes("BPBUIDv1")).Concat(BitConverter.GetBytes(DateTime.Now.AddDays(-1).Ticks)).ToArray();
            var uid = Convert.ToBase64String(data);
            var browser = Start(uid);
            Assert.Equal(uid, browser.UniqueID);
            Assert.True(browser.HasTouchEvent);
            Assert.Equal("tab2", browser.Argument);
            Assert.Equal(-60, browser.JavaScriptTimezoneOffset);
            Assert.Equal(new[] { "/a.js" }, browser.GetImportedScripts());
            // No call here means a kept uid is not sent back to the browser.
            Assert.Empty(JSInterop.Invocations["BlazorPlus_Session_SetBrowserUID"]);
        }

        [Fact]
        public void ABrowserWithoutAValidUidGetsANewOne()
        {
            var browser = Start("not-a-uid");
            Assert.NotEqual("not-a-uid", browser.UniqueID);
            // A replaced uid is sent exactly once, as the call's first argument.
            Assert.Equal(browser.UniqueID, JSInterop.Invocations["BlazorPlus_Session_SetBrowserUID"].Single().Arguments[0]);
        }

        [Fact]
        public async Task TheHandlerServesTheScriptWithItsETag()
        {
            var ctx = new DefaultHttpContext();
            ctx.Request.QueryString = new QueryString("?action=script");
            ctx.Response.Body = new MemoryStream();
            await BlazorSession.ProcessRequestAsync(ctx);
            Assert.Contains("BlazorPlus_Session", Encoding.UTF8.GetString(((MemoryStream)ctx.Response.Body).ToArray()));
            var again = new DefaultHttpContext();
            again.Request.QueryString = ctx.Request.QueryString;
            // Replaying the first response's ETag as If-None-Match must give 304 instead of the
            // script.
            again.Request.Headers["If-None-Match"] = ctx.Response.Headers["ETag"];
            await BlazorSession.ProcessRequestAsync(again);
            Assert.Equal(304, again.Response.StatusCode);
        }
    }
}
