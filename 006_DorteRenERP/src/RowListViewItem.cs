/*
 * A list view row whose sub-items after the first are CellListViewSubItem cells, each holding a
 * field string and a format. SubReport turns the row into a Report with one field and one format
 * per cell, or fills the cells from one. InsertColumn and RemoveColumn shift the cells and can
 * rewrite formula cells (PERCENT, ADD, SUBTRACT, ABS) so that their column numbers still point at
 * the same columns.
 */
using System;
using System.Windows.Forms;
using SolneNix.Utility;

namespace DorteRen.ERP
{
	/// <summary>
	/// Summary description for RowListViewItem.
	/// </summary>
	public class RowListViewItem : ListViewItem
	{
		#region Properties
		private string m_Header = "";
		// start of report
		public string[] Messages1
		{
			get{ return m_Messages1; }
			set{ m_Messages1 = value; }
		}

		private string[] m_Messages1 = null;

		public string[] Messages2
		{
			get{ return m_Messages2; }
			set{ m_Messages2 = value; }
		}

		private string[] m_Messages2 = null;

		public string Header
		{
			get{ return m_Header; }
			set{ m_Header = value; }
		}

		private string m_SubHeader = "";

		public string SubHeader
		{
			get{ return m_SubHeader; }
			set{ m_SubHeader = value; }
		}
		// end of report

		public Report SubReport
		{
			get
			{
				Report rep = new Report();
				rep.ReportTitle = Header;
				rep.SubTitle = SubHeader;
				// Sub-item 0 is the row's own text, so the arrays skip it; with iCols 3 there are
				// 4 sub-items and 3 fields.
				rep.Field = new FieldElement[SubItems.Count - 1];
				rep.Format = new string[SubItems.Count - 1];
				for (int i = 1; i < SubItems.Count; i++)
				{
					rep.Field[i-1] = new FieldElement();
					rep.Field[i-1].Value = ((CellListViewSubItem)SubItems[i]).Field;
					rep.Format[i-1] = ((CellListViewSubItem)SubItems[i]).Format;
				}
				rep.Message1 = m_Messages1;
				rep.Message2 = m_Messages2;
				return rep;
			}
			set
			{
				// A null report is ignored and leaves the row as it is.
				if (value != null)
				{
					if (value.Field != null)
						for (int i = 0; i < value.Field.Length; i++)
						{
							// Entries beyond the number of cells are dropped, so a 5-field report
							// on a 3-cell row fills only the 3 cells.
							if (i == SubItems.Count - 1) break;
							((CellListViewSubItem)SubItems[i + 1]).Field = value.Field[i].Value;
						}
					if (value.Format != null)
						for (int i = 0; i < value.Format.Length; i++)
						{
							if (i == SubItems.Count - 1) break;
							((CellListViewSubItem)SubItems[i + 1]).Format = value.Format[i];
						}
					Header = value.ReportTitle;
					SubHeader = value.SubTitle;
					// The visible row text is the title and subtitle joined by a space.
					Text = Header + " " + SubHeader;
					m_Messages1 = value.Message1;
					m_Messages2 = value.Message2;
				}
			}
		}
		#endregion

		public RowListViewItem(int iCols)
		{
			// Each column becomes an empty cell added after the row's own text sub-item.
			for (int i = 0; i < iCols; i++)
				SubItems.Add(new CellListViewSubItem());
		}

		public RowListViewItem(int iCols, Report rep) : this(iCols)
		{
			SubReport = rep;
		}

		#region Column Modification
		public void InsertColumn(int iPos, bool bModify)
		{
			// An iPos of -1 appends the cell at the end, and no formulas are rewritten.
			if (iPos == -1) SubItems.Add(new CellListViewSubItem());
			else SubItems.Insert(iPos, new CellListViewSubItem());
			if (bModify && iPos > -1)
			{
				// Dimension Type: PERCENT, ADD, SUBTRACT
				for (int i = iPos; i < SubItems.Count; i++)
				{
					CellListViewSubItem sub = (CellListViewSubItem)SubItems[i];
					if (sub.Field.StartsWith("PERCENT::")
						|| sub.Field.StartsWith("ADD::")
						|| sub.Field.StartsWith("SUBTRACT::")
						|| sub.Field.StartsWith("ABS::"))
					{
						// Parts 3 and 6 of a formula are taken as column numbers; any number at or
						// after the new position moves up one, so inserting at 2 turns 2 and 5
						// into 3 and 6.
						string[] t = SolneNix.Utility.Strings.Split2(sub.Field, "::");
						int t4 = Convert.ToInt32(t[3]);
						int t7 = Convert.ToInt32(t[6]);
						if (t4 >= iPos || t7 >= iPos)
						{
							if (t4 >= iPos) t4++;
							if (t7 >= iPos) t7++;
							// The cell is replaced with a new one that keeps its format.
							SubItems[i] = new CellListViewSubItem(
								t[0] + "::" +
								t[1] + "::" +
								t[2] + "::" +
								t4.ToString() + "::" +
								t[4] + "::" +
								t[5] + "::" +
								t7.ToString()
								,
								sub.Format);
						}
					}
				}
			}
		}

		public void RemoveColumn(int iPos, bool bModify)
		{
			SubItems.RemoveAt(iPos);
			// Skipped when the removed cell was the last one, because nothing after it has to be
			// renumbered.
			if (bModify && iPos < SubItems.Count)
			{
				// Dimension Type: PERCENT, ADD, SUBTRACT
				for (int i = iPos; i < SubItems.Count; i++)
				{
					CellListViewSubItem sub = (CellListViewSubItem)SubItems[i];
					if (sub.Field.StartsWith("PERCENT::")
						|| sub.Field.StartsWith("ADD::")
						|| sub.Field.StartsWith("SUBTRACT::")
						|| sub.Field.StartsWith("ABS::"))
					{
						string[] t = SolneNix.Utility.Strings.Split2(sub.Field, "::");
						int t4 = Convert.ToInt32(t[3]);
						int t7 = Convert.ToInt32(t[6]);
						// References at or after iPos move down one, so removing 2 turns 3 and 5
						// into 2 and 4; a reference to the removed column itself now points at the
						// column that took its place.
						if (t4 >= iPos || t7 >= iPos)
						{
							if (t4 >= iPos) t4--;
							if (t7 >= iPos) t7--;
							SubItems[i] = new CellListViewSubItem(
								t[0] + "::" +
								t[1] + "::" +
								t[2] + "::" +
								t4.ToString() + "::" +
								t[4] + "::" +
								t[5] + "::" +
								t7.ToString()
								,
								sub.Format);
						}
					}
				}
			}
		}
		#endregion
	}
}
