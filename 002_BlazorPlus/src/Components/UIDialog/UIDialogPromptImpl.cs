/*
 * Renders the default prompt dialog: a title, a message, a text input, OK and Cancel buttons, and
 * an interop child component used to run script against the input. Typing in the browser is
 * reported back as SetValue events, which update Value and re-check whether OK is enabled.
 * Pressing Enter raises EnterKey, which acts like clicking OK. OK closes with the current Value,
 * but only while enabled is true; Cancel closes with null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

using System;
using System.Collections.Generic;

namespace BlazorPlus.DefaultImpl
{
	public class UIDialogPromptImpl : UIDialogPromptBase
	{
		BlazorInteropObject Native;
		public string Value
		{
			get;
			set;
		}
		ElementReference inputElement;
		ElementReference btnElement;
		ElementReference cancelBtn;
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
			__builder.AddMarkupContent( 11 , "\r\n\t\t" );
			__builder.OpenElement( 12 , "input" );
			__builder.AddAttribute( 13 , "type" , "text" );
			__builder.AddAttribute( 14 , "style" , "width:80%" );
			__builder.AddElementReferenceCapture( 15 , ( __value ) => inputElement = __value );
			__builder.CloseElement();
			__builder.AddMarkupContent( 16 , "\r\n\t\t<hr>\r\n\t\t" );
			__builder.OpenElement( 17 , "button" );
			// The disabled attribute is added only while enabled is false, so OK is greyed out
			// whenever the current text is rejected.
			__builder.AddMultipleAttributes( 18 , GetDisabledAttrs() );
			__builder.AddAttribute( 19 , "onclick" , EventCallback.Factory.Create<MouseEventArgs>( this , () =>
			{
				OnCloseOk();
			} ) );
			__builder.AddElementReferenceCapture( 20 , ( __value ) => btnElement = __value );
			__builder.AddContent( 21 , Option.OKText );
			__builder.CloseElement();
			__builder.AddContent( 22 , "\u00A0" );
			__builder.OpenElement( 23 , "button" );
			__builder.AddAttribute( 24 , "onclick" , EventCallback.Factory.Create<MouseEventArgs>( this , () =>
			{
				CloseDialog( null );
			} ) );
			__builder.AddElementReferenceCapture( 25 , ( __value ) => cancelBtn = __value );
			__builder.AddContent( 26 , Option.CancelText );
			__builder.CloseElement();
			__builder.AddMarkupContent( 27 , "\r\n\t" );
			__builder.CloseElement();
			__builder.AddMarkupContent( 28 , "\r\n\r\n" );
			__builder.OpenComponent<BlazorInteropObject>( 29 );
			__builder.AddComponentReferenceCapture( 30 , ( __value ) => this.Native = (BlazorInteropObject)__value );
			__builder.CloseComponent();
		}
		Dictionary<string,object> GetDisabledAttrs()
		{
			var ret = new Dictionary<string , object>();
			if ( !enabled )
			{
				ret["disabled"] = true;
			}
			return ret;
		}
		/// <summary>
		/// Fills in missing captions, then loads DefaultValue as the starting text, so enabled is
		/// computed before the first render.
		/// </summary>
		protected override void OnSetOption()
		{
			if ( Option.OKText == null )
				Option.OKText = "OK";
			if ( Option.CancelText == null )
				Option.CancelText = "Cancel";
			UpdateValue( Option.DefaultValue );
		}
		/// <summary>
		/// With no validator, "  " gives enabled false and "abc" gives true. A null value becomes
		/// an empty string and so disables OK.
		/// </summary>
		void UpdateValue(object value)
		{
			Value = Convert.ToString( value );
			if ( Option.ValueValidator != null )
				enabled = Option.ValueValidator( Value );
			else
				enabled = !string.IsNullOrWhiteSpace( Value );
			base.StateHasChanged();
		}

		/// <summary>
		/// Focus moves to the input after every render. The script and the event hookup run only on
		/// the first render, once Native and inputElement have been captured.
		/// </summary>
		protected override void OnAfterRender(bool firstRender)
		{
			BlazorSession.Current.Focus( inputElement );
			if ( firstRender )
			{
				Native.ClientEvent += this.Native_ClientEvent;
				// The script seeds the input with Value, then reports SetValue only when the text
				// differs from the last value it reported, on key up and on change. On Enter,
				// checkchanging runs before EnterKey is sent, so any pending change is reported
				// first.
				Native.Eval( @"
var bs=this;
var inp=arguments[0];
inp.value=arguments[1];
var oldval=inp.value;
function checkchanging(){
if(inp.value==oldval)return;
oldval=inp.value;
bs.ClientEvent('SetValue',[inp.value]);
}
inp.onkeyup=checkchanging;
inp.onchange=checkchanging;
inp.onkeydown=function(e)
{
if(e.keyCode!=13)return;
checkchanging();
bs.ClientEvent('EnterKey',[]);
}
" , inputElement , Value );
			}
		}

		/// <summary>
		/// e.Arguments[0] is the input text sent by the script. It goes through UpdateValue so that
		/// Value, the validator result and the button state follow the browser.
		/// </summary>
		private void Native_ClientEvent(object sender , BlazorPlusEventArgs e)
		{
			if ( e.Name == "SetValue" )
			{
				UpdateValue( e.Arguments[0] );
			}
			if ( e.Name == "EnterKey" )
			{
				OnCloseOk();
			}
		}
		/// <summary>
		/// Shared by the OK click and the Enter key. It does nothing while enabled is false, so a
		/// rejected value cannot close the dialog.
		/// </summary>
		void OnCloseOk()
		{
			if ( enabled )
			{
				CloseDialog( Value );
			}
		}
		/// <summary>
		/// Set only by UpdateValue; it stays false until OnSetOption has run.
		/// </summary>
		bool enabled;
	}
}
