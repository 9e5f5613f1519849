/*
 * The definition of an upgrade-readiness report (run by mp_vistareport.aspx): a report whose
 * <UpgradeField Attribute=".." Base=".." Unit=".." Cost=".."/> items say how much of an attribute a device
 * needs (Base), in what steps it is added (Unit) and what each step costs (Cost).
 */
using System.Collections;
using System.Xml;
using SolneNix.Utility;

namespace DorteRen.ERP
{
    public class UpgradeFields
    {
        public string Attribute = "";
        /// <summary>The column of the attribute in the report's table, found when the report runs.</summary>
        public int Column = -1;
        public int Base;
        public int Unit = 1;
        public int Cost;
    }

    public class VistaReport : Report
    {
        public ArrayList UpgradeItems = new ArrayList();
        /// <summary>The saved console queries (by name) finding the devices that are ready, need an upgrade, or need replacing.</summary>
        public string GoodQuery = "";
        public string UpgradeQuery = "";
        public string BadQuery = "";
        /// <summary>What replacing a device costs.</summary>
        public int BadCost;

        public VistaReport() { }

        public VistaReport(XmlElement e) : base(e)
        {
            GoodQuery = Text(e, "GoodQuery");
            UpgradeQuery = Text(e, "UpgradeQuery");
            BadQuery = Text(e, "BadQuery");
            int.TryParse(Text(e, "BadCost"), out BadCost);
            foreach (XmlElement u in Children(e, "UpgradeField"))
            {
                var f = new UpgradeFields { Attribute = Text(u, "Attribute") };
                int.TryParse(Text(u, "Base"), out f.Base);
                int.TryParse(Text(u, "Cost"), out f.Cost);
                if (!int.TryParse(Text(u, "Unit"), out f.Unit) || f.Unit == 0) f.Unit = 1;
                UpgradeItems.Add(f);
            }
        }

        protected override void WriteMore(XmlElement e)
        {
            Put(e, "GoodQuery", GoodQuery);
            Put(e, "UpgradeQuery", UpgradeQuery);
            Put(e, "BadQuery", BadQuery);
            Put(e, "BadCost", BadCost.ToString());
            foreach (UpgradeFields f in UpgradeItems)
            {
                XmlElement u = Put(e, "UpgradeField", null);
                u.SetAttribute("Attribute", f.Attribute);
                u.SetAttribute("Base", f.Base.ToString());
                u.SetAttribute("Unit", f.Unit.ToString());
                u.SetAttribute("Cost", f.Cost.ToString());
            }
        }
    }

    public class VistaXMLReport : DorteRen.Database.ReportSItem
    {
        public VistaXMLReport() { }

        public VistaXMLReport(System.Data.DataRow dr) : base(dr) { }

        protected override Report CreateReport(XmlElement e)
        {
            return new VistaReport(e);
        }
    }
}
