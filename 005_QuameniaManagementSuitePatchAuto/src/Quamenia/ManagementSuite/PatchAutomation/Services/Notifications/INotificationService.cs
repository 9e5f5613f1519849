/*
 * Declares email sending: an async send, a synchronous send returning a bool, and a test send that
 * takes the sender and SMTP settings explicitly. The two ordinary sends default reThrowExceptions
 * differently: true for the async one, false for the synchronous one.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.Notifications
{
    public interface INotificationService
    {
        Task SendEmailAsync(IEnumerable<string> recipients, string subject, string message, bool reThrowExceptions = true);
        bool SendEmail(IEnumerable<string> recipients, string subject, string message, bool reThrowExceptions = false);
        bool SendTestEmail(IEnumerable<string> recipients, string subject, string message, string senderAddress, string smtpServer, decimal port, bool useSsl, string userName, string password);
    }
}
