/*
 * A console user or team (table ConsoleUser); team membership in ConsoleUserTeam. Load sets the
 * user whose view GetMineAndPublic filters for.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CyviVia.ManagementSuite.Database;

namespace CyviVia.ManagementSuite.Data
{
    public class DBConsoleUser
    {
        /// <summary>Owner of the objects every user sees.</summary>
        public const int PublicUserIdn = 1;

        public int ConsoleUser_Idn;
        public string UserName;

        /// <summary>The user loaded last.</summary>
        public static DBConsoleUser Current;

        private static DBConsoleUser FromRow(DataRow row)
        {
            return new DBConsoleUser { ConsoleUser_Idn = Convert.ToInt32(row["ConsoleUser_Idn"]), UserName = Convert.ToString(row["UserName"]) };
        }

        public static DBConsoleUser Load(int consoleUserIdn)
        {
            DataRow row = DBCache.db.ExecuteRowP("select * from ConsoleUser where ConsoleUser_Idn = ?", consoleUserIdn);
            Current = row == null ? null : FromRow(row);
            return Current;
        }

        /// <summary>The teams the user belongs to.</summary>
        public static List<DBConsoleUser> LoadTeams(int consoleUserIdn)
        {
            List<DBConsoleUser> teams = new List<DBConsoleUser>();
            DataTable table = DBCache.db.ExecuteDataTableP(
                "select ConsoleUser.* from ConsoleUser, ConsoleUserTeam where ConsoleUserTeam.Team_Idn = ConsoleUser.ConsoleUser_Idn and ConsoleUserTeam.ConsoleUser_Idn = ?",
                consoleUserIdn);
            foreach (DataRow row in table.Rows)
                teams.Add(FromRow(row));
            return teams;
        }

        /// <summary>True when the owner is the user or one of the user's teams.</summary>
        public static bool IsMine(int? ownerId, int userIdn)
        {
            if (!ownerId.HasValue)
                return false;
            if (ownerId.Value == userIdn)
                return true;
            return LoadTeams(userIdn).Exists(t => t.ConsoleUser_Idn == ownerId.Value);
        }

        /// <summary>
        /// The objects owned by the current user or one of the user's teams, and the public ones
        /// (no owner or the public owner). Without a current user only the public ones.
        /// </summary>
        public static List<Exportable> GetMineAndPublic(List<Exportable> all)
        {
            HashSet<int> owners = new HashSet<int> { PublicUserIdn };
            if (Current != null)
            {
                owners.Add(Current.ConsoleUser_Idn);
                foreach (DBConsoleUser team in LoadTeams(Current.ConsoleUser_Idn))
                    owners.Add(team.ConsoleUser_Idn);
            }
            return all.FindAll(e => e.OwnerID == null || owners.Contains(e.OwnerID.Value));
        }
    }
}
