/*
 * Builds the presence menu page: it loads translated labels, checks the server state and versions,
 * finds the signed-in user and adds three buttons that each lead to a presence view. Page_Load
 * first fills the label fields from two string containers, then reads the server and version flags
 * from DatabaseCfg, then opens a database to look up the user. Without a user it sends the browser
 * to Logout.aspx. The buttons are built in code on each load and share B_Click, which reads the
 * IdType attribute set during the loop to choose the target page.
 */
using System;
using APS.Translation.Core;
using APS400nAdministrator.Core;
using APS400nAdministrator.Database;
using Foundation;
using System.Web.UI;
using System.Collections.Generic;
using System.Web.UI.WebControls;

namespace APSWeb
{
    public partial class Default : Page
    {
        protected Literal HeadContent;
        protected Literal MobileNavbar;
        protected Literal TopNavBar;
        protected Literal SideNavBar;
        protected Literal MainHeading;
        protected PlaceHolder MainContent;

        /// <summary>
        /// Two containers over the same connection and language: this one holds the
        /// PresenceSelector strings, generalContainer the General strings. Page_Load calls Load on
        /// both before any GetValue.
        /// </summary>
        private StringsContainer container = new StringsContainer("APSWebPanel", "PresenceSelector", Cfg.DefaultLanguage, Cfg.APSConnectionString);
        private StringsContainer generalContainer = new StringsContainer("APSWebPanel", "General", Cfg.DefaultLanguage, Cfg.APSConnectionString);

        /// <summary>
        /// English defaults; Page_Load overwrites each one with the value from a container.
        /// </summary>
        private string rsAPSServerIsOffline = "Cannot activate system functions, APS Server is offline.";
        private string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        private string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";
        private string rsSignOut = "sign out";
        private string rsAppTitle = "APS Web Panel";
        private string rsPresence = "Presence";

        private string rsOverview = "Presence overview";
        private string rsPresenceByFolder = "Presence by folder";
        private string rsPresenceByArea = "Presence by area";
        private string rsOverviewDescription = "Total users present in areas";
        private string rsPresenceByFolderDescription = "List of users' presence by folder";
        private string rsPresenceByAreaDescription = "List of users' presence by area";

        protected void Page_Load(object sender, EventArgs e)
        {
            Boolean serverOnline = false;
            Boolean dbVersionOK = false;
            Boolean serverVersionOK = false;
            try
            {
                // Any exception while loading or looking up strings redirects with the exception
                // message and ends the method, so no controls are built.
                container.Load();
                generalContainer.Load();
                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsMinAPSServerVersionFailed = generalContainer.GetValue("MinAPSServerVersionFailed");
                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");
                rsPresence = container.GetValue("Presence");
                rsOverview = container.GetValue("PresenceOverview");
                rsPresenceByFolder = container.GetValue("PresenceByFolder");
                rsPresenceByArea = container.GetValue("PresenceByArea");
                rsOverviewDescription = container.GetValue("PresenceOverviewDescription");
                rsPresenceByFolderDescription = container.GetValue("PresenceByFolderDescription");
                rsPresenceByAreaDescription = container.GetValue("PresenceByAreaDescription");
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            try
            {
                // Server state and version flags come in a separate try; a failure here redirects
                // and returns like the string step.
                serverOnline = DatabaseCfg.APSServerOnline;                
                dbVersionOK = DatabaseCfg.GetLltResult().DBVersionSufficient;
                serverVersionOK = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            if (!dbVersionOK)
            {
                // The value 84 goes into the text's {0} placeholder; String.Format ignores it when
                // the text has no placeholder, as in the default server-version text.
                String s = String.Format(rsMinDatabaseVersionFailed, 84);
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", s, Info.InfoTypes.LowDBVersion);
            }

            if (!serverVersionOK)
            {
                String s = String.Format(rsMinAPSServerVersionFailed, 84);
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", s, Info.InfoTypes.LowDBVersion);
            }

            if (!serverOnline)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", rsAPSServerIsOffline, Info.InfoTypes.Warning);
            }

            // The database is opened with the same connection string as the containers and passed
            // to GetLoggedInUserData to find the signed-in user.
            IDDatabase dbase = new IDDatabase(Cfg.APSConnectionString, false);
            dbase.Open();

            IDPerson user = null;
            try
            {
                user = App.GetLoggedInUserData(this, dbase);
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }                       

            // A null user means no signed-in session, handled by the Response.Redirect to
            // Logout.aspx in the else branch.
            if (user != null)
            {
                if (!Cfg.EnablePresenceOverview)
                {
                    CommonResources.RedirectDefault(this.Page.Response);
                }
                TopNavBar.Text = CommonResources.GetTopNavBar(user.ToString(), rsSignOut, CommonResources.ApplicationDisplayName());
                HeadContent.Text = CommonResources.GetHeadContent(rsAppTitle);
                // The same menu item list feeds both the mobile and the side navigation.
                List<Foundation.MenuItem> items = CommonResources.GetMenuItems();
                MobileNavbar.Text = CommonResources.GetMobileNavBar(items, CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
                SideNavBar.Text = CommonResources.GetSideNavBar(items);
                MainHeading.Text = CommonResources.GetHeading(rsPresence, 4, false);

                // Each pass i = 0, 1, 2 adds one row; i picks the label and description and is
                // also stored on the button as IdType.
                Literal l = new Literal();
                for (int i = 0; i < 3; i++)
                {
                    // A row is split into three controls because a LinkButton cannot sit inside a
                    // literal's markup: this literal opens the row and left column, then comes the
                    // button, then a literal that closes them.
                    l = new Literal();
                    l.Text = @"
                        <div class=""row"">
                            <div class=""large-6 medium-6 small-12 columns"">
                        ";
                    MainContent.Controls.Add(l);
                    LinkButton b = new LinkButton();
                    // Buttons are recreated and wired on every load, postbacks included, because
                    // ASP.NET raises a dynamically added control's Click only if the control
                    // exists again on the postback.
                    b.Click += B_Click;
                    String desc = String.Empty;
                    if (i == 0)
                    {
                        b.Text = rsOverview;
                        desc = rsOverviewDescription;
                    } else if (i == 1)
                    {
                        b.Text = rsPresenceByFolder;
                        desc = rsPresenceByFolderDescription;
                    } else
                    {
                        b.Text = rsPresenceByArea;
                        desc = rsPresenceByAreaDescription;
                    }
                    
                    b.CssClass = "button radius expand";
                    // IdType is rendered as an HTML attribute and is the only link between a
                    // button and its target page in B_Click.
                    b.Attributes.Add("IdType", i.ToString());
                    MainContent.Controls.Add(b);
                    l = new Literal();
                    // The description is written twice; the classes hide-for-small and
                    // hide-for-medium-up choose which copy appears for the screen width.
                    l.Text = $@"
                            </div>
                            <div class=""large-6 medium-6 hide-for-small columns"">
                                <h6 class=""foruserfunctiontext"">{desc}</h6>
                            </div>
                            <div class=""small-12 hide-for-medium-up columns text-center"">
                                <h6 class=""foruserfunctiontext_small"">{desc}</h6>
                            </div>
                        </div>
                    ";

                    MainContent.Controls.Add(l);
                }
            }
            else
            {
                Response.Redirect("Logout.aspx");
            }
        }

        /// <summary>
        /// Shared Click handler for the three menu buttons; runs after Page_Load has rebuilt them
        /// on the postback.
        /// </summary>
        private void B_Click(object sender, EventArgs e)
        {
            Int32 IdType = -1;
            // For example, the second button carries "1", which parses to 1 and selects
            // PresenceByFolder.aspx.
            IdType = Int32.Parse((sender as LinkButton).Attributes["IdType"]);
            switch (IdType)
            {
                case 0:
                    Response.Redirect("PresenceOverview.aspx");
                    return;
                case 1:
                    Response.Redirect("PresenceByFolder.aspx");
                    return;                   
                // Index 2 lands here, so any value other than 0 or 1 opens PresenceByArea.aspx.
                default:
                    Response.Redirect("PresenceByArea.aspx");
                    return;
            }           
        }
    }
}
