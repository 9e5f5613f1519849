/*
 * A report definition as XML: one <Report> element (or several, e.g. a <REPORTS> root holding them) whose
 * child elements (or attributes) carry the settings by name, in any case (REPORTTITLE or ReportTitle), e.g.
 *   <Report Type="DETAIL" ReportTitle="..." DLLName="DorteRenERP" DLLClass="DorteRen.ERP.SLMReport">
 *     <Field>Computer.Display Name</Field> <ColumnHdr>Device</ColumnHdr> <Sort>...</Sort>
 *     <Detail> ...a nested Report used for drill-down... </Detail>
 *   </Report>
 * Read by the report web site and the ERP console; run by the report runner pages and the plug-ins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace SolneNix.Utility
{
    public class XMLReport
    {
        private readonly List<Report> m_Reports = new List<Report>();

        public string Name = "";
        public string Description = "";
        public string Product = "";
        public string SubGroup = "";
        /// <summary>The page the report runs at ([ID] stands for its id), its sample page, its type name and whether it is a summary.</summary>
        public string sURL = "";
        public string SampleURL = "";
        public string Type = "";
        public bool Summary;

        public int Count { get { return m_Reports.Count; } }

        /// <summary>The i-th report; null past the end. Setting past the end adds it.</summary>
        public Report this[int i]
        {
            get { return i < m_Reports.Count ? m_Reports[i] : null; }
            set
            {
                if (i < m_Reports.Count) m_Reports[i] = value;
                else m_Reports.Add(value);
            }
        }

        /// <summary>One report read from its element; a kind of definition with its own report class overrides it.</summary>
        protected virtual Report CreateReport(XmlElement e)
        {
            return new Report(e);
        }

        /// <summary>Reads the reports of a definition file.</summary>
        public void Load(string sPath)
        {
            using (XmlReader r = XmlReader.Create(sPath))
                Load(r);
        }

        /// <summary>Reads the reports of a definition: the root &lt;Report&gt; or every &lt;Report&gt; under the root.</summary>
        public void Load(XmlReader reader)
        {
            var doc = new XmlDocument();
            doc.Load(reader);
            XmlElement root = doc.DocumentElement;
            if (root == null) return;
            Name = Report.Text(root, "Name");
            Description = Report.Text(root, "Description");
            Product = Report.Text(root, "Product");
            SubGroup = Report.Text(root, "SubGroup");
            sURL = Report.Text(root, "URL");
            SampleURL = Report.Text(root, "SampleURL");
            Type = Report.Text(root, "Type");
            string sum = Report.Text(root, "Summary").ToUpperInvariant();
            Summary = sum == "1" || sum == "TRUE";
            if (string.Equals(root.Name, "Report", StringComparison.OrdinalIgnoreCase))
                m_Reports.Add(CreateReport(root));
            else
                foreach (XmlElement e in Report.Children(root, "Report"))
                    m_Reports.Add(CreateReport(e));
        }

        public void Add(Report rep)
        {
            m_Reports.Add(rep);
        }

        public void Remove(int i)
        {
            m_Reports.RemoveAt(i);
        }

        public void Clear()
        {
            m_Reports.Clear();
        }

        /// <summary>The definition as XML: a &lt;REPORTS&gt; root with the definition's values and one &lt;REPORT&gt; per report.</summary>
        public string GetReport()
        {
            var doc = new XmlDocument();
            XmlElement root = doc.CreateElement("REPORTS");
            doc.AppendChild(root);
            root.SetAttribute("NAME", Name ?? "");
            root.SetAttribute("PRODUCT", Product ?? "");
            root.SetAttribute("SUBGROUP", SubGroup ?? "");
            root.SetAttribute("DESCRIPTION", Description ?? "");
            root.SetAttribute("URL", sURL ?? "");
            root.SetAttribute("SAMPLEURL", SampleURL ?? "");
            root.SetAttribute("TYPE", Type ?? "");
            root.SetAttribute("SUMMARY", Summary ? "1" : "0");
            foreach (Report r in m_Reports)
                if (r != null) root.AppendChild(r.ToXml(doc, "REPORT"));
            return doc.OuterXml;
        }
    }
}
