/*
 * The component-state slots the Windows embedded configuration switches off; the values are those
 * of the matching ComponentType entries.
 */
namespace ClientConfig
{
	public enum DataNodes
	{
		XDD = ComponentType.Xdd,
		DataForms = ComponentType.CustomDataForms,
		EndPointSecurity = ComponentType.EndPointSecurity,
		PowerManagement = ComponentType.PowerManagement,
		Tenant = ComponentType.MultiTenant,
		GSPolicyManagement = ComponentType.PortalManager,
	}
}
