/*
 * Collects the settings for a new report column and hands them back through properties once the
 * dialog is hidden. The column is either empty or a data column with a header, CSS class and total
 * flag, and a placement group holds rbClick, rbInsert and rbCell. Every property setter and
 * control event runs EnableItems, which keeps OK and the data-only inputs in step with the
 * choices. OK is refused while the total flag is on and the upper-cased header does not start with
 * Resources.TOTAL.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DorteRen.ERP.Properties;

namespace DorteRen.ERP
{
	public class AddColumnForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton rbEmpty;
		private System.Windows.Forms.RadioButton rbData;
		private System.Windows.Forms.TextBox txtHeader;
		private System.Windows.Forms.CheckBox chkTotal;
		private System.Windows.Forms.TextBox txtClass;
		private System.Windows.Forms.CheckBox rbCell;
		private System.Windows.Forms.RadioButton rbClick;
		private System.Windows.Forms.RadioButton rbInsert;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		/// <summary>
		/// Only true has an effect: it locks the placement group with rbInsert checked. False
		/// leaves the group as it is.
		/// </summary>
		public bool AtBottom
		{
			set
			{
				if(value)
				{
					groupBox1.Enabled=false;
					rbInsert.Checked=true;
				}
			}
		}

		/// <summary>
		/// Reads and writes rbClick, not rbInsert; the setter reruns EnableItems so the OK state
		/// follows.
		/// </summary>
		public bool Insert
		{
			get
			{
				return rbClick.Checked;
			}
			set
			{
				rbClick.Checked=value;
				EnableItems();
			}
		}

		public bool AdjustFormulas
		{
			get
			{
				return rbCell.Checked;
			}
			set
			{
				rbCell.Checked=value;
				EnableItems();
			}
		}

		public bool IsEmpty
		{
			get
			{
				return rbEmpty.Checked;
			}
			set
			{
				rbEmpty.Checked=value;
			}
		}

		public bool IsData
		{
			get
			{
				return rbData.Checked;
			}
			set
			{
				rbData.Checked=value;
				EnableItems();
			}
		}

		public string Header
		{
			get
			{
				return txtHeader.Text;
			}
			set
			{
				if(value!=null)
				{
					// Checking chkTotal here fires chkTotal_CheckedChanged while txtHeader still
					// holds the old text, so any prefix added there is overwritten by the
					// assignment below. A header without the prefix never clears the box.
					if(value.ToUpper().StartsWith(Resources.TOTAL))
						chkTotal.Checked=true;
				}
				txtHeader.Text=value;
			}
		}

		public string CssClass
		{
			get
			{
				return txtClass.Text;
			}
			set
			{
				txtClass.Text=value;
			}
		}

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AddColumnForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddColumnForm));
			this.rbEmpty = new System.Windows.Forms.RadioButton();
			this.rbData = new System.Windows.Forms.RadioButton();
			this.txtHeader = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.chkTotal = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txtClass = new System.Windows.Forms.TextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.rbCell = new System.Windows.Forms.CheckBox();
			this.rbClick = new System.Windows.Forms.RadioButton();
			this.rbInsert = new System.Windows.Forms.RadioButton();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// rbEmpty
			// 
			resources.ApplyResources(this.rbEmpty, "rbEmpty");
			this.rbEmpty.Name = "rbEmpty";
			this.rbEmpty.CheckedChanged += new System.EventHandler(this.rbEmpty_CheckedChanged);
			// 
			// rbData
			// 
			resources.ApplyResources(this.rbData, "rbData");
			this.rbData.Checked = true;
			this.rbData.Name = "rbData";
			this.rbData.TabStop = true;
			this.rbData.CheckedChanged += new System.EventHandler(this.rbData_CheckedChanged);
			// 
			// txtHeader
			// 
			resources.ApplyResources(this.txtHeader, "txtHeader");
			this.txtHeader.Name = "txtHeader";
			this.txtHeader.TextChanged += new System.EventHandler(this.txtHeader_TextChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// chkTotal
			// 
			resources.ApplyResources(this.chkTotal, "chkTotal");
			this.chkTotal.Name = "chkTotal";
			this.chkTotal.CheckedChanged += new System.EventHandler(this.chkTotal_CheckedChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// txtClass
			// 
			resources.ApplyResources(this.txtClass, "txtClass");
			this.txtClass.Name = "txtClass";
			this.txtClass.TextChanged += new System.EventHandler(this.txtClass_TextChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.rbCell);
			this.groupBox1.Controls.Add(this.rbClick);
			this.groupBox1.Controls.Add(this.rbInsert);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// rbCell
			// 
			resources.ApplyResources(this.rbCell, "rbCell");
			this.rbCell.Name = "rbCell";
			this.rbCell.CheckedChanged += new System.EventHandler(this.rbCell_CheckedChanged);
			// 
			// rbClick
			// 
			resources.ApplyResources(this.rbClick, "rbClick");
			this.rbClick.Name = "rbClick";
			this.rbClick.CheckedChanged += new System.EventHandler(this.rbClick_CheckedChanged);
			// 
			// rbInsert
			// 
			resources.ApplyResources(this.rbInsert, "rbInsert");
			this.rbInsert.Checked = true;
			this.rbInsert.Name = "rbInsert";
			this.rbInsert.TabStop = true;
			this.rbInsert.CheckedChanged += new System.EventHandler(this.rbInsert_CheckedChanged);
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.Name = "btnOK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// AddColumnForm
			// 
			resources.ApplyResources(this, "$this");
			this.ControlBox = false;
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.txtClass);
			this.Controls.Add(this.txtHeader);
			this.Controls.Add(this.rbData);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.chkTotal);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.rbEmpty);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "AddColumnForm";
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Recomputes enabling each time the dialog comes to the front, covering property values
		/// set before it was shown.
		/// </summary>
		protected override void OnActivated(EventArgs e)
		{
			EnableItems();
			base.OnActivated (e);
		}

		private void EnableItems()
		{
			// OK needs an empty column, or a data column with a non-empty header; for example,
			// Data with header "" leaves OK disabled.
			btnOK.Enabled=rbEmpty.Checked || (rbData.Checked && txtHeader.Text.Length>0);
			// Header, class and the total box only apply to data columns.
			txtHeader.Enabled=txtClass.Enabled=chkTotal.Enabled=rbData.Checked;
		}

		private void rbInsert_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void rbClick_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void rbCell_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void rbEmpty_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void rbData_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void chkTotal_CheckedChanged(object sender, System.EventArgs e)
		{
			// Ticking adds the Total2 prefix when the upper-cased header lacks TOTAL; unticking
			// leaves the header text alone.
			if(chkTotal.Checked)
			{
				if(!txtHeader.Text.ToUpper().StartsWith(Resources.TOTAL))
					txtHeader.Text=Resources.Total2+txtHeader.Text;
			}
			EnableItems();
		}

		private void txtHeader_TextChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void txtClass_TextChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			if(chkTotal.Checked)
			{
				// The prefix may have been edited away after ticking; the dialog then stays open
				// and no DialogResult is set.
				if(!txtHeader.Text.ToUpper().StartsWith(Resources.TOTAL))
				{
					MessageBox.Show(Resources.total_column_must_have_name);
					return;
				}
			}
			DialogResult=DialogResult.OK;
			// Hiding rather than closing keeps the controls alive, so the caller can read Header,
			// CssClass and the flags afterwards.
			this.Hide();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult=DialogResult.Cancel;
			this.Hide();
		}
	}
}
