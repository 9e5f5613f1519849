/*
 * A product offered by the software store: its title, product name and Product_Idn, and, when it
 * sits in a custom product group, the CustomGroup_Idn and CustomGroupProduct_Idn (else -1).
 */
namespace DorteRen.SoftwareStore
{
    /// <summary>MP_SCRIPTNAME.PackageType.</summary>
    public enum PACKAGE_TYPE { SW_INSTALL = 0, DISTRIBUTION = 1 }

    public class SSProduct
    {
        public SSProduct(string sTitle, string sName, int iID)
        {
            Title = sTitle;
            Name = sName;
            ID = iID;
        }

        public SSProduct(string sTitle, string sName, int iID, int iCustomGroupId) : this(sTitle, sName, iID)
        {
            CustomGroupId = iCustomGroupId;
        }

        public string Title { get; set; }
        public string Name { get; set; }
        public int ID { get; set; }
        public int CustomGroupId { get; set; } = -1;
        public int CustomGroupProductId { get; set; } = -1;
    }
}
