/*
 * Serves a dashboard client through WCF operations that run in ASP.NET compatibility mode. Report
 * definitions are read from ReportSDatabase as XML, and report output is fetched by calling pages
 * of this web application over HTTP. The other operations run a given SQL string over OleDb and
 * return delimited text or PNG bytes. Each database call starts with GetConnection, which fills
 * the shared connectionString field from the current session. Separators differ per operation, so
 * the client must split each result to match. Most query operations swallow exceptions and return
 * what was built before the failure.
 */
using System;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Web;
using System.Web.SessionState;
using System.Xml;

using SolneNix.QuabeRex;

using DorteRen.Utility;
using DorteRen.Database;

using System.ServiceModel;
using System.Net;
using System.IO;

namespace DorteRen.Web 
{
	[ServiceContract(Namespace = "http://dorteren.com/")]
	[System.ServiceModel.Activation.AspNetCompatibilityRequirements(RequirementsMode = System.ServiceModel.Activation.AspNetCompatibilityRequirementsMode.Required)]
	public class ChartHandler 
	{

		string connectionString = "";
        /// <summary>
        /// BuildBarChart and BuildLineChart set this to Color.Transparent before drawing, and the
        /// change stays on the instance.
        /// </summary>
        private System.Drawing.Color backgroundColor = Color.FromArgb(0x00CDF000);
       

		[OperationContract]
		public string LoadDashboard(int reportID) {
			// Stays empty for a non-positive reportID or a missing report; InnerXml then returns
			// an empty string.
			XmlDocument reportXML = new XmlDocument();

			try {
				if (reportID > 0) {
					GetConnection();

					ReportSDatabase rsd = new ReportSDatabase(connectionString);

					ReportSItem rsi = rsd.GetReport(reportID);

					if (rsi != null) {
						reportXML.LoadXml(rsi.ReportText);
					}

				// Each SubReport with Type SilverlightReport is expanded: the report named by its
				// Name attribute is loaded, and that report's own SubReport elements are appended
				// as children. A missing attribute reads as an empty string, so a node without
				// Type is skipped.
				XmlNodeList subReports = reportXML.GetElementsByTagName("SubReport");
					for (int index = 0; index < subReports.Count; index++) {
						XmlNode subReport = subReports[index];
						string subType = GetNodeString(subReport, "Type");
						if (subType == "SilverlightReport") {
							string subReportName = GetNodeString(subReport, "Name");
							ReportSItem treeRSI = rsd.GetReport(subReportName);
							if (treeRSI != null) {
								XmlDocument treeXML = new XmlDocument();
								treeXML.LoadXml(treeRSI.ReportText);

								XmlNodeList treeNodes = treeXML.GetElementsByTagName("SubReport");
								for (int treeIndex = 0; treeIndex < treeNodes.Count; treeIndex++) {
									// ImportNode copies the element and its descendants into
									// reportXML, since AppendChild only takes nodes owned by that
									// document.
									XmlNode treeNode = reportXML.ImportNode(treeNodes[treeIndex], true);
									subReport.AppendChild(treeNode);
								}
							}
						}
					}
				}
            
			} catch { throw; }
			return reportXML.InnerXml;
		}

		[OperationContract]
		public string LoadReport(string reportName, int height, string subType) 
        {
			string result = "";

			try {
				GetConnection();

				// GUID-based, so concurrent calls get distinct temporary files; the name is sent
				// to the page and names the XML file read below.
				string tempFilename = "DashboardTemp" + Guid.NewGuid().ToString("N");

				// Direkt aufrufen
				ReportSDatabase rsd = new ReportSDatabase(connectionString);
                        

				ReportSItem rsi = rsd.GetReport(reportName);

                int usedHeight = height - 30;

				if (rsi != null) {

					// Fills the [ID] placeholder and swaps wrapper pages for the pages that
					// produce the output directly.
					string page = rsi.URL.Replace("[ID]", rsi.ID.ToString());
					page = page.Replace("Report_Wrapper_Frame.aspx", "MP_Report_Run.aspx");
					page = page.Replace("Report_Wrapper_Frame2.aspx", "MP_Report_Run2.aspx");
                    page = page.Replace("MP_SummaryFrame.aspx", "MP_SummaryShowComputers.aspx");
                    page = page.Replace("MP_QRFrame.aspx", "MP_QueryReport.aspx");

					// XML by default, XMLRESPONSE for MP_Report_Run.aspx, and SQL when that page
					// comes with a non-empty subType. MP_Report_Run2.aspx does not contain the
					// text MP_Report_Run.aspx, so it stays XML.
					string outputType = "XML";
					if (page.IndexOf("MP_Report_Run.aspx") >= 0) {
						outputType = "XMLRESPONSE";
					}
					if (subType != null && subType.Length > 0 && page.IndexOf("MP_Report_Run.aspx") >= 0) {
						outputType = "SQL";
					}

					HttpWebRequest request;
					HttpWebResponse response;
					NetworkCredential cred = new NetworkCredential(LoginInfo.User, LoginInfo.Password, LoginInfo.Domain);

					// OC-0055 Fix
                    string uri = HttpContext.Current.Request.Url.AbsoluteUri;
                    // Drops everything from the last slash of the current request URL so the page
                    // resolves in the same folder; outputType and filename follow the page text
                    // after '&'.
                    uri = uri.Substring(0, uri.LastIndexOf("/")); // OC-0055 Fix
                    uri += string.Format("/{0}&outputType={1}&filename={2}",page, outputType, tempFilename);

					request = (HttpWebRequest)WebRequest.Create(uri);
					request.Credentials = cred;
					request.Method = "GET";
					request.Timeout = -1;
					response = (HttpWebResponse)request.GetResponse();
					try {


					if (response.StatusCode == HttpStatusCode.OK) {
                        // SQL and XMLRESPONSE return the response body; for XML the result is read
                        // from files/<tempFilename>.xml under this application and the file is
                        // then deleted. A non-200 status leaves result empty.
                        if (outputType == "SQL" || outputType == "XMLRESPONSE") {
							StreamReader sr = new StreamReader(response.GetResponseStream());
							result = sr.ReadToEnd();
							sr.Close();
						} else {
							string path = HttpContext.Current.Server.MapPath("files/");
							path += string.Format("{0}.xml", tempFilename);
							StreamReader sr = new StreamReader(path);
							result = sr.ReadToEnd();
							sr.Close();
							File.Delete(path);
						}
					}
					} finally { response.Close(); }
				}
            
			} catch { throw; }

			return result;
		}

		[OperationContract]
		public string BuildGasGauges(string sql) {
			string result = "";

			try {
				GetConnection();

				// Every query method passes the stored string through
				// QuabeRex.GetConStringUnprotect and sets CommandTimeout to Int32.MaxValue
				// seconds.
				using (OleDbConnection cn = new OleDbConnection(QuabeRex.GetConStringUnprotect(connectionString))) {
					OleDbCommand cmd = new OleDbCommand(sql, cn);
					cmd.CommandTimeout = System.Int32.MaxValue;
					cn.Open();
					OleDbDataReader rs = cmd.ExecuteReader();
					// Rows become name|value pairs joined by '~', with column 1 converted to int:
					// rows (A, 40) and (B, 75) give "A|40~B|75". A failing row ends the loop, and
					// the pairs built so far are returned.
					while (rs.Read()) {
						if (result.Length > 0) result += "~";
						result += string.Format("{0}|{1}", rs[0].ToString(), Convert.ToInt32(rs[1]));
					}
				}
			} catch {}

			return result;
		}

		[OperationContract]
		public string BuildColumnGauge(string sql) {
			string result = "";
			int percent = 0;
			string description = "";
			string split = "";
			try {
				GetConnection();

				using (OleDbConnection cn = new OleDbConnection(QuabeRex.GetConStringUnprotect(connectionString))) {
					OleDbCommand cmd = new OleDbCommand(sql, cn);
					cmd.CommandTimeout = System.Int32.MaxValue;
					cn.Open();
					OleDbDataReader rs = cmd.ExecuteReader();
					// Separators are the reverse of BuildGasGauges: rows (A, 40) and (B, 75) give
					// "A~40|B~75".
					while (rs.Read()) {
						description = rs[0].ToString();
						percent = Convert.ToInt32(rs[1]);

						result += string.Format("{0}{1}~{2}", split, description, percent);
						if (split.Length == 0) split = "|";
					}
				}
			} catch {}

			return result;
		}

		[OperationContract]
		public string BuildPieChart(string sql) {
			string result = "";
			double value = 0;
			string split = "";
			try {
				
				GetConnection();

				using (OleDbConnection cn = new OleDbConnection(QuabeRex.GetConStringUnprotect(connectionString))) {
					OleDbCommand cmd = new OleDbCommand(sql, cn);
					cmd.CommandTimeout = System.Int32.MaxValue;
					cn.Open();
					OleDbDataReader rs = cmd.ExecuteReader();
					while (rs.Read()) {
						value = double.Parse(rs[1].ToString());

                        // Each row gives label~parsed value~raw text, with rows joined by '|'. The
                        // parsed value is reformatted with the current culture, so a raw "12.50"
                        // can appear as 12.5 beside it.
                        result += string.Format("{0}{1}~{2}~{3}", split, rs[0].ToString(), value, rs[1].ToString()); // OC-0044 add rs[0]
						if (split.Length == 0) split = "|";
					}
				}
			} catch {}

			return result;
		}

		[OperationContract]
		public byte[] BuildGasGauge(int criticalPercent, int warningPercent, int safePercent, int gaugeWidth, int gaugeHeight, string sql) {
			int percent = 0;
			string desc = "";
			try {
				GetConnection();

				using (OleDbConnection cn = new OleDbConnection(QuabeRex.GetConStringUnprotect(connectionString))) {
					OleDbCommand cmd = new OleDbCommand(sql, cn);
					cmd.CommandTimeout = System.Int32.MaxValue;
					cn.Open();
					OleDbDataReader rs = cmd.ExecuteReader();
					// Only the first row counts; with no rows the gauge shows 0 and an empty
					// description. Errors here are rethrown, not swallowed.
					while (rs.Read()) {
						desc = rs[0].ToString();
						percent = Convert.ToInt32(rs[1]);
						break;
					}
				}
			} catch { throw; }

			GasGauge gg = new GasGauge(criticalPercent, warningPercent, safePercent);
			Bitmap result = gg.DrawImage(gaugeWidth, gaugeHeight, percent, desc);

			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			result.Save(ms, ImageFormat.Png);
			result.Dispose();
			return ms.ToArray();
		}

		[OperationContract]
		public byte[] BuildBarChart(string sql, int width, int height) {
			backgroundColor = Color.Transparent; // OC-0034

            
			System.Collections.ArrayList descs = new System.Collections.ArrayList();
			System.Collections.ArrayList values = new System.Collections.ArrayList();
			BarChart bc = new BarChart();

			bc.Height = height;
			bc.Width = width;

			try {

				GetConnection();

				using (OleDbConnection cn = new OleDbConnection(QuabeRex.GetConStringUnprotect(connectionString))) {
					OleDbCommand cmd = new OleDbCommand(sql, cn);
					cmd.CommandTimeout = System.Int32.MaxValue;
					cn.Open();
					OleDbDataReader rs = cmd.ExecuteReader();
					// descs and values stay aligned by index; a value that does not parse as
					// decimal ends reading, and the chart shows only the rows before it.
					while (rs.Read()) {
						decimal value = decimal.Parse(rs[1].ToString());
						descs.Add(rs[0].ToString());
						values.Add(value);
					}
				}
			} catch {}

			bc.SurfaceAlphaTransparency = 0.4f;
            Bitmap result = bc.Draw(descs, values, false, Color.DarkBlue, backgroundColor, Color.Transparent);

			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			result.Save(ms, ImageFormat.Png);
			result.Dispose();
			return ms.ToArray();
		}

		[OperationContract]
		public string BuildGanttChart(string sql) {
			string result = "";
			string split = "";

			string time = "";
			string day = "";
			string month = "";
			string year = "";
			string description = "";
			try {

                GetConnection(); // OC-0063

				using (OleDbConnection cn = new OleDbConnection(QuabeRex.GetConStringUnprotect(connectionString))) {
					OleDbCommand cmd = new OleDbCommand(sql, cn);
					cmd.CommandTimeout = System.Int32.MaxValue;
					cn.Open();
					OleDbDataReader rs = cmd.ExecuteReader();
					// Columns 0 to 4 fill five '|'-joined lists, which are joined by '~' in column
					// order: two rows give "t1|t2~d1|d2~m1|m2~y1|y2~x1|x2". No rows give "~~~~".
					while (rs.Read()) {
						time += string.Format("{0}{1}", split, rs[0].ToString());
						day += string.Format("{0}{1}", split, rs[1].ToString());
						month += string.Format("{0}{1}", split, rs[2].ToString());
						year += string.Format("{0}{1}", split, rs[3].ToString());
						description += string.Format("{0}{1}", split, rs[4].ToString());
						if (split.Length == 0) split = "|";
					}
				}
			} catch {}

			return string.Format("{0}~{1}~{2}~{3}~{4}", time, day, month, year, description);
		}

		[OperationContract]
		public string BuildSilverlightBarChart(string sql) {
			string splitter = "";
			string descriptions = "";
			string values = "";

			try {
				GetConnection();

				using (OleDbConnection cn = new OleDbConnection(QuabeRex.GetConStringUnprotect(connectionString))) {
					OleDbCommand cmd = new OleDbCommand(sql, cn);
					cmd.CommandTimeout = System.Int32.MaxValue;
					cn.Open();
					OleDbDataReader rs = cmd.ExecuteReader();
					// Rows (A, 40) and (B, 75) give "A|B~40|75"; no rows give "~".
					while (rs.Read()) {
						descriptions += string.Format("{0}{1}", splitter, rs[0].ToString());
						values += string.Format("{0}{1}", splitter, rs[1].ToString());
						if (splitter.Length == 0) splitter = "|";
					}
				}
			} catch {}

			return string.Format("{0}~{1}", descriptions, values);
		}

		[OperationContract]
		public byte[] BuildLineChart(string rawDescriptions, string rawSql, int width, int height) {
			backgroundColor = Color.Transparent; // OC-0034

            // Queries and descriptions are '~'-separated and paired by index, one line each. Fewer
            // descriptions than queries throw, and the chart keeps the lines added before that.
            string[] sqlStrings = rawSql.Split('~');
			string[] descriptions = rawDescriptions.Split('~');
			LineChart lc = new LineChart();

			lc.Width = width - 10;
			lc.Height = height - 40;

			try {

				GetConnection();

				using (OleDbConnection cn = new OleDbConnection(QuabeRex.GetConStringUnprotect(connectionString))) {
					cn.Open();
					for (int index = 0; index < sqlStrings.Length; index++) {
						string sql = sqlStrings[index];
						LineSegment currentLine = new LineSegment();
						currentLine.Description = descriptions[index];
						// The colour comes from the count of lines already added, so each line
						// gets the next one.
						currentLine.ForeColor = lc.GetColor(lc.LineSegments.Count);
						OleDbCommand cmd = new OleDbCommand(sql, cn);
						cmd.CommandTimeout = System.Int32.MaxValue;
						OleDbDataReader rs = cmd.ExecuteReader();
						while (rs.Read()) {
							DataPoint dataPoint = new DataPoint();
							dataPoint.X = double.Parse(rs[0].ToString());
							dataPoint.Y = double.Parse(rs[1].ToString());
							currentLine.DataPoints.Add(dataPoint);
						}
						// All queries share one open connection, so each reader is closed before
						// the next command runs.
						rs.Close();
						lc.LineSegments.Add(currentLine);
					}
				}
			} catch {}

			Bitmap result = lc.Draw(false, Color.DarkBlue, backgroundColor, Color.Transparent);

			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			result.Save(ms, ImageFormat.Png);
			result.Dispose();
			return ms.ToArray();
		}

		[OperationContract]
		public byte[] BuildPieChartImage(int width, int height, float surfaceAlphaTransparency, string sql) {
			PieChart pc = new PieChart(width - 10, height - 40, "", 20, 20, Color.Transparent, surfaceAlphaTransparency);
			try {
				GetConnection();

				using (OleDbConnection cn = new OleDbConnection(QuabeRex.GetConStringUnprotect(connectionString))) {
					OleDbCommand cmd = new OleDbCommand(sql, cn);
					cmd.CommandTimeout = System.Int32.MaxValue;
					cn.Open();
					OleDbDataReader rs = cmd.ExecuteReader();
					int index = 0;

					while (rs.Read()) {
						// Column 1 gives both the parsed slice value and its text, column 0 gives
						// the label, and colours follow the row index.
						pc.Items.Add(new PieChartItem(double.Parse(rs[1].ToString()), PieChart.GetColor(index), rs[0].ToString(), rs[1].ToString(), 0));
						index++;
					}
				}
			} catch {}

			// Renders even after a failed query, returning an empty chart rather than an error.
			pc.Render(true);

			return pc.DisplayImage();
		}

		[OperationContract]
		public string BuildDetails(string sql) {
			
			string result = "";
			string split = "";

			try {
				GetConnection();

				using (OleDbConnection cn = new OleDbConnection(QuabeRex.GetConStringUnprotect(connectionString))) {
					OleDbCommand cmd = new OleDbCommand(sql, cn);
					cmd.CommandTimeout = System.Int32.MaxValue;
					cn.Open();
					OleDbDataReader rs = cmd.ExecuteReader();
					while (rs.Read()) {
						result += split;

						string description = "";
						// Every column except one named ID, in any case, is trimmed and joined by
						// '|'; description serves only as that separator, and rows are joined by
						// '~'. Columns ID, Name, Size with rows (7, " a ", 3) and (8, "b", 5) give
						// "a|3~b|5".
						for (int index = 0; index < rs.FieldCount; index++) 
                            if (rs.GetName(index).ToUpper() != "ID") {  //OC-0055 _1
                            result += string.Format("{0}{1}", description, rs[index].ToString().Trim());
								if (description.Length == 0) description = "|";
							}

						if (split.Length == 0) split = "~";
					}
				}
			} catch {}
			return string.Format("{0}", result);
		}

		/// <summary>
		/// Returns the scalar cast to int, or 0 when the query fails or yields null or a non-int
		/// value, since the failing cast is swallowed.
		/// </summary>
		private int GetPercentValue(string sql) {
			int result = 0;

			try {
				GetConnection();
				using (OleDbConnection cn = new OleDbConnection(QuabeRex.GetConStringUnprotect(connectionString))) {
					OleDbCommand cmd = new OleDbCommand(sql, cn);
					cmd.CommandTimeout = System.Int32.MaxValue;
					cn.Open();
					result = (int) cmd.ExecuteScalar();
				}
			} catch {}

			return result;
		}

		/// <summary>
		/// Prefers the session's connectString and falls back to the read-only string from QuabeRex
		/// when it is missing or empty; this needs a current session.
		/// </summary>
		private void GetConnection() {
			connectionString = (string) HttpContext.Current.Session["connectString"];

			if (connectionString == null || connectionString.Length == 0) {
				connectionString = QuabeRex.GetReadonlyConString;
			} 
		}

		/// <summary>
		/// Returns an empty string when the node lacks the attribute.
		/// </summary>
		private string GetNodeString(XmlNode node, string attributeName) {
			string value = "";
			if (node.Attributes[attributeName] != null) value = node.Attributes[attributeName].Value;
			return value;
		}

		private int GetNodeInteger(XmlNode node, string attributeName) {
			int value = 0;
			if (node.Attributes[attributeName] != null) value = ParseInt(node.Attributes[attributeName].Value);
			return value;
		}

		private int ParseInt(string value) {
			int result = -1;
			bool success = int.TryParse(value, out result);
			return result;
		}

	}
}
