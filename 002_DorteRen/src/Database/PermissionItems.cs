/*
 * Holds the fixed permission definition names, the name of the group they belong to and a role
 * group number.
 */
using System;

namespace DorteRen.Database
{
    public class PermissionItems
    {
        #region constructor

        public PermissionItems()
        {
        }
        #endregion

        #region constants

        public static string[] MP_PERMISSIONDEFINITIONNAME = new string[] { "Data Translation Services","Database Doctor", "Executive Report Pack", "Console Extender", "Rapid Deployment", "Asset Control" , "Discovery Services"};
        public const string MP_PERMISSIONGROUPNAME = "Data Analytics";
        public const int MP_ROLEGROUP = 19;

        #endregion
    }
}
