using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace BlazorPlus
{
    /// <summary>
    /// The mobile screen swiper, support touch to switch screen.
    /// </summary>
    public class MobileHorizontalSwipe : ComponentBase
    {
        ElementReference _swipeRef;

        /// <summary>
        /// The content of tabs: &lt;table class="bp-tabs" .../&gt;.
        /// </summary>
        [Parameter]
        public RenderFragment Tabs { get; set; }

        /// <summary>
        /// The <see cref="RenderFragment"/> to be render at bottom of tabs.
        /// </summary>
        [Parameter]
        public RenderFragment TabsBottom { get; set; }

        /// <summary>
        /// The content of each &lt;div class="bp-swipe-item" .../&gt;.
        /// </summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// The container's css text to be set.
        /// </summary>
        [Parameter]
        public string ContainerCssText { get; set; }

        /// <summary>
        /// The tabs' css text to be set.
        /// </summary>
        [Parameter]
        public string TabsCssText { get; set; }

        /// <summary>
        /// The container component's css text to be set.
        /// </summary>
        [Parameter]
        public string CssText { get; set; }

        /// <summary>
        /// The container's css class to be set.
        /// </summary>
        [Parameter]
        public string ContainerCssClass { get; set; }

        /// <summary>
        /// The tabs' css class to be set.
        /// </summary>
        [Parameter]
        public string TabsCssClass { get; set; }

        /// <summary>
        /// The container component's css class to be set.
        /// </summary>
        [Parameter]
        public string CssClass { get; set; }

        /// <summary>
        /// Whether to show the indicator.
        /// 
        /// Indicator is a func for MobileSwipeTabs to identify the current selected tab.
        /// </summary>
        [Parameter]
        public bool ShowIndicator { get; set; }

        /// <summary>
        /// The time interval of automatic change of tabs.
        /// </summary>
        [Parameter]
        public int AutoPlayInterval { get; set; }

        /// <summary>
        /// The indicator function.
        /// </summary>
        [Parameter]
        public string IndicatorFunction { get; set;}

        /// <summary>
        /// Appends extra classes after the fixed base class. For example, join("bp-swipe", "x")
        /// gives "bp-swipe x". Null or empty extras return the base unchanged.
        /// </summary>
        string join(string host,string items)
        {
            if(string.IsNullOrEmpty(items))
                return host;
            return host+" "+items;
        }
        #region RenderTree
        /// <summary>
        /// With Tabs, the swipe div is nested in a container after the tabs div. Without Tabs, only
        /// the swipe div is emitted. Sequence numbers stay fixed per element so diffing lines up
        /// across renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (this.Tabs!=null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", join("bp-swipe-container", ContainerCssClass));
                if (!string.IsNullOrEmpty(ContainerCssText))
                    builder.AddAttribute(2, "style", ContainerCssText);

                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", join("bp-swipe-tabs", TabsCssClass));
                if (!string.IsNullOrEmpty(TabsCssText))
                    builder.AddAttribute(5, "style", TabsCssText);
                builder.AddContent(6, Tabs);
                builder.CloseElement();
                // TabsBottom sits inside the container, between the tabs and the swipe div.
                if (TabsBottom != null)
                    builder.AddContent(7, this.TabsBottom);
            }

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", join("bp-swipe", CssClass));
            if (!string.IsNullOrEmpty(CssText))
                builder.AddAttribute(12, "style", CssText);
            // The captured reference is only usable after rendering, which is why the script calls
            // wait for OnAfterRender.
            builder.AddElementReferenceCapture(13, (__value) => {_swipeRef = __value;});
            builder.AddContent(14, ChildContent);

            builder.CloseElement();
            // Closes the container opened at the top, so this must use the same Tabs condition.
            if (Tabs != null)
                builder.CloseElement();
        }
        #endregion

        #region Indicator
        /// <summary>
        /// The first render initialises the script-side swipe. Later renders pass the current
        /// parameters so changes to indicator or autoplay take effect.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
                BlazorSession.Current.InvokeFunction("BlazorPlus_TypeInit", "Swipe", _swipeRef, ShowIndicator, IndicatorFunction, AutoPlayInterval);
            else
                BlazorSession.Current.InvokeFunction("BlazorPlus_TypeUpdate", "Swipe", _swipeRef, ShowIndicator, IndicatorFunction, AutoPlayInterval);
        }
        #endregion


    }
}
