/*
 * Lets a user choose a product group and some of that group's products, and returns the choice as
 * one comma-separated string. Page_Load creates the SoftwareCost access object from the session
 * connection string, or from LDMS.ConnectionString, and fills the group list on the first request
 * only. Changing the group refills the product list sorted by title, and SelectedValues reads both
 * lists.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SolneNix.QuabeRex;
using DorteRen.Database;
using DorteRen.Web;
using DorteRen.SoftwareCost;
using DorteRen.Utility;

namespace DorteRen.Web
{
    public class GroupProductPicker : System.Web.UI.UserControl
    {
        protected System.Web.UI.WebControls.ListBox Products;
        protected System.Web.UI.WebControls.DropDownList Groups;
        /// <summary>
        /// Created again in every Page_Load; the event handlers run after Load, so it is set when
        /// they use it.
        /// </summary>
        private DorteRen.SoftwareCost.SoftwareCost m_sc = null;

        private void Page_Load(object sender, System.EventArgs e)
        {
            this.EnsureChildControls();
            string con = (string)Session["connectString"];

            if (con == null || con.Length == 0)
                con = LDMS.ConnectionString;

            m_sc = new DorteRen.SoftwareCost.SoftwareCost(con);
            if (m_sc != null)
            {
                if ( !IsPostBack )
                    PopulateGroups();
            }
        }

        private void PopulateGroups()
        {
            Groups.Items.Clear();
            ProductGroup[] list = m_sc.GetAllProductGroups();

            if (list != null)
            {
                for (int i = 0; i < list.Length; i++)
                    Groups.Items.Add(new ListItem(list[i].Name, list[i].ID.ToString()));
            }

            // A blank item is added last and selected, so no group is chosen at first; its value
            // is " ", which the change handler treats as empty.
            Groups.Items.Add(" ");
            Groups.SelectedIndex = Groups.Items.Count - 1;
        }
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
        ///	Required method for Designer support - do not modify
        ///	the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            this.Groups.SelectedIndexChanged += new System.EventHandler(this.Groups_SelectedIndexChanged);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        private void Groups_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (Groups.SelectedValue.Trim().Length == 0)
            {
                Products.Items.Clear();
                return;
            }
            ProductGroup group = m_sc.GetProductGroup(Convert.ToInt32(Groups.SelectedValue));
            Products.Items.Clear();
            if (group.Products != null)
            {
                // Title and id are joined so that sorting by title keeps each id with its title.
                // Splitting at the last comma keeps titles that contain commas: "Foo, Pro,42"
                // gives label "Foo, Pro" and id "42".
                System.Collections.ArrayList list = new System.Collections.ArrayList();
                for (int i = 0; i < group.Products.Length; i++)
                    list.Add(group.Products[i].Title + "," + group.Products[i].ID.ToString());

                // Sorting compares the whole joined string, case-insensitively, so titles decide
                // the order.
                list.Sort( new System.Collections.CaseInsensitiveComparer() );

                for (int i = 0; i < list.Count; i++)
                {
                    string value = (string) list[i];
                    string label = value.Substring(0, value.LastIndexOf(","));
                    string id = value.Substring(value.LastIndexOf(",") + 1);
                    Products.Items.Add(new ListItem(label, id));
                }
            }
        }

        /// <summary>
        /// Returns the group value followed by the ids of the selected products. Group 7 with
        /// products 3 and 9 selected gives "7,3,9"; with none selected it gives "7". With the blank
        /// group chosen the result is " ", since the product list is empty.
        /// </summary>
        public string SelectedValues()
        {
            string value = Groups.SelectedValue + ",";
            for (int i = 0; i < Products.Items.Count; i++)
            {
                if (Products.Items[i].Selected)
                    value = value + Products.Items[i].Value + ",";
            }
            if (value.EndsWith(","))
                value = value.Substring(0, value.Length - 1);

            return (value);
        }

    }
}
