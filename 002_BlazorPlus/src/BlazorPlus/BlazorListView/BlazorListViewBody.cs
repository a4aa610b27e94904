using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components;

namespace BlazorPlus
{
    /// <summary>
    /// Embedded in BlazorListView's custom rendering code
    /// </summary>
    public class BlazorListViewTableBody : ComponentBase
    {
        /// <summary>
        ///  使用此組件的 BlazorListView 組件實例
        /// </summary>
        [CascadingParameter]
        public BlazorListView ListView { get; set; }
        /// <summary>
        /// 附加屬性 class
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public IDictionary<string, object> AdditionAttributes { get; set; }
        /// <summary>
        /// 自定義追加的html代碼
        /// </summary>
        [Parameter] public RenderFragment ChildContent { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ListView == null)
            {
                throw new Exception("BlazorListViewTableBody require BlazorListView");
            }
            // 未在BuildRenderTree中渲染, 記錄組件並延後在一起渲染效能較好
            ListView.ListViewComponents.Add(this);
        }
    }
}
