/*
 * Action kinds a dialog option can take: none, escape or submit.
 */
namespace BlazorPlus
{
	public enum UIDialogOptionActionType
	{
		None,
		Escape,
		Submit,
	}
}
