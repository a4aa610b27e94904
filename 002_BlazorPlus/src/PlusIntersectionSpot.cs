/*
 * Reports when a thin placeholder div scrolls near the viewport. It renders a 2px div through
 * BlazorDomTree and, once the root is ready, subscribes to its client commands and runs a script
 * that checks every 200 ms whether the div's top is above the viewport height plus
 * VerticalRangeSpan pixels. When it is, the script sends OnInRange once and stops, and the handler
 * invokes the OnInRange callback; polling also stops if the div leaves the document.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Microsoft.Extensions.Primitives;
using BlazorPlus;
using BlazorPlus.Runtime;

class PlusIntersectionSpot:ComponentBase
{


    [Parameter]
    public int VerticalRangeSpan { get; set; }

    [Parameter]
    public EventCallback OnInRange { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BlazorDomTree>(0);
        builder.AddAttribute(1,"TagName","div");
        builder.AddAttribute(2,"CssText","height:2px");
        builder.AddAttribute(3,"OnRootReady",EventCallback.Factory.Create<BlazorDomTree>(this,WatchInRange));
        builder.CloseComponent();
    }
    /// <summary>
    /// Never re-rendering keeps the div and its running script in place; VerticalRangeSpan is read
    /// only when the script starts.
    /// </summary>
    protected override bool ShouldRender() => false;


    void WatchInRange(BlazorDomTree tree)
    {
        tree.Root.ClientCommand+=Root_ClientCommand;
        tree.Root.Eval(@"
var offset=arguments[0];
var div=this;
function isInRange(){
	var r=div.getBoundingClientRect();
	if(r.width==0)return false;
	if(r.top<window.innerHeight+offset)
		return true;
	return false;
}
function checkInRange(){
	if(!div.isConnected)
		return;
	if(isInRange())
		Plus_ClientCommand(div,'OnInRange');
	else
		setTimeout(checkInRange,200);
}
setTimeout(checkInRange,10);
",VerticalRangeSpan);
    }
    void Root_ClientCommand(object sender,PlusEventArgs e)
    {
        if(e.Name=="OnInRange")
        {
            OnInRange.InvokeAsync(null);
        }
    }
}
