using BlazorPlus.Runtime;

namespace BlazorPlus
{
    public enum BlazorExceptionReportMode
    {
        None,
        Message,//   only the message
        ToString,//  the full string
    }

    public interface IBlazorBubbleNode
    {
        void FireBubble(BlazorPlusEventArgs data);
    }
}
