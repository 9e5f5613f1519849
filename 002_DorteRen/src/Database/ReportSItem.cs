using System;
using System.Data;

namespace DorteRen.Database
{
    /// <summary>
    /// A stored report (row of MP_Report): its id, name, menu place (Product, SubGroup), the page that shows
    /// it (URL) and its XML definition (Data), read into the reports it holds.
    /// </summary>
    public class ReportSItem : SolneNix.Utility.XMLReport
    {
        public int ID;
        public string URL = "";
        public string ReportText = "";

        public ReportSItem()
        {
        }

        public ReportSItem(DataRow dr)
        {
            ReportText = Column(dr, "Data");
            if (ReportText.Length > 0)
                using (var reader = System.Xml.XmlReader.Create(new System.IO.StringReader(ReportText)))
                    Load(reader);
            ID = Convert.ToInt32(dr["MP_Report_Idn"]);
            Name = Column(dr, "Name");
            Description = Column(dr, "Description");
            Product = Column(dr, "Product");
            SubGroup = Column(dr, "SubGroup");
            URL = Column(dr, "URL");
            sURL = URL;
            SampleURL = Column(dr, "SampleUrl");
            Type = Column(dr, "Type");
            string sum = Column(dr, "Summary").Trim().ToUpperInvariant();
            Summary = sum == "1" || sum == "TRUE";
        }

        private static string Column(DataRow dr, string sName)
        {
            return dr.Table.Columns.Contains(sName) && !Convert.IsDBNull(dr[sName]) ? Convert.ToString(dr[sName]) : "";
        }
    }
}
