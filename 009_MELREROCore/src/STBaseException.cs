/*
 * Base exception that keeps a wrapped exception apart from InnerException, carries it through
 * serialization and prints it in ToString.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;

namespace MELRERO.Core
{
    [Serializable]
    public class STBaseException : Exception
    {
        private readonly Exception _wrappedException;

        /// <summary>
        /// The wrapped exception is not passed to the base constructor, so InnerException stays
        /// null and only this class exposes it.
        /// </summary>
        protected STBaseException(string message, Exception wrappedException)
            : base(message)
        {
            _wrappedException = wrappedException;
        }


        protected STBaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the entry that GetObjectData writes under the same name, so the two keys must
            // stay identical.
            _wrappedException = (Exception)info.GetValue("_wrappedException", typeof(Exception));
        }

        protected Exception WrappedException => _wrappedException;

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("_wrappedException", _wrappedException);
        }

        public override String ToString()
        {
            var sb = new StringBuilder(base.ToString());
            if (_wrappedException != null)
            {
                // The wrapped exception's own ToString text is appended between start and end
                // markers.
                sb.AppendLine()
                  .AppendFormat(CultureInfo.CurrentCulture, "--- InnerException ---> {0}", _wrappedException)
                  .AppendLine("--- End of inner exception stack trace ---");
            }

            return sb.ToString();
        }
    }
}
