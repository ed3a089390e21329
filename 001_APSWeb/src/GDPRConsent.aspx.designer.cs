namespace APSWeb
{
    public partial class GDPRConsent
    {
        protected global::System.Web.UI.WebControls.Literal HeadContent;

        protected global::System.Web.UI.WebControls.Literal MainHeading;

        protected global::System.Web.UI.WebControls.Literal GDPRHeading;

        protected global::System.Web.UI.HtmlControls.HtmlForm form;

        protected global::System.Web.UI.WebControls.Literal ltMessage;
    }
}
