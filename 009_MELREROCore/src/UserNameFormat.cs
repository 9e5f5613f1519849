/*
 * EXTENDED_NAME_FORMAT: which form of the user name GetUserNameEx returns (values as in Win32).
 */
namespace MELRERO.Core
{
    public enum UserNameFormat
    {
        /// <summary>Down-level logon name, DOMAIN\user.</summary>
        SamCompatible = 2,
        /// <summary>The user's display (full) name.</summary>
        Display = 3,
        /// <summary>User principal name, user@domain; only for domain accounts.</summary>
        UserPrincipal = 8
    }
}
