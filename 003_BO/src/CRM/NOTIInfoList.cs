namespace JALRATO.BO.CRM
{
    /// <summary>List of <see cref="NOTI"/>. Nothing in this build reads a NOTI list, so none is cached.</summary>
    public static class NOTIInfoList
    {
        /// <summary>Called after a save: drops the cached list (there is none to drop).</summary>
        internal static void InvalidateCache() { }
    }
}
