namespace APSWeb
    {
    public partial class Functions
        {
        protected global::System.Web.UI.WebControls.Literal HeadContent;
        protected global::System.Web.UI.WebControls.Literal MobileNavbar;
        protected global::System.Web.UI.WebControls.Literal TopNavBar;
        protected global::System.Web.UI.WebControls.Literal SideNavBar;
        protected global::System.Web.UI.WebControls.Literal MainHeading;
        protected global::System.Web.UI.WebControls.PlaceHolder MainContent;
        }
    }
