/*
 * A scheduled task (table LD_TASK): what it runs (package), its settings (client policy run
 * settings, UI, type) and the task group it sits in.
 */
using System.IO;
using System.Xml.Serialization;

namespace CyviVia.ManagementSuite.Data
{
    public class ETask : Exportable
    {
        /// <summary>Kinds of targeted query.</summary>
        public enum QueryType
        {
            Query = 1,
            LdapQuery = 2
        }

        public override string TableName { get { return "LD_TASK"; } }
        public override string IDColumn { get { return "LD_TASK_IDN"; } }

        [EColumn] public int TaskType { get; set; }
        [EColumn] public int UI { get; set; }
        [EColumn] public int consoleuserid { get; set; }
        [EColumn] public int ScopeUser_Idn { get; set; }
        [EColumn] public int userGroupId { get; set; }
        [EColumn] public int packageid { get; set; }
        [EColumn] public string Overrides { get; set; }

        [XmlIgnore]
        public ClientPolicy ClientPolicy { get; set; } = new ClientPolicy();

        [XmlIgnore]
        public CyviVia.SWD.Package.Data.EPackage package { get; set; }

        /// <summary>The client policy as stored (XML).</summary>
        [EColumn]
        [XmlIgnore]
        public string ClientPolicyXml
        {
            get
            {
                using (StringWriter w = new StringWriter())
                {
                    new XmlSerializer(typeof(ClientPolicy)).Serialize(w, ClientPolicy ?? new ClientPolicy());
                    return w.ToString();
                }
            }
            set
            {
                ClientPolicy = string.IsNullOrEmpty(value) ? new ClientPolicy()
                    : (ClientPolicy)new XmlSerializer(typeof(ClientPolicy)).Deserialize(new StringReader(value));
            }
        }
    }
}
