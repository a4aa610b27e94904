/*
 * Tests BlazorPlus dialogs shown in a shared BlazorContainer: confirm and prompt dialogs opened on
 * the renderer's thread, whose results are awaited with a five-second limit, closing by browser
 * back, routed-URL dialogs and BlazorPanel. RoutedPart is a routable component that renders its Id
 * plus one, so the text a dialog shows proves the route value reached it as an int.
 */
using System.Linq;
using System.Threading.Tasks;
using BlazorPlus;
using Bunit;
using Microsoft.AspNetCore.Components;
using Xunit;

namespace Enterprise.Tests.BlazorPlus
{
    [Route("/bp-test/{Id:int}")]
    public class RoutedPart : ComponentBase
    {
        [Parameter] public int Id { get; set; }
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder b) => b.AddContent(0, "part " + (Id + 1));
    }

    public class DialogTests : BlazorPlusContext
    {
        static readonly System.TimeSpan Timeout = System.TimeSpan.FromSeconds(5);

        /// <summary>
        /// Each test renders a container with IsShared set; the dialogs the session opens appear in
        /// its markup.
        /// </summary>
        IRenderedComponent<BlazorContainer> Container() => Render<BlazorContainer>(p => p.Add(x => x.IsShared, true));

        /// <summary>
        /// Runs the show call on the renderer's thread but returns its task without awaiting it,
        /// since that task finishes only when the dialog closes.
        /// </summary>
        Task<T> Open<T>(System.Func<Task<T>> show)
        {
            Task<T> task = null;
            OnRenderer(() => task = show()).Wait();
            return task;
        }

        [Fact]
        public async Task ConfirmClosesWithItsResult()
        {
            var cut = Container();
            var task = Open(() => Session.ConfirmAsync(new UIDialogOption { Title = "T", Message = "M" }));
            cut.WaitForElement(".BlazorPlus-Confirm button").Click();
            Assert.True(await task.WaitAsync(Timeout));
            Assert.Empty(cut.FindAll(".BlazorDialog"));
        }

        [Fact]
        public async Task PromptAppliesItsDefaultValueAndValidator()
        {
            var cut = Container();
            var task = Open(() => Session.PromptAsync(new UIDialogOption { DefaultValue = "ab", ValueValidator = v => ((string)v).Length >= 3 }));
            var buttons = cut.WaitForElements(".BlazorPlus-Prompt button");
            // With the default 'ab' the validator fails, so the first button is disabled; the
            // second closes the prompt with a null result.
            Assert.True(buttons[0].HasAttribute("disabled"));
            buttons[1].Click();
            Assert.Null(await task.WaitAsync(Timeout));
            task = Open(() => Session.PromptAsync(new UIDialogOption { DefaultValue = "abc", ValueValidator = v => ((string)v).Length >= 3 }));
            // 'abc' passes the validator, so an enabled button exists and clicking it returns the
            // value.
            cut.WaitForElement(".BlazorPlus-Prompt button:not([disabled])").Click();
            Assert.Equal("abc", await task.WaitAsync(Timeout));
        }

        [Fact]
        public async Task BrowserBackClosesTheDialogWithoutAResult()
        {
            var cut = Container();
            var task = Open(() => Session.ConfirmAsync(new UIDialogOption()));
            cut.WaitForElement(".BlazorPlus-Confirm");
            // Calls the dialog's client-event handler on the renderer's thread, as the browser
            // would on back navigation.
            await OnRenderer(() => cut.FindComponent<BlazorDialog>().Instance._BlazorDialog_OnClientEvent("param", null));
            Assert.Null(await task.WaitAsync(Timeout));
        }

        [Fact]
        public void RouteUrlDialogPassesTypedRouteValues()
        {
            var cut = Container();
            // '41' meets the int route constraint and RoutedPart shows 42; 'x' does not, so the
            // dialog reports that no component matches.
            OnRenderer(() => Session.ShowDialog("bp-test/41")).Wait();
            Assert.Equal("part 42", cut.WaitForElement(".BlazorDialog-RoutedPart").TextContent);
            OnRenderer(() => Session.ShowDialog("bp-test/x")).Wait();
            cut.WaitForAssertion(() => Assert.Contains("There's no any Component matches this url", cut.Markup));
        }

        [Fact]
        public void PanelHandsOverEachComponentItShows()
        {
            var panel = Render<BlazorPanel>();
            var shown = new System.Collections.Generic.List<RoutedPart>();
            // Show hands each shown component to the callback, so both calls must pass a non-null
            // instance.
            for (int i = 0; i < 2; i++) OnRenderer(() => panel.Instance.Show<RoutedPart>(shown.Add)).Wait();
            Assert.Equal(2, shown.Count(p => p != null));
        }
    }
}
