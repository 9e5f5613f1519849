/*
 * Answers whether the current console user holds a right. The core's administrator (console user 1)
 * holds every right; other users hold the rights listed for them in ConsoleUserRight.
 */
using CyviVia.ManagementSuite.Database;

namespace CyviVia.ManagementSuite.UserManagement.Business
{
    public static class ResolutionFactory
    {
        public static bool CheckRights(LDMSRights right)
        {
            if (DBCache.CurrentUserIdn == 1)
                return true;
            return DBCache.db.ExecuteScalarP("SELECT COUNT(*) FROM ConsoleUserRight WHERE ConsoleUser_Idn = ? AND RightName = ?", 0, DBCache.CurrentUserIdn, right.ToString()) > 0;
        }

        /// <summary>True when the user holds the right, or the other right given with it.</summary>
        public static bool CheckRights(LDMSRights right, LDMSRights otherRight)
        {
            return CheckRights(right) || CheckRights(otherRight);
        }
    }
}
