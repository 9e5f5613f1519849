/*
 * Runs one stored report by its number and saves what the report page returns. Page_Load drives
 * the whole flow. LoadSessionState must run first to set m_iReport. Then LoadDBInfo loads the
 * report record and fills the email, file name and extension fields that the save and email steps
 * read later. The report URL is requested with RunReport and Scheduled=Yes added to it. The
 * returned text is saved as a .htm file for HTML output and as a .log file otherwise. When any
 * recipient list has entries, an email with a link or an attachment is sent. Any exception is
 * written into the response.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Linq;

using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using System.IO;
using System.Data.SqlClient;
using SolneNix.Utility;
using DorteRen.Database;
using DorteRen.Utility;
using DorteRen.Web;

namespace SolneNix.Web
{
	public partial class Report_Exec : System.Web.UI.Page
	{
		/// <summary>
		/// A value of -1 means there is no usable report number, and Page_Load skips the whole run
		/// in that case.
		/// </summary>
		private int m_iReport = -1;
		private string m_sURL = "";
		private string m_sOptions = "";
		private ReportItem ri = null;
		private bool m_bEmail = false;
		private string m_EmailSubject = "";
		private string m_EmailBody = "";
		private bool m_bLink = true;
		private string m_sReportName = "";
		private string m_sFileName = "";
		/// <summary>
		/// LoadDBInfo overwrites this with the record's outputType, turning EXCEL into XLS and HTML
		/// into HTM.
		/// </summary>
		private string m_sExt = ".HTM";
        /// <summary>
        /// These three lists stay null until LoadDBInfo parses the comma-separated EmailTo, EmailCc
        /// and EmailBcc values.
        /// </summary>
        private List<string> m_EmailToLine;
        private List<string> m_EmailCcLine;
        private List<string> m_EmailBccLine;

        private ReportListDatabase oDB = null;
		private void Page_Load(object sender, System.EventArgs e)
		{
			try 
			{
				LoadSessionState();

				if (m_iReport > -1)
				{
					if (LoadDBInfo()) 
					{

						// get entire HTML output from processing the 4x report
                        ServicePointManager.Expect100Continue = true;
                        // ServicePointManager is process-wide, and the |= adds TLS 1.1 and 1.2 to
                        // the protocols already enabled without removing any of them.
                        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
						WebRequest webrequest;
						WebResponse webresp ;
						StreamReader readStream;

                        string sURL = ri.URL;
                        if (sURL.IndexOf("?") == -1) sURL += "?";
                        else sURL += "&";

                        sURL = sURL + "RunReport=" + ri.ID.ToString() + "&Scheduled=Yes";
                        webrequest = WebRequest.Create(sURL);

						// A non-empty UID value switches the request to the LoginInfo account;
						// otherwise it uses the process's default network credentials.
						string sAdmin = SolneNix.Utility.Web.GetDataFromPage(this.Page,"UID");
						if (sAdmin != null && sAdmin.Length > 0) 
						{
							webrequest.Credentials = new NetworkCredential(LoginInfo.User,LoginInfo.Password,LoginInfo.Domain);
						}
						else webrequest.Credentials = CredentialCache.DefaultNetworkCredentials;

						// A timeout of -1 means infinite, so a long-running report blocks this
						// request until it finishes.
						webrequest.Timeout = -1;
						webresp = webrequest.GetResponse();

						// read HTML from report
						readStream = new StreamReader(webresp.GetResponseStream());
						string sOut = readStream.ReadToEnd();
						readStream.Close();
						webresp.Close();
                        string sFilePath = "";
                        string sURLPath = "";
                        // read these 2 entries from web.config; otherwise, defaults to 
                        // files folder under application and requires it to be writeable
                        if (System.Configuration.ConfigurationManager.AppSettings["ReportUrlLocation"] != null)
                        {
                            sFilePath = System.Configuration.ConfigurationManager.AppSettings["ReportFileLocation"];
                            sURLPath = System.Configuration.ConfigurationManager.AppSettings["ReportUrlLocation"];
                        }
                        if (sFilePath == null || sFilePath.Length == 0)
                        {
                            sURLPath = Request.Url.AbsoluteUri;
                            if (sURLPath.IndexOf("?") >= 0) sURLPath = sURLPath.Substring(0, sURLPath.IndexOf("?"));
                            if (sURLPath.IndexOf("/") >= 0) sURLPath = sURLPath.Substring(0, sURLPath.LastIndexOf("/"));
                            sURLPath += "/files/";
                            sFilePath = Server.MapPath("files") + "\\";
                        }

                        if (ri.Items["outputType"] == "HTML")
						{
							// GetPathInFolder throws if the stored file name resolves outside
							// sFilePath, and the catch below reports that error.
							string sOutFile = GetPathInFolder(sFilePath, ri.Items["filename"] + ".htm");
							StreamWriter oWrite = File.CreateText(sOutFile);
							oWrite.WriteLine(sOut);
							oWrite.Close();

							// The saved HTML is echoed to the response only when an rf query value
							// is present.
							if (Request.QueryString["rf"] != null)
								Response.WriteFile(sOutFile);
							else 
							{
							}

						}
						else // default to log for non-HTML output format
						{
							string sOutFile = GetPathInFolder(sFilePath, ri.Name + ".log");
							StreamWriter oWrite = File.CreateText(sOutFile);
							oWrite.WriteLine(sOut);
							oWrite.Close();
							Response.WriteFile(sOutFile);
						}

						// email the report
						if (m_bEmail)
						{
                            // The CC and BCC lists, and a non-empty To list, are assigned only
                            // when they have entries, so empty lists leave the mail object's own
                            // values unchanged.
                            MPEmail oMail = new MPEmail(oDB);
                            if (m_EmailToLine != null && m_EmailToLine.Any())
                            {
                                oMail.To = m_EmailToLine;
                            }

                            if(m_EmailCcLine != null && m_EmailCcLine.Any())
                            {
                                oMail.CC = m_EmailCcLine;
                            }

                            if(m_EmailBccLine != null && m_EmailBccLine.Any())
                            {
                                oMail.BCC = m_EmailBccLine;
                            }

                            if (m_EmailSubject != null && m_EmailSubject.Trim().Length > 0)
							{
								oMail.Subject = m_EmailSubject;
							}
							else 
							{
								oMail.Subject = "Contoso's " + m_sReportName + " Report";
							}

							// The link body uses sURLPath, so it depends on the folder resolution
							// done above.
							if (m_bLink)
							{
								string sPageURL = Request.Url.AbsoluteUri;
								if (sPageURL.IndexOf("?") >= 0) sPageURL = sPageURL.Substring(0,sPageURL.IndexOf("?"));
								sPageURL = sPageURL.Substring(0,sPageURL.LastIndexOf("/"));
								if (m_EmailBody.Length > 0)
									oMail.Body = m_EmailBody;
								else
									oMail.Body = "The report " + m_sReportName + " is available at " + sURLPath + m_sFileName + "." + m_sExt;
							}
							else 
							{
								oMail.Body = "Attached is the report " + m_sReportName + ".";
								oMail.Attachment = GetPathInFolder(sFilePath, m_sFileName+"."+m_sExt);
							}
							oMail.Send(); 
						}
					}
					else Response.Write("Report number being scheduled does not exist in the database or is corrupt.  Number = " + m_iReport.ToString());
				}
				else 
				{
					Response.Write("Invalid or missing RunReport number.");
				}
			}
			catch (Exception eX) 
			{
				Response.Write("Error with page " + eX.Message + " " + eX.StackTrace);
				if (eX.InnerException != null) 
				{
					Response.Write("Inner exception = " + eX.InnerException.Message + " " + eX.InnerException.StackTrace);
				}
			}

		}

		/// <summary>
		/// Returns true only when the record exists and has a non-empty URL. The connection string
		/// comes from the session and falls back to LDMS.ConnectionString.
		/// </summary>
		private bool LoadDBInfo() 
		{
			bool bExist = false;

			string sConnect = (string)Session["connectString"];
			if (sConnect == null || sConnect.Length == 0) sConnect = LDMS.ConnectionString;

			oDB = new ReportListDatabase(sConnect);

			ri = oDB.GetReport(m_iReport);
			if (ri != null) 
			{
				m_sURL = ri.URL;
				if (m_sURL.Length > 0) 
				{
					m_sOptions = ri.EncodedParameters();
                    m_EmailToLine = SplitMultipleRecipients(Server.UrlDecode(ri.Items["EmailTo"])).ToList();
                    m_EmailCcLine = SplitMultipleRecipients(Server.UrlDecode(ri.Items["EmailCc"])).ToList();
                    m_EmailBccLine = SplitMultipleRecipients(Server.UrlDecode(ri.Items["EmailBcc"])).ToList();

                    m_EmailSubject = Server.UrlDecode(ri.Items["EmailSubject"]);
					m_EmailBody = Server.UrlDecode(ri.Items["EmailBody"]);
					// Because && binds tighter than ||, this is true when any one of the three
					// lists has entries.
					m_bEmail = m_EmailToLine != null && m_EmailToLine.Any() || m_EmailCcLine != null && m_EmailCcLine.Any() || m_EmailBccLine != null && m_EmailBccLine.Any();

                    m_sFileName = ri.Items["filename"];
					m_sReportName = ri.Name;

					// convert for "Link" checkbox = true or false
					string sLink = ri.Items["EmailType"];

					// The comparison upper-cases the value first, so "link" and "Link" both select
					// link mode.
					m_bLink = sLink.ToUpper() == "LINK";
					m_sExt = ri.Items["outputType"];
					if (m_sExt == "EXCEL") m_sExt = "XLS";
					else if (m_sExt == "HTML") m_sExt = "HTM";

					bExist = true;
				}
				else 
				{

					Response.Write("The URL is missing from the database.\r\n");
				}
			}
			return bExist;
		}

        /// <summary>
        /// Adding "x" and taking the directory name turns a folder that ends in a separator into
        /// its full path. For example, with "C:\app\files\" and the name "..\web.config", sFull
        /// becomes "C:\app\web.config", which fails the prefix check and throws.
        /// </summary>
        private static string GetPathInFolder(string sFolder, string sName)
        {
            string sBase = Path.GetDirectoryName(Path.GetFullPath(sFolder + "x"));
            if (!sBase.EndsWith(Path.DirectorySeparatorChar.ToString())) sBase += Path.DirectorySeparatorChar;
            string sFull = Path.GetFullPath(sFolder + sName);
            if (!sFull.StartsWith(sBase, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The report file name points outside the report folder: " + sName);
            return sFull;
        }

        /// <summary>
        /// The input must not be null. Empty entries are dropped but spaces are kept, so "a@x,,b@x"
        /// gives two entries and "a, b" gives "a" and " b".
        /// </summary>
        public static IEnumerable<string> SplitMultipleRecipients(string inputString)
        {
            char[] delimiters = new char[] { ',' };
            return inputString.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
        }

        private void LoadSessionState()
		{
			string qsRptNum = "";
			qsRptNum = SolneNix.Utility.Web.GetDataFromPage(this.Page,"RunReport");
			try 
			{
				// Convert.ToInt32 returns 0 for a null string and throws for text that is not a
				// number or is out of range. So only those failures fall to -1, and a missing
				// value becomes report 0.
				m_iReport = Convert.ToInt32(qsRptNum);
			} 
			catch 
			{
				m_iReport = -1;
			}
		}


		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent attaches Page_Load to the Load event before base.OnInit runs.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion



	}
}
