/*
 * The Start element of a Windows agent configuration: the agent's install folder (TargetDir), the
 * real-time monitoring choices (RTBase, RTPlus) and the start-menu program group. Writing it also
 * puts the install folder into the agent's MSI.
 */
using System;
using System.Xml;

namespace ClientConfig
{
	public class StartDataObject : ClientConfigDataObject
	{
		public static string StartTagName = "Start";

		/// <summary>
		/// The %PROGRAMFILES% variable is not expanded here; it goes unchanged into TargetDir and
		/// into the MSI's INSTALLDIR.
		/// </summary>
		private const string DefaultTargetDir = @"%PROGRAMFILES%\CyviVia\ManagementSuite";
		private string _targetDir = DefaultTargetDir;
		private bool _rtbase = false;
		private bool _rtplus = false;

		public StartDataObject()
		{
			tagName = StartTagName;
		}

		public string TargetDir
		{
			get { return _targetDir; }
			set { _targetDir = value; }
		}

		public bool RTBase
		{
			get { return _rtbase; }
			set { _rtbase = value; }
		}

		public bool RTPlus
		{
			get { return _rtplus; }
			set { _rtplus = value; }
		}

		public override void SetDefaultValues()
		{
			_targetDir = DefaultTargetDir;
			_rtbase = false;
			// RTPlus is on by default only for WinServer, so osType must be set before
			// SetDefaultValues runs.
			_rtplus = osType == OSType.WinServer;
		}

		public override bool OnOk(XmlDocument settings)
		{
			if (!InitXmlDoc(settings))
				return false;
			AppendAttribute("TargetDir", _targetDir);
			// OnLoad reads anything other than "enable" back as false.
			AppendAttribute("RTBase", _rtbase ? "enable" : "disable");
			AppendAttribute("RTPlus", _rtplus ? "enable" : "disable");
			// Without a manager, the program group is always written as "no".
			AppendAttribute("ProgramGroup", Pm != null && Pm.InstallCyviViaProgramGroup ? "yes" : "no");
			FinalizeXmlDoc();
			return true;
		}

		public override bool OnLoad(XmlDocument settings)
		{
			XmlNodeList list = settings.GetElementsByTagName(tagName);
			if (list.Count == 0)
				return true;
			XmlElement e = (XmlElement)list[0];
			if (e.HasAttribute("TargetDir")) _targetDir = e.GetAttribute("TargetDir");
			if (e.HasAttribute("RTBase")) _rtbase = e.GetAttribute("RTBase") == "enable";
			if (e.HasAttribute("RTPlus")) _rtplus = e.GetAttribute("RTPlus") == "enable";
			// Without a manager, ProgramGroup is ignored and the RT flags are not passed on.
			if (Pm != null && e.HasAttribute("ProgramGroup")) Pm.InstallCyviViaProgramGroup = e.GetAttribute("ProgramGroup") == "yes";
			// The manager's RT flags are set even when the attributes are missing, taking the
			// fields' current values.
			if (Pm != null)
			{
				Pm.RTBaseActive = _rtbase;
				Pm.RTPlusActive = _rtplus;
			}
			return true;
		}

		public override bool BuildMsi()
		{
			// This needs Pm and its msiApi to be set; the install folder, unexpanded, becomes the
			// MSI's INSTALLDIR property.
			Pm.msiApi.AddProperty("INSTALLDIR", _targetDir, "");
			return true;
		}
	}
}
