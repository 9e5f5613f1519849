using CyviVia.ManagementSuite.Data;

namespace CyviVia.ManagementSuite.SoftwareDistribution.Business
{
    /// <summary>A directory object (policy user) targeted by a task.</summary>
    public class TargetLdapObject : Target
    {
        public TargetLdapObject(object parent, MACHINE_DATA machine)
        {
            Id = machine.apmPolicyUserId;
            Name = machine.apmPolicyUserObjectName;
        }
    }
}
