/*
 * Builds one UTF-8 mail message and sends it synchronously over SmtpClient; host and port are read
 * from settings on each call, and both message and client are disposed afterwards.
 */
using System.Collections.Generic;
using System.Net.Mail;
using System.Text;

namespace CALNELIA.Utility
{
    /// <summary>Sends the scheduled jobs' reports through the SMTP server at the settings Mail.Host and Mail.Port.</summary>
    public static class EmailHelper
    {
        public static void SendMail(List<string> toList, List<string> ccList, string body, string subject, string from)
        {
            using (var message = new MailMessage { From = new MailAddress(from), Subject = subject, Body = body, SubjectEncoding = Encoding.UTF8, BodyEncoding = Encoding.UTF8 })
            using (var client = new SmtpClient(ConfigHelper.GetStr("Mail.Host", "127.0.0.1"), ConfigHelper.GetInt("Mail.Port", 8025)))
            {
                // Both lists must be non-null; an empty cc list is fine.
                toList.ForEach(message.To.Add);
                ccList.ForEach(message.CC.Add);
                client.Send(message);
            }
        }
    }
}
