/*
 * Binary-file export whose file-name constructor and save override both have empty bodies, so
 * saving it does no work and never calls the base save.
 */
using CyviVia.ManagementSuite.Data;

namespace ClientConfig
{
    public class EDesktopManagerBranding : EBinaryFile
    {
        public EDesktopManagerBranding()
        {
        }

        public EDesktopManagerBranding(string fileName)
        {

        }

        protected override void OnSaveToDB(bool failIfCoresDontMatch, DBLoadSaveLevel whatToSave)
        {

        }
    }
}
