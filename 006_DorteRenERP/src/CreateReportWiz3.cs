/*
 * Column page of the report wizard. The user picks data attributes into a two-column list of
 * attribute and display name, then reorders or deletes them; the list is copied to and from the
 * first entry of Report. Cross-tabulation reports keep their columns in Report[0].Detail[0]
 * instead, and their first row is locked in place. Next_Click checks every column against the
 * report's product before moving on. GoToNext then opens CreateReportWiz4 modally and shows this
 * page again if the user goes back.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using DorteRen;
using DorteRen.Utility;
using DorteRen.Database;
using DorteRen.WinConsole;

using SolneNix.Utility;


namespace DorteRen.ERP
{
	public class CreateReportWiz3 : DorteRen.ERP.CreateReportForm
	{
		private System.Windows.Forms.Label label1;
		protected System.Windows.Forms.Button btnAdd;
		protected System.Windows.Forms.Button btnDelete;
		protected System.Windows.Forms.Button btnUp;
		protected System.Windows.Forms.Button btnDown;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		protected System.Windows.Forms.ListView lvObjects;
		private System.ComponentModel.IContainer components = null;

		public CreateReportWiz3()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The first column that does not fit the product shows a warning and stops without
		/// advancing. A DMS report needs device items, an MSS report needs columns starting with
		/// SingleShared.COMPUTERROOT, and an all-products report needs columns starting with
		/// "COMBINED"; both prefix tests compare in upper case.
		/// </summary>
		protected override void Next_Click(object sender, System.EventArgs e)
		{
			for ( int i = 0; i < lvObjects.Items.Count; i++ )
			{
				string attr		= lvObjects.Items[i].Text;
				attr			= CachedMetaData.RemoveDoubleQuotesFromBNF ( attr );

				string message	= "";
				// encourage users not to configure a MSS report on DMS attributes and vice versa.
				if ( Report[0].LDProduct == DorteRen.Utility.LDPRODUCT.DMS &&
					 !SingleShared.IsDeviceItem ( attr ) )
					message		= String.Format ( DorteRen.ERP.Properties.Resources.This_is_an_Asset_Control_report1, SingleShared.DEVICEROOT );
				else if ( Report[0].LDProduct == DorteRen.Utility.LDPRODUCT.MSS && 
						  !attr.ToUpper().StartsWith(SingleShared.COMPUTERROOT.ToUpper()))
					message		= String.Format ( DorteRen.ERP.Properties.Resources.This_is_Management_Suite1, SingleShared.COMPUTERROOT );
				// The product can match only one of the three tests, so this plain if never
				// overwrites a message set above.
				if ( Report[0].LDProduct == DorteRen.Utility.LDPRODUCT.ALLPRODUCTS && 
						  !attr.ToUpper().StartsWith("COMBINED"))
					message		= String.Format ( DorteRen.ERP.Properties.Resources.This_is_Combined_Management1, "Combined" );

				if ( message.Length > 0 )
				{
					MessageBox.Show ( message );
					return;
				}
			}
			base.Next_Click (sender, e);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateReportWiz3));
			this.lvObjects = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.label1 = new System.Windows.Forms.Label();
			this.btnAdd = new System.Windows.Forms.Button();
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnUp = new System.Windows.Forms.Button();
			this.btnDown = new System.Windows.Forms.Button();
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
			// lvObjects
			// 
			this.lvObjects.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
			this.lvObjects.FullRowSelect = true;
			this.lvObjects.HideSelection = false;
			resources.ApplyResources(this.lvObjects, "lvObjects");
			this.lvObjects.MultiSelect = false;
			this.lvObjects.Name = "lvObjects";
			this.lvObjects.UseCompatibleStateImageBehavior = false;
			this.lvObjects.View = System.Windows.Forms.View.Details;
			this.lvObjects.SelectedIndexChanged += new System.EventHandler(this.lvObjects_SelectedIndexChanged);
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
			// btnAdd
			// 
			resources.ApplyResources(this.btnAdd, "btnAdd");
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnDelete
			// 
			resources.ApplyResources(this.btnDelete, "btnDelete");
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnUp
			// 
			resources.ApplyResources(this.btnUp, "btnUp");
			this.btnUp.Name = "btnUp";
			this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
			// 
			// btnDown
			// 
			resources.ApplyResources(this.btnDown, "btnDown");
			this.btnDown.Name = "btnDown";
			this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
			// 
			// CreateReportWiz3
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.btnDown);
			this.Controls.Add(this.btnUp);
			this.Controls.Add(this.btnDelete);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lvObjects);
			this.Name = "CreateReportWiz3";
			this.Controls.SetChildIndex(this.lvObjects, 0);
			this.Controls.SetChildIndex(this.Back, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.btnAdd, 0);
			this.Controls.SetChildIndex(this.btnDelete, 0);
			this.Controls.SetChildIndex(this.Next, 0);
			this.Controls.SetChildIndex(this.btnUp, 0);
			this.Controls.SetChildIndex(this.Cancel, 0);
			this.Controls.SetChildIndex(this.btnDown, 0);
			this.ResumeLayout(false);
            
		}
		#endregion

		/// <summary>
		/// The next page is filled and placed at this page's position before this one moves on,
		/// then shown modally under the same owner. If the user came back, this page is moved to
		/// where the next page was and shown again; the next page is closed in either case.
		/// </summary>
		protected override void GoToNext()
		{
				CreateReportWiz4 form	= new CreateReportWiz4();
				form.UpdateForm();
				SetPosition ( this, form );
				base.GoToNext ();
				form.ShowDialog ( Owner );
				if ( form.GoneBack )
				{
					SetPosition ( form, this );
					Show();
				}
				form.Close();
				form.Dispose();
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			if ( lvObjects.SelectedItems.Count > 0 )
			{
				try
				{
					// MultiSelect is off, so at most one item is handled here.
					foreach ( ListViewItem item in lvObjects.SelectedItems )
					{
						// In a cross-tabulation the first row must stay, so trying to delete it
						// only shows a message.
						if ( Report[0].Type == SolneNix.Utility.Report.TYPE.CROSSTABULATION )
						{
							if ( item.Index == 0 )
								MessageBox.Show ( DorteRen.ERP.Properties.Resources.Must_keep_the_first_item_in, DorteRen.ERP.Properties.Resources.Cannot_delete );
							else
								lvObjects.Items.Remove ( item );
						}
						else
							lvObjects.Items.Remove ( item );
					}
				}
				catch{}
			}
			EnableButtons();
		}

		/// <summary>
		/// Each of the three blocks turns its button off if anything throws. Example: a
		/// cross-tabulation with rows 0, 1 and 2, with row 1 selected, enables Delete and Down but
		/// not Up.
		/// </summary>
		protected virtual void EnableButtons ( )
		{
			try
			{
				btnDown.Enabled		= btnUp.Enabled = btnDelete.Enabled = (lvObjects.SelectedItems.Count > 0);
				// In a cross-tabulation the first row cannot be deleted.
				if ( Report[0].Type == SolneNix.Utility.Report.TYPE.CROSSTABULATION )
					if ( btnDelete.Enabled )
						btnDelete.Enabled = (lvObjects.SelectedItems[0].Index > 0);
			}
			catch
			{
				btnDown.Enabled		= btnUp.Enabled = btnDelete.Enabled = false;
			}
			try
			{
				if ( btnDown.Enabled )
				{
					// Down is off on the last row and, in a cross-tabulation, also on the locked
					// first row.
					btnDown.Enabled	= (lvObjects.SelectedItems[0].Index < (lvObjects.Items.Count - 1));
					if ( Report[0].Type == SolneNix.Utility.Report.TYPE.CROSSTABULATION )
						if ( btnDown.Enabled )
							btnDown.Enabled	= (lvObjects.SelectedItems[0].Index > 0);
				}
			}
			catch
			{
				btnDown.Enabled		= false;
			}
			try
			{
				if ( btnUp.Enabled )
					btnUp.Enabled	= (lvObjects.SelectedItems[0].Index > 0);
				// In a cross-tabulation Up also needs an index above 1, so no row can move into
				// the locked first place.
				if ( Report[0].Type == SolneNix.Utility.Report.TYPE.CROSSTABULATION )
					if ( btnUp.Enabled )
						btnUp.Enabled = (lvObjects.SelectedItems[0].Index > 1);
			}
			catch
			{
				btnUp.Enabled		= false;
			}
			Next.Enabled		= (lvObjects.Items.Count > 0);
		}

		private void lvObjects_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			EnableButtons();
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			// Cleared so the shared dialog does not offer the name left over from its last use.
			DisplayForm.DisplayName	= "";
			DisplayForm.ShowDialog ( );
			if ( !DisplayForm.Cancelled )
			{
				// Only the first selected attribute is added, in quotes, with the entered display
				// name as the second column.
				String[] attrName		= DisplayForm.List.GetSelectedAttrBNFs();
				if ( attrName != null && attrName.Length > 0 )
				{
					string attr			= SingleShared.AddQuotes ( attrName[0] );
					ListViewItem item	= lvObjects.Items.Add ( attr );
					item.SubItems.Add ( DisplayForm.DisplayName );
				}
			}
			EnableButtons();
		}

		private void btnUp_Click(object sender, System.EventArgs e)
		{
			if ( lvObjects.SelectedItems.Count > 0 )
			{
				ListViewItem		item	= lvObjects.SelectedItems[0];
				int					ind		= item.Index;
				string				text	= item.Text;
				string				text1	= item.SubItems[1].Text;
				// The row moves by being removed and re-created one place higher with the same two
				// texts, so it relies on Up being off at index 0. Example: rows A, B, C with B
				// selected become B, A, C.
				lvObjects.Items.RemoveAt ( ind );
				ListViewItem		item2	= lvObjects.Items.Insert( ind - 1, text );
				item2.SubItems.Add ( text1 );
				item2.Selected		= true;
			}
			EnableButtons();
		}

		private void btnDown_Click(object sender, System.EventArgs e)
		{
			if ( lvObjects.SelectedItems.Count > 0 )
			{
				ListViewItem		item	= lvObjects.SelectedItems[0];
				int					ind		= item.Index;
				string				text	= item.Text;
				string				text1	= item.SubItems[1].Text;
				// Example: rows A, B, C with B selected become A, C, B; Down is off on the last
				// row, so ind + 1 never passes the end.
				lvObjects.Items.RemoveAt ( ind );
				ListViewItem		item2	= lvObjects.Items.Insert( ind + 1, text );
				item2.SubItems.Add ( text1 );
				item2.Selected		= true;
			}
			EnableButtons();
		}

		public override void UpdateForm()
		{
			SolneNix.Utility.FieldElement[] fields   = Report[0].Field;
            System.Collections.Generic.List<ColumnElement> headers    = Report[0].ColumnHdr;
			// Cross-tabulation columns are read from the first detail section rather than from the
			// report itself.
			if ( Report[0].Type == SolneNix.Utility.Report.TYPE.CROSSTABULATION )
			{
				fields				= Report[0].Detail[0].Field;
				headers				= Report[0].Detail[0].ColumnHdr;
			}
			if ( fields != null )
			{
				for ( int i = 0; i < fields.Length; i++ )
				{
					// An exception skips only the rest of this field; a row already in the list
					// is given an empty display name.
					ListViewItem item	= null;
					try
					{
						item				= lvObjects.Items.Add ( fields[i].Value );
						// The display name is the header at the same index when it is present and
						// not blank. A blank or missing header gives the text after the first dot
						// with quotes removed, so "Computer"."Name" shows as Name.
						if ( headers.Count >= i + 1 )
						{
							if ( headers[i] == null ||
								 headers[i].Name.Trim ( ).Length == 0 )
							{
								if ( fields[i].Value.IndexOf ( "." ) > -1 )
									item.SubItems.Add ( fields[i].Value.Substring (fields[i].Value.IndexOf(".")+1).Replace ("\"","") );
								else
									item.SubItems.Add ( fields[i].Value );
							}
							else
								item.SubItems.Add ( headers[i].Name );
						}
						else
						{
							if ( fields[i].Value.IndexOf ( "." ) > -1 )
								item.SubItems.Add ( fields[i].Value.Substring (fields[i].Value.IndexOf(".")+1).Replace ("\"","") );
							else
								item.SubItems.Add ( fields[i].Value );
						}
					}
					catch
					{
						if ( item != null && item.SubItems.Count < 2 )
							item.SubItems.Add ( "" );
					}
				}
			}
			EnableButtons();
			base.UpdateForm ();
		}

		protected override void UpdateObject()
		{
			// Existing fields and headers are cleared first, so they are rebuilt from scratch in
			// the list's current order.
			if ( Report[0].Type == SolneNix.Utility.Report.TYPE.CROSSTABULATION )
			{
				Report[0].Detail[0].Field			= null;
				Report[0].Detail[0].ColumnHdr		= null;
			}
			else
			{
				Report[0].Field						= null;
				Report[0].ColumnHdr					= null;
			}
			for ( int i = 0; i < lvObjects.Items.Count; i++ )
			{
				// The attribute's own name serves as the header when a row has no display name.
				SingleAttribute attr	= new SingleAttribute ( (SingleDatabase) Database, lvObjects.Items[i].Text );
				try
				{
					if ( Report[0].Type == SolneNix.Utility.Report.TYPE.CROSSTABULATION )
					{
						Report[0].Detail[0].AddField ( "", lvObjects.Items[i].Text, "", 0, 0, 0, 256, 256 );
						if ( lvObjects.Items[i].SubItems.Count > 1 && lvObjects.Items[i].SubItems[1].Text.Length > 0 )
							Report[0].Detail[0].AddColumnHeader ( lvObjects.Items[i].SubItems[1].Text, "" );
						else
							Report[0].Detail[0].AddColumnHeader ( attr.Name, "" );
					}
					else
					{
						Report[0].AddField ( "", lvObjects.Items[i].Text, "", 0, 0, 0, 256, 256 );
						if ( lvObjects.Items[i].SubItems.Count > 1 && lvObjects.Items[i].SubItems[1].Text.Length > 0 )
							Report[0].AddColumnHeader ( lvObjects.Items[i].SubItems[1].Text, "" );
						else
							Report[0].AddColumnHeader ( attr.Name, "" );
					}
				}
				catch{}
			}
		}
	}
}
