/*
 * Builds the reporting objects. Report services and data access are created directly. The report
 * viewer is created from a separate DataDynamics assembly, which is loaded by file path from this
 * assembly's directory on first use and kept for the process. A load failure is rethrown with the
 * DLL name, and a viewer that cannot be created raises an exception naming the interface.
 */
using System;
using System.IO;
using System.Reflection;

namespace CyviVia.ReportingServices
{
	public class ReportServiceProvider
	{
        /// <summary>
        /// Loaded on the first access to DataDynamicsReportsDll; later calls reuse the same
        /// assembly.
        /// </summary>
        private static Assembly _DataDynamicsReportsDll = null;
        private static Assembly DataDynamicsReportsDll
        {
            get
            {
                if (null == _DataDynamicsReportsDll)
                    _DataDynamicsReportsDll = LoadDLL("CyviVia.ReportingServices.DataDynamicsReports.dll");
                return _DataDynamicsReportsDll;
            }
        }
        private static Assembly _ReportingServicesDll = null;
        private static Assembly ReportingServicesDll
        {
            get
            {
                if (null == _ReportingServicesDll)
                    _ReportingServicesDll = LoadDLL("CyviVia.ReportingServices.dll");
                return _ReportingServicesDll;
            }
        }

        private static Assembly LoadDLL(string szDllName)
        {
            try
            {
                // The directory of this assembly, taken from its file: URI.
                string path = Path.GetDirectoryName(new Uri(Assembly.GetAssembly(typeof(ReportServiceProvider)).CodeBase).LocalPath);
                // The assembly is loaded from beside this one, not through the normal probing
                // path.
                return Assembly.LoadFrom(Path.Combine(path, szDllName));
            }
            catch (Exception e)
            {
                // Any failure, such as a missing file, is rethrown with the DLL name and the
                // original as the inner exception.
                throw new Exception(string.Format("Attempting to load '{0}'.", szDllName), e);
            }
        }

		/// <summary>
		/// This gets an instance of the report service.
		/// </summary>
		/// <param name="coreName">The name of the core server.</param>
		/// <returns>The report service instance.</returns>
		public static IReportService GetReportServiceInstance(string coreName)
		{
			// This overload passes no user id or admin flag; the one below does.
			return new ReportService(coreName);
		}

		/// <summary>
		/// This gets an instance of the report service.
		/// </summary>
		/// <param name="coreName">The name of the core server.</param>
		/// <param name="userId">The user id that the report service is acting under.</param>
		/// <param name="userIsAdmin">Whether the user is an administrator.</param>
		/// <returns>The report service instance.</returns>
		public static IReportService GetReportServiceInstance(string coreName, int userId, bool userIsAdmin)
		{
			return new ReportService(coreName, userId, userIsAdmin);
		}

		/// <summary>
		/// This gets an instance of the Report Data Access object.
		/// </summary>
		/// <returns>An instance of the Report Data Access object.</returns>
		public static IReportDataAccess GetReportDataAccessInstance(string coreName)
		{
			return new ReportDataAccess(coreName);
		}

		/// <summary>
		/// This gets an instance of the Report Viewer object.
		/// </summary>
		/// <returns>An instance of the Report Viewer object.</returns>
		public static IReportViewer GetReportViewerInstance()
		{
			IReportViewer rc = null;
            try
            {
                // CreateInstance returns null when the type is not found, and the check below
                // turns that into an exception. Load, construction or cast errors are wrapped here
                // together with their message.
                rc = (IReportViewer)DataDynamicsReportsDll.CreateInstance("CyviVia.ReportingServices.DataDynamicsReports.ReportViewerDDR");
            }
            catch (Exception e)
            {
                throw new Exception("Missing DLL. Unable to create interface 'IReportViewer' in CyviVia.ReportingServices." + e.Message, e);
            }
            if (rc == null)
				throw new Exception("Unable to create interface 'IReportViewer' in CyviVia.ReportingServices.");

			return rc;
		}
	}
}
