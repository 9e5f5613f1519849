/*
 * Holds the application healing options and moves them between three forms. OnOk saves them as
 * attributes on an Application_Healing element, and OnLoad reads the same attributes back.
 * BuildMsi writes them as registry values under the agent's AppHealing key in the installer.
 * Timeout and healing delay are kept as text and parsed to integers only in BuildMsi, and booleans
 * are written as lowercase "true"/"false".
 */
using System;
using System.Xml;

namespace ClientConfig
{
	/// <summary>
	/// Data object for the Application Healing Window section of the client configuration UI.
	/// </summary>
	public class AppHealingDataObject : ClientConfigDataObject
	{
		/// <summary>
		/// Constructor that initializes the ClientConfigDataObject tagName member.
		/// </summary>
		public AppHealingDataObject()
		{
			tagName = "Application_Healing";
		}

		#region Member Vars

		/// <summary>
		/// Fields start as false or null until OnLoad or the setters fill them; OnOk and BuildMsi
		/// call Trim on the two strings, so a null there ends in the catch and a false result.
		/// </summary>
		private bool _disable;
		private string _timeout;
		private string _healing;
		private bool _feedback;
		private bool _package;
		private bool _delay;
		private bool _cancel;
		private bool _screen;

		/// <summary>
		/// Sets and returns whether application healing is disabled.
		/// </summary>
		public bool Disable
		{
			get { return (_disable); }
			set { _disable = value; }
		}

		/// <summary>
		/// Sets and returns the timeout (in seconds) on showing the healing window.
		/// </summary>
		public string Timeout
		{
			get { return (_timeout); }
			set { _timeout = value; }
		}

		/// <summary>
		/// Sets and returns the time between healing attempts.
		/// </summary>
		public string Healing
		{
			get { return (_healing); }
			set { _healing = value; }
		}

		/// <summary>
		/// Sets and returns the allow feedback to be sent to support check box value.
		/// </summary>
		public bool Feedback
		{
			get { return (_feedback); }
			set { _feedback = value; }
		}

		/// <summary>
		/// Sets and returns the allow client to request new packages check box value.
		/// </summary>
		public bool Package
		{
			get { return (_package); }
			set { _package = value; }
		}

		/// <summary>
		/// Sets and returns the allow repair delay check box value.
		/// </summary>
		public bool Delay
		{
			get { return (_delay); }
			set { _delay = value; }
		}

		/// <summary>
		/// Sets and returns the allow repair cancel check box value.
		/// </summary>
		public bool Cancel
		{
			get { return (_cancel); }
			set { _cancel = value; }
		}

		/// <summary>
		/// Sets and returns the show on secondary screens check box value.
		/// </summary>
		public bool Screen
		{
			get { return (_screen); }
			set { _screen = value; }
		}

		#endregion

		/// <summary>
		/// Writes application healing configuration to the xml file.
		/// </summary>
		/// <param name="settings">XML document to call AppendChild to save the configuration.</param>
		/// <returns>True if successful.</returns>
		public override bool OnOk(XmlDocument settings)
		{
			bool bResult = false;

			// Under a license restriction nothing is written and success is still reported.
			if (IsLicenseRestricted() == true)
				return (true);
			try
			{
				// The attributes are appended between InitXmlDoc and FinalizeXmlDoc; a false from
				// InitXmlDoc ends the save before anything is appended.
				if (InitXmlDoc(settings) == false)
					return (false);

				AppendAttribute("Disable", (_disable == true) ? "true" : "false");
				AppendAttribute("Timeout", _timeout.Trim());
				AppendAttribute("Healing", _healing.Trim());
				AppendAttribute("Feedback", (_feedback == true) ? "true" : "false");
				AppendAttribute("Package", (_package == true) ? "true" : "false");
				AppendAttribute("Delay", (_delay == true) ? "true" : "false");
				AppendAttribute("Cancel", (_cancel == true) ? "true" : "false");
				AppendAttribute("Screen", (_screen == true) ? "true" : "false");

				FinalizeXmlDoc();

				bResult = true;
			}
			catch (Exception e)
			{
				// Any exception, such as a null Timeout, is reported as false, and FinalizeXmlDoc
				// is then not reached.
				bResult = false;
			}
			return (bResult);
		}

		/// <summary>
		/// Loads the application healing configuration from the configuration file.
		/// </summary>
		/// <param name="settings">The xml document to read from.</param>
		/// <returns>True if loaded successfully</returns>
		public override bool OnLoad(XmlDocument settings)
		{
			bool bResult = false;

			try
			{
				XmlNodeList nl = settings.GetElementsByTagName(tagName);
				// Only attributes that are present are applied, so absent ones keep their current
				// values; with several Application_Healing elements, later ones override earlier
				// ones.
				foreach (XmlNode node in nl)
				{
					XmlAttributeCollection attrList = node.Attributes;
					XmlNode attribute;

					attribute = attrList.GetNamedItem("Disable");
					// The comparison is exact and case-sensitive, so "True" or "1" loads as false.
					if (attribute != null) _disable = (attribute.Value.Equals("true")) ? true : false;
					attribute = attrList.GetNamedItem("Timeout");
					if (attribute != null) _timeout = attribute.Value.ToString();
					attribute = attrList.GetNamedItem("Healing");
					if (attribute != null) _healing = attribute.Value.ToString();
					attribute = attrList.GetNamedItem("Feedback");
					if (attribute != null) _feedback = (attribute.Value.Equals("true")) ? true : false;
					attribute = attrList.GetNamedItem("Package");
					if (attribute != null) _package = (attribute.Value.Equals("true")) ? true : false;
					attribute = attrList.GetNamedItem("Delay");
					if (attribute != null) _delay = (attribute.Value.Equals("true")) ? true : false;
					attribute = attrList.GetNamedItem("Cancel");
					if (attribute != null) _cancel = (attribute.Value.Equals("true")) ? true : false;
					attribute = attrList.GetNamedItem("Screen");
					if (attribute != null) _screen = (attribute.Value.Equals("true")) ? true : false;
				}

				bResult = true;
			}
			catch (Exception e)
			{
				bResult = false;
			}
			return (bResult);
		}

		/// <summary>
		/// Adds the registry keys to the client installation MSI for the client configuration.
		/// </summary>
		/// <returns>True if the registry keys were created in the MSI successfully.</returns>
		public override bool BuildMsi()
		{
			bool bResult = false;

			try
			{
				// Without an installer API nothing is written and false is returned.
				if (Pm.msiApi == null)
				{
					return (false);
				}

				Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\LDWM\\AppHealing\\Agent",
					"DisableHealing", (_disable == true) ? 1 : 0);
				Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\LDWM\\AppHealing\\Agent",
					"DialogTimeout", Convert.ToInt32(_timeout.Trim()));
				Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\LDWM\\AppHealing\\Agent",
					"MinHealDelta", Convert.ToInt32(_healing.Trim()));
				// Feedback sets its bit when on, while package, delay, cancel and screen each set
				// theirs when off. For example, feedback on, package off, delay on, cancel on and
				// screen off give 0x1000 | 0x2000 | 0x2 = 0x3002.
				int nFlags = 0;
				if (_feedback == true) nFlags |= 0x00001000;
				if (_package == false) nFlags |= 0x00002000;
				if (_delay == false) nFlags |= 0x00004000;
				if (_cancel == false) nFlags |= 0x00000001;
				if (_screen == false) nFlags |= 0x00000002;
				Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\LDWM\\AppHealing\\Agent",
					"UIFlags", nFlags);

				bResult = true;
			}
			catch (Exception e)
			{
				bResult = false;
			}
			return (bResult);
		}
	}
}
