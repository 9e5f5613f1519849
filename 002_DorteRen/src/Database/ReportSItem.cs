namespace DorteRen.Database
{
    public class ReportSItem
    {
        public ReportSItem(System.Data.DataRow dr)
        {
        }
    }
}
