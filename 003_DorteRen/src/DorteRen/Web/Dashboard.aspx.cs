/*****************************************************************/
/*   Dashboard.aspx.cs                                           */
/*****************************************************************/
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using DorteRen;
using DorteRen.Database;
using DorteRen.ERP;
using System.Text;
using System.Security.Cryptography;
using System.Drawing;

namespace DorteRen.Web
{
    public partial class Dashboard : System.Web.UI.Page
    {
        /// <summary>
        /// Set by GetConnection at the start of each request; every ReportSDatabase and OLE DB
        /// connection on the page is built from it, so it must be filled before LoadDashboard runs.
        /// </summary>
        private string connectionString = "";
        /// <summary>
        /// 1-based number of the box being built; it goes into the Box{n} element ids, image file
        /// names, hidden inputs and iframe ids. After LoadDashboard it is one past the last box,
        /// and GenerateScript relies on that.
        /// </summary>
        private int reportCounter = 1;

        /// <summary>
        /// Database handle used by the query-name helpers; BuildMultiCoreSQL casts it to
        /// SingleDatabase before wrapping it in MultiCoreDB.
        /// </summary>
        ReportSDatabase m_db = null;
        /// <summary>
        /// Search text for FixUpNotLike; the table name follows directly after the trailing space,
        /// which is where that method inserts its alias.
        /// </summary>
        const string m_sNotLikeFind = "NOT IN (SELECT Computer_Idn FROM ";

        /// <summary>
        /// Comma-separated entry ids; when non-empty, BuildMultiCoreSQL builds one query per entry
        /// and joins them with UNION.
        /// </summary>
        string m_sMultiCore = null;
        /// <summary>
        /// Clause fragments that ModifySQL splices into a query, separated by \r, one piece per
        /// output query. The Select list sets how many copies are made, so the From, Where and
        /// Order by lists need at least as many pieces.
        /// </summary>
        string m_sSelectAdd = "";
        string m_sFromAdd = "";
        string m_sWhereAdd = "";
        string m_sOrderbyAdd = "";
        /// <summary>
        /// ModifySQL strips newlines from these combo fragments but splices none of them into the
        /// SQL.
        /// </summary>
        string m_sSelectComboAdd = "";
        string m_sFromComboAdd = "";
        string m_sWhereComboAdd = "";
        string m_sOrderbyComboAdd = "";
        /// <summary>
        /// When the alias is non-empty, ModifySQL rewrites "alias." prefixes in the where fragment
        /// to the alias that the query actually gives to m_sTableName, as found by FindAlias.
        /// </summary>
        string m_sTableAlias = "";
        string m_sTableName = "";
        /// <summary>
        /// Holds text: ModifySQL appends the order-by column count of the last fragment as digits,
        /// so two calls that each sort on two columns leave "22".
        /// </summary>
        string m_iSortCols = "";

        /// <summary>
        /// Runs on every request. The connection is resolved first because LoadDashboard needs it,
        /// and GenerateScript must come last because it reads the final reportCounter.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            GetConnection();
            ReportSDatabase db = new ReportSDatabase(connectionString);

            LoadDashboard();
            GenerateScript();
        }

        /// <summary>
        /// Loads the report named "Dashboard", whose ReportText is XML. The value attributes of its
        /// Name and Description children fill the title and subtitle. Each SubReport element
        /// becomes an absolutely positioned div with a move handle, content chosen by its Type, and
        /// four hidden layout inputs. When no such report exists, the page renders no boxes.
        /// </summary>
        private void LoadDashboard()
        {
            ReportSDatabase db = new ReportSDatabase(connectionString);

            ReportSItem dashboard = db.GetReport("Dashboard");
            if (dashboard != null)
            {
                XmlDocument xmlDoc = new XmlDocument();
                // LoadXml throws on malformed text, and nothing here catches it, so the whole
                // request fails.
                xmlDoc.LoadXml(dashboard.ReportText);

                // SelectSingleNode with a bare name matches only direct children of the root
                // element.
                XmlNode titleNode = xmlDoc.DocumentElement.SelectSingleNode("Name");
                if (titleNode != null)
                    ReportTitleLiteral.Text = GetNodeString(titleNode, "value");

                XmlNode subTitleNode = xmlDoc.DocumentElement.SelectSingleNode("Description");
                if (subTitleNode != null)
                    ReportSubTitleLiteral.Text = GetNodeString(subTitleNode, "value");

                // Get the  reports
                XmlNodeList reportList = xmlDoc.GetElementsByTagName("SubReport");
                // GetElementsByTagName finds SubReport elements at any depth in document order, so
                // box numbers follow their order in the XML.
                foreach (XmlNode reportNode in reportList)
                {
                    string reportName = GetNodeString(reportNode, "Name");
                    string reportDescription = GetNodeString(reportNode, "Description");
                    // A missing position or size attribute becomes 0 through GetNodeInteger, so a
                    // SubReport with no Width renders a 0 px wide box.
                    int reportLeft = GetNodeInteger(reportNode, "Left");
                    int reportTop = GetNodeInteger(reportNode, "Top");
                    int reportWidth = GetNodeInteger(reportNode, "Width");
                    int reportHeight = GetNodeInteger(reportNode, "Height");
                    string reportType = GetNodeString(reportNode, "Type");

                    StringBuilder boxContents = new StringBuilder();
                    // The Box{n} id pairs with the Box{n}Left/Top/Width/Height inputs and with the
                    // RetrieveLocation('Box{n}') call that GenerateScript emits.
                    boxContents.AppendFormat("<div class='drsElement' id='Box{0}' ", reportCounter);
                    boxContents.AppendFormat("style='left: {0}px; top: {1}px; width: {2}px; height: {3}px; ", reportLeft, reportTop, reportWidth, reportHeight);
                    boxContents.Append("background: #CDF; text-align: center;'>");
                    boxContents.AppendFormat("<div class='drsMoveHandle'>{0}</div>", reportName);

                    System.Drawing.Color c = System.Drawing.Color.FromArgb(13496320);
                    c = System.Drawing.Color.Transparent;

                    // imageRoot is the relative URL without an extension, and imagePath is the
                    // physical .png file. The fresh GUID gives each request its own file, so two
                    // requests do not overwrite each other's image.
                    string imageRoot = string.Format("files/Report{0}-{1}", reportCounter, Guid.NewGuid().ToString().Replace("-", ""));
                    string imagePath = Server.MapPath(imageRoot + ".png");
                    // Type matching is case-sensitive; any other value leaves the box with only
                    // its move handle.
                    switch (reportType)
                    {
                        case "BarChart":
                            ArrayList barNames = new ArrayList();
                            ArrayList barValues = new ArrayList();
                            BarChart bar = new BarChart();

                            // Every ReportValue child runs its own query, and the rows from all of
                            // them are appended in order into the same two lists.
                            for (int i = 0; i < reportNode.ChildNodes.Count; i++)
                            {
                                if (reportNode.ChildNodes[i].Name == "ReportValue")
                                {
                                    string sql = GetNodeString(reportNode.ChildNodes[i], "Sql");
                                    try
                                    {
                                        // The stored connection string is passed through
                                        // QuabeRex.GetConStringUnprotect before OLE DB uses it.
                                        // The using block closes the connection even when reading
                                        // throws.
                                        using (OleDbConnection con = new OleDbConnection(SolneNix.QuabeRex.QuabeRex.GetConStringUnprotect(connectionString)))
                                        {
                                            OleDbCommand cmd = new OleDbCommand(sql, con);
                                            // Lets the command run for up to Int32.MaxValue
                                            // seconds instead of the provider's default timeout.
                                            cmd.CommandTimeout = Int32.MaxValue;
                                            con.Open();
                                            OleDbDataReader dr = cmd.ExecuteReader();
                                            while (dr.Read())
                                            {
                                                // Column 0 is the label and column 1 the value,
                                                // parsed with the current culture. A NULL turns into
                                                // "" through ToString, which makes decimal.Parse
                                                // throw; rows read before that point stay in the
                                                // lists.
                                                decimal barValue = decimal.Parse(dr[1].ToString());
                                                barNames.Add(dr[0].ToString());
                                                barValues.Add(barValue);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // The failure is traced and a notice is added to the box,
                                        // but the chart is still drawn from whatever rows were
                                        // collected. Each failing query adds its own notice.
                                        Trace.Warn("Dashboard", "Report data could not be loaded: " + reportName, ex);
                                        boxContents.Append("<div>Some data for this report could not be loaded.</div>");
                                    }
                                }
                            }

                            bar.SurfaceAlphaTransparency = .4f;
                            // Both colour arguments after DarkBlue end up as Color.Transparent,
                            // because c was reassigned just above.
                            bar.DrawBarGraph(imagePath, barNames, barValues, false, Color.DarkBlue, c, System.Drawing.Color.Transparent);

                            // The src is the relative imageRoot plus ".png", which is the same
                            // file that DrawBarGraph wrote to imagePath.
                            boxContents.AppendFormat("<img src='{0}.png' border='0' style='padding-top:4px;' />", imageRoot);
                            break;
                        case "GasGauge":
                            // These defaults apply only when there is no GasGauge child element.
                            // When that element exists, each attribute it lacks becomes 0, because
                            // GetNodeInteger returns 0 for a missing attribute.
                            int criticalPercent = 20;
                            int warningPercent = 40;
                            int safePercent = 80;
                            int gaugeWidth = 128;
                            int gaugeHeight = 128;
                            int reportPercent = 0;

                            // When there are several ReportValue children, the last one's
                            // percentage wins; a failing query contributes 0.
                            for (int i = 0; i < reportNode.ChildNodes.Count; i++)
                            {
                                if (reportNode.ChildNodes[i].Name == "GasGauge")
                                {
                                    criticalPercent = GetNodeInteger(reportNode.ChildNodes[i], "CriticalPercent");
                                    warningPercent = GetNodeInteger(reportNode.ChildNodes[i], "WarningPercent");
                                    safePercent = GetNodeInteger(reportNode.ChildNodes[i], "SafePercent");
                                    gaugeWidth = GetNodeInteger(reportNode.ChildNodes[i], "Width");
                                    gaugeHeight = GetNodeInteger(reportNode.ChildNodes[i], "Height");
                                }
                                else if (reportNode.ChildNodes[i].Name == "ReportValue")
                                {
                                    string sql = GetNodeString(reportNode.ChildNodes[i], "Sql");
                                    reportPercent = GetPercentValue(sql);
                                }
                            }
                            boxContents.Append(BuildGasGauge(criticalPercent, warningPercent, safePercent, gaugeWidth, gaugeHeight, reportPercent));
                            break;
                        case "PieChart":
                            // The chart is sized to fit below the move handle. For example, a
                            // 300x250 box gives a 290x210 chart.
                            PieChart chart = new PieChart(reportWidth - 10, reportHeight - 40, imagePath, 20, 20, System.Drawing.Color.Transparent, 1.0f);
                            for (int i = 0; i < reportNode.ChildNodes.Count; i++)
                            {
                                if (reportNode.ChildNodes[i].Name == "ReportValue")
                                {
                                    string sql = GetNodeString(reportNode.ChildNodes[i], "Sql");
                                    try
                                    {
                                        using (OleDbConnection con = new OleDbConnection(SolneNix.QuabeRex.QuabeRex.GetConStringUnprotect(connectionString)))
                                        {
                                            OleDbCommand cmd = new OleDbCommand(sql, con);
                                            cmd.CommandTimeout = Int32.MaxValue;
                                            con.Open();
                                            OleDbDataReader dr = cmd.ExecuteReader();
                                            // The colour index restarts at 0 for each ReportValue
                                            // query, so slices from different queries reuse the
                                            // same colours.
                                            int colorInt = 0;
                                            while (dr.Read())
                                            {
                                                // Column 1 is parsed with double.Parse for the slice
                                                // size, and its raw text is also passed as the
                                                // displayed value; column 0 is the label.
                                                chart.Items.Add(new PieChartItem(double.Parse(dr[1].ToString()), PieChart.GetColor(colorInt), dr[0].ToString(), dr[1].ToString(), 0.0F));
                                                colorInt++;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.Warn("Dashboard", "Report data could not be loaded: " + reportName, ex);
                                        boxContents.Append("<div>Some data for this report could not be loaded.</div>");
                                    }
                                }
                            }

                            // Render must run before SaveImage so that the saved file contains the
                            // drawn slices.
                            chart.Render(false);
                            chart.SaveImage(imagePath);

                            boxContents.AppendFormat("<img src='{0}.png' border='0' style='padding-top:4px;' />", imageRoot);
                            break;
                        case "Report":
                            // reportCounter has not been incremented yet, so the iframe id
                            // Box{n}Frame matches this box.
                            boxContents.Append(BuildReport(reportName, reportHeight));
                            break;
                    }

                    boxContents.Append("</div>");

                    // The hidden inputs are added to the placeholder before the box literal is
                    // added below, so they come first in the output, and they use the current
                    // reportCounter.
                    GenerateFormElements(reportLeft, reportTop, reportWidth, reportHeight);

                    // Incrementing here is safe because every string for this box has already been
                    // built.
                    reportCounter++;
                    ReportPlaceHolder.Controls.Add(new LiteralControl(boxContents.ToString()));
                }
            }
        }

        /// <summary>
        /// Returns an img tag for the cached gauge. GasGauge.Draw gives a relative images/ path
        /// whose name encodes all parameters, so the same gauge is reused across requests.
        /// </summary>
        private string BuildGasGauge(int criticalPercent, int warningPercent, int safePercent, int gaugeWidth, int gaugeHeight, int reportPercent)
        {
            GasGauge gauge = new GasGauge(criticalPercent, warningPercent, safePercent);

            string imagePath = gauge.Draw(gaugeWidth, gaugeHeight, reportPercent);
            return string.Format("<img src='{0}' border='0' />", imagePath);
        }

        /// <summary>
        /// Looks up the named report, replaces the [ID] token in its URL with the report's id and
        /// swaps frame pages for the pages that run the report directly. The iframe is the box
        /// height minus 30, so a 300 px box gets a 270 px frame. If the report is missing, it
        /// returns "" and the box shows only its handle.
        /// </summary>
        private string BuildReport(string reportName, int height)
        {
            string report = "";

            ReportSDatabase db = new ReportSDatabase(connectionString);
            ReportSItem rSItem = db.GetReport(reportName);
            int reportHeight = height - 30;

            if (rSItem != null)
            {
                string reportURL = (rSItem.URL).Replace("[ID]", rSItem.ID.ToString());
                // These replacements are independent of each other: "Report_Wrapper_Frame.aspx" is
                // not part of "Report_Wrapper_Frame2.aspx", so their order does not matter.
                reportURL = reportURL.Replace("Report_Wrapper_Frame.aspx", "MP_Report_Run.aspx");
                reportURL = reportURL.Replace("Report_Wrapper_Frame2.aspx", "MP_Report_Run2.aspx");
                reportURL = reportURL.Replace("MP_SummaryFrame.aspx", "MP_SummaryShowComputers.aspx");
                reportURL = reportURL.Replace("MP_QRFrame.aspx", "MP_QueryReport.aspx");

                report = string.Format("<iframe id='Box{0}Frame' src='{1}' style='width: 100%; height: {2}px;'></iframe>", reportCounter, reportURL, reportHeight);
            }

            return report;
        }

        /// <summary>
        /// Writes the box's layout from the XML into hidden inputs Box{n}Left, Top, Width and
        /// Height. They have an id but no name attribute, so a form post does not include them.
        /// </summary>
        private void GenerateFormElements(int left, int top, int width, int height)
        {
            StringBuilder formElements = new StringBuilder();

            formElements.AppendFormat("<input type='hidden' id='Box{0}Left' value='{1}' />", reportCounter, left);
            formElements.AppendFormat("<input type='hidden' id='Box{0}Top' value='{1}' />", reportCounter, top);
            formElements.AppendFormat("<input type='hidden' id='Box{0}Width' value='{1}' />", reportCounter, width);
            formElements.AppendFormat("<input type='hidden' id='Box{0}Height' value='{1}' />", reportCounter, height);

            ReportPlaceHolder.Controls.Add(new LiteralControl(formElements.ToString()));
        }

        /// <summary>
        /// Emits a window.onload handler that calls Initialize and then RetrieveLocation for boxes
        /// 1 to reportCounter - 1; with three boxes the counter is 4 and the loop covers Box1 to
        /// Box3. It is registered once under the key "DragResize" with script tags added, and
        /// assigning window.onload replaces any earlier handler.
        /// </summary>
        private void GenerateScript()
        {
            StringBuilder javaScript = new StringBuilder("window.onload = function() {\r\n Initialize();\r\n");
            for (int i = 1; i < reportCounter; i++)
                javaScript.AppendFormat("RetrieveLocation('Box{0}');\r\n", i);
            javaScript.Append("}\r\n");

            ClientScriptManager cs = Page.ClientScript;
            cs.RegisterClientScriptBlock(this.GetType(), "DragResize", javaScript.ToString(), true);
        }

        /// <summary>
        /// Returns the attribute's text, or "" when the node has no attribute of that name.
        /// </summary>
        private string GetNodeString(XmlNode node, string attributeName)
        {
            string returnValue = "";

            if (node.Attributes[attributeName] != null)
                returnValue = node.Attributes[attributeName].Value;

            return returnValue;
        }

        /// <summary>
        /// Returns 0 when the attribute is absent; otherwise the result of ParseInt.
        /// </summary>
        private int GetNodeInteger(XmlNode node, string attributeName)
        {
            int returnValue = 0;

            if (node.Attributes[attributeName] != null)
                returnValue = ParseInt(node.Attributes[attributeName].Value);

            return returnValue;
        }

        /// <summary>
        /// Reads the first column of the first row and converts it with Convert.ToInt32. No rows
        /// (null) gives 0, and a decimal 42.5 rounds to the even 42. Any exception, including a
        /// DBNull value or a failed connection, is swallowed and also gives 0.
        /// </summary>
        private int GetPercentValue(string sql)
        {
            int returnValue = 0;
            try
            {
                using (OleDbConnection conn = new OleDbConnection(SolneNix.QuabeRex.QuabeRex.GetConStringUnprotect(connectionString)))
                {
                    OleDbCommand cmd = new OleDbCommand(sql, conn);
                    cmd.CommandTimeout = Int32.MaxValue;
                    conn.Open();
                    returnValue = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            catch { }

            return returnValue;
        }

        /// <summary>
        /// A name such as "Team\Disk usage" is split at the last backslash: "Team" is resolved to a
        /// console user and "Disk usage" is the query name. Without a backslash, the public console
        /// user is used. An unknown user, an empty query name (trailing backslash) or an empty
        /// final SQL throws.
        /// </summary>
        private string GetQuerySql(string queryName)
        {
            int iUserIdn = m_db.GetConsoleUserIdnPublic();
            string sQueryName = queryName;
            if (queryName.LastIndexOf("\\") > -1)
            {
                iUserIdn = m_db.GetConsoleUserIdn(queryName.Substring(0, queryName.LastIndexOf("\\")));
                sQueryName = queryName.Substring(queryName.LastIndexOf("\\") + 1);
            }
            if (iUserIdn == SolneNix.QuabeRex.QuabeRex.NOT_EXIST) throw new Exception("GetQueryResults: Could not get user for query names = " + queryName + " ");
            if (sQueryName == null || sQueryName.Length == 0) throw new Exception("GetQueryResults: No query for name=" + queryName);

            string sSQL = m_db.GetQuerySQL(iUserIdn, sQueryName);
            sSQL = BuildMultiCoreSQL(sSQL);
            if (sSQL.Length == 0) throw new Exception("GetQueryResults: Query name= " + queryName + " does not exist or has no QuerySQL.  Please view properties of it manually in the console.");

            return sSQL;
        }

        /// <summary>
        /// Resolves the user and query name the same way as GetQuerySql, but runs the final SQL
        /// through Get_TableValues and returns the rows.
        /// </summary>
        private DataTable GetQueryResults(string queryName)
        {
            int iUserIdn = m_db.GetConsoleUserIdnPublic();
            string sQueryName = queryName;
            if (queryName.LastIndexOf("\\") > -1)
            {
                iUserIdn = m_db.GetConsoleUserIdn(queryName.Substring(0, queryName.LastIndexOf("\\")));
                sQueryName = queryName.Substring(queryName.LastIndexOf("\\") + 1);
            }
            if (iUserIdn == SolneNix.QuabeRex.QuabeRex.NOT_EXIST) throw new Exception("GetQueryResults: Could not get user for query names = " + queryName + " ");
            if (sQueryName == null || sQueryName.Length == 0) throw new Exception("GetQueryResults: No query for name=" + queryName);

            string sSQL = m_db.GetQuerySQL(iUserIdn, sQueryName);
            sSQL = BuildMultiCoreSQL(sSQL);
            if (sSQL.Length == 0) throw new Exception("GetQueryResults: Query name= " + queryName + " does not exist or has no QuerySQL.  Please view properties of it manually in the console.");

            return m_db.Get_TableValues(sSQL);
        }

        //---------------------------------------------------------------------
        private string BuildMultiCoreSQL(string sSQLOrg)
        {
            if (m_sMultiCore != null && m_sMultiCore.Length > 0)
            {
                DorteRen.Database.SingleDatabase db = m_db as DorteRen.Database.SingleDatabase;
                DorteRen.ERP.MultiCoreDB mcdb = new DorteRen.ERP.MultiCoreDB(ref db);
                string sSQLNew = "";
                // The split does not trim, so "1, 2" passes " 2" to GetMultiCoreEntry.
                string[] sIdns = m_sMultiCore.Split(",".ToCharArray());
                if (sIdns != null)
                {
                    for (int k = 0; k < sIdns.Length; k++)
                    {   //must match this console's server and database when prior one was the user default
                        MultiCoreEntry mce = mcdb.GetMultiCoreEntry(sIdns[k]);
                        if (mce != null)
                        {
                            // ModifySQL runs once per entry, so m_iSortCols gains one count for
                            // each entry.
                            string s = ModifySQL(sSQLOrg);
                            if (s != null && s.Length > 0)
                            {
                                //no need to substitute for main console (faster)
                                if (mce.Server.ToUpper() == DorteRen.Database.LDMS.Server.ToUpper()
                                        && mce.Database.ToUpper() == DorteRen.Database.LDMS.DB.ToUpper())
                                {
                                    //dont substitute
                                }
                                else
                                    s = ReplaceTable(s, mce.AddDBInfo, null);

                                //combine them
                                if (sSQLNew.Length > 0)
                                {
                                    // Only the last part may keep an ORDER BY in a UNION, so the
                                    // text from the first " ORDER BY " of what has been collected
                                    // so far is cut off before the next part is added.
                                    if (sSQLNew.IndexOf(" ORDER BY ") > -1)
                                        sSQLNew = sSQLNew.Substring(0, sSQLNew.IndexOf(" ORDER BY "));
                                    sSQLNew = sSQLNew + " UNION " + s;
                                }
                                else sSQLNew = s;
                            }
                        }
                        if (sSQLNew != null)
                            sSQLNew = sSQLNew.Replace("(nolock)", "");//make cab and mdb identical
                    }
                }
                return sSQLNew;
            }
            else return ModifySQL(sSQLOrg);
        }

        //--------------------------------------------------------------
        //Assume table name is first found after FROM, except for mp_bu_map
        private string ReplaceTable(string sSQL, string sTableAdd, string sInExTable)
        {
            string s_MP_Included = ("MP" + sInExTable).ToUpper();// assume included MP_System_App_Mapping and MP_Computer_Attribute
            string s_MP_IncludedMP = ("MPInc" + sInExTable).ToUpper();//handle MP_IncInstall

            //substutite for first table, and after , or join.  Do not do if MP_Bu_Map is encountered.
            int iSpaceChar = sSQL.IndexOf("FROM");
            // The search for the keyword is case-sensitive, so the SQL must contain an upper-case
            // FROM.
            iSpaceChar += "FROM".Length;

            //routine to handle inner union queries to not add to them
            while (sSQL[iSpaceChar] == ' ') iSpaceChar++;
            while (iSpaceChar > -1)
            {
                int iTableStart = iSpaceChar;
                string s = sSQL.Substring(iSpaceChar);

                // With a null or empty sInExTable the second condition is always true, so only the
                // MP_BU_Map check decides.
                if (!s.StartsWith("MP_BU_Map")
                    && (!(sInExTable != null && sInExTable != "")
                        || !(s.ToUpper().StartsWith(s_MP_Included) || s.ToUpper().StartsWith(s_MP_IncludedMP))))
                {
                    sSQL = sSQL.Substring(0, iSpaceChar) + sTableAdd + sSQL.Substring(iSpaceChar);
                    // The index moves past the inserted prefix so that NextTable searches only
                    // text after the current table.
                    iSpaceChar += sTableAdd.Length;
                }
                iSpaceChar = NextTable(sSQL, iSpaceChar);
                if (iSpaceChar == -1)
                {
                    // Both branches end at the first FROM after the current table, so its list is
                    // processed next; the loop stops when no later FROM or UNION is found.
                    int iUnion = sSQL.IndexOf(" UNION ", iTableStart);
                    int iFrom2 = sSQL.IndexOf("FROM", iTableStart);
                    if ((iFrom2 > -1 && iUnion > -1 && iFrom2 < iUnion) //union is 2nd try
                        || (iFrom2 > -1 && iUnion == -1))                //union doesnt exist try from
                    {
                        iSpaceChar = iFrom2;
                    }
                    else iSpaceChar = iUnion;
                    if (iSpaceChar > -1)
                    {
                        iSpaceChar = sSQL.IndexOf("FROM", iSpaceChar);
                        iSpaceChar += "FROM".Length;
                        while (sSQL[iSpaceChar] == ' ') iSpaceChar++;
                    }
                }
            }
            return sSQL;
        }
        //---------------------------------------------------------------------
        private int NextTable(string sSQL, int iStart)
        {
            int iNext = sSQL.IndexOf("JOIN ", iStart);
            int iInc = "JOIN ".Length;
            int iComma = sSQL.IndexOf(",", iStart);
            if (iComma < iNext && iComma > -1 || iNext == -1) //check if comma should be chosen as next table
            {
                iNext = iComma;
                iInc = ",".Length;
            }
            int iWhere = sSQL.IndexOf("WHERE ", iStart);
            if (iWhere < iNext && iNext > -1)
                return -1;
            else if (iNext > -1)
            {
                iNext += iInc;
                while (sSQL[iNext] == ' ') iNext++;
            }
            return iNext;
        }
        //---------------------------------------------------------------------
        private string ModifySQL(string sSQL)
        {
            sSQL = FixUpNotLike(sSQL);
            m_sSelectAdd = m_sSelectAdd.Replace("\n", "");
            m_sFromAdd = m_sFromAdd.Replace("\n", "");
            m_sWhereAdd = m_sWhereAdd.Replace("\n", "");
            m_sOrderbyAdd = m_sOrderbyAdd.Replace("\n", "");
            //
            m_sSelectComboAdd = m_sSelectComboAdd.Replace("\n", "");
            m_sFromComboAdd = m_sFromComboAdd.Replace("\n", "");
            m_sWhereComboAdd = m_sWhereComboAdd.Replace("\n", "");
            m_sOrderbyComboAdd = m_sOrderbyComboAdd.Replace("\n", "");

            string[] sSelects = null;
            string[] sFroms = null;
            string[] sWheres = null;
            string[] sOrderbys = null;

            sSelects = m_sSelectAdd.Split("\r".ToCharArray());
            sFroms = m_sFromAdd.Split("\r".ToCharArray());
            sWheres = m_sWhereAdd.Split("\r".ToCharArray());
            sOrderbys = m_sOrderbyAdd.Split("\r".ToCharArray());

            string[] sTmpSQL = new string[sSelects.Length];
            for (int j = 0; j < sSelects.Length; j++)
            {
                sTmpSQL[j] = sSQL;
                if (sSelects[j].Length > 0)
                {
                    if (sTmpSQL[j].IndexOf("SELECT DISTINCT ") > -1)
                        sTmpSQL[j] = sTmpSQL[j].Replace("SELECT DISTINCT ", sSelects[j] + ", ");
                    else if (sTmpSQL[j].IndexOf("SELECT ") > -1)
                        sTmpSQL[j] = sTmpSQL[j].Replace("SELECT ", sSelects[j] + ", ");
                }
                if (sFroms[j].Length > 0)
                    sTmpSQL[j] = sTmpSQL[j].Replace(" FROM ", " " + sFroms[j] + ", ");
                if (sWheres[j].Length > 0)
                {
                    if (m_sTableAlias.Length > 0)
                    {
                        string sAlias = FindAlias(sSQL, m_sTableName);// ignore any assigned alias
                        // FindAlias looks in the original sSQL, not the modified copy, so tables
                        // added by the From fragment do not affect the alias found.
                        sWheres[j] = sWheres[j].Replace(m_sTableAlias + ".", sAlias + ".");
                    }

                    if (sTmpSQL[j].IndexOf(" WHERE ") > -1)
                        sTmpSQL[j] = sTmpSQL[j].Replace(" WHERE ", " " + sWheres[j] + " AND ");
                    else if (sTmpSQL[j].IndexOf(" ORDER BY ") > -1)
                        sTmpSQL[j] = sTmpSQL[j].Replace(" ORDER BY ", sWheres[j] + " ORDER BY ");
                    else sTmpSQL[j] += " " + sWheres[j];
                }
                if (sOrderbys[j].Length > 0)
                {
                    if (sTmpSQL[j].IndexOf(" ORDER BY ") > 0)
                        sTmpSQL[j] = sTmpSQL[j].Replace(" ORDER BY ", " " + sOrderbys[j] + ", ");
                    else sTmpSQL[j] += " " + sOrderbys[j];

                    if (j == sSelects.Length - 1)  //only do for last, since union
                    {
                        // Only the last piece is counted, since only its ORDER BY survives the
                        // UNION; "ORDER BY a, b" adds "2".
                        string[] sCols = SolneNix.Utility.Strings.Split(sOrderbys[j], ",");
                        m_iSortCols += sCols.Length.ToString();
                    }
                }

            }
            if (sTmpSQL.Length > 1)
            {
                string sOrderby = "";
                sSQL = "";
                for (int j = 0; j < sTmpSQL.Length; j++)
                {
                    if (j == sTmpSQL.Length - 1) sOrderby = sTmpSQL[j].Substring(sTmpSQL[j].IndexOf("ORDER BY"));
                    // The "- 1" also drops the space before ORDER BY, then each copy is wrapped in
                    // parentheses for the UNION.
                    sTmpSQL[j] = sTmpSQL[j].Substring(0, sTmpSQL[j].IndexOf("ORDER BY") - 1);
                    sSQL += "(" + sTmpSQL[j] + ")";
                    if (j < sTmpSQL.Length - 1) sSQL += " UNION ";
                }
                // Oracle does not allow column names in a UNION's ORDER BY, so one positional
                // number is emitted per column: "ORDER BY a, b, c" becomes " ORDER BY 1, 2, 3".
                if (LDMS.IsOracle) //oracle orderby in unions not allowed, so must change to numbers
                {

                    if (sOrderby != null && sOrderby.Length > 0)
                    {
                        string s0 = " ORDER BY 1";
                        int w0 = 2;      //can be where
                        int w = 0;
                        w = sOrderby.IndexOf(",", w);
                        while (w > -1)
                        {
                            s0 += ", " + w0.ToString();
                            w0++;
                            w = sOrderby.IndexOf(",", w + 1);
                        }
                        sSQL += " " + s0;
                    }
                }
                else sSQL += " " + sOrderby;
            }
            else sSQL = sTmpSQL[0];
            return sSQL;
        }
        //------------------------------------------
        private string FindAlias(string sSQL, string sTable)
        {
            string sAlias = "";
            int iStart = sSQL.IndexOf(sTable + " ");
            if (iStart > 0)
            {
                string s = sSQL.Substring(iStart + sTable.Length + 1);
                s = s.TrimStart(" ".ToCharArray());
                iStart = s.IndexOf(" ");
                sAlias = s.Substring(0, iStart).Trim();
                if (sAlias.EndsWith(",")) sAlias = sAlias.Substring(0, sAlias.Length - 1);
            }
            return sAlias;
        }

        //------------------------------------------
        private string FixUpNotLike(string sSQL)
        {
            for (int i = sSQL.IndexOf(m_sNotLikeFind); i > -1; i = sSQL.IndexOf(m_sNotLikeFind))
            {
                int j = i + m_sNotLikeFind.Length;
                int iEnd = sSQL.IndexOf(" ", j + 1);
                // The alias after the table is inserted first, because inserting "XX." earlier in
                // the string first would shift iEnd by three characters.
                sSQL = sSQL.Substring(0, iEnd) + " XX" + sSQL.Substring(iEnd);
                j = i + "NOT IN (SELECT ".Length;
                sSQL = sSQL.Substring(0, j) + "XX." + sSQL.Substring(j);
            }
            return sSQL;
        }

        /// <summary>
        /// Prefers the session's "connectString"; when it is null or empty, it falls back to
        /// QuabeRex.GetReadonlyConString.
        /// </summary>
        private void GetConnection()
        {
            connectionString = (string)Session["connectString"];
            if (connectionString == null || connectionString.Length == 0)
                connectionString = SolneNix.QuabeRex.QuabeRex.GetReadonlyConString;
        }

        /// <summary>
        /// TryParse sets the out value to 0 on failure, so text such as "abc" yields 0, not -1;
        /// surrounding whitespace such as " 12 " parses as 12.
        /// </summary>
        private int ParseInt(string value)
        {
            int parsedInt = -1;
            bool success = Int32.TryParse(value, out parsedInt);
            return parsedInt;
        }
    }
}
