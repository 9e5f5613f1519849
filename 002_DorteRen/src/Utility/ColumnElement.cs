// A column header of a report definition.
namespace SolneNix.Utility
{
    public class ColumnElement
    {
        public string Name = "";
        /// <summary>The CSS class of the column's header.</summary>
        public string Css = "";

        public ColumnElement() { }

        public ColumnElement(string sName)
        {
            Name = sName;
        }
    }
}
