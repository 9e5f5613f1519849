/*
 * Sends plain-text email notifications over SMTP and picks the sending library from the port.
 * Normal sends read the sender, server, port, SSL flag and credentials from patch settings, while
 * test sends take them as arguments, and both paths go through TestOrSendEmail. Port 465 uses the
 * legacy System.Web.Mail path with CDO configuration fields, ports 25 and 587 use SmtpClient, and
 * any other port sends nothing and returns false. Failures are logged, then either rethrown or
 * turned into false.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Web.Mail;
using Quamenia.ManagementSuite.PatchAutomation.Common;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Notifications
{
    public class NotificationService : INotificationService
    {
        /// <summary>
        /// This value is passed both to SmtpClient, which reads it as milliseconds, and to the CDO
        /// connection-timeout field.
        /// </summary>
        private const int _timeout = 10000;

        /// <summary>
        /// Every read builds a new settings object, so one SendEmail call builds six of them.
        /// </summary>
        private static CyviVia.ManagementSuite.PatchManagement.EPatchSettings PatchSettings => new CyviVia.ManagementSuite.PatchManagement.EPatchSettings();

        public Task SendEmailAsync(IEnumerable<string> recipients,string subject, string message, bool reThrowExceptions = true)
        {
            // The synchronous send runs on a thread-pool task. Because this method's default
            // rethrows, a failure faults the returned task instead of producing false.
            return Task.Factory.StartNew(() => SendEmail(recipients, subject,  message, reThrowExceptions));
        }

        public bool SendEmail(IEnumerable<string> recipients, string subject, string message, bool reThrowExceptions = false)
        {
            return TestOrSendEmail(recipients, subject,  message, PatchSettings.NotificationSettingsSenderAddress, PatchSettings.SMTPServer, PatchSettings.SMTPPort, PatchSettings.NotificationSettingsUseSSL, PatchSettings.NotificationSettingsUserName, PatchSettings.NotificationSettingsPassword, reThrowExceptions);
        }

        public bool SendTestEmail(IEnumerable<string> recipients, string subject, string message, string senderAddress, string smtpServer, decimal port, bool useSsl, string userName, string password)
        {
            // Test sends never rethrow, so any failure is logged and reported as false.
            return TestOrSendEmail(recipients, subject,  message, senderAddress, smtpServer, port, useSsl, userName, password);
        }

        protected virtual bool TestOrSendEmail(IEnumerable<string> recipients, string subject, string message, string senderAddress, string smtpServer, decimal port, bool useSsl, string userName, string password, bool reThrowExceptions = false)
        {
            try
            {
                // The decimal port is cut down to an int, so 587.9 takes the 587 branch. An
                // unsupported port returns false without writing a log entry.
                switch ((int)port)
                {
                    case 465:
                        SendEmailPort465(recipients, subject, message, senderAddress, smtpServer, port, useSsl, userName, password);
                        return true;
                    case 25:
                    case 587:
                        SendEmailPort25And587(recipients, subject, message, senderAddress, smtpServer, port, useSsl, userName, password);
                        return true;
                    default:
                        return false;
                }
            }
            catch (Exception e)
            {
                PatchAutomationLog.Log.Error("EmailSender.Send error: " + e.Message);
                // Rethrowing with throw; keeps the original stack. Address errors from the send
                // helpers arrive here as EmailSenderException.
                if (reThrowExceptions) throw;
                return false;
            }
        }

        private static void SendEmailPort25And587(IEnumerable<string> recipients, string subject, string message, string senderAddress, string smtpServer, decimal port, bool useSsl, string userName, string password)
        {
            var mailMessage = new System.Net.Mail.MailMessage();
            try
            {
                // MailAddress throws on a malformed, empty or null sender, and that error is
                // wrapped with the parser's message.
                mailMessage.From = new MailAddress(senderAddress);
            }
            catch (Exception e)
            {
                throw new EmailSenderException("Invalid sender address: " + e.Message);
            }
            // The first invalid recipient stops the send before anything is transmitted.
            foreach (var recipient in recipients)
            {
                try
                {
                    mailMessage.To.Add(recipient);
                }
                catch (Exception e)
                {
                    throw new EmailSenderException("Invalid recipient address '" + recipient + "': " + e.Message);
                }
            }
            mailMessage.Subject = subject;
            mailMessage.Body = message;

            var smtpClient = new SmtpClient
            {
                Host = smtpServer,
                Port = (int)port,
                EnableSsl = useSsl,
                DeliveryMethod = SmtpDeliveryMethod.Network,
                UseDefaultCredentials = false,
                Timeout = _timeout
            };

            // Port 25 authenticates with the process's default credentials and ignores the user
            // name and password. Port 587 sends the supplied user name and password.
            if ((int)port == 25)
            {
                smtpClient.UseDefaultCredentials = true;
            }
            else if ((int)port == 587)
            {
                smtpClient.Credentials = new NetworkCredential(userName, password);
            }

            // The client and the message are disposed even when Send throws, and the exception
            // then travels on to TestOrSendEmail.
            try
            {
                smtpClient.Send(mailMessage);
            }
            finally
            {
                smtpClient.Dispose();
                mailMessage.Dispose();
            }
        }

        [Obsolete]
        private static void SendEmailPort465(IEnumerable<string> recipients, string subject, string message, string senderAddress, string smtpServer, decimal port, bool useSsl, string userName, string password)
        {
            var mailMessage = new System.Web.Mail.MailMessage
            {
                From = senderAddress,
                Subject = subject,
                Body = message
            };

            // These CDO fields choose sending through a network port with basic authentication.
            // They also carry the server, port, credentials, SSL flag and timeout.
            mailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusing", CdoSendUsing.Port);
            mailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", CdoProtocolsAuthentication.Basic);
            mailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserver", smtpServer);
            mailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport", port);
            mailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", userName);
            mailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", password);
            mailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl", useSsl);
            mailMessage.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpconnectiontimeout", _timeout);

            SmtpMail.SmtpServer = smtpServer;

            // The same message is reused and only its To changes, so each recipient gets a
            // separate send. If a later send throws, earlier recipients have already been sent
            // their mail.
            foreach (string recipient in recipients)
            {
                try
                {
                    mailMessage.To = recipient;
                }
                catch (Exception e)
                {
                    throw new EmailSenderException("Invalid recipient address '" + recipient + "': " + e.Message);
                }
                SmtpMail.Send(mailMessage);
            }
        }
    }
}
