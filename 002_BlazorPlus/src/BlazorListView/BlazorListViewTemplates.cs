using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BlazorPlus
{
    /// <summary>
    /// Embedded in BlazorListView's custom rendering code
    /// </summary>
    public class BlazorListViewTemplates : ComponentBase
    {
        /// <summary>
        ///  使用此組件的 BlazorListView 組件實例
        /// </summary>
        [CascadingParameter]
        public BlazorListView ListView { get; set; }

        /// <summary>
        /// 自定義 item 分組
        /// </summary>
        [Parameter] public RenderFragment<BlazorListViewItem[]> ItemGroupTemplate { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ListView == null)
            {
                throw new Exception("BlazorListViewTemplates require BlazorListView");
            }
            // 未在BuildRenderTree中渲染, 記錄組件並延後在一起渲染效能較好
            ListView.ListViewComponents.Add(this);
        }
    }
}
