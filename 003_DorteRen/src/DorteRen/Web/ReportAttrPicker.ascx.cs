/*
 * Lets the user pick one report attribute and check some of its values, then turns that choice
 * into a filter. Page_Load opens ReportSDatabase with the session connection string, or the
 * read-only default when none is set. It loads the report named by cr into m_Report and, on first
 * load, fills the attribute list from the first section's PickAttrs. Choosing an attribute fills
 * the checkbox list with its values, using a fixed list for vulnerability severity. GetWhere and
 * GetValues read the current selections; GetWhere builds a SQL subquery when the first section is
 * NoDAL and OR-joined conditions otherwise.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SolneNix.Utility;
using SolneNix.QuabeRex;
using DorteRen.Database;
using System.Xml;

namespace DorteRen.Web
{
	/// <summary>
	///	User control is responsible for selecting and building
	///	a where clause to be used in the reporting engine
	/// </summary>
	public class ReportAttrPicker : System.Web.UI.UserControl
	{
        #region UI
        protected ListBox ListAttributes;
        protected CheckBoxList ListValuesCheckBoxList;
        #endregion

        #region members
        /// <summary>
        /// Created in each Page_Load; the selection handler checks it for null before querying.
        /// </summary>
        private ReportSDatabase m_DB = null;

        /// <summary>
        /// Filled by LoadSessionState; if loading fails it stays as newly constructed.
        /// </summary>
        XMLReport m_Report = new XMLReport();

        #endregion

        #region page load

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Makes sure the child list controls exist before they are read below.
            EnsureChildControls();
            // A null or empty session value falls back to the read-only connection string.
            String sConstring = (String)Session["connectString"];
            if ( sConstring == null || sConstring.Length == 0)
                sConstring = SolneNix.QuabeRex.QuabeRex.GetReadonlyConString;

            m_DB = new ReportSDatabase(sConstring);

            // Runs on every request, postbacks included, so m_Report is loaded before
            // LoadAttributes and GetWhere read m_Report[0].
            LoadSessionState();

            // Filled only on first load, so the attribute list does not gain a second copy of its
            // items on each postback.
            if (!IsPostBack)
                LoadAttributes();
        }
        #endregion

        #region Web Form Designer generated code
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
            ListAttributes.SelectedIndexChanged += new System.EventHandler(this.ListAttributes_SelectedIndexChanged);
            this.Load	+= new System.EventHandler(this.Page_Load);
		}
		#endregion

        #region Load Attributes

        /// <summary>
        /// loads all display names in listbox
        /// </summary>
        public void LoadAttributes()
        {
            // Each item shows DisplayName and carries Attribute as its value; the selection
            // handler and GetWhere read that value.
            if ( m_Report[0].PickAttrs != null )
            {
                for ( int x = 0; x < m_Report[0].PickAttrs.Length; x++ )
                {
                    ListAttributes.Items.Add(new ListItem(m_Report[0].PickAttrs[x].DisplayName, m_Report[0].PickAttrs[x].Attribute));
                }
            }
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Loads checkbox with associated values with attribute
        /// </summary>
        private void ListAttributes_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Cleared first so values from the previously chosen attribute do not remain.
            ListValuesCheckBoxList.Items.Clear();
            if (m_DB != null)
            {
                string sAttr = ListAttributes.SelectedValue;
                SingleAttribute sAttribute = null;
                // Names starting with "VULNERABILITY." are built by GetSpecialAttr instead of the
                // database-backed SingleAttribute constructor.
                if (sAttr.ToUpper().StartsWith("VULNERABILITY."))
                    sAttribute = GetSpecialAttr(sAttr);
                else sAttribute = new SingleAttribute(m_DB, sAttr);

                if (sAttribute != null)
                {
                    DataTable tDist = null;
                    // Severity uses the fixed table; other attributes, vendor included, query
                    // their distinct values.
                    if (sAttr.ToUpper() == "VULNERABILITY.SEVERITY")
                        tDist = GetSpecialTable(sAttr);
                    else tDist = sAttribute.GetDistinctValues();
                    if (tDist != null)
                    {
                        for (int x = 0; x < tDist.Rows.Count; x++)
                            ListValuesCheckBoxList.Items.Add(tDist.Rows[x][0].ToString().TrimEnd());
                        if (ListValuesCheckBoxList.Items.Count > 0)
                            ListValuesCheckBoxList.Items[0].Selected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gets Special table
        /// </summary>
        private DataTable GetSpecialTable(String sAttr)
        {
            // Upper-casing makes the match ignore case.
            sAttr = sAttr.ToUpper();
            if (sAttr == "VULNERABILITY.SEVERITY")
            {
                // These labels are the ones GetSeverityVal maps to codes, so both lists must
                // change together.
                DataTable t = new DataTable();
                t.Columns.Add("Severity");

                DataRow r = t.NewRow();
                r[0] = "Critical";
                t.Rows.Add(r);
                r = t.NewRow();
                r[0] = "High";
                t.Rows.Add(r);
                r = t.NewRow();
                r[0] = "Medium";
                t.Rows.Add(r);
                r = t.NewRow();
                r[0] = "Low";
                t.Rows.Add(r);
                r = t.NewRow();
                r[0] = "Service Pack";
                t.Rows.Add(r);
                r = t.NewRow();
                r[0] = "NA";
                t.Rows.Add(r);
                r = t.NewRow();
                r[0] = "Unknown";
                t.Rows.Add(r);

                return t;
            }
            return null;
        }

        /// <summary>
        /// Gets Special attr
        /// </summary>
        private SingleAttribute GetSpecialAttr(String sAttr)
        {
            sAttr = sAttr.ToUpper();
            if (sAttr.StartsWith("VULNERABILITY"))
            {
                // Any other VULNERABILITY name yields an attribute whose Column is left unset.
                SingleAttribute a = new SingleAttribute();
                a.Table = "Vulnerability";
                a.Type = "VARCHAR";
                if (sAttr == "VULNERABILITY.VENDOR")
                    a.Column = "Vendor";
                if (sAttr == "VULNERABILITY.SEVERITY")
                    a.Column = "Severity";
                a.DB = m_DB;
                return a;
            }

            return null;
        }

        /// <summary>
        /// Loads the report if exists
        /// </summary>
        private void LoadSessionState()
        {
            String sCR = "";

            try
            {
                // A missing cr makes QueryString return null, and ToString then throws; that case,
                // a parse failure or an unknown report all end in the empty catch, leaving
                // m_Report unloaded.
                sCR = Request.QueryString["cr"].ToString();
                Int32 nCR = Convert.ToInt32(sCR);

                // get xml
                ReportSItem item = m_DB.GetReport(nCR);
                XmlDocument xmlD = new XmlDocument();
                xmlD.LoadXml(item.ReportText);
                XmlNodeReader r = new XmlNodeReader(xmlD.DocumentElement);
                m_Report.Load(r);
            }
            catch
            {
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns the checked values joined by commas, with single quotes doubled and severities
        /// turned into codes; for example, Critical and Low checked give "1,4". The result is empty
        /// when no attribute is selected.
        /// </summary>
        public String GetValues()
        {
            String sVals = "";
            string sAttr = ListAttributes.SelectedValue;
            if (sAttr != null && sAttr.Length > 0)
            {
                for (int x = 0; x < ListValuesCheckBoxList.Items.Count; x++)
                {
                    if (ListValuesCheckBoxList.Items[x].Selected == true)
                    {
                        if (sVals.Length > 0)
                            sVals += ",";
                        String sNewVal = ListValuesCheckBoxList.Items[x].Text.Replace("'", "''");
                        if ( sAttr.ToUpper() == "VULNERABILITY.SEVERITY" )
                            sNewVal = GetSeverityVal(sNewVal);
                        sVals += sNewVal;
                    }
                }
            }
            return sVals;
        }
        /// <summary>
        /// Build and return the where clause according to 
        /// checkbox selections
        /// </summary>
        public String GetWhere()
        {
            string sWhere = "";
            string sAttr = ListAttributes.SelectedValue;
            if (sAttr != null && sAttr.Length > 0)
            {

                // For NoDAL reports the text ends with an open "IN (", which the loop below fills
                // with quoted values.
                if (m_Report[0].NoDAL == true)
                {
                    SingleAttribute Attribute = null;
                    if (sAttr.ToUpper().StartsWith("VULNERABILITY."))
                    {
                        Attribute = GetSpecialAttr(sAttr);
                        sWhere = "A2.Vul_ID IN (SELECT Vul_ID FROM " + Attribute.Table + " WHERE " + Attribute.Column + " IN (";
                    }
                    else
                    {
                        Attribute = new SingleAttribute(m_DB, sAttr);
                        if (Attribute != null)
                        {
                            sWhere = " A0.Computer_Idn IN (SELECT Computer_Idn FROM " + Attribute.Table + " WHERE ";
                            // Rows of SingleDatabase.UNMODTABLE are also limited by the
                            // attribute's relation idn.
                            if (Attribute.Table == SingleDatabase.UNMODTABLE)
                                sWhere += " METAOBJATTRRELATIONS_IDN = " + Attribute.RelIdn.ToString() + " AND ";
                            sWhere += Attribute.Column + " IN (";
                        }
                    }
                }
                for (int x = 0; x < ListValuesCheckBoxList.Items.Count; x++)
                {
                    if (ListValuesCheckBoxList.Items[x].Selected == true)
                    {
                        if (m_Report[0].NoDAL == true)
                        {
                            String sNewVal = ListValuesCheckBoxList.Items[x].Text.Replace("'", "''");
                            if ( sAttr.ToUpper() == "VULNERABILITY.SEVERITY" )
                                sNewVal = GetSeverityVal(sNewVal);
                            // Each value is single-quoted; severity values go in as their numeric
                            // codes.
                            sWhere += "'" + sNewVal + "'";
                            // The separator depends on the item's position in the whole list, not
                            // among the checked ones. With items A, B and C and only A checked,
                            // this gives "'A', ", and the trailing comma is trimmed below.
                            if (x < ListValuesCheckBoxList.Items.Count - 1)
                                sWhere += ", ";
                        }
                        else
                        {
                            if (sWhere.Length > 0)
                                sWhere += " OR ";
                            // Without NoDAL each value becomes attr = "value", joined by OR, and
                            // the result is wrapped as ( X = "a" OR X = "b" ).
                            sWhere += " " + sAttr + " = \"" + ListValuesCheckBoxList.Items[x].Text.Replace("'", "''") + "\" ";
                        }

                    }
                }

                if (m_Report[0].NoDAL == true)
                {
                    sWhere = sWhere.TrimEnd();
                    // get rid of trailing commas if they are there
                    if (sWhere.EndsWith(","))
                        sWhere = sWhere.Substring(0, sWhere.Length - 1);
                    // With no value checked the text still ends in "IN (", so the filter is
                    // dropped entirely; otherwise both the IN list and the subquery are closed.
                    if (sWhere.EndsWith("("))
                        sWhere = "";
                    else
                        sWhere += ") ) ";
                }
                else if (sWhere.Length > 0)
                    sWhere = "( " + sWhere + " )";


            }
            return sWhere;
        }
        #endregion

        #region Members

        /// <summary>
        /// Names outside the switch are returned upper-cased rather than mapped.
        /// </summary>
        private String GetSeverityVal(String sSeverity)
        {
            sSeverity = sSeverity.ToUpper();
             switch ( sSeverity )
            {
                case "CRITICAL":    return "1";
                case "HIGH":        return "2";
                case "MEDIUM":      return "3";
                case "LOW":         return "4";
                case "SERVICE PACK":return "0";
                case "NA":          return "5";
                case "UNKNOWN":     return "6";
                default:            return sSeverity;
            }
        }
        #endregion
    }
}
