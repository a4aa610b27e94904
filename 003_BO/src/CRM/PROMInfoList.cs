namespace JALRATO.BO.CRM
{
    /// <summary>List of <see cref="PROM"/>. Nothing in this build reads a PROM list, so none is cached.</summary>
    public static class PROMInfoList
    {
        /// <summary>Called after a save: drops the cached list (there is none to drop).</summary>
        internal static void InvalidateCache() { }
    }
}
