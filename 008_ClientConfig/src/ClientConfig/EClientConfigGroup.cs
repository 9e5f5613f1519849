/*
 * Group type whose members are EClientConfig items in the ClientConfig table, keyed by
 * ClientConfig_Idn. Its SQL filter limits members to one console user, or else to any row that has
 * an owner.
 */
using CyviVia.ManagementSuite.Data;

namespace ClientConfig
{
    public class EClientConfigGroup : EDummyCustomGroup
    {
        protected override System.Type MemberType { get { return typeof(EClientConfig); } }

        private Exportable _memberSampleInstance = null;
        /// <summary>
        /// Built from MemberType on first read and then cached, so every later read returns the
        /// same instance.
        /// </summary>
        public override Exportable MemberSampleInstance
        {
            get
            {
                if (this._memberSampleInstance == null)
                    this._memberSampleInstance = Exportable.New(this.MemberType);
                return this._memberSampleInstance;
            }
        }

        public override string GetDummyMemberFilter(System.Collections.ArrayList parameters)
        {
            string sqlFilter = "";
            // The added parameter fills the ? placeholder, so the parameter order must match the
            // placeholder order; for owner 5, parameters gains 5 and the filter is "
            // e.ConsoleUser_Idn = ?".
            if (OwnerIDAsInt > 0)
            {
                parameters.Add(OwnerIDAsInt);
                sqlFilter += " e.ConsoleUser_Idn = ?";
            }
            else
                sqlFilter += " e.ConsoleUser_Idn is not null";

            return sqlFilter;
        }

        public override string MemberDBTableName { get { return "ClientConfig"; } }

        public override string MemberDBIDColumnName { get { return "ClientConfig_Idn"; } }

        public override GroupMemberType GroupType { get { return GroupMemberType.UDG_CLIENTCONFIG; } }

        public override string MemberTable { get { return null; } }
    }
}
