namespace APSWeb
    {
    public partial class Login
        {
        protected global::System.Web.UI.WebControls.Literal HeadContent;
        protected global::System.Web.UI.WebControls.Literal MainHeading;
        protected global::System.Web.UI.WebControls.Literal LoginHeading;
        protected global::System.Web.UI.HtmlControls.HtmlForm form;
        protected global::System.Web.UI.WebControls.Literal ltLoginName;
        protected global::System.Web.UI.WebControls.TextBox tbLoginName;
        protected global::System.Web.UI.WebControls.Literal ltPassword;
        protected global::System.Web.UI.WebControls.TextBox tbPassword;
        protected MySmall loginFailed;
        protected global::System.Web.UI.WebControls.LinkButton loginBtn;
        }
    }
