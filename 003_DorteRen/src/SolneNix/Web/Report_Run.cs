/*
 * The runner page of XML-defined reports (mp_report_run.aspx / MP_Report_Run.aspx): the same runner as
 * DorteRen.ERP.Report_Run2 (SQL from the report's fields, org units, include/exclude, multi-core, plug-in
 * DLLs, grid/totals/graph, export to xls/xml/csv), under the name the option forms post to.
 */
namespace SolneNix.Web
{
    public class Report_Run : DorteRen.ERP.Report_Run2
    {
    }
}
