/*
 * The remote-control security model of an agent configuration (element RCSecurity, attribute
 * SecurityType). The type is written as its text in stringRCAuthType and read back with
 * GetRCAuthType; an unknown text gives Integrated.
 */
using System;
using System.Xml;

namespace ClientConfig
{
	public class RC_AgentSecureDataObject : ClientConfigDataObject
	{
		public enum RemoteControlSecurityType
		{
			Integrated = 0,
			NTSecurity = 1,
			Certificate = 2,
			LocalTemplate = 3,
		}

		/// <summary>The text of each security type, indexed by the type's number.</summary>
		public readonly string[] stringRCAuthType = { "Integrated", "NTSecurity", "Certificate", "LocalTemplate" };

		private RemoteControlSecurityType _securityType = RemoteControlSecurityType.Integrated;

		public RC_AgentSecureDataObject()
		{
			tagName = "RCSecurity";
			Component = ComponentType.RemoteControl;
		}

		public RemoteControlSecurityType SecurityType
		{
			get { return _securityType; }
			set { _securityType = value; }
		}

		public RemoteControlSecurityType GetRCAuthType(string text)
		{
			int i = Array.IndexOf(stringRCAuthType, text);
			return i < 0 ? RemoteControlSecurityType.Integrated : (RemoteControlSecurityType)i;
		}

		public override void SetDefaultValues()
		{
			_securityType = RemoteControlSecurityType.Integrated;
		}

		public override bool OnOk(XmlDocument settings)
		{
			if (!InitXmlDoc(settings))
				return false;
			AppendAttribute("SecurityType", stringRCAuthType[(int)_securityType]);
			FinalizeXmlDoc();
			return true;
		}

		public override bool OnLoad(XmlDocument settings)
		{
			XmlNodeList list = settings.GetElementsByTagName(tagName);
			if (list.Count > 0)
				_securityType = GetRCAuthType(((XmlElement)list[0]).GetAttribute("SecurityType"));
			return true;
		}
	}
}
