/*
 * Argument guards used at the top of public members: each throws the framework exception that
 * names the offending parameter.
 */
using System;

namespace MELRERO.Core
{
    /// <summary>
    /// Helpers here only throw and return nothing, so a call either passes silently or stops the
    /// caller before any of its work runs.
    /// </summary>
    internal static class Argument
    {
        public static void NotNull(object value, string paramName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }
        }

        public static void NotNullOrEmpty(string value, string paramName)
        {
            // NotNull runs first, so a null string raises ArgumentNullException rather than
            // ArgumentException, and only after that is Length safe to read.
            NotNull(value, paramName);
            if (value.Length == 0)
            {
                throw new ArgumentException(paramName + " must not be empty.", paramName);
            }
        }

        /// <summary>
        /// The byte-array overload keeps the same two steps: null gives ArgumentNullException, a
        /// zero-length array gives ArgumentException.
        /// </summary>
        public static void NotNullOrEmpty(byte[] value, string paramName)
        {
            NotNull(value, paramName);
            if (value.Length == 0)
            {
                throw new ArgumentException(paramName + " must not be empty.", paramName);
            }
        }

        /// <summary>
        /// Zero passes and only values below zero throw; the exception carries the rejected value
        /// as well as the parameter name.
        /// </summary>
        public static void Nonnegative(short value, string paramName)
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(paramName, value, paramName + " must not be negative.");
            }
        }
    }
}
