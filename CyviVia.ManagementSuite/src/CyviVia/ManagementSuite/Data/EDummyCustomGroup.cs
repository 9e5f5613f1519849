/*
 * A console group without a member table: its members are the items of the member type that match
 * the group's filter (for example, all items of one owner).
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CyviVia.ManagementSuite.Data
{
    public abstract class EDummyCustomGroup
    {
        public int? OwnerID;

        public int OwnerIDAsInt { get { return OwnerID.GetValueOrDefault(); } }

        protected abstract Type MemberType { get; }

        public virtual Exportable MemberSampleInstance { get { return Exportable.New(MemberType); } }

        public abstract string GetDummyMemberFilter(ArrayList parameters);

        public abstract string MemberDBTableName { get; }

        public abstract string MemberDBIDColumnName { get; }

        public abstract GroupMemberType GroupType { get; }

        public abstract string MemberTable { get; }

        /// <summary>The items the group holds.</summary>
        public List<Exportable> GetMembers()
        {
            ArrayList parameters = new ArrayList();
            string filter = GetDummyMemberFilter(parameters);
            return Exportable.LoadFromDBWithSQL(MemberType, MemberSampleInstance.SelectPrefix + "WHERE " + filter, parameters.ToArray());
        }
    }
}
