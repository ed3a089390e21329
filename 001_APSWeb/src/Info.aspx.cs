/*
 * Shows a message page and then sends the browser on to another local page. Other pages call the
 * static Redirect overloads, which pack the timeout, target, title, text and type into the query
 * string of Info.aspx. Page_Load reads these values back, checks the target, registers a timed
 * client-side redirect and renders the title and text HTML-encoded. The SQLError and LowDBVersion
 * types render a bare page without touching the database, so the page still works when the
 * database is what failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using APS.Translation.Core;
using Foundation;
using APS400nAdministrator.Database;
using APS400nAdministrator.Core;

namespace APSWeb
    {
    public partial class Info : System.Web.UI.Page
        {
        /// <summary>
        /// The names double as lookup keys: Redirect reads the title with type.ToString(), and
        /// Page_Load compares the Type parameter case-insensitively.
        /// </summary>
        public enum InfoTypes
            {
            Information = 0,
            Warning = 1,         
            Error = 2,
            SQLError = 3,
            LowDBVersion = 4
            }

        StringsContainer defaultContainer = new StringsContainer("APSWebPanel", "Default", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);
        StringsContainer generalContainer = new StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);
        /// <summary>
        /// Page_Load fills these fields from the query string; without a Timeout parameter, the
        /// wait is 10 seconds.
        /// </summary>
        string _targetUrl = string.Empty;
        int _timeout = 10;
        string _title = string.Empty;
        string _msg = string.Empty;

        /// <summary>
        /// These static texts are used when the database cannot be reached, so they are never
        /// translated.
        /// </summary>
        static string _noSqlConnection = "Cannot connect to specified SQL Server, contact your system administrator to check the Web.config file setting.";
        static string _minDBVersionError = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        static string _minDBVersionErrorTitle = "Low DB version";
        static string _signOut = "Sign out";
        /// <summary>
        /// Puts the caller's title into the URL directly, with no translation lookup.
        /// </summary>
        public static void Redirect(HttpResponse response, int timeout, string targetUrl, string title, string text, InfoTypes type)
            {
            response.Redirect(string.Format("Info.aspx?Timeout={0}&TargetUrl={1}&Title={2}&Text={3}&Type={4}", timeout.ToString(), targetUrl, title, text, type.ToString()));
            }

        /// <summary>
        /// The title is looked up by type name in the General strings; if loading or formatting
        /// fails, the catch builds a fallback URL, and the finally redirects with whichever URL was
        /// set.
        /// </summary>
        public static void Redirect(HttpResponse response, int timeout, string targetUrl, string text, InfoTypes type)
            {
            string url = string.Empty;

            try
                {
                StringsContainer gencont = new StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);
                gencont.Load();
                url = string.Format("Info.aspx?Timeout={0}&TargetUrl={1}&Title={2}&Text={3}&Type={4}", timeout.ToString(), targetUrl, gencont.GetValue(type.ToString()), text, type.ToString());
                }
            catch
                {
                // The fallback uses a 60-second timeout and the SQLError type, so the Info page
                // itself will not try the database again.
                url = string.Format("Info.aspx?Timeout={0}&TargetUrl={1}&Title={2}&Text={3}&Type={4}", "60", targetUrl, "Error", _noSqlConnection, "SQLError");
                }
            finally
                {
                response.Redirect(url);
                }
            }

        protected void Page_Load(object sender, EventArgs e)
            {
            bool sqlErr = false;
            bool versionSuf = true;

            if (!IsPostBack)
                {
                if (Request.Params["Timeout"] != null)
                    {
                    // TryParse sets _timeout to 0 when parsing fails, which makes the client
                    // redirect immediate.
                    int.TryParse(Request.Params["Timeout"], out _timeout);
                    }
                if (Request.Params["TargetUrl"] != null)
                    {
                    _targetUrl = Request.Params["TargetUrl"];
                    }
                if (Request.Params["Title"] != null)
                    {
                    _title = Request.Params["Title"];
                    }
                if (Request.Params["Text"] != null)
                    {
                    _msg = Request.Params["Text"];
                    }
                if (Request.Params["Type"] != null)
                    {
                    // Only these two values change the rendering; Information, Warning, Error and
                    // any other value take the normal path below.
                    switch (Request.Params["Type"].ToLower())
                        {
                        case "sqlerror":
                            sqlErr = true;
                            break;
                        case "lowdbversion":
                            sqlErr = true;
                            versionSuf = false;
                            break;
                        }
                    }
                }

            #region redirect
            // On a postback, the parameters are not read, so _targetUrl is empty and the browser
            // goes to Default.aspx; a target that fails IsLocalUrl does the same.
            if (_targetUrl == string.Empty || !IsLocalUrl(_targetUrl))
                {
                Response.Redirect("Default.aspx");
                }
            else if (!ClientScript.IsStartupScriptRegistered("RedirectTimer"))
                {
                StringBuilder sb = new StringBuilder();
                // The timeout is in seconds and setTimeout expects milliseconds, so Timeout=10
                // gives 10000; the doubled braces produce literal braces in string.Format.
                sb.Append(string.Format("<script type=text/javascript>setTimeout(function() {{ window.location.href=\"{0}\"; }}, {1});</script>", HttpUtility.JavaScriptStringEncode(_targetUrl), (_timeout * 1000).ToString()));
                ClientScript.RegisterStartupScript(this.GetType(), "RedirectTimer", sb.ToString(), false);
                }
            #endregion

            // The normal path contacts the database for the strings and the person; a failure here
            // redirects back to Info with the Error type.
            if (!sqlErr)
                {
                IDDatabase db;
                IDPerson pers;

                db = new IDDatabase(Cfg.APSConnectionString);
                db.Open();
                pers = null;
                try
                    {
                    generalContainer.Load();
                    defaultContainer.Load();
                    _signOut = generalContainer.GetValue("Logout");
                    pers = App.GetLoggedInUserData(this, db);
                    }
                catch (Exception ex)
                    {
                    Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                    return;
                    }

                // If no one is logged in, the bar is still rendered, with an empty name.
                if (pers != null)
                    {
                    TopNavBar.Text = CommonResources.GetTopNavBar(pers.ToString(), _signOut, CommonResources.ApplicationDisplayName());
                    }
                else
                    {
                    TopNavBar.Text = CommonResources.GetTopNavBar(string.Empty, _signOut, CommonResources.ApplicationDisplayName());
                    }

                HeadContent.Text = CommonResources.GetHeadContent(CommonResources.ApplicationDisplayName());
                List<Foundation.MenuItem> mi = CommonResources.GetMenuItems();
                MobileNavbar.Text = CommonResources.GetMobileNavBar(mi, CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
                SideNavBar.Text = CommonResources.GetSideNavBar(mi);
                // The title is rendered at heading level 4 and the message at level 6, and both
                // are HTML-encoded.
                MainHeading.Text = CommonResources.GetHeading(HttpUtility.HtmlEncode(_title), 4);
                Literal l = new Literal();
                l.Text = CommonResources.GetHeading(HttpUtility.HtmlEncode(_msg), 6);
                MainContent.Controls.Add(l);
                }
            else
                {
                // The bare path shows no menu items and no sign-out text, and uses no database
                // value.
                TopNavBar.Text = CommonResources.GetTopNavBar(string.Empty, string.Empty, CommonResources.ApplicationDisplayName());
                HeadContent.Text = CommonResources.GetHeadContent(CommonResources.ApplicationDisplayName());
                MobileNavbar.Text = CommonResources.GetMobileNavBar(new List<Foundation.MenuItem>(), string.Empty);
                SideNavBar.Text = CommonResources.GetSideNavBar(new List<Foundation.MenuItem>());

                if (!versionSuf)
                    {
                    // The literal "Not Defined" is replaced with the local defaults only for
                    // LowDBVersion.
                    if (_msg == "Not Defined")
                        {
                        _msg = string.Format(_minDBVersionError, 84);
                        }

                    if (_title == "Not Defined")
                        {
                        _title = _minDBVersionErrorTitle;
                        }
                    }

                MainHeading.Text = CommonResources.GetHeading(HttpUtility.HtmlEncode(_title), 6);
                Literal l = new Literal();
                l.Text = CommonResources.GetHeading(HttpUtility.HtmlEncode(_msg), 6);
                MainContent.Controls.Add(l);
                }
            }

        private static bool IsLocalUrl(string url)
            {
            if (string.IsNullOrEmpty(url) || url.StartsWith("//") || url.StartsWith("/\\") || url.StartsWith("\\"))
                {
                return false;
                }
            return Uri.IsWellFormedUriString(url, UriKind.Relative);
            }
        }
    }
