/*
 * Event data for bubbling: a name, arguments, and IsHandled, which stops propagation.
 */
using System;

namespace BlazorPlus
{
    public class BlazorPlusEventArgs : EventArgs
    {
        public string Name {get;set;}
        public object[] Arguments {get;set;}
        public bool IsHandled { get; set; }
    }
}
