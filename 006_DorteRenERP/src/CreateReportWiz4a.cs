/*
 * Lets the user give each field of a SQL report a data type. UpdateForm lists every field with
 * STRING as its type, then overlays any saved types, and UpdateObject rebuilds the saved types
 * from the rows in order. A click on a row places the drop-down list over that row's type column,
 * and choosing a value, leaving the list or pressing Enter or Escape hides it again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace DorteRen.ERP
{
	/// <summary>
	/// Summary description for CreateReportWiz4a.
	/// </summary>
	public class CreateReportWiz4a : DorteRen.ERP.CreateReportForm
	{
		private EditableListView editableListView1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ComboBox cbListViewCombo;	
		/// <summary>
		/// Row under the last mouse-up. The combo handlers write to it without a null check, and
		/// the combo becomes visible only after a click has set it to a row.
		/// </summary>
		private System.Windows.Forms.ListViewItem lvItem;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public CreateReportWiz4a()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.cbListViewCombo.Leave += new EventHandler(cbListViewCombo_Leave);
			this.cbListViewCombo.KeyPress += new KeyPressEventHandler(cbListViewCombo_KeyPress);
			this.editableListView1.MouseUp += new MouseEventHandler(this.editableListView1_MouseUp);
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateReportWiz4a));
			this.editableListView1 = new DorteRen.ERP.EditableListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.cbListViewCombo = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// Back
			// 
			resources.ApplyResources(this.Back, "Back");
			// 
			// Next
			// 
			resources.ApplyResources(this.Next, "Next");
			// 
			// Cancel
			// 
			resources.ApplyResources(this.Cancel, "Cancel");
			// 
			// editableListView1
			// 
			this.editableListView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
			this.editableListView1.FullRowSelect = true;
			this.editableListView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			resources.ApplyResources(this.editableListView1, "editableListView1");
			this.editableListView1.Name = "editableListView1";
			this.editableListView1.UseCompatibleStateImageBehavior = false;
			this.editableListView1.View = System.Windows.Forms.View.Details;
			this.editableListView1.SelectedIndexChanged += new System.EventHandler(this.editableListView1_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			resources.ApplyResources(this.columnHeader1, "columnHeader1");
			// 
			// columnHeader2
			// 
			resources.ApplyResources(this.columnHeader2, "columnHeader2");
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// cbListViewCombo
			// 
			this.cbListViewCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbListViewCombo.Items.AddRange(new object[] {
            resources.GetString("cbListViewCombo.Items"),
            resources.GetString("cbListViewCombo.Items1"),
            resources.GetString("cbListViewCombo.Items2")});
			resources.ApplyResources(this.cbListViewCombo, "cbListViewCombo");
			this.cbListViewCombo.Name = "cbListViewCombo";
			this.cbListViewCombo.SelectedIndexChanged += new System.EventHandler(this.cbListViewCombo_SelectedIndexChanged);
			// 
			// CreateReportWiz4a
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.cbListViewCombo);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.editableListView1);
			this.Name = "CreateReportWiz4a";
			this.Controls.SetChildIndex(this.Back, 0);
			this.Controls.SetChildIndex(this.Next, 0);
			this.Controls.SetChildIndex(this.editableListView1, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.Cancel, 0);
			this.Controls.SetChildIndex(this.cbListViewCombo, 0);
			this.ResumeLayout(false);
		}
		#endregion

		private void editableListView1_SelectedIndexChanged(object sender, System.EventArgs e) {
		}

		protected override void GoToNext()
		{
			CreateReportForm frm = new CreateReportWiz5();

			// Tell the next form to load the object
			frm.UpdateForm();

			// Make sure the next form starts in the same place
			// as this one
			SetPosition(this, frm);
			base.GoToNext();
			frm.ShowDialog(Owner);
			if (frm.GoneBack)
			{
				SetPosition(frm, this);
				Show();
			}
			frm.Close();
			frm.Dispose();
		}

		public override void UpdateForm()
		{
			// Update the list box
			for (int i=0; i<Report[0].Field.Length; i++)
				this.editableListView1.Items.Add(
					new ListViewItem(
						new string[] { Report[0].Field[i].Value, "STRING" } ));

			if (Report[0].FieldTypes==null || Report[0].FieldTypes.Length==0)
				return;

			// Update the types, making sure we don't have too few fields
			// (if so, we fail without problems anyway).
			try 
			{
				// The loop treats FieldTypes as two rows with the types in row 1, so Length/2 is
				// the number of saved types: three fields give Length 6 and i runs 0 to 2. It also
				// stops at the list's row count, and an exception leaves the remaining rows at
				// STRING.
				for (int i=0; i<Report[0].FieldTypes.Length/2 && i<editableListView1.Items.Count; i++)
					editableListView1.Items[i].SubItems[1].Text = Report[0].FieldTypes[1, i];
			} 
			catch 
			{
				// bad? oh well
			}
		}

		protected override void UpdateObject()
		{
			// Types are rebuilt from scratch, one AddFT per row with an empty name, so the i-th
			// type lines up with the i-th field.
			Report[0].FieldTypes = null;

			for (int i=0; i<editableListView1.Items.Count; i++)
				Report[0].AddFT("", editableListView1.Items[i].SubItems[1].Text);
		}

		private void cbListViewCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			lvItem.SubItems[1].Text = cbListViewCombo.Text;
			cbListViewCombo.Visible = false;
		}

		private void cbListViewCombo_Leave(object sender, System.EventArgs e)
		{
			lvItem.SubItems[1].Text = cbListViewCombo.Text;
			cbListViewCombo.Visible = false;
		}

		private void cbListViewCombo_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Escape and Enter both hide the combo without waiting for a selection.
			switch (e.KeyChar)
			{
				case '\x1B':
					cbListViewCombo.Text = lvItem.SubItems[1].Text;
					cbListViewCombo.Visible = false;
					break;
				case '\r':
					cbListViewCombo.Visible = false;
					break;
			}
		}

		private void editableListView1_MouseUp(object sender, MouseEventArgs e)
		{
			lvItem = editableListView1.GetItemAt(e.X, e.Y);

			if (lvItem != null)
			{
				// Get the real size of the ListViewItem subitem
				Rectangle r = lvItem.Bounds;
			
				// Item bounds go negative on the left when the list is scrolled sideways. If the
				// type column would end left of the view, no editor is shown. If the row starts
				// off-screen, the width is cut to what stays visible, at most the list's width.
				// Otherwise it is the type column's width, capped the same way.
				if ((r.Left + editableListView1.Columns[1].Width) < 0)
				{
					return;
				}
				else if (r.Left < 0)
				{
					if ((r.Left + editableListView1.Columns[1].Width) > editableListView1.Width)
					{
						r.Width = editableListView1.Width;
						r.X = 0;
					}
					else
					{
						r.Width = editableListView1.Columns[1].Width + r.Left;
						r.X = 2;
					}
				}
				else
				{
					if (editableListView1.Columns[1].Width > editableListView1.Width)
					{
						r.Width = editableListView1.Width;
					}
					else
					{
						r.Width = editableListView1.Columns[1].Width;
						r.X = 2;
					}
				}
							
				// Item bounds are in the list's coordinates while the combo belongs to the form,
				// so the list's position and the first column's width are added: r.X 2, first
				// column 120 and list Left 10 give X 132.
				r.Y += editableListView1.Top;
				r.X += editableListView1.Columns[0].Width + editableListView1.Left;
				// Get the item, transform the size, and position the ComboBox control
				this.cbListViewCombo.Bounds = r;		
				this.cbListViewCombo.Text = lvItem.SubItems[1].Text;
				this.cbListViewCombo.Visible = true;
				this.cbListViewCombo.BringToFront();
				this.cbListViewCombo.Focus();
			}
		}
	}
}
