/*
 * Renders one lottery draw as a page of results. Page_Load first replaces the built-in English
 * texts with translations, because the error redirects that follow use them. It then checks the
 * server and database state, identifies the signed-in user, and reads and validates DrawId. It
 * loads the draw and turns away users the access rule refuses. Only after that does it build the
 * navigation and one row per drawn person. The same IDDatabase instance serves the user lookup,
 * the draw, its results and each person's name.
 */
using Foundation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Web.UI.WebControls;
using APS400nAdministrator.Core;
using APS400nAdministrator.Database;
using APS.Translation.Core;

namespace APSWeb
{
    /// <summary>
    /// One lottery draw with the drawn people and their results; each person links to
    /// LTREditDrawResult, which returns here on Save and Cancel.
    /// </summary>
    public class LTREditDraw : System.Web.UI.Page
    {
        #region Private members
        /// <summary>
        /// Stays -1 when DrawId is missing; TryParse failure sets 0. Both are rejected.
        /// </summary>
        private int _selectedDrawId = -1;

        /// <summary>
        /// The page's own section "EditLotteryDraw" supplies the table texts, and "General"
        /// supplies the shared messages and result names. Both are only constructed here; nothing
        /// is read until Load runs in Page_Load.
        /// </summary>
        private StringsContainer container = new StringsContainer("APSWebPanel", "EditLotteryDraw", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);
        private StringsContainer generalContainer = new StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);

        #region Default strings
        /// <summary>
        /// These defaults are overwritten in Page_Load. GetValue returns "Not Defined" for a key
        /// missing from the database, so a missing translation replaces the English default with
        /// that text rather than keeping it. The trailing comment names the key each field is read
        /// from.
        /// </summary>
        private string rsAPSServerIsOffline = "Cannot activate system functions, APS Server is offline."; // APSServerIsOffline
        /// <summary>
        /// {0} is the required database version, filled with 84 in Page_Load.
        /// </summary>
        private string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please."; // MinDatabaseVersionFailed
        private string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please."; // MinAPSServerVersionFailed
        private string rsSignOut = "sign out"; // Logout
        private string rsAppTitle = "APS Web Panel"; // AppTitle

        /// <summary>
        /// Filled with the draw time.
        /// </summary>
        private string rsHeader = "Lottery draw: {0}"; // Header
        private string rsPerson = "Person"; // Person
        private string rsResult = "Result"; // Result
        private string rsNote = "Note"; // Note
        private string rsEditResult = "Edit result"; // EditResult
        private string rsNoPersons = "No people were drawn."; // NoPersons

        /// <summary>
        /// The result names come from the General section, not from this page's section.
        /// </summary>
        private string rsPositive = "Positive"; // LtrPositive
        private string rsNegative = "Negative"; // LtrNegative
        private string rsUnknown = "Unknown"; // LtrUnknown
        #endregion
        #endregion

        #region Protected objects
        /// <summary>
        /// Filled by Page_Load: head, the three navigation bars, the heading and the table rows.
        /// </summary>
        protected Literal HeadContent;
        protected Literal MobileNavbar;
        protected Literal TopNavBar;
        protected Literal SideNavBar;
        protected Literal MainHeading;
        protected PlaceHolder MainContent;
        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            bool isAPSServerOnline = false;
            bool isDBVersionSufficient = false;
            bool isAPSServerVersionSufficient = false;

            #region Strings load
            // If the database is unreachable or any lookup throws, the user is sent to
            // Default.aspx with the exception message, and nothing else on the page runs.
            try
            {
                container.Load();
                generalContainer.Load();

                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsMinAPSServerVersionFailed = generalContainer.GetValue("MinAPSServerVersionFailed");
                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");

                rsHeader = container.GetValue("Header");
                rsPerson = container.GetValue("Person");
                rsResult = container.GetValue("Result");
                rsNote = container.GetValue("Note");
                rsEditResult = container.GetValue("EditResult");
                rsNoPersons = container.GetValue("NoPersons");

                rsPositive = generalContainer.GetValue("LtrPositive");
                rsNegative = generalContainer.GetValue("LtrNegative");
                rsUnknown = generalContainer.GetValue("LtrUnknown");
            }
            catch (Exception exc)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", exc.Message, Info.InfoTypes.Error);
                return;
            }
            #endregion Strings load

            #region Info license version and Transaction protection
            try
            {
                // The online flag and both version flags are read in one guarded block, so a
                // failure in any of them is reported the same way.
                isAPSServerOnline = Foundation.DatabaseCfg.APSServerOnline;
                isDBVersionSufficient = DatabaseCfg.GetLltResult().DBVersionSufficient;
                isAPSServerVersionSufficient = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
            }
            catch (Exception exc)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", exc.Message, Info.InfoTypes.Error);
                return;
            }

            if (isDBVersionSufficient == false)
            {
                // Formats the required version 84 into the translated message.
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinDatabaseVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }

            if (isAPSServerVersionSufficient == false)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinAPSServerVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }

            if (isAPSServerOnline == false)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", rsAPSServerIsOffline, Info.InfoTypes.Warning);
            }
            #endregion Info license version and Transaction protection

            // The same lottery switch that hides the LTRList.aspx menu entry in
            // CommonResources.GetMenuItems. Response.Redirect(url) ends the request, so the code
            // below does not run.
            if (Cfg.LotteryEnabled == false)
            {
                Response.Redirect("Default.aspx");
            }

            #region Prepare database and check user validity
            IDDatabase database = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
            // Opened before the user lookup, because GetLoggedInUserData reads through this
            // connection.
            database.Open();

            IDPerson userData = null;
            try
            {
                userData = Foundation.App.GetLoggedInUserData(this, database);
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }
            // Set after the lookup and before the draw and result queries below.
            database.LoggedInUser = userData;
            #endregion Prepare database and check user validity

            // Request.Params also covers form, cookie and server variables, so DrawId may come
            // from the query string or a post.
            if (this.Request.Params["DrawId"] != null)
            {
                // For example, "12" gives 12; "abc" fails TryParse and leaves 0; "-5" parses to
                // -5. The last two are both refused by the check below.
                int.TryParse(this.Request.Params["DrawId"], out this._selectedDrawId);
            }

            if (_selectedDrawId <= 0)
            {
                Response.Redirect("LTRList.aspx");
            }

            // An id that parses but matches no draw returns null and also leads back to the list.
            LtrDraw selectedDraw = database.GetLtrDraw(_selectedDrawId);

            if (selectedDraw == null)
            {
                Response.Redirect("LTRList.aspx");
            }

            // The same rule as LTREditDrawResult, so no link below leads to a refusal: the
            // executor who entered the draw, an operator or a manager.
            if ((!userData.IsLotteryExecutor || selectedDraw.Id_Manager != userData.Id) && !userData.IsLotteryOperator && !userData.IsLotteryManager)
            {
                // For example, a lottery executor who did not enter this draw, and who is neither
                // operator nor manager, is sent to Default.aspx.
                Response.Redirect("Default.aspx");
            }

            // Navigation is built only after the access check, so a refused user never receives
            // any of the page markup.
            TopNavBar.Text = Foundation.CommonResources.GetTopNavBar(userData.ToString(), rsSignOut, CommonResources.ApplicationDisplayName());
            HeadContent.Text = Foundation.CommonResources.GetHeadContent(rsAppTitle);

            // Built once and shared by the mobile and side bars; GetMenuItems loads its own
            // General translations.
            List<Foundation.MenuItem> menuItems = CommonResources.GetMenuItems();

            MobileNavbar.Text = Foundation.CommonResources.GetMobileNavBar(menuItems, Foundation.CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
            SideNavBar.Text = Foundation.CommonResources.GetSideNavBar(menuItems);
            // The invariant culture and fixed pattern give slash separators and a 24-hour clock
            // whatever the server's culture is.
            MainHeading.Text = Foundation.CommonResources.GetHeading(string.Format(rsHeader, selectedDraw.DrawTime.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture)), 4, false);

            // Results are queried by the draw's IdLtrDraw, the same value the edit links below
            // carry as DrawId.
            List<LtrResult> results = database.GetLtrResults(selectedDraw.IdLtrDraw);

            Literal literalElement = new Literal();
            // With no drawn people, only a level-6 heading is shown; the column header row is
            // skipped.
            if (results.Count == 0)
            {
                literalElement.Text = Foundation.CommonResources.GetHeading(rsNoPersons, 6, false);
                MainContent.Controls.Add(literalElement);
                return;
            }

            // The column widths 4 + 2 + 6 fill a 12-column row, and each result row repeats the
            // same widths so the columns line up.
            literalElement.Text = string.Format(@"
                <div class=""row"">
                    <div class=""large-4 columns""><h5>{0}</h5></div>
                    <div class=""large-2 columns""><h5>{1}</h5></div>
                    <div class=""large-6 columns""><h5>{2}</h5></div>
                </div>", rsPerson, rsResult, rsNote);
            MainContent.Controls.Add(literalElement);

            // Flipped before each row, so the first row is "row_odd", the second "row_even", and
            // so on.
            bool evenRow = true;
            foreach (LtrResult result in results)
            {
                // One lookup per result. When it returns null, the row shows the numeric person id
                // instead of a name.
                IDPerson person = database.GetIDPerson(result.Id_Person);
                evenRow = !evenRow;

                literalElement = new Literal();
                // Every text is HTML-encoded. The separator in the href is written as &amp;
                // because it sits inside an attribute; the browser decodes it, so the result page
                // receives DrawId and PersonId as two parameters.
                literalElement.Text = string.Format(@"
                <div class=""row {0}"">
                    <div class=""large-4 columns""><h6><a class=""LinkInH5"" title=""{1}"" href=""{2}"">{3}</a></h6></div>
                    <div class=""large-2 columns""><h6>{4}</h6></div>
                    <div class=""large-6 columns""><h6>{5}</h6></div>
                </div>",
                    evenRow ? "row_even" : "row_odd",
                    HttpUtility.HtmlAttributeEncode(rsEditResult),
                    string.Format("LTREditDrawResult.aspx?DrawId={0}&amp;PersonId={1}", selectedDraw.IdLtrDraw, result.Id_Person),
                    HttpUtility.HtmlEncode(person == null ? result.Id_Person.ToString() : person.ToString()),
                    HttpUtility.HtmlEncode(GetLtrResultsString(result.Result)),
                    HttpUtility.HtmlEncode(result.Note));
                MainContent.Controls.Add(literalElement);
            }
        }

        /// <summary>
        /// Translated text of a result; values other than Negative and Positive show "Unknown".
        /// </summary>
        private string GetLtrResultsString(LtrResults item)
        {
            // Maps the result enum to the General texts loaded in Page_Load.
            switch (item)
            {
                case LtrResults.Negative:
                    return rsNegative;
                case LtrResults.Positive:
                    return rsPositive;
                default:
                    return rsUnknown;
            }
        }
    }
}
