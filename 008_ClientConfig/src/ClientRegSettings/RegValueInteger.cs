/*
 * Holds one integer registry setting described by an XML definition node. Load reads the name,
 * description, key path and min/max bounds. It then takes the current value from the configuration
 * nodes' attribute named after the key, or from the definition's default. Validate checks that the
 * value lies within the bounds, and Value converts between the stored int and text for callers.
 */
using System;
using System.Xml;

namespace ClientRegSettings
{
	/// <summary>
	/// Client object to validate and load XML reg value data.
	/// </summary>
	public class RegValueInteger : IRegValueClient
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
			get{ return _currentValue.ToString(); }
			// Non-numeric text throws a FormatException; a null string becomes 0 through
			// Convert.ToInt32.
			set{ _currentValue = Convert.ToInt32(value); }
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
			// The attribute looked up in Load is the last segment of the key path: a key
			// "A\\B\\Timeout" gives "Timeout", and a key with no backslash is used whole because
			// LastIndexOf returns -1 and the substring starts at 0.
			get{ return (this._key.Substring(this._key.LastIndexOf('\\')+1)); }
		}

		public string Type
		{
			get{ return (typeof(int).ToString()); }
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
			// min and max are required here; a missing attribute throws on the null lookup, so
			// NOVALUESET remains only on an instance that was never loaded.
			_minimum = Convert.ToInt32(node.Attributes.GetNamedItem("min").InnerText);
			_maximum = Convert.ToInt32(node.Attributes.GetNamedItem("max").InnerText);
			if ((_name.Length == 0) || (_description.Length == 0) || (_key.Length == 0))
			{
				throw new ArgumentException();
			}

			// Every node in the list overwrites the value, so the last node decides it. A last
			// node lacking the attribute resets the value to the default even if an earlier node
			// had one, and an empty list leaves the value at 0.
			foreach (XmlNode item in list)
			{
				XmlAttributeCollection attrList = item.Attributes;
				XmlNode attribute = attrList.GetNamedItem(this.InternalName);
				if(attribute != null) 
					_currentValue = Convert.ToInt32(attribute.Value);
				else
					_currentValue = Convert.ToInt32(node.Attributes.GetNamedItem("default").InnerText);
			}
		}

		/// <summary>
		/// Validate XML data.
		/// </summary>
		public void Validate()
		{
			// Both bounds are inclusive: with min 0 and max 10, the values 0 and 10 pass while 11
			// or -1 throw.
			if ((_minimum > _currentValue) || (_maximum < _currentValue))
			{
				throw new ArgumentException();
			}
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
		protected int _currentValue = 0;

		#endregion
	}
}
