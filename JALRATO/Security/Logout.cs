using System.Threading.Tasks;

namespace JALRATO.Security
{
    public static class Logout
    {
        /// <summary>Signs the user out: no current user and no current entity remain.</summary>
        public static Task SignOutAsync()
        {
            Ctx.UserInfo.CurrentUserCode = null;
            Ctx.EntityInfo.CurrentBECode = null;
            return Task.CompletedTask;
        }
    }
}
