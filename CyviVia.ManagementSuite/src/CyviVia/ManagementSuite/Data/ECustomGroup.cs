/*
 * A console group (table CustomGroup): a tree per member type and owner, with members in
 * CustomGroup<member type> tables (reports: CustomGroupReport).
 */
using System;
using System.Collections.Generic;
using System.Data;
using CyviVia.ManagementSuite.Database;

namespace CyviVia.ManagementSuite.Data
{
    public class ECustomGroup
    {
        public int ID;
        public int? OwnerID;
        public string Name;
        public bool ReadOnly;
        public GroupMemberType MemberType;
        public int? ParentID;

        public int OwnerIDAsInt { get { return OwnerID.GetValueOrDefault(); } }

        private static ECustomGroup FromRow(DataRow row)
        {
            if (row == null)
                return null;
            return new ECustomGroup
            {
                ID = Convert.ToInt32(row["CustomGroup_Idn"]),
                OwnerID = row["ConsoleUser_Idn"] is DBNull ? (int?)null : Convert.ToInt32(row["ConsoleUser_Idn"]),
                Name = Convert.ToString(row["Name"]),
                ReadOnly = !(row["ReadOnly"] is DBNull) && Convert.ToInt32(row["ReadOnly"]) != 0,
                MemberType = (GroupMemberType)Convert.ToInt32(row["Type"]),
                ParentID = row["ParentCustomGroup_Idn"] is DBNull ? (int?)null : Convert.ToInt32(row["ParentCustomGroup_Idn"])
            };
        }

        /// <summary>The group, or null when there is none with that id.</summary>
        public static ECustomGroup Find(int id)
        {
            return FromRow(DBCache.db.ExecuteRowP("select * from CustomGroup where CustomGroup_Idn = ?", id));
        }

        /// <summary>
        /// The top group of a member type for one owner; made on first use, named after the owner
        /// (the console user's name, "Public" for the public owner 1, "All" for -1).
        /// </summary>
        public static ECustomGroup GetRoot(GroupMemberType type, int ownerId)
        {
            const string find = "select * from CustomGroup where ParentCustomGroup_Idn is null and Type = ? and ConsoleUser_Idn = ?";
            ECustomGroup root = FromRow(DBCache.db.ExecuteRowP(find, (int)type, ownerId));
            if (root != null)
                return root;
            DataRow user = DBCache.db.ExecuteRowP("select UserName from ConsoleUser where ConsoleUser_Idn = ?", ownerId);
            string name = ownerId == -1 ? "All" : ownerId == DBConsoleUser.PublicUserIdn ? "Public" : user != null ? Convert.ToString(user[0]) : ownerId.ToString();
            int id = DBCache.db.ExecuteInsert("CustomGroup", new[] { "Name", "Type", "ConsoleUser_Idn", "ReadOnly" }, new object[] { name, (int)type, ownerId, 0 });
            return Find(id);
        }

        public List<ECustomGroup> FindSubGroups()
        {
            List<ECustomGroup> groups = new List<ECustomGroup>();
            foreach (DataRow row in DBCache.db.ExecuteDataTableP("select * from CustomGroup where ParentCustomGroup_Idn = ?", ID).Rows)
                groups.Add(FromRow(row));
            return groups;
        }

        /// <summary>Makes a group below this one, of the same type and owner.</summary>
        public ECustomGroup AddSubGroup(string name)
        {
            int id = DBCache.db.ExecuteInsert("CustomGroup", new[] { "Name", "Type", "ConsoleUser_Idn", "ReadOnly", "ParentCustomGroup_Idn" },
                new object[] { name, (int)MemberType, OwnerID, ReadOnly ? 1 : 0, ID });
            return Find(id);
        }

        public void Rename(string name)
        {
            DBCache.db.ExecuteNonQueryP("update CustomGroup set Name = ? where CustomGroup_Idn = ?", name, ID);
            Name = name;
        }

        /// <summary>Puts a report into the group (once).</summary>
        public void AddReport(int reportIdn)
        {
            DBCache.db.ExecuteNonQueryP(
                "insert into CustomGroupReport (CustomGroup_Idn, Member_Idn) select ?, ? where not exists (select 1 from CustomGroupReport where CustomGroup_Idn = ? and Member_Idn = ?)",
                ID, reportIdn, ID, reportIdn);
        }

        /// <summary>Deletes the group with its sub-groups and memberships; the reports stay.</summary>
        public void Delete()
        {
            foreach (ECustomGroup sub in FindSubGroups())
                sub.Delete();
            DBCache.db.ExecuteNonQueryP("delete from CustomGroupReport where CustomGroup_Idn = ?", ID);
            DBCache.db.ExecuteNonQueryP("delete from CustomGroup where CustomGroup_Idn = ?", ID);
        }
    }
}
