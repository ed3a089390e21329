/*
 * Shows a paged, date-filtered list of executed lottery draws to signed-in users who hold a
 * lottery executor, operator or manager role. Page_Load loads localized strings, checks server and
 * database status and resolves the user. It then queries the draws, narrows them by role, cuts out
 * one page and writes each draw as hand-built HTML into MainContent. The filter dates and the
 * current page are kept in session under the LTRList_ keys. buttonApply_Click and
 * buttonChangePage_Click only write those keys and redirect to the same URL, so the Page_Load of
 * the following GET does the actual filtering and paging.
 */
using APS.Translation.Core;
using APS400nAdministrator.Core;
using APS400nAdministrator.Database;
using Mailer.Database;
using Foundation;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace APSWeb
{
    /// <summary>
    /// Code-behind for the draw list. Each protected control field is bound by name to the control
    /// with the same id in the page markup, so renaming a field also requires renaming that id.
    /// </summary>
    public class LTRList : System.Web.UI.Page
    {
        /// <summary>
        /// Page size for the list. It drives both the page count and the Skip/Take slice: 45 draws
        /// give 3 pages holding 20, 20 and 5 draws.
        /// </summary>
        const int rowsPerPage = 20; 

        protected Literal HeadContent;
        protected Literal MobileNavbar;
        protected Literal TopNavBar;
        protected Literal SideNavBar;
        protected Literal MainHeading;
        protected Literal fromButton;
        protected Literal toButton;
        protected Literal filterButton;
        protected TextBox tbFrom;
        protected TextBox tbTo;
        protected Button buttonApply;
        /// <summary>
        /// Wrapper around the pager. It is hidden with an inline style when all draws fit on one
        /// page.
        /// </summary>
        protected HtmlGenericControl paginationContainer;
        /// <summary>
        /// Receives the pager markup that CommonResources.DisplayPagination builds.
        /// </summary>
        protected Literal literalPagination;
        protected PlaceHolder MainContent;
        /// <summary>
        /// Its id is passed to DisplayPagination as a quoted string. Its click handler turns the
        /// value in hpPageNumber into the stored page number.
        /// </summary>
        protected Button buttonChangePage;
        /// <summary>
        /// Holds the page number chosen in the pager. buttonChangePage_Click parses it and stores
        /// it in session.
        /// </summary>
        protected HtmlInputHidden hpPageNumber;
        /// <summary>
        /// Hidden inputs that carry the localized calendar labels into the rendered page: full,
        /// three-letter and two-letter month and weekday names, plus navigation words. Page_Load
        /// fills each one from the matching rsRDT string, but only for a signed-in user.
        /// </summary>
        protected HtmlInputHidden hpRDTDone;
        protected HtmlInputHidden hpRDTPrev;
        protected HtmlInputHidden hpRDTNext;
        protected HtmlInputHidden hpRDTToday;
        protected HtmlInputHidden hpRDTJanuary;
        protected HtmlInputHidden hpRDTFebruary;
        protected HtmlInputHidden hpRDTMarch;
        protected HtmlInputHidden hpRDTApril;
        protected HtmlInputHidden hpRDTMay;
        protected HtmlInputHidden hpRDTJune;
        protected HtmlInputHidden hpRDTJuly;
        protected HtmlInputHidden hpRDTAugust;
        protected HtmlInputHidden hpRDTSeptember;
        protected HtmlInputHidden hpRDTOctober;
        protected HtmlInputHidden hpRDTNovember;
        protected HtmlInputHidden hpRDTDecember;
        protected HtmlInputHidden hpRDTJan_3l;
        protected HtmlInputHidden hpRDTFeb_3l;
        protected HtmlInputHidden hpRDTMar_3l;
        protected HtmlInputHidden hpRDTApr_3l;
        protected HtmlInputHidden hpRDTMay_3l;
        protected HtmlInputHidden hpRDTJun_3l;
        protected HtmlInputHidden hpRDTJul_3l;
        protected HtmlInputHidden hpRDTAug_3l;
        protected HtmlInputHidden hpRDTSep_3l;
        protected HtmlInputHidden hpRDTOct_3l;
        protected HtmlInputHidden hpRDTNov_3l;
        protected HtmlInputHidden hpRDTDec_3l;
        protected HtmlInputHidden hpRDTSunday;
        protected HtmlInputHidden hpRDTMonday;
        protected HtmlInputHidden hpRDTTuesday;
        protected HtmlInputHidden hpRDTWednesday;
        protected HtmlInputHidden hpRDTThursday;
        protected HtmlInputHidden hpRDTFriday;
        protected HtmlInputHidden hpRDTSaturday;
        protected HtmlInputHidden hpRDTSun_3l;
        protected HtmlInputHidden hpRDTMon_3l;
        protected HtmlInputHidden hpRDTTue_3l;
        protected HtmlInputHidden hpRDTWed_3l;
        protected HtmlInputHidden hpRDTThu_3l;
        protected HtmlInputHidden hpRDTFri_3l;
        protected HtmlInputHidden hpRDTSat_3l;
        protected HtmlInputHidden hpRDTSu_2l;
        protected HtmlInputHidden hpRDTMo_2l;
        protected HtmlInputHidden hpRDTTu_2l;
        protected HtmlInputHidden hpRDTWe_2l;
        protected HtmlInputHidden hpRDTTh_2l;
        protected HtmlInputHidden hpRDTFr_2l;
        protected HtmlInputHidden hpRDTSa_2l;
        protected HtmlInputHidden hpRDTWeek_2l;

        #region Localisation
        /// <summary>
        /// Page-specific string set. It must be loaded before any GetValue call, which Page_Load
        /// does first.
        /// </summary>
        StringsContainer container = new StringsContainer("APSWebPanel", "LotteryList", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);
        /// <summary>
        /// Shared string set for navigation, status messages and calendar labels. It is loaded
        /// together with the page set at the start of Page_Load.
        /// </summary>
        StringsContainer generalContainer = new StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);

        /// <summary>
        /// Built-in English texts. Page_Load replaces them with container values, so these show
        /// only where a value is read before that replacement runs.
        /// </summary>
        string rsAPSServerIsOffline = "Cannot activate system functions, APS Server is offline.";
        /// <summary>
        /// The localized replacement for this text must keep the {0} placeholder, because it is
        /// passed to string.Format.
        /// </summary>
        string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";

        string rsSignOut = "sign out"; 
        string rsAppTitle = "APS Web Panel";
        string rsAll = "all";

        string rsLotteryDrawsOverview = "Lottery draws overview";
        string rsNoDraws = "There are no lottery draws.";

        string rsListFrom = "From";
        string rsListTo = "To";
        string rsListFilter = "Filter";
        string rsApply = "Apply";

        string rsEditDraw = "Edit lottery draw";
        string rsViewDraw = "View lottery draw";

        string rsDateTime = "Date and time";
        string rsOperator = "Operator";
        string rsStatus = "Status";
        string rsNegative = "Negative";
        string rsPositive = "Positive";

        /// <summary>
        /// Calendar label defaults. They are overwritten from generalContainer only inside the
        /// signed-in branch of Page_Load, right before they are copied into the hidden inputs.
        /// </summary>
        string rsRDTDone = "Done";
        string rsRDTPrev = "Prev";
        string rsRDTNext = "Next";
        string rsRDTToday = "Today";
        string rsRDTJanuary = "January";
        string rsRDTFebruary = "February";
        string rsRDTMarch = "March";
        string rsRDTApril = "April";
        string rsRDTMay = "May";
        string rsRDTJune = "June";
        string rsRDTJuly = "July";
        string rsRDTAugust = "August";
        string rsRDTSeptember = "September";
        string rsRDTOctober = "October";
        string rsRDTNovember = "November";
        string rsRDTDecember = "December";
        string rsRDTJan_3l = "Jan";
        string rsRDTFeb_3l = "Feb";
        string rsRDTMar_3l = "Mar";
        string rsRDTApr_3l = "Apr";
        string rsRDTMay_3l = "May";
        string rsRDTJun_3l = "Jun";
        string rsRDTJul_3l = "Jul";
        string rsRDTAug_3l = "Aug";
        string rsRDTSep_3l = "Sep";
        string rsRDTOct_3l = "Oct";
        string rsRDTNov_3l = "Nov";
        string rsRDTDec_3l = "Dec";
        string rsRDTMonday = "Monday";
        string rsRDTTuesday = "Tuesday";
        string rsRDTWednesday = "Wednesday";
        string rsRDTThursday = "Thursday";
        string rsRDTFriday = "Friday";
        string rsRDTSaturday = "Saturday";
        string rsRDTSunday = "Sunday";
        string rsRDTMon_3l = "Mon";
        string rsRDTTue_3l = "Tue";
        string rsRDTWed_3l = "Wed";
        string rsRDTThu_3l = "Thu";
        string rsRDTFri_3l = "Fri";
        string rsRDTSat_3l = "Sat";
        string rsRDTSun_3l = "Sun";
        string rsRDTMo_2l = "Mo";
        string rsRDTTu_2l = "Tu";
        string rsRDTWe_2l = "We";
        string rsRDTTh_2l = "Th";
        string rsRDTFr_2l = "Fr";
        string rsRDTSa_2l = "Sa";
        string rsRDTSu_2l = "Su";
        string rsRDTWeek_2l = "Wk";
        #endregion

        /// <summary>
        /// Runs on every request, including postbacks, and under the ASP.NET page lifecycle it runs
        /// before the button click handlers. The order is: localize, check status, check that the
        /// lottery feature is enabled, resolve the user and their roles, then render the list. On
        /// an Apply or page-change postback, this method still renders with the old session values,
        /// and the handler then redirects.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // All three flags start false. If reading the status throws, the catch redirects
            // before any of them is used.
            bool bAPSServerOnline = false;
            bool bDBVersionSufficient = false;
            bool bAPSServerVersionSufficient = false;

            #region Localisation
            // Both containers must load before any lookup. A failure in loading or in any GetValue
            // call sends the user to Default.aspx with the exception message, and the return skips
            // the rest of the page.
            try
            {
                container.Load();
                generalContainer.Load();

                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsMinAPSServerVersionFailed = generalContainer.GetValue("MinAPSServerVersionFailed");

                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");

                rsLotteryDrawsOverview = container.GetValue("LotteryDrawsOverview");
                rsNoDraws = container.GetValue("NoDraws");

                rsListFrom = container.GetValue("From");
                rsListTo = container.GetValue("To");
                rsListFilter = container.GetValue("Filter");
                rsApply = container.GetValue("Apply");

                rsEditDraw = container.GetValue("EditDraw");
                rsViewDraw = container.GetValue("ViewDraw");

                rsDateTime = container.GetValue("DateTime");
                rsOperator = container.GetValue("Operator");
                rsStatus = container.GetValue("Status");
                rsNegative = container.GetValue("Negative");
                rsPositive = container.GetValue("Positive");
                rsAll = container.GetValue("All");
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }
            #endregion

            #region Database
            // Reads whether the server is online and whether the database and server versions are
            // sufficient. GetLltResult is called separately for each version flag.
            try
            {
                bAPSServerOnline = Foundation.DatabaseCfg.APSServerOnline;
                bDBVersionSufficient = DatabaseCfg.GetLltResult().DBVersionSufficient;
                bAPSServerVersionSufficient = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            // Both version messages are formatted with 84 as their {0} argument, and both use the
            // LowDBVersion info type.
            if (!bDBVersionSufficient)
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinDatabaseVersionFailed, 84), Info.InfoTypes.LowDBVersion);

            if (!bAPSServerVersionSufficient)
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinAPSServerVersionFailed, 84), Info.InfoTypes.LowDBVersion);

            // An offline server is reported as a warning rather than an error.
            if (!bAPSServerOnline)
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", rsAPSServerIsOffline, Info.InfoTypes.Warning);
            #endregion

            // When the lottery feature is switched off, the user is sent to Default.aspx.
            // Response.Redirect with a single argument ends the current response.
            if (!Cfg.LotteryEnabled)
                Response.Redirect("Default.aspx");

            // The connection is opened here and serves the user lookup as well as every draw,
            // person and result query below.
            IDDatabase db = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
            db.Open();

            IDPerson userData = null;
            try
            {
                // Resolves the signed-in user through the page and the open database. An exception
                // redirects with its message. A null result falls through to the Logout redirect
                // at the end of the method.
                userData = Foundation.App.GetLoggedInUserData(this, db);
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            // The resolved user, which may be null, is attached to the database object before any
            // draw query runs.
            db.LoggedInUser = userData;

            // Only users with at least one of the three lottery roles may see the list. A null
            // user is not redirected here; it is handled by the Logout branch.
            if (userData != null && !(userData.IsLotteryExecutor || userData.IsLotteryOperator || userData.IsLotteryManager))
                Response.Redirect("Default.aspx");

            // Now load the content
            if (userData != null)
            {
                // The top bar shows the user through ToString. The head, navigation and heading
                // markup come from shared helpers and are assigned as literal text.
                TopNavBar.Text = Foundation.CommonResources.GetTopNavBar(userData.ToString(), rsSignOut, CommonResources.ApplicationDisplayName());
                HeadContent.Text = Foundation.CommonResources.GetHeadContent(rsAppTitle);

                List<Foundation.MenuItem> menuItems = CommonResources.GetMenuItems();

                // The mobile navigation gets the same menu items as the side bar, plus an options
                // string built from the translation app and form names.
                MobileNavbar.Text = Foundation.CommonResources.GetMobileNavBar(menuItems, Foundation.CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
                SideNavBar.Text = Foundation.CommonResources.GetSideNavBar(menuItems);
                MainHeading.Text = Foundation.CommonResources.GetHeading(rsLotteryDrawsOverview, 4, false);

                // Fill actual content
                Literal literalElement = new Literal();

                // Filter bounds come from session as stored by ApplyFilter. Null means that side
                // of the range has no bound.
                DateTime? dtFilterFrom = null;
                if (Session["LTRList_Filter_From"] != null)
                    dtFilterFrom = (DateTime)Session["LTRList_Filter_From"];

                DateTime? dtFilterTo = null;
                if (Session["LTRList_Filter_To"] != null)
                    dtFilterTo = (DateTime)Session["LTRList_Filter_To"];

                // The page number defaults to 1 when session holds nothing or holds 0. A stored
                // value beyond the page count is reset further down, once the draw count is known.
                int nPageNumber = 1;

                if (Session["LTRList_PageNumber"] != null && (int)Session["LTRList_PageNumber"] != 0)
                    nPageNumber = (int)Session["LTRList_PageNumber"];

                string fromLiteral = rsListFrom;
                string toLiteral = rsListTo;
                string filterLiteral = rsListFilter;

                #region RDT
                // Reads the calendar labels from the shared set. These lookups sit outside the
                // localisation try block.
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

                // Copies every calendar label into its hidden input so the page markup can read
                // it.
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
                #endregion

                // Setup some stuff around filtering
                if (!IsPostBack)
                {
                    fromButton.Text = fromLiteral;
                    toButton.Text = toLiteral;
                    filterButton.Text = filterLiteral;
                    tbFrom.Attributes.Add("placeholder", "-- " + rsAll + " --");
                    tbFrom.Attributes.Add("autocomplete", "off");

                    // A stored bound is shown in the same yyyy/MM/dd invariant format that
                    // ApplyFilter parses, so the value survives a round trip unchanged.
                    if (Session["LTRList_Filter_From"] != null)
                        tbFrom.Text = ((DateTime)Session["LTRList_Filter_From"]).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);

                    tbTo.Attributes.Add("placeholder", "-- " + rsAll + " --");
                    tbTo.Attributes.Add("autocomplete", "off");

                    if (Session["LTRList_Filter_To"] != null)
                        tbTo.Text = ((DateTime)Session["LTRList_Filter_To"]).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                }

                // The Apply caption is set on every load, including postbacks.
                buttonApply.Text = rsApply;

                // Get draws
                DateTime dtFrom = dtFilterFrom == null ? SqlDateTime.MinValue.Value : dtFilterFrom.Value;
                // Missing bounds are widened to the smallest and largest values SqlDateTime
                // allows. This always gives the query two concrete bounds that a SQL Server
                // datetime can hold.
                DateTime dtTo = dtFilterTo == null ? SqlDateTime.MaxValue.Value : dtFilterTo.Value;

                // Only executed draws in the range are fetched, then sorted newest first in
                // memory. All role filtering, counting and paging below works on this complete
                // list.
                List<LtrDraw> ltrDraws = db.GetLtrDraws_Executed(dtFrom, dtTo).OrderByDescending(x => x.DrawTime).ToList();

                // A user who is neither operator nor manager can only be an executor here. Such a
                // user sees only draws whose Id_Manager is their own Id.
                if (!userData.IsLotteryOperator && !userData.IsLotteryManager)
                    ltrDraws = ltrDraws.Where(x => x.Id_Manager == userData.Id).ToList();

                // Try pagination
                int nAllRows = ltrDraws.Count;
                // The pager appears only above one page's worth of draws: exactly 20 draws still
                // fit on a single page with no pager.
                bool bPagination = nAllRows > rowsPerPage;
                // Ceiling division. For 41 draws, 41 % 20 = 1 > 0, so the count is 2 + 1 = 3
                // pages. 40 draws give exactly 2 pages, and 0 draws give 0 pages.
                int nPages = (nAllRows % rowsPerPage) > 0 ? (nAllRows / rowsPerPage) + 1 : nAllRows / rowsPerPage;

                // Resets a stale session page. For example, page 3 saved before a narrower filter
                // left 25 draws (2 pages) falls back to 1. With 0 draws, page 1 is greater than 0
                // pages, so it also resets to 1, and the slice below is simply empty.
                if (nPageNumber > nPages) nPageNumber = 1;

                // nPageNumber is passed by reference, so whatever value the helper leaves is the
                // one the Skip below uses. The quoted ids name the hidden field and the button
                // that carry a page change back to buttonChangePage_Click.
                if (bPagination)
                    CommonResources.DisplayPagination(ref nPageNumber, rowsPerPage, nAllRows, "'hpPageNumber'", "'buttonChangePage'", literalPagination);
                else
                    paginationContainer.Attributes["style"] = "display: none;";

                // Keeps one page of draws. Page 3 of 45 draws skips 40 and takes the last 5.
                ltrDraws = ltrDraws.Skip((nPageNumber - 1) * rowsPerPage).Take(rowsPerPage).ToList();

                // The header row and the draw rows are written only when this page has at least
                // one draw.
                if (ltrDraws.Count > 0)
                {
                    // Starts true and is flipped before each row is written. The first row
                    // therefore gets row_odd, and rows alternate from there.
                    bool evenRow = true;

                    // Already sorted by descending when retrieved

                    literalElement = new Literal();
                    // Column headings for the wide layout only (show-for-large-up). Narrower
                    // layouts repeat each heading next to its value inside every draw instead.
                    literalElement.Text =
                    string.Format(@"
                            <div class=""row show-for-large-up"">
                                <div class=""large-3 columns"">
                                    <h5>
                                        {0}
                                    </h5>
                                </div>
                                <div class=""large-3 columns"">
                                    <h5>
                                        {1}
                                    </h5>
                                </div>
                                <div class=""large-2 columns"">
                                    <h5>
                                        {2}
                                    </h5>
                                </div>
                                <div class=""large-2 columns"">
                                    <h5>
                                        {3}
                                    </h5>
                                </div>
                                <div class=""large-2 columns"">
                                    <h5>
                                        {4}
                                    </h5>
                                </div>
                            </div>
                        ",
                        rsDateTime, rsOperator, rsStatus, rsNegative, rsPositive
                    );
                    // Added before the draw rows so the headings render above them.
                    MainContent.Controls.Add(literalElement);

                    foreach (LtrDraw ltrDraw in ltrDraws)
                    {
                        // Decides only the tooltip and action text, edit or view; the link target
                        // is the same either way. Managers can edit every draw. Executors can edit
                        // only draws whose Id_Manager is their own Id. An operator without either
                        // of the other roles gets view.
                        bool canEdit = userData.IsLotteryManager || (userData.IsLotteryExecutor && ltrDraw.Id_Manager == userData.Id);

                        // Makes two database calls per displayed draw, so a full page costs 40
                        // lookups on top of the list query. The person is written through
                        // string.Format, which uses its ToString and writes an empty string for
                        // null.
                        IDPerson executor = db.GetIDPerson(ltrDraw.Id_Manager);
                        List<LtrResult> ltrResults = db.GetLtrResults(ltrDraw.IdLtrDraw);

                        // Status counts the results already decided as positive or negative
                        // against all results of the draw. For example, 2 positive and 1 negative
                        // out of 5 results give "3/5", and a draw with no results shows "0/0".
                        string sStatus = string.Format("{0}/{1}", ltrResults.Where(x => x.Result == LtrResults.Positive).ToList().Count + ltrResults.Where(x => x.Result == LtrResults.Negative).ToList().Count, ltrResults.Count);
                        // The negative and positive counts fill their own columns.
                        string sNegative = ltrResults.Where(x => x.Result == LtrResults.Negative).ToList().Count.ToString();
                        string sPositive = ltrResults.Where(x => x.Result == LtrResults.Positive).ToList().Count.ToString();


                        // Flipped here so each draw's wide row and narrow rows share the same row
                        // class.
                        evenRow = !evenRow;

                        literalElement = new Literal();
                        // Each draw is written twice: one five-column row for large screens and
                        // five label/value rows for smaller screens. Every cell comes in a hover
                        // version, wrapped in a tooltip span that holds {11}, and a touch version
                        // without the span. In the small touch version, the action text {11} also
                        // appears as a separate link. Every link goes to LTREditDraw.aspx with the
                        // draw id.
                        literalElement.Text =
                        string.Format(@"
                            <div class=""row show-for-large-up {10}"">
                                <div class=""large-3 hide-for-touch columns"">
                                    <h6>
                                        <span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{11}"">
                                            <a class=""LinkInH5"" href=""{12}"">{0}</a>
                                        </span>
                                    </h6>
                                </div>
                                <div class=""large-3 show-for-touch columns"">
                                    <h6>
                                        <a class=""LinkInH5"" href=""{12}"">{0}</a>
                                    </h6>
                                </div>

                                <div class=""large-3 hide-for-touch columns"">
                                    <h6>
                                        <span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{11}"">
                                            <a class=""LinkInH5"" href=""{12}"">{1}</a>
                                        </span>
                                    </h6>
                                </div>
                                <div class=""large-3 show-for-touch columns"">
                                    <h6>
                                        <a class=""LinkInH5"" href=""{12}"">{1}</a>
                                    </h6>
                                </div>

                                <div class=""large-2 hide-for-touch columns"">
                                    <h6>
                                        <span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{11}"">
                                            <a class=""LinkInH5"" href=""{12}"">{2}</a>
                                        </span>
                                    </h6>
                                </div>
                                <div class=""large-2 show-for-touch columns"">
                                    <h6>
                                        <a class=""LinkInH5"" href=""{12}"">{2}</a>
                                    </h6>
                                </div>

                                <div class=""large-2 hide-for-touch columns"">
                                    <h6>
                                        <span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{11}"">
                                            <a class=""LinkInH5"" href=""{12}"">{3}</a>
                                        </span>
                                    </h6>
                                </div>
                                <div class=""large-2 show-for-touch columns"">
                                    <h6>
                                        <a class=""LinkInH5"" href=""{12}"">{3}</a>
                                    </h6>
                                </div>

                                <div class=""large-2 hide-for-touch columns"">
                                    <h6>
                                        <span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{11}"">
                                            <a class=""LinkInH5"" href=""{12}"">{4}</a>
                                        </span>
                                    </h6>
                                </div>
                                <div class=""large-2 show-for-touch columns"">
                                    <h6>
                                        <a class=""LinkInH5"" href=""{12}"">{4}</a>
                                    </h6>
                                </div>
                            </div>


                            <div class=""row hide-for-large-up {10}"">
                                <div class=""medium-6 small-12 columns"">
                                    <h5>{5}</h5>
                                </div>
                                <div class=""medium-6 small-12 hide-for-touch columns"">
                                    <h6>
                                        <span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{11}"">
                                        <a class=""LinkInH5"" href=""{12}"">{0}</a></span>
                                    </h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6>
                                        <a href=""{12}"">{11}</a>
                                        <a class=""LinkInH5"" href=""{12}"">{0}</a>
                                    </h6>
                                </div>
                            </div>
                            
                            <div class=""row hide-for-large-up {10}"">
                                <div class=""medium-6 small-12 columns"">
                                    <h5>{6}</h5>
                                </div>
                                <div class=""medium-6 small-12 hide-for-touch columns"">
                                    <h6>
                                        <span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{11}"">
                                        <a class=""LinkInH5"" href=""{12}"">{1}</a></span>
                                    </h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6>
                                        <a href=""{12}"">{11}</a>
                                        <a class=""LinkInH5"" href=""{12}"">{1}</a>
                                    </h6>
                                </div>
                            </div>
                            
                            <div class=""row hide-for-large-up {10}"">
                                <div class=""medium-6 small-12 columns"">
                                    <h5>{7}</h5>
                                </div>
                                <div class=""medium-6 small-12 hide-for-touch columns"">
                                    <h6>
                                        <span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{11}"">
                                        <a class=""LinkInH5"" href=""{12}"">{2}</a></span>
                                    </h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6>
                                        <a href=""{12}"">{11}</a>
                                        <a class=""LinkInH5"" href=""{12}"">{2}</a>
                                    </h6>
                                </div>
                            </div>
                            
                            <div class=""row hide-for-large-up {10}"">
                                <div class=""medium-6 small-12 columns"">
                                    <h5>{8}</h5>
                                </div>
                                <div class=""medium-6 small-12 hide-for-touch columns"">
                                    <h6>
                                        <span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{11}"">
                                        <a class=""LinkInH5"" href=""{12}"">{3}</a></span>
                                    </h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6>
                                        <a href=""{12}"">{11}</a>
                                        <a class=""LinkInH5"" href=""{12}"">{3}</a>
                                    </h6>
                                </div>
                            </div>
                            
                            <div class=""row hide-for-large-up {10}"">
                                <div class=""medium-6 small-12 columns"">
                                    <h5>{9}</h5>
                                </div>
                                <div class=""medium-6 small-12 hide-for-touch columns"">
                                    <h6>
                                        <span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{11}"">
                                        <a class=""LinkInH5"" href=""{12}"">{4}</a></span>
                                    </h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6>
                                        <a href=""{12}"">{11}</a>
                                        <a class=""LinkInH5"" href=""{12}"">{4}</a>
                                    </h6>
                                </div>
                            </div>
                        ",
                            ltrDraw.DrawTime.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture),    //0
                            executor,       //1
                            sStatus,        //2
                            sNegative,      //3
                            sPositive,      //4
                            rsDateTime,     //5
                            rsOperator,     //6
                            rsStatus,       //7
                            rsNegative,     //8
                            rsPositive,     //9
                            evenRow ? "row_even" : "row_odd",   //10
                            canEdit ? string.Format("{0}", rsEditDraw) : string.Format("{0}", rsViewDraw),   //11
                            string.Format("LTREditDraw.aspx?DrawId={0}", ltrDraw.IdLtrDraw)      //12
                        );
                        // Each draw gets its own literal, and draws are appended in the
                        // newest-first order of the sliced list.
                        MainContent.Controls.Add(literalElement);
                    }
                }
                else
                {
                    // With no draws on this page, the literal created earlier shows the no-draws
                    // heading instead of the table. The pager is already hidden, because 0 rows do
                    // not exceed the page size.
                    literalElement.Text = Foundation.CommonResources.GetHeading(rsNoDraws, 6, false);
                    MainContent.Controls.Add(literalElement);
                }

            }
            else
                Response.Redirect("Logout.aspx"); // proper login missing

        }

        /// <summary>
        /// Runs after Page_Load on the Apply postback. It only stores the filter in session, then
        /// redirects to the same URL, so a fresh GET renders the list with the new filter and a
        /// browser refresh does not post the form again.
        /// </summary>
        protected void buttonApply_Click(object sender, EventArgs e)
        {
            ApplyFilter();
            Response.Redirect(Request.RawUrl);
        }

        /// <summary>
        /// Resets paging to page 1, then stores each text box date in session when it parses
        /// exactly as yyyy/MM/dd under the invariant culture. Anything else, including an empty
        /// box, clears the text and removes that bound. The format has no time part, so every
        /// stored bound falls at midnight of its day.
        /// </summary>
        void ApplyFilter()
        {
            // Going back to page 1 stops an old page number from pointing past the end of a newly
            // narrowed list.
            Session["LTRList_PageNumber"] = 1;

            DateTime dtValue;
            // This must match the format Page_Load uses to write stored bounds back into the text
            // boxes.
            string strFormat = "yyyy/MM/dd";

            // TryParseExact sets dtValue to its default on failure, so only the success branch
            // stores the value.
            if (!DateTime.TryParseExact(tbFrom.Text, strFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtValue))
            {
                tbFrom.Text = string.Empty;
                Session["LTRList_Filter_From"] = null;
            }
            else
            {
                Session["LTRList_Filter_From"] = dtValue;
            }

            // The To box follows the same rule independently of the From box, so the range can be
            // open on either side.
            if (!DateTime.TryParseExact(tbTo.Text, strFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dtValue))
            {
                tbTo.Text = string.Empty;
                Session["LTRList_Filter_To"] = null;
            }
            else
            {
                Session["LTRList_Filter_To"] = dtValue;
            }
        }

        /// <summary>
        /// Pager postback. It stores the page number from the hidden field unchanged and redirects.
        /// On the next GET, Page_Load checks the number against the page count and renders that
        /// page.
        /// </summary>
        protected void buttonChangePage_Click(object sender, EventArgs e)
        {
            Session["LTRList_PageNumber"] = int.Parse(hpPageNumber.Value);
            Response.Redirect(Request.RawUrl);
        }
    }
}
