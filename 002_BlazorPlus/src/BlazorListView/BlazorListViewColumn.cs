using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BlazorPlus
{
    /// <summary>
    /// BlazorListView 中的列
    /// </summary>
    public class BlazorListViewColumn : ComponentBase
    {
        /// <summary>
        ///  表格列索引号, 用于 BlazorListViewItem.CellData[CellIndex]获取數據
        /// </summary>
        public int CellIndex { get; internal set; }

        /// <summary>
        ///  使用此組件的 BlazorListView 組件實例
        /// </summary>
        [CascadingParameter]
        public BlazorListView ListView { get; set; }

        /// <summary>
        /// 附加屬性 img,input,javascript event etc.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object> AdditionAttributes { get; set; }

        /// <summary>
        ///  是否顯示此列
        /// </summary>
        [Parameter] public bool Visible { get; set; }

        /// <summary>
        /// 改變列顯示順序, 相同時按加入的順序顯示
        /// </summary>
        [Parameter] public int DisplayOrder { get; set; } = 0;

        /// <summary>
        /// 此列實際是否顯示 如果由自定义代碼改變此列可見性在BlazorListView刷新前將所有BlazorListViewColumn.IsVisible設置為false, 再決定哪些列設置為true
        /// </summary>
        [Parameter] public bool IsVisible { get; set; } = true;

        /// <summary>
        /// 列頭文本
        /// </summary>
        [Parameter] public string HeaderText { get; set; }

        /// <summary>
        /// 列頭UI
        /// </summary>
        [Parameter] public RenderFragment HeaderTemplate { get; set; }

        /// <summary>
        /// 此列的點擊事件
        /// </summary>
        [Parameter] public EventCallback<BlazorListViewEventArgs> OnCellClick { get; set; }

        /// <summary>
        /// 使用自定義代碼得到cell
        /// </summary>
        [Parameter] public RenderFragment<BlazorListViewItem> ItemTemplate { get; set; }
        /// <summary>
        ///  渲染單元格widget
        /// </summary>
        [Parameter] public RenderFragment<BlazorListViewCell> CellTemplate { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (ListView == null)
            {
                throw new Exception("BlazorListViewColumn require BlazorListView");
            }
            // 未在BuildRenderTree中渲染, 記錄組件並延後在一起渲染效能較好
            ListView.ListViewColumns.Add(this);
        }
    }
}
