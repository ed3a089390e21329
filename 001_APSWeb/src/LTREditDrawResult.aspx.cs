using Foundation;
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using APS400nAdministrator.Core;
using APS400nAdministrator.Database;
using APS.Translation.Core;
using System.Globalization;

namespace APSWeb
{
    /// <summary>
    /// Editation of lottery draw results
    /// </summary>
    public class LTREditDrawResult : System.Web.UI.Page
    {
        #region Private members
        /// <summary>
        /// ID of results to display or edit
        /// </summary>
        private int _selectedDrawId = -1;
        /// <summary>
        /// Stays -1 when PersonId is missing; TryParse failure sets 0. Both values are rejected by
        /// the &lt;= 0 check below.
        /// </summary>
        private int _selectedPersonId = -1;

        /// <summary>
        /// Selected draw
        /// </summary>
        private LtrDraw _selectedDraw;

        /// <summary>
        /// Loaded drawresults
        /// </summary>
        private LtrResult _selectedDrawResult;

        /// <summary>
        /// Kept in fields so the Save handler, which runs after Page_Load on postback, can reuse
        /// the opened database and the user.
        /// </summary>
        private IDDatabase database;
        private IDPerson userData;

        /// <summary>
        /// Object container defining a working language and loads string resources from database
        /// </summary>
        private StringsContainer container = new StringsContainer("APSWebPanel", "EditLotteryDrawResult", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);

        /// <summary>
        /// Object container defining a working language and loads string resources from database
        /// </summary>
        private StringsContainer generalContainer = new StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);
        #region Default strings

        // General
        private string rsAPSServerIsOffline = "Cannot activate system functions, APS Server is offline."; // APSServerIsOffline
        private string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please."; // MinDatabaseVersionFailed
        private string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";// MinAPSServerVersionFailed
        private string rsSignOut = "sign out"; // Logout
        private string rsAppTitle = "APS Web Panel"; // AppTitle
        /// <summary>
        /// Filled with the draw time and the person's display name.
        /// </summary>
        private string rsLotteryDrawResultHeader = "Lottery draw: {0} - {1}"; //LotteryDrawResultHeader

        private string rsSave = "Save"; // Save
        private string rsCancel = "Cancel"; // Cancel

        private string rsResult = "Result"; //Result
        private string rsNote = "Note"; //Note
        private string rsResultHint = "User result"; //ResultHint
        private string rsNoteHint = "Note to the result"; //NoteHint

        private string rsPositive = "Positive"; //LtrPositive
        private string rsNegative = "Negative"; //LtrNegative
        private string rsUnknown = "Unknown"; //LtrUnknown

        #endregion
        #endregion

        #region Protected objects
        protected global::System.Web.UI.WebControls.Literal HeadContent;

        /// <summary>
        /// XHTML bodz of mobile navigation hidden on desktop
        /// </summary>
        protected global::System.Web.UI.WebControls.Literal MobileNavbar;

        /// <summary>
        /// XHTML body of top navigation menu
        /// </summary>
        protected global::System.Web.UI.WebControls.Literal TopNavBar;

        /// <summary>
        /// XHTML body of side navigation menu
        /// </summary>
        protected global::System.Web.UI.WebControls.Literal SideNavBar;

        protected global::System.Web.UI.WebControls.Literal MainHeading;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl resultRow;
        protected global::System.Web.UI.WebControls.PlaceHolder phResultWithToolTip;
        protected global::System.Web.UI.WebControls.Literal ltResult;
        
        /// <summary>
        /// Result dropdown
        /// </summary>
        protected DropDownList ddlResult;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl noteRow;
        protected global::System.Web.UI.WebControls.PlaceHolder phNoteWithToolTip;
        protected global::System.Web.UI.WebControls.Literal ltNote;

        /// <summary>
        /// Note textbox
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlTextArea tbNote;

        protected MySmall lblNoteError;

        /// <summary>
        /// Save button
        /// </summary>
        protected global::System.Web.UI.WebControls.LinkButton saveButton;

        /// <summary>
        /// Cancel button
        /// </summary>
        protected global::System.Web.UI.WebControls.LinkButton cancelButton;
        #endregion

        #region Page events
        protected void Page_Load(object sender, EventArgs e)
        {

            #region Variable declaration


            bool isAPSServerOnline = false;
            // These defaults are replaced once the containers load; Save, Cancel and the result
            // labels come from the general container, the rest from the page container.
            bool isDBVersionSufficient = false;
            bool isAPSServerVersionSufficient = false;
            #endregion Variable declaration

            #region Strings load
            try
            {
                container.Load();
                generalContainer.Load();

                // General
                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsMinAPSServerVersionFailed = generalContainer.GetValue("MinAPSServerVersionFailed");
                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");

                // Texty na strance
                rsLotteryDrawResultHeader = container.GetValue("Header");

                rsSave = generalContainer.GetValue("Save");
                rsCancel = generalContainer.GetValue("Cancel");

                rsResult = container.GetValue("Result");
                rsNote = container.GetValue("Note");
                rsResultHint = container.GetValue("ResultHint");
                rsNoteHint = container.GetValue("NoteHint");

                rsPositive = generalContainer.GetValue("LtrPositive");
                rsNegative = generalContainer.GetValue("LtrNegative");
                rsUnknown = generalContainer.GetValue("LtrUnknown");

            }
            catch (Exception exc)
            {
                // Redirects to error page
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", exc.Message, Info.InfoTypes.Error);
                return;
            }
            #endregion Strings load

            #region Info license version and Transaction protection
            try
            {
                isAPSServerOnline = Foundation.DatabaseCfg.APSServerOnline;
                isDBVersionSufficient = DatabaseCfg.GetLltResult().DBVersionSufficient;
                isAPSServerVersionSufficient = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
            }
            catch (Exception exc)
            {
                // Redirects to error page
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", exc.Message, Info.InfoTypes.Error);
                return;
            }

            // No return follows these redirects; the flow stops only if Info.Redirect ends the
            // response.
            if (isDBVersionSufficient == false)
            {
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

            // The page is reachable only while the lottery feature is switched on.
            if (Cfg.LotteryEnabled == false)
            {
                Response.Redirect("Default.aspx");
            }
            #region Prepare database and check user validity
            // Prepare database
            database = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
            database.Open();

            // Check user validity
            try
            {
                // Get logged in user information
                userData = Foundation.App.GetLoggedInUserData(this, database);
            }
            catch (Exception ex)
            {
                // Redirects to error page
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }
            database.LoggedInUser = userData;
            #endregion Prepare database and check user validity

            #region Pomocne navigace

            //Request and lapse of selected DrawId - request and parse
            if (this.Request.Params["DrawId"] != null)
            {
                int.TryParse(this.Request.Params["DrawId"], out this._selectedDrawId);
            }

            //Request and lapse of selected PersonId - request and parse
            if (Request.Params["PersonId"] != null)
            {
                int.TryParse(this.Request.Params["PersonId"], out this._selectedPersonId);
            }
            //if draw or person is incorrect, redisrect to ltrlist
            if (_selectedDrawId <= 0 || _selectedPersonId <= 0)
            {
                // A missing, zero or negative id for either draw or person leaves the page.
                Response.Redirect("LTRList.aspx");
            }

            //Load draw
            if (_selectedDrawId > 0)
            {
                // This guard is always true at this point, since the redirect above ends the
                // response for non-positive ids.
                _selectedDraw = database.GetLtrDraw(_selectedDrawId);
            }

            //if draw is null, redirect to ltrlist
            if (_selectedDraw == null)
            {
                Response.Redirect("LTRList.aspx");
            }

            //only creator of draw, operator or manager of lottery can see this page
            if ((!userData.IsLotteryExecutor || _selectedDraw.Id_Manager != userData.Id) && !userData.IsLotteryOperator && !userData.IsLotteryManager)
            {
                Response.Redirect("Default.aspx");
            }

            //load results of draw
            List<LtrResult> results = database.GetLtrResults(_selectedDraw.IdLtrDraw);
            // Only a person who already has a result row in this draw can be edited; the page
            // never creates a result.
            _selectedDrawResult = results.Find(x => x.Id_Person == _selectedPersonId);

            //If result not found ->redirect to ltrlist
            if (_selectedDrawResult == null)
            {
                Response.Redirect("LTRList.aspx");
            }

            // Loaded before the heading so the person's name can appear in it.
            IDPerson person = this.database.GetIDPerson(_selectedDrawResult.Id_Person);
            #endregion Pomocne navigace

            // User data can`t be null, becouse in method GetLoggedInUserData is response.redirect
            if (userData != null)
            {
                // Heading
                TopNavBar.Text = Foundation.CommonResources.GetTopNavBar(userData.ToString(), rsSignOut, CommonResources.ApplicationDisplayName());
                HeadContent.Text = Foundation.CommonResources.GetHeadContent(rsAppTitle);

                //Modification od page content
                // Fills content of navbar from web.config from appSettings tags with keys MenuItem<number><property> (replace <number> with sequence numbers from 0), for language translations from database uses
                // strings beginning with "Menu"
                List<Foundation.MenuItem> menuItems = CommonResources.GetMenuItems();

                MobileNavbar.Text = Foundation.CommonResources.GetMobileNavBar(menuItems, Foundation.CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
                SideNavBar.Text = Foundation.CommonResources.GetSideNavBar(menuItems);

                this.MainHeading.Text = Foundation.CommonResources.GetHeading(string.Format(rsLotteryDrawResultHeader, this._selectedDraw.DrawTime.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture), person.ToString()), 4, false);

                //Save button
                saveButton.Text = this.rsSave;
                // Handlers are reattached on every load, postbacks included; Web Forms does not
                // remember dynamically attached handlers, so without this Save and Cancel would
                // not fire.
                saveButton.Click += new System.EventHandler(this.SaveButton_Click);

                //cacnel button
                cancelButton.Text = this.rsCancel;
                cancelButton.Click += new System.EventHandler(this.CancelButton_Click);

                #region Content
                //Result
                ltResult.Text = rsResult;
                Label resultWithTooltip = CommonResources.GetLabelWithTooltip(rsResult, rsResultHint);
                phResultWithToolTip.Controls.Add(resultWithTooltip);
                
                
                //Note
                ltNote.Text = rsNote;
                Label noteWithTooltip = CommonResources.GetLabelWithTooltip(rsNote, rsNoteHint);
                phNoteWithToolTip.Controls.Add(noteWithTooltip);
                // The second placeholder Add below overwrites this value, so the translated hint
                // is what is rendered.
                tbNote.Attributes.Add("placeholder", "NoteHint");
                // Calls a client-side script that marks the note as changed in the hidden element
                // named there.
                tbNote.Attributes.Add("onchange", "ValueChangedTextBox('tbNote', 'hpNoteChanged');");
                tbNote.Attributes.Add("placeholder", rsNoteHint);
                #endregion Content
                #region Postback handling
                // The list and the stored values are filled only on first load; on postback view
                // state keeps the user's choice, and rebinding would overwrite the edits before
                // Save reads them.
                if (!IsPostBack)
                {
                    //Fill result selection
                    // Zdroje pro DropDownList
                    List<ListItem> resultSource = new List<ListItem>();
                    // One entry per enum member, in declaration order, with the numeric value as
                    // the item value so Save can cast it back.
                    foreach (LtrResults item in Enum.GetValues(typeof(LtrResults)))
                    {
                        ListItem li = new ListItem();
                        li.Text = this.GetLtrResultsString(item);
                        li.Value = ((int)item).ToString();
                        resultSource.Add(li);
                    }
                    this.ddlResult.DataSource = resultSource;
                    this.ddlResult.DataTextField = "Text";
                    this.ddlResult.DataValueField = "Value";
                    this.ddlResult.DataBind();

                    //Fill result data
                    this.ddlResult.SelectedValue = ((int)_selectedDrawResult.Result).ToString();
                    this.tbNote.InnerText = _selectedDrawResult.Note;
                }
                #endregion Postback handling
            }
            else
            {
                Response.Redirect("Logout.aspx");
            }
        }
        #endregion Page events

        #region Private methods

        /// <summary>
        /// Cancel button click - returns to the draw edit page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            this.Response.Redirect(string.Format("LTREditDraw.aspx?DrawId={0}", this._selectedDrawId));
        }

        /// <summary>
        /// Save button click - saves the result and returns to the draw edit page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            //Set attributes
            _selectedDrawResult.Note = this.tbNote.InnerText;
            // Parses the value written into the list above; the list only holds enum numbers, so
            // the cast maps back to a member.
            _selectedDrawResult.Result = (LtrResults)int.Parse(this.ddlResult.SelectedValue);
            _selectedDrawResult.Id_Operator = userData.Id;
            // Local server time of the save, recorded with the operator who made it.
            _selectedDrawResult.InsertDateTime=DateTime.Now;
            this.database.SaveLtrResult(this._selectedDrawResult);
            // Runs only after the save returns; if SaveLtrResult throws, the user stays on this
            // page.
            this.Response.Redirect(string.Format("LTREditDraw.aspx?DrawId={0}", this._selectedDrawId));
        }

        #endregion Private methods

        #region Private helpers
        /// <summary>
        /// Returns translated string
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private string GetLtrResultsString(LtrResults item)
        {
            // Values other than Negative and Positive show the "Unknown" text.
            switch (item)
            {
                case LtrResults.Negative:
                    return this.rsNegative;
                case LtrResults.Positive:
                    return this.rsPositive;
                default:
                    return this.rsUnknown;
            }
        }

        #endregion Private helpers


    }

}
