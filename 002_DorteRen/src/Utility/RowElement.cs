// A row of a query (matrix) report: a <Row> element naming the console query or SQL whose devices the row
// counts in each column, or a header/blank row, a formula over other rows (SUM(R1:R3)) and its font colours.
using System.Xml;

namespace SolneNix.Utility
{
    public enum RowType { DATA = 0, COLUMN_HEADER, BLANK }

    public class RowElement
    {
        public string Name = "";
        public string Header = "";
        public RowType RowType = RowType.DATA;
        public string Query = "";
        public string Sql = "";
        public string CountSql = "";
        public string Formula = "";
        /// <summary>Scope names separated by '~'.</summary>
        public string Scopes = "";
        public string GroupName = "";
        public string Tag = "";
        public string SoftwareVersion = "";
        public string FontColor = "";
        public string NotApplicableFontColor = "";

        public RowElement(XmlElement e)
        {
            Name = Report.Text(e, "Name"); Header = Report.Text(e, "Header");
            System.Enum.TryParse(Report.Text(e, "RowType"), true, out RowType);
            Query = Report.Text(e, "Query"); Sql = Report.Text(e, "Sql"); CountSql = Report.Text(e, "CountSql");
            Formula = Report.Text(e, "Formula"); Scopes = Report.Text(e, "Scopes"); GroupName = Report.Text(e, "GroupName");
            Tag = Report.Text(e, "Tag"); SoftwareVersion = Report.Text(e, "SoftwareVersion");
            FontColor = Report.Text(e, "FontColor"); NotApplicableFontColor = Report.Text(e, "NotApplicableFontColor");
        }
    }
}
