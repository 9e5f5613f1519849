using System;
using System.Xml;
using ClientConfig;

namespace ClientConfig
{
	/// <summary>
	/// Handles all data persistence for the agent watcher panel, includes saving and loading data.
	/// </summary>
	public class AgentWatcherDataObject : ClientConfigDataObject
	{
		private string _strSelectedSetting = String.Empty;
		private bool _bUseWatcher;
		public bool bUseWatcher
		{
			get {return this._bUseWatcher; }
			set {this._bUseWatcher = value; }
		}

		public string strSelectedSetting
		{
			get {return this._strSelectedSetting; }
			set {this._strSelectedSetting = value; }
		}
        private string _strIniPath;
        private string _strIniName;
        public string strIniPath
        {
            set
            {
                _strIniPath = value;

                int lastSlash = _strIniPath.LastIndexOf("\\");
                if (lastSlash < 0)
                {
                    lastSlash = _strIniPath.LastIndexOf("/");
                }

                if (lastSlash >= 0)
                {
                    _strIniName = _strIniPath.Substring(lastSlash + 1);
                }
                else
                {
                    _strIniName = _strIniPath;
                }
            }

        }

		public AgentWatcherDataObject() 
		{
			tagName = "AgentWatcher";
			bUseWatcher = false;
		}

		/// <summary>
		/// When OK is clicked on the parent panel, this method is called to persist this object's data.
		/// The data will be persisted to the given XmlDocument
		/// </summary>
		/// <param name="settings">The XmlDocument that will be passed to all panels, in which the unique
		/// panel information will be stored.</param>
		/// <returns>True if data was saved successfully, false otherwise.</returns>
		public override bool OnOk(XmlDocument settings) 
		{
			bool returnValue = false;
			if( InitXmlDoc( settings ) == false )
			{
				return false;
			}	
			
			try
			{

                AppendAttribute("useWatcher", _bUseWatcher.ToString());
                AppendAttribute("selectedSetting", _strSelectedSetting);
                AppendAttribute("iniPath", _strIniPath);
                AppendAttribute("iniName", _strIniName);
                FinalizeXmlDoc();

				returnValue = true;
			}
			catch( Exception )
			{
				returnValue = false;
			}

			return returnValue;
		}

		/// <summary>
		/// When the Agent Watcher panel is opened, this method is called to get the data from which
		/// this data object will be initialized.  
		/// </summary>
		/// <param name="settings">The Xml data in which this panel stores its data.</param>
		/// <returns>true if data was loaded ok.</returns>
		public override bool OnLoad(XmlDocument settings) 
		{
			bool returnValue = false;
			try
			{
				//have to find the tag we stored it under
				XmlNodeList selectTagList = settings.GetElementsByTagName(tagName);
				foreach(XmlNode node in selectTagList)
				{
					XmlAttributeCollection attrList = node.Attributes;
                    XmlNode returnNode = attrList.GetNamedItem("useWatcher");
                    if(returnNode != null)
                        _bUseWatcher = Convert.ToBoolean(returnNode.Value);
                    attrList = node.Attributes;
                    returnNode = attrList.GetNamedItem("selectedSetting");
                    if(returnNode != null)
                        _strSelectedSetting = returnNode.Value;
                    attrList = node.Attributes;
                    returnNode = attrList.GetNamedItem("iniPath");
                    if(returnNode != null)
                        strIniPath = returnNode.Value.ToString();
				
				}
				returnValue = true;
			}
			catch( Exception )
			{
				returnValue = false;
			}

			return returnValue;
		}

        public override bool BuildMsi()
        {
            bool returnValue = false;
            try
            {
                if (Pm.msiApi != null)
                {
                    Pm.msiApi.AddRegistryValue("Software\\CyviVia\\ManagementSuite\\AgentWatcher", "NewConfiguration", 1);
                    Pm.msiApi.AddRegistryValue("Software\\CyviVia\\ManagementSuite\\AgentWatcher", "Configuration File", _strIniName);
                }
                returnValue = true;
            }
            catch (Exception)
            {
                returnValue = false;
            }

            return returnValue;
        }
	}
}
