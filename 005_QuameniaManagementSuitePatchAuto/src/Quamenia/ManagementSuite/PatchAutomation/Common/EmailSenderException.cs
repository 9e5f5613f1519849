using System;

namespace Quamenia.ManagementSuite.PatchAutomation.Common
{
    /// <summary>A notification mail could not be handed to the mail server.</summary>
    public class EmailSenderException : Exception
    {
        public EmailSenderException(string message) : base(message)
        {
        }
    }
}
