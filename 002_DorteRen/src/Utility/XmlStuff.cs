/*
 * XmlDocument to text: with the XML declaration (files) or without it (values stored in the database).
 */
using System.IO;
using System.Text;
using System.Xml;

namespace DorteRen.Utility
{
    public static class XmlStuff
    {
        /// <summary>
        /// StringWriter reports UTF-16 as its encoding, and an XmlWriter that writes to a
        /// TextWriter names that writer's encoding in the XML declaration, so this override is what
        /// makes the text declare utf-8.
        /// </summary>
        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding { get { return Encoding.UTF8; } }
        }

        public static string ConvertXmlDocToString(XmlDocument doc)
        {
            using (Utf8StringWriter sw = new Utf8StringWriter())
            {
                // Doc.Save through the XmlWriter writes the XML declaration first. The Encoding
                // setting does not decide the declared encoding here, because the output is a
                // TextWriter; the Utf8StringWriter does.
                XmlWriterSettings s = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };
                using (XmlWriter w = XmlWriter.Create(sw, s))
                    doc.Save(w);
                return sw.ToString();
            }
        }

        /// <summary>
        /// Writes only the document element, so the declaration and any nodes outside the root are
        /// left out. The document must have a root element.
        /// </summary>
        public static string ConvertXmlDocToString2(XmlDocument doc)
        {
            XmlWriterSettings s = new XmlWriterSettings { OmitXmlDeclaration = true };
            StringBuilder sb = new StringBuilder();
            // The using block disposes the writer, which flushes it into sb before sb is read.
            using (XmlWriter w = XmlWriter.Create(sb, s))
                doc.DocumentElement.WriteTo(w);
            return sb.ToString();
        }
    }
}
