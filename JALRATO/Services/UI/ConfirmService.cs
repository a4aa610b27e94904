using System;
using System.Threading.Tasks;

namespace JALRATO.Services.UI
{
    /// <summary>Asks the user to confirm. With no dialog handed in (an unattended run) the answer is no.</summary>
    public static class ConfirmService
    {
        public static Func<string, Task<bool>> Confirm { get; set; }

        public static Task<bool> ConfirmAsync(string pMessage) => Confirm != null ? Confirm(pMessage) : Task.FromResult(false);
    }
}
