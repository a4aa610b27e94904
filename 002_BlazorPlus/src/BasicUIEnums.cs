using Microsoft.AspNetCore.Components;
using BlazorPlus;

namespace BlazorPlus
{
    /// <summary>
    /// The action type for a dialog option
    /// </summary>
    public enum UIDialogOptionActionType
    {
        Default,
        Danger,
    }
}
