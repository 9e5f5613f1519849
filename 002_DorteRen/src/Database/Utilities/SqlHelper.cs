/*
 * Maps .NET types to SQL Server column type names as text, built once in the static constructor
 * and looked up through GetDbType or its generic form.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace DorteRen.Database.Utilities
{
    public class SqlHelper
    {
        private static Dictionary<Type, string> typeMap;

        static SqlHelper()
        {
            typeMap = new Dictionary<Type, string>();

            //integral
            typeMap[typeof(string)] = System.Data.SqlDbType.VarChar.ToString() + "(250)";
            // Strings and char arrays both map to a fixed VarChar(250), so longer text needs a
            // different column definition.
            typeMap[typeof(char[])] = System.Data.SqlDbType.VarChar.ToString() + "(250)";
            typeMap[typeof(byte)] = System.Data.SqlDbType.TinyInt.ToString();
            typeMap[typeof(Int16)] = System.Data.SqlDbType.SmallInt.ToString();
            typeMap[typeof(Int32)] = System.Data.SqlDbType.Int.ToString();
            typeMap[typeof(Int64)] = System.Data.SqlDbType.BigInt.ToString();
            typeMap[typeof(byte[])] = System.Data.SqlDbType.Image.ToString();

            //boolean
            typeMap[typeof(bool)] = System.Data.SqlDbType.Bit.ToString();

            //date/time
            typeMap[typeof(DateTime)] = System.Data.SqlDbType.DateTime2.ToString();
            typeMap[typeof(DateTimeOffset)] = System.Data.SqlDbType.DateTimeOffset.ToString();

            //floating types
            typeMap[typeof(decimal)] = System.Data.SqlDbType.Money.ToString();
            // float maps to Real and double to Float, matching their single- and double-precision
            // sizes.
            typeMap[typeof(float)] = System.Data.SqlDbType.Real.ToString();
            typeMap[typeof(double)] = System.Data.SqlDbType.Float.ToString();

            //other
            typeMap[typeof(TimeSpan)] = System.Data.SqlDbType.Time.ToString();
        }

        public static string GetDbType(Type giveType)
        {
            // Lookup needs an exact type match: nullable types such as int? and derived types are
            // not keys, so they reach the ArgumentException.
            if (typeMap.ContainsKey(giveType))
                return typeMap[giveType];

            throw new ArgumentException(giveType.FullName + " is not a supported .NET class");
        }

        public static string GetDbType<T>()
        {
            return GetDbType(typeof(T));
        }
    }
}
