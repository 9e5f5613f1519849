/*
 * A power-management policy an agent configuration refers to.
 */
using CyviVia.ManagementSuite.Data;

namespace CyviVia.PWM.Data
{
    public class PolicyDef : Exportable
    {
        public override string TableName { get { return "PolicyDef"; } }
    }
}
