namespace JALRATO.BO.CRM
{
    /// <summary>List of <see cref="VBKG"/>. Nothing in this build reads a VBKG list, so none is cached.</summary>
    public static class VBKGInfoList
    {
        /// <summary>Called after a save: drops the cached list (there is none to drop).</summary>
        internal static void InvalidateCache() { }
    }
}
