/*
 * Base for discovery-configuration exports. A config name plus a file prefix supplied by the
 * subclass give the XML file name, which SourcePath looks up under the core's
 * ldlogon\xddconfigfiles share. Save is the single entry point and always calls OnSaveToDB with
 * false and DBLS_ALL, so subclasses do their storing in that override.
 */
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Database;

namespace ClientConfig
{
    /// <summary>
    /// Represents a base of an Export.
    /// </summary>
    public class EXDD
    {
        #region Private data
        private string _xddconfigname = string.Empty;
        #endregion

        #region Public properties
        public virtual string XDDConfigName
        {
            get { return this._xddconfigname; }
            set { this._xddconfigname = value; }
        }
        public virtual string XDDConfigFilePrefix { get { return string.Empty; } }

        /// <summary>
        /// Prefix "ARPDiscovery_" and name "Lab" give "ARPDiscovery_Lab.xml"; with the base's empty
        /// prefix the result is just "Lab.xml".
        /// </summary>
        public string XDDConfigFilename { get { return string.Format("{0}{1}.xml", this.XDDConfigFilePrefix, this.XDDConfigName); } }

        public string SourcePath
        {
            get
            {
                // Rebuilt on every read from a fresh database handle, so the result follows the
                // current core name and whether the file exists at that moment.
                var coreFileName = string.Format(@"\\{0}\ldlogon\xddconfigfiles\{1}", ((CyviVia.ManagementSuite.Database.Database)DBCache.GetFresh()).CoreName, this.XDDConfigFilename);
                if (System.IO.File.Exists(coreFileName))
                    return coreFileName;
                RollingLog.Log("EXDD: {0} does not exist. Unable to set the source path.", coreFileName);
                return string.Empty;
            }
        }

        public string StatusStringWhenExporting
        {
            get
            {
                // Returns the name only for types that supply a prefix, so the base class and
                // EXDDMaster, which keeps the empty prefix, report nothing.
                if (this.XDDConfigFilePrefix.Length > 0)
                    return this.XDDConfigName;
                return string.Empty;
            }
        }
        #endregion

        #region Constructors
        public EXDD()
        {
        }
        public EXDD(string configname)
        {
            this.XDDConfigName = configname;
        }
        #endregion

        #region Generic members

        public void Save()
        {
            OnSaveToDB(false, DBLoadSaveLevel.DBLS_ALL);
        }


        #endregion

        #region Overridables
        protected virtual void OnSaveToDB(bool failIfCoresDontMatch, DBLoadSaveLevel whatToSave) { }
        #endregion
    }
}
