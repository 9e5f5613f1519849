/*
 * Picks the IRegValueClient implementation from the definition node's type attribute, which must
 * equal the full type name of int or string (for example "System.Int32"). It then has that client
 * load its definition and current value.
 */
using System;
using System.Xml;

namespace ClientRegSettings
{
	/// <summary>
	/// Creates instances of RegValueClient classes from xml node set once.
	/// </summary>
	public class RegValueClientFactory
	{
		public static IRegValueClient CreateRegValueClient(XmlNodeList list, XmlNode node)
		{
			IRegValueClient factoryClient = null;
			string typeString = node.Attributes.GetNamedItem("type").InnerText;
			if (typeString == typeof(int).ToString()) {
				factoryClient = new RegValueInteger();
			}
			else if (typeString == typeof(string).ToString()) {
				factoryClient = new RegValueString();
			}
			else {
				// Any other type name is rejected here; a missing type attribute fails earlier on
				// the null lookup.
				throw (new ArgumentException());
			}
			factoryClient.Load(list, node);
			return factoryClient;
		}
	}
}
