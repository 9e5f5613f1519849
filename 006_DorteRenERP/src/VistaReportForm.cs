/*
 * Wizard form that holds what a readiness report needs: product, subgroup, report object and
 * database. It places Back, Next and Cancel along the bottom of the form.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DorteRen.ERP
{
	public class VistaReportForm : DorteRen.WinConsole.WizardForm
	{
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// These fields are static, so every instance reads and writes the same values, and they
		/// outlive any one form: a value set on one form is seen by the next.
		/// </summary>
		private static VistaXMLReport m_Report = null;
		private static DorteRen.Database.ReportSDatabase m_Db = null;
		private static string m_sProduct = "";
		private static string m_sSubGroup = "";
		public string Product
		{
			get { return m_sProduct; }
			set { m_sProduct = value; }
		}
		public string SubGroup
		{
			get { return m_sSubGroup; }
			set { m_sSubGroup = value; }
		}

		public DorteRen.Database.ReportSDatabase Database
		{
			get {return m_Db;}
			set {m_Db = value;}
		}

		public VistaXMLReport Report
		{
			get { return m_Report;}
			set { m_Report = value;}
		}

		public VistaReportForm()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.Back.Location = new System.Drawing.Point(168, 274);
			this.Back.Name = DorteRen.ERP.Properties.Resources.Back;
			this.Next.Location = new System.Drawing.Point(224, 274);
			this.Next.Name = DorteRen.ERP.Properties.Resources.Next;
			this.Cancel.Location = new System.Drawing.Point(280, 274);
			this.Cancel.Name = DorteRen.ERP.Properties.Resources.Cancel;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(352, 311);
			this.Name = "VistaReportForm";
			this.Text = "Vista Readiness Report";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
