/*
 * Compares strings in natural order, treating runs of digits as numbers, by calling the Win32
 * CompareStringEx with SORT_DIGITSASNUMBERS and, when case is ignored, NORM_IGNORECASE. Compare
 * and Equals handle null and identical references themselves and pass everything else to the
 * native call, which throws Win32Exception when it fails. Hash codes come from the ordinal
 * comparers, not from the native sort.
 */
using System;
using System.ComponentModel;

namespace MELRERO.Core
{
    public sealed class LogicalStringComparer : StringComparer
    {
        /// <summary>
        /// Shared instance returned by Default; it ignores case, because the parameterless
        /// constructor passes true.
        /// </summary>
        private static readonly LogicalStringComparer _caseInsensitive = new LogicalStringComparer();
        private readonly bool _ignoreCase;

        /// <summary>
        ///     Creates and initializes a new LogicalStringSorter class.
        /// </summary>
        public LogicalStringComparer()
            : this(true) {}

        /// <summary>
        ///     Creates and initializes a new LogicalStringSorter class.
        /// </summary>
        public LogicalStringComparer(bool ignoreCase)
        {
            _ignoreCase = ignoreCase;
        }

        /// <summary>
        ///     Represents a string comparison operation that uses the current culture to compare strings
        ///     in a case insensitive manner.
        /// </summary>
        public static LogicalStringComparer Default => _caseInsensitive;

        /// <summary>
        ///     When overridden in a derived class, compares two objects and returns a value indicating
        ///     whether one is less than, equal to, or greater than the other.
        /// </summary>
        /// <param name="x">The first string to compare.</param>
        /// <param name="y">The second string to compare.</param>
        /// <returns>A signed integer value. Return value -1 if x is less than y, 0 if x equals y, or 1 if x is greater than y.</returns>
        public override int Compare(string x, string y)
        {
            // Reference equality also covers both arguments being null, giving 0; a single null
            // sorts before any string.
            if ((object)x == (object)y)
            {
                return 0;
            }
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }
            // Example: "file2" against "file10" gives -1 because 2 is less than 10, whereas an
            // ordinal compare would put "file10" first since '1' precedes '2'.
            return CompareStringEx(x, y);
        }

        /// <summary>
        ///     When overridden in a derived class, determines whether two objects are equal.
        /// </summary>
        /// <param name="x">The first string to compare.</param>
        /// <param name="y">The second string to compare.</param>
        /// <returns>true if the specified objects are equal, otherwise false.</returns>
        public override bool Equals(string x, string y)
        {
            if ((object)x == (object)y)
            {
                return true;
            }
            if ((x == null) || (y == null))
            {
                return false;
            }
            // Strings of different length return false without calling into Windows.
            if (x.Length != y.Length)
            {
                return false;
            }
            return (CompareStringEx(x, y) == 0);
        }

        /// <summary>
        ///     When overridden in a derived class, serves as a hash function for the specified object for
        ///     hashing algorithms and data structures, such as a hash table.
        /// </summary>
        /// <param name="obj">The string for which to get a hash code.</param>
        /// <returns>A hash code for the specified Object.</returns>
        public override int GetHashCode(string obj)
        {
            // Hashes follow the case setting, so strings that differ only in case share a hash
            // when case is ignored.
            if (!_ignoreCase)
            {
                return Ordinal.GetHashCode(obj);
            }
            return OrdinalIgnoreCase.GetHashCode(obj);
        }

        /// <summary>
        ///     Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>true if the specified object is equal to the current object, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            var comparer = obj as LogicalStringComparer;
            // Two comparers are equal when both are LogicalStringComparer with the same case
            // setting; for null or another type the comparison against a null bool? is false.
            return ((_ignoreCase == comparer?._ignoreCase));
        }

        /// <summary>
        ///     Serves as a hash function for a particular type, suitable for use in hashing algorithms
        ///     and data structures like a hash table.
        /// </summary>
        /// <returns>A hash code for the current Object.</returns>
        public override int GetHashCode()
        {
            // The name's hash is used as is for the case-sensitive comparer and complemented for
            // the case-insensitive one, so the two settings hash differently.
            int hashCodeT = "LogicalStringComparer".GetHashCode();
            if (!_ignoreCase)
            {
                return hashCodeT;
            }
            return ~hashCodeT;
        }

        private int CompareStringEx(string x, string y)
        {
            const uint NORM_IGNORECASE = 0x00000001;
            const uint SORT_DIGITSASNUMBERS = 0x00000008;
            const int CSTR_GREATER_THAN = 3;
            const int CSTR_LESS_THAN = 1;

            uint dwMapFlags = (_ignoreCase ? SORT_DIGITSASNUMBERS | NORM_IGNORECASE : SORT_DIGITSASNUMBERS);
            // A null locale name selects the user default locale, and lengths of -1 tell the
            // function the strings are null-terminated.
            int iResult = NativeMethods.CompareStringEx(null, dwMapFlags, x, -1, y, -1, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            // Zero means failure, and the parameterless Win32Exception takes its code from the
            // last Win32 error.
            if (iResult == 0)
            {
                throw new Win32Exception();
            }
            if (iResult == CSTR_LESS_THAN)
            {
                return -1;
            }
            // Any other nonzero result, CSTR_EQUAL, becomes 0.
            return ((iResult == CSTR_GREATER_THAN) ? 1 : 0);
        }
    }
}
