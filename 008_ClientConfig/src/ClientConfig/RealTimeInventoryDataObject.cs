/*
 * Holds the two real-time inventory monitor options of a client configuration as flags. OnLoad
 * takes them from the RTBase and RTPlus attributes of the start element. When that element is
 * absent, it turns both on for a Windows server product and moves the configuration's OS type to
 * WinServer. SetDefaultValues sets both from osType, while OnOk and BuildMsi write nothing and
 * report success.
 */
using System;
using System.Data;
using System.Xml;
using System.Diagnostics;
using CyviVia.ManagementSuite.Database;
using CyviVia.ManagementSuite;
using CyviVia.ManagementSuite.Diagnostics;
using RollingLog = CyviVia.ManagementSuite.Diagnostics.RollingLog;

namespace ClientConfig
{
	/// <summary>
	/// Client Configuration data object container for the real-time inventory monitor settings
	/// </summary>
	public class RealTimeInventoryDataObject : ClientConfigDataObject
	{
        /// <summary>
        /// Attribute names and values matched on the start element; the static properties below
        /// expose them read-only.
        /// </summary>
        private static string _rtbase = "RTBase";
        private static string _rtplus = "RTPlus";
        private static string _rtenable = "enable";
        private static string _rtdisable = "disable";

        public static string RTBase
        {
            get { return _rtbase; }
        }

        public static string RTPlus
        {
            get { return _rtplus; }
        }

        public static string RTEnable
        {
            get { return _rtenable; }
        }

        public static string RTDisable
        {
            get { return _rtdisable; }
        }

        private bool _rtbase_selected = false;
        private bool _rtplus_selected = false;

        // retrieved from the core db
        private string _core_name = string.Empty;

        /// <summary>
        /// C'tor defaults tag to 'RT_Inventory_Monitor'
        /// </summary>
        public RealTimeInventoryDataObject()
		{
            tagName = "RT_Inventory_Monitor";
            try
            {
                // A failure here is only traced, so construction still succeeds, leaving the core
                // name empty.
                _core_name = GetCoreInfo.csGetCoreserverName();
            }
            catch (Exception e)
            {
                Trace.WriteLine("RealTimeInventoryDataObject() - exception getting core name - " + e.Message);
            }
		}

        #region property accessors

        /// <summary>
        /// Get/Set property for the RT Base option
        /// </summary>
        public bool RTBaseSelected
        {
            get { return _rtbase_selected; }
            set { _rtbase_selected = value; }
        }

        /// <summary>
        /// Get/Set property for the RT Plus option
        /// </summary>
        public bool RTPlusSelected
        {
            get { return _rtplus_selected; }
            set { _rtplus_selected = value; }
        }
        #endregion

        /// <summary>
        /// Interperet the node attributes into the RT base and RT plus monitor settings
        /// </summary>
        /// <param name="settings">xml document to be parsed</param>
        private void SetSettings( XmlDocument settings )
        {
            try
            {
                // Finds the first descendant with the start tag name anywhere in the document. An
                // option is on only when its value is exactly "enable"; any other value turns it
                // off, and a missing attribute leaves it unchanged.
                XmlNode node = settings.SelectSingleNode("descendant::" + StartDataObject.StartTagName);
                if (node != null)
                {
                    XmlAttributeCollection attributes = node.Attributes;
                    XmlNode attribute = attributes.GetNamedItem(_rtbase);
                    if (attribute != null)
                    {
                        _rtbase_selected = (attribute.Value.Equals(RTEnable));
                    }
                    attribute = attributes.GetNamedItem(_rtplus);
                    if (attribute != null)
                    {
                        _rtplus_selected = (attribute.Value.Equals(RTEnable));
                    }
                }
                else
                {
                    try
                    {
                        // The row only has to exist; the product and OS checks below use
                        // Pm.EConfig.
                        DataRow dr = DBCache.db.ExecuteRowP("SELECT ProductType, OsType FROM ClientConfig WHERE Name=?", Pm.EConfig.Name);
                        if (dr != null)
                        {
                            // Example: a server product on Windows gets both options on and its OS
                            // type changed to WinServer, while any other combination keeps the
                            // current flags.
                            if ((int)ProductType.Server == Pm.EConfig.ProductType && OSType.Windows == Pm.EConfig.OSType)
                            {// diff between Workstation and Desktop is mutually exclusive at the selected OS type returned from ESensor
                                _rtbase_selected = _rtplus_selected = true;
                                Pm.EConfig.OSType = OSType.WinServer; // default on non WinServer types
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Database errors are logged, and the flags stay as they were.
                        RollingLog.Log("Error \"{0}\" getting configuration information for ID {1}", e.Message, Pm.EConfig.Name);
                    }
                }
            }
            catch( Exception e )
            {
                Trace.WriteLine("RealTimeInventoryDataObject - SetSettings() - " + e.Message);
            }
        }

        /// <summary>
        /// Both flags become true when osType is WinServer and false otherwise, replacing any
        /// earlier selection.
        /// </summary>
        public override void SetDefaultValues()
        {
            _rtplus_selected = osType != OSType.WinServer ? _rtplus_selected = false : _rtplus_selected = true;
            _rtbase_selected = _rtplus_selected;
        }

        public override bool OnLoad(System.Xml.XmlDocument settings)
        {
            // Always returns true, since SetSettings catches its own errors.
            SetSettings(settings);
            return true;
        }

        public override bool OnOk(System.Xml.XmlDocument settings)
        {
            return true;
        }

        public override bool BuildMsi()
        {
            return true;
        }
	}
}
