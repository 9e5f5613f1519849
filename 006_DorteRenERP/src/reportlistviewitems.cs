/*
 * List items that each show one report record per row. Setting Item clears the columns and refills
 * them: ReportsListViewItem shows ID, name and description to match the three columns ReportsCtl
 * sets up, and ReportSSListViewItem shows name and description. A null Item is stored but leaves
 * the previous columns on screen.
 */
using System.Windows.Forms;
using DorteRen.Database;
using DorteRen.Utility;

namespace DorteRen.ERP
{
	public class ReportsListViewItem : ListViewItem
	{
		/// <summary>
		/// holds the reportitems loaded.
		/// </summary>
		public ReportItem Item
		{
			get { return m_rItem; }
			set
			{
				m_rItem = value;
				if (m_rItem != null)
				{
					SubItems.Clear();
					Text = m_rItem.ID.ToString();
					SubItems.Add (m_rItem.Name);
					SubItems.Add (m_rItem.Description);
				}
			}
		}
		private ReportItem m_rItem = null;

		public ReportsListViewItem() : base()
		{
		}
	}

	/// <summary>
	/// for loading up the XMLReports
	/// </summary>
	public class ReportSSListViewItem : ListViewItem
	{
		public ReportSItem Item
		{
			get { return m_rItem; }
			set
			{
				m_rItem = value;
				if (m_rItem != null)
				{
					SubItems.Clear();
					Text = m_rItem.Name;
					SubItems.Add (m_rItem.Description);
				}
			}
		}
		private ReportSItem m_rItem = null;

		public ReportSSListViewItem() : base()
		{
		}

		public ReportSSListViewItem(ReportSItem ri) : base()
		{
			Item = ri;
		}
	}
}
