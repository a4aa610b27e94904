/*
 * Builds an infinite-scroll list: pages fetched through OnFetchItemsAsync accumulate in _list and
 * render through ItemTemplate. OnParametersSetAsync requests the first page, and a
 * PlusIntersectionSpot placed after the items requests each later page through OnInRange. When a
 * fetch returns no items, CompleteIndicator replaces the spot and LoadingIndicator. ShouldRender
 * blocks rendering while a fetch is pending.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BlazorPlus
{
    /// <summary>
    /// A component for mobile to pager list by scrolling down.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class MobileScrollDownPager<T> : ComponentBase
    {
        #region Parameters

        [Parameter]
        public int PageSize { get; set; }

        [Parameter]
        public string CssClass { get; set; }

        /// <summary>
        /// Assigns the value without rendering; it appears on the next render.
        /// </summary>
        public void SetCssClass(string val)
        {
            CssClass = val;
        }

        [Parameter]
        public string CssText { get; set; }

        public void SetCssText(string val)
        {
            CssText = val;
        }

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> AdditionAttributes { get; set; }

        [Parameter]
        public RenderFragment<MobileScrollDownPager<T>> LoadingIndicator { get; set; }

        [Parameter]
        public RenderFragment<MobileScrollDownPager<T>> CompleteIndicator { get; set; }

        [Parameter]
        public RenderFragment<T> ItemTemplate { get; set; }

        [Parameter]
        public Func<PagerEventArgs<T>, Task> OnFetchItemsAsync { get; set; }

        [Parameter]
        public int VerticalRangeSpan { get; set; } = 200;

        public int PageIndex => _pageIndex;

        public IReadOnlyList<T> ExistingItems => _list;

        #endregion

        #region RenderTree

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            if (CssClass != null)
                builder.AddAttribute(1, "class", CssClass);
            if (CssText != null)
                builder.AddAttribute(2, "style", CssText);

            if (AdditionAttributes != null)
                builder.AddMultipleAttributes(3, AdditionAttributes);

            // Required parameters are checked in order and the first missing one is shown as red
            // markup in place of the list.
            if (ItemTemplate == null)
                builder.AddMarkupContent(4, "<div style='color:red'>ItemTemplate not set</div>");
            else if (LoadingIndicator == null)
                builder.AddMarkupContent(4, "<div style='color:red'>LoadingIndicator not set</div>");
            else if (CompleteIndicator == null)
                builder.AddMarkupContent(4, "<div style='color:red'>CompleteIndicator not set</div>");
            else if (OnFetchItemsAsync == null)
                builder.AddMarkupContent(4, "<div style='color:red'>OnFetchItemsAsync not set</div>");
            else
            {
                int i = 0;
                foreach (var item in _list)
                {
                    // Items take sequence numbers 10, 20, 30 and so on.
                    i += 10;
                    builder.AddContent(i, this.ItemTemplate(item));
                }
                if (_isCompleted)
                    builder.AddContent(0, this.CompleteIndicator(this));
                else if (_pageIndex != 0)
                {
                    // The spot appears only once a page has loaded; keying it by _pageIndex
                    // replaces it with a new instance after each page.
                    builder.OpenComponent<PlusIntersectionSpot>(0);
                    builder.SetKey(_pageIndex);
                    builder.AddAttribute(1, "VerticalRangeSpan", VerticalRangeSpan);
                    // The receiver is a plain object, not this component, so the callback runs
                    // RequestMoreAsync without this component's event handling.
                    builder.AddAttribute(2, "OnInRange", EventCallback.Factory.Create(new object(), RequestMoreAsync));
                    builder.CloseComponent();

                    builder.AddContent(3, this.LoadingIndicator(this));
                }
            }

            builder.CloseElement();
        }
        #endregion

        #region Interaction

        List<T> _list = new List<T>();

        bool _isCompleted;

        int _pageIndex;

        bool _requestingItems;

        protected override async Task OnParametersSetAsync()
        {
            // The first page is requested here only once: while the index is 0, paging isn't
            // complete, no fetch is pending and a delegate is set.
            if (_pageIndex == 0 && !_isCompleted && !_requestingItems && OnFetchItemsAsync != null)
            {
                await RequestMoreAsync();
            }
        }

        protected override bool ShouldRender()
        {
            return !_requestingItems;
        }

        async Task RequestMoreAsync()
        {
            var args = new PagerEventArgs<T>(_pageIndex, PageSize, _list);
            _requestingItems = true;
            try
            {
                await OnFetchItemsAsync(args);
            }
            finally
            {
                // Reset in finally so a throwing handler doesn't leave ShouldRender returning
                // false.
                _requestingItems = false;
            }
            // Null or empty Items ends paging; otherwise items are appended and the index
            // advances, e.g. three pages of 10 give _pageIndex 3 and 30 items.
            if (args.Items == null || args.Items.Length == 0)
            {
                _isCompleted = true;
            }
            else
            {
                _list.AddRange(args.Items);
                _pageIndex++;
            }
        }
        #endregion
    }

}
