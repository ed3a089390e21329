/*
 * Renders a page that lists the people in one folder, chosen from a tree of folders the logged-in
 * user may see, and offers buttons to add a subfolder, edit the folder, or add a person or vehicle
 * there. Page_Load runs on every request and works in order: it loads translated texts, checks
 * server status and versions, resolves the logged-in user, builds an indented and authorized
 * folder list into an auto-posting dropdown, and, for a chosen folder, writes one HTML block per
 * person followed by the action buttons. On a first load the selected folder id comes from the
 * FolderId query string; after that it comes from the posted dropdown value. The click handlers
 * read that same posted value and redirect to the edit pages. They can fire because Page_Load
 * recreates the buttons with the same IDs on each postback.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Foundation;
using APS.Translation.Core;
using System.Collections.Generic;
using System.Data;
using APS400nAdministrator.Database;
using APS400nAdministrator.Core;

namespace APSWeb
{
    /// <summary>
    /// The page keeps nothing in its own fields between requests, since each request gets a new
    /// Page instance. Everything shown is rebuilt from the database and the request parameters each
    /// time.
    /// </summary>
    public class UsersByFolder : Page
    {
        /// <summary>
        /// These Literal slots receive ready-made HTML strings from Foundation.CommonResources in
        /// Page_Load. MainContent instead collects the dynamic literals, dropdown and buttons, and
        /// they render in the order they are added.
        /// </summary>
        protected Literal HeadContent;
        protected Literal MobileNavbar;
        protected Literal TopNavBar;
        protected Literal SideNavBar;
        protected Literal MainHeading;
        protected PlaceHolder MainContent;

        /// <summary>
        /// container holds this page's texts and generalContainer holds the shared ones. Both are
        /// created with the page, but neither is read until Load runs at the start of Page_Load.
        /// </summary>
        StringsContainer container = new StringsContainer("APSWebPanel", "UsersByFolder", Cfg.DefaultLanguage, Cfg.APSConnectionString);
        StringsContainer generalContainer = new StringsContainer("APSWebPanel", "General", Cfg.DefaultLanguage, Cfg.APSConnectionString);
        /// <summary>
        /// These English texts are set at construction. Page_Load overwrites each one from the
        /// containers before any is shown, and if loading fails the page redirects rather than
        /// using them.
        /// </summary>
        string rsAPSServerIsOffline = "Cannot activate system functions, APS Server is offline.";
        string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";
        string rsSignOut = "sign out";
        string rsAppTitle = "APS Web Panel";
        string rsUsersByFolder = "Users by folder";
        string rsNoFoldersAvailable = "No folders are accessible for logged user.";
        string rsFolderTooltip = "Select folder to display users";
        string rsFolder = "Folder";
        string rsNoUsersInFolder = "There are no users in the folder.";
        string rsListName = "Name";
        string rsListCards = "Cards";
        string rsListPersonalNumber = "Nr.";
        string rsListWorkPlace = "Workplace";
        string rsListWorkFunction = "Function/color";
        /// <summary>
        /// rsEditUser and rsEditVehicle become the hover tooltip of a person row; which one is used
        /// depends on the person's card type.
        /// </summary>
        string rsEditUser = "Edit user";
        string rsEditVehicle = "Edit vehicle";
        string rsNewUser = "New user";
        string rsNewVehicle = "New vehicle";
        string rsEditFolder = "Edit folder";
        string rsNewSubFolder = "New subfolder";

        /// <summary>
        /// Builds the whole page in a fixed order: texts, status checks, user, folders, then the
        /// person list. When a guarded try block fails, the browser is sent to Default.aspx with
        /// the exception message and the method returns, so later steps never see half-loaded data.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // initialTime is the base for the elapsed-time spans taken at several stages further
            // down.
            DateTime initialTime = DateTime.Now;
            // All three flags start false. If the status block below throws, the redirect happens
            // before any flag is read.
            bool online = false;
            bool minDBVersionSatisfied = false;
            bool minAPSServerVersionSatisfied = false;

            try
            {
                // Load must run before any GetValue. A single failed lookup aborts the whole
                // block, so the page never renders with only some texts translated.
                container.Load();
                generalContainer.Load();
                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsMinAPSServerVersionFailed = generalContainer.GetValue("MinAPSServerVersionFailed");

                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");
                rsUsersByFolder = container.GetValue("UsersByFolder");
                rsNoFoldersAvailable = container.GetValue("NoFoldersAvailable");
                rsFolderTooltip = container.GetValue("FolderTooltip");
                rsFolder = container.GetValue("Folder");
                rsNoUsersInFolder = container.GetValue("NoUsersInFolder");
                rsListName = container.GetValue("ListName");
                rsListCards = container.GetValue("Cards");
                rsListPersonalNumber = container.GetValue("ListPersonalNumber");
                rsListWorkPlace = container.GetValue("ListWorkplace");
                rsListWorkFunction = container.GetValue("ListWorkFunction");
                rsEditUser = container.GetValue("EditUser");
                rsEditVehicle = container.GetValue("EditVehicle");
                rsNewUser = container.GetValue("NewUser");
                rsNewVehicle = container.GetValue("NewVehicle");
                rsEditFolder = container.GetValue("EditFolder");
                rsNewSubFolder = container.GetValue("NewSubFolder");

                
            }
            catch (Exception ex)
            {
                // The error is shown on Default.aspx after Cfg.DefaultErrorTimeout. The return
                // stops Page_Load so nothing below runs with texts missing.
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            try
            {
                // APSServerOnline and GetLltResult are read inside a try, so a failing status
                // query redirects in the same way as a failed text load.
                online = DatabaseCfg.APSServerOnline;
                minDBVersionSatisfied = DatabaseCfg.GetLltResult().DBVersionSufficient;
                minAPSServerVersionSatisfied = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            // The three checks run in this order: database version, APS Server version, then
            // online state. Each redirect passes its own Info type, and LowDBVersion is used for
            // both version failures.
            if (!minDBVersionSatisfied)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinDatabaseVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }

            if (!minAPSServerVersionSatisfied)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinAPSServerVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }

            if (!online)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", rsAPSServerIsOffline, Info.InfoTypes.Warning);
            }

            // This one database object serves every database call of the request: the user lookup,
            // folders, authorization, persons, cards and settings.
            IDDatabase database = new IDDatabase(Cfg.APSConnectionString, false);
            database.Open();


            // DETERMINE SELECTED FOLDER ID
            int selectedFolderId = -1;
            string selectedFolderName = string.Empty;
            // On a postback the dropdown's posted value is used, so picking a folder in the list
            // replaces the FolderId the page was first opened with. The key read here is the same
            // string given to ddlFolders.ID further down.
            if (IsPostBack)
            {
                if (Request.Params["FoldersDropDownList"] != null)
                {
                    int.TryParse(Request.Params["FoldersDropDownList"], out selectedFolderId);
                }
            }
            else
            {
                if (Request.Params["FolderId"] != null)
                {
                    // A FolderId that is not a number, say FolderId=abc, makes TryParse set
                    // selectedFolderId to 0 rather than keep -1. The later check against the
                    // authorized tree then decides what happens.
                    int.TryParse(Request.Params["FolderId"], out selectedFolderId);
                }
            }
            // END DETERMINE SELECTED FOLDER ID
            // DETERMINE LOGGED USER
            IDPerson loggedUserInfo = null;
            try
            {
                // If this call throws, the page redirects to Default.aspx. A null result instead
                // means nobody is logged in, and the else branch at the end sends the browser to
                // Logout.aspx.
                loggedUserInfo = App.GetLoggedInUserData(this, database);
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }
            // END DETERMINE LOGGED USER
            TimeSpan lnStep1 = DateTime.Now - initialTime;
            if (loggedUserInfo != null)
            {
                // The header pieces are filled only for a logged-in user. The top bar shows the
                // user's ToString() text next to the sign-out label.
                TopNavBar.Text = Foundation.CommonResources.GetTopNavBar(loggedUserInfo.ToString(), rsSignOut, CommonResources.ApplicationDisplayName());
                HeadContent.Text = Foundation.CommonResources.GetHeadContent(rsAppTitle);

                // The same menu list feeds both the mobile and the side navigation, so both show
                // the same entries.
                List<Foundation.MenuItem> menuItems = CommonResources.GetMenuItems();

                MobileNavbar.Text = Foundation.CommonResources.GetMobileNavBar(menuItems, Foundation.CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
                SideNavBar.Text = Foundation.CommonResources.GetSideNavBar(menuItems);

                MainHeading.Text = Foundation.CommonResources.GetHeading(rsUsersByFolder, 4);




                TimeSpan lnStep2 = DateTime.Now - initialTime;



                // lt is reused throughout. Each new Literal is assigned to it, filled, added to
                // MainContent and then replaced, so the variable always points at the block being
                // built.
                Literal lt;
                lt = new Literal();

                // lstFolders is the pool of folders not yet placed, and lstFoldersTree is the
                // ordered, indented result. Folders move from the pool into the tree, so each
                // folder appears in the tree at most once.
                List<IDFolder> lstFolders = new List<IDFolder>();
                List<IDFolder> lstFoldersTree = new List<IDFolder>();
                // folders is left whole after the copy below; it is passed later to
                // IsAuthorizedUser and IsEHSSubFolder.
                IDFolderCollection folders = database.LoadIDStromCollection();
                try
                {
                    //Load list of folders:
                    foreach (IDFolder folder in folders)
                    {
                        lstFolders.Add(folder);
                    }






                    //create folder tree:
                    if (lstFolders.Count > 0)
                    {
                        //add top folders:
                        IDFolder firstFolder = lstFolders.First(a => a.Parent == null);
                        // First picks one folder with no parent as the root, which goes at the top
                        // of the tree with no indent. If every folder has a parent, First throws
                        // InvalidOperationException, and the catch below turns that into a
                        // redirect.
                        lstFoldersTree.Add(firstFolder);
                        lstFolders.Remove(firstFolder);

                        // level is the depth of the folders placed in the current pass of the
                        // while loop: 1 for the root's children, 2 for their children, and so on.
                        // It also sets how many indent pairs each placed name gets.
                        int level = 1;

                        // Each pass walks the whole tree built so far and pulls in, from the pool,
                        // the direct children of every node. A folder whose parent is not yet in
                        // the tree waits for a later pass. Folders whose parent never enters the
                        // tree, including any other folder with no parent, stay in the pool and
                        // are left out when the no-progress check below ends the loop.
                        while (lstFolders.Count > 0)
                        {
                            int remainingBefore = lstFolders.Count;
                            for (int i = 0; i < lstFoldersTree.Count; i++)
                            {
                                int folderCounter = 0;
                                List<IDFolder> subfolders = new List<IDFolder>();
                                // Scanning from the end lets RemoveAt(j) drop a match without
                                // shifting the items that are still to be checked.
                                for (int j = lstFolders.Count - 1; j >= 0; j--)
                                {
                                    if (lstFolders[j].Parent != null && lstFolders[j].Parent.Id == lstFoldersTree[i].Id)
                                    {
                                        subfolders.Add(lstFolders[j]);
                                        lstFolders.RemoveAt(j);
                                    }
                                }
                                // Children are sorted by name in descending order because
                                // inserting each one at i + 1 reverses them. For example, children
                                // B, C, A become C, B, A here; inserting C, then B, then A at i +
                                // 1 leaves A, B, C directly after their parent.
                                subfolders = subfolders.OrderByDescending(a => a.Name).ToList();

                                foreach (IDFolder folder in subfolders)
                                {
                                    // The indent is two non-breaking spaces per level. For
                                    // example, a level-2 folder gets four, written as
                                    // "&nbsp;&nbsp;&nbsp;&nbsp;". This changes folder.Name on the
                                    // loaded objects themselves, so any later use of Name in this
                                    // request sees the prefix.
                                    for (int p = 0; p < level; p++)
                                    {
                                        folder.Name = "&nbsp;&nbsp;" + folder.Name;
                                    }

                                    // Because of the insert position, each new child lands
                                    // directly under its parent node i, ahead of that parent's
                                    // later siblings.
                                    lstFoldersTree.Insert(i + 1, folder);

                                    folderCounter++;
                                }


                                // Skipping past the new children keeps this pass from visiting
                                // them. Their own children are collected in the next pass, when
                                // level is one higher, so each folder's indent matches its depth.
                                i = i + folderCounter;
                            }
                            level++;
                            // If a full pass placed nothing, the rest of the pool can never attach
                            // to the tree, and this check stops the loop instead of letting it
                            // repeat forever.
                            if (lstFolders.Count == remainingBefore)
                                break;
                        }

                    }





                    //Remove unauthorized folders:
                    database.LoggedInUser = database.GetIDPerson(loggedUserInfo.Id);
                    // LoggedInUser, set just above, is also used later for the button rights. The
                    // loop runs backwards so RemoveAt does not shift entries still to be checked.
                    // It tests each folder on its own and does not remove a folder's children
                    // along with it.
                    for (int i = lstFoldersTree.Count - 1; i >= 0; i--)
                    {
                        if (!database.IsAuthorizedUser(database.LoggedInUser, lstFoldersTree[i], folders))
                        {
                            lstFoldersTree.RemoveAt(i);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while building or filtering the tree, including a missing root,
                    // sends the user to Default.aspx.
                    Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                    return;
                }
                // An empty list here means no folder is left after authorization, or none exist,
                // and the page then shows only the no-folders heading.
                if (lstFoldersTree.Count > 0)
                {
                    // This opens the label column and the dropdown's row and column divs. They are
                    // left open so the dropdown added next lands inside them, and the literal
                    // added after the dropdown closes them.
                    lt.Text = string.Format(@"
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

                    MainContent.Controls.Add(lt);



                    //load dropdown: 
                    DropDownList ddlFolders = new DropDownList();
                    // This ID is the name under which the posted value is read at the top of
                    // Page_Load and in every click handler. Renaming it breaks folder selection.
                    ddlFolders.ID = "FoldersDropDownList";
                    // AutoPostBack submits the form as soon as a folder is picked, and Page_Load
                    // then rebuilds the page for the new selection.
                    ddlFolders.AutoPostBack = true;

                    // The "---" entry with value -1 stands for no selection. Choosing it posts
                    // back -1, which skips the person list below.
                    ListItem li = new ListItem();
                    li.Text = "---";
                    li.Value = "-1";

                    ddlFolders.Items.Add(li);
                    if (selectedFolderId == -1)
                    {
                        ddlFolders.SelectedValue = li.Value;
                        selectedFolderName = Server.HtmlDecode(li.Text);
                    }

                    // Names are decoded so that the &nbsp; prefixes become real non-breaking space
                    // characters in the option text. For a level-2 folder named Sales, the option
                    // shows four such spaces followed by Sales.
                    foreach (IDFolder folder in lstFoldersTree)
                    {
                        ListItem li2 = new ListItem();
                        li2.Text = Server.HtmlDecode(folder.Name);
                        li2.Value = folder.Id.ToString();
                        ddlFolders.Items.Add(li2);
                        // When the id matches no listed folder, this loop selects nothing.
                        if (folder.Id == selectedFolderId)
                        {
                            ddlFolders.SelectedValue = selectedFolderId.ToString();
                            selectedFolderName = folder.Name;
                        }

                    }
                    MainContent.Controls.Add(ddlFolders);



                    // This closes the divs opened before the dropdown; the empty column after them
                    // fills out the row on wider screens.
                    lt = new Literal();
                    lt.Text = @"
                                    </div>
                                </div>
                                <div class=""large-4 medium-2 hide-for-small columns"">
                                </div>
                            </div>
                                ";

                    MainContent.Controls.Add(lt);





                    // -1 means the placeholder was chosen or no id was given. An id that failed to
                    // parse arrives as 0 and still enters this branch.
                    if (selectedFolderId > -1)
                    {
                        // Only folders left in the authorized tree may be shown. Any other id,
                        // such as one typed into the FolderId query string, sends the browser back
                        // to this page without parameters.
                        if (lstFoldersTree.Find(f => f.Id == selectedFolderId) != null)
                        {
                            // The folder is loaded again by id. The copy in the tree has its Name
                            // prefixed with indent entities.
                            IDFolder selectedFolder = database.LoadIDStromItem(selectedFolderId);
                            IDPersonCollection pc = database.LoadIDPersonCollection(selectedFolder);




                            lt = new Literal();

                            if (pc.Count > 0)
                            {
                                // This header row carries the classes for large screens only, and
                                // its five headings line up with the five columns of each person
                                // row.
                                lt.Text = string.Format(@"
                            <div class=""row show-for-large-up"">
                                <div class=""large-4 columns"">
                                    <h5>{0}</h5>
                                </div>
                                <div class=""large-1 columns"">
                                    <h5>{1}</h5>
                                </div>
                                <div class=""large-2 columns"">
                                    <h5>{2}</h5>
                                </div>
                                <div class=""large-2 columns"">
                                    <h5>{3}</h5>
                                </div>
                                <div class=""large-3 columns"">
                                    <h5>{4}</h5>
                                </div>
                            </div>
                                ", rsListName, rsListCards, rsListPersonalNumber, rsListWorkPlace, rsListWorkFunction);
                                MainContent.Controls.Add(lt);

                                // All cards are loaded once and scanned again for every person, so
                                // the work grows with persons times cards. A person with no
                                // matching card shows 0.
                                IDCardCollection cards = database.LoadIDCardCollection(false);

                                // display is flipped before each row, so the first person gets
                                // row_odd, the second row_even, and so on.
                                bool display = true;
                                foreach (IDPerson person in pc)
                                {
                                    display = !display;
                                    int cardsCount = 0;
                                    foreach (IDCard card in cards)
                                    {
                                        if (card.IDPerson == person.Id)
                                            cardsCount++;
                                    }


                                    // Each person gets one five-column row for large screens and
                                    // four label-and-value rows for smaller ones, and the card
                                    // count {12} appears only in the large layout. hide-for-touch
                                    // cells wrap the link in a tooltip span, while show-for-touch
                                    // cells repeat the link without one. Every link goes to
                                    // EditUser.aspx with the person's Id.
                                    lt = new Literal();
                                    // Placeholders 0 and 11 come from App helpers and are inserted
                                    // without encoding here. The other person fields are
                                    // HTML-encoded. The Nr. column shows PersonalNumber for a
                                    // PersCard and Family for any other card type.
                                    lt.Text = string.Format(@"
                            <div class=""row show-for-large-up {8}"">
                                <div class=""large-4 hide-for-touch columns"">
                                    <h6>
                                        <span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}"">
                                            <a href=""EditUser.aspx?UserId={9}"">{11}</a>
                                            <a class=""LinkInH5"" href=""EditUser.aspx?UserId={9}"">{0}</a>
                                        </span>
                                    </h6>
                                </div>
                                <div class=""large-4 show-for-touch columns"">
                                    <h6>
                                        <a href=""EditUser.aspx?UserId={9}"">{11}</a>
                                        <a class=""LinkInH5"" href=""EditUser.aspx?UserId={9}"">{0}</a>
                                    </h6>
                                </div>

                                <div class=""large-1 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""EditUser.aspx?UserId={9}"">{12}</a></span></h6>
                                </div>
                                <div class=""large-1 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""EditUser.aspx?UserId={9}"">{12}</a></h6>
                                </div>

                                <div class=""large-2 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""EditUser.aspx?UserId={9}"">{1}</a></span></h6>
                                </div>
                                <div class=""large-2 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""EditUser.aspx?UserId={9}"">{1}</a></h6>
                                </div>

                                <div class=""large-2 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""EditUser.aspx?UserId={9}"">{2}</a></span></h6>
                                </div>
                                <div class=""large-2 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""EditUser.aspx?UserId={9}"">{2}</a></h6>
                                </div>

                                <div class=""large-3 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""EditUser.aspx?UserId={9}"">{3}</a></span></h6>
                                </div>
                                <div class=""large-3 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""EditUser.aspx?UserId={9}"">{3}</a></h6>
                                </div>
                            </div>

                            <div class=""row hide-for-large-up {8}"">
                                <div class=""medium-6 small-12 columns"">
                                    <h5>{4}</h5>
                                </div>
                                <div class=""medium-6 small-12 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""EditUser.aspx?UserId={9}"">{0}</a></span></h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6>
                                        <a href=""EditUser.aspx?UserId={9}"">{11}</a>
                                        <a class=""LinkInH5"" href=""EditUser.aspx?UserId={9}"">{0}</a>
                                    </h6>
                                </div>
                            </div>
                            <div class=""row hide-for-large-up {8}"">
                                <div class=""medium-6 small-12 columns"">
                                    <h5>{5}</h5>
                                </div>
                                <div class=""medium-6 small-12 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""EditUser.aspx?UserId={9}"">{1}</a></span></h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""EditUser.aspx?UserId={9}"">{1}</a></h6>
                                </div>
                            </div>
                            <div class=""row hide-for-large-up {8}"">
                                <div class=""medium-6 small-12 columns"">
                                    <h5>{6}</h5>
                                </div>
                                <div class=""medium-6 small-12 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""EditUser.aspx?UserId={9}"">{2}</a></span></h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""EditUser.aspx?UserId={9}"">{2}</a></h6>
                                </div>

                            </div>
                            <div class=""row hide-for-large-up {8}"">
                                <div class=""medium-6 small-12 columns"">
                                    <h5>{7}</h5>
                                </div>
                                <div class=""medium-6 small-12 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""EditUser.aspx?UserId={9}"">{3}</a></span></h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""EditUser.aspx?UserId={9}"">{3}</a></h6>
                                </div>
                            </div>
                                    ", App.GetIDPersonTextInList(person), HttpUtility.HtmlEncode(person.PersonalCardType == PersonalCardTypes.PersCard ? person.PersonalNumber : person.Family), HttpUtility.HtmlEncode(person.Workplace), HttpUtility.HtmlEncode(person.WorkFunction), rsListName, rsListPersonalNumber, rsListWorkPlace, rsListWorkFunction, display ? "row_even" : "row_odd", person.Id, person.PersonalCardType == PersonalCardTypes.PersCard ? rsEditUser : rsEditVehicle, App.GetIDPersonPictureInList(person), cardsCount);
                                    MainContent.Controls.Add(lt);

                                }

                            }
                            else
                            {
                                // An empty folder gets a level-6 heading instead of the table, but
                                // the action buttons below are still added.
                                lt = new Literal();
                                lt.Text = Foundation.CommonResources.GetHeading(rsNoUsersInFolder, 6);
                                MainContent.Controls.Add(lt);
                            }



                            // This opens the centered button group; the literal after the last
                            // button closes it.
                            lt = new Literal();
                            lt.Text = @"
                                <div class=""row"">
                                    <ul class=""button-group radius round text-center"" >
                                        <li style=""padding-top:10px;"">
                                                                ";
                            MainContent.Controls.Add(lt);



                            // ReadPromennaValue returns the value stored under EHSContractorsRoot,
                            // with 0 as the default, cast to int. ehsManagerInFolder is true only
                            // when the selected folder is an EHS subfolder of that root and the
                            // logged-in user is an EHS manager.
                            bool ehsManagerInFolder = folders.IsEHSSubFolder(selectedFolderId, (int)database.ReadPromennaValue("EHSContractorsRoot", 0)) && database.LoggedInUser.IsEHSManager;
                            // Administrators, global user administrators and EHS managers inside
                            // that branch get a working New subfolder button; everyone else gets a
                            // disabled one.
                            if (database.LoggedInUser.IsAdministrator()
                                || database.LoggedInUser.IsGlobalUserAdministrator
                                || ehsManagerInFolder)
                            {
                                // These buttons are created in code on every request with fixed
                                // IDs. ASP.NET raises a postback Click after Load, on the control
                                // with the matching ID rebuilt here, so NewFolder_Click only runs
                                // if this button exists again.
                                LinkButton lnbCreateFolder = new LinkButton();
                                lnbCreateFolder.ID = "NewFolderButton";
                                lnbCreateFolder.Text = rsNewSubFolder;
                                lnbCreateFolder.CssClass = "button secondary alert success";
                                lnbCreateFolder.Click += new System.EventHandler(this.NewFolder_Click);
                                MainContent.Controls.Add(lnbCreateFolder);

                                lt = new Literal();
                                lt.Text = "&nbsp;";
                                MainContent.Controls.Add(lt);
                            }
                            else
                            {
                                // The disabled twin keeps the same ID and text but has no Click
                                // handler, so it still renders and holds its place in the group.
                                LinkButton lnbCreateFolder = new LinkButton();
                                lnbCreateFolder.ID = "NewFolderButton";
                                lnbCreateFolder.Text = rsNewSubFolder;
                                lnbCreateFolder.CssClass = "button disabled secondary";
                                lnbCreateFolder.Enabled = false;
                                MainContent.Controls.Add(lnbCreateFolder);

                                lt = new Literal();
                                lt.Text = "&nbsp;";
                                MainContent.Controls.Add(lt);
                            }

                            // editCompanyB is false only when the selected folder is the EHS
                            // contractors root itself and the user is neither an administrator nor
                            // a global user administrator. For example, with the setting holding
                            // 12, a plain user on folder 12 sees the next three buttons disabled,
                            // while on folder 13 they are enabled.
                            bool editCompanyB = (selectedFolderId != (int)database.ReadPromennaValue("EHSContractorsRoot", 0) || database.LoggedInUser.IsAdministrator() || database.LoggedInUser.IsGlobalUserAdministrator);

                            if (editCompanyB)
                            {
                                LinkButton lnbEditCompany = new LinkButton();
                                lnbEditCompany.ID = "EditCompanyDataButton";
                                lnbEditCompany.Text = rsEditFolder;
                                lnbEditCompany.Click += new System.EventHandler(this.EditCompanyData_Click);
                                lnbEditCompany.CssClass = "button secondary alert success";
                                MainContent.Controls.Add(lnbEditCompany);

                                lt = new Literal();
                                lt.Text = "&nbsp;";
                                MainContent.Controls.Add(lt);
                            }
                            else
                            {
                                LinkButton lnbEditCompany = new LinkButton();
                                lnbEditCompany.ID = "EditCompanyDataButton";
                                lnbEditCompany.Text = rsEditFolder;
                                lnbEditCompany.CssClass = "button disabled secondary";
                                lnbEditCompany.Enabled = false;
                                MainContent.Controls.Add(lnbEditCompany);

                                lt = new Literal();
                                lt.Text = "&nbsp;";
                                MainContent.Controls.Add(lt);
                            }





                            // The same editCompanyB flag gates New user, so it follows the same
                            // rule as Edit folder.
                            if (editCompanyB)
                            {
                                LinkButton lnbNewUser = new LinkButton();
                                lnbNewUser.ID = "NewUserButton";
                                lnbNewUser.Text = rsNewUser;
                                lnbNewUser.Click += new System.EventHandler(this.NewUserButton_Click);
                                lnbNewUser.CssClass = "button secondary alert success";
                                MainContent.Controls.Add(lnbNewUser);

                                lt = new Literal();
                                lt.Text = "&nbsp;";
                                MainContent.Controls.Add(lt);
                            }
                            else
                            {
                                LinkButton lnbNewUser = new LinkButton();
                                lnbNewUser.ID = "NewUserButton";
                                lnbNewUser.Text = rsNewUser;
                                lnbNewUser.CssClass = "button disabled secondary";
                                lnbNewUser.Enabled = false;
                                MainContent.Controls.Add(lnbNewUser);

                                lt = new Literal();
                                lt.Text = "&nbsp;";
                                MainContent.Controls.Add(lt);
                            }




                            // New vehicle is the last button in the group, so no spacer literal
                            // follows it.
                            if (editCompanyB)
                            {
                                LinkButton lnbNewVehicle = new LinkButton();
                                lnbNewVehicle.ID = "NewVehicleButton";
                                lnbNewVehicle.Text = rsNewVehicle;
                                lnbNewVehicle.Click += new System.EventHandler(this.NewVehicleButton_Click);
                                lnbNewVehicle.CssClass = "button secondary alert success";
                                MainContent.Controls.Add(lnbNewVehicle);
                            }
                            else
                            {
                                LinkButton lnbNewVehicle = new LinkButton();
                                lnbNewVehicle.ID = "NewVehicleButton";
                                lnbNewVehicle.Text = rsNewVehicle;
                                lnbNewVehicle.CssClass = "button disabled secondary";
                                lnbNewVehicle.Enabled = false;
                                MainContent.Controls.Add(lnbNewVehicle);
                            }



                            // This closes the list item, list and row opened before the buttons.
                            lt = new Literal();
                            lt.Text = @"
                                        </li>
                                    </ul>
                                </div>

                            ";
                            MainContent.Controls.Add(lt);

                        }
                        else
                        {
                            // This falls back to a plain load of the page, which has no FolderId
                            // and so shows the placeholder.
                            Response.Redirect("UsersByFolder.aspx");
                        }
                    }
                }
                else
                {

                    // lt is still the first, empty Literal created before the folder list, and it
                    // is used here for the no-folders message.
                    lt.Text = Foundation.CommonResources.GetHeading(rsNoFoldersAvailable, 6);
                    MainContent.Controls.Add(lt);
                }
            }
            else // there is no logged user:
            {
                // With no logged-in user, the browser is sent to Logout.aspx instead of getting
                // any page content.
                Response.Redirect("Logout.aspx");
            }
            TimeSpan lnSessionLength = DateTime.Now - initialTime;
        }



        /// <summary>
        /// Redirects to the folder editor with FolderId=0 and the current folder as ParentFolderId.
        /// For selected folder 7, the target is
        /// EditFolderCompanyData.aspx?FolderId=0&amp;ParentFolderId=7.
        /// </summary>
        private void NewFolder_Click(object sender, EventArgs e)
        {
            IDDatabase database = new IDDatabase(Cfg.APSConnectionString, false);
            database.Open();

            // DETERMINE SELECTED FOLDER ID
            int selectedFolderId = -1;
            // Click events are raised only on postbacks, so the posted dropdown value is what
            // applies here. The query-string branch repeats the logic in Page_Load.
            if (IsPostBack)
            {
                if (Request.Params["FoldersDropDownList"] != null)
                {
                    int.TryParse(Request.Params["FoldersDropDownList"], out selectedFolderId);
                }
            }
            else
            {
                if (Request.Params["FolderId"] != null)
                {
                    int.TryParse(Request.Params["FolderId"], out selectedFolderId);
                }
            }



            Response.Redirect(string.Format("EditFolderCompanyData.aspx?FolderId=0&ParentFolderId={0}", selectedFolderId));

        }


        /// <summary>
        /// Opens the folder editor for the folder currently selected in the dropdown; for folder 7
        /// that is EditFolderCompanyData.aspx?FolderId=7.
        /// </summary>
        private void EditCompanyData_Click(object sender, EventArgs e)
        {
            IDDatabase database = new IDDatabase(Cfg.APSConnectionString, false);
            database.Open();

            // DETERMINE SELECTED FOLDER ID
            int selectedFolderId = -1;
            if (IsPostBack)
            {
                if (Request.Params["FoldersDropDownList"] != null)
                {
                    int.TryParse(Request.Params["FoldersDropDownList"], out selectedFolderId);
                }
            }
            else
            {
                if (Request.Params["FolderId"] != null)
                {
                    int.TryParse(Request.Params["FolderId"], out selectedFolderId);
                }
            }



            Response.Redirect(string.Format("EditFolderCompanyData.aspx?FolderId={0}", selectedFolderId));

        }

        /// <summary>
        /// Reads the selected folder the same way as the other handlers, then hands off to
        /// EditUser.aspx.
        /// </summary>
        private void NewVehicleButton_Click(object sender, EventArgs e)
        {
            IDDatabase database = new IDDatabase(Cfg.APSConnectionString, false);
            database.Open();

            // DETERMINE SELECTED FOLDER ID
            int selectedFolderId = -1;
            string selectedFolderName = string.Empty;
            if (IsPostBack)
            {
                if (Request.Params["FoldersDropDownList"] != null)
                {
                    int.TryParse(Request.Params["FoldersDropDownList"], out selectedFolderId);
                }
            }
            else
            {
                if (Request.Params["FolderId"] != null)
                {
                    int.TryParse(Request.Params["FolderId"], out selectedFolderId);
                }
            }



            // UserId=0 together with the numeric Vehicle type asks EditUser.aspx to create a new
            // vehicle in the selected folder.
            Response.Redirect(string.Format("EditUser.aspx?UserId={0}&FolderId={1}&Type={2}", 0, selectedFolderId, (int)PersonalCardTypes.Vehicle));

        }

        /// <summary>
        /// The folder lookup matches NewVehicleButton_Click; only the Type value sent to
        /// EditUser.aspx differs.
        /// </summary>
        private void NewUserButton_Click(object sender, EventArgs e)
        {
            IDDatabase database = new IDDatabase(Cfg.APSConnectionString, false);
            database.Open();

            // DETERMINE SELECTED FOLDER ID
            int selectedFolderId = -1;
            string selectedFolderName = string.Empty;
            if (IsPostBack)
            {
                if (Request.Params["FoldersDropDownList"] != null)
                {
                    int.TryParse(Request.Params["FoldersDropDownList"], out selectedFolderId);
                }
            }
            else
            {
                if (Request.Params["FolderId"] != null)
                {
                    int.TryParse(Request.Params["FolderId"], out selectedFolderId);
                }
            }
            // UserId=0 together with the numeric PersCard type asks EditUser.aspx to create a new
            // person in the selected folder.
            Response.Redirect(string.Format("EditUser.aspx?UserId={0}&FolderId={1}&Type={2}", 0, selectedFolderId, (int)PersonalCardTypes.PersCard));

        }

    }
}
