/*
 * Renders a paged, filterable list of EHSContract records as HTML literals, with labels, tooltips
 * and calendar names taken from translation containers. Page_Load runs on each request: it loads
 * strings, checks cached server and database state, resolves the signed-in person, then reads
 * filter, page and sort values from session. With those values it counts matches, fetches the ids
 * for one page of 20, loads each contract with its members, statuses and activities, and writes
 * one markup block per contract. The click handlers write session values (filters, page number,
 * sort order) and redirect to the same URL, so the next plain GET rebuilds the list from session.
 */
using System;
using APS.Translation.Core;
using APS400nAdministrator.Core;
using APS400nAdministrator.Database;
using Foundation;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Globalization;
using System.Web.UI.WebControls;

namespace APSWeb
{
    public partial class EHSHistoryContractList : System.Web.UI.Page
    {
        /// <summary>
        /// Both containers are only constructed here; Page_Load calls Load on each before it reads
        /// any key with GetValue.
        /// </summary>
        private StringsContainer container = new StringsContainer("APSWebPanel", "ContractHistoryList", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);
        private StringsContainer generalContainer = new StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);

        // General
        private string rsAPSServerIsOffline = "Cannot activate system functions, APS Server is offline.";
        private string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        private string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";
        private string rsSignOut = "sign out";
        private string rsAppTitle = "APS Web Panel";

        /// <summary>
        /// Used three times: as the placeholder of both date boxes and as the text of the value-0
        /// first row in both dropdowns.
        /// </summary>
        private string rsAll = "all";

        // Contract list page
        private string rsUserContractsOverview = "Registered visits overview";
        private string rsNoContracts = "There are no ongoing or scheduled registered visits.";

        // Columns
        private string rsListTerm = "Term";
        /// <summary>
        /// Page_Load reads translation keys for From through Users, but not for the Term label
        /// above, so Term keeps its English text; it labels the date row of the small-screen
        /// layout.
        /// </summary>
        private string rsListFrom = "From";
        private string rsListTo = "To";
        private string rsListCompanyName = "Company";
        private string rsListContractName = "Contract";
        private string rsListStatus = "Status";
        private string rsListUsers = "Users";

        private string rsApply = "Apply";

        // Mouseover string
        private string rsEditContract = "Edit registered visit";
        /// <summary>
        /// Page_Load replaces this value and the four tooltip texts below from the container; no
        /// key is read for rsEditContract above, so that text stays in English.
        /// </summary>
        private string rsViewContract = "View registered visit";
        private string rsActivitiesToolTip = "Activities: ";
        private string rsMembersToolTip = "Members: ";
        private string rsNoActivitiesToolTip = "No activities assigned";
        private string rsNoMembersToolTip = "No members assigned";

        // Date Time Range Picker variables
        private string rsRDTDone = "Done";
        private string rsRDTPrev = "Prev";
        private string rsRDTNext = "Next";
        private string rsRDTToday = "Today";
        private string rsRDTJanuary = "January";
        private string rsRDTFebruary = "February";
        private string rsRDTMarch = "March";
        private string rsRDTApril = "April";
        private string rsRDTMay = "May";
        private string rsRDTJune = "June";
        private string rsRDTJuly = "July";
        private string rsRDTAugust = "August";
        private string rsRDTSeptember = "September";
        private string rsRDTOctober = "October";
        private string rsRDTNovember = "November";
        private string rsRDTDecember = "December";
        private string rsRDTJan_3l = "Jan";
        private string rsRDTFeb_3l = "Feb";
        private string rsRDTMar_3l = "Mar";
        private string rsRDTApr_3l = "Apr";
        private string rsRDTMay_3l = "May";
        private string rsRDTJun_3l = "Jun";
        private string rsRDTJul_3l = "Jul";
        private string rsRDTAug_3l = "Aug";
        private string rsRDTSep_3l = "Sep";
        private string rsRDTOct_3l = "Oct";
        private string rsRDTNov_3l = "Nov";
        private string rsRDTDec_3l = "Dec";
        private string rsRDTMonday = "Monday";
        private string rsRDTTuesday = "Tuesday";
        private string rsRDTWednesday = "Wednesday";
        private string rsRDTThursday = "Thursday";
        private string rsRDTFriday = "Friday";
        private string rsRDTSaturday = "Saturday";
        private string rsRDTSunday = "Sunday";
        private string rsRDTMon_3l = "Mon";
        private string rsRDTTue_3l = "Tue";
        private string rsRDTWed_3l = "Wed";
        private string rsRDTThu_3l = "Thu";
        private string rsRDTFri_3l = "Fri";
        private string rsRDTSat_3l = "Sat";
        private string rsRDTSun_3l = "Sun";
        private string rsRDTMo_2l = "Mo";
        private string rsRDTTu_2l = "Tu";
        private string rsRDTWe_2l = "We";
        private string rsRDTTh_2l = "Th";
        private string rsRDTFr_2l = "Fr";
        private string rsRDTSa_2l = "Sa";
        private string rsRDTSu_2l = "Su";
        private string rsRDTWeek_2l = "Wk";

        /// <summary>
        /// These four literals receive ready-made HTML strings from CommonResources once a
        /// signed-in person is found.
        /// </summary>
        protected System.Web.UI.WebControls.Literal HeadContent;
        protected System.Web.UI.WebControls.Literal MobileNavbar;
        protected System.Web.UI.WebControls.Literal TopNavBar;
        protected System.Web.UI.WebControls.Literal SideNavBar;

        protected System.Web.UI.WebControls.Literal MainHeading;
        protected System.Web.UI.WebControls.Literal fromButton;
        protected System.Web.UI.WebControls.Literal toButton;
        protected System.Web.UI.WebControls.Literal companyNameButton;
        protected System.Web.UI.WebControls.Literal contractNameButton;
        protected System.Web.UI.WebControls.Literal statusButton;
        protected System.Web.UI.WebControls.LinkButton usersButton;
        /// <summary>
        /// Containter of control for paging functionality. 
        /// </summary>
        /// <remarks>
        /// Should not be visible if there is just one page. 
        /// Should not be visible if there are no results. 
        /// </remarks>
        protected System.Web.UI.HtmlControls.HtmlGenericControl paginationContainer;
        /// <summary>
        /// Cell with controls for paging - links for going to the next, previous, first and last page and links to pages. 
        /// </summary>
        protected System.Web.UI.WebControls.Literal literalPagination;
        /// <summary>
        /// Receives one Literal per listed contract, or a single heading Literal when the page has
        /// no rows.
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder MainContent;
        protected System.Web.UI.WebControls.TextBox tbFrom;
        protected System.Web.UI.WebControls.TextBox tbTo;
        protected System.Web.UI.WebControls.DropDownList ddlName;
        protected System.Web.UI.WebControls.DropDownList ddlStatus;
        protected System.Web.UI.WebControls.Button buttonApply;
        /// <summary>
        /// The names of this button and of hpPageNumber are passed to DisplayPagination;
        /// buttonChangePage_Click reads the page number from hpPageNumber.
        /// </summary>
        protected Button buttonChangePage;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpPageNumber;

        //Date Time Range Picker APSWEBPM-645
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTDone;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTPrev;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTNext;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTToday;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTJanuary;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTFebruary;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTMarch;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTApril;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTMay;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTJune;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTJuly;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTAugust;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTSeptember;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTOctober;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTNovember;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTDecember;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTJan_3l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTFeb_3l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTMar_3l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTApr_3l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTMay_3l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTJun_3l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTJul_3l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTAug_3l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTSep_3l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTOct_3l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTNov_3l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTDec_3l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTSunday;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTMonday;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTTuesday;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTWednesday;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTThursday;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTFriday;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTSaturday;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTSun_3l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTMon_3l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTTue_3l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTWed_3l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTThu_3l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTFri_3l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTSat_3l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTSu_2l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTMo_2l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTTu_2l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTWe_2l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTTh_2l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTFr_2l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTSa_2l;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hpRDTWeek_2l;


        /// <summary>
        /// Runs on first loads and on postbacks alike, and in ASP.NET it runs before any button
        /// click handler, so on a postback the list is built once from the old session values
        /// before the handler saves new values and redirects.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            /// Attributes for checking the state of the services
            /// 
            ///                                           serverOnline : true if working, false if offline
            ///                                           dbVersionSufficient : true if version of database is sufficient
            ///                                           serverVersionSufficient : true if version of server is sufficient
            bool serverOnline = false, dbVersionSufficient = false, serverVersionSufficient = false;

            // If any translation lookup throws, the user is sent to Default.aspx with the
            // exception message and nothing else on the page is built.
            try
            {
                // Load has to come before the GetValue calls below, on both containers.
                container.Load();
                generalContainer.Load();

                // General
                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed"); // {0} is MinDBVersion
                rsMinAPSServerVersionFailed = generalContainer.GetValue("MinAPSServerVersionFailed");
                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");

                // Contract list page
                rsUserContractsOverview = container.GetValue("Header");
                rsNoContracts = container.GetValue("NoHistory");

                rsApply = container.GetValue("Apply");

                rsAll = container.GetValue("all");

                // Columns
                rsListFrom = container.GetValue("From");
                rsListTo = container.GetValue("To");
                rsListCompanyName = container.GetValue("ListCompanyName");
                rsListContractName = container.GetValue("ListContractName");
                rsListStatus = container.GetValue("Status");
                rsListUsers = container.GetValue("Users");

                // Mouseover string
                rsViewContract = container.GetValue("ViewContract");
                rsActivitiesToolTip = container.GetValue("Activities");
                rsMembersToolTip = container.GetValue("Members");
                rsNoActivitiesToolTip = container.GetValue("NoActivities");
                rsNoMembersToolTip = container.GetValue("NoMembers");
            }
            catch (Exception ex)
            {
                // The return keeps the rest of Page_Load from running whatever Info.Redirect does
                // with the response.
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            /// Check if APS Server can be reached, check for DB and for APSServerVersion 
            /// attributes are refreshed. They are the 'Cached' values and shows the state 
            /// of the system in recent 1 minute. 
            try
            {
                // The three values are copied into locals here so the checks below all act on one
                // reading; any exception from DatabaseCfg leads to the same error redirect as the
                // string loading.
                serverOnline = DatabaseCfg.APSServerOnline;
                dbVersionSufficient = DatabaseCfg.GetLltResult().DBVersionSufficient;
                serverVersionSufficient = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            /// DB version check
            if (!dbVersionSufficient)
            {
                // Each failing check below redirects to Default.aspx; they run in the order
                // database version, server version, server online, then the EHS switch.
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx",
                    string.Format(rsMinDatabaseVersionFailed, 84),
                    Info.InfoTypes.LowDBVersion);
            }

            /// APS Server version check
            if (!serverVersionSufficient)
            {
                // The server version failure is reported with the same InfoTypes.LowDBVersion
                // value as the database version failure.
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx",
                    string.Format(rsMinAPSServerVersionFailed, 84),
                    Info.InfoTypes.LowDBVersion);
            }

            /// APS Server connection check
            if (!serverOnline)
            {
                Info.Redirect(Response,
                    Cfg.DefaultErrorTimeout,
                    "Default.aspx",
                    rsAPSServerIsOffline,
                    Info.InfoTypes.Warning);
            }

            /// Redirect to default page if EHS isn't enabled
            if (!Cfg.EHSEnabled)
            {
                // Response.Redirect with only a URL ends the response, so nothing after this line
                // runs when EHS is disabled.
                Response.Redirect("Default.aspx");
            }

            // This one IDDatabase instance serves every query in the rest of Page_Load.
            IDDatabase database = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
            database.Open();
            IDPerson person = null;

            try
            {
                // An exception here means an error redirect; a null person instead falls through
                // to the Logout redirect at the end of the method.
                person = App.GetLoggedInUserData(this, database);
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            // The person is set on the database before any of the EHS queries below run.
            database.LoggedInUser = person;

            if (person != null)
            {
                // Navigation and head markup are built only for a signed-in person, using the
                // person's ToString text as the displayed name.
                TopNavBar.Text = CommonResources.GetTopNavBar(person.ToString(), rsSignOut, CommonResources.ApplicationDisplayName());
                HeadContent.Text = CommonResources.GetHeadContent(rsAppTitle);

                List<Foundation.MenuItem> menuItems = CommonResources.GetMenuItems();
                MobileNavbar.Text = CommonResources.GetMobileNavBar(menuItems, CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
                SideNavBar.Text = CommonResources.GetSideNavBar(menuItems);
                MainHeading.Text = CommonResources.GetHeading(rsUserContractsOverview, 4, false);

                // Used only by the no-rows branch at the end; each listed contract gets its own
                // new Literal.
                Literal literal = new Literal();

                var fid = new EHSContractStatus();
                fid.LoadStrings();

                // A null filter means no restriction; these are read from session on every
                // request, postbacks included, so the list always reflects the saved filter and
                // not unsaved control values.
                DateTime? filter_From = null, filter_To = null;
                int? filter_CompanyId = null;
                EHSStatuses? filter_Status = null;
                int pageNumber = 1; // first page set as default

                if (Session["EHSContractHistoryList_Filter_From"] != null)
                {
                    filter_From = (DateTime)Session["EHSContractHistoryList_Filter_From"];
                }

                if (Session["EHSContractHistoryList_Filter_To"] != null)
                {
                    filter_To = (DateTime)Session["EHSContractHistoryList_Filter_To"];
                }

                // A stored 0 comes from the value-0 first dropdown row and means all companies, so
                // it leaves the filter null; for example a saved CompanyId of 0 produces
                // filter_CompanyId == null.
                if (Session["EHSContractHistoryList_Filter_CompanyId"] != null && (int)Session["EHSContractHistoryList_Filter_CompanyId"] != 0)
                {
                    filter_CompanyId = (int)Session["EHSContractHistoryList_Filter_CompanyId"];
                }

                if (Session["EHSContractHistoryList_Filter_StatusId"] != null && (int)Session["EHSContractHistoryList_Filter_StatusId"] != 0)
                {
                    // The stored int is cast straight to EHSStatuses; as with the company, 0 means
                    // all statuses and leaves the filter null.
                    filter_Status = (EHSStatuses)(int)Session["EHSContractHistoryList_Filter_StatusId"];
                }

                // se the specified page if set. Create from session variable. 
                if (Session["EHSContractHistoryList_PageNumber"] != null && (int)Session["EHSContractHistoryList_PageNumber"] != 0)
                {
                    // A stored 0 is ignored as well, so the page falls back to the first page.
                    pageNumber = (int)Session["EHSContractHistoryList_PageNumber"];
                }

                // Copies of the column captions, assigned to the header controls only when at
                // least one contract is listed.
                string fromButtonText = rsListFrom;
                string toButtonText = rsListTo;
                string companyNameButtonText = rsListCompanyName;
                string contractNameButtonText = rsListContractName;
                string statusButtonText = rsListStatus;
                string usersButtonText = rsListUsers;

                //Date Time Range Picker APSWEBPM-645
                rsRDTDone = generalContainer.GetValue("Calendar_Done");
                rsRDTPrev = generalContainer.GetValue("Calendar_Previous");
                rsRDTNext = generalContainer.GetValue("Calendar_Next");
                rsRDTToday = generalContainer.GetValue("Calendar_Today");
                rsRDTJanuary = generalContainer.GetValue("January");
                rsRDTFebruary = generalContainer.GetValue("February");
                rsRDTMarch = generalContainer.GetValue("March");
                rsRDTApril = generalContainer.GetValue("April");
                rsRDTMay = generalContainer.GetValue("May");
                rsRDTJune = generalContainer.GetValue("June");
                rsRDTJuly = generalContainer.GetValue("July");
                rsRDTAugust = generalContainer.GetValue("August");
                rsRDTSeptember = generalContainer.GetValue("September");
                rsRDTOctober = generalContainer.GetValue("October");
                rsRDTNovember = generalContainer.GetValue("November");
                rsRDTDecember = generalContainer.GetValue("December");
                rsRDTJan_3l = generalContainer.GetValue("January_3l");
                rsRDTFeb_3l = generalContainer.GetValue("February_3l");
                rsRDTMar_3l = generalContainer.GetValue("March_3l");
                rsRDTApr_3l = generalContainer.GetValue("April_3l");
                rsRDTMay_3l = generalContainer.GetValue("May_3l");
                rsRDTJun_3l = generalContainer.GetValue("June_3l");
                rsRDTJul_3l = generalContainer.GetValue("July_3l");
                rsRDTAug_3l = generalContainer.GetValue("August_3l");
                rsRDTSep_3l = generalContainer.GetValue("September_3l");
                rsRDTOct_3l = generalContainer.GetValue("October_3l");
                rsRDTNov_3l = generalContainer.GetValue("November_3l");
                rsRDTDec_3l = generalContainer.GetValue("December_3l");
                rsRDTMonday = generalContainer.GetValue("Monday");
                rsRDTTuesday = generalContainer.GetValue("Tuesday");
                rsRDTWednesday = generalContainer.GetValue("Wednesday");
                rsRDTThursday = generalContainer.GetValue("Thursday");
                rsRDTFriday = generalContainer.GetValue("Friday");
                rsRDTSaturday = generalContainer.GetValue("Saturday");
                rsRDTSunday = generalContainer.GetValue("Sunday");
                rsRDTMon_3l = generalContainer.GetValue("Monday_3l");
                rsRDTTue_3l = generalContainer.GetValue("Tuesday_3l");
                rsRDTWed_3l = generalContainer.GetValue("Wednesday_3l");
                rsRDTThu_3l = generalContainer.GetValue("Thursday_3l");
                rsRDTFri_3l = generalContainer.GetValue("Friday_3l");
                rsRDTSat_3l = generalContainer.GetValue("Saturday_3l");
                rsRDTSun_3l = generalContainer.GetValue("Sunday_3l");
                rsRDTMo_2l = generalContainer.GetValue("Monday_2l");
                rsRDTTu_2l = generalContainer.GetValue("Tuesday_2l");
                rsRDTWe_2l = generalContainer.GetValue("Wednesday_2l");
                rsRDTTh_2l = generalContainer.GetValue("Thursday_2l");
                rsRDTFr_2l = generalContainer.GetValue("Friday_2l");
                rsRDTSa_2l = generalContainer.GetValue("Saturday_2l");
                rsRDTSu_2l = generalContainer.GetValue("Sunday_2l");
                rsRDTWeek_2l = generalContainer.GetValue("Calendar_Week_2l");

                // Hidden input values are rendered into the page on each request, so the browser
                // receives the current language's calendar names every time.
                hpRDTDone.Value = rsRDTDone;
                hpRDTPrev.Value = rsRDTPrev;
                hpRDTNext.Value = rsRDTNext;
                hpRDTToday.Value = rsRDTToday;
                hpRDTJanuary.Value = rsRDTJanuary;
                hpRDTFebruary.Value = rsRDTFebruary;
                hpRDTMarch.Value = rsRDTMarch;
                hpRDTApril.Value = rsRDTApril;
                hpRDTMay.Value = rsRDTMay;
                hpRDTJune.Value = rsRDTJune;
                hpRDTJuly.Value = rsRDTJuly;
                hpRDTAugust.Value = rsRDTAugust;
                hpRDTSeptember.Value = rsRDTSeptember;
                hpRDTOctober.Value = rsRDTOctober;
                hpRDTNovember.Value = rsRDTNovember;
                hpRDTDecember.Value = rsRDTDecember;
                hpRDTJan_3l.Value = rsRDTJan_3l;
                hpRDTFeb_3l.Value = rsRDTFeb_3l;
                hpRDTMar_3l.Value = rsRDTMar_3l;
                hpRDTApr_3l.Value = rsRDTApr_3l;
                hpRDTMay_3l.Value = rsRDTMay_3l;
                hpRDTJun_3l.Value = rsRDTJun_3l;
                hpRDTJul_3l.Value = rsRDTJul_3l;
                hpRDTAug_3l.Value = rsRDTAug_3l;
                hpRDTSep_3l.Value = rsRDTSep_3l;
                hpRDTOct_3l.Value = rsRDTOct_3l;
                hpRDTNov_3l.Value = rsRDTNov_3l;
                hpRDTDec_3l.Value = rsRDTDec_3l;
                hpRDTSunday.Value = rsRDTSunday;
                hpRDTMonday.Value = rsRDTMonday;
                hpRDTTuesday.Value = rsRDTTuesday;
                hpRDTWednesday.Value = rsRDTWednesday;
                hpRDTThursday.Value = rsRDTThursday;
                hpRDTFriday.Value = rsRDTFriday;
                hpRDTSaturday.Value = rsRDTSaturday;
                hpRDTSun_3l.Value = rsRDTSun_3l;
                hpRDTMon_3l.Value = rsRDTMon_3l;
                hpRDTTue_3l.Value = rsRDTTue_3l;
                hpRDTWed_3l.Value = rsRDTWed_3l;
                hpRDTThu_3l.Value = rsRDTThu_3l;
                hpRDTFri_3l.Value = rsRDTFri_3l;
                hpRDTSat_3l.Value = rsRDTSat_3l;
                hpRDTSu_2l.Value = rsRDTSu_2l;
                hpRDTMo_2l.Value = rsRDTMo_2l;
                hpRDTTu_2l.Value = rsRDTTu_2l;
                hpRDTWe_2l.Value = rsRDTWe_2l;
                hpRDTTh_2l.Value = rsRDTTh_2l;
                hpRDTFr_2l.Value = rsRDTFr_2l;
                hpRDTSa_2l.Value = rsRDTSa_2l;
                hpRDTWeek_2l.Value = rsRDTWeek_2l;

                // fill the filter controls content (dropdown, date)
                if (!IsPostBack)
                {
                    #region date from controls
                    // Filling runs only when the request is not a postback, because every handler
                    // ends with a redirect to Request.RawUrl and the following GET refills the
                    // controls from session; on a postback the controls keep the posted values
                    // that ApplyFilter reads.
                    tbFrom.Attributes.Add("placeholder", String.Concat("-- ", rsAll, " --"));
                    tbFrom.Attributes.Add("autocomplete", "new-password");

                    if (Session["EHSContractHistoryList_Filter_From"] != null)
                    {
                        // Written with the same "yyyy/MM/dd" format and invariant culture that
                        // ApplyFilter parses with, so a saved date round-trips through the text
                        // box unchanged; with the invariant culture the slashes stay literal
                        // slashes.
                        tbFrom.Text = ((DateTime)Session["EHSContractHistoryList_Filter_From"]).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                    }

                    tbTo.Attributes.Add("placeholder", String.Concat("-- ", rsAll, " --"));
                    tbTo.Attributes.Add("autocomplete", "new-password");

                    if (Session["EHSContractHistoryList_Filter_To"] != null)
                    {
                        tbTo.Text = ((DateTime)Session["EHSContractHistoryList_Filter_To"]).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                    }

                    #endregion

                    #region company dropdown
                    List<Tuple<int, string>> companies = new List<Tuple<int, string>>();
                    // The company list comes from the database query and is then sorted by name,
                    // Item2.
                    companies = database.EHSContractHistoryGetContractorList();
                    //sort asc by company name name
                    companies = companies.OrderBy(x => x.Item2).ToList();

                    // The "all" row is inserted after sorting so it stays on top whatever the
                    // company names are; its value 0 is the value Page_Load treats as no company
                    // filter.
                    companies.Insert(0, new Tuple<int, string>(0, String.Concat("-- ", rsAll, " --"))); // first row is for summaring purpose
                    ddlName.DataSource = companies;
                    // The tuple properties are bound by name: Item2 is shown, Item1 becomes the
                    // option value, which is why SelectedValue is compared as an id string.
                    ddlName.DataTextField = "Item2";
                    ddlName.DataValueField = "Item1";
                    ddlName.DataBind();

                    // is selected value not null (from first load it is null), find it in data source (cached data could be changed in 1 minute)
                    if (Session["EHSContractHistoryList_Filter_CompanyId"] != null)
                    {
                        int selectedId = (int)Session["EHSContractHistoryList_Filter_CompanyId"];

                        // Tuple is a reference type, so Find returns null when no company has the
                        // stored id.
                        if (companies.Find(x => x.Item1 == selectedId) != null)
                        {
                            ddlName.SelectedValue = selectedId.ToString();
                        }
                        else
                        {
                            // it is not on list anymore, set default
                            Session["EHSContractHistoryList_Filter_CompanyId"] = null; // rewrite value to default for next pagination or sorting
                            ddlName.SelectedValue = "0";
                        }
                    }
                    else
                    {
                        ddlName.SelectedValue = "0";
                    }

                    #endregion

                    #region status dropdown
                    List<Tuple<int, string>> statuses = new List<Tuple<int, string>>();
                    // The status list is built by hand: the value-0 "all" row followed by
                    // Scheduled, Requested and Onsite, with texts from App.GetEHSStatusString and
                    // values equal to the enum's int values.
                    statuses.Add(new Tuple<int, string>(0, String.Concat("-- ", rsAll, " --"))); // first row is for summaring purpose

                    //which statuses to fill DDL:
                    statuses.Add(new Tuple<int, string>((int)EHSStatuses.Scheduled, App.GetEHSStatusString(container, EHSStatuses.Scheduled)));
                    statuses.Add(new Tuple<int, string>((int)EHSStatuses.Requested, App.GetEHSStatusString(container, EHSStatuses.Requested)));
                    statuses.Add(new Tuple<int, string>((int)EHSStatuses.Onsite, App.GetEHSStatusString(container, EHSStatuses.Onsite)));

                    // Bound the same way as the company dropdown, so ddlStatus.SelectedValue is
                    // the enum's int value as a string.
                    ddlStatus.DataSource = statuses;
                    ddlStatus.DataTextField = "Item2";
                    ddlStatus.DataValueField = "Item1";
                    ddlStatus.DataBind();

                    // is selected value not null (from first load it is null), find it in data source (cached data could be changed in 1 minute)
                    if (Session["EHSContractHistoryList_Filter_StatusId"] != null)
                    {
                        int selectedId = (int)Session["EHSContractHistoryList_Filter_StatusId"];

                        if (statuses.Find(x => x.Item1 == selectedId) != null)
                        {
                            // Only a stored status that is one of the three listed values can be
                            // selected; any other stored value is reset below.
                            ddlStatus.SelectedValue = selectedId.ToString();
                        }
                        else
                        {
                            Session["EHSContractHistoryList_Filter_StatusId"] = null; // rewrite value to default for next pagination or sorting
                            ddlStatus.SelectedValue = "0";
                        }
                    }
                    else
                    {
                        ddlStatus.SelectedValue = "0";
                    }
                    #endregion
                }

                // Set on every request, since the text is not reassigned anywhere else.
                buttonApply.Text = rsApply;

                // The count uses the same four filters as the id query below, so the page count
                // and the rows on each page describe the same set.
                int count = database.EHSContractHistoryGetCount(filter_From, filter_To, filter_CompanyId, filter_Status);

                // The page size of 20 used here must match the 20 passed to
                // EHSContractHistoryGetIdList; with 45 matches there are three pages of 20, 20 and
                // 5 rows, while exactly 20 matches still fit on one page.
                if (count > 20)
                {
                    // pageNumber is passed by ref, so the helper can change it, and whatever value
                    // it leaves is the page requested from the database below.
                    CommonResources.DisplayPagination(ref pageNumber, 20, count, "'hpPageNumber'", "'buttonChangePage'", literalPagination);
                }
                else
                {
                    // Hidden for any count of 20 or less, including zero matches.
                    paginationContainer.Attributes["style"] = "display: none;";
                }

                // The users header sorts the list: SetSortOrder keeps its order in session, and the
                // query orders the visits by their number of members.
                CommonResources.EHSContractsOrderBy orderBy = (CommonResources.EHSContractsOrderBy)Session["EHSContractList_OrderBy"];
                // membersDescending stays null when no order is stored or the stored option is not
                // Users; From, To and Status orders are kept in session by SetSortOrder but are
                // not read here.
                bool? membersDescending = null;
                if (orderBy != null && orderBy.sortOptions == CommonResources.EHSContractSortOptions.Users)
                {
                    membersDescending = orderBy.sortOrder == CommonResources.SortOrder.Descending;
                }

                // Returns at most 20 ids for the requested page, filtered and ordered by the
                // database call.
                List<int> ids = database.EHSContractHistoryGetIdList(filter_From, filter_To, filter_CompanyId, filter_Status, pageNumber, 20, membersDescending);
                List<EHSContract> contracts = new List<EHSContract>();

                foreach (int id in ids)
                {
                    // Each id costs several queries: the contract itself, its member
                    // relationships, each status record and its activity relationships.
                    EHSContract contract = database.EHSContractLoad(id);
                    // The status and member lists are set to new empty lists before filling, so
                    // each list holds exactly what the queries below return.
                    contract.Id_EHSContractStatusList = new List<Link>();
                    contract.Id_MemberList = new List<Link>();

                    #region load members
                    foreach (Relationship r in database.EHSContractMemberGetIdList_idContract(false, contract.Id))
                    {
                        // For member relationships the member's id is on the right-hand side,
                        // IdRight.
                        contract.Id_MemberList.Add(new Link(r.IdRight));
                    }
                    #endregion load members

                    #region load statuses
                    // Each status record is loaded and kept in the link's Tag, because the
                    // current-status step below compares their EHSStatus and DateTime values.
                    foreach (int l in database.EHSContractStatusGetIdList_idContract(contract.Id, false))
                    {
                        Link link = new Link();
                        link.Id = l;
                        link.Tag = database.EHSContractStatusLoad(l);
                        contract.Id_EHSContractStatusList.Add(link);
                    }
                    #endregion load statuses

                    #region load activities list 
                    List<Relationship> activities = database.EHSWork_ContractLoad_Contract(contract.Id);
                    contract.Id_EHSWorkList = new List<Link>();

                    foreach (Relationship activity in activities)
                    {
                        // For activity relationships the activity's id is on the left-hand side,
                        // IdLeft, the reverse of the member relationships above.
                        contract.Id_EHSWorkList.Add(new Link(activity.IdLeft));
                    }
                    #endregion load activities list                 

                    #region set current status
                    // Finds the newest timestamp among statuses other than SavedAsNew; for example
                    // Requested at 09:00, Scheduled at 10:00 and SavedAsNew at 11:00 give 10:00.
                    // Max on an empty sequence throws InvalidOperationException, so a contract
                    // needs at least one status other than SavedAsNew.
                    DateTime elDate = contract.Id_EHSContractStatusList
                        .Where(x => ((EHSContractStatus)x.Tag).EHSStatus != EHSStatuses.SavedAsNew)
                        .Max(x => ((EHSContractStatus)x.Tag).DateTime);

                    // Takes the first status in list order with that timestamp; in the example
                    // above this is Scheduled, which becomes the status shown in the row.
                    contract.Tag = (EHSContractStatus)contract.Id_EHSContractStatusList
                                    .First(x => ((EHSContractStatus)x.Tag).DateTime == elDate)
                                    .Tag;
                    #endregion

                    // Add to the object filtered list
                    contracts.Add(contract);
                }

                #region management of person permissions in relation to EHS
                // These ids come from the signed-in person's permission records. The loop collects
                // each permission's EHSWork id in the second list.
                List<int> idEHSRequestPermissionList = database.EHSRequestPermissionGetIdList_idOsoba(person.Id, false, true);
                List<int> idEHSWorkList = new List<int>();

                foreach (int idEHSRequestPermission in idEHSRequestPermissionList)
                {
                    EHSRequestPermission ehsRequestPermission = database.EHSRequestPermissionLoad(idEHSRequestPermission);
                    idEHSWorkList.Add(ehsRequestPermission.Id_EHSWork);
                }
                #endregion

                // Column headers are filled only when rows exist; with no rows only the heading
                // message is added.
                if (contracts.Count > 0)
                {
                    // Create the list
                    fromButton.Text = fromButtonText;
                    toButton.Text = toButtonText;
                    companyNameButton.Text = companyNameButtonText;
                    contractNameButton.Text = contractNameButtonText;
                    statusButton.Text = statusButtonText;
                    usersButton.Text = usersButtonText;

                    // even starts true and is flipped before each row is written, so the first row
                    // gets "row_odd", the second "row_even", and so on alternately.
                    bool even = true;

                    foreach (EHSContract contract in contracts)
                    {
                        bool editEnabled = false;
                        // The company column shows the folder's CompanyName, or the folder's Name
                        // when CompanyName is null or empty.
                        IDFolder folder = database.LoadIDStromItem(contract.Id_Folder);
                        string companyName = (string.IsNullOrEmpty(folder.CompanyName)) ? folder.Name : folder.CompanyName;
                        // The tooltip starts with the "Activities: " prefix when at least one
                        // activity is linked, otherwise it is just the no-activities text.
                        string activitiesToolTip = contract.Id_EHSWorkList.Count > 0 ? rsActivitiesToolTip : rsNoActivitiesToolTip;

                        if (contract.Id_EHSWorkList.Count > 0)
                        {
                            foreach (Link link in contract.Id_EHSWorkList)
                            {
                                // Each activity name is loaded by id, HTML-encoded and followed by
                                // ", ".
                                activitiesToolTip += String.Concat(HttpUtility.HtmlEncode(database.EHSWorkLoad(link.Id).Name), ", ");
                            }

                            // Removes the final ", "; for activities A and B the text "Activities:
                            // A, B, " becomes "Activities: A, B".
                            activitiesToolTip = activitiesToolTip.Substring(0, activitiesToolTip.Length - 2);
                        }

                        string memebersToolTip = contract.Id_MemberList.Count > 0 ? rsMembersToolTip : rsNoMembersToolTip;

                        if (contract.Id_MemberList.Count > 0)
                        {
                            foreach (Link link in contract.Id_MemberList)
                            {
                                // Members are shown by the ToString text of their IDPerson record,
                                // encoded and joined the same way as activities.
                                memebersToolTip += String.Concat(HttpUtility.HtmlEncode(database.GetIDPerson(link.Id).ToString()), ", ");
                            }

                            // Same trimming as for activities: the last two characters, the
                            // trailing ", ", are cut off.
                            memebersToolTip = memebersToolTip.Substring(0, memebersToolTip.Length - 2);
                        }

                        even = !even;

                        literal = new Literal();
                        // Placeholders: {0} From date, {14} To date, {16} contract name, {1}
                        // company, {2} current status, {3} member count, {8} row class, {12} link
                        // to EditEHSContract.aspx with the contract id; {10} is the activities
                        // tooltip and {13} the members tooltip, used only on the member-count
                        // cells. The first row is the large-screen layout with a tooltip cell and
                        // a touch cell per column; the rows after it are the smaller-screen layout
                        // of label {4}, {5}, {15}, {6}, {7} beside a value.
                        literal.Text =
                            String.Format(@"
                            <div class=""row show-for-large-up {8}"">
                                <div class=""large-2 hide-for-touch columns"">
                                    <h6>
                                        <span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}"">
                                            <a href=""{12}"">{11}</a>
                                            <a class=""LinkInH5"" href=""{12}"">{0}</a>
                                        </span>
                                    </h6>
                                </div>
                                <div class=""large-2 show-for-touch columns"">
                                    <h6>
                                        <a href=""{12}"">{11}</a>
                                        <a class=""LinkInH5"" href=""{12}"">{0}</a>
                                    </h6>
                                </div>

                                <div class=""large-2 hide-for-touch columns"">
                                    <h6>
                                        <span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}"">
                                            <a href=""{12}"">{11}</a>
                                            <a class=""LinkInH5"" href=""{12}"">{14}</a>
                                        </span>
                                    </h6>
                                </div>
                                <div class=""large-2 show-for-touch columns"">
                                    <h6>
                                        <a href=""{12}"">{11}</a>
                                        <a class=""LinkInH5"" href=""{12}"">{14}</a>
                                    </h6>
                                </div>

                                <div class=""large-2 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""{12}"">{1}</a></span></h6>
                                </div>
                                <div class=""large-2 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""{12}"">{1}</a></h6>
                                </div>

                                <div class=""large-2 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""{12}"">{16}</a></span></h6>
                                </div>
                                <div class=""large-2 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""{12}"">{16}</a></h6>
                                </div>

                                <div class=""large-2 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""{12}"">{2}</a></span></h6>
                                </div>
                                <div class=""large-2 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""{12}"">{2}</a></h6>
                                </div>

                                <div class=""large-2 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{13}""><a class=""LinkInH5"" href=""{12}"">{3}</a></span></h6>
                                </div>
                                <div class=""large-2 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""{12}"">{3}</a></h6>
                                </div>
                            </div>

                            <div class=""row hide-for-large-up {8}"">
                                <div class=""medium-6 small-12 columns"">
                                    <h5>{4}</h5>
                                </div>
                                <div class=""medium-6 small-12 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""{12}"">{0}</a></span></h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6>
                                        <a href=""{12}"">{11}</a>
                                        <a class=""LinkInH5"" href=""{12}"">{0}</a>
                                    </h6>
                                </div>
                            </div>
                            <div class=""row hide-for-large-up {8}"">
                                <div class=""medium-6 small-12 columns"">
                                    <h5>{5}</h5>
                                </div>
                                <div class=""medium-6 small-12 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""{12}"">{1}</a></span></h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""{12}"">{1}</a></h6>
                                </div>
                            </div>
                            <div class=""row hide-for-large-up {8}"">
                                <div class=""medium-6 small-12 columns"">
                                    <h5>{15}</h5>
                                </div>
                                <div class=""medium-6 small-12 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""{12}"">{16}</a></span></h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""{12}"">{16}</a></h6>
                                </div>
                            </div>
                            <div class=""row hide-for-large-up {8}"">
                                <div class=""medium-6 small-12 columns"">
                                    <h5>{6}</h5>
                                </div>
                                <div class=""medium-6 small-12 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""{12}"">{2}</a></span></h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""{12}"">{2}</a></h6>
                                </div>

                            </div>
                            <div class=""row hide-for-large-up {8}"">
                                <div class=""medium-6 small-12 columns"">
                                    <h5>{7}</h5>
                                </div>
                                <div class=""medium-6 small-12 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{13}""><a class=""LinkInH5"" href=""{12}"">{3}</a></span></h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""{12}"">{3}</a></h6>
                                </div>
                            </div>
                        ", 
                        HttpUtility.HtmlEncode(contract.From.ToShortDateString()),
                        HttpUtility.HtmlEncode(companyName),
                        HttpUtility.HtmlEncode(App.GetEHSStatusString(container, ((EHSContractStatus)contract.Tag).EHSStatus)),
                        contract.Id_MemberList.Count,
                        rsListTerm,
                        rsListCompanyName,
                        rsListStatus,
                        rsListUsers,
                        even ? "row_even" : "row_odd",
                        contract.Id,
                        HttpUtility.HtmlAttributeEncode(editEnabled ? string.Format("{0}<br/>{1}", rsEditContract, activitiesToolTip) : string.Format("{0}<br/>{1}", rsViewContract, activitiesToolTip)),
                        string.Empty,
                        string.Format("EditEHSContract.aspx?ContractId={0}", contract.Id),
                        HttpUtility.HtmlAttributeEncode(editEnabled ? string.Format("{0}<br/>{1}", rsEditContract, memebersToolTip) : string.Format("{0}<br/>{1}", rsViewContract, memebersToolTip)),
                        HttpUtility.HtmlEncode(contract.To.ToShortDateString()),
                        rsListContractName,
                        HttpUtility.HtmlEncode(contract.Name));

                        // Rows are appended in the order of the ids returned for this page.
                        MainContent.Controls.Add(literal);
                    }
                }
                else
                {
                    // Show a "no contract" message
                    literal.Text = CommonResources.GetHeading(rsNoContracts, 6, false);
                    // Reuses the Literal created before the contract loop, which is otherwise
                    // unused when the page has no rows.
                    MainContent.Controls.Add(literal);
                }
            }
            else
            {
                // Reached when GetLoggedInUserData returned null without throwing.
                Response.Redirect("Logout.aspx");
            }
        }

        private void NewButton_Click(object sender, EventArgs e)
        {
            Response.Redirect("EditEHSContract.aspx?ContractId=0");
        }

        protected void fromButton_Click(object sender, EventArgs e)
        {
            // Each header handler works in three steps: update the sort order, save the current
            // filter controls and reset to page 1, then redirect so a fresh GET builds the list
            // from session.
            SetSortOrder(CommonResources.EHSContractSortOptions.From);
            ApplyFilter(); // save new sorting variable values into session
            Response.Redirect(Request.RawUrl);
        }

        protected void toButton_Click(object sender, EventArgs e)
        {
            SetSortOrder(CommonResources.EHSContractSortOptions.To);
            ApplyFilter();
            Response.Redirect(Request.RawUrl);
        }

        protected void statusButton_Click(object sender, EventArgs e)
        {
            SetSortOrder(CommonResources.EHSContractSortOptions.Status);
            ApplyFilter();
            Response.Redirect(Request.RawUrl);
        }

        // 20160630, APS400-106
        protected void usersButton_Click(object sender, EventArgs e)
        {
            // Users is the sort option whose order Page_Load passes to the id query, as
            // membersDescending.
            SetSortOrder(CommonResources.EHSContractSortOptions.Users);
            ApplyFilter();
            Response.Redirect(Request.RawUrl);
        }

        #region Sort && Filter controls progress
        /// <summary>
        /// Clicking the same column again flips between ascending and descending; clicking a new
        /// column sets that column with its starting order, e.g. Status starts ascending and a
        /// second Status click makes it descending.
        /// </summary>
        private void SetSortOrder(CommonResources.EHSContractSortOptions type)
        {
            CommonResources.EHSContractsOrderBy sortOptions;

            // The stored object is changed in place and written back at the end; a new one is
            // created when nothing is stored yet.
            if (Session["EHSContractList_OrderBy"] != null)
            {
                sortOptions = (CommonResources.EHSContractsOrderBy)Session["EHSContractList_OrderBy"];
            }
            else
            {
                sortOptions = new CommonResources.EHSContractsOrderBy();
            }

            // Any order other than Descending, the starting value of a new object included, flips
            // to Descending.
            if (sortOptions.sortOptions == type)
            {
                if (sortOptions.sortOrder == CommonResources.SortOrder.Descending)
                {
                    sortOptions.sortOrder = CommonResources.SortOrder.Ascending;
                }
                else
                {
                    sortOptions.sortOrder = CommonResources.SortOrder.Descending;
                }
            }
            else
            {
                // Starting orders: From, To and Users begin descending; CompanyName, Status and
                // any other option begin ascending.
                switch (type)
                {
                    case CommonResources.EHSContractSortOptions.From:
                        sortOptions.sortOrder = CommonResources.SortOrder.Descending;
                        break;

                    case CommonResources.EHSContractSortOptions.To:
                        sortOptions.sortOrder = CommonResources.SortOrder.Descending;
                        break;
                    case CommonResources.EHSContractSortOptions.CompanyName:
                        sortOptions.sortOrder = CommonResources.SortOrder.Ascending;
                        break;
                    case CommonResources.EHSContractSortOptions.Status:
                        sortOptions.sortOrder = CommonResources.SortOrder.Ascending;
                        break;

                    case CommonResources.EHSContractSortOptions.Users: // 20160630, APS400-106
                        sortOptions.sortOrder = CommonResources.SortOrder.Descending;
                        break;

                    default:
                        sortOptions.sortOrder = CommonResources.SortOrder.Ascending;
                        break;
                }

                // The column is recorded only after its starting order is chosen, so the
                // comparison above sees the previous column.
                sortOptions.sortOptions = type;
            }
            // Writing back is needed for a newly created object, which is not in session until
            // this line.
            Session["EHSContractList_OrderBy"] = sortOptions;
        }

        protected void buttonApply_Click(object sender, EventArgs e)
        {
            // ApplyFilter saves the filter values; the redirect then shows the first page with
            // them.
            ApplyFilter();
            Response.Redirect(Request.RawUrl);
        }

        private void ApplyFilter()
        {
            // Set the page number to the first page when applying new filter settings.
            Session["EHSContractHistoryList_PageNumber"] = 1;

            #region save dates to session variable (controls date filter)
            // Must stay the same format used to fill the text boxes in Page_Load, otherwise a
            // saved date shown in the box would fail to parse on the next apply.
            string format = "yyyy/MM/dd";
            DateTime parseDateTime;

            // An empty or unparseable box fails TryParseExact; the box is cleared and the From
            // filter removed. DateTimeStyles.None also rejects leading or trailing spaces.
            if (!DateTime.TryParseExact(tbFrom.Text, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out parseDateTime))
            {
                tbFrom.Text = string.Empty;
                Session["EHSContractHistoryList_Filter_From"] = null;
            }
            else
            {
                Session["EHSContractHistoryList_Filter_From"] = parseDateTime;
            }

            // The To date follows the same rule on its own, so one valid and one invalid date
            // keeps just the valid one.
            if (!DateTime.TryParseExact(tbTo.Text, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out parseDateTime))
            {
                tbTo.Text = string.Empty;
                Session["EHSContractHistoryList_Filter_To"] = null;
            }
            else
            {
                Session["EHSContractHistoryList_Filter_To"] = parseDateTime;
            }
            #endregion

            // save dropdown control values to session

            Session["EHSContractHistoryList_Filter_CompanyId"] = int.Parse(ddlName.SelectedValue);
            // Dropdown values are the bound Item1 ints as strings; "0" is stored as 0, which
            // Page_Load reads as no filter.
            Session["EHSContractHistoryList_Filter_StatusId"] = int.Parse(ddlStatus.SelectedValue);
        }
        #endregion

        /// <summary>
        /// Removes every filter through ClearFilter, which also redirects.
        /// </summary>
        protected void buttonCancel_Click(object sender, EventArgs e)
        {
            ClearFilter();
        }

        /// <summary>
        /// Removes the filter from session and shows the first page again with every contract.
        /// </summary>
        private void ClearFilter()
        {
            // Resets the page and all four filters, while the sort order in
            // EHSContractList_OrderBy stays as it is.
            Session["EHSContractHistoryList_PageNumber"] = 1;
            Session["EHSContractHistoryList_Filter_From"] = null;
            Session["EHSContractHistoryList_Filter_To"] = null;
            Session["EHSContractHistoryList_Filter_CompanyId"] = null;
            Session["EHSContractHistoryList_Filter_StatusId"] = null;
            // The redirect makes the next request a GET, so Page_Load rebuilds the dropdowns and
            // date boxes from the cleared session.
            Response.Redirect(Request.RawUrl);
        }

        protected void buttonChangePage_Click(object sender, EventArgs e)
        {
            // The hidden field is named in the DisplayPagination call; int.Parse throws on an
            // empty or non-numeric value, and a stored 0 is treated by Page_Load as page 1.
            Session["EHSContractHistoryList_PageNumber"] = int.Parse(hpPageNumber.Value);
            Response.Redirect(Request.RawUrl);
        }
    }
}
