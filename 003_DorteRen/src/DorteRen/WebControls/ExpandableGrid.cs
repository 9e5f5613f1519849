/*
 * A DataGrid of master rows, each followed by its child rows: bound to a DataSet whose first table holds the
 * master rows and whose first relation leads to the child rows. For every master row the page names a child
 * template (TemplateSelection, e.g. ChildGrid.ascx); the template is loaded into a row under the master row,
 * with a DataSet holding the child rows as table "Details" as its data item.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;

namespace DorteRen.WebControls
{
    public class ExpandableGridTemplateSelectionEventArgs : EventArgs
    {
        public DataGridItem Item;
        public string TemplateFilename = "";

        public ExpandableGridTemplateSelectionEventArgs(DataGridItem item)
        {
            Item = item;
        }
    }

    public delegate void ExpandableGridTemplateSelectionEventHandler(object sender, ExpandableGridTemplateSelectionEventArgs e);

    public class ExpandableGrid : DataGrid
    {
        public event ExpandableGridTemplateSelectionEventHandler TemplateSelection;

        protected override void OnItemDataBound(DataGridItemEventArgs e)
        {
            base.OnItemDataBound(e);
            var row = e.Item.DataItem as DataRowView;
            if (row == null || row.Row.Table.ChildRelations.Count == 0) return;
            if (e.Item.ItemType != ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem) return;

            DataRow[] children = row.Row.GetChildRows(row.Row.Table.ChildRelations[0]);
            if (children.Length == 0) return;
            var args = new ExpandableGridTemplateSelectionEventArgs(e.Item);
            if (TemplateSelection != null) TemplateSelection(this, args);
            if (args.TemplateFilename.Length == 0) return;

            var details = new DataSet();
            DataTable dt = children[0].Table.Clone();
            dt.TableName = "Details";
            foreach (DataRow r in children) dt.ImportRow(r);
            details.Tables.Add(dt);

            var item = new DataGridItem(e.Item.ItemIndex, -1, ListItemType.Item) { DataItem = details, EnableViewState = false };
            var cell = new TableCell { ColumnSpan = Math.Max(1, e.Item.Cells.Count) };
            item.Cells.Add(cell);
            cell.Controls.Add(Page.LoadControl(args.TemplateFilename));
            var table = (Table)e.Item.Parent;
            table.Rows.AddAt(table.Rows.GetRowIndex(e.Item) + 1, item);
            item.DataBind();
        }
    }
}
