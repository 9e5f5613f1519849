/*
 * A software-distribution package (table Package).
 */
using CyviVia.ManagementSuite.Data;

namespace CyviVia.SWD.Package.Data
{
    /// <summary>
    /// Derives from Exportable with TableName set to Package; the five properties tagged [EColumn]
    /// are the only package fields this type carries.
    /// </summary>
    public class EPackage : Exportable
    {
        public override string TableName { get { return "Package"; } }

        [EColumn] public int Type { get; set; }
        [EColumn] public bool EnableVirtualAppShortcuts { get; set; }
        [EColumn] public bool IsCyviviaVirtualApp2 { get; set; }
        [EColumn] public bool EnableLoggedOffUserInstall { get; set; }
        [EColumn] public string PrimaryFile { get; set; }
    }
}
