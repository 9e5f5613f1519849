/*
 * A ListView row that carries one sub-report and shows that sub-report's title as its text.
 */
using System.Windows.Forms;

using SolneNix.Utility;

namespace DorteRen.ERP
{
	public class SummaryListViewItem : ListViewItem
	{
		Report							m_Report				= null;
		public Report Report
		{
			get 
			{
				return m_Report;
			}
			// Setting the report keeps the row text in step with its title; a null report gives an
			// empty row.
			set
			{
				m_Report			= value;
				if ( m_Report != null )
					Text			= m_Report.ReportTitle;
				else
					Text			= "";
			}
		}
		public SummaryListViewItem() : base ( )
		{
		}
		public SummaryListViewItem ( Report rep ) : this ( )
		{
			Report					= rep;
		}
	}
}
