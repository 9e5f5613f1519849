/*
 * String counterpart of the integer registry setting. Load reads the name, description and key,
 * then takes the current value from the configuration nodes' attribute named after the key's last
 * segment, falling back to the definition's default. No min or max is read, so Min and Max stay at
 * NOVALUESET, and Validate accepts any value.
 */
using System;
using System.Xml;

namespace ClientRegSettings
{
	/// <summary>
	/// Client object to validate and load XML reg value data.
	/// </summary>
	public class RegValueString : IRegValueClient
	{
		#region Protected Constants

		/// <summary>
		/// Used if report config xml node has no min of max attribute.
		/// </summary>
		protected const int NOVALUESET = -1;

		#endregion

		#region IRegValueClient Members

		public string Name
		{
			get{ return _name; }
		}

		public string Description
		{
			get{ return _description; }
		}	
	
		public string Key
		{
			get{ return _key; }
		}

		public string Value
		{
			get{ return _currentValue; }
			set{ _currentValue = value; }
		}

		public int Min
		{
			get{ return _minimum; }
		}

		public int Max
		{
			get{ return _maximum; }
		}

		public string InternalName
		{
			// A key "X\\Y\\Server" makes Load look for an attribute named "Server"; a key without
			// a backslash is used whole.
			get{ return (this._key.Substring(this._key.LastIndexOf('\\')+1)); }
		}

		public string Type
		{
			get{ return (typeof(string).ToString()); }
		}

		/// <summary>
		/// Validate XML data.
		/// </summary>
		/// <param name="list">XmlNodeList containing configName node attributes.</param>
		/// <param name="node">XmlNode containing report_config_xml element.</param>
		public void Load(XmlNodeList list, XmlNode node)
		{
			_name = node.Attributes.GetNamedItem("name").InnerText;
			_description = node.Attributes.GetNamedItem("description").InnerText;
			_key = node.Attributes.GetNamedItem("key").InnerText;
			if ((_name.Length == 0) || (_description.Length == 0) || (_key.Length == 0))
			{
				throw new ArgumentException();
			}

			// As with the integer setting, the last node in the list decides the value, and an
			// empty list leaves it as the empty string.
			foreach (XmlNode item in list)
			{
				XmlAttributeCollection attrList = item.Attributes;
				XmlNode attribute = attrList.GetNamedItem(this.InternalName);
				// An attribute that is present but empty is kept as an empty value; only an absent
				// one falls back to the default.
				if(attribute != null) 
					_currentValue = attribute.Value;
				else
					_currentValue = node.Attributes.GetNamedItem("default").InnerText;
			}
		}

		/// <summary>
		/// Validate XML data.
		/// </summary>
		public void Validate()
		{
		}
		#endregion

		#region Protected Members

		/// <summary>
		/// Ascription.
		/// </summary>
		protected string _name = "";
		/// <summary>
		/// Description.
		/// </summary>
		protected string _description = "";
		/// <summary>
		/// Registry path key.
		/// </summary>
		protected string _key = "";
		/// <summary>
		/// Minimum allowable value.
		/// </summary>
		protected int _minimum = NOVALUESET;
		/// <summary>
		/// Maximum allowable value.
		/// </summary>
		protected int _maximum = NOVALUESET;
		/// <summary>
		/// Current reg value value.
		/// </summary>
		protected string _currentValue = "";

		#endregion
	}
}
