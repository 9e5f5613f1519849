/*
 * One target of a task as the task tree passes it: a computer (objid, display name, icon type) or a
 * directory object (policy user id and name).
 */
namespace CyviVia.ManagementSuite.Data
{
    public class MACHINE_DATA
    {
        public string szDisplayName;
        public int objid;
        public string szType;
        public string apmPolicyUserObjectName;
        public int apmPolicyUserId;
    }
}
