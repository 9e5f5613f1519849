/*
 * The directory server an LDAP rule reads from, and the ERP console's LDAP synchronisation
 * settings (saved as the add-on configuration "ERP LDAP Sync Config").
 */
using System;
using System.Security;
using System.Xml;
using SolneNix.Utility;

namespace DorteRen.DTS
{
	public class LDAPServer
	{
		public string Name = "";
		public bool Anonymous = true;
		public string User = "";
		public SecureString Password = new SecureString();
		/// <summary>The server's default naming context, e.g. DC=corp,DC=local.</summary>
		public string DC = "";

		/// <summary>Key the password is kept under in a saved configuration.</summary>
		private const string KEY = "LDAPServer";

		internal void Write(XmlElement parent)
		{
			XmlElement e = parent.OwnerDocument.CreateElement("Server");
			e.SetAttribute("Name", Name);
			e.SetAttribute("Anonymous", Anonymous.ToString());
			e.SetAttribute("User", User);
			e.SetAttribute("Password", EncryptDecrypt.Encrypt(KEY, EncryptDecrypt.ToInsecureString(Password)));
			e.SetAttribute("DC", DC);
			parent.AppendChild(e);
		}

		internal static LDAPServer Read(XmlElement parent)
		{
			LDAPServer s = new LDAPServer();
			XmlElement e = parent == null ? null : parent["Server"];
			if (e == null) return s;
			s.Name = e.GetAttribute("Name");
			s.Anonymous = e.GetAttribute("Anonymous") != bool.FalseString;
			s.User = e.GetAttribute("User");
			string pw = e.GetAttribute("Password");
			s.Password = EncryptDecrypt.ToSecureString(pw.Length == 0 ? "" : EncryptDecrypt.Decrypt(KEY, pw));
			s.DC = e.GetAttribute("DC");
			return s;
		}
	}
}

namespace DorteRen.ERP
{
	using DorteRen.DTS;

	public class ERP_LDAPAddon
	{
		public enum Type { User, Computer }

		public LDAPServer Server = new LDAPServer();
		/// <summary>The container the organizational units are read from, relative to the naming context; "" for all.</summary>
		public string StartContainer = "";
		public Type oType = Type.Computer;
		/// <summary>Whether the devices' LDAP container attribute is imported too.</summary>
		public bool DTSImport;
		/// <summary>Whether that import rule runs on its schedule.</summary>
		public bool ActiveRule;

		public bool LoadConfig(string sXml)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(sXml);
				XmlElement root = doc.DocumentElement;
				Server = LDAPServer.Read(root);
				StartContainer = root.GetAttribute("StartContainer");
				oType = root.GetAttribute("ObjectType") == Type.User.ToString() ? Type.User : Type.Computer;
				DTSImport = root.GetAttribute("DTSImport") == bool.TrueString;
				ActiveRule = root.GetAttribute("ActiveRule") == bool.TrueString;
				return true;
			}
			catch
			{
				return false;
			}
		}

		public string GetConfig()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("ERPLDAPSync");
			doc.AppendChild(root);
			root.SetAttribute("StartContainer", StartContainer);
			root.SetAttribute("ObjectType", oType.ToString());
			root.SetAttribute("DTSImport", DTSImport.ToString());
			root.SetAttribute("ActiveRule", ActiveRule.ToString());
			Server.Write(root);
			return doc.OuterXml;
		}
	}
}
