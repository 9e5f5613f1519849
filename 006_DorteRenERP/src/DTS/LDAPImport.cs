/*
 * Data translation rule that imports directory values into inventory attributes: for every
 * directory object of the chosen class under the start container, the match field pairs it
 * with devices (an LDAP property equal to an inventory attribute), and each item writes an LDAP
 * property, reshaped by a regular expression, into an inventory attribute of those devices.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using DorteRen.Database;
using DorteRen.Utility;
using DorteRen.WinConsole;
using SolneNix.Utility;

namespace DorteRen.DTS
{
	public class LDAPItem
	{
		/// <summary>The inventory attribute, e.g. "Computer.LDAP Container".</summary>
		public string DB = "";
		/// <summary>The LDAP property, e.g. "distinguishedName".</summary>
		public string LDAP = "";
		/// <summary>Pattern the property is matched with; "" keeps the value as it is.</summary>
		public string RegEx = "";
		/// <summary>Replacement built from the match, e.g. "$1".</summary>
		public string ReturnExpression = "";

		public string Translate(string value)
		{
			if (RegEx.Length == 0) return value;
			Match m = Regex.Match(value, RegEx);
			return m.Success ? m.Result(ReturnExpression) : value;
		}
	}

	public class LDAPImport : AddOnBase
	{
		public LDAPServer Server = new LDAPServer();
		public string StartContainer = "";
		public List<LDAPItem> Items = new List<LDAPItem>();
		public LDAPItem MapField = new LDAPItem();
		public bool IsImport = true;
		public bool SubTree = true;
		/// <summary>Directory class of the objects read: "computer" or "user".</summary>
		public string ObjectType = "computer";
		/// <summary>Progress messages are added here when set.</summary>
		public TextBox Text = null;

		private void Message(string s)
		{
			if (Text == null) return;
			if (Text.InvokeRequired)
				Text.BeginInvoke(new Action<string>(Message), s);
			else
				Text.AppendText(s + Environment.NewLine);
		}

		private string Password
		{
			get { return EncryptDecrypt.ToInsecureString(Server.Password); }
		}

		private DirectoryEntry Entry(string path)
		{
			string url = "LDAP://" + Server.Name + (path.Length > 0 ? "/" + path : "");
			return Server.Anonymous
				? new DirectoryEntry(url, "", "", AuthenticationTypes.Anonymous)
				: new DirectoryEntry(url, Server.User, Password);
		}

		public override void ExecuteNow(AddonDatabase db, ImmediateForm form, int[] iComputers)
		{
			string baseDn = StartContainer.Length == 0 ? Server.DC : StartContainer + (Server.DC.Length > 0 ? "," + Server.DC : "");
			DirectorySearcher ds = new DirectorySearcher(Entry(baseDn));
			ds.Filter = "(objectClass=" + ObjectType + ")";
			ds.SearchScope = SubTree ? SearchScope.Subtree : SearchScope.OneLevel;
			ds.PageSize = 100;
			SingleAttribute key = new SingleAttribute(db, MapField.DB);
			int n = 0;
			foreach (SearchResult sr in ds.FindAll())
			{
				if (Cancel) break;
				string keyValue = Property(sr, MapField.LDAP);
				if (keyValue.Length == 0) continue;
				foreach (LDAPItem item in Items)
				{
					string value = item.Translate(Property(sr, item.LDAP));
					SingleAttribute target = new SingleAttribute(db, item.DB);
					if (target.RelIdn == SingleShared.NOT_EXIST)
					{
						Message(item.DB + ": no such inventory attribute.");
						continue;
					}
					string sql = "UPDATE " + target.Table + " SET " + target.Column + " = ? WHERE Computer_Idn IN " +
						"(SELECT Computer_Idn FROM " + key.Table + " WHERE " + key.Column + " = ?)";
					if (db.Execute_Param(sql, new string[] { "Value", "Key" }, new object[] { value, keyValue }))
						n++;
					else
						Message(db.LastError);
				}
			}
			Message(n + " " + ObjectType);
		}

		private static string Property(SearchResult sr, string name)
		{
			ResultPropertyValueCollection v = sr.Properties[name];
			return v == null || v.Count == 0 || v[0] == null ? "" : v[0].ToString();
		}

		/// <summary>The rule as saved in the add-on configuration.</summary>
		public string GetConfig()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("LDAPImport");
			doc.AppendChild(root);
			root.SetAttribute("StartContainer", StartContainer);
			root.SetAttribute("ObjectType", ObjectType);
			root.SetAttribute("IsImport", IsImport.ToString());
			root.SetAttribute("SubTree", SubTree.ToString());
			Server.Write(root);
			Write(root, "MapField", MapField);
			foreach (LDAPItem i in Items)
				Write(root, "Item", i);
			return doc.OuterXml;
		}

		private static void Write(XmlElement parent, string name, LDAPItem i)
		{
			XmlElement e = parent.OwnerDocument.CreateElement(name);
			e.SetAttribute("DB", i.DB);
			e.SetAttribute("LDAP", i.LDAP);
			e.SetAttribute("RegEx", i.RegEx);
			e.SetAttribute("ReturnExpression", i.ReturnExpression);
			parent.AppendChild(e);
		}
	}
}
