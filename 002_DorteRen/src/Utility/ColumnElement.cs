// A column header of a report definition; in a query (matrix) report also a <Column> element: the console
// query or SQL counted in the column, how the count is shown (percent of a denominator column, decimals,
// threshold colours) and a drill-down link.
using System.Xml;

namespace SolneNix.Utility
{
    /// <summary>What a query-report cell shows: a count, a percent or fraction of a denominator column, the row's path or title.</summary>
    public enum ReturnType { COUNT = 0, PERCENT, FRACTION, PATH, TITLE }

    public class ColumnElement
    {
        public string Name = "";
        /// <summary>The CSS class of the column's header.</summary>
        public string Css = "";
        public string Query = "";
        public string Sql = "";
        public string ConnectionString = "";
        public string Formula = "";
        public string IgnoreFormula = "";
        public string HeaderClassName = "";
        public string ClassName = "";
        public string Visible = "";
        public ReturnType ReturnType = ReturnType.COUNT;
        /// <summary>1-based column holding the denominator of a percent/fraction; -1 for none.</summary>
        public int DenominatorColumn = -1;
        public int DecimalPlaces;
        public string ShowPercentSign = "";
        public string UseRowFontColor = "";
        public string UseNotApplicable = "";
        public string BlackOutZero = "";
        public decimal HighThreshold;
        public decimal SafeThreshold;
        public decimal WarningThreshold;
        public decimal CriticalThreshold;
        public string HighColor = "";
        public string SafeColor = "";
        public string WarningColor = "";
        public string CriticalColor = "";
        public string LinkTitle = "";
        public string LinkQuery = "";
        public string LinkSql = "";
        public string LinkHeaders = "";
        public string CR = "";

        public ColumnElement() { }

        public ColumnElement(string sName)
        {
            Name = sName;
        }

        /// <summary>A query report's &lt;Column&gt;: each setting an attribute or child element of that name.</summary>
        public ColumnElement(XmlElement e)
        {
            Name = Report.Text(e, "Name"); Css = Report.Text(e, "Css"); Query = Report.Text(e, "Query"); Sql = Report.Text(e, "Sql");
            ConnectionString = Report.Text(e, "ConnectionString"); Formula = Report.Text(e, "Formula");
            IgnoreFormula = Report.Text(e, "IgnoreFormula"); HeaderClassName = Report.Text(e, "HeaderClassName");
            ClassName = Report.Text(e, "ClassName"); Visible = Report.Text(e, "Visible");
            System.Enum.TryParse(Report.Text(e, "ReturnType"), true, out ReturnType);
            if (!int.TryParse(Report.Text(e, "DenominatorColumn"), out DenominatorColumn)) DenominatorColumn = -1;
            int.TryParse(Report.Text(e, "DecimalPlaces"), out DecimalPlaces);
            ShowPercentSign = Report.Text(e, "ShowPercentSign"); UseRowFontColor = Report.Text(e, "UseRowFontColor");
            UseNotApplicable = Report.Text(e, "UseNotApplicable"); BlackOutZero = Report.Text(e, "BlackOutZero");
            decimal.TryParse(Report.Text(e, "HighThreshold"), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out HighThreshold);
            decimal.TryParse(Report.Text(e, "SafeThreshold"), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out SafeThreshold);
            decimal.TryParse(Report.Text(e, "WarningThreshold"), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out WarningThreshold);
            decimal.TryParse(Report.Text(e, "CriticalThreshold"), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out CriticalThreshold);
            HighColor = Report.Text(e, "HighColor"); SafeColor = Report.Text(e, "SafeColor");
            WarningColor = Report.Text(e, "WarningColor"); CriticalColor = Report.Text(e, "CriticalColor");
            LinkTitle = Report.Text(e, "LinkTitle"); LinkQuery = Report.Text(e, "LinkQuery"); LinkSql = Report.Text(e, "LinkSql");
            LinkHeaders = Report.Text(e, "LinkHeaders"); CR = Report.Text(e, "CR");
        }
    }
}
