/*
 * Holds the APM logon settings (an enable flag, four run options and a delay) and moves them
 * between the properties and the APMLogonSettings element of a settings XML document. OnOk writes
 * every property as an attribute between InitXmlDoc and FinalizeXmlDoc. OnLoad reads the
 * attributes back from every matching element, so values saved by OnOk load back unchanged.
 * BuildMsi adds nothing to the installer and reports success.
 */
using System;
using System.Xml;
using CyviVia.ManagementSuite.Diagnostics;
using CyviVia.ManagementSuite.KeyValue;

namespace ClientConfig
{
	/// <summary>
	/// Loader for APM - Logon component
	/// </summary>
	public class ApmLogonDataObject : ClientConfigDataObject
	{
		#region Private Members

		private bool _logonEnable;
		private bool _logonRunSilently;
		private bool _logonRunRequired;
		private bool _logonRunFromCache;
		private bool _logonNoActivity;
		private int _logonDelay;

		#endregion

		#region Public Properties

		public bool LogonEnable
		{
			get{return _logonEnable;}
			set{_logonEnable = value;}
		}

		public bool LogonRunSilently
		{
			get{return _logonRunSilently;}
			set{_logonRunSilently = value;}
		}

		public bool LogonRunRequired
		{
			get{return _logonRunRequired;}
			set{_logonRunRequired = value;}
		}

		public bool LogonRunFromCache
		{
			get{return _logonRunFromCache;}
			set{_logonRunFromCache = value;}
		}

		public bool LogonNoActivity
		{
			get{return _logonNoActivity;}
			set{_logonNoActivity = value;}
		}

		public int LogonDelay
		{
			get{return _logonDelay;}
			set{_logonDelay = value;}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Sets the element name used by OnOk and OnLoad and the starting values, which stay in
		/// place when OnLoad finds no matching element.
		/// </summary>
		public ApmLogonDataObject() 
		{
			tagName = "APMLogonSettings";

			_logonEnable = false;
			_logonRunSilently = true;
			_logonRunRequired = true;
			_logonRunFromCache = false;
			_logonNoActivity = false;
			_logonDelay = 5;
		}

		#endregion

		#region Public Methods

		public override bool OnOk(System.Xml.XmlDocument settings)
		{
			bool retVal = false;

			if(!InitXmlDoc(settings))
			{
				return false;
			} 
			try
			{
				// Booleans are lowercased because OnLoad compares with a case-sensitive
				// Equals("true"). True becomes "true" and reads back as true, whereas "True" would
				// read back as false.
				AppendAttribute("Enabled", LogonEnable.ToString().ToLower());
				AppendAttribute("RunSilently", LogonRunSilently.ToString().ToLower());
				AppendAttribute("RunRequired", LogonRunRequired.ToString().ToLower());
				AppendAttribute("RunFromCache", LogonRunFromCache.ToString().ToLower());
				AppendAttribute("NoActivity", LogonNoActivity.ToString().ToLower());
				AppendAttribute("Delay", LogonDelay.ToString());

				FinalizeXmlDoc();
				retVal = true;
			}
			catch (Exception) 
			{
				retVal = false;
			}
			
			return retVal;
		}

		public override bool OnLoad(System.Xml.XmlDocument settings)
		{
			bool retVal = false;

			try
			{
				// Every element with this tag is applied in turn, so the last one's attributes
				// win. With no such element the properties are unchanged and the method still
				// returns true.
				XmlNodeList nodes = settings.GetElementsByTagName(tagName);

				foreach (XmlNode node in nodes)
				{
					XmlAttributeCollection attributes = node.Attributes;

					XmlNode myAttribute = attributes.GetNamedItem("Enabled");
					// A missing attribute falls back to a fixed value, not to the property's
					// current value: true here and for RunSilently, false for the next three.
					LogonEnable = (myAttribute != null) ? myAttribute.Value.Equals("true") : true;

					myAttribute = attributes.GetNamedItem("RunSilently");
					LogonRunSilently = (myAttribute != null) ? myAttribute.Value.Equals("true") : true;

					myAttribute = attributes.GetNamedItem("RunRequired");
					LogonRunRequired = (myAttribute != null) ? myAttribute.Value.Equals("true") : false;

					myAttribute = attributes.GetNamedItem("RunFromCache");
					LogonRunFromCache = (myAttribute != null) ? myAttribute.Value.Equals("true") : false;

					myAttribute = attributes.GetNamedItem("NoActivity");
					LogonNoActivity = (myAttribute != null) ? myAttribute.Value.Equals("true") : false;

					myAttribute = attributes.GetNamedItem("Delay");
					// A missing Delay keeps the current value. A non-numeric one makes
					// Convert.ToInt32 throw, so the method returns false with the boolean
					// properties already updated.
					if (myAttribute != null) LogonDelay = Convert.ToInt32(myAttribute.Value);
				}

				retVal = true;
			}
			catch (Exception) 
			{
				retVal = false;
			}
			
			return retVal;
		}

		public override bool BuildMsi()
		{
			bool retVal = false;

			try
			{
				retVal = true;
			}
			catch (Exception) 
			{
				retVal = false;
			}

			return retVal;
		}

		#endregion
	}
}
