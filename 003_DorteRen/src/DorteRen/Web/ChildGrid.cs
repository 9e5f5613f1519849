/*
 * User control for the detail rows of a hierarchical grid. On data binding it takes the DataSet
 * held by the enclosing DataGridItem and shows its Details table, and it throws when that data
 * item is not a DataSet.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace DorteRen.Web 
{
	/// <summary>
	///		Summary description for ChildGrid.
	/// </summary>
	public class ChildGrid : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.DataGrid DetailGrid;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			DetailGrid.ItemStyle.BorderColor = System.Drawing.Color.Transparent;
			DetailGrid.HeaderStyle.BackColor = System.Drawing.Color.Transparent;
		}

		protected void DetailGrid_DataBinding(object sender, System.EventArgs e)
		{
			DataGridItem item = (DataGridItem)BindingContainer;

			if (!(item.DataItem is DataSet))
				throw new ArgumentException("Please change the TemplateDataMode attribute to 'Table' in the HierarGrid declaration");

			DataSet data = (DataSet)item.DataItem;
			DetailGrid.DataSource = data;
			DetailGrid.DataMember = "Details";
		}

		protected void DetailGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
		{
			// Runs for every bound item, header included, so the first column never shows.
			e.Item.Cells[0].Visible = false;
		}
	}
}
