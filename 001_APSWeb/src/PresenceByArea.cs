/*
 * Renders the presence-by-area page. It first loads translated texts and checks the database
 * version, the server version and the server connection. It then opens the database, resolves the
 * logged-in user and builds the page body from literal HTML fragments and dynamic controls added
 * to MainContent in display order. An area drop-down with auto post-back drives the selection: the
 * first request takes the area from the AreaId query value, later post-backs take it from the
 * posted drop-down value, and every pass rebuilds all controls. For a known area it lists the
 * people present, each linking to their events and their folder, and a print button opens
 * PresenceByAreaPrint.aspx for the same area in a new window.
 */
using APS;
using APS.Translation.Core;
using Foundation;
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using APSWeb;
using APS400nAdministrator.Database;
using System.Collections.Generic;
using APS400nAdministrator.Core;

namespace APSWeb
{
    public partial class PresenceByArea : System.Web.UI.Page
    {
        /// <summary>
        /// ASP.NET fills these fields from the page's controls with the same IDs. Each Literal then
        /// receives a ready-made HTML string from CommonResources in Page_Load.
        /// </summary>
        protected System.Web.UI.WebControls.Literal HeadContent;
        protected System.Web.UI.WebControls.Literal MobileNavbar;

        //Literals
        protected System.Web.UI.WebControls.Literal TopNavBar;
        protected System.Web.UI.WebControls.Literal SideNavBar;
        protected System.Web.UI.WebControls.Literal MainHeading;

        //PlaceHolder
        protected System.Web.UI.WebControls.PlaceHolder MainContent;

        //Load translation strings
        StringsContainer container = new StringsContainer("APSWebPanel", "PresenceByArea1", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);
        /// <summary>
        /// Two translation sets are used: this page's own strings and the general ones. The field
        /// initializers only construct them; both are loaded at the start of Page_Load.
        /// </summary>
        StringsContainer generalContainer = new StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);

        /// <summary>
        /// English defaults, replaced one by one with translated values in Page_Load. If loading
        /// throws, the page redirects before any of them is shown.
        /// </summary>
        string rsAPSServerIsOffline = "APS Server is offline.";
        string rsMinDatabaseVersionFailed = @"Current database vesrion is less than required ({0}). Contact your system administrator please.";
        string rsMinAPSServerVersionFailed = @"Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";
        string rsSignOut = "sign out";
        string rsAppTitle = "APS Web Panel";
        /// <summary>
        /// In a DateTime format string these entity characters are copied literally, so formatted
        /// times carry the HTML entity that the browser shows as a slash. A plain / would instead
        /// insert the culture's date separator.
        /// </summary>
        string rsDateTimeFormat = "yyyy&#47;MM&#47;dd hh:mm:ss";
        string rsPresenceByArea = "Presence by area";
        string rsNoAreasDefined = "No areas are defined.";
        string rsAreaTooltip = "Select area to display present users";
        string rsArea = "Area";
        string rsNoUsersInArea = "There are no users present in selected area.";
        string rsDisplayUserEvents = "Display events of the user";
        string rsDisplayFolder = "Display users in the folder";
        string rsListUser = "User";
        string rsListPersonalNumber = "Pers. numb.";
        string rsListFrom = "From";
        string rsListFolder = "Folder";
        /// <summary>
        /// {0} receives the number of listed people and {1} the area's present-person count.
        /// </summary>
        string rsDisplayedUsers = "Displaying {0} of {1} present users.";
        string rsPrint = "Print";

        /// <summary>
        /// Runs on every request, post-backs included, and rebuilds the whole body each time. The
        /// print button's Click handler is raised after this method because the button is recreated
        /// here on each post-back.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            bool APSServerOnline = false;
            bool dbVersionSufficient = false;
            bool serverVersionSufficient = false;

            //Load translation
            try
            {
                // Both containers must load before any GetValue call. Translating before the
                // checks below means their error messages are already translated.
                container.Load();
                generalContainer.Load();
                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsMinAPSServerVersionFailed = generalContainer.GetValue("MinAPSServerVersionFailed");
                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");
                rsDateTimeFormat = container.GetValue("DateTimeFormat");
                rsPresenceByArea = container.GetValue("PresenceByArea");
                rsNoAreasDefined = container.GetValue("NoAreasDefined");
                rsAreaTooltip = container.GetValue("AreaTooltip");
                rsArea = container.GetValue("Area");
                rsNoUsersInArea = container.GetValue("NoUsersInArea");
                rsDisplayUserEvents = container.GetValue("DisplayUserEvents");
                rsDisplayFolder = container.GetValue("DisplayFolder");
                rsListUser = container.GetValue("ListUser");
                rsListPersonalNumber = container.GetValue("ListPersonalNumber");
                rsListFrom = container.GetValue("ListFrom");
                rsListFolder = container.GetValue("ListFolder");
                rsDisplayedUsers = container.GetValue("DisplayedUsers");
                rsPrint = container.GetValue("Print");
            }
            catch (Exception ex)
            {
                // The exception text is passed to Info.Redirect for Default.aspx, and the return
                // stops building the page.
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            //check conditions
            try
            {
                // The online flag and both version flags come from DatabaseCfg. Any exception
                // while reading them redirects to Default.aspx with its message.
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
                // Each failed check calls Info.Redirect with its own message and info type. Both
                // version messages get the fixed value 84 for their {0} placeholder, and both use
                // InfoTypes.LowDBVersion.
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
            // This one open IDDatabase is shared by the user lookup, the area and folder loads,
            // and App.GetUsersPresentInArea below.
            idd.Open();

            // -1 means no area is selected; it matches the value of the "---" entry in the
            // drop-down. If parsing fails, TryParse sets this to 0, which matches no area below.
            int selectedAreaId = -1;
            string selectedAreaName = string.Empty;

            // On a post-back the area comes from the posted value of the drop-down with ID
            // AreasDropDownList. The AreaId query value is read only on the first request, so a
            // link with AreaId=5 preselects area 5 once, after which the drop-down decides.
            if (IsPostBack)
            {
                if (Request.Params["AreasDropDownList"] != null)
                {
                    int.TryParse(Request.Params["AreasDropDownList"], out selectedAreaId);
                }
            }
            else
            {
                if (Request.Params["AreaId"] != null)
                {
                    int.TryParse(Request.Params["AreaId"], out selectedAreaId);
                }
            }

            //get user
            IDPerson user = null;
            // GetLoggedInUserData receives the page and the open database. A null result sends the
            // request to Logout.aspx at the end of the method.
            try { user = Foundation.App.GetLoggedInUserData(this, idd); }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            // Response.Redirect(string) ends the response, so nothing after this runs when the
            // presence overview is disabled in configuration.
            if (!Cfg.EnablePresenceOverview)
            {
                Response.Redirect("Default.aspx");
            }

            if (user != null)
            {
                // Navigation and head markup are set only for a known user.
                TopNavBar.Text = Foundation.CommonResources.GetTopNavBar(user.ToString(), rsSignOut, CommonResources.ApplicationDisplayName());

                HeadContent.Text = Foundation.CommonResources.GetHeadContent(rsAppTitle);

                // The same menu item list feeds both the mobile and the side navigation bar.
                List<Foundation.MenuItem> menuItems = CommonResources.GetMenuItems();
                MobileNavbar.Text = Foundation.CommonResources.GetMobileNavBar(menuItems, Foundation.CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
                SideNavBar.Text = Foundation.CommonResources.GetSideNavBar(menuItems);

                MainHeading.Text = Foundation.CommonResources.GetHeading(rsPresenceByArea, 4, false);

                // The body is a sequence of Literal fragments and real controls added to
                // MainContent in order. Tags opened in one literal are closed by a later one, so
                // reordering or skipping an Add breaks the markup.
                Literal l = new Literal();

                // Folders are used only to look up each listed person's folder name.
                var areas = idd.LoadIDAreaCollection().Cast<IDArea>().ToList();
                var folders = idd.LoadIDStromCollection().Cast<IDFolder>().ToList();

                //Sort by name
                areas = areas.OrderBy(x => x.Name).ToList();

                // With no areas the page shows just a message. Neither the drop-down nor the print
                // button exists then, so no area post-back or print click can arrive.
                if (areas.Count > 0)
                {
                    // {0} is the tooltip shown on larger screens and {1} the label. The markup
                    // opens rows and columns that the drop-down goes into and the next literal
                    // closes.
                    l.Text = string.Format(@"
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
                                    <div class=""large-6 medium-6 small-12 columns"">
                                        <div class=""row"">
                                    ", rsAreaTooltip, rsArea);
                    MainContent.Controls.Add(l);

                    // The fixed ID keeps the posted value under the name read at the top of
                    // Page_Load. AutoPostBack submits the form as soon as the user picks an area.
                    DropDownList dl = new DropDownList();
                    dl.ID = "AreasDropDownList";
                    dl.AutoPostBack = true;

                    // The placeholder entry carries -1, the same value Page_Load uses for no
                    // selection.
                    ListItem newListItem = new ListItem();
                    newListItem.Text = "---";
                    newListItem.Value = "-1";
                    dl.Items.Add(newListItem);
                    //Populate dropdown list
                    foreach (var item in areas)
                    {
                        // Only areas with a positive Id are offered in the list.
                        if (item.Id > 0)
                        {
                            newListItem = new ListItem();
                            newListItem.Value = item.Id.ToString();
                            newListItem.Text = item.Name;
                            dl.Items.Add(newListItem);

                            // The list is rebuilt on every request, so the selection is restored
                            // here by position. Example: areas B (Id 7) and A (Id 3) sort to A, B;
                            // with area 7 selected the items are ---, A, B and SelectedIndex
                            // becomes 2.
                            if (selectedAreaId == item.Id)
                            {
                                dl.SelectedIndex = dl.Items.Count - 1;
                                selectedAreaName = item.Name;
                            }
                        }
                    }

                    MainContent.Controls.Add(dl);

                    // Closes the drop-down's columns and opens the button group that holds the
                    // print button.
                    l = new Literal();
                    l.Text = @"
                                        </div>
                                    </div>
                                    <div class=""large-4 medium-3 small-12 columns"">
                                        <ul class=""button-group radius round text-center"" >
                                            <li>
                                    ";
                    MainContent.Controls.Add(l);

                    l = new Literal();
                    // The LinkButton has no ID but is added at the same place on every request.
                    // That lets its post-back be matched to this control, so printButton_Click
                    // runs.
                    LinkButton printButton = new LinkButton();
                    printButton.Click += new EventHandler(printButton_Click);
                    printButton.Text = rsPrint;
                    printButton.CssClass = @"button secondary tiny";
                    // The button is added before l; l is filled and added only afterwards, to
                    // close the group markup.
                    MainContent.Controls.Add(printButton);

                    l.Text = @"
                                            </li>
                                        </ul>        
                                    </div>
                                </div>
                                    ";
                    MainContent.Controls.Add(l);

                    //Display all users present in area
                    // An id that matches no area counts as no selection.
                    if (selectedAreaId > -1 && areas.Exists(a => a.Id == selectedAreaId))
                    {
                        // Find cannot return null here because Exists has just matched the same
                        // id. PresentPersonsCount and the list from App.GetUsersPresentInArea are
                        // separate sources, so the heading can read "Displaying 3 of 5 present
                        // users." when 3 of 5 are listed.
                        int countInArea = areas.Find(a => a.Id == selectedAreaId).PresentPersonsCount;
                        List<PresentPerson> presence = App.GetUsersPresentInArea(selectedAreaId, this, idd);

                        // The count heading appears only when the area record reports anyone
                        // present.
                        if (countInArea > 0)
                        {
                            l = new Literal();
                            l.Text = Foundation.CommonResources.GetHeading(string.Format(rsDisplayedUsers, presence.Count, countInArea), 6, false);
                            MainContent.Controls.Add(l);
                        }

                        l = new Literal();

                        // There are three outcomes. With people in the list, they are rendered.
                        // With a count of zero, the no-users message is shown. With an empty list
                        // but a positive count, only the count heading is shown and this literal
                        // stays unused.
                        if (presence.Count > 0)
                        {
                            //desktop
                            l.Text = string.Format(@"
                                <div class=""row show-for-large-up"">
                                    <div class=""large-4 columns"">
                                        <h5>{0}</h5>
                                    </div>
                                    <div class=""large-2 columns"">
                                        <h5>{1}</h5>
                                    </div>
                                    <div class=""large-3 columns"">
                                        <h5>{2}</h5>
                                    </div>
                                    <div class=""large-3 columns"">
                                        <h5>{3}</h5>
                                    </div>
                                </div>
                                    ", rsListUser, rsListPersonalNumber, rsListFrom, rsListFolder);
                            MainContent.Controls.Add(l);

                            // isZebra starts true and flips before each row, so the first row gets
                            // row_odd, the second row_even, and so on.
                            bool isZebra = true;
                            //get records
                            foreach (PresentPerson item in presence)
                            {
                                isZebra = !isZebra;
                                l = new Literal();

                                // Each person is written twice: once as a four-column row for
                                // large screens and once as four stacked label/value rows for
                                // smaller ones. hide-for-touch and show-for-touch choose between
                                // tooltip-wrapped and plain links. {0} name, {1} personal number,
                                // {2} event time, {3} folder name, {4}-{7} labels, {8} zebra
                                // class, {9} person Id, {10} and {12} tooltips, {11} folder Id.
                                // With no matching folder, ?. yields null and the folder cell is
                                // empty.
                                l.Text = string.Format(@"

                                <div class=""row show-for-large-up {8}"">

                                    <div class=""large-4 columns"">
                                        <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""EventsByUser.aspx?UserId={9}"">{0}</a></span></h6>
                                    </div>
                                    <div class=""large-2 columns"">
                                        <h6>{1}</h6>
                                    </div>
                                    <div class=""large-3 columns"">
                                        <h6>{2}</h6>
                                    </div>
                                    <div class=""large-3 hide-for-touch columns"">
                                        <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{12}""><a class=""LinkInH5"" href=""PresenceByFolder.aspx?FolderId={11}"">{3}</a></span></h6>
                                    </div>
                                    <div class=""large-3 show-for-touch columns"">
                                        <h6><a class=""LinkInH5"" href=""PresenceByFolder.aspx?FolderId={11}"">{3}</a></h6>
                                    </div>

                                </div>

                                <div class=""row hide-for-large-up {8}"">
                                    <div class=""medium-6 small-12 columns"">
                                        <h5>{4}</h5>
                                    </div>
                                    <div class=""medium-6 small-12 hide-for-touch columns"">
                                        <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""EventsByUser.aspx?UserId={9}"">{0}</a></span></h6>
                                    </div>
                                    <div class=""medium-6 small-12 show-for-touch columns"">
                                        <h6><a class=""LinkInH5"" href=""EventsByUser.aspx?UserId={9}"">{0}</a></h6>
                                    </div>
                                </div>
                                <div class=""row hide-for-large-up {8}"">
                                    <div class=""medium-6 small-12 columns"">
                                        <h5>{5}</h5>
                                    </div>
                                    <div class=""medium-6 small-12 columns"">
                                        <h6>{1}</h6>
                                    </div>
                                </div>
                                <div class=""row hide-for-large-up {8}"">
                                    <div class=""medium-6 small-12 columns"">
                                        <h5>{6}</h5>
                                    </div>
                                    <div class=""medium-6 small-12 columns"">
                                        <h6>{2}</h6>
                                    </div>
                                </div>
                                <div class=""row hide-for-large-up {8}"">
                                    <div class=""medium-6 small-12 columns"">
                                        <h5>{7}</h5>
                                    </div>
                                    <div class=""medium-6 small-12 hide-for-touch columns"">
                                        <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{12}""><a class=""LinkInH5"" href=""PresenceByFolder.aspx?FolderId={11}"">{3}</a></span></h6>
                                    </div>
                                    <div class=""medium-6 small-12 show-for-touch columns"">
                                        <h6><a class=""LinkInH5"" href=""PresenceByFolder.aspx?FolderId={11}"">{3}</a></h6>
                                    </div>
                                </div>

                                        ", Server.HtmlEncode(item.Person.ToString()), Server.HtmlEncode(Convert.ToString(item.Person.PersonalNumber)), item.Event.EventDateTime.ToString(rsDateTimeFormat), Server.HtmlEncode(folders.Find(a => a.Id == item.Person.IdFolder)?.Name), rsListUser, rsListPersonalNumber, rsListFrom, rsListFolder, isZebra ? "row_even" : "row_odd", item.Person.Id, rsDisplayUserEvents, item.Person.IdFolder, rsDisplayFolder);
                                MainContent.Controls.Add(l);
                            }
                            return;
                        }
                        else if (countInArea == 0)
                        {
                            // Reuses the literal created before the branch for the message.
                            l.Text = Foundation.CommonResources.GetHeading(rsNoUsersInArea, 6, false);
                            MainContent.Controls.Add(l);
                            return;
                        }
                    }
                }
                else
                {
                    //No areas defined.
                    l.Text = Foundation.CommonResources.GetHeading(rsNoAreasDefined, 6, false);
                    MainContent.Controls.Add(l);
                    return;
                }
            }
            else
            {
                // A null user is sent to Logout.aspx.
                Response.Redirect("Logout.aspx");
            }
        }

        /// <summary>
        /// Runs after Page_Load on the post-back caused by the print button. It reads the
        /// drop-down's posted value straight from the request. The placeholder value -1 opens
        /// nothing; any id of 0 or more registers a script that opens PresenceByAreaPrint.aspx with
        /// that AreaId in a new window when the page reloads.
        /// </summary>
        void printButton_Click(object sender, EventArgs e)
        {
            int selectedAreaId = -1;

            if (Request.Params["AreasDropDownList"] != null)
            {
                int.TryParse(Request.Params["AreasDropDownList"], out selectedAreaId);
            }

            if (selectedAreaId >= 0)
            {
                // The OpenWindow key means a second registration with the same type and key in one
                // request adds the script only once.
                ScriptManager.RegisterStartupScript(this.Page, typeof(Page), "OpenWindow", "window.open('PresenceByAreaPrint.aspx?AreaId=" + selectedAreaId.ToString() + "');", true);
            }
        }
    }
}
