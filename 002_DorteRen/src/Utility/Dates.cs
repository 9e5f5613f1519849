/*
 * Dates written in the American (en-US) form, independent of the machine's culture.
 */
using System;
using System.Globalization;

namespace DorteRen.Utility
{
    public static class Dates
    {
        private static readonly CultureInfo US = new CultureInfo("en-US");

        /// <summary>MM/dd/yyyy HH:mm:ss</summary>
        public static string GetAmericanStringFromDate(DateTime dt)
        {
            return dt.ToString("MM/dd/yyyy HH:mm:ss", US);
        }

        /// <summary>M/d/yyyy h:mm:ss tt</summary>
        public static string GetAmericanStringFromDate3(DateTime dt)
        {
            return dt.ToString("M/d/yyyy h:mm:ss tt", US);
        }
    }
}
