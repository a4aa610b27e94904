using System;

namespace JALRATO.Services.UI
{
    /// <summary>
    /// Shows messages. The program hands in how (Show/ShowToast); with nothing handed in, as in an unattended run, the message goes to the log.
    /// </summary>
    public static class AlertService
    {
        public static Action<string> Show { get; set; }
        public static Action<string> ShowToast { get; set; }

        public static void Alert(string pMessage)
        {
            if (Show != null) Show(pMessage);
            else TextLogger.Log(pMessage);
        }

        public static void Toast(string pMessage)
        {
            if (ShowToast != null) ShowToast(pMessage);
            else TextLogger.Log(pMessage);
        }
    }
}
