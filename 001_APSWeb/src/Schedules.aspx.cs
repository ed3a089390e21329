/*
 * Builds a page where a logged-in user picks one of their assigned schedules and edits its day
 * intervals, then saves them back. Page_Load loads translated texts and checks server and database
 * state. It then takes the schedule ID from the query string on first load or from the posted
 * drop-down on post back. It rebuilds every control in MainContent on every request, and for the
 * chosen schedule that means eight day rows, each with four hour and minute text box pairs.
 * Because of that rebuild, SaveButton_Click, which runs after Page_Load in the same post back,
 * finds selectedSchedule set, the posted text box names, and the two hidden status labels. It
 * copies the posted hours and minutes into the schedule, and saves them if the schedule reports
 * itself valid.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Foundation;
using APS400nAdministrator.Core;
using APS400nAdministrator.Database;

namespace APSWeb
{
    /// <summary>
    /// Schedules page class
    /// </summary>
    public class Schedule : System.Web.UI.Page
    {
        /// <summary>
        /// Both containers are created per page instance with the same application name, language
        /// and connection string, and differ only in their section; Page_Load reads the page's own
        /// texts from this one and the shared texts (logout, app title, server messages) from
        /// generalContainer.
        /// </summary>
        APS.Translation.Core.StringsContainer container = new APS.Translation.Core.StringsContainer("APSWebPanel", "Schedules1", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);
        APS.Translation.Core.StringsContainer generalContainer = new APS.Translation.Core.StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);

        /// <summary>
        /// These initial values are the text the page holds until Page_Load replaces each one with
        /// its translation; if loading throws, the user is redirected before any of them is shown.
        /// </summary>
        private string rsAPSServerIsOffline = "Cannot activate system functions, APS Server is offline.";
        private string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        private string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";
        private string rsSignOut = "sign out";
        private string rsAppTitle = "APS Web Panel";
        private string rsSchedules = "Schedules";
        private string rsSchedulesNotAccessible = "There are no schedules accessible for logged user.";
        private string rsSchedule = "Schedule";
        private string rsScheduleTooltip = "Select schedule to edit";
        private string rsDay = "Day";
        private string rsFrom = "From";
        private string rsTo = "To";
        private string rsMonday = "Monday";
        private string rsTuesday = "Tuesday";
        private string rsWednesday = "Wednesday";
        private string rsThursday = "Thursday";
        private string rsFriday = "Friday";
        private string rsSaturday = "Saturday";
        private string rsSunday = "Sunday";
        private string rsHoliday = "Holiday";
        private string rsCannotSaveSchedule = "Invalid interval setting, cannot save schedule.";
        private string rsInsufficientRightsForEditingSchedule = "Insufficient rights for editing schedule.";
        private string rsScheduleSaved = "Schedule saved.";
        private string rsSave = "Save";

        /// <summary>
        /// Set in Page_Load only when the requested ID matches one of the user's assigned
        /// schedules, and read by SaveButton_Click in the same request; while it is null, Save does
        /// nothing.
        /// </summary>
        IDTimePlan selectedSchedule = null;

        protected Literal HeadContent;
        protected Literal MobileNavbar;
        protected Literal TopNavBar;
        protected Literal SideNavBar;
        protected Literal MainHeading;
        /// <summary>
        /// Shadowed inside Page_Load by a local int of the same name, which is why the assignment
        /// there writes this.selectedScheduleID.
        /// </summary>
        protected HiddenField selectedScheduleID;
        protected PlaceHolder MainContent;

        protected void Page_Load(object sender, EventArgs e)
        {
            bool isAPSServerOnline = false;
            bool dbVersionSufficient = false;
            bool serverVersionSufficient = false;

            //load translations
            try
            {
                // Both containers must be loaded before any GetValue call; an exception from
                // loading or from any lookup sends the user to Default.aspx with the exception
                // message and stops the page.
                container.Load();
                generalContainer.Load();

                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsMinAPSServerVersionFailed = generalContainer.GetValue("MinAPSServerVersionFailed");
                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");

                rsSchedules = container.GetValue("Schedules");
                rsSchedulesNotAccessible = container.GetValue("SchedulesNotAccessible");
                rsSchedule = container.GetValue("Schedule");
                rsScheduleTooltip = container.GetValue("ScheduleTooltip");
                rsDay = container.GetValue("Day");
                rsFrom = container.GetValue("From");
                rsTo = container.GetValue("To");
                rsMonday = container.GetValue("Monday");
                rsTuesday = container.GetValue("Tuesday");
                rsWednesday = container.GetValue("Wednesday");
                rsThursday = container.GetValue("Thursday");
                rsFriday = container.GetValue("Friday");
                rsSaturday = container.GetValue("Saturday");
                rsSunday = container.GetValue("Sunday");
                rsHoliday = container.GetValue("Holiday");
                rsCannotSaveSchedule = container.GetValue("CannotSaveSchedule");
                rsInsufficientRightsForEditingSchedule = container.GetValue("InsufficientRightsForEditingSchedule");
                rsScheduleSaved = container.GetValue("ScheduleSaved");
                rsSave = container.GetValue("Save");
            }
            catch (Exception Ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", Ex.Message, Info.InfoTypes.Error);
                return;
            }

            try
            {
                // Reads whether the server is online and the two version flags; any exception
                // while reading them redirects with the error message, like the translation step
                // above.
                isAPSServerOnline = DatabaseCfg.APSServerOnline;
                dbVersionSufficient = DatabaseCfg.GetLltResult().DBVersionSufficient;
                serverVersionSufficient = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
            }
            catch (Exception Ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", Ex.Message, Info.InfoTypes.Error);
                return;
            }

            // Each failed check hands its translated message to Info.Redirect; the database and
            // server version messages are formatted with 84 as their {0} argument.
            if (!dbVersionSufficient) { Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinDatabaseVersionFailed, 84), Info.InfoTypes.LowDBVersion); }
            if (!serverVersionSufficient) { Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinAPSServerVersionFailed, 84), Info.InfoTypes.LowDBVersion); }
            if (!isAPSServerOnline) { Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", rsAPSServerIsOffline, Info.InfoTypes.Warning); }

            // This connection is opened here for App.GetLoggedInUserData below.
            IDDatabase APSConnection = new IDDatabase(Cfg.APSConnectionString, false);
            APSConnection.Open();
            if (!Cfg.EnableSchedules)
            {
                // Response.Redirect with only a URL ends the current response, so no page content
                // is built when schedules are disabled in the configuration.
                Response.Redirect("Default.aspx");
            }
            // -1 means no schedule; int.TryParse sets the value to 0 when the text does not parse,
            // so for example ScheduleId=abc gives 0, and the editor below needs an ID above 0.
            int selectedScheduleID = -1;
            //Post back, no need to get anything, except for mobile view where we need to know ID of schedule
            //which should be shown after database refresh
            if (IsPostBack)
            {
                // The key is the drop-down's ID set below, so renaming either one breaks switching
                // schedules after a post back.
                if (Request.Params["SchedulesDropDownList"] != null)  //needed for mobile view, that is switching schedules, othervise it is null
                {
                    int.TryParse(Request.Params["SchedulesDropDownList"], out selectedScheduleID);
                }
            }
            else
            {
                if (Request.Params["ScheduleId"] != null)  //ID of schedule which should be shown initialy
                {
                    int.TryParse(Request.Params["ScheduleId"], out selectedScheduleID);
                }
            }
            // Sends the resolved ID back to the browser in the hidden field, whether or not it
            // matches an assigned schedule.
            this.selectedScheduleID.Value = selectedScheduleID.ToString(); //Initial value
            var assignedSchedules = default(List<IDTimePlan>);
            var loggedInUser = default(IDPerson);

            //Load data
            try
            {
                // A thrown exception redirects with its message, while a null result falls through
                // to the redirect to Logout.aspx at the end of Page_Load.
                loggedInUser = App.GetLoggedInUserData(this, APSConnection);
            }
            catch (Exception Ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", Ex.Message, Info.InfoTypes.Error);
                return;
            }

            //Load menu elements
            if (loggedInUser != null)
            {
                // Header, navigation bars and heading are filled only for a known user; the same
                // menu item list feeds both the mobile and the side navigation.
                TopNavBar.Text = CommonResources.GetTopNavBar(loggedInUser.ToString(), rsSignOut, CommonResources.ApplicationDisplayName());

                HeadContent.Text = CommonResources.GetHeadContent(rsAppTitle);

                List<Foundation.MenuItem> menunItems = CommonResources.GetMenuItems();

                MobileNavbar.Text = CommonResources.GetMobileNavBar(menunItems, CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
                SideNavBar.Text = CommonResources.GetSideNavBar(menunItems);

                MainHeading.Text = CommonResources.GetHeading(rsSchedules, 4, false);
                //Generate page content
                Literal ScheduleTopContent = new Literal();
                // Page content is built from the schedules assigned to the user; an empty list
                // shows a single "not accessible" heading instead of the selector.
                assignedSchedules = App.GetAssignedSchedules(this);

                if (assignedSchedules.Count > 0)
                {
                    // Opens the selector row and leaves its divs open; they are closed by the
                    // literal added after the drop-down, so these three controls must stay in this
                    // order. The label appears twice, once with the tooltip for larger screens and
                    // once plain for small screens.
                    ScheduleTopContent.Text = string.Format(
                        @"
                                <div class=""row"">
                                    <div class=""large-2 medium-3 columns small-12"">
                                        <h5 class=""left hide-for-small forselect"">
                                            <span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" class=""has-tip"" title=""{0}"">
                                                {1}
                                            </span>
                                        </h5>
                                        <h5 class=""left show-for-small"">
                                            {1}
                                        </h5>
                                    </div>
                                    <div class=""large-6 medium-7 small-12 columns"">
                                        <div class=""row"">
                                    ", rsScheduleTooltip, rsSchedule);
                    MainContent.Controls.Add(ScheduleTopContent);
                    // AutoPostBack submits the form as soon as the selection changes, so Page_Load
                    // runs again and reads the new value under this ID.
                    DropDownList sdl = new DropDownList();
                    sdl.ID = "SchedulesDropDownList";
                    sdl.AutoPostBack = true;
                    ListItem li = new ListItem();

                    // The placeholder item carries -1, so choosing it posts back an ID that
                    // matches no schedule and the editor is not built.
                    li.Text = "---";
                    li.Value = "-1";
                    sdl.Items.Add(li);

                    foreach (IDTimePlan tp in assignedSchedules)
                    {
                        li = new ListItem();
                        li.Value = tp.Id.ToString();
                        li.Text = tp.Text;
                        sdl.Items.Add(li);
                        // The matching item was just added, so its index is Count - 1; for
                        // example, a match on the second schedule leaves three items (placeholder
                        // plus two) and selects index 2.
                        if (selectedScheduleID == tp.Id)
                        {
                            sdl.SelectedIndex = sdl.Items.Count - 1;
                            selectedSchedule = tp;
                        }
                    }

                    MainContent.Controls.Add(sdl);
                    ScheduleTopContent = new Literal();
                    ScheduleTopContent.Text = @"
                                        </div>
                                    </div>
                                    <div class=""large-4 medium-2 hide-for-small columns"">
                                    </div>
                                </div>
                                    ";
                    MainContent.Controls.Add(ScheduleTopContent);
                    // The editor and Save button exist only when a positive ID matched an assigned
                    // schedule, so SaveButton_Click can only be raised for such a schedule.
                    if (selectedScheduleID > 0 && selectedSchedule != null)
                    {
                        TextBox eboxS;
                        MySmall lblS;

                        ScheduleTopContent = new Literal();
                        // Header row with one Day column and two From/To pairs per day; it is
                        // hidden on small screens, where each cell gets its own From or To caption
                        // instead.
                        ScheduleTopContent.Text = string.Format(@"
<div class=""row"">
    <div class=""large-12 medium-12 columns"">
        <div class=""row"" id=""Intervals"">
            <div class=""large-2 medium-2 hide-for-small-down columns"">
                <h5>{0}</h5>
            </div>
            <div class=""large-10 medium-10 hide-for-small-down columns"">
                <div class=""large-3 medium-3 columns text-center"">
                    <h5>{1}</h5>
                </div>
                <div class=""large-3 medium-3 columns text-center"">
                    <h5>{2}</h5>
                </div>
                <div class=""large-3 medium-3 columns text-center"">
                    <h5>{1}</h5>
                </div>
                <div class=""large-3 medium-3 columns text-center"">
                    <h5>{2}</h5>
                </div>
            </div>
</div>
                        ", rsDay, rsFrom, rsTo);
                        MainContent.Controls.Add(ScheduleTopContent);

                        // Rows 0 to 4 are Monday to Friday, 5 and 6 the weekend, and 7 the holiday
                        // row, matching GetScheduleDayName and both style helpers.
                        for (int iDay = 0; iDay < 8; iDay++)
                        {
                            ScheduleTopContent = new Literal();
                            // Opens the day row with its name and row style, and leaves the first
                            // From cell open for the hour text box that follows.
                            ScheduleTopContent.Text = string.Format(
                                @"
<div class=""row {1}"">
            <div class=""large-2 medium-2 small-12 columns"">
                <h6 class=""forinput hide-for-small-down"">{0}</h6>
                <h5 class=""forinput hide-for-medium-up"">{0}</h5>
            </div>
            <div class=""large-10 medium-10 columns"">
                <div class=""large-3 medium-3 small-6 columns"">
                    <div class=""small-12 hide-for-medium-up text-center"">
                        <h6>{2}</h6>
                    </div>
                    <div class=""large-5 medium-5 small-5 columns columns-nopad"">
                        ", GetScheduleDayName(iDay), GetScheduleDayRowStyle(iDay), rsFrom);
                            MainContent.Controls.Add(ScheduleTopContent);
                            eboxS = new TextBox();
                            // Column 0 of AllDays is the first From time; each box is named Hour_
                            // or Minute_ followed by schedule ID, day and column, and
                            // SaveButton_Click builds the same names to read the posted values.
                            eboxS.Text = selectedSchedule.AllDays[iDay, 0].Hour.ToString();
                            eboxS.TextMode = TextBoxMode.SingleLine;
                            eboxS.CssClass = string.Format("text-center {0}", GetScheduleDayTextBoxStyle(iDay));
                            eboxS.ID = string.Format("Hour_{0}_{1}_0", selectedScheduleID, iDay);
                            // Client-side handlers select the whole text on click and validate on
                            // change; keyDown is passed 0 and 23 here, the range of an hour.
                            eboxS.Attributes.Add("onclick", "this.select();");
                            eboxS.Attributes.Add("onchange", "validateHour(this);");
                            eboxS.Attributes.Add("onkeydown", "keyDown(this, event, 0, 23, 6)");
                            eboxS.Attributes.Add("autocomplete", "off");
                            MainContent.Controls.Add(eboxS);
                            ScheduleTopContent = new Literal();
                            // Closes the hour cell and adds the colon between hour and minute,
                            // leaving the minute cell open.
                            ScheduleTopContent.Text = @"
                    </div>
                    <div class=""large-2 medium-2 small-2 columns columns-nopad text-center"">
                        <h6 class=""forinput"">:</h6>
                    </div>
                    <div class=""large-5 medium-5 small-5 columns columns-nopad"">
                        ";
                            MainContent.Controls.Add(ScheduleTopContent);
                            // Minute box for the same time; keyDown is passed 0 and 59 here, the
                            // range of a minute.
                            eboxS = new TextBox();
                            eboxS.AutoCompleteType = AutoCompleteType.None;
                            eboxS.Text = selectedSchedule.AllDays[iDay, 0].Minute.ToString();
                            eboxS.TextMode = TextBoxMode.SingleLine;
                            eboxS.CssClass = string.Format("text-center {0}", GetScheduleDayTextBoxStyle(iDay));
                            eboxS.ID = string.Format("Minute_{0}_{1}_0", selectedScheduleID, iDay);
                            eboxS.Attributes.Add("onclick", "this.select();");
                            eboxS.Attributes.Add("onchange", "validateMinute(this)");
                            eboxS.Attributes.Add("onkeydown", "keyDown(this, event, 0, 59, 15)");
                            eboxS.Attributes.Add("autocomplete", "off");
                            MainContent.Controls.Add(eboxS);
                            ScheduleTopContent = new Literal();
                            // Closes the first From cell and opens the first To cell, captioned
                            // for small screens.
                            ScheduleTopContent.Text = string.Format(@"
                    </div>
                </div>
                <div class=""large-3 medium-3 small-6 columns"">
                    <div class=""small-12 hide-for-medium-up text-center"">
                        <h6>{0}</h6>
                    </div>
                    <div class=""large-5 medium-5 small-5 columns columns-nopad"">
                        ", rsTo);
                            MainContent.Controls.Add(ScheduleTopContent);
                            eboxS = new TextBox();
                            eboxS.AutoCompleteType = AutoCompleteType.None;
                            // Column 1 is the first To time.
                            eboxS.Text = selectedSchedule.AllDays[iDay, 1].Hour.ToString();
                            eboxS.TextMode = TextBoxMode.SingleLine;
                            eboxS.CssClass = string.Format("text-center {0}", GetScheduleDayTextBoxStyle(iDay));
                            eboxS.ID = string.Format("Hour_{0}_{1}_1", selectedScheduleID, iDay);
                            eboxS.Attributes.Add("onclick", "this.select();");
                            eboxS.Attributes.Add("onchange", "validateHour(this);");
                            eboxS.Attributes.Add("onkeydown", "keyDown(this, event, 0, 23, 6)");
                            eboxS.Attributes.Add("autocomplete", "off");
                            MainContent.Controls.Add(eboxS);
                            ScheduleTopContent = new Literal();
                            ScheduleTopContent.Text = @"
                    </div>
                    <div class=""large-2 medium-2 small-2 columns columns-nopad text-center"">
                        <h6 class=""forinput"">:</h6>
                    </div>
                    <div class=""large-5 medium-5 small-5 columns columns-nopad"">
                        ";
                            MainContent.Controls.Add(ScheduleTopContent);
                            eboxS = new TextBox();
                            eboxS.AutoCompleteType = AutoCompleteType.None;
                            eboxS.Text = selectedSchedule.AllDays[iDay, 1].Minute.ToString();
                            eboxS.TextMode = TextBoxMode.SingleLine;
                            eboxS.CssClass = string.Format("text-center {0}", GetScheduleDayTextBoxStyle(iDay));
                            // For example, schedule 12, Tuesday (day 1), this box is named
                            // Minute_12_1_1.
                            eboxS.ID = string.Format("Minute_{0}_{1}_1", selectedScheduleID, iDay);
                            eboxS.Attributes.Add("onclick", "this.select();");
                            eboxS.Attributes.Add("onchange", "validateMinute(this)");
                            eboxS.Attributes.Add("onkeydown", "keyDown(this, event, 0, 59, 15)");
                            eboxS.Attributes.Add("autocomplete", "off");
                            MainContent.Controls.Add(eboxS);
                            ScheduleTopContent = new Literal();
                            // Opens the second From cell, the start of the day's second interval.
                            ScheduleTopContent.Text = string.Format(@"
                    </div>
                </div>
                <div class=""large-3 medium-3 small-6 columns"">
                    <div class=""small-12 hide-for-medium-up text-center"">
                        <h6>{0}</h6>
                    </div>
                    <div class=""large-5 medium-5 small-5 columns columns-nopad"">
                        ", rsFrom);
                            MainContent.Controls.Add(ScheduleTopContent);
                            eboxS = new TextBox();
                            eboxS.AutoCompleteType = AutoCompleteType.None;
                            // Column 2 is the second From time.
                            eboxS.Text = selectedSchedule.AllDays[iDay, 2].Hour.ToString();
                            eboxS.TextMode = TextBoxMode.SingleLine;
                            eboxS.CssClass = string.Format("text-center {0}", GetScheduleDayTextBoxStyle(iDay));
                            eboxS.ID = string.Format("Hour_{0}_{1}_2", selectedScheduleID, iDay);
                            eboxS.Attributes.Add("onclick", "this.select();");
                            eboxS.Attributes.Add("onchange", "validateHour(this);");
                            eboxS.Attributes.Add("onkeydown", "keyDown(this, event, 0, 23, 6)");
                            eboxS.Attributes.Add("autocomplete", "off");
                            MainContent.Controls.Add(eboxS);
                            ScheduleTopContent = new Literal();
                            ScheduleTopContent.Text = @"
                    </div>
                    <div class=""large-2 medium-2 small-2 columns columns-nopad text-center"">
                        <h6 class=""forinput"">:</h6>
                    </div>
                    <div class=""large-5 medium-5 small-5 columns columns-nopad"">
                        ";
                            MainContent.Controls.Add(ScheduleTopContent);
                            eboxS = new TextBox();
                            eboxS.AutoCompleteType = AutoCompleteType.None;
                            eboxS.Text = selectedSchedule.AllDays[iDay, 2].Minute.ToString();
                            eboxS.TextMode = TextBoxMode.SingleLine;
                            eboxS.CssClass = string.Format("text-center {0}", GetScheduleDayTextBoxStyle(iDay));
                            eboxS.ID = string.Format("Minute_{0}_{1}_2", selectedScheduleID, iDay);
                            eboxS.Attributes.Add("onclick", "this.select();");
                            eboxS.Attributes.Add("onchange", "validateMinute(this)");
                            eboxS.Attributes.Add("onkeydown", "keyDown(this, event, 0, 59, 15)");
                            eboxS.Attributes.Add("autocomplete", "off");
                            MainContent.Controls.Add(eboxS);
                            ScheduleTopContent = new Literal();
                            // Opens the second To cell, the last of the day's four times.
                            ScheduleTopContent.Text = string.Format(@"
                    </div>
                </div>
                <div class=""large-3 medium-3 small-6 columns"">
                    <div class=""small-12 hide-for-medium-up text-center"">
                        <h6>{0}</h6>
                    </div>
                    <div class=""large-5 medium-5 small-5 columns columns-nopad"">
                        ", rsTo);
                            MainContent.Controls.Add(ScheduleTopContent);
                            eboxS = new TextBox();
                            eboxS.AutoCompleteType = AutoCompleteType.None;
                            // Column 3 is the second To time.
                            eboxS.Text = selectedSchedule.AllDays[iDay, 3].Hour.ToString();
                            eboxS.TextMode = TextBoxMode.SingleLine;
                            eboxS.CssClass = string.Format("text-center {0}", GetScheduleDayTextBoxStyle(iDay));
                            eboxS.ID = string.Format("Hour_{0}_{1}_3", selectedScheduleID, iDay);
                            eboxS.Attributes.Add("onclick", "this.select();");
                            eboxS.Attributes.Add("onchange", "validateHour(this);");
                            eboxS.Attributes.Add("onkeydown", "keyDown(this, event, 0, 23, 6)");
                            eboxS.Attributes.Add("autocomplete", "off");
                            MainContent.Controls.Add(eboxS);
                            ScheduleTopContent = new Literal();
                            ScheduleTopContent.Text = @"
                    </div>
                    <div class=""large-2 medium-2 small-2 columns columns-nopad text-center"">
                        <h6 class=""forinput"">:</h6>
                    </div>
                    <div class=""large-5 medium-5 small-5 columns columns-nopad"">
                        ";
                            MainContent.Controls.Add(ScheduleTopContent);
                            eboxS = new TextBox();
                            eboxS.AutoCompleteType = AutoCompleteType.None;
                            eboxS.Text = selectedSchedule.AllDays[iDay, 3].Minute.ToString();
                            eboxS.TextMode = TextBoxMode.SingleLine;
                            eboxS.CssClass = string.Format("text-center {0}", GetScheduleDayTextBoxStyle(iDay));
                            eboxS.ID = string.Format("Minute_{0}_{1}_3", selectedScheduleID, iDay);
                            eboxS.Attributes.Add("onclick", "this.select();");
                            eboxS.Attributes.Add("onchange", "validateMinute(this)");
                            eboxS.Attributes.Add("onkeydown", "keyDown(this, event, 0, 59, 15)");
                            eboxS.Attributes.Add("autocomplete", "off");
                            MainContent.Controls.Add(eboxS);
                            ScheduleTopContent = new Literal();
                            // Closes every div the day row opened, so the next iteration starts a
                            // new row.
                            ScheduleTopContent.Text = @"
                    </div>
                </div>
            </div>
</div>
";
                            MainContent.Controls.Add(ScheduleTopContent);
                        }

                        // Both status labels are rendered with the hide class; SaveButton_Click
                        // finds them by these IDs in the same post back and swaps the class to
                        // show one.
                        ScheduleTopContent = new Literal();
                        ScheduleTopContent.Text = @"
                <div class=""row"">
                        ";
                        MainContent.Controls.Add(ScheduleTopContent);
                        lblS = new MySmall();
                        lblS.Text = rsCannotSaveSchedule;
                        lblS.ID = "WarningLabel";
                        lblS.CssClass = "hide";
                        MainContent.Controls.Add(lblS);
                        lblS = new MySmall();
                        lblS.Text = rsScheduleSaved;
                        lblS.ID = "InfoLabel";
                        lblS.CssClass = "hide";
                        MainContent.Controls.Add(lblS);
                        ScheduleTopContent = new Literal();
                        ScheduleTopContent.Text = @"
                </div>
                <div class=""row"">
                    <ul class=""button-group radius round text-center"">
                        <li style=""padding-top:10px;"">
                        ";
                        MainContent.Controls.Add(ScheduleTopContent);
                        // The button is created in Page_Load with the same ID on every request
                        // where a schedule is selected, which ASP.NET needs to raise its Click
                        // event on post back; the handler runs after Page_Load has set
                        // selectedSchedule.
                        LinkButton btnS = new LinkButton();
                        btnS.ID = "SaveButton";
                        btnS.Click += new EventHandler(SaveButton_Click);
                        btnS.Text = rsSave;
                        btnS.CssClass = "button secondary alert success";
                        MainContent.Controls.Add(btnS);
                        ScheduleTopContent = new Literal();
                        ScheduleTopContent.Text = @"
                        </li>
                    </ul>
                </div>
        </div>
    </div>

                    ";
                        MainContent.Controls.Add(ScheduleTopContent);
                    }
                }
                else
                {
                    // The literal created for the selector header is reused here to show the "no
                    // schedules" heading.
                    ScheduleTopContent.Text = CommonResources.GetHeading(rsSchedulesNotAccessible, 6, false);
                    MainContent.Controls.Add(ScheduleTopContent);
                }
            }
            else
            {
                // A null user from GetLoggedInUserData is sent to the logout page.
                Response.Redirect("Logout.aspx");
            }
        }
        //Row background style according to weekday
        private string GetScheduleDayRowStyle(int i)
        {
            // Indices below 5 are workdays and 5 and 6 the weekend; 7 and anything above get the
            // holiday style, and negative values fall into the workday branch.
            if (i < 5) { return "row_schedule_workday"; }
            if (i < 7) { return "row_schedule_weekend"; }
            return "row_schedule_holiday";
        }
        //Background style for time setting textbox according to weekday
        private string GetScheduleDayTextBoxStyle(int i)
        {
            // Same split as the row style, applied to each text box: for example, 6 (Sunday) gives
            // the weekend class and 7 the holiday class.
            if (i < 5) { return "input_schedule_workday"; }
            if (i < 7) { return "input_schedule_weekend"; }
            return "input_schedule_holiday";
        }
        //Builds string according to weekday's number
        private string GetScheduleDayName(int i)
        {
            // Maps the day row index to its translated name; indices outside 0 to 7 give an empty
            // string.
            switch (i)
            {
                case 0: return rsMonday;
                case 1: return rsTuesday;
                case 2: return rsWednesday;
                case 3: return rsThursday;
                case 4: return rsFriday;
                case 5: return rsSaturday;
                case 6: return rsSunday;
                case 7: return rsHoliday;
                default: return string.Empty;
            }
        }
        //Save the schedule time data back to database
        private void SaveButton_Click(Object sender, EventArgs e)
        {
            bool isAPSServerOnline = false;

            // An exception while reading the server state redirects to Default.aspx before any
            // posted value is read.
            try
            {
                isAPSServerOnline = DatabaseCfg.APSServerOnline;
            }
            catch (Exception Ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", Ex.Message, Info.InfoTypes.Error);
                return;
            }
            if (selectedSchedule != null)
            {
                // The loops use the schedule array's own dimensions and build each name with
                // selectedSchedule.Id, which equals the ID used in Page_Load because the schedule
                // was matched on it. For example, day 2, column 3 of schedule 12 reads Hour_12_2_3
                // and Minute_12_2_3.
                byte b = 0;
                for (int i = 0; i < selectedSchedule.AllDays.GetLength(0); i++)
                {
                    for (int j = 0; j < selectedSchedule.AllDays.GetLength(1); j++)
                    {
                        string hourStr = string.Format("Hour_{2}_{0}_{1}", i.ToString(), j.ToString(), selectedSchedule.Id.ToString());
                        string minStr = string.Format("Minute_{2}_{0}_{1}", i.ToString(), j.ToString(), selectedSchedule.Id.ToString());
                        if (Request.Params[hourStr] != null)
                        {
                            // A field that is missing, or text that does not parse as a byte
                            // (empty, negative, over 255, letters), leaves the stored value
                            // unchanged. This loop does no range check, so a posted hour of 75 is
                            // kept, and the only check before saving is IsValid.
                            if (byte.TryParse(Request.Params[hourStr], out b))
                            {
                                selectedSchedule.AllDays[i, j].Hour = b;
                            }
                        }
                        if (Request.Params[minStr] != null)
                        {
                            if (byte.TryParse(Request.Params[minStr], out b))
                            {
                                selectedSchedule.AllDays[i, j].Minute = b;
                            }
                        }
                    }
                }
                try
                {
                    // A valid schedule is saved and the hidden InfoLabel is shown, while an
                    // invalid one is not saved and WarningLabel is shown instead; both labels
                    // exist only because Page_Load added them earlier in this request.
                    if (selectedSchedule.IsValid)
                    {
                        App.SaveSchedule(selectedSchedule, this);
                        ((MySmall)this.FindControl("InfoLabel")).CssClass = "confirmation";
                    }
                    else
                    {
                        ((MySmall)this.FindControl("WarningLabel")).CssClass = "error";
                    }
                }
                catch (System.Security.SecurityException)
                {
                    // A security exception from saving sends the user back to this page with the
                    // schedule's ID in the query string, so the same schedule opens again, with
                    // the translated message followed by the schedule's name in quotes.
                    Info.Redirect(Response, Cfg.DefaultErrorTimeout, string.Format("Schedules.aspx?ScheduleId={0}", selectedSchedule.Id), string.Format(rsInsufficientRightsForEditingSchedule + " \"{0}\".", selectedSchedule.Text), Info.InfoTypes.Error);
                }
                catch (Exception Ex)
                {
                    // Any other exception returns to the same schedule with the exception's own
                    // message.
                    Info.Redirect(Response, Cfg.DefaultErrorTimeout, string.Format("Schedules.aspx?ScheduleId={0}", selectedSchedule.Id), Ex.Message, Info.InfoTypes.Error);
                }
            }
        }
    }
}
