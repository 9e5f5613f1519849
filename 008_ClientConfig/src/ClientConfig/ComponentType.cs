/*
 * The agent components a configuration can switch on; each indexes the panel manager's
 * component-state array (24 entries).
 */
namespace ClientConfig
{
	public enum ComponentType
	{
		None = 0,
		TrustAgent,
		Xdd,
		SoftwareDistribution,
		CustomDataForms,
		RemoteControl,
		ProfileMigration,
		BDAntiVirusMac,
		BDAntivirus,
		EndPointSecurity,
		RTBase,
		RTPlus,
		Radius,
		PowerManagement,
		MultiTenant,
		HardwarePasswordManager,
		EMP,
		PortalManager,
	}
}
