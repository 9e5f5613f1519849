/*
 * The base of a report plug-in DLL: the report runner pages load the DLL a report definition names
 * (DLLName, DLLClass), set the options the user chose and ask it for the report's table.
 */
using System;
using System.Data;
using SolneNix.Utility;

namespace DorteRen.Web
{
    public class BaseWebReport
    {
        public bool ShowComputers;
        public bool ShowGrid;
        public DateTime StartDate = DateTime.MinValue;
        public DateTime EndDate = DateTime.MaxValue;
        /// <summary>Values the option form picked (comma-separated ids), as the plug-in reads them.</summary>
        public string List1 = "";
        public string List2 = "";

        /// <summary>The report's rows; a plug-in that does not override it has none.</summary>
        public virtual DataTable GetDataTable(XMLReport xmlFile)
        {
            return null;
        }

        /// <summary>The report's rows, limited by an include/exclude list.</summary>
        public virtual DataTable GetDataTable(XMLReport xmlFile, int incExcReport)
        {
            return GetDataTable(xmlFile);
        }

        /// <summary>The report's rows, limited to the given comma-separated values.</summary>
        public virtual DataTable GetDataTable(XMLReport xmlFile, string values)
        {
            return GetDataTable(xmlFile);
        }
    }
}
