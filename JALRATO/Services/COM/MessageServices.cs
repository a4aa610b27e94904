using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Threading.Tasks;
using JALRATO.Helper.Extension;

namespace JALRATO.Services.COM
{
    public static class MessageServices
    {
        /// <summary>
        /// Sends the notification the dictionary describes (SendTo, Subject, Body; also ClassId, Reference, MsgType) about the object:
        /// by e-mail through the SMTP server of the settings (host or host:port), or, when none is set, into the log.
        /// </summary>
        public static async Task SendNotificationWithContextAsync(object pContext, Dictionary<string, string> pDict)
        {
            string to = pDict.GetValueByKey("SendTo", ""), subject = pDict.GetValueByKey("Subject", ""), body = pDict.GetValueByKey("Body", "");
            string server = Ctx.AppConfig.SmtpServer;
            if (string.IsNullOrEmpty(server))
            {
                TextLogger.Log($"Message {pDict.GetValueByKey("MsgType", "")} {pDict.GetValueByKey("Reference", "")} to {to}: {subject}{Environment.NewLine}{body}");
                return;
            }
            string[] hostPort = server.Split(':');
            using var smtp = new SmtpClient(hostPort[0], hostPort.Length > 1 ? int.Parse(hostPort[1]) : 25);
            string from = "noreply@" + hostPort[0];
            await smtp.SendMailAsync(new MailMessage(from, to, subject, body));
        }
    }
}
