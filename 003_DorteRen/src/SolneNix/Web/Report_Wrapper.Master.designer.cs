namespace SolneNix.Web
{
    public partial class ReportMaster
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead MainHead;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder HeadPlaceHolder;
        protected global::System.Web.UI.HtmlControls.HtmlForm MainForm;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainTabTitlePlaceHolder;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder DetailsTabTitlePlaceHolder;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder SaveTabTitlePlaceHolder;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl PortalTitleCell;
        protected global::System.Web.UI.WebControls.Image TitleImage;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder TitlePlaceHolder;
        protected global::System.Web.UI.WebControls.LinkButton RunLinkButton;
        protected global::System.Web.UI.WebControls.Image RunImage;
        protected global::System.Web.UI.WebControls.Literal RunLiteral;
        protected global::System.Web.UI.WebControls.LinkButton ScheduleLinkButton;
        protected global::System.Web.UI.WebControls.Image ScheduleImage;
        protected global::System.Web.UI.WebControls.Literal ScheduleLiteral;
        protected global::System.Web.UI.WebControls.LinkButton SaveLinkButton;
        protected global::System.Web.UI.WebControls.Image SaveImage;
        protected global::System.Web.UI.WebControls.Literal SaveLiteral;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl ToolBar;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder ToolBarPlaceHolder;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainPlaceHolder;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder DetailsPlaceHolder;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder SavePagePlaceHolder;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder PostBackPlaceHolder;
    }
}
