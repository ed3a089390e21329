/*
 * Declares the server controls of the user setting page as protected fields of the partial class,
 * so the code-behind part can set their text, attributes and CSS classes. The page has a layout
 * group (head, navigation bars, main heading) and a current-password check, followed by login
 * name, password and PIN sections, each with placeholders for tooltip labels, literals, text boxes
 * and one message label.
 */
namespace APSWeb
{
    public partial class UserSetting
    {
        /// <summary>
        /// The Literal fields here receive whole HTML fragments built in Page_Load, such as the
        /// head content and navigation bars.
        /// </summary>
        protected global::System.Web.UI.WebControls.Literal HeadContent;

        protected global::System.Web.UI.WebControls.Literal MobileNavbar;

        protected global::System.Web.UI.WebControls.Literal TopNavBar;

        protected global::System.Web.UI.WebControls.Literal SideNavBar;

        protected global::System.Web.UI.WebControls.Literal MainHeading;

        protected global::System.Web.UI.HtmlControls.HtmlForm form;

        protected global::System.Web.UI.WebControls.Literal SubHeadCurrentPassword;

        /// <summary>
        /// Each ph...WithToolTip placeholder stays empty until Page_Load adds a tooltip label to it
        /// on each request.
        /// </summary>
        protected global::System.Web.UI.WebControls.PlaceHolder phCurrentPasswordWithToolTip;

        protected global::System.Web.UI.WebControls.Literal ltCurrentPassword;

        protected global::System.Web.UI.WebControls.TextBox tbCurrentPassword;

        protected global::APSWeb.MySmall lblCurrentPasswordError;

        protected global::System.Web.UI.WebControls.Literal SubHeadLoginName;

        protected global::System.Web.UI.WebControls.PlaceHolder phUserNameWithToolTip;

        protected global::System.Web.UI.WebControls.Literal ltUserName;

        protected global::System.Web.UI.WebControls.TextBox tbLoginName;

        protected global::System.Web.UI.WebControls.PlaceHolder phRepeatUserNameWithToolTip;

        protected global::System.Web.UI.WebControls.Literal ltRepeatUserName;

        protected global::System.Web.UI.WebControls.TextBox tbRetypeLoginName;

        /// <summary>
        /// Each lbl...Error field reports its section's result through Text and a CssClass of
        /// error, confirmation or hide; lblCurrentPasswordError only ever gets error or hide.
        /// </summary>
        protected global::APSWeb.MySmall lblRetypeLoginNameError;

        protected global::System.Web.UI.WebControls.Literal SubHeadPassword;

        protected global::System.Web.UI.WebControls.PlaceHolder phPasswordWithToolTip;

        protected global::System.Web.UI.WebControls.Literal ltPassword;

        protected global::System.Web.UI.WebControls.TextBox tbPassword;

        protected global::System.Web.UI.WebControls.PlaceHolder phRetypePasswordWithToolTip;

        protected global::System.Web.UI.WebControls.Literal ltRetypePassword;

        protected global::System.Web.UI.WebControls.TextBox tbRetypePassword;

        protected global::APSWeb.MySmall lblRetypePasswordError;

        protected global::System.Web.UI.WebControls.Literal SubHeadPIN;

        protected global::System.Web.UI.WebControls.PlaceHolder phPINWithToolTip;

        protected global::System.Web.UI.WebControls.Literal ltPIN;

        protected global::System.Web.UI.WebControls.TextBox tbPIN;

        protected global::System.Web.UI.WebControls.PlaceHolder phRetypePINWithToolTip;

        protected global::System.Web.UI.WebControls.Literal ltRetypePIN;

        protected global::System.Web.UI.WebControls.TextBox tbRetypePIN;

        protected global::APSWeb.MySmall lblRetypePINError;

        /// <summary>
        /// submitBtn gets its caption and Click handler in Page_Load, and only when a logged-in
        /// person is found.
        /// </summary>
        protected global::System.Web.UI.WebControls.LinkButton submitBtn;
    }
}
