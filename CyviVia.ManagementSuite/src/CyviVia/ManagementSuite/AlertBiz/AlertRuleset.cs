/*
 * A set of alert rules an agent configuration refers to.
 */
using CyviVia.ManagementSuite.Data;

namespace CyviVia.ManagementSuite.AlertBiz
{
    public class AlertRuleset : Exportable
    {
        public override string TableName { get { return "AlertRuleset"; } }
    }
}
