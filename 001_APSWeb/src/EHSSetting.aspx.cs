/*
 * Builds the visitor-registration landing page. It loads translated strings, checks server and
 * database status, finds the signed-in person, and then renders three link buttons, each enabled
 * only when that person holds the matching permission. Page_Load first fills the rs fields from
 * two string containers. It then sends the user to Default.aspx with a message on a load failure,
 * version shortfall or offline server, and redirects away if the feature is disabled or no one is
 * logged in. Each button carries its index in an IdType attribute, and lb_Click reads that index
 * back to pick the target page, so the index order in both methods must match.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using APS.Translation.Core;
using APS400nAdministrator.Core;
using APS400nAdministrator.Database;
using Foundation;

namespace APSWeb
{
    public partial class EHSSetting: Page
    {
        /// <summary>
        /// Page-specific strings; the second container supplies shared ones such as the sign-out
        /// label, the app title and the status messages.
        /// </summary>
        StringsContainer container = new StringsContainer("APSWebPanel", "EHSSetting", Cfg.DefaultLanguage, Cfg.APSConnectionString);
        StringsContainer generalContainer = new StringsContainer("APSWebPanel", "General", Cfg.DefaultLanguage, Cfg.APSConnectionString);

        /// <summary>
        /// English defaults that Page_Load replaces from the containers; if loading throws, the
        /// page redirects and returns before any of them is used.
        /// </summary>
        string rsAPSServerIsOffline = "Cannot activate system functions, APS Server is offline.";
        string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";
        string rsSignOut = "sign out";
        string rsAppTitle = "APS Web Panel";
        string rsEHSSetting = "Visitors registration system";
        string rsQualification = "Qualification management";
        string rsContracts = "Visitors registration";
        string rsContractsHistory = "Contracts history";
        string rsContractHistoryDescription = "Finished and expired contracts";
        string rsContractHistoryUnavailable = "Contract history is not available";
        string rsQualificationDescription = "Set contractor personnel qualification";
        string rsContractsDescription = "Manage visitors registration";
        string rsQualificationDisabled = "No authorization to manage qualifications";
        string rsContractsDisabled = "No authorization to manage visitors registration";

        protected void Page_Load(object sender, EventArgs e)
        {
            // All three flags start false, so a value that never got assigned would read as
            // offline or too old.
            bool serverOnline = false;
            bool dbVersionSufficient = false;
            bool APSVersionSufficient = false;

            // Strings are loaded before the status checks so the version and offline messages
            // below use the configured language.
            try
            {
                container.Load();
                generalContainer.Load();

                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsMinAPSServerVersionFailed = generalContainer.GetValue("MinAPSServerVersionFailed");
                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");
                rsEHSSetting = container.GetValue("EHSSetting");
                rsQualification = container.GetValue("Qualification");
                rsContracts = container.GetValue("Contracts");
                rsContractsHistory = container.GetValue("ContractHistory");
                rsContractHistoryDescription = container.GetValue("ContractHistoryDescription");
                rsContractHistoryUnavailable = container.GetValue("ContractHistoryUnavailable");
                rsQualificationDescription = container.GetValue("QualificationDescription");
                rsContractsDescription = container.GetValue("ContractsDescription");
                rsQualificationDisabled = container.GetValue("QualificationDisabled");
                rsContractsDisabled = container.GetValue("ContractsDisabled");
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message,
                    Info.InfoTypes.Error);
                return;
            }

            try
            {
                serverOnline = DatabaseCfg.APSServerOnline;
                dbVersionSufficient = DatabaseCfg.GetLltResult().DBVersionSufficient;
                APSVersionSufficient = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message,
                    Info.InfoTypes.Error);
                return;
            }

            if (!dbVersionSufficient)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinDatabaseVersionFailed, 84),
                    Info.InfoTypes.LowDBVersion);
            }

            if (!APSVersionSufficient)
            {
                // The default server-version text has no {0} placeholder, so string.Format ignores
                // the extra argument unless a translated text adds one. This failure also uses the
                // LowDBVersion info type, the same as the database check.
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinAPSServerVersionFailed, 84),
                    Info.InfoTypes.LowDBVersion);
            }

            if (!serverOnline)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", rsAPSServerIsOffline,
                    Info.InfoTypes.Warning);
            }

            // With the module switched off in configuration the page is skipped; one-argument
            // Response.Redirect ends the response, so nothing below runs.
            if(!Cfg.EHSEnabled)
            {
                Response.Redirect("Default.aspx");
            }

            // Used for the login lookup and the three permission queries below.
            IDDatabase database = new IDDatabase(Cfg.APSConnectionString, false);
            database.Open();


            IDPerson loggedInPerson = null;
            try
            {
                // A lookup error goes to Default.aspx with its message, while a null result falls
                // through to the Logout.aspx branch at the end.
                loggedInPerson = App.GetLoggedInUserData(this, database);
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message,
                    Info.InfoTypes.Error);
                return;
            }

            if (loggedInPerson != null)
            {
                this.TopNavBar.Text = CommonResources.GetTopNavBar(loggedInPerson.ToString(), rsSignOut, CommonResources.ApplicationDisplayName());
                this.HeadContent.Text = CommonResources.GetHeadContent(rsAppTitle);

                // One menu list feeds both the mobile and the side navigation bars.
                List<Foundation.MenuItem> menuItems = CommonResources.GetMenuItems();

                this.MobileNavbar.Text = CommonResources.GetMobileNavBar(menuItems,
                    CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
                this.SideNavBar.Text = CommonResources.GetSideNavBar(menuItems);

                MainHeading.Text = CommonResources.GetHeading(rsEHSSetting, 4, false);

                Literal literal = new Literal();

                // Each pass writes one row: an opening div literal, the button, then a closing
                // literal with the description. Index 0 is visitor registration, 1 is contract
                // history and 2 is qualification.
                for (int i = 0; i < 3;++i)
                {
                    literal = new Literal();
                    literal.Text = @"
                        <div class=""row"">
                            <div class=""large-6 medium-6 small-12 columns"">
                        ";
                    this.MainContent.Controls.Add(literal);

                    // The buttons are rebuilt on every request, including postbacks, which lets
                    // ASP.NET find the clicked button and raise its Click event.
                    LinkButton lb = new LinkButton();

                    string lbDescription = string.Empty;

                    if (i == 0)
                    {
                        lb.Text = rsContracts;
                        // The button is clickable only when the person has at least one request
                        // permission. Otherwise it gets the disabled class and no Click handler,
                        // so a postback from it runs no redirect.
                        if (database.EHSRequestPermissionGetIdList_idOsoba(loggedInPerson.Id, false, true).Count > 0)
                        {
                            lbDescription = rsContractsDescription;
                            lb.CssClass = "button radius expand";
                            lb.Click += lb_Click;
                        }
                        else
                        {
                            lbDescription = rsContractsDisabled;
                            lb.CssClass = "button radius expand disabled";
                        }
                    }
                    else if (i == 1)
                    {
                        lb.Text = rsContractsHistory;
                        // History uses the same permission query as registration, so these two
                        // buttons are always enabled or disabled together.
                        if (database.EHSRequestPermissionGetIdList_idOsoba(loggedInPerson.Id, false, true).Count > 0)
                        {
                            lbDescription = rsContractHistoryDescription;
                            lb.CssClass = "button radius expand";
                            lb.Click += lb_Click;
                        }
                        else
                        {
                            lbDescription = rsContractHistoryUnavailable;
                            lb.CssClass = "button radius expand disabled";
                        }
                    }
                    else if (i == 2)
                    {
                        lb.Text = rsQualification;
                        // Qualification depends on the trainer list rather than on request
                        // permissions.
                        if (database.EHSTrainerGetIdList_idOsoba(loggedInPerson.Id, false, true).Count > 0)
                        {
                            lbDescription = rsQualificationDescription;
                            lb.CssClass = "button radius expand";
                            lb.Click += lb_Click;
                        }
                        else
                        {
                            lbDescription = rsQualificationDisabled;
                            lb.CssClass = "button radius expand disabled";
                        }
                    }

                    // The index is rendered as an attribute so lb_Click can map the button back to
                    // its target page.
                    lb.Attributes.Add("IdType", i.ToString());
                    this.MainContent.Controls.Add(lb);

                    literal = new Literal();
                    // {0} appears twice so the same description shows in both the medium-up and
                    // the small-screen layouts.
                    literal.Text = string.Format(@"
                            </div>
                            <div class=""large-6 medium-6 hide-for-small columns"">
                                <h6 class=""foruserfunctiontext"">{0}</h6>
                            </div>
                            <div class=""small-12 hide-for-medium-up columns text-center"">
                                <h6 class=""foruserfunctiontext_small"">{0}</h6>
                            </div>
                        </div>
                    ", lbDescription);
                    this.MainContent.Controls.Add(literal);
                }
            }
            else
            {
                // With no logged-in person, no menu or buttons are rendered and the user is sent
                // to Logout.aspx.
                Response.Redirect("Logout.aspx");
            }
        }

        /// <summary>
        /// Shared Click handler for the enabled buttons: IdType 0, 1 and 2 go to the registration
        /// list, history list and training list pages. Any other value leaves the user on this
        /// page.
        /// </summary>
        private void lb_Click(object sender, EventArgs e)
        {
            LinkButton lb = sender as LinkButton;
            // int.Parse throws if the attribute is missing or not numeric; each button added in
            // Page_Load gets it from the loop index.
            int idType = int.Parse(lb.Attributes["IdType"]);

            if(idType == 0)
            {
                Response.Redirect("EHSContractList.aspx");
            }
            else if(idType == 1)
            {
                Response.Redirect("EHSHistoryContractList.aspx");
            }
            else if(idType == 2)
            {
                Response.Redirect("EHSTrainingList.aspx");
            }
        }
    }
}
