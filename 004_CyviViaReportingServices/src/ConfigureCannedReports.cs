/*
 * Sets up the standard reports through a report service for a named core. It imports the reports
 * and switches a static version check. It also carries scheduled task configurations across a
 * reinstall: it saves them first and hands them back later.
 */
using CyviVia.CoreDbUtil.Interfaces;
using CyviVia.ManagementSuite.Data;
using System.Collections.Generic;

namespace CyviVia.ReportingServices
{
    public class ConfigureCannedReports : IConfigureCannedReport
    {
        private List<ScheduledReportData> _oldTaskConfigurations = null;
        private IReportService _service = null;

        public void SetExportableVersionCheck(bool match)
        {
            // The flag is static, so it affects every Exportable use in the process, not just this
            // object.
            Exportable.CheckIfVersionsMatch = match;
        }
        public void CacheTaskConfigurations(string core_server_name)
        {
            _service = ReportServiceProvider.GetReportServiceInstance(core_server_name);
            _oldTaskConfigurations = _service.SaveOldTaskConfigurations();
        }
        public void UpdateTaskConfigurations()
        {
            // Must follow CacheTaskConfigurations on this instance, which sets both _service and
            // the saved list. The list is cleared afterwards, so a second call hands back null.
            _service.UpdateOldTaskConfigurations(_oldTaskConfigurations);
            _oldTaskConfigurations = null;
        }
        public void ImportStandardReports(string core_server_name)
        {
            _service = ReportServiceProvider.GetReportServiceInstance(core_server_name);
            _service.ImportStandardReports();
        }
    }
}
