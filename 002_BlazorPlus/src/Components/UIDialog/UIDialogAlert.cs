/*
 * Base class for alert dialog components: the dialog host sets Option and closeHandler, calls
 * UpdateParameters to apply subclass defaults and re-render, and CloseDialog hands closing back to
 * the host.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

using System;

namespace BlazorPlus
{
	public class UIDialogAlertBase : ComponentBase
	{
		UIDialogOption option;
		public UIDialogOption Option
		{
			get
			{
				return option;
			}
			set
			{
				option = value;
			}
		}
		internal void UpdateParameters()
		{
			this.OnSetOption();
			base.StateHasChanged();
		}
		protected virtual void OnSetOption()
		{
		}
		/// <summary>
		/// Must be assigned before CloseDialog runs, since it is invoked without a null check.
		/// </summary>
		internal Action closeHandler;
		public void CloseDialog()
		{
			closeHandler();
		}
	}
}
