/*
 * A registry value of the agent that an agent configuration sets: its name and description for
 * the console, the registry key, the value, its limits and type, read from the value list XML and
 * checked by Validate.
 */
using System.Xml;

namespace ClientRegSettings
{
	public interface IRegValueClient
	{
		string Name { get; }
		string Description { get; }
		string Key { get; }
		string Value { get; set; }
		int Min { get; }
		int Max { get; }
		string InternalName { get; }
		string Type { get; }
		void Load(XmlNodeList list, XmlNode node);
		void Validate();
	}
}
