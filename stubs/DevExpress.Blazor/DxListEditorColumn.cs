// Stand-in for DevExpress Blazor (not served here), written for this project: a combo box column; renders nothing, registers with its combo box.
using Microsoft.AspNetCore.Components;

namespace DevExpress.Blazor
{
    public class DxListEditorColumn : ComponentBase
    {
        [Parameter] public string FieldName { get; set; }
        [Parameter] public string Width { get; set; }
        [CascadingParameter] internal IListEditorColumnOwner Owner { get; set; }

        protected override void OnInitialized() => Owner?.AddColumn(this);

        internal object ValueOf(object item) => item?.GetType().GetProperty(FieldName)?.GetValue(item);
    }

    internal interface IListEditorColumnOwner
    {
        void AddColumn(DxListEditorColumn column);
    }
}
