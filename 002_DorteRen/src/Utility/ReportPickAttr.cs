// An attribute the user may pick values of on a report's option form (ReportAttrPicker controls).
namespace SolneNix.Utility
{
    public class ReportPickAttr
    {
        public string Attribute = "";
        public string DisplayName = "";

        public ReportPickAttr(string sAttribute, string sDisplayName)
        {
            Attribute = sAttribute;
            DisplayName = sDisplayName.Length > 0 ? sDisplayName : sAttribute;
        }
    }
}
