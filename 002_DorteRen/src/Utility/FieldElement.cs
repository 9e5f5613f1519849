// A field of a report definition: the attribute path (or SQL expression) it shows, its control type and
// the gauge thresholds used when the report is drawn as a gauge.
using System.Xml;

namespace SolneNix.Utility
{
    public class FieldElement
    {
        public string Value = "";
        public string ControlType = "";
        public int CriticalPercent;
        public int WarningPercent;
        public int SafePercent;
        /// <summary>The size of the gauge drawn for the field.</summary>
        public int Width = 150;
        public int Height = 150;

        public FieldElement() { }

        public FieldElement(XmlElement e)
        {
            Value = e.InnerText;
            ControlType = e.GetAttribute("ControlType");
            int.TryParse(e.GetAttribute("CriticalPercent"), out CriticalPercent);
            int.TryParse(e.GetAttribute("WarningPercent"), out WarningPercent);
            int.TryParse(e.GetAttribute("SafePercent"), out SafePercent);
            int.TryParse(e.GetAttribute("Width"), out Width);
            int.TryParse(e.GetAttribute("Height"), out Height);
            if (Width <= 0) Width = 150;
            if (Height <= 0) Height = 150;
        }
    }
}
