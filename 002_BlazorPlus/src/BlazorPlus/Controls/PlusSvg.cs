/*
 * Defines a control that renders as an svg element through PlusControl.
 */
namespace BlazorPlus
{
    public class PlusSvg : PlusControl
    {
        public PlusSvg()
               : base("svg")
        {
        }
    }
}
