// Stand-in for DevExpress Blazor (not served here), written for this project: the event args and enums 001_App uses.
using System;

namespace DevExpress.Blazor
{
    public class CalendarCustomDisabledDateEventArgs
    {
        public CalendarCustomDisabledDateEventArgs(DateTime date) { Date = date; }
        public DateTime Date { get; }
        public bool IsDisabled { get; set; }
    }

    public enum SizeMode { Small, Medium, Large }
    public enum DropDownWidthMode { ContentOrEditorWidth }
    public enum DataGridFilteringMode { Contains }
}
