/*
 * Holds the agent install options shared by the Unix platforms and moves them to and from the
 * settings document. OnOk appends five boolean attributes to this object's element, and OnLoad
 * copies them back from every element with the same tag. Platform subclasses change only the
 * element name and the defaults, so each platform keeps its own element alongside the others in
 * one document.
 */
using System;
using System.Xml;

namespace ClientConfig
{	
	/// <summary>
	///	Class to hold nix configuration settings data
	/// </summary>
	public class NixConfigurationSettingsDataObject : ClientConfigDataObject
	{
		private bool _installVulscan;
		private bool _installMonitoring;
		private bool _installSoftwareDistribution;
		private bool _installPrerequisites;
		private bool _useNonRepositoryBasedInstallation;
		private string _installSearchPath;
		private bool _enableDebugLogging;
		private bool _installRemoteControl;
		private bool _is64bit;
		
		public bool InstallVulscan
		{
			get{return _installVulscan;}
			set{_installVulscan = value;}
		}
		public bool InstallMonitoring
		{
			get{return _installMonitoring;}
			set{_installMonitoring = value;}
		}
		public bool InstallSoftwareDistribution
		{
			get{return _installSoftwareDistribution;}
			set{_installSoftwareDistribution = value;}
		}
		/// <summary>
		/// Flag to tell if the prerequisites should be installed during agent install.
		/// </summary>
		public bool InstallPrerequisites
		{
			get{return _installPrerequisites;}
			set{_installPrerequisites = value;}
		}
		public bool UseNonRepositoryBasedInstallation
		{
			get{return _useNonRepositoryBasedInstallation;}
			set{_useNonRepositoryBasedInstallation = value;}
		}
		public string InstallSearchPath
		{
			get{return _installSearchPath;}
			set{_installSearchPath = value;}
		}
		public bool EnableDebugLogging
		{
			get{return _enableDebugLogging;}
			set{_enableDebugLogging = value;}
		}
		public bool InstallRemoteControl
		{
			get{return _installRemoteControl;}
			set{_installRemoteControl = value;}
		}
		/// <summary>
		/// Install 64bit agent.
		/// </summary>
		public bool Is64bit
		{
			get {return _is64bit;}
			set {_is64bit = value;}
		}

		/// <summary>
		/// This constructor will set the default values for the data 
		/// object and set the tagName to NixConfiguration.
		/// </summary>
		public NixConfigurationSettingsDataObject()
		{
			// Subclass constructors run after this one and replace the tag name.
			tagName = "NIXClientConfiguration";
			// SetDefaultValues is virtual, so this call runs the most derived override before any
			// subclass constructor body has run. Overrides therefore must not depend on state
			// their own constructors set.
			SetDefaultValues();
		}

		

		/// <summary>
		/// This method will set the default values for all properties in
		/// this class.
		/// </summary>
		public override void SetDefaultValues() 
		{
			// This resets only the install flags and the prerequisites flag; the search path,
			// debug logging and repository options keep their current values.
			InstallVulscan = false;
			InstallRemoteControl = false;
			InstallSoftwareDistribution = false;
			InstallMonitoring = false;
			Is64bit = false;
			InstallPrerequisites = false;
		}

		/// <summary>
		/// This method will add an attribute to the xml for each nix
		/// configuration setting.
		/// </summary>
		/// <param name="settings">An XmlDocument that will contain the 
		///  data (settings) to be added to the xml of the client configuration file we will write out.</param>
		/// <returns>Returns false if the initialization of the xml document had a problem
		/// or if there was an exception thrown, otherwise it returns true.</returns>
		public override bool OnOk(XmlDocument settings)
		{
			bool result = false;

			// If InitXmlDoc reports a problem, nothing is appended and false is returned.
			if(InitXmlDoc(settings) == false)
				return false;
			
			try
			{
				// Booleans are written as True or False by bool.ToString. OnLoad treats any text
				// other than exactly False as true, so the pair round-trips.
				AppendAttribute("InstallVulscan", InstallVulscan.ToString());
				AppendAttribute("InstallMonitoring", InstallMonitoring.ToString());
				AppendAttribute("InstallSoftwareDistribution", InstallSoftwareDistribution.ToString());
				AppendAttribute("InstallRemoteControl", InstallRemoteControl.ToString());
				AppendAttribute("Is64Bit", Is64bit.ToString());

				// This is called only after every attribute has been appended, and inside the try,
				// so a failure here also yields false.
				FinalizeXmlDoc();
				result = true;
			}
			catch(Exception)
			{
				result = false;
			}

			return result;
		}

		/// <summary>
		/// This method will load the settings from the xml document.
		/// </summary>
		/// <param name="settings">Xml document containing the nix cfg 
		/// settings to be loaded.</param>
		/// <returns>Returns false if there was an exception thrown, otherwise it returns true.</returns>
		public override bool OnLoad(XmlDocument settings)
		{
			bool result = false;

			try
			{
				// Every element with this tag is visited. With several, the last one's attributes
				// win; with none, the properties keep their values and the result is still true.
				XmlNodeList listColl = settings.GetElementsByTagName(tagName);
				foreach(XmlNode macPackage in listColl)
				{
					XmlAttributeCollection MacAttributes = macPackage.Attributes;

					// A missing attribute leaves its property as it was, so defaults survive a
					// partial element.
					XmlNode retNode = MacAttributes.GetNamedItem("InstallVulscan");
					if(retNode != null)
						InstallVulscan = !("False" == retNode.Value);
					retNode = MacAttributes.GetNamedItem("InstallMonitoring");
					if(retNode != null)
						InstallMonitoring = !("False" == retNode.Value);
					retNode = MacAttributes.GetNamedItem("InstallSoftwareDistribution");
					if(retNode != null)
						InstallSoftwareDistribution = !("False" == retNode.Value);
					retNode = MacAttributes.GetNamedItem("InstallRemoteControl");
					if(retNode != null)
						InstallRemoteControl = !("False" == retNode.Value);
					retNode = MacAttributes.GetNamedItem("Is64Bit");
					if(retNode != null)
						Is64bit = !("False" == retNode.Value);
				}
				result = true;
			}
			catch(Exception)
			{
				result = false;
			}
			return result;
		}				
	} // class NixConfigurationSettingsDataObject
} // namespace ClientConfig
