/*
 * Implements the report service on top of a data-access object and a report viewer, created for a
 * core name by the main constructor or injected by the two-argument one. Storage calls go to the
 * data access, while layout work (design, run, export, building items from a query's SQL) goes to
 * the viewer. Running a report or showing a table as one launches a viewer executable from the
 * application directory when it exists. In that case the report is handed over in a temp file, and
 * the network credentials go in an encrypted Base64 argument; otherwise the report runs in
 * process. The class also builds the report group tree, writes quoted CSV, and re-points saved
 * publish tasks to the report id now stored under each report's guid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using CyviVia.ManagementSuite.Data;
using CyviVia.DataServices;
using System.Collections;
using System.Runtime.InteropServices;
using CyviVia.ManagementSuite.Queries;
using System.Reflection;
using System.Data;
using System.Diagnostics;

namespace CyviVia.ReportingServices
{
    public class ReportService : IReportService
    {
        /// <summary>
        /// Prefix of the last command-line argument given to launched viewers; the encrypted
        /// credential text follows it directly inside the same quoted argument.
        /// </summary>
        public const string WSCMarker = "/WSC=";
        /// <summary>
        /// Placed between domain, password and user name, in that order, before the combined string
        /// is encrypted.
        /// </summary>
        public const string WSCSeparator = "<WSC>";

        /// <summary>
        /// Used by ProcessIsRunning to bring an already running viewer window to the front.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Owner id whose report root backs both the read-only standard reports group and its
        /// read-write twin in GetReportRootGroups.
        /// </summary>
        public const int PUBLIC_USER_IDN = 1;

        private IReportViewer _reportViewer;
        private IReportDataAccess _reportDataAccess;
        private string _coreName;

        /// <summary>
        /// Uses user id -1 and non-admin, so GetAllReports filters reports through DBConsoleUser
        /// for user -1.
        /// </summary>
        public ReportService(string coreName) : this(coreName, -1, false)
        {
        }

        /// <summary>
        /// The user id and admin flag are passed to the viewer and to the launched RunDDRViewer
        /// process, and the admin flag decides whether GetAllReports filters.
        /// </summary>
        private int _userId = -1;
        private bool _userIsAdmin = false;
        /// <summary>
        /// The data access is created first because the viewer's Initialize receives it along with
        /// this service; the console user is set on the viewer afterwards.
        /// </summary>
        public ReportService(string coreName, int userId, bool userIsAdmin)
        {
            _reportDataAccess = ReportServiceProvider.GetReportDataAccessInstance(coreName);
            _userId = userId;
            _userIsAdmin = userIsAdmin;
            _reportViewer = ReportServiceProvider.GetReportViewerInstance();
            _reportViewer.Initialize(_reportDataAccess, this);
            _reportViewer.SetConsoleUser(userId, userIsAdmin);
            _coreName = coreName;
        }

		/// <summary>
		/// Only stores the two collaborators: _coreName stays null, the user stays -1 and
		/// non-admin, and neither Initialize nor SetConsoleUser is called on the viewer.
		/// </summary>
		public ReportService( IReportViewer reportViewer, IReportDataAccess reportDataAccess )
		{
			_reportViewer = reportViewer;
			_reportDataAccess = reportDataAccess;
		}

        ~ReportService()
        {
            _reportDataAccess = null;
            _reportViewer = null;
            _coreName = null;
        }

        public IReportViewer ReportViewer
        {
            get
            {
                return _reportViewer;
            }
        }

        public Report CreateNewReport(int ownerid, string name, string description)
        {
            // The default layout is built from the name as given, while the stored report gets a
            // unique name.
            return CreateReport(ownerid, GetUniqueReportName(name), description, _reportViewer.CreateDefaultReport(name, description));
        }
        
        /// <summary>
        /// The returned object is the same instance passed to Insert, with the owner, unique name,
        /// description and layout set here.
        /// </summary>
        public Report CreateReport(int ownerid, string name, string description, Byte[] layout)
        {
            Report report = new Report();
            report.ConsoleUserIdn = ownerid;
            report.Name = GetUniqueReportName(name);
            report.Description = description;
            report.Layout = layout;
            _reportDataAccess.Insert(report);
            return report;
        }

        public Byte[] CreateDefaultReport(string name, string description)
        {
            return _reportViewer.CreateDefaultReport(name, description);
        }

        public void UpdateReport(int reportIdn, string name, string description, int? queryIdn, string chartTypeIndex, string chartField, Byte[] layout)
        {
            _reportDataAccess.Update(reportIdn, name, description, queryIdn, chartTypeIndex, chartField, layout);
        }

        public void UpdateReport(int reportIdn, string name, string description, Byte[] layout)
        {
            _reportDataAccess.Update(reportIdn, name, description, layout);
        }

        /// <summary>
        /// Saves only the name, description and layout; query and chart fields are left to the
        /// wider overload.
        /// </summary>
        void UpdateReport(Report report)
        {
            UpdateReport(report.ReportIdn, report.Name, report.Description, report.Layout);
        }

        public void MoveReport(int reportIdn, int newGroupIdn)
        {
            throw new NotSupportedException();
        }

        public void DeleteReport(int reportIdn)
        {
            _reportDataAccess.Delete(reportIdn);
        }

        public void RunReport(string name, Byte[] layout, string scopeIds)
        {
            // DoNothing is the parameter action for every three-argument run overload.
            RunReport(name, layout, scopeIds, DefaultParameterAction.DoNothing);
        }

        public void RunReport(string name, Byte[] layout, string scopeIds, DefaultParameterAction action)
        {

            // set the cursor to wait until the report opens
            Cursor.Current = Cursors.WaitCursor;
            // The executable name is appended with no separator, relying on BaseDirectory ending
            // in one.
            string executablePath = AppDomain.CurrentDomain.BaseDirectory;
            string executableFullPath = executablePath + "RunDDRViewer.exe";
            if (File.Exists(executableFullPath))
            {
                // report can be launched as a separate executable, out of process from the console
                string tempLayoutFileName = Path.GetTempFileName();
                // The layout goes to a fresh temp file, which the child process reads; its path is
                // the third quoted argument.
                File.WriteAllBytes(tempLayoutFileName, layout);

                System.Diagnostics.ProcessStartInfo processInfo = new System.Diagnostics.ProcessStartInfo();
                processInfo.FileName = executableFullPath;
                // The name is UTF-8 encoded and then Base64 encoded so that quotes or spaces
                // cannot break the quoted argument list; for example "A" becomes "QQ==".
                string encodedName = Convert.ToBase64String(Encoding.UTF8.GetBytes(name));
                // The argument order is: core name, encoded name, layout file, scope ids, user id,
                // admin flag as True or False, and action name, for example DoNothing.
                processInfo.Arguments = string.Format("\"{0}\" \"{1}\" \"{2}\" \"{3}\" \"{4}\" \"{5}\" \"{6}\"", _coreName, encodedName, tempLayoutFileName, scopeIds, _userId, _userIsAdmin, action.ToString());
                // Credentials follow as one more quoted argument of marker plus encrypted text;
                // when there are no credentials the argument is just the marker.
                processInfo.Arguments = String.Format("{0} \"{1}{2}\"", processInfo.Arguments, WSCMarker, GetEncryptedCredentials());
                processInfo.WorkingDirectory = executablePath;
                processInfo.UseShellExecute = false;

                // The call does not wait for the child, so this method returns while the viewer is
                // still loading.
                System.Diagnostics.Process.Start(processInfo);
            }
            else
            {
                // got to run the report from within the console's process
                _reportViewer.Run(name, layout, scopeIds);
            }
        }

        public void RunARReport(string name, Byte[] layout, string scopeIds, DefaultParameterAction action)
        {
            Cursor.Current = Cursors.WaitCursor;
            // The report is looked up by name; when found, the first column of the first row is
            // taken as its id, and the loaded report becomes the viewer's current instance before
            // the layout is prepared.
            DataTable table = _reportDataAccess.GetByName(name);
            string executablePath = AppDomain.CurrentDomain.BaseDirectory;
            string executableFullPath = executablePath + "ARViewer.exe";

            if (table.Rows.Count > 0)
            {
                Report report;
                report = GetReport((int)table.Rows[0][0]);
                _reportViewer.ReportInstance = report;
            }

            // There is no in-process fallback here: if ARViewer.exe is absent, nothing is shown.
            if (File.Exists(executableFullPath))
            {
                // report can be launched as a separate executable, out of process from the console

                string savedFilename = Path.GetTempPath() + Path.GetRandomFileName().Replace(".", "") + ".rdlx";
                // The viewer writes the prepared report for the given layout and scope ids to that
                // file, and the external viewer opens it.
                _reportViewer.SavePreparedReport(layout, scopeIds, savedFilename);

                // Arguments are the quoted file path, then the core name unquoted, then the
                // credential argument added below.
                ProcessStartInfo processInfo = new ProcessStartInfo()
                {
                    FileName = executableFullPath,
                    Arguments = string.Format("\"{0}\" {1}", savedFilename, _coreName),
                };
                processInfo.Arguments = String.Format("{0} \"{1}{2}\"", processInfo.Arguments, WSCMarker, GetEncryptedCredentials());
                processInfo.WorkingDirectory = executablePath;
                Process.Start(processInfo);
            }
        }

        /// <summary>
        /// Returns an empty string when no network credentials are available. Otherwise the domain,
        /// password and user name, joined by WSCSeparator, are encrypted by EncryptionHelper, and
        /// the result is UTF-8 and then Base64 encoded to fit inside one quoted argument.
        /// </summary>
        private string GetEncryptedCredentials()
        {
            System.Net.NetworkCredential networkCredentials = ManagementSuite.Database.CyviViaDatabase.GetNetworkCredentials();
            if (networkCredentials == null) return "";

            string wsc = EncryptionHelper.Encrypt(String.Format("{0}{1}{2}{3}{4}", networkCredentials.Domain, WSCSeparator, networkCredentials.Password, WSCSeparator, networkCredentials.UserName));
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(wsc));
        }

        public Form RunReportAndReturnViewer(string name, Byte[] layout, string scopeIds)
        {
            return RunReportAndReturnViewer(name, layout, scopeIds, DefaultParameterAction.DoNothing);
        }

        /// <summary>
        /// Unlike RunReport, this always runs inside the console process and hands the viewer form
        /// back to the caller.
        /// </summary>
        public Form RunReportAndReturnViewer(string name, Byte[] layout, string scopeIds, DefaultParameterAction action)
        {
            // set the cursor to wait until the report opens
            Cursor.Current = Cursors.WaitCursor;
            return _reportViewer.RunAndReturnViewer(name, layout, scopeIds, action);
        }

        public DialogResult DesignReport(string name, ref Byte[] layout)
        {
            // set the cursor to wait until the report opens
            Cursor.Current = Cursors.WaitCursor;

            // A temporary Report carries the name and layout into the designer, which works on
            // that object.
            Report reportInstance = new Report();
            reportInstance.Name = name;
            reportInstance.Layout = layout;
            DialogResult result = _reportViewer.Design(reportInstance);
            // The layout is copied back to the caller whatever DialogResult the designer returns.
            layout = reportInstance.Layout;
            return result;
        }

        public void AutogenerateReport(Report report, int queryId, string name, ReportServiceChartType chartType, string queryField)
        {
            object[] displayColumns = null;
            Hashtable masks = null;
            // Both outputs start null and are filled by the data access together with the SQL.
            string sql = _reportDataAccess.GetSqlFromQuery(queryId, ref displayColumns, ref masks);
            // The report is tagged with the query name before the viewer builds its items from the
            // SQL, display columns, masks and chart settings.
            report.QueryName = name;
            _reportViewer.AutogenerateReportFromSQL(report, name, sql, displayColumns, masks, chartType, queryField);
        }

        public void AutogenerateReportWithAlias(Report report, int queryId, string name, ReportServiceChartType chartType, string queryField, object columns)
        {
            object[] displayColumns = null;
            Hashtable masks = null;
            // Same flow as AutogenerateReport, except the columns object is handed to
            // GetSqlFromQueryWithAlias.
            string sql = _reportDataAccess.GetSqlFromQueryWithAlias(queryId, ref displayColumns, ref masks, columns);
            report.QueryName = name;
            _reportViewer.AutogenerateReportFromSQL(report, name, sql, displayColumns, masks, chartType, queryField);
        }

        public void ClearReportItems(Report report)
        {
            _reportViewer.ClearReportItems(report);
        }

        public String AddFileExtensionToImportFilter(String originalFilter)
        {
            return _reportViewer.AppendFileExtensionToFilter(originalFilter);
        }

        public String NativeFileExtension
        {
            get
            {
                return _reportViewer.NativeFileExtension;
            }
        }

        public void ExportReport(int reportIdn, string unc, string scopeIds)
        {
            // set cursor to busy
            Cursor.Current = Cursors.WaitCursor;
            // The report is loaded fresh from storage by id, and the viewer writes it to the given
            // path with the scope ids.
            Report report = _reportDataAccess.GetById(reportIdn);
            _reportViewer.Export(unc, report, scopeIds);
        }

        public void ExportToCSV(String strTargetPath, String strSQL, IDatabase db, IFileIO io, params object[] parameters)
		{
            // Runs the SQL with its parameters on the caller's database, builds the whole CSV in
            // memory, then overwrites the target file through io.
            System.Data.DataTable data = db.ExecuteDataTable(strSQL, parameters);
            string strCSVData = ConvertToCSV(data);
            SaveAsCSV(strCSVData, strTargetPath, io);
        }

        #region Utility methods

        public string PublishFilter
        {
            get
            {
                // The filter text comes from the assembly's resources.
                return Properties.Resources.PublishFilter;
            }
        }

        /// <summary>
        /// Returns the reports from the specified group
        /// </summary>
        /// <param name="parentGroup"></param>
        /// <returns></returns>
        public IList<Report> GetReports(ReportGroup parentGroup)
        {
            IList<Report> reportList = new List<Report>();

            // For id -1 the list comes from GetAllReports, so the canned filter below does not
            // apply.
            if (parentGroup.ReportGroupIdn == -1) // ignore fake root group (Report Scope)
            {
                reportList = this.GetAllReports();
            }
            else
            {
                // get the group's correct reports
                ECustomGroup group = ECustomGroup.Find(parentGroup.ReportGroupIdn);
                System.Diagnostics.Debug.Assert(group != null, "Couldn't find group");

                DataTable reports = _reportDataAccess.GetReports(parentGroup.ReportGroupIdn);
                foreach (DataRow report in reports.Rows)
                {
                    Report addReport = new Report(report);
                    // Read-only groups keep only canned reports (IsCanned 1) and writable groups
                    // only custom ones (0); any other IsCanned value is left out of both.
                    if ((parentGroup.ReadOnly && addReport.IsCanned == 1) || (!parentGroup.ReadOnly && addReport.IsCanned == 0))
                    {
                        reportList.Add(addReport);
                    }
                }

            }
            (reportList as List<Report>).Sort();

            // The list was sorted in place with Report's own comparison; the cast works because
            // both branches produce a List<Report>.
            return reportList;
        }

        /// <summary>
        /// Returns the root report groups that the console user has access to (shortcut through or direct)
        /// </summary>
        /// <param name="consoleUserId"></param>
        /// <param name="teamIds"></param>
        /// <returns></returns>
        public IList<ReportGroup> GetReportRootGroups(int consoleUserId, IList<int> teamIds)
        {
            // addd user root
            IList<ReportGroup> reportGroups = new List<ReportGroup>();
            // The user's own root comes first and is never read-only.
            reportGroups.Add(new ReportGroup(CyviVia.ManagementSuite.Data.ECustomGroup.GetRoot(CyviVia.ManagementSuite.Data.GroupMemberType.Report, consoleUserId), false));

            // expand teams the user belongs to
            List<CyviVia.ManagementSuite.Data.DBConsoleUser> teams = CyviVia.ManagementSuite.Data.DBConsoleUser.LoadTeams(consoleUserId);
            foreach (CyviVia.ManagementSuite.Data.DBConsoleUser team in teams)
            {
                // Teams the user belongs to are added to the caller's teamIds list, which is
                // changed in place; ids already present are not added twice.
                if (!teamIds.Contains(team.ConsoleUser_Idn))
                    teamIds.Add(team.ConsoleUser_Idn);
            }
            // add team roots
            foreach (int teamId in teamIds)
                reportGroups.Add(new ReportGroup(CyviVia.ManagementSuite.Data.ECustomGroup.GetRoot(CyviVia.ManagementSuite.Data.GroupMemberType.Report, teamId), false));

            // we have to add special 'SHORTCUTS TO CANNED REPORTS' group under main scope
            ReportGroup shortcuts = new ReportGroup(CyviVia.ManagementSuite.Data.ECustomGroup.GetRoot(CyviVia.ManagementSuite.Data.GroupMemberType.Report, PUBLIC_USER_IDN), true);
            // The public owner's root appears twice: this read-only copy, titled with the standard
            // reports name, and a read-write copy after it. GetReports and GetReportGroups use the
            // flag to split canned items from custom ones.
            shortcuts.Name = Properties.Resources.StandardReports;
            reportGroups.Add(shortcuts);

            // shortcuts read-write
            reportGroups.Add(new ReportGroup(CyviVia.ManagementSuite.Data.ECustomGroup.GetRoot(CyviVia.ManagementSuite.Data.GroupMemberType.Report, PUBLIC_USER_IDN), false));

            // add public root too
            reportGroups.Add( new ReportGroup( 
				CyviVia.ManagementSuite.Data.ECustomGroup.GetRoot( CyviVia.ManagementSuite.Data.GroupMemberType.Report, -1 ), false ) );

            // Resulting order: own root, one root per team id, the read-only standard group, the
            // read-write public root, then the root for owner -1.
            return reportGroups;
        }


        public IList<ReportGroup> GetReportGroups(ReportGroup parentGroup)
        {
            IList<ReportGroup> reportGroups = new List<ReportGroup>();
            // The id -1 root has no stored subgroups, so an empty list is returned.
            if (parentGroup.ReportGroupIdn == -1) 
                return reportGroups;
            ECustomGroup group = ECustomGroup.Find(parentGroup.ReportGroupIdn);
            System.Diagnostics.Debug.Assert(group != null, "Couldn't find group");
            // get the root sub groups and make report groups out of them
            List<ECustomGroup> subGroups = group.FindSubGroups();
            // A null subgroup list is treated as no children.
            if (subGroups == null) return reportGroups; // exit if none
            foreach (ECustomGroup subGroup in subGroups)
            {
                // Only subgroups whose ReadOnly flag matches the parent's are kept, so the
                // standard and custom trees stay apart.
                if (subGroup.ReadOnly == parentGroup.ReadOnly)
                {
                    // set the real values
                    ReportGroup reportGroup = new ReportGroup(subGroup, parentGroup.ReadOnly);
                    reportGroups.Add(reportGroup);
                }
            }
            (reportGroups as List<ReportGroup>).Sort();

            return reportGroups;
        }

        public IList<Report> GetAllReports()
        {
            IList<Report> reportList = new List<Report>();

            List<Exportable> reportExportablesAccessibleToAll = Exportable.EnumerateInDB(typeof(EReport));
            List<Exportable> reportExportables = reportExportablesAccessibleToAll;
            // Admins get every report in the database; other users get the subset GetMineAndPublic
            // returns after DBConsoleUser.Load runs for the current user id.
            if (!_userIsAdmin)
            {
                DBConsoleUser.Load(_userId);
                reportExportables = DBConsoleUser.GetMineAndPublic(reportExportablesAccessibleToAll);
            }

            // The foreach casts each Exportable to EReport, so any other entry type would throw
            // InvalidCastException.
            foreach (EReport reportExportable in reportExportables)
            {
                // Each stored field is copied into a plain Report; the list is left unsorted here,
                // and GetReports sorts it.
                Report report = new Report(
                    reportExportable.ID,
                    reportExportable.OwnerID,
                    reportExportable.Name,
                    reportExportable.Description,
                    reportExportable.Layout,
                    reportExportable.Type,
                    reportExportable.ReportType,
                    reportExportable.SyncEnabled,
                    reportExportable.Query_Idn,
                    reportExportable.ChartType,
                    reportExportable.ChartField,
                    reportExportable.Guid,
                    reportExportable.IsCanned);
                reportList.Add(report);
            }

            return reportList;
        }

        public Report GetReport(int reportIdn)
        {
            Report report = _reportDataAccess.GetById(reportIdn);
            // The viewer fills in the query name only for reports that have a layout.
            if (report.Layout != null)
                _reportViewer.GetQueryName(report);
            return report;
        }


        public Report GetReportByGuid(string guid)
        {
            Report report = _reportDataAccess.GetByGuid(guid);
            // Same lookup as GetReport, keyed by guid instead of id.
            if (report.Layout != null)
                _reportViewer.GetQueryName(report);
            return report;
        }

        public void ImportStandardReports()
        {
            // Canned reports are read from reporting\cannedreports next to this assembly.
            string applicationPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string reportPath = Path.Combine(applicationPath, "reporting", "cannedreports");
            string[] ldmsFiles = Directory.GetFiles(reportPath, "*.ldms");
            foreach (string exportFile in ldmsFiles )
            {
                ExportableContainer restoreContainer;
                // Each .ldms file is deserialized as an ExportableContainer, and its stream is
                // closed before the whole tree is saved to the database. An exception on one file
                // stops the remaining files.
                using (FileStream stream = File.OpenRead(exportFile))
                {
                    restoreContainer = (ExportableContainer)ExportableContainer.Import(stream, typeof(ExportableContainer));
                }
                restoreContainer.SaveToDB(false, DBLoadSaveLevel.LoadSaveTree);
            }
        }

		public void ViewAsReport( String strReportTitle, String description, DataTable table )
		{
			string executablePath = AppDomain.CurrentDomain.BaseDirectory;
			string executableFullPath = executablePath + "RunDDRViewer.exe";
			string arViewerName = "RunDDRViewer";
			// DataTable.WriteXml fails on an unnamed table, so a name is always set, even on the
			// in-process path.
			table.TableName = "ViewAsReportTable";
			// An empty table only shows a message; nothing is launched.
			if( table.Rows.Count == 0 )
			{
                // empty report
                ManagementSuite.StyledForm.StyledMessageBox.Show(Properties.Resources.EmptyReport, Properties.Resources.DefaultName, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
            }
			else if( File.Exists( executableFullPath ) )
			{
				// If a viewer is already running, it is brought forward and no new one starts, so
				// this table is not shown.
				if( ProcessIsRunning( arViewerName ) )
					return;
				
				// report can be launched as a separate executable, out of process from the console
				string tempLayoutFileName = Path.GetTempFileName();
				// The schema is written with the rows so that column types survive the trip into
				// the other process.
				table.WriteXml(tempLayoutFileName, XmlWriteMode.WriteSchema);
				System.Diagnostics.ProcessStartInfo processInfo = new System.Diagnostics.ProcessStartInfo();
				processInfo.FileName = executableFullPath;
				string encodedName = Convert.ToBase64String(Encoding.UTF8.GetBytes(strReportTitle));
				// Only core name, encoded title and data file are passed; the description is not.
				processInfo.Arguments = string.Format("\"{0}\" \"{1}\" \"{2}\" ", _coreName, encodedName, tempLayoutFileName);
				processInfo.Arguments = String.Format("{0} \"{1}{2}\"", processInfo.Arguments, WSCMarker, GetEncryptedCredentials());
				processInfo.WorkingDirectory = executablePath;
				System.Diagnostics.Process.Start(processInfo);
			}
			else
			{
				// got to run the report from within the console's process
				_reportViewer.ViewAsFromDataTable(strReportTitle, description, table);
			}
		}

		/// <summary>
		/// Matches by substring, so any process whose name contains the given text counts. The
		/// first match found gets the foreground, and the method stops there.
		/// </summary>
		bool ProcessIsRunning(string exeFilename)
		{
			foreach (Process process in Process.GetProcesses())
			{
				if (process.ProcessName.Contains(exeFilename))
				{
					SetForegroundWindow(process.MainWindowHandle);
					return true;
				}
			}
			
			return false;
		}
		
		public void PromptAndSaveAsCSV( string strDefaultName, DataTable table )
		{
			// The CSV text is built first; it is written only when the save dialog returns OK, to
			// the chosen folder and file name joined with a backslash.
			string strCSVData = ConvertToCSV( table );
			string exportFileName;
			string exportFilePath;
			string exportFileExtension;
			if( ReportService.GetExportFileNameAndFormat( _coreName, strDefaultName, out exportFileName, out exportFilePath, out exportFileExtension ) )
			{
				IFileIO io = new FileIO();
				SaveAsCSV( strCSVData,  exportFilePath + "\\" + exportFileName, io );
			}
		}

		public void SaveAsCSV( String strCSVData, String strPath, IFileIO io )
		{
            // append is false, so any existing file is overwritten; the using block disposes the
            // writer even if Write throws.
            using( IStreamWriter sw = io.GetStreamWriterInstance( strPath, false, Encoding.UTF8 ) ) 
			{ 
				sw.Write( strCSVData ); 
			}
		}
		
		public static bool GetExportFileNameAndFormat(string strCoreName, string strName, out string exportFileName, out string exportFilePath, out string exportFileExtension)
		{
			bool result = false;
			FileDialog fileDialog = new SaveFileDialog();
			fileDialog.AddExtension = true;
			fileDialog.DefaultExt = "csv";
			fileDialog.Title = Properties.Resources.Title;
			fileDialog.Filter = Properties.Resources.CSVFilter;
			fileDialog.RestoreDirectory = true;
			// The dialog opens in the core's share; for example core CORE1 gives
			// \\CORE1\LDMain\Reports.
			fileDialog.InitialDirectory = string.Format(@"\\{0}\LDMain\Reports", strCoreName);
			
			// strip invalid chars from the name
			string strReportName = strName;
			// Removes one invalid file-name character per pass until IndexOfAny finds none; for
			// example "Q1/Q2: Sales" becomes "Q1Q2 Sales".
			int invalidIndex = 0;
			while (invalidIndex != -1)
			{
				invalidIndex = strReportName.IndexOfAny(Path.GetInvalidFileNameChars());
				if (invalidIndex != -1)
				{
					strReportName = strReportName.Remove(invalidIndex, 1);
				}
			}
			
			fileDialog.FileName = strReportName;

			DialogResult dr = fileDialog.ShowDialog();
			if (DialogResult.OK == dr)
			{
				// set the required info
				FileInfo fi = new FileInfo(fileDialog.FileName);
				// create the directory if it doesn't exist
				if (!fileDialog.CheckPathExists)
					Directory.CreateDirectory(fi.DirectoryName);

				// For directory names longer than three characters, trailing backslashes and
				// spaces are trimmed; a drive root such as "C:\" only loses spaces and keeps its
				// backslash.
				string bs = fi.DirectoryName.Trim().Length > 3 ? "\\ " : " ";

				exportFilePath = fi.DirectoryName.TrimEnd(bs.ToCharArray());
				exportFileName = fi.Name;
				exportFileExtension = fi.Extension;
				result = true;
			}
			else
			{
				// On cancel every output is empty and the result is false.
				exportFileName = string.Empty;
				exportFilePath = string.Empty;
				exportFileExtension = string.Empty;
				result = false;
			}

			return result;
		}
		
		/// <summary>
		/// Builds the whole file in memory. One header line comes first, even when the table has no
		/// rows, and each line ends with Environment.NewLine, the last one included.
		/// </summary>
		public string ConvertToCSV(DataTable table)
		{
			StringBuilder sb = new StringBuilder();
			
			// column names
			StringBuilder sbLine = new StringBuilder();
			string strSeparator = "";
			for (int col = 0; col < table.Columns.Count; col++)
			{
				// Column names are quoted with embedded quotes doubled but not trimmed.
				sbLine.AppendFormat("{0}\"{1}\"", strSeparator, table.Columns[col].ColumnName.Replace("\"", "\"\""));
				strSeparator = ",";
			}

			sb.Append(sbLine.ToString() + Environment.NewLine);
			
			foreach (DataRow row in table.Rows)
			{
				sbLine = new StringBuilder();
				strSeparator = "";
				object[] columns = row.ItemArray;
				for (int col = 0; col < columns.Length; col++)
				{
					// Values are trimmed, then quoted with quotes doubled; for example He said
					// "hi" becomes "He said ""hi""". DBNull gives an empty quoted field because
					// its ToString is empty.
					sbLine.AppendFormat("{0}\"{1}\"", strSeparator, columns[col].ToString().Trim().Replace("\"", "\"\""));
					strSeparator = ",";
				}

				sb.Append(sbLine.ToString() + Environment.NewLine);
			}

			return sb.ToString();
		}

        public string CoreName
        {
            get { return _coreName; }
        }

        private string GetUniqueReportName(string desiredReportName)
        {
            int index = 0;
            // A null or empty name falls back to R.
            if (string.IsNullOrEmpty(desiredReportName))
                desiredReportName = "R";
            
            // The lookup uses the upper-cased name, but the returned name keeps the caller's
            // casing.
            string reportName = desiredReportName.ToUpper();

            // we only want to show unique names
            DataTable dt = _reportDataAccess.FindByName(reportName);
            if (dt != null)
            {
                // The suffix starts at the number of matching rows, then rises past any larger
                // numeric suffix found.
                index = dt.Rows.Count;
                // get the decimal index on the end and add one to it
                foreach(DataRow dr in dt.Rows)
                {
                    string name = (string)dr["Name"];
                    if (name.Length > 0 && name.Length > desiredReportName.Length)
                    {
                        int x = 0;
                        // Example: desired "Sales" with rows "SALES" and "SALES3" starts at 2.
                        // "SALES" is not longer and is skipped; the suffix 3 is at least 2, so the
                        // index becomes 4 and the result is "Sales4".
                        if (Int32.TryParse(name.Substring(desiredReportName.Length), out x))
                        {
                            if (x >= index)
                                index = x+1;
                        }
                    }
                }
            }

            // A zero index means no matches, so the name is returned without a suffix.
            return desiredReportName + (index > 0 ? index.ToString() : String.Empty);
        }

        /// <summary>
        /// Save off the old report publish tasks.
        /// </summary>
        /// <returns>The task data for the old report publish tasks</returns>
        public List<ScheduledReportData> SaveOldTaskConfigurations()
        {
            List<ScheduledReportData> oldTaskConfigurations = new List<ScheduledReportData>();

            // Get the old report tasks and save their data off
            TASK_CFG_DATA tcd;
            CyviVia.ManagementSuite.Data.TaskApi taskApi = new CyviVia.ManagementSuite.Data.TaskApi();
            // Walks every PublishReport task configuration with the find-first/find-next pair; tcd
            // is only read after a find call returned true.
            if ( taskApi.FindFirstTaskConfiguration( "PublishReport", out tcd ) )
            {
                do
                {
                    try
                    {
                        // Parameters are tab-separated UTF-8 text with the report id first; for
                        // example "12\tx\t.CSV" yields id 12.
                        string data = Encoding.UTF8.GetString( tcd.sParams );
                        string[] parameters = data.Split( new char[] { '\t' } );

                        Report report = GetReport(Convert.ToInt32(parameters[0]));
                        // The report's guid is stored with the raw configuration, so
                        // UpdateOldTaskConfigurations can find the report again under a new id.
                        oldTaskConfigurations.Add(new ScheduledReportData(report.Guid, tcd));
                    }
                    catch (Exception ex)
                    {
                        // An entry that fails to parse or load is logged and skipped, and the walk
                        // continues.
                        ManagementSuite.Database.RollingLog.Log(ex.Message);
                        ManagementSuite.Database.RollingLog.Log(ex.StackTrace);
                    }
                } while (taskApi.FindNextTaskConfiguration(out tcd));
            }

            return oldTaskConfigurations;
        }
        /// <summary>
        /// Update the old tasks data a) if we can find the report or b) to clean up the one we can't find - could be a deleted report
        /// </summary>
        /// <param name="oldTaskConfigurations"></param>
        public void UpdateOldTaskConfigurations(List<ScheduledReportData> oldTaskConfigurations)
        {
            CyviVia.ManagementSuite.Data.TaskApi taskApi = new CyviVia.ManagementSuite.Data.TaskApi();
            foreach (ScheduledReportData reportData in oldTaskConfigurations)
            {
                // Entries with an empty guid are skipped, and their tasks are left untouched.
                if (reportData.ReportGuid.Length > 0)
                {
                    try
                    {
                        Report report = GetReportByGuid(reportData.ReportGuid);
                        // Only reports found with a positive id are updated.
                        if (report.ReportIdn > 0)
                        {
                            string data = Encoding.UTF8.GetString(reportData.TaskCfgData.sParams);
                            string[] parameters = data.Split(new char[] { '\t' });

                            // Verify the taskdata for publish is correct
                            TASK_CFG_DATA tcd;

                            // When the last parameter is .CSV in any case and the viewer reports
                            // the layout cannot be scheduled, the task and its configuration are
                            // deleted instead of updated.
                            if ( parameters[ parameters.Length -1 ].ToUpper() == ".CSV" )
                            {
                                bool schedulable;
                                _reportViewer.IsSchedulable( report.Layout, out schedulable );
                                if ( !schedulable )
                                {
                                    DeleteTaskByCfgId( reportData.TaskCfgData.cfgid  );
                                    continue;
                                }
                            }

                            // Rebuilds the parameters with the current id in front and every other
                            // field unchanged; for example "12\tx\t.CSV" with new id 40 becomes
                            // "40\tx\t.CSV".
                            data = report.ReportIdn.ToString();
                            for( int i = 1; i < parameters.Length; i++ )
                            {
                                data += "\t" + parameters[ i ];
                            }

                            tcd = reportData.TaskCfgData;
                            tcd.sParams = Encoding.UTF8.GetBytes( data );
                            taskApi.ModifyTaskConfiguration(tcd);
                        }
                    }
                    catch (Exception ex)
                    {
                        ManagementSuite.Database.RollingLog.Log(ex.Message);
						ManagementSuite.Database.RollingLog.Log(ex.Source);
						ManagementSuite.Database.RollingLog.Log(ex.StackTrace);
						
						// After a failure, the old id is tried. If that report still loads, the
						// task is left as it was; if loading throws, the report counts as deleted
						// and its task is removed.
						try
						{
						     string data = Encoding.UTF8.GetString(reportData.TaskCfgData.sParams);
                            string[] parameters = data.Split(new char[] { '\t' });
                            
                            Report report = GetReport(Convert.ToInt32(parameters[0]));
						}
						catch (Exception reportNotFound )
						{
							ManagementSuite.Database.RollingLog.Log(reportNotFound.Message);
							ManagementSuite.Database.RollingLog.Log(reportNotFound.Source);
							ManagementSuite.Database.RollingLog.Log(reportNotFound.StackTrace);
							
							// the report was deleted, remove this task from the database or we will ramble on like this until its gone
							this.DeleteTaskByCfgId(reportData.TaskCfgData.cfgid  );
						}
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first task using this configuration id, then deletes that task and the
        /// configuration. If no task uses it, nothing is deleted, not even the configuration.
        /// </summary>
        private void DeleteTaskByCfgId( int cfgId )
        {
            CyviVia.ManagementSuite.Database.CyviViaDatabase db =
                                CyviVia.ManagementSuite.Database.CyviViaDatabase.Get();

            // Delete the publish schedule
            CyviVia.ManagementSuite.Data.TASK_DATA[] tasks = CyviVia.ManagementSuite.Data.Task.GetAllTasks(db);
            foreach (CyviVia.ManagementSuite.Data.TASK_DATA td in tasks)
            {
                if (td.cfgid == cfgId)
                {
                    CyviVia.ManagementSuite.Data.Task.Delete(db, td.taskid);
                    CyviVia.ManagementSuite.Data.TaskConfiguration.Delete(db, cfgId); // table data for schedule
                    break;
                }
            }
        }
        #endregion Utility methods
    }
}
