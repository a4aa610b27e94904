namespace JALRATO.BO.CRM
{
    /// <summary>List of <see cref="VisitType"/>. Nothing in this build reads a VisitType list, so none is cached.</summary>
    public static class VisitTypeInfoList
    {
        /// <summary>Called after a save: drops the cached list (there is none to drop).</summary>
        internal static void InvalidateCache() { }
    }
}
