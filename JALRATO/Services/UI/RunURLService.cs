using System;
using System.Threading.Tasks;

namespace JALRATO.Services.UI
{
    /// <summary>A command argument: the URL to open.</summary>
    public class CmdArg
    {
        public CmdArg(string pUrl)
        {
            Url = pUrl;
        }

        public string Url { get; }
    }

    /// <summary>Opens a URL in the client. With no client handed in (an unattended run) the URL is only logged.</summary>
    public static class RunURLService
    {
        public static Func<CmdArg, Task> Run { get; set; }

        public static Task RunAsync(CmdArg pArg)
        {
            if (Run != null)
                return Run(pArg);
            TextLogger.Log("Open " + pArg.Url);
            return Task.CompletedTask;
        }
    }
}
