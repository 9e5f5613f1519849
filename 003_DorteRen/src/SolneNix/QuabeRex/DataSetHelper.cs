// DataSet helpers of the report pages: the distinct values of a column (the filter lists of the grid headers).
using System.Data;

namespace SolneNix.QuabeRex
{
    public class DataSetHelper
    {
        /// <summary>A table named sTableName holding each distinct value of sFieldName in the view, in the view's order.</summary>
        public DataTable SelectDistinct(string sTableName, DataView source, string sFieldName)
        {
            return source.ToTable(sTableName, true, sFieldName);
        }
    }
}
