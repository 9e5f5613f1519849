/*
 * What the database setup program asks of a product's standard-report installer.
 */
namespace CyviVia.CoreDbUtil.Interfaces
{
    public interface IConfigureCannedReport
    {
        void SetExportableVersionCheck(bool match);
        void CacheTaskConfigurations(string core_server_name);
        void UpdateTaskConfigurations();
        void ImportStandardReports(string core_server_name);
    }
}
