using System;
using System.ComponentModel;
using System.Windows.Forms;

using SolneNix.Utility;

namespace DorteRen.ERP
{
    /// <summary>
    /// Column-page dialog for one sub-report of a summary report. It adds a title box and exposes
    /// the title and columns as a freshly built Report. On Next it reports OK and hides, skipping
    /// the product checks and the next page; the caller reads Report and then closes it.
    /// </summary>
    public class CreateReportWiz3Summ : CreateReportWiz3
    {
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtHeader;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// This hides the inherited Report, so code in the base page still uses the inherited
        /// collection. The getter builds a new object on every call, adding a FIELD entry and a
        /// COLUMNHDR entry per row in list order. Every row therefore needs a second column, which
        /// both ways of adding rows supply.
        /// </summary>
        public SolneNix.Utility.Report Report
        {
            get
            {
                SolneNix.Utility.Report rep = new SolneNix.Utility.Report();
                rep.ReportTitle = txtHeader.Text;
                for (int i = 0; i < lvObjects.Items.Count; i++)
                {
                    rep.Add("FIELD", lvObjects.Items[i].Text);
                    rep.Add("COLUMNHDR", lvObjects.Items[i].SubItems[1].Text);
                }
                return rep;
            }
            set
            {
                // The setter appends to the rows already in the list and reads ColumnHdr at the
                // same index as Field.
                if (value != null)
                {
                    if (value.Field != null)
                        for (int i = 0; i < value.Field.Length; i++)
                        {
                            ListViewItem item = new ListViewItem(value.Field[i].Value);
                            if (value.ColumnHdr != null)
                                item.SubItems.Add(value.ColumnHdr[i].Name);
                            else
                                item.SubItems.Add("");
                            lvObjects.Items.Add(item);
                        }
                    txtHeader.Text = value.ReportTitle;
                }
                EnableButtons();
            }
        }
        public CreateReportWiz3Summ()
        {
            InitializeComponent();
            // Called here so Next starts disabled while the title is still empty.
            EnableButtons();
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
        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateReportWiz3Summ));
            label2 = new System.Windows.Forms.Label();
            txtHeader = new System.Windows.Forms.TextBox();
            SuspendLayout();
            resources.ApplyResources(btnAdd, "btnAdd");
            resources.ApplyResources(btnDelete, "btnDelete");
            resources.ApplyResources(btnUp, "btnUp");
            resources.ApplyResources(btnDown, "btnDown");
            resources.ApplyResources(lvObjects, "lvObjects");
            resources.ApplyResources(Back, "Back");
            resources.ApplyResources(Next, "Next");
            resources.ApplyResources(Cancel, "Cancel");
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            resources.ApplyResources(txtHeader, "txtHeader");
            txtHeader.Name = "txtHeader";
            txtHeader.TextChanged += new System.EventHandler(txtHeader_TextChanged);
            resources.ApplyResources(this, "$this");
            Controls.Add(txtHeader);
            Controls.Add(label2);
            Name = "CreateReportWiz3Summ";
            Controls.SetChildIndex(btnUp, 0);
            Controls.SetChildIndex(btnDown, 0);
            Controls.SetChildIndex(lvObjects, 0);
            Controls.SetChildIndex(btnAdd, 0);
            Controls.SetChildIndex(Back, 0);
            Controls.SetChildIndex(btnDelete, 0);
            Controls.SetChildIndex(Next, 0);
            Controls.SetChildIndex(label2, 0);
            Controls.SetChildIndex(Cancel, 0);
            Controls.SetChildIndex(txtHeader, 0);
            ResumeLayout(false);
            PerformLayout();

        }
        protected override void GoToNext()
        {
            Hide();
        }

        protected override void Next_Click(object sender, System.EventArgs e)
        {
            // Setting DialogResult ends ShowDialog with OK, so the caller takes the report without
            // this page's product checks.
            DialogResult = DialogResult.OK;
            Hide();
        }
        protected override void EnableButtons()
        {
            base.EnableButtons();
            // Next needs both a title and at least one column.
            Next.Enabled = (txtHeader.Text.Length > 0 && lvObjects.Items.Count > 0);
        }

        private void txtHeader_TextChanged(object sender, System.EventArgs e)
        {
            EnableButtons();
        }
    }
}
