/*
 * Holds the details of one event in settable properties: its name, arguments, source control, old
 * and new values, browser event data and any error.
 */
using System;

namespace BlazorPlus
{
    public class PlusEventArgs : EventArgs
    {
        public String Name { get; set; }
        public object[] Arguments { get; set; }
        public PlusControl Control { get; set; }
        public Boolean BubbleToParent { get; set; }
        public object ReturnValue { get; set; }

        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public PlusJSEvent JSEvent { get; set; }

        public Exception Error { get; set; }

        public PlusEventArgs()
        {

        }
    }
}
