/*
 * Stands in for secur32.dll GetUserNameEx (Windows only): the name of the user running the process,
 * from the system's account data (/etc/passwd).
 */
using System;
using System.IO;
using MELRERO.Core;
using MELRERO.Core.Win32;

namespace Win32Api
{
    internal static class Secur32
    {
        public static bool GetUserNameEx(UserNameFormat nameFormat, char[] buffer, ref uint size)
        {
            string name;
            switch (nameFormat)
            {
                case UserNameFormat.SamCompatible:
                    name = Environment.UserDomainName + "\\" + Environment.UserName;
                    break;
                case UserNameFormat.Display:
                    // The full name is the first comma-separated part of the account's GECOS field.
                    name = null;
                    foreach (string line in File.ReadAllLines("/etc/passwd"))
                    {
                        string[] fields = line.Split(':');
                        if (fields.Length > 4 && fields[0] == Environment.UserName)
                        {
                            name = fields[4].Split(',')[0];
                        }
                    }
                    if (string.IsNullOrEmpty(name))
                    {
                        return LastError.Fail(LastError.ERROR_NONE_MAPPED);
                    }
                    break;
                case UserNameFormat.UserPrincipal:
                    // Only domain accounts have a principal name; local accounts map to nothing.
                    return LastError.Fail(LastError.ERROR_NONE_MAPPED);
                default:
                    return LastError.Fail(LastError.ERROR_INVALID_PARAMETER);
            }
            return LastError.CopyOut(name, buffer, ref size, LastError.ERROR_MORE_DATA);
        }
    }
}
