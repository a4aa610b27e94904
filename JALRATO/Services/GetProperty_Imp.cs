namespace JALRATO.Services
{
    public static class GetProperty_Imp
    {
        /// <summary>The value of a named setting (a key of the application settings), null when it is not set.</summary>
        public static string GetSettingProperty(string pKey) => Ctx.Configuration?[pKey];
    }
}
