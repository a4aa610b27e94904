/*
 * Lists render sources; PlusTemplateRender treats later values as higher priority than earlier
 * ones.
 */
namespace BlazorPlus.Runtime
{
    public enum PlusTemplateRenderMode
    {
        Auto,
        None,
        Text,
        Html,
        DataItemString,
        Fields,
        GetTextHandler,
        GetHtmlHandler,
        RenderHandler,
        RenderFragment,
    }
}
