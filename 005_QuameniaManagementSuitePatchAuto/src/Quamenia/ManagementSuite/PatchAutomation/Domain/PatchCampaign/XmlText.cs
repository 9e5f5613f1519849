/*
 * Converts configuration objects to XML text with DataContractSerializer and back, with null
 * standing for a missing value in both directions.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Quamenia.ManagementSuite.PatchAutomation.Domain.PatchCampaign
{
    /// <summary>Turns a configuration object into the XML text kept in its table's column, and back.</summary>
    internal static class XmlText
    {
        public static string Write<T>(T value) where T : class
        {
            if (value == null) return null;
            using (var writer = new StringWriter())
            {
                // The XmlWriter is disposed before ToString, so its buffered output has reached
                // the StringWriter. Reading earlier could give cut-off XML.
                using (var xml = XmlWriter.Create(writer))
                    new DataContractSerializer(typeof(T)).WriteObject(xml, value);
                return writer.ToString();
            }
        }

        public static T Read<T>(string text) where T : class
        {
            if (string.IsNullOrEmpty(text)) return null;
            using (var reader = XmlReader.Create(new StringReader(text)))
                return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
        }
    }
}
