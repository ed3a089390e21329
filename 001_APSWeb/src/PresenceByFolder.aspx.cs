/*
 * Renders a presence overview: a drop-down of the folders the logged-in user may see and, for a
 * chosen folder, one block per person returned by App.GetFolderPresenceStatus. Page_Load runs in a
 * fixed order: load translated strings, check server and database version state, open the
 * database, read the selected folder id, resolve the logged-in person, build an indented folder
 * tree, remove folders the user is not authorized for, then add HTML literals and the drop-down to
 * MainContent. Exceptions in the guarded stages redirect to Default.aspx with their message.
 * PresentPerson carries the area, person and event for one row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using APS400nAdministrator.Database;
using APS400nAdministrator.Core;

using Foundation;
using System.Data.SqlClient;

namespace APSWeb
{
    public class PresenceByFolder : System.Web.UI.Page
    {
        protected Literal HeadContent;
        protected Literal MobileNavbar;
        protected Literal TopNavBar;
        protected Literal SideNavBar;
        protected Literal MainHeading;
        protected PlaceHolder MainContent;

        /// <summary>
        /// Two translation sources, this page's own strings and a shared General group; both must
        /// be loaded in Page_Load before GetValue is called on them.
        /// </summary>
        APS.Translation.Core.StringsContainer container = new APS.Translation.Core.StringsContainer("APSWebPanel", "PresenceByFolder1", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);
        APS.Translation.Core.StringsContainer generalContainer = new APS.Translation.Core.StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);

        #region resource strings

        /// <summary>
        /// English defaults; Page_Load overwrites every one of them from the containers, and a
        /// failed load or lookup redirects before any of them is rendered.
        /// </summary>
        string rsAPSServerIsOffline = "Cannot activate system functions, APS Server is offline.";
        string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";
        string rsSignOut = "sign out";
        string rsAppTitle = "APS Web Panel";
        /// <summary>
        /// A custom DateTime format for event times; the &amp;#47; entities are copied through as
        /// literal characters and display as slashes in the browser, and hh is the 12-hour clock.
        /// </summary>
        string rsDateTimeFormat = "yyyy&#47;MM&#47;dd hh:mm:ss";
        string rsPresenceByFolder = "Presence by folder";
        string rsNoFoldersAvailable = "No folders are accessible for logged user.";
        string rsFolderTooltip = "Select folder to display users presence overview";
        string rsFolder = "Folder";
        string rsNoUsersInFolder = "There are no users in the folder.";
        string rsDisplayUserEvents = "Display events of the user";
        string rsDisplayArea = "Display users in the area";
        string rsListUser = "User";
        string rsListPersonalNumber = "Pers. numb.";
        string rsListFrom = "From";
        string rsListArea = "Area";
        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            bool APSServerOnline = false;
            bool DBVersionSufficient = false;
            bool APSServerVersionSufficient = false;

            try
            {
                // Load fills the containers and each GetValue below depends on it; the catch
                // returns after redirecting, so nothing further runs on a failure.
                container.Load();
                generalContainer.Load();
                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsMinAPSServerVersionFailed = generalContainer.GetValue("MinAPSServerVersionFailed");
                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");

                rsDateTimeFormat = container.GetValue("DateTimeFormat");
                rsPresenceByFolder = container.GetValue("PresenceByFolder");
                rsNoFoldersAvailable = container.GetValue("NoFoldersAvailable");
                rsFolderTooltip = container.GetValue("FolderTooltip");
                rsFolder = container.GetValue("Folder");
                rsNoUsersInFolder = container.GetValue("NoUsersInFolder");
                rsDisplayUserEvents = container.GetValue("DisplayUserEvents");
                rsDisplayArea = container.GetValue("DisplayArea");
                rsListUser = container.GetValue("ListUser");
                rsListPersonalNumber = container.GetValue("ListPersonalNumber");
                rsListFrom = container.GetValue("ListFrom");
                rsListArea = container.GetValue("ListArea");
            }
            catch (Exception ex)
            {
                Info.Redirect(Response,
                    Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            try
            {
                // Each version flag comes from a separate GetLltResult call with the page's
                // default mask; an exception while reading any of them redirects with its message
                // and stops the page.
                APSServerOnline = Foundation.DatabaseCfg.APSServerOnline;
                DBVersionSufficient = DatabaseCfg.GetLltResult().DBVersionSufficient;
                APSServerVersionSufficient = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
            }
            catch (Exception ex)
            {
                Info.Redirect(Response,
                    Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            // A failed check shows a translated message; string.Format fills {0} of the database
            // message with MinDBVersion, so the required version shown is 84.
            if (!DBVersionSufficient)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx",
                    string.Format(rsMinDatabaseVersionFailed, DatabaseCfg.MinDBVersion), Info.InfoTypes.LowDBVersion);
            }
            if (!APSServerVersionSufficient)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx",
                    string.Format(rsMinAPSServerVersionFailed, DatabaseCfg.MinDBVersion), Info.InfoTypes.LowDBVersion);
            }
            if (!APSServerOnline)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", rsAPSServerIsOffline, Info.InfoTypes.Warning);
            }   

            // This one opened connection serves the login lookup, the folder loading, the
            // authorization checks and the presence query below.
            IDDatabase db = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
            db.Open();

            // -1 means no folder is chosen and matches the value of the --- drop-down item.
            // Int32.TryParse writes 0 on bad input, so FolderId=abc gives 0, which is treated as a
            // real id and, unless a folder has Id 0, ends in the redirect back to this page.
            int selectedFolderId = -1;
            string selectedFolder = string.Empty;

            // On a postback, the value posted by the auto-posting drop-down decides the folder; on
            // a first request, the FolderId value from Request.Params decides it.
            if (IsPostBack)
            {
                if (Request.Params["FoldersDropDownList"] != null)
                {
                    Int32.TryParse(Request.Params["FoldersDropDownList"], out selectedFolderId);
                }
            }
            else
            {
                if (Request.Params["FolderId"] != null)
                {
                    Int32.TryParse(Request.Params["FolderId"], out selectedFolderId);
                }
            }

            IDPerson person = null;
            try
            {
                // A null result is not treated as an error here; it falls through to the
                // Logout.aspx redirect at the end of the method.
                person = Foundation.App.GetLoggedInUserData(this, db);
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            // Checked after the login lookup; Response.Redirect ends the response by default, so
            // nothing below runs when the feature is off.
            if (!Cfg.EnablePresenceOverview)
                Response.Redirect("Default.aspx");

            if (person != null)
            {
                TopNavBar.Text = Foundation.CommonResources.GetTopNavBar(person.ToString(), rsSignOut, CommonResources.ApplicationDisplayName());
                HeadContent.Text = Foundation.CommonResources.GetHeadContent(rsAppTitle);

                // One menu list feeds both the mobile and the side navigation, so they show the
                // same entries.
                List<Foundation.MenuItem> menuItems = CommonResources.GetMenuItems();
                MobileNavbar.Text = Foundation.CommonResources.GetMobileNavBar(menuItems, Foundation.CommonResources.OptionsString(CommonResources.WebTranslationAppName(),
                    CommonResources.WebTranslationOptionsFrmName()));
                SideNavBar.Text = Foundation.CommonResources.GetSideNavBar(menuItems);

                MainHeading.Text = Foundation.CommonResources.GetHeading(rsPresenceByFolder, 4, false);

                Literal literal = new Literal();
                // folders1 holds folders not yet placed in the tree; folders2 receives them in
                // display order, with each parent followed by its children.
                List<IDFolder> folders1 = new List<IDFolder>();
                List<IDFolder> folders2 = new List<IDFolder>();

                try
                {
                    // Authorization is applied only after the tree is built, and this same
                    // collection is passed to that check.
                    IDFolderCollection collection = new IDFolderCollection();
                    db.LoadIDStromCollection(collection);

                    foreach (IDFolder folder in collection)
                    {
                        folders1.Add(folder);
                    }

                    if (folders1.Count > 0)
                    {
                        // First throws when no folder has a null Parent, and the catch below turns
                        // that into an error redirect. With several roots, only the first becomes
                        // the tree root.
                        IDFolder folderParent = folders1.First(a => a.Parent == null);
                        folders2.Add(folderParent);
                        folders1.Remove(folderParent);

                        // level is the depth of the children attached in the current pass, and
                        // each child gets that many &nbsp;&nbsp; prefixes; a grandchild named
                        // Sales becomes &nbsp;&nbsp;&nbsp;&nbsp;Sales.
                        int level = 1;
                        while (folders1.Count > 0)
                        {
                            // A pass that attaches nothing leaves folders whose parent is not in
                            // the tree (a second root); they are left out instead of looping on.
                            int remainingBefore = folders1.Count;
                            // Each pass attaches only children of folders already in folders2, so
                            // one pass adds one more level of depth.
                            for (int i = 0; i < folders2.Count; i++)
                            {
                                int changed = 0;
                                List<IDFolder> temp = new List<IDFolder>();
                                // Walking backwards lets RemoveAt take out a match without
                                // shifting folders not yet checked.
                                for (int j = folders1.Count - 1; j >= 0; j--)
                                {
                                    if (folders1[j].Parent != null && folders1[j].Parent.Id == folders2[i].Id)
                                    {
                                        temp.Add(folders1[j]);
                                        folders1.RemoveAt(j);
                                    }
                                }
                                // Sorted descending because each child is inserted at i + 1, in
                                // front of the child inserted before it: children B, C, A sort to
                                // C, B, A and end up as A, B, C right after their parent.
                                temp = temp.OrderByDescending(a => a.Name).ToList();
                                foreach (IDFolder folder in temp)
                                {
                                    // This renames the IDFolder objects themselves, so the
                                    // prefixed names are also what the collection holds for the
                                    // authorization check and what the drop-down shows.
                                    for (int k = 0; k < level; k++)
                                        folder.Name = "&nbsp;&nbsp;" + folder.Name;
                                    folders2.Insert(i + 1, folder);
                                    changed++;
                                }
                                // Skips over the children just inserted, so they are expanded in
                                // the next pass rather than this one; the loop's i++ then moves on
                                // to the next existing folder.
                                i += changed;
                            }
                            level++;
                            if (folders1.Count == remainingBefore)
                                break;
                        }
                    }

                    // Authorization is checked against a person reloaded by id and stored on the
                    // database object as LoggedInUser.
                    db.LoggedInUser = db.GetIDPerson(person.Id);

                    // Filtered backwards so RemoveAt does not skip the next entry. Removing a
                    // folder leaves its authorized children in place with their indentation, so an
                    // indented folder can appear without its parent.
                    for (int i = folders2.Count - 1; i >= 0; i--)
                    {
                        if (!db.IsAuthorizedUser(db.LoggedInUser, folders2[i], collection))
                        {
                            folders2.RemoveAt(i);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                    return;
                }

                // The folder row's markup is split around the drop-down: this literal opens the
                // divs, the drop-down comes next, and the second literal closes them, so the three
                // Controls.Add calls must stay in this order.
                if (folders2.Count > 0)
                {
                    literal.Text = string.Format(@"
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
                                    ", rsFolderTooltip, rsFolder);
                    MainContent.Controls.Add(literal);

                    // Created anew on every request; its ID must match the FoldersDropDownList key
                    // read from Request.Params, and AutoPostBack submits the form as soon as
                    // another folder is picked.
                    DropDownList ddl = new DropDownList();
                    ddl.ID = "FoldersDropDownList";
                    ddl.AutoPostBack = true;

                    // The --- entry carries -1, so choosing it posts the no-selection value and no
                    // presence list is drawn.
                    ListItem listItem = new ListItem();
                    listItem.Text = "---";
                    listItem.Value = "-1";
                    ddl.Items.Add(listItem);
                    if (selectedFolderId == -1)
                    {
                        ddl.SelectedValue = listItem.Value;
                        selectedFolder = Server.HtmlDecode(listItem.Text);
                    }

                    foreach (IDFolder folder in folders2)
                    {
                        listItem = new ListItem();
                        // HtmlDecode turns the &nbsp; prefixes into non-breaking space characters,
                        // because the drop-down encodes item text when it renders.
                        listItem.Text = Server.HtmlDecode(folder.Name);
                        listItem.Value = folder.Id.ToString();
                        ddl.Items.Add(listItem);
                        // A posted id that is not in the filtered list, such as a folder the user
                        // is not authorized for, selects nothing here and is caught by the Find
                        // below.
                        if (folder.Id == selectedFolderId)
                        {
                            ddl.SelectedValue = selectedFolderId.ToString();
                            selectedFolder = folder.Name;
                        }
                    }

                    MainContent.Controls.Add(ddl);

                    literal = new Literal();
                    literal.Text = @"
                                    </div>
                                </div>
                                <div class=""large-4 medium-2 hide-for-small columns"">
                                </div>
                            </div>
                                ";
                    MainContent.Controls.Add(literal);

                    // Any id of 0 or above is looked up, including the 0 from a failed parse.
                    if (selectedFolderId > -1)
                    {
                        // Find searches only the authorized folders, so an id the user may not see
                        // takes the redirect branch.
                        IDFolder folderParent = folders2.Find(f => f.Id == selectedFolderId);
                        if (folderParent != null)
                        {
                            // The folder name passed here keeps its &nbsp; indentation prefix.
                            List<PresentPerson> presentPersons = App.GetFolderPresenceStatus(selectedFolderId, selectedFolder, this, db);

                            literal = new Literal();
                            if (presentPersons.Count > 0)
                            {
                                // Column headers appear only on large screens; smaller screens
                                // repeat the labels inside each person's block instead.
                                literal.Text = string.Format(@"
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
                                ", rsListUser, rsListPersonalNumber, rsListFrom, rsListArea);
                                MainContent.Controls.Add(literal);

                                // odd flips before each row, so the first row sees false and gets
                                // row_odd, the second gets row_even, and so on.
                                bool odd = true;

                                foreach (PresentPerson presentPerson in presentPersons)
                                {

                                    odd = !odd;

                                    literal = new Literal();
                                    // Each person is written as one large-screen row and four
                                    // small-screen rows, and the name and area cells appear twice,
                                    // for touch and non-touch devices. Arguments: {0} name, {1}
                                    // personal number, {2} event time or -, {3} area name, {4}-{7}
                                    // labels, {8} stripe class, {9} person id for the events link,
                                    // {10} and {12} tooltips, {11} area id for the area link.
                                    // Person and area text is HTML-encoded; translated labels and
                                    // tooltips go in as they are. A missing Area leaves the name
                                    // and AreaId empty.
                                    literal.Text = string.Format(@"
                            <div class=""row show-for-large-up {8}"">
                                <div class=""large-4 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""EventsByUser.aspx?UserId={9}"">{0}</a></span></h6>
                                </div>
                                <div class=""large-4 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""EventsByUser.aspx?UserId={9}"">{0}</a></h6>
                                </div>
                                <div class=""large-2 columns"">
                                    <h6>{1}</h6>
                                </div>
                                <div class=""large-3 columns"">
                                    <h6>{2}</h6>
                                </div>
                                <div class=""large-3 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{12}""><a class=""LinkInH5"" href=""PresenceByArea.aspx?AreaId={11}"">{3}</a></span></h6>
                                </div>
                                <div class=""large-3 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""PresenceByArea.aspx?AreaId={11}"">{3}</a></h6>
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
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{12}""><a class=""LinkInH5"" href=""PresenceByArea.aspx?AreaId={11}"">{3}</a></span></h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""PresenceByArea.aspx?AreaId={11}"">{3}</a></h6>
                                </div>
                            </div>
                                    ", HttpUtility.HtmlEncode(presentPerson.Person.ToString()),
                                            HttpUtility.HtmlEncode(presentPerson.Person.PersonalNumber),
                                            presentPerson.Event == null ? "-" : presentPerson.Event.EventDateTime.ToString(rsDateTimeFormat),
                                            presentPerson.Area == null ? string.Empty : HttpUtility.HtmlEncode(presentPerson.Area.Name),
                                            rsListUser, rsListPersonalNumber, rsListFrom, rsListArea,
                                            odd ? "row_even" : "row_odd",
                                            presentPerson.Person.Id,
                                            rsDisplayUserEvents,
                                            presentPerson.Area == null ? string.Empty : presentPerson.Area.Id.ToString(), rsDisplayArea);
                                    MainContent.Controls.Add(literal);
                                }
                            }
                            else
                            {
                                // Shown when the chosen folder has nobody in the result list.
                                literal.Text = Foundation.CommonResources.GetHeading(rsNoUsersInFolder, 6, false);
                                MainContent.Controls.Add(literal);
                                return;
                            }
                        }
                        else
                        {
                            // Reloading without parameters drops the unknown id and shows only the
                            // folder selection.
                            Response.Redirect("PresenceByFolder.aspx");
                            return;
                        }
                    }
                }
                else
                {
                    // Reached when there are no folders or when the user is authorized for none of
                    // them.
                    literal.Text = Foundation.CommonResources.GetHeading(rsNoFoldersAvailable, 6, false);
                    MainContent.Controls.Add(literal);
                    return;
                }
            }
            else
            {
                // With no logged-in person, Logout.aspx signs out and returns to Default.aspx.
                Response.Redirect("Logout.aspx");
            }
        }
    }
    /// <summary>
    /// Holds the area, person and event for one presence row, and neither constructor nor setter
    /// checks for null. Page_Load renders a null Area or Event as empty text or -, but reads Person
    /// without a check.
    /// </summary>
    public class PresentPerson
    {
        private IDArea _area;
        private IDPerson _person;
        private IDEvent _event;

        /// <summary>
        /// Leaves all three members null until the setters are used.
        /// </summary>
        public PresentPerson() { }

        public PresentPerson(IDArea area, IDPerson person, IDEvent ev)
        {
            _area = area;
            _person = person;
            _event = ev;
        }

        public IDPerson Person
        {
            get { return _person; }
            set { _person = value; }
        }

        public IDArea Area
        {
            get { return _area; }
            set { _area = value; }
        }

        public IDEvent Event
        {
            get { return _event; }
            set { _event = value; }
        }
    }
}
