/*
 * A file that travels with an exported item (a form, an image): saving it copies it from where it
 * was found (SourcePath) to where this core keeps it (DestinationPath).
 */
using System.IO;
using System.Xml.Serialization;

namespace CyviVia.ManagementSuite.Data
{
    public class EBinaryFile : Exportable
    {
        public string MyFilename;

        [XmlIgnore]
        public string SourcePath;

        [XmlIgnore]
        public string DestinationPath;

        protected override void OnSaveToDB(bool failIfCoresDontMatch, DBLoadSaveLevel whatToSave)
        {
            if (string.IsNullOrEmpty(SourcePath) || string.IsNullOrEmpty(DestinationPath))
                return;
            if (string.Compare(Path.GetFullPath(SourcePath), Path.GetFullPath(DestinationPath), true) == 0)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(DestinationPath)));
            File.Copy(SourcePath, DestinationPath, true);
        }
    }
}
