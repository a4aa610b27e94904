using System;
using System.Collections;
using System.Threading.Tasks;

namespace JALRATO.Services.UI
{
    /// <summary>Lets the user pick an item of a list. With no dialog handed in (an unattended run) the default is picked.</summary>
    public static class ValueSelector
    {
        public static Func<IList, string, string, Task<string>> Select { get; set; }

        public static Task<string> SelectAsync(IList pList, string pTitle, string pDefault)
            => Select != null ? Select(pList, pTitle, pDefault) : Task.FromResult(pDefault);
    }
}
