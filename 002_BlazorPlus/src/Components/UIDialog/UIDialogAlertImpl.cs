/*
 * Renders the default alert as a centered white card with the option's title, its message, a rule
 * and a single button that closes the dialog. The button is defaulted to "OK" before rendering and
 * is focused after each render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;


namespace BlazorPlus.DefaultImpl
{
	public class UIDialogAlertImpl : UIDialogAlertBase
	{
		ElementReference btnElement;
		/// <summary>
		/// Sequence numbers are fixed constants so the renderer can match elements between renders
		/// when diffing.
		/// </summary>
		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
		{
			__builder.OpenElement( 0 , "div" );
			__builder.AddAttribute( 1 , "style" , "min-width:260px;margin:12px 24px;padding:24px;background-color:white;border-radius:12px;box-shadow:#999 5px 5px 15px;text-align:center" );
			__builder.AddMarkupContent( 2 , "\r\n\t\t" );
			__builder.OpenElement( 3 , "h3" );
			__builder.AddAttribute( 4 , "class" , "text-info" );
			__builder.AddContent( 5 , Option.RenderTitle() );
			__builder.CloseElement();
			__builder.AddMarkupContent( 6 , "\r\n\t\t" );
			__builder.OpenElement( 7 , "p" );
			__builder.AddMarkupContent( 8 , "\r\n\t\t\t" );
			__builder.AddContent( 9 , Option.RenderMessage() );
			__builder.AddMarkupContent( 10 , "\r\n\t\t" );
			__builder.CloseElement();
			__builder.AddMarkupContent( 11 , "\r\n\t\t<hr>\r\n\t\t" );
			__builder.OpenElement( 12 , "button" );
			__builder.AddAttribute( 13 , "onclick" , EventCallback.Factory.Create<MouseEventArgs>( this , () =>
			{
				CloseDialog();
			} ) );
			// The reference is filled during rendering, so it is valid by the time OnAfterRender
			// uses it.
			__builder.AddElementReferenceCapture( 14 , ( __value ) => btnElement = __value );
			__builder.AddContent( 15 , Option.OKText );
			__builder.CloseElement();
			__builder.AddMarkupContent( 16 , "\r\n\t" );
			__builder.CloseElement();
		}

		/// <summary>
		/// Runs from UpdateParameters before re-rendering, so a null OKText is replaced before the
		/// button content is built and the button never renders empty.
		/// </summary>
		protected override void OnSetOption()
		{
			if ( Option.OKText == null )
				Option.OKText = "OK";
		}

		/// <summary>
		/// firstRender is ignored, so focus is requested again after every render, not only the
		/// first.
		/// </summary>
		protected override void OnAfterRender(bool firstRender)
		{
			BlazorSession.Current.Focus( btnElement );
		}
	}
}
