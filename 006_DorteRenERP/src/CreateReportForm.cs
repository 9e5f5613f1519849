/*
 * A report-creation wizard step that holds the report, the report database and three helper forms
 * in static fields, so every instance of the form reads and writes the same objects through its
 * properties. BuildItems creates whatever is still missing and points the display tree and the
 * query builder at the attribute cache of AttrForm. It then sets both trees' root from the product
 * of the report's first entry and builds them. AttrForm and Report must therefore be assigned
 * before BuildItems runs.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DorteRen.WinConsole;

namespace DorteRen.ERP
{
	/// <summary>
	/// Summary description for CreateReport.
	/// </summary>
    public class CreateReportForm : DorteRen.WinConsole.WizardForm
    {
        #region Properties
        /// <summary>
        /// Static, so a report assigned through one form instance is the one every other instance
        /// sees.
        /// </summary>
        private static Database.ReportSItem m_Report = null;

        private static Database.ReportSDatabase m_db = null;

        private static AttributeForm2 m_attr = null;
        public AttributeForm2 AttrForm
        {
            get { return m_attr; }
            set { m_attr = value; }
        }

        private static AttributeForm2DN m_frm3 = null;
        public AttributeForm2DN DisplayForm
        {
            get { return m_frm3; }
            set { m_frm3 = value; }
        }

        private static QueryForm m_frm4 = null;
        public QueryForm QueryForm
        {
            get { return m_frm4; }
            set { m_frm4 = value; }
        }

        public Database.ReportSDatabase Database
        {
            get { return m_db; }
            set { m_db = value; }
        }

        public Database.ReportSItem Report
        {
            get { return m_Report; }
            set { m_Report = value; }
        }
        #endregion

        private System.ComponentModel.IContainer components = null;
		
        public CreateReportForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each object is created only when its property is still null, so a second call reuses the
        /// database and forms built by the first call and only reapplies the root and rebuilds the
        /// trees.
        /// </summary>
        protected void BuildItems()
        {
            // The database is opened on the LDMS connection string the first time it is needed.
            if (Database == null) Database = new Database.ReportSDatabase(DorteRen.Database.LDMS.ConnectionString);
            if (DisplayForm == null)
            {
                // A new display form takes its cache from AttrForm, so AttrForm must be set here
                // or this line throws.
                DisplayForm = new AttributeForm2DN();
                ((AttributeForm2)DisplayForm).List.Cache = AttrForm.List.Cache;
            }
            if (QueryForm == null)
            {
                // The query form shares the same attribute cache and is shown without a query name
                // field.
                QueryForm = new QueryForm();
                QueryForm.Attributes.Cache = AttrForm.List.Cache;
                QueryForm.ShowQueryName = false;
                ((Control)QueryForm).Text = Properties.Resources.Build_where_statement;
            }

            string root;
            // The product of entry 0 selects the root (Computer, Device or Combined) for both
            // trees in one chained assignment; any other product leaves both roots unchanged.
            if (((SolneNix.Utility.XMLReport)Report)[0].LDProduct == Utility.LDPRODUCT.DS_COMPUTER)
                QueryForm.Attributes.Root = ((AttributeForm2)DisplayForm).List.Root = root = "Computer";
            else if (((SolneNix.Utility.XMLReport)Report)[0].LDProduct == Utility.LDPRODUCT.DS_DEVICE)
                QueryForm.Attributes.Root = ((AttributeForm2)DisplayForm).List.Root = root = "Device";
            else if (((SolneNix.Utility.XMLReport)Report)[0].LDProduct == Utility.LDPRODUCT.DS_COMBINED)
            {
                QueryForm.Attributes.Root = ((AttributeForm2)DisplayForm).List.Root = root = "Combined";
                // Only the combined case asks the shared cache to merge the Computer and Device
                // attributes before the trees are built.
                QueryForm.Attributes.Cache.BuildCombined("Computer", "Device");
            }
            ((AttributeForm2)DisplayForm).List.LoadImages();
            ((AttributeForm2)DisplayForm).List.BuildTree();
            // The display tree loads its images before it is built; the query tree is rebuilt on
            // every call as well.
            QueryForm.Attributes.BuildTree();
        }

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// Back
			// 
            this.Back.Location = new System.Drawing.Point(108, 214);
			// 
			// Next
			// 
            this.Next.Location = new System.Drawing.Point(194, 214);
			// 
			// Cancel
			// 
            this.Cancel.Location = new System.Drawing.Point(270, 214);
			// 
			// CreateReportForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(352, 250);
			this.Name = "CreateReportForm";
			this.Text = "Create ReportA";
			this.ResumeLayout(false);
		}
		#endregion

        /// <summary>
        /// Marking the event handled stops the help request from passing on to the parent control.
        /// </summary>
        protected override void OnHelpRequested(System.Windows.Forms.HelpEventArgs hevent)
        {
            try
            {
                hevent.Handled = true;
            }
            catch
            {
            }
        }
    }
}
