/*
 * Sorts list view rows by one column, comparing as numbers or as text per column.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace DorteRen.WinConsole
{
	public class ListViewColumnSorter : IComparer
	{
		public enum CompareType { String, Double }

		/// <summary>
		/// Indexed by column number. Columns past the end of the array compare as text.
		/// </summary>
		public CompareType[] ColumnTypes = new CompareType[0];
		public int SortColumn = 0;
		public SortOrder Order = SortOrder.Ascending;

		public int Compare(object x, object y)
		{
			string a = Cell((ListViewItem)x), b = Cell((ListViewItem)y);
			int r;
			double da, db;
			// Numbers are compared only when both cells parse. For example, "10" and "9" compare
			// as 10 > 9, whereas as text "10" would sort first. If either cell fails to parse,
			// both compare as text.
			if (SortColumn < ColumnTypes.Length && ColumnTypes[SortColumn] == CompareType.Double
				&& double.TryParse(a, NumberStyles.Any, CultureInfo.InvariantCulture, out da)
				&& double.TryParse(b, NumberStyles.Any, CultureInfo.InvariantCulture, out db))
				r = da.CompareTo(db);
			else
				r = string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
			return Order == SortOrder.Descending ? -r : r;
		}

		private string Cell(ListViewItem item)
		{
			// An item with fewer subitems than SortColumn sorts as an empty cell.
			return SortColumn < item.SubItems.Count ? item.SubItems[SortColumn].Text : "";
		}
	}
}
