/*
 * A saved set of task targets (table Targets): computers, directory objects and queries, scopes and
 * groups. The targets are kept as XML in the Items column.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CyviVia.ManagementSuite.Database;

namespace CyviVia.ManagementSuite.Data
{
    /// <summary>
    /// Holds a list of typed targets and persists the whole list as one XML text column. Add
    /// appends entries, and the Get methods filter them by the TypeOfTarget string constants.
    /// Reading Items serializes the current list, and setting it replaces the list, so the list and
    /// the column stay in step through that property. TargetedDBQueries wraps Query-type entries so
    /// each can produce the SQL listing its computers.
    /// </summary>
    public class ETargets : Exportable
    {
        /// <summary>
        /// These strings are the values stored in Target.TypeOfTarget and compared exactly, case
        /// included, by the filters below.
        /// </summary>
        public const string Machine = "Machine";
        public const string LdapObject = "LdapObject";
        public const string LdapQuery = "LdapQuery";
        public const string Scope = "Scope";
        public const string Group = "Group";
        public const string Query = "Query";

        public class Target
        {
            [XmlAttribute] public int Id;
            [XmlAttribute] public string Name;
            [XmlAttribute] public string machineIconType;
            [XmlAttribute] public string TypeOfTarget;
        }

        /// <summary>A targeted computer query; GetSQL gives the SQL that lists its computers.</summary>
        public class TargetedDBQuery
        {
            public int Id;
            public string Name;

            public string GetSQL()
            {
                Database.Database db = DBCache.db;
                CyviVia.ManagementSuite.Queries.Query q = new CyviVia.ManagementSuite.Queries.Query(db, Id);
                object sort = q.SortColumns?.ToArray(), alias = q.AliasColumns.ToArray(), display = q.DisplayColumns.ToArray();
                // The sort, alias and display arrays are passed by ref; the sort array is null
                // when the query has no sort columns.
                return q.Idal.GetSQLWithAlias(db.ConnectionString, q.Bnf, ref sort, ref alias, ref display, 0);
            }
        }

        public override string TableName { get { return "Targets"; } }

        [XmlIgnore]
        public List<Target> Targets = new List<Target>();

        /// <summary>
        /// Marked as a column so the row save writes the serialized list. The setter turns a NULL
        /// or empty value into an empty list rather than failing.
        /// </summary>
        [EColumn]
        [XmlIgnore]
        public string Items
        {
            get
            {
                using (StringWriter w = new StringWriter())
                {
                    new XmlSerializer(typeof(List<Target>)).Serialize(w, Targets);
                    return w.ToString();
                }
            }
            set
            {
                Targets = string.IsNullOrEmpty(value) ? new List<Target>()
                    : (List<Target>)new XmlSerializer(typeof(List<Target>)).Deserialize(new StringReader(value));
            }
        }

        /// <summary>
        /// Add neither checks for duplicates nor sets machineIconType.
        /// </summary>
        public void Add(string typeOfTarget, int id, string name)
        {
            Targets.Add(new Target { TypeOfTarget = typeOfTarget, Id = id, Name = name });
        }

        private List<Target> OfType(string type) { return Targets.Where(t => t.TypeOfTarget == type).ToList(); }

        public List<Target> GetMachineTargets() { return OfType(Machine); }
        public List<Target> GetLdapObjects() { return OfType(LdapObject); }
        public List<Target> GetLdapQuery() { return OfType(LdapQuery); }
        public List<Target> GetScopeTargets() { return OfType(Scope); }
        public List<Target> GetGroupTargets() { return OfType(Group); }
        /// <summary>
        /// Unlike TargetedDBQueries, this includes LdapQuery entries as well as Query entries.
        /// </summary>
        public List<Target> GetTargetedQueries() { return Targets.Where(t => t.TypeOfTarget == Query || t.TypeOfTarget == LdapQuery).ToList(); }

        [XmlIgnore]
        public List<TargetedDBQuery> TargetedDBQueries
        {
            // Builds new wrappers on each read, so changes to them do not reach Targets.
            get { return OfType(Query).Select(t => new TargetedDBQuery { Id = t.Id, Name = t.Name }).ToList(); }
        }
    }
}
