/*
 * Builds a page that shows one user's details and archived access events, with the user chosen by
 * the UserId request parameter. Page_Load first loads localized text into the rs* fields and
 * checks server and database status. It then resolves the logged-in person, checks that they may
 * view the requested user, and writes HTML as Literal controls into MainContent. Each event is
 * matched against the hardware area rules to find the area it points to. When the user is in an
 * area, two LinkButtons post back to button_RemoveFromArea, which deletes the presence flag and
 * reloads the page for the same user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace APSWeb
{
    /// <summary>
    /// Code-behind page. ASP.NET creates a new instance for each request, so every rs* field starts
    /// from its default and is overwritten again in Page_Load.
    /// </summary>
    public class EventsByUser : Page
    {
        /// <summary>
        /// The Literal fields are bound by ID to controls in the page markup. They receive
        /// ready-made HTML from Foundation.CommonResources, not encoded text.
        /// </summary>
        protected Literal HeadContent;
        protected Literal MobileNavbar;
        protected Literal TopNavBar;
        protected Literal SideNavBar;
        protected Literal MainHeading;
        /// <summary>
        /// Every dynamically built control is added here, and the order of the Add calls is the
        /// order of the output. The area row relies on this to wrap a LinkButton between two
        /// Literals.
        /// </summary>
        protected PlaceHolder MainContent;

        /// <summary>
        /// Holds the strings specific to this page. Nothing can be read from it until Load has run,
        /// which Page_Load does before any GetValue call.
        /// </summary>
        APS.Translation.Core.StringsContainer container =
                  new APS.Translation.Core.StringsContainer("APSWebPanel", "EventsByUser1", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);

        /// <summary>
        /// Holds strings shared across the panel: the offline and version messages, the sign-out
        /// label and the app title.
        /// </summary>
        APS.Translation.Core.StringsContainer generalContainer =
                  new APS.Translation.Core.StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);

        //These strings will be read via StringsContainer class
        string rsAPSServerIsOffline = "APS Server is offline.";
        /// <summary>
        /// The {0} placeholder is filled by string.Format when the database version check fails.
        /// </summary>
        string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";

        string rsSignOut = "sign out";
        string rsAppTitle = "APS Web Panel";
        /// <summary>
        /// The default writes the slash as an HTML character reference. The custom format therefore
        /// does not replace it with the culture's date separator, and the browser shows a plain
        /// slash. For the same reason the formatted date is inserted into the event rows without
        /// HtmlEncode. "hh" gives a 12-hour clock.
        /// </summary>
        string rsDateTimeFormat = "yyyy&#47;MM&#47;dd hh:mm:ss";

        string rsEventsByUser = "Events of selected user";
        string rsNoEvents = "No events found for selected user.";
        string rsUser = "User";
        string rsFolder = "Folder";
        string rsArea = "Area";
        string rsRemove = "remove";
        /// <summary>
        /// Shown as the area value when the viewed user has no current area.
        /// </summary>
        string rsUserInNoArea = "-";
        string rsRemoveUserFromAreaHelpText = "Remove user from area";
        string rsDisplayFolder = "Display users in the folder";
        string rsDisplayArea = "Display users in the area";

        string rsListDateTime = "Date and time";
        string rsListSystem = "System";
        string rsListModule = "Module";
        string rsListEvent = "Event";
        string rsListArea = "Area";

        string rsInsufficientRights = "You do not have permission to view selected user&#39;s data.";

        /// <summary>
        /// Runs on every request, postbacks included, because there is no IsPostBack check. That
        /// rebuild is needed: ASP.NET raises the LinkButton Click event after Load, and it can only
        /// do so if the buttons are recreated in the same positions as on the first render.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            #region Check if database and APS Server are OK
            bool isAPSServerOnline = false;
            bool dbVersionSufficient = false;
            bool apsServerVersionSufficient = false;
            try
            {
                // Both containers must be loaded before GetValue is called. Any exception from
                // loading or from a lookup is caught below, which ends the page with an error
                // redirect to Default.aspx.
                container.Load();
                generalContainer.Load();
                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsMinAPSServerVersionFailed = generalContainer.GetValue("MinAPSServerVersionFailed");
                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");

                rsDateTimeFormat = container.GetValue("DateTimeFormat");

                rsEventsByUser = container.GetValue("EventsByUser");
                rsNoEvents = container.GetValue("NoEvents");
                rsUser = container.GetValue("User");
                rsFolder = container.GetValue("Folder");
                rsArea = container.GetValue("Area");
                rsRemove = container.GetValue("Remove");
                rsUserInNoArea = container.GetValue("UserInNoArea");
                rsRemoveUserFromAreaHelpText = container.GetValue("RemoveUserFromAreaHelpText");
                rsDisplayFolder = container.GetValue("DisplayFolder");
                rsDisplayArea = container.GetValue("DisplayArea");
                rsListDateTime = container.GetValue("ListDateTime");
                rsListSystem = container.GetValue("ListSystem");
                rsListModule = container.GetValue("ListModule");
                rsListEvent = container.GetValue("ListEvent");
                rsListArea = container.GetValue("ListArea");

                rsInsufficientRights = container.GetValue("InsufficientRights");
            }
            catch (Exception ex)
            {
                // The return stops Page_Load, so no content is built from partly loaded strings.
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }
            try
            {
                // GetLltResult is called once for each flag. The two version results and the
                // online state are read before any redirect is decided.
                isAPSServerOnline = Foundation.DatabaseCfg.APSServerOnline;
                dbVersionSufficient = DatabaseCfg.GetLltResult().DBVersionSufficient;
                apsServerVersionSufficient = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }
            //Database version is not sufficient
            if (!dbVersionSufficient)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx",
                string.Format(rsMinDatabaseVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }

            if (!apsServerVersionSufficient)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx",
                string.Format(rsMinAPSServerVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }

            //APS Server is offline
            if (!isAPSServerOnline)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", rsAPSServerIsOffline, Info.InfoTypes.Warning);
            }
            #endregion

            #region Page content

            // A single database handle serves the whole page load: the logged-in user, presence,
            // areas, folders and events are all read through it.
            APS400nAdministrator.Database.IDDatabase iDDatabase =
                            new APS400nAdministrator.Database.IDDatabase(Foundation.Cfg.APSConnectionString, true);
            iDDatabase.Open();

            //Url parameter
            int userId = -1;
            if (Request.Params["UserId"] != null)
            {
                // On a parse failure, TryParse sets userId to 0. For example, "abc" gives 0 and
                // "12" gives 12, so the check below catches both a missing and a malformed id.
                int.TryParse(Request.Params["UserId"], out userId);
            }
            if (userId <= 0)
            {
                // Response.Redirect(string) ends the response in ASP.NET, so the code after this
                // point only runs with a positive userId.
                Response.Redirect("Default.aspx");
            }

            //Logged in user
            APS400nAdministrator.Core.IDPerson loggedInPerson;
            try
            {
                // If the lookup throws, the page redirects with the exception message and returns.
                // That is why loggedInPerson is definitely assigned after the try block.
                loggedInPerson = Foundation.App.GetLoggedInUserData(this, iDDatabase);
                iDDatabase.LoadIDPerson(loggedInPerson);
            }
            catch (Exception ex)
            {
                Info.Redirect(Response,
                   Foundation.Cfg.DefaultErrorTimeout,
                   "Default.aspx",
                   ex.Message,
                   Info.InfoTypes.Error);
                return;
            }

            // The logged-in person is attached to the handle before the presence and event queries
            // that receive it.
            iDDatabase.LoggedInUser = loggedInPerson;

            // A null logged-in person sends the browser to Logout.aspx instead of building any
            // content.
            if (loggedInPerson != null)
            {
                TopNavBar.Text = Foundation.CommonResources.GetTopNavBar(loggedInPerson.ToString(),
                                                                        rsSignOut,
                                                                        CommonResources.ApplicationDisplayName());
                HeadContent.Text = Foundation.CommonResources.GetHeadContent(rsAppTitle);

                List<Foundation.MenuItem> menuItems = CommonResources.GetMenuItems();
                MobileNavbar.Text = Foundation.CommonResources.GetMobileNavBar(menuItems,
                                                                        Foundation.CommonResources.OptionsString(CommonResources.WebTranslationAppName(),
                                                                                                                  CommonResources.WebTranslationOptionsFrmName()));
                SideNavBar.Text = Foundation.CommonResources.GetSideNavBar(menuItems);

                MainHeading.Text = Foundation.CommonResources.GetHeading(rsEventsByUser, 4, false);

                // When this check fails, only the insufficient-rights heading is added under the
                // navigation. No user data is loaded.
                if (App.IsAuthorizedToViewUser(userId, this))
                {
                    PresentPerson presence = App.GetPresentPerson(userId, this, iDDatabase);
                    // Areas and folders are loaded once as lists. The folder name and each event's
                    // area name are looked up in them by Id with Find.
                    List<APS400nAdministrator.Core.IDArea> areas = iDDatabase.LoadIDAreaCollection().Cast<APS400nAdministrator.Core.IDArea>().ToList();
                    List<APS400nAdministrator.Core.IDFolder> folders = iDDatabase.LoadIDStromCollection().Cast<APS400nAdministrator.Core.IDFolder>().ToList();

                    Literal literal1 = new Literal();
                    // First row: the "User" label, then the viewed person's name. The name is
                    // HtmlEncoded because it comes from data, while the localized label is
                    // inserted as it stands.
                    literal1.Text = string.Format(
                            @"
                                <div class=""row"">
                                    <div class=""large-2 medium-3 small-12 columns "">
                                        <h5 class=""left"">
                                            {0}
                                        </h5>
                                    </div>
                                    <div class=""large-10 medium-9 small-12 columns"">
                                        <h5 class=""left"">
                                            {1}
                                        </h5>
                                    </div>
                                </div>
                                    ", rsUser, Server.HtmlEncode(presence.Person.ToString()));
                    MainContent.Controls.Add(literal1);

                    literal1 = new Literal();
                    // The folder link appears twice, with the same target
                    // PresenceByFolder.aspx?FolderId. The show-for-touch copy has no tooltip; the
                    // hide-for-touch copy is wrapped in a tooltip span. If no folder matches
                    // IdFolder, the null-conditional passes null as the name.
                    literal1.Text = string.Format(
                            @"
                                <div class=""row"">
                                    <div class=""large-2 medium-3 small-12 columns "">
                                        <h5 class=""left"">
                                            {0}
                                        </h5>
                                    </div>
                                    <div class=""large-10 medium-9 small-12 columns"">
                                        <h5 class=""left"">
                                            <a class=""LinkInH5 show-for-touch"" href=""PresenceByFolder.aspx?FolderId={2}"">{1}</a>
                                            <span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{3}""><a class=""LinkInH5 hide-for-touch"" href=""PresenceByFolder.aspx?FolderId={2}"">{1}</a></span>
                                        </h5>
                                    </div>
                                </div>
                                    ", rsFolder, Server.HtmlEncode(folders.Find(x => x.Id == presence.Person.IdFolder)?.Name), presence.Person.IdFolder, rsDisplayFolder);
                    MainContent.Controls.Add(literal1);

                    // With a current area, the area row is rendered twice for touch and non-touch
                    // layouts, and each copy carries its own remove LinkButton. Without an area, a
                    // single row shows rsUserInNoArea.
                    if (presence.Area != null)
                    {
                        literal1 = new Literal();
                        // This fragment deliberately leaves its markup open: the tooltip span and
                        // the parenthesis are closed by the Literal added after the LinkButton.
                        // The three controls have to stay in this order.
                        literal1.Text = string.Format(
                            @"
                                <div class=""row hide-for-touch"">
                                    <div class=""large-2 medium-3 small-12 columns "">
                                        <h5 class=""left"">
                                            {0}
                                        </h5>
                                    </div>
                                    <div class=""large-10 medium-9 small-12 columns"">
                                        <h5 class=""left"">
                                            <span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{3}""><a class=""LinkInH5"" href=""PresenceByArea.aspx?AreaId={2}"">{1}</a></span>
                                    (<span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{4}"">", rsArea, Server.HtmlEncode(presence.Area.Name), presence.Area.Id, rsDisplayArea, rsRemoveUserFromAreaHelpText);
                        MainContent.Controls.Add(literal1);

                        // The button is created with no explicit ID, so ASP.NET matches it on
                        // postback by its generated position. Adding or removing controls before
                        // it on postbacks would stop the Click from reaching
                        // button_RemoveFromArea.
                        LinkButton linkButton = new LinkButton();
                        linkButton.Click += new System.EventHandler(button_RemoveFromArea);
                        linkButton.Text = rsRemove;
                        linkButton.CssClass = "LinkInH5";
                        MainContent.Controls.Add(linkButton);

                        literal1 = new Literal();
                        // Closes the span, parenthesis, heading and row opened by the non-touch
                        // area fragment above.
                        literal1.Text = @"</span>)
                                        </h5>
                                    </div>
                                </div>
                                    ";
                        MainContent.Controls.Add(literal1);

                        literal1 = new Literal();
                        // Touch variant of the area row. It has no tooltips, so the help-text
                        // arguments passed to Format go unused in this template.
                        literal1.Text = string.Format(
                            @"
                                <div class=""row show-for-touch"">
                                    <div class=""large-2 medium-3 small-12 columns "">
                                        <h5 class=""left"">
                                            {0}
                                        </h5>
                                    </div>
                                    <div class=""large-10 medium-9 small-12 columns"">
                                        <h5 class=""left"">
                                            <a class=""LinkInH5"" href=""PresenceByArea.aspx?AreaId={2}"">{1}</a>
                                    (", rsArea, Server.HtmlEncode(presence.Area.Name), presence.Area.Id, rsDisplayArea, rsRemoveUserFromAreaHelpText);
                        MainContent.Controls.Add(literal1);

                        // A second button with the same handler, for the touch layout. Only one of
                        // the two rows is visible at a time, but both exist in the control tree.
                        linkButton = new LinkButton();
                        linkButton.Click += new System.EventHandler(button_RemoveFromArea);
                        linkButton.Text = rsRemove;
                        linkButton.CssClass = "LinkInH5";
                        MainContent.Controls.Add(linkButton);

                        literal1 = new Literal();
                        literal1.Text = @")
                                        </h5>
                                    </div>
                                </div>
                                    ";
                        MainContent.Controls.Add(literal1);
                    }
                    else
                    {
                        literal1 = new Literal();
                        literal1.Text = string.Format(
                            @"
                                <div class=""row"">
                                    <div class=""large-2 medium-3 small-12 columns "">
                                        <h5 class=""left"">
                                            {0}
                                        </h5>
                                    </div>
                                    <div class=""large-10 medium-10 small-12 columns"">
                                        <h5 class=""left"">
                                            {1}
                                        </h5>
                                    </div>
                                </div>
                                    ", rsArea, rsUserInNoArea);
                        MainContent.Controls.Add(literal1);
                    }

                    // literal1 becomes either the column header row or the no-events heading,
                    // depending on the event count. Each event row below gets a new Literal.
                    literal1 = new Literal();
                    List<APS400nAdministrator.Core.IDAreaHWRule> areaRules = App.GetAreaHWRules();
                    List<APS400nAdministrator.Core.ArchiveEvent> events = App.GetPersonEvents(userId, this, iDDatabase);

                    if (events.Count > 0)
                    {
                        literal1.Text = string.Format(
                            @"
                                <div class=""row show-for-large-up"">
                                    <div class=""large-3 columns"">
                                        <h5>{0}</h5>
                                    </div>
                                    <div class=""large-2 columns"">
                                        <h5>{1}</h5>
                                    </div>
                                    <div class=""large-3 columns"">
                                        <h5>{2}</h5>
                                    </div>
                                    <div class=""large-2 columns"">
                                        <h5>{3}</h5>
                                    </div>
                                    <div class=""large-2 columns"">
                                        <h5>{4}</h5>
                                    </div>
                                </div>
                                    ", rsListDateTime, rsListSystem, rsListModule, rsListEvent, rsListArea);
                        MainContent.Controls.Add(literal1);

                        // odd starts as true and is flipped before each row. The first event
                        // therefore gets "row_odd", the second "row_even", and so on in turn.
                        bool odd = true;
                        foreach (APS400nAdministrator.Core.ArchiveEvent eventData in events)
                        {
                            odd = !odd;
                            APS400nAdministrator.Core.IDAreaHWRule entryRule = null;
                            APS400nAdministrator.Core.IDAreaHWRule exitRule = null;

                            string areaString = string.Empty;
                            int areaId = -1;

                            // Only rules whose controller and reader match the event are
                            // considered. For an Entry rule, an exact KeyCode match always becomes
                            // entryRule. A KeyCode -1 rule is taken only while no entry rule has
                            // been chosen yet, so an exact match wins whatever the rule order. For
                            // example, with the event on controller 3, reader 1, key 5 and the
                            // rules (3,1,Entry,-1,area 7) then (3,1,Entry,5,area 9), entryRule
                            // ends as area 9.
                            foreach (APS400nAdministrator.Core.IDAreaHWRule rule in areaRules)
                            {
                                if (rule.HWController == eventData.ControllerAddress && rule.HWReader == eventData.ModuleAddress)
                                {
                                    if (rule.Direction == APS400nAdministrator.Core.IDAreaHWRule.Directions.Entry)
                                    {
                                        if (rule.KeyCode == eventData.KeyCode)
                                        {
                                            entryRule = rule;
                                        }
                                        else
                                        {
                                            if (rule.KeyCode == -1 && entryRule == null)
                                            {
                                                entryRule = rule;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (rule.KeyCode == eventData.KeyCode)
                                        {
                                            exitRule = rule;
                                        }
                                        else
                                        {
                                            // As written, an exit rule with KeyCode -1 is chosen
                                            // only while entryRule is still null. An exact exit
                                            // match always sets exitRule.
                                            if (rule.KeyCode == -1 && entryRule == null)
                                            {
                                                exitRule = rule;
                                            }
                                        }
                                    }
                                }
                            }

                            // Entry takes priority over exit. An entry rule with IdArea above 0
                            // gives that area's name and id, while IdArea 0 or below shows "-". An
                            // exit-only match gives "-" with id -1. With no matching rule, the
                            // area column stays empty and its link carries AreaId=-1.
                            if (entryRule != null)
                            {
                                areaString = entryRule.IdArea > 0 ? areas.Find(x => x.Id == entryRule.IdArea).Name : "-";
                                areaId = entryRule.IdArea;
                            }
                            else if (exitRule != null)
                            {
                                areaString = "-";
                                areaId = -1;
                            }

                            literal1 = new Literal();
                            // Each event produces two layouts. The show-for-large-up row has five
                            // columns, with the area link in both tooltip and touch forms. The
                            // hide-for-large-up rows show label/value pairs for smaller screens.
                            // {10} carries the alternating row class to every row of this event.
                            // All data fields except the date are HtmlEncoded.
                            literal1.Text = string.Format(
                                @"
                                <div class=""row show-for-large-up {10}"">
                                    <div class=""large-3 columns"">
                                        <h6>{0}</h6>
                                    </div>
                                    <div class=""large-2 columns"">
                                        <h6>{1}</h6>
                                    </div>
                                    <div class=""large-3 columns"">
                                        <h6>{2}</h6>
                                    </div>
                                    <div class=""large-2 columns"">
                                        <h6>{3}</h6>
                                    </div>
                                    <div class=""large-2 hide-for-touch columns"">
                                        <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{12}""><a class=""LinkInH5"" href=""PresenceByArea.aspx?AreaId={11}"">{4}</a></span></h6>
                                    </div>
                                    <div class=""large-2 show-for-touch columns"">
                                        <h6><a class=""LinkInH5"" href=""PresenceByArea.aspx?AreaId={11}"">{4}</a></h6>
                                    </div>
                                </div>
                                <div class=""row hide-for-large-up {10}"">
                                    <div class=""medium-6 small-12 columns"">
                                        <h5>{5}</h5>
                                    </div>
                                    <div class=""medium-6 small-12 columns"">
                                        <h6>{0}</h6>
                                    </div>
                                </div>
                                <div class=""row hide-for-large-up {10}"">
                                    <div class=""medium-6 small-12 columns"">
                                        <h5>{6}</h5>
                                    </div>
                                    <div class=""medium-6 small-12 columns"">
                                        <h6>{1}</h6>
                                    </div>
                                </div>
                                <div class=""row hide-for-large-up {10}"">
                                    <div class=""medium-6 small-12 columns"">
                                        <h5>{7}</h5>
                                    </div>
                                    <div class=""medium-6 small-12 columns"">
                                        <h6>{2}</h6>
                                    </div>
                                </div>
                                <div class=""row hide-for-large-up {10}"">
                                    <div class=""medium-6 small-12 columns"">
                                        <h5>{8}</h5>
                                    </div>
                                    <div class=""medium-6 small-12 columns"">
                                        <h6>{3}</h6>
                                    </div>
                                </div>
                                <div class=""row hide-for-large-up {10}"">
                                    <div class=""medium-6 small-12 columns"">
                                        <h5>{9}</h5>
                                    </div>
                                    <div class=""medium-6 small-12 hide-for-touch columns"">
                                        <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{12}""><a class=""LinkInH5"" href=""PresenceByArea.aspx?AreaId={11}"">{4}</a></span></h6>
                                    </div>
                                    <div class=""medium-6 small-12 show-for-touch columns"">
                                        <h6><a class=""LinkInH5"" href=""PresenceByArea.aspx?AreaId={11}"">{4}</a></h6>
                                    </div>
                                </div>
                                        ", eventData.EventDateTime.ToString(rsDateTimeFormat), Server.HtmlEncode(eventData.ControllerName), Server.HtmlEncode(eventData.ModuleText),
                                Server.HtmlEncode(eventData.EventText), Server.HtmlEncode(areaString), rsListDateTime, rsListSystem, rsListModule, rsListEvent, rsListArea, odd ? "row_even" : "row_odd", areaId, rsDisplayArea);
                            MainContent.Controls.Add(literal1);
                        }
                    }
                    else
                    {
                        // With no events, only this heading is added and the column header row is
                        // skipped.
                        literal1.Text = Foundation.CommonResources.GetHeading(rsNoEvents, 6, false);
                        MainContent.Controls.Add(literal1);
                    }
                }
                else
                {
                    Literal text = new Literal();
                    // Shown instead of the user's details when App.IsAuthorizedToViewUser refuses
                    // access.
                    text.Text = Foundation.CommonResources.GetHeading(rsInsufficientRights, 6, false);
                    MainContent.Controls.Add(text);
                }
            }
            else
            {
                Response.Redirect("Logout.aspx");
            }
            #endregion
        }

        /// <summary>
        /// Click handler shared by both remove LinkButtons. ASP.NET runs it after Page_Load has
        /// rebuilt the page, so that rendering still reflects the state before removal. The
        /// redirect at the end makes Page_Load run again and read presence afresh.
        /// </summary>
        private void button_RemoveFromArea(object sender, EventArgs e)
        {
            int userId = -1;
            // The id is read again from Request.Params, because the postback goes to the same URL,
            // query string included. The same TryParse rule applies: a missing or non-numeric
            // value gives 0 or less and ends in a redirect to Default.aspx.
            if (Request.Params["UserId"] != null)
            {
                int.TryParse(Request.Params["UserId"], out userId);
            }
            if (userId <= 0)
            {
                Response.Redirect("Default.aspx");
            }

            // A new database handle is opened, because the one built in Page_Load is a local
            // variable there.
            APS400nAdministrator.Database.IDDatabase iDDatabase =
                new APS400nAdministrator.Database.IDDatabase(Foundation.Cfg.APSConnectionString, true);
            iDDatabase.Open();

            // The short record is loaded first and then filled in by LoadIDPerson before it is
            // passed to DeletePresenceFlag.
            APS400nAdministrator.Core.IDPerson person = iDDatabase.LoadIDPersonShort(userId);
            iDDatabase.LoadIDPerson(person);

            iDDatabase.DeletePresenceFlag(person);
            // Redirecting to the same page with the same UserId swaps the postback for a fresh
            // GET. The area row is then rebuilt from current data, and a browser refresh does not
            // repeat the removal.
            Response.Redirect(string.Format("EventsByUser.aspx?UserId={0}", userId));
        }
    }
}
