/*
 * What the licence-compliance rows are grouped by; the values are the ones SLMDatabase's SQL
 * branches on.
 */
namespace DorteRen.ERP
{
	public enum EditType
	{
		GROUPNAME = 1,
		VENDOR = 2,
		PRODUCT_NAME = 3
	}
}
