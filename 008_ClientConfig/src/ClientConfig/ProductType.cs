/*
 * The kind of Windows machine a configuration was made for; stored as its number in
 * ClientConfig.ProductType.
 */
namespace ClientConfig
{
	public enum ProductType
	{
		Workstation = 1,
		Server = 2,
	}
}
