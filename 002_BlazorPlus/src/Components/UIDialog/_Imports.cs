/*
 * Placeholder type in the default implementation namespace; Execute does nothing.
 */
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;


namespace BlazorPlus.DefaultImpl
{
	public class _Imports
	{
		protected void Execute() { }
	}
}
