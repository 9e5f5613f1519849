/*
 * Exception for email sending failures, derived from ApplicationException, with the standard
 * message, inner-exception and serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace DorteRen.Database.Email
{
    [Serializable]
    public class EmailSenderException : ApplicationException
    {
        public EmailSenderException()
        {
        }

        public EmailSenderException(string message) : base(message)
        {
        }

        public EmailSenderException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Called by the runtime when deserializing; together with the Serializable attribute it
        /// lets the exception cross serialization boundaries.
        /// </summary>
        protected EmailSenderException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }
    }
}
