/*
 * Lets the user define a report field from one of five sources: empty, a named query, an operation
 * on two section/row/field cells, a VBScript, or SQL text. The caller fills the lists with
 * SetQueries and SetSections and sets ParentFrm and Columns before showing the dialog. FieldValue
 * then encodes the choice as one string on the way out and decodes it on the way in. Each control
 * change runs EnableItems, which enables only the inputs of the chosen source and enables OK once
 * that source is complete. btnInsert_Click opens SelectFieldForm to append a field reference to
 * the script.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SolneNix.Utility;
using DorteRen.WinConsole;

namespace DorteRen.ERP
{
	public class AddFieldForm : System.Windows.Forms.Form
	{
		#region Members
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.RadioButton rbEmpty;
		private System.Windows.Forms.RadioButton rbQuery;
		private System.Windows.Forms.ComboBox cbQuery;
		private System.Windows.Forms.RadioButton rbOperation;
		private System.Windows.Forms.ComboBox cbRow2;
		private System.Windows.Forms.ComboBox cbSec2;
		private System.Windows.Forms.NumericUpDown numField1;
		private System.Windows.Forms.ComboBox cbRow1;
		private System.Windows.Forms.ComboBox cbSec1;
		private System.Windows.Forms.RadioButton rbAbs;
		private System.Windows.Forms.RadioButton rbPer;
		private System.Windows.Forms.RadioButton rbSub;
		private System.Windows.Forms.RadioButton rbAdd;
		private System.Windows.Forms.RadioButton rbVbscript;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.NumericUpDown numField2;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox txtClass;
		private System.Windows.Forms.RadioButton rbSQL;
		private System.Windows.Forms.TextBox txtSQL;
		private DorteRen.DTS.ScriptControlCtl2 scriptControlCtl21;
		private System.Windows.Forms.Button btnInsert;
		/// <summary>
		/// Parent report form; it must be set before a section is picked, because the section
		/// handlers call its GetRowsForSection.
		/// </summary>
		private CreateReport2Query m_Frm=null;

		/// <summary>
		/// Caps both field number boxes, whose minimum is 1; btnInsert_Click passes numField1's cap
		/// on to SelectFieldForm.
		/// </summary>
		public int Columns
		{
			set
			{
				numField1.Maximum=value;
				numField2.Maximum=value;
			}
		}

		public CreateReport2Query ParentFrm
		{
			get
			{
				return m_Frm;
			}
			set
			{
				m_Frm=value;
			}
		}

		public bool Summary
		{
			set
			{
				// Only true has an effect: it forces an empty field and disables every source
				// choice, so FieldValue returns "".
				if(value)
				{
					rbEmpty.Checked=true;
					rbVbscript.Enabled=rbOperation.Enabled=rbQuery.Enabled=rbEmpty.Enabled=
						txtSQL.Enabled=rbSQL.Enabled=false;
				}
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
		#endregion

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AddFieldForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Turns off the script control's buttons, which the designer code switches on.
			scriptControlCtl21.ShowButtons=false;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddFieldForm));
            this.rbEmpty = new System.Windows.Forms.RadioButton();
            this.rbQuery = new System.Windows.Forms.RadioButton();
            this.cbQuery = new System.Windows.Forms.ComboBox();
            this.rbOperation = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.numField2 = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.cbRow2 = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.cbSec2 = new System.Windows.Forms.ComboBox();
            this.numField1 = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.cbRow1 = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbSec1 = new System.Windows.Forms.ComboBox();
            this.rbAbs = new System.Windows.Forms.RadioButton();
            this.rbPer = new System.Windows.Forms.RadioButton();
            this.rbSub = new System.Windows.Forms.RadioButton();
            this.rbAdd = new System.Windows.Forms.RadioButton();
            this.rbVbscript = new System.Windows.Forms.RadioButton();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.txtClass = new System.Windows.Forms.TextBox();
            this.rbSQL = new System.Windows.Forms.RadioButton();
            this.txtSQL = new System.Windows.Forms.TextBox();
            this.scriptControlCtl21 = new DorteRen.DTS.ScriptControlCtl2();
            this.btnInsert = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numField2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numField1)).BeginInit();
            this.SuspendLayout();
            // 
            // rbEmpty
            // 
            resources.ApplyResources(this.rbEmpty, "rbEmpty");
            this.rbEmpty.Name = "rbEmpty";
            this.rbEmpty.CheckedChanged += new System.EventHandler(this.rbEmpty_CheckedChanged);
            // 
            // rbQuery
            // 
            resources.ApplyResources(this.rbQuery, "rbQuery");
            this.rbQuery.Checked = true;
            this.rbQuery.Name = "rbQuery";
            this.rbQuery.TabStop = true;
            this.rbQuery.CheckedChanged += new System.EventHandler(this.rbQuery_CheckedChanged);
            // 
            // cbQuery
            // 
            resources.ApplyResources(this.cbQuery, "cbQuery");
            this.cbQuery.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbQuery.Name = "cbQuery";
            this.cbQuery.SelectedIndexChanged += new System.EventHandler(this.cbQuery_SelectedIndexChanged);
            // 
            // rbOperation
            // 
            resources.ApplyResources(this.rbOperation, "rbOperation");
            this.rbOperation.Name = "rbOperation";
            this.rbOperation.CheckedChanged += new System.EventHandler(this.rbOperation_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.numField2);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.cbRow2);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.cbSec2);
            this.groupBox1.Controls.Add(this.numField1);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.cbRow1);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.cbSec1);
            this.groupBox1.Controls.Add(this.rbAbs);
            this.groupBox1.Controls.Add(this.rbPer);
            this.groupBox1.Controls.Add(this.rbSub);
            this.groupBox1.Controls.Add(this.rbAdd);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // numField2
            // 
            resources.ApplyResources(this.numField2, "numField2");
            this.numField2.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numField2.Name = "numField2";
            this.numField2.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numField2.ValueChanged += new System.EventHandler(this.numericUpDown2_ValueChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // cbRow2
            // 
            resources.ApplyResources(this.cbRow2, "cbRow2");
            this.cbRow2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRow2.Name = "cbRow2";
            this.cbRow2.SelectedIndexChanged += new System.EventHandler(this.cbRow2_SelectedIndexChanged);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // cbSec2
            // 
            resources.ApplyResources(this.cbSec2, "cbSec2");
            this.cbSec2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSec2.Name = "cbSec2";
            this.cbSec2.SelectedIndexChanged += new System.EventHandler(this.cbSec2_SelectedIndexChanged);
            // 
            // numField1
            // 
            resources.ApplyResources(this.numField1, "numField1");
            this.numField1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numField1.Name = "numField1";
            this.numField1.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numField1.ValueChanged += new System.EventHandler(this.numField1_ValueChanged);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // cbRow1
            // 
            resources.ApplyResources(this.cbRow1, "cbRow1");
            this.cbRow1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRow1.Name = "cbRow1";
            this.cbRow1.SelectedIndexChanged += new System.EventHandler(this.cbRow1_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cbSec1
            // 
            resources.ApplyResources(this.cbSec1, "cbSec1");
            this.cbSec1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSec1.Name = "cbSec1";
            this.cbSec1.SelectedIndexChanged += new System.EventHandler(this.cbSec1_SelectedIndexChanged);
            // 
            // rbAbs
            // 
            resources.ApplyResources(this.rbAbs, "rbAbs");
            this.rbAbs.Name = "rbAbs";
            this.rbAbs.CheckedChanged += new System.EventHandler(this.rbAbs_CheckedChanged);
            // 
            // rbPer
            // 
            resources.ApplyResources(this.rbPer, "rbPer");
            this.rbPer.Name = "rbPer";
            this.rbPer.CheckedChanged += new System.EventHandler(this.rbPer_CheckedChanged);
            // 
            // rbSub
            // 
            resources.ApplyResources(this.rbSub, "rbSub");
            this.rbSub.Name = "rbSub";
            this.rbSub.CheckedChanged += new System.EventHandler(this.rbSub_CheckedChanged);
            // 
            // rbAdd
            // 
            resources.ApplyResources(this.rbAdd, "rbAdd");
            this.rbAdd.Checked = true;
            this.rbAdd.Name = "rbAdd";
            this.rbAdd.TabStop = true;
            this.rbAdd.CheckedChanged += new System.EventHandler(this.rbAdd_CheckedChanged);
            // 
            // rbVbscript
            // 
            resources.ApplyResources(this.rbVbscript, "rbVbscript");
            this.rbVbscript.Name = "rbVbscript";
            this.rbVbscript.CheckedChanged += new System.EventHandler(this.rbVbscript_CheckedChanged);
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
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // txtClass
            // 
            resources.ApplyResources(this.txtClass, "txtClass");
            this.txtClass.Name = "txtClass";
            // 
            // rbSQL
            // 
            resources.ApplyResources(this.rbSQL, "rbSQL");
            this.rbSQL.Name = "rbSQL";
            this.rbSQL.CheckedChanged += new System.EventHandler(this.rbSQL_CheckedChanged);
            // 
            // txtSQL
            // 
            resources.ApplyResources(this.txtSQL, "txtSQL");
            this.txtSQL.Name = "txtSQL";
            this.txtSQL.TextChanged += new System.EventHandler(this.txtSQL_TextChanged);
            // 
            // scriptControlCtl21
            // 
            this.scriptControlCtl21.AttributeForm = null;
            resources.ApplyResources(this.scriptControlCtl21, "scriptControlCtl21");
            this.scriptControlCtl21.Name = "scriptControlCtl21";
            this.scriptControlCtl21.ShowButtons = true;
            this.scriptControlCtl21.ShowTest = true;
            this.scriptControlCtl21.VBScript = "";
            // 
            // btnInsert
            // 
            resources.ApplyResources(this.btnInsert, "btnInsert");
            this.btnInsert.Name = "btnInsert";
            this.btnInsert.Click += new System.EventHandler(this.btnInsert_Click);
            // 
            // AddFieldForm
            // 
            resources.ApplyResources(this, "$this");
            this.ControlBox = false;
            this.Controls.Add(this.btnInsert);
            this.Controls.Add(this.txtSQL);
            this.Controls.Add(this.txtClass);
            this.Controls.Add(this.rbQuery);
            this.Controls.Add(this.rbSQL);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.scriptControlCtl21);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.rbOperation);
            this.Controls.Add(this.cbQuery);
            this.Controls.Add(this.rbEmpty);
            this.Controls.Add(this.rbVbscript);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "AddFieldForm";
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numField2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numField1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

		protected override void OnActivated(EventArgs e)
		{
			EnableItems();
			base.OnActivated (e);
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			DialogResult=DialogResult.OK;
			this.Hide();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult=DialogResult.Cancel;
			this.Hide();
		}

		private void EnableItems()
		{
			// OK rule for each source: empty and VBScript always pass, a query needs a chosen
			// name, SQL needs text, and an operation needs an operator plus a section, row and
			// field on both sides.
			btnOK.Enabled=rbEmpty.Checked || (rbQuery.Checked && cbQuery.Text.Length>0) || (rbOperation.Checked && ((rbAdd.Checked || rbSub.Checked || rbPer.Checked || rbAbs.Checked) && cbSec1.Text.Length>0 && cbRow1.Text.Length>0 && numField1.Value>0 && cbSec2.Text.Length>0 && cbRow2.Text.Length>0 && numField2.Value>0)) || rbVbscript.Checked || (rbSQL.Checked && txtSQL.Text.Length>0);

			cbQuery.Enabled=rbQuery.Checked;
			groupBox1.Enabled=rbOperation.Checked;
			// The insert button only serves the script editor, so both follow the VBScript choice.
			btnInsert.Enabled=scriptControlCtl21.Enabled=rbVbscript.Checked;
			txtSQL.Enabled=rbSQL.Checked;
		}

		private void rbEmpty_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void rbQuery_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void cbQuery_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void rbOperation_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void rbAdd_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void rbSub_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void rbPer_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void rbAbs_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		/// <summary>
		/// Replaces the query list; null leaves it empty.
		/// </summary>
		public void SetQueries(string[] quers)
		{
			cbQuery.Items.Clear();
			if(quers!=null)
			{
				for(int i=0;i<quers.Length;i++)
					cbQuery.Items.Add(quers[i]);
			}
		}

		/// <summary>
		/// Both section lists get the same items; call this before setting FieldValue so that an
		/// encoded section can be selected.
		/// </summary>
		public void SetSections(string[] secs)
		{
			cbSec1.Items.Clear();
			cbSec2.Items.Clear();
			if(secs!=null)
			{
				for(int i=0;i<secs.Length;i++)
				{
					cbSec1.Items.Add(secs[i]);
					cbSec2.Items.Add(secs[i]);
				}
			}
		}

		private void cbSec1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Reloads the row list for the newly chosen section and drops the earlier rows; a null
			// result leaves the list empty.
			string[] rows=m_Frm.GetRowsForSection(cbSec1.Text);
			cbRow1.Items.Clear();
			if(rows!=null)
			{
				for(int i=0;i<rows.Length;i++)
					cbRow1.Items.Add(rows[i]);
			}
			EnableItems();
		}

		private void cbRow1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void numField1_ValueChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void cbSec2_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			string[] rows=m_Frm.GetRowsForSection(cbSec2.Text);
			cbRow2.Items.Clear();
			if(rows!=null)
			{
				for(int i=0;i<rows.Length;i++)
					cbRow2.Items.Add(rows[i]);
			}
			EnableItems();
		}

		private void cbRow2_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void numericUpDown2_ValueChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		/// <summary>
		/// Encodes the chosen source as a string that the setter below parses back; SQL text gets a
		/// leading "!".
		/// </summary>
		public string FieldValue
		{
			get
			{
				if(rbEmpty.Checked)
					return "";
				else if(rbQuery.Checked)
					return cbQuery.Text;
				else if(rbOperation.Checked)
				{
					string op="";
					if(rbAdd.Checked)
						op="ADD";
					else if(rbSub.Checked)
						op="SUBTRACT";
					else if(rbPer.Checked)
						op="PERCENT";
					else if(rbAbs.Checked)
						op="ABS";
					// Seven parts are joined by "::"; for example, Add with Sales/Net/2 and
					// Costs/Net/3 gives "ADD::Sales::Net::2::Costs::Net::3". The decimal field
					// values are cast to int.
					op=op+"::"+cbSec1.Text+"::"+cbRow1.Text+"::"+((int)numField1.Value).ToString()+
						"::"+cbSec2.Text+"::"+cbRow2.Text+"::"+((int)numField2.Value).ToString();
					return op;
				}
				else if(rbVbscript.Checked)
				{
					return "VBS::"+scriptControlCtl21.VBScript;
				}
				else if(rbSQL.Checked)
					return "!"+txtSQL.Text;
				else
					return "";
			}
			// Decodes in this order: null or empty, then a "VBS::" prefix, then one of the four
			// operator prefixes (matched upper-cased), then a leading "!" for SQL, and otherwise a
			// query name.
			set
			{
				if(value==null || value.Length==0)
					rbEmpty.Checked=true;
				else if(value.ToUpper().StartsWith("VBS::"))
				{
					rbVbscript.Checked=true;
					scriptControlCtl21.VBScript=value.Substring("VBS::".Length);
				}
				else if(value.ToUpper().StartsWith("ADD::") || value.ToUpper().StartsWith("SUBTRACT::") ||
					value.ToUpper().StartsWith("PERCENT::") || value.ToUpper().StartsWith("ABS::"))
				{
					rbOperation.Checked=true;
					// sp is indexed up to 6 in getter order. Convert.ToInt32 throws on a
					// non-numeric field, and NumericUpDown.Value throws outside Minimum..Maximum,
					// so Columns must be set first.
					string[] sp=Strings.Split2(value,"::");
					switch(sp[0])
					{
						case "ADD":
							rbAdd.Checked=true;
							break;
						case "SUBTRACT":
							rbSub.Checked=true;
							break;
						case "PERCENT":
							rbPer.Checked=true;
							break;
						case "ABS":
							rbAbs.Checked=true;
							break;
					}
					// Setting the section fires cbSec1_SelectedIndexChanged, which refills cbRow1,
					// so the row can only be set after it. On these drop-down-list boxes a text is
					// selected only when it matches a listed item.
					cbSec1.Text=sp[1];
					cbRow1.Text=sp[2];
					numField1.Value=Convert.ToInt32(sp[3]);
					cbSec2.Text=sp[4];
					cbRow2.Text=sp[5];
					numField2.Value=Convert.ToInt32(sp[6]);
				}
				else if(value.StartsWith("!"))
				{
					rbSQL.Checked=true;
					txtSQL.Text=value.Substring(1);
				}
				else
				{
					// The query name is set before the radio, so the enabling check that the radio
					// change triggers already sees it.
					cbQuery.Text=value;
					rbQuery.Checked=true;
				}
				EnableItems();
			}
		}

		private void rbVbscript_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void rbSQL_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void txtSQL_TextChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void btnInsert_Click(object sender, System.EventArgs e)
		{
			SelectFieldForm form=new SelectFieldForm();
			// Copies the section names so the picker offers the same sections as this form.
			string[] secs=new string[cbSec1.Items.Count];
			for(int i=0;i<cbSec1.Items.Count;i++)
				secs[i]=cbSec1.Items[i].ToString();
			form.SetSections(secs);
			form.Columns=(int)numField1.Maximum;
			form.ParentFrm=m_Frm;
			if(form.ShowDialog()==DialogResult.OK)
			{
				// Appends the picked field to the end of the script.
				scriptControlCtl21.VBScript+=form.Field;
			}
			// A form shown with ShowDialog is not disposed when it closes, so it is released here.
			form.Dispose();
			EnableItems();
		}
	}	
}
