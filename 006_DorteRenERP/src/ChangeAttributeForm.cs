/*
 * Dialog for choosing either the fixed value "Scopes" or an attribute path, plus an optional
 * second attribute in an advanced group that can be shown or hidden. Both browse buttons reuse the
 * shared AttrForm picker: each one re-roots the picker's tree, shows it, and copies the chosen
 * attribute's BNF text back. Every change goes through EnableItems, which recomputes which
 * controls and the OK button are enabled. When OK is pressed, the second attribute is derived from
 * the first where possible before the base class handles the click.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DorteRen.Database;
using DorteRen.WinConsole;

namespace DorteRen.ERP
{
	public class ChangeAttributeForm : OKCancelForm
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox txtAttrib;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.RadioButton rbScopes;
		private System.Windows.Forms.RadioButton rbAttribute;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.TextBox txtACAttribute;
		private System.Windows.Forms.Button btnBrowseAC;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button button1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Returns "Scopes" whenever the Scopes option is checked, ignoring any text left in the
		/// box. The setter matches "Scopes" in any case, so "scopes" selects the option and clears
		/// the text.
		/// </summary>
		public string Attribute
		{
			get
			{
				if (rbScopes.Checked)
					return "Scopes";
				else
					return txtAttrib.Text;
			}
			set
			{
				if (value.ToUpper()=="SCOPES")
				{
					rbScopes.Checked = true;
					txtAttrib.Text = "";
				}
				else
				{
					rbAttribute.Checked = true;
					txtAttrib.Text = value;
				}
				EnableItems();
			}
		}
		public string ACAttribute
		{
			get
			{
				return txtACAttribute.Text;
			}
			set
			{
				txtACAttribute.Text = value;
				EnableItems();
			}
		}

		/// <summary>
		/// Shared attribute picker. It must be assigned before either browse button is clicked,
		/// since both handlers use it without a null check; EnableItems skips the group check while
		/// it is null.
		/// </summary>
		public AttributeForm2 AttrForm = null;

		public ChangeAttributeForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.btnBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.0f);
			this.btnBrowseAC.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.0f);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChangeAttributeForm));
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.txtAttrib = new System.Windows.Forms.TextBox();
            this.rbAttribute = new System.Windows.Forms.RadioButton();
            this.rbScopes = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnBrowseAC = new System.Windows.Forms.Button();
            this.txtACAttribute = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnBrowse);
            this.groupBox1.Controls.Add(this.txtAttrib);
            this.groupBox1.Controls.Add(this.rbAttribute);
            this.groupBox1.Controls.Add(this.rbScopes);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // btnBrowse
            // 
            resources.ApplyResources(this.btnBrowse, "btnBrowse");
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // txtAttrib
            // 
            resources.ApplyResources(this.txtAttrib, "txtAttrib");
            this.txtAttrib.Name = "txtAttrib";
            this.txtAttrib.TextChanged += new System.EventHandler(this.txtAttrib_TextChanged);
            // 
            // rbAttribute
            // 
            resources.ApplyResources(this.rbAttribute, "rbAttribute");
            this.rbAttribute.Name = "rbAttribute";
            this.rbAttribute.CheckedChanged += new System.EventHandler(this.rbAttribute_CheckedChanged);
            // 
            // rbScopes
            // 
            resources.ApplyResources(this.rbScopes, "rbScopes");
            this.rbScopes.Name = "rbScopes";
            this.rbScopes.CheckedChanged += new System.EventHandler(this.rbScopes_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.btnBrowseAC);
            this.groupBox2.Controls.Add(this.txtACAttribute);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // btnBrowseAC
            // 
            resources.ApplyResources(this.btnBrowseAC, "btnBrowseAC");
            this.btnBrowseAC.Name = "btnBrowseAC";
            this.btnBrowseAC.Click += new System.EventHandler(this.btnBrowseAC_Click);
            // 
            // txtACAttribute
            // 
            resources.ApplyResources(this.txtACAttribute, "txtACAttribute");
            this.txtACAttribute.Name = "txtACAttribute";
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // ChangeAttributeForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.button1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label1);
            this.Name = "ChangeAttributeForm";
            this.Load += new System.EventHandler(this.ChangeAttributeForm_Load);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.groupBox1, 0);
            this.Controls.SetChildIndex(this.btnOK, 0);
            this.Controls.SetChildIndex(this.groupBox2, 0);
            this.Controls.SetChildIndex(this.btnCancel, 0);
            this.Controls.SetChildIndex(this.button1, 0);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion

		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			// The picker is rebuilt from the "Computer" root here and from "Device" in
			// btnBrowseAC_Click, so each opening shows the tree for its own field.
			AttrForm.List.Root = "Computer";
			AttrForm.List.BuildTree();
			AttrForm.ShowDialog(this.Owner);
			if (!AttrForm.Cancelled)
			{
				this.txtAttrib.Text = ((SingleShared)AttrForm.List.SelectedAttribute).BNF;
				// Picking a primary attribute may also fill the second field from it.
				SetACAttrib();
			}
			AttrForm.Hide();
			EnableItems();
		}

		private void rbScopes_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void rbAttribute_CheckedChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void txtAttrib_TextChanged(object sender, System.EventArgs e)
		{
			EnableItems();
		}

		private void btnBrowseAC_Click(object sender, System.EventArgs e)
		{
			AttrForm.List.Root = "Device";
			AttrForm.List.BuildTree();
			AttrForm.ShowDialog(this.Owner);
			if (!AttrForm.Cancelled)
			{
				this.txtACAttribute.Text = ((SingleShared)AttrForm.List.SelectedAttribute).BNF;
			}
			AttrForm.Hide();
			EnableItems();
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			// Shows or hides the advanced group and sets the button caption from resources to
			// match the new visibility.
			groupBox2.Visible = !groupBox2.Visible;
			if (groupBox2.Visible)
				button1.Text = Properties.Resources.Normal;
			else
				button1.Text = Properties.Resources.Advanced;
		}

		private void EnableItems()
		{
			// OK is allowed when Scopes is chosen, when attribute mode has non-empty text, or when
			// the second attribute is filled.
			btnOK.Enabled = ((rbScopes.Checked || (rbAttribute.Checked && txtAttrib.Text.Length > 0)) || (this.txtACAttribute.Text.Length > 0));
			txtAttrib.Enabled = btnBrowse.Enabled = rbAttribute.Checked;
			// The advanced group is usable only while the picker's cache holds the object named by
			// CompAttrPicker2.ROOTNAMES[2].
			if (AttrForm != null)
				groupBox2.Enabled = AttrForm.List.Cache.GetObject(CompAttrPicker2.ROOTNAMES[2])!=null;
		}
		/// <summary>
		/// Derives the second attribute by replacing everything before the first dot with "Device",
		/// so "Computer.Name" becomes "Device.Name", and keeps it only if the cache knows that
		/// attribute. It acts only when the advanced group is hidden or its text is empty; with no
		/// dot, or a dot at position 0, nothing changes.
		/// </summary>
		private void SetACAttrib()
		{
			if (!groupBox2.Visible || this.txtACAttribute.Text.Length == 0)
			{
				if (txtAttrib.Text.IndexOf(".") > 0)
				{
					string s = "Device" + txtAttrib.Text.Substring(txtAttrib.Text.IndexOf("."));
					if (AttrForm.List.Cache.GetAttribute(s) != null)
						this.txtACAttribute.Text = s;
				}
			}
		}
		protected override void  btnOK_Click(object sender, EventArgs e)
		{
			// Fills in the derived value before the base OK handling runs.
			SetACAttrib();
			base.btnOK_Click(sender,e);
		}

		private void ChangeAttributeForm_Load(object sender, System.EventArgs e)
		{
		
		}
	}
}
