using System.Threading.Tasks;
using JALRATO;

namespace AppointmentBooking.VM
{
    /// <summary>
    /// Signs the booking site in with the user and entity named in the settings (appsettings.json "JALRATO").
    /// </summary>
    public static class Login
    {
        public static Task LoginAsync()
        {
            Ctx.UserInfo.CurrentUserCode = Ctx.AppConfig.User;
            return Task.CompletedTask;
        }

        public static Task SwitchEntityAsync()
        {
            Ctx.EntityInfo.CurrentBECode = Ctx.AppConfig.Entity;
            return Task.CompletedTask;
        }
    }
}
