/*
 * Shows how many users are present in each area, each area linking to its own list. Page_Load
 * loads three translation sections, then makes the same server and version checks as the other
 * panel pages. Next it opens the database, identifies the signed-in user and tests the presence
 * switch. Without a user it sends the browser to Logout.aspx. Otherwise it builds the navigation,
 * then a header row and one counted row per listed area, or a single "no areas" heading.
 */
using APS.Translation.Core;
using Foundation;
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using APS400nAdministrator.Database;
using System.Collections.Generic;
using APS400nAdministrator.Core;

namespace APSWeb
{
    /// <summary>
    /// Presence overview: one row per area with the number of users present in it, each area
    /// linking to its list on PresenceByArea.aspx.
    /// </summary>
    public class PresenceOverview : System.Web.UI.Page
    {
        /// <summary>
        /// Filled by Page_Load: head, the three navigation bars, the heading and the area rows.
        /// </summary>
        protected Literal HeadContent;
        protected Literal MobileNavbar;
        protected Literal TopNavBar;
        protected Literal SideNavBar;
        protected Literal MainHeading;
        protected PlaceHolder MainContent;

        /// <summary>
        /// The page has no translation section of its own: its heading comes from the presence
        /// selector's texts and the area texts from the by-area page's.
        /// </summary>
        StringsContainer container = new StringsContainer("APSWebPanel", "PresenceSelector", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);
        StringsContainer areaContainer = new StringsContainer("APSWebPanel", "PresenceByArea1", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);
        /// <summary>
        /// The General section supplies the server messages, the sign-out text and the application
        /// title.
        /// </summary>
        StringsContainer generalContainer = new StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);

        /// <summary>
        /// These defaults are overwritten during loading. GetValue returns "Not Defined" for a
        /// missing key, so such a text shows "Not Defined" rather than this default.
        /// </summary>
        string rsAPSServerIsOffline = "APS Server is offline.";
        /// <summary>
        /// {0} receives the required database version 84.
        /// </summary>
        string rsMinDatabaseVersionFailed = @"Current database vesrion is less than required ({0}). Contact your system administrator please.";
        string rsMinAPSServerVersionFailed = @"Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";
        string rsSignOut = "sign out";
        string rsAppTitle = "APS Web Panel";
        string rsPresenceOverview = "Presence overview";
        string rsPresenceOverviewDescription = "Total users present in areas";
        string rsArea = "Area";
        string rsNoAreasDefined = "No areas are defined.";

        protected void Page_Load(object sender, EventArgs e)
        {
            bool APSServerOnline = false;
            bool dbVersionSufficient = false;
            bool serverVersionSufficient = false;

            //Load translation
            try
            {
                // All three sections must load. Any database failure here sends the user to
                // Default.aspx with the message before any check or query below runs.
                container.Load();
                areaContainer.Load();
                generalContainer.Load();
                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsMinAPSServerVersionFailed = generalContainer.GetValue("MinAPSServerVersionFailed");
                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");
                rsPresenceOverview = container.GetValue("PresenceOverview");
                rsPresenceOverviewDescription = container.GetValue("PresenceOverviewDescription");
                rsArea = areaContainer.GetValue("Area");
                rsNoAreasDefined = areaContainer.GetValue("NoAreasDefined");
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            //check conditions
            try
            {
                // The server-online flag and both version flags are read together, so an exception
                // from any of them is reported the same way.
                APSServerOnline = Foundation.DatabaseCfg.APSServerOnline;
                dbVersionSufficient = DatabaseCfg.GetLltResult().DBVersionSufficient;
                serverVersionSufficient = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            if (!dbVersionSufficient)
            {
                // The required version 84 is formatted into the translated message.
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinDatabaseVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }
            if (!serverVersionSufficient)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinAPSServerVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }
            if (!APSServerOnline)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", rsAPSServerIsOffline, Info.InfoTypes.Warning);
            }

            //create database instance
            var idd = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
            // Opened before the user lookup, which reads through this instance; the same instance
            // also counts presence for every area.
            idd.Open();

            //get user
            IDPerson user = null;
            try { user = Foundation.App.GetLoggedInUserData(this, idd); }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            // Tested after the user lookup. Response.Redirect(url) ends the request, so a
            // switched-off page renders nothing.
            if (!Cfg.EnablePresenceOverview)
            {
                Response.Redirect("Default.aspx");
            }

            // A null user skips the whole page build and goes to Logout.aspx.
            if (user != null)
            {
                TopNavBar.Text = Foundation.CommonResources.GetTopNavBar(user.ToString(), rsSignOut, CommonResources.ApplicationDisplayName());
                HeadContent.Text = Foundation.CommonResources.GetHeadContent(rsAppTitle);

                List<Foundation.MenuItem> menuItems = CommonResources.GetMenuItems();
                MobileNavbar.Text = Foundation.CommonResources.GetMobileNavBar(menuItems, Foundation.CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
                SideNavBar.Text = Foundation.CommonResources.GetSideNavBar(menuItems);

                MainHeading.Text = Foundation.CommonResources.GetHeading(rsPresenceOverview, 4, false);

                // As on PresenceByArea, only areas with a positive Id are listed, sorted by name.
                var areas = idd.LoadIDAreaCollection().Cast<IDArea>().Where(a => a.Id > 0).OrderBy(a => a.Name).ToList();

                Literal l = new Literal();
                // The header row appears only when at least one area passes the Id filter. If
                // every area has Id 0 or less, the "no areas" heading is shown, even though areas
                // exist.
                if (areas.Count > 0)
                {
                    // The widths 8 + 4 fill a 12-column row at every screen size, and the area
                    // rows below use the same widths.
                    l.Text = string.Format(@"
                                <div class=""row"">
                                    <div class=""large-8 medium-8 small-8 columns"">
                                        <h5>{0}</h5>
                                    </div>
                                    <div class=""large-4 medium-4 small-4 columns"">
                                        <h5>{1}</h5>
                                    </div>
                                </div>
                                    ", rsArea, rsPresenceOverviewDescription);
                    MainContent.Controls.Add(l);

                    // The flag is flipped before each row, so the first row gets "row_odd".
                    bool isZebra = true;
                    foreach (IDArea area in areas)
                    {
                        isZebra = !isZebra;

                        // The number counts only the users the signed-in login may see, the same
                        // rows PresenceByArea lists for the area.
                        int present = App.GetUsersPresentInArea(area.Id, this, idd).Count;

                        l = new Literal();
                        // The area name is HTML-encoded while the id and count are numbers. For
                        // example, three areas give the classes row_odd, row_even and row_odd in
                        // name order.
                        l.Text = string.Format(@"
                                <div class=""row {2}"">
                                    <div class=""large-8 medium-8 small-8 columns"">
                                        <h6><a class=""LinkInH5"" href=""PresenceByArea.aspx?AreaId={0}"">{1}</a></h6>
                                    </div>
                                    <div class=""large-4 medium-4 small-4 columns"">
                                        <h6>{3}</h6>
                                    </div>
                                </div>
                                    ", area.Id, Server.HtmlEncode(area.Name), isZebra ? "row_even" : "row_odd", present);
                        // Each row is a separate Literal, added in the sorted area order.
                        MainContent.Controls.Add(l);
                    }
                }
                else
                {
                    // A level-6 heading takes the place of the whole table.
                    l.Text = Foundation.CommonResources.GetHeading(rsNoAreasDefined, 6, false);
                    MainContent.Controls.Add(l);
                }
            }
            else
            {
                // Response.Redirect(url) ends the request here.
                Response.Redirect("Logout.aspx");
            }
        }
    }
}
