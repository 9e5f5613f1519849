/*
 * Holds three integers, Start, End and Report, set together by the constructor.
 */
namespace DorteRen.Web
{
	public class SummaryItem
	{
		public int Start = 0;
		public int End = 0;
		public int Report = 0;

		public SummaryItem(int iStart, int iEnd, int iReport)
		{
			Start = iStart;
			End = iEnd;
			Report = iReport;
		}
	}
}
