/*
 * Holds one report definition as it is read from or written to the Report table. It can be built
 * empty with defaults, from separate values, or from a DataRow. Each way fills in nullable columns
 * with defaults and maps the stored chart type text onto BAR, PIE or NONE. Only the Name and
 * Description setters truncate; the constructors assign the fields directly, so their values are
 * kept at full length. Reports sort by name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CyviVia.ManagementSuite.Data;

namespace CyviVia.ReportingServices
{
	public class Report : IComparable<Report>
	{
		private int _reportIdn;
		private int _consoleUserIdn;
		private string _name;
		private string _description;
		private int? _queryIdn;
		private byte[] _layout;
		private int _type;
		private ReportType _reportType;
		private int _isCanned = 0;
        private int _syncEnabled = 0;
		private ReportServiceChartType _chartType;
		private string _chartField;
		private string _queryName;
		private string _guid;

		/// <summary>
		/// Defaults describe a new, unsaved dynamic-list report: id 0, no owner, no query, no
		/// layout, sync disabled and no chart.
		/// </summary>
		public Report()
		{
			_reportIdn = 0;
			_consoleUserIdn = 0;
			_name = string.Empty;
			_description = string.Empty;
			_layout = null;
			_type = (int)ReportServiceReportType.DynamicList;
			_reportType = ReportType.DataDynamicsReport; // Defaulting to ddr
			_syncEnabled = (int)SyncEnabledEnum.Disabled;
			_queryIdn = null;
		    _chartType = ReportServiceChartType.NONE;
		    _chartField = string.Empty;
			_queryName = string.Empty;
			_guid = string.Empty;
		}

        /// <summary>
        /// ChartType accepts either the numeric codes "1" and "2" or the names "Bar2D" and "Pie2D".
        /// Anything else, null included, gives NONE.
        /// </summary>
        public Report(int ID, int? OwnerID, string Name, string Description, System.Object Layout, int Type, int ReportType, SyncEnabledEnum syncEnabled,
            int? Query_Idn, string ChartType, string ChartField, string Guid, bool isCanned)
		{
			_reportIdn = ID;
			// A null owner becomes 0, the same value the empty constructor uses.
			_consoleUserIdn = OwnerID.GetValueOrDefault();
			_name = Name;
			_description = Description;
			_queryIdn = Query_Idn;
			// Layout must be null or a byte array; any other object throws InvalidCastException.
			_layout  = (byte[])Layout;
			_type = Type;
			// The int is turned into its decimal string, so Enum.Parse matches it as a numeric
			// ReportType value. A number with no named member still parses to that number rather
			// than failing.
			_reportType = (ReportType)Enum.Parse(typeof(ReportType), Convert.ToString(ReportType));
			// Stored as 0 or 1 to match the integer IsCanned column.
			_isCanned = Convert.ToInt32(isCanned);
            _syncEnabled = Convert.ToInt32(syncEnabled);
            if (ChartType == "1")
                _chartType = ReportServiceChartType.BAR;
            else if (ChartType == "2")
                _chartType = ReportServiceChartType.PIE;
            else if (ChartType == "Bar2D")
                _chartType = ReportServiceChartType.BAR;
            else if (ChartType == "Pie2D")
                _chartType = ReportServiceChartType.PIE;
            else
                _chartType = ReportServiceChartType.NONE;
            _chartField = ChartField;
			_guid = Guid;
		}

        /// <summary>
        /// Expects a row from select * on Report, so every column named here must exist.
        /// Report_Idn, ConsoleUser_Idn, IsCanned and SyncEnabled are converted without a DBNull
        /// check, so they must not be null.
        /// </summary>
        public Report(DataRow reportRow)
		{
			_reportIdn = Convert.ToInt32(reportRow["Report_Idn"]);
			_consoleUserIdn = Convert.ToInt32(reportRow["ConsoleUser_Idn"]);
			_name = Convert.ToString(reportRow["Name"]);
			_description = Convert.ToString(reportRow["Description"]);
			if (reportRow["Query_Idn"] is DBNull)
				_queryIdn = null;
			else
				_queryIdn = Convert.ToInt32(reportRow["Query_Idn"]);
			_layout = (reportRow["Layout"] is DBNull ? null : (byte[])reportRow["Layout"]);
			// A null Type falls back to the dynamic-list default of the empty constructor.
			if(DBNull.Value == reportRow["Type"])
				_type = (int)ReportServiceReportType.DynamicList;
			else
				_type = Convert.ToInt32(reportRow["Type"]);
            // A null ReportType means the DataDynamics default; otherwise the stored text is
            // parsed by name or by number.
            if (DBNull.Value != reportRow["ReportType"])
                _reportType = (ReportType)Enum.Parse(typeof(ReportType), Convert.ToString(reportRow["ReportType"]));
            else
                _reportType = ReportType.DataDynamicsReport;
            _isCanned = Convert.ToInt32(reportRow["IsCanned"]);
            _syncEnabled = Convert.ToInt32(reportRow["SyncEnabled"]);
            GetChartType(reportRow);
            _chartField = (reportRow["ChartField"] is DBNull ? string.Empty : Convert.ToString(reportRow["ChartField"]));
			// With no stored Guid, _guid stays null here, whereas the empty constructor uses an
			// empty string.
			if(DBNull.Value != reportRow["Guid"])
			{
				_guid = Convert.ToString(reportRow["Guid"]);
			}
		}

        /// <summary>
        /// Same mapping as the value constructor, applied to the ChartType column. DBNull or
        /// unknown text gives NONE.
        /// </summary>
        private void GetChartType(DataRow reportRow)
        {
            if (reportRow["ChartType"] is DBNull)
                _chartType = ReportServiceChartType.NONE;
            else if (reportRow["ChartType"].ToString() == "1")
                _chartType = ReportServiceChartType.BAR;
            else if (reportRow["ChartType"].ToString() == "2")
                _chartType = ReportServiceChartType.PIE;
            // Those cases take place when re-rendering reports in the Console. The chart process in
            // the DataDynamics ingerface uses the CustomProperty defined in the Report to get the chart
            // type.
            else if (reportRow["ChartType"].ToString() == "Bar2D")
                _chartType = ReportServiceChartType.BAR;
            else if (reportRow["ChartType"].ToString() == "Pie2D")
                _chartType = ReportServiceChartType.PIE;
            else
                _chartType = ReportServiceChartType.NONE;
        }

		public int ReportIdn
		{
			get
			{
				return _reportIdn;
			}
			set
			{
				_reportIdn = value;
			}
		}

		public int ConsoleUserIdn
		{
			get
			{
				return _consoleUserIdn;
			}
			set
			{
				_consoleUserIdn = value;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				int limit = 254;  // the other constraint is from the Data Dynamics engine (255 is the max)

				// Keeps at most the first 254 characters: a 300-character name is cut to 254, a
				// 10-character one is kept whole. A null value throws on Length.
				if(value.Length < limit) limit = value.Length;
				_name = value.Substring(0, limit);
			}
		}
		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				int limit = 511;  // the other constraint is from the Data Dynamics engine (512 is the max)

				// Same truncation at 511 characters: a 600-character description keeps its first
				// 511.
				if(value.Length < limit) limit = value.Length;
				_description = value.Substring(0, limit);
			}
		}

		public int? QueryIdn
		{
			get
			{
				return _queryIdn;
			}
			set
			{
				_queryIdn = value;
			}
		}

		public byte[] Layout
		{
			get
			{
				return _layout;
			}
			set
			{
				_layout = value;
			}
		}

		public int Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}

		public ReportType ReportType
		{
			get
			{
				return _reportType;
			}
			set
			{
				_reportType = value;
			}
		}

		public int IsCanned
		{
			get
			{
				return _isCanned;
			}
			set
			{
				_isCanned = value;
			}
		}

        public int SyncEnabled
        {
            get
            {
                return _syncEnabled;
            }
            set
            {
                _syncEnabled = value;
            }
        }

        public ReportServiceChartType ChartType
		{
			get
			{
				return _chartType;
			}
			set
			{
				_chartType = value;
			}
		}

		public string ChartField
		{
			get
			{
				return _chartField;
			}
			set
			{
				_chartField = value;
			}
		}

		public string QueryName
		{
			get
			{
				return _queryName;
			}
			set
			{
				_queryName = value;
			}
		}

		public string Guid
		{
			get
			{
				return _guid;
			}
			set
			{
				_guid = value;
			}
		}

		/// <summary>
		/// String.CompareTo is culture-sensitive, so the order follows the current culture. A null
		/// Name on this report, or a null argument, throws.
		/// </summary>
		public int CompareTo(Report report)
		{
			return this.Name.CompareTo(report.Name);
		}
	}
}
