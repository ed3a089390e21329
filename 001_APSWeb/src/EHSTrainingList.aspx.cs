/*
 * Builds a page that lists the people of one chosen folder with how long each holds one chosen EHS
 * training, and links each row to the editor for that person's training record. Page_Load does
 * everything in a fixed order. It loads localized strings, checks the server and database state,
 * reads the selected folder and training from the posted dropdowns or the query string, then loads
 * the logged-in user. For that user it builds an indented folder tree limited to the EHS
 * contractors root and a list of trainings the user trains, and renders both as auto-postback
 * dropdowns. When both selections are valid it emits one responsive row per person, adding each
 * piece as a Literal or DropDownList to MainContent in the order the markup must appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using APS400nAdministrator.Core;
using APS400nAdministrator.Database;
using APS.Translation.Core;

namespace APSWeb
{
    /// <summary>
    /// Web Forms page whose protected Literal and PlaceHolder fields are filled by Page_Load, its
    /// only member with logic.
    /// </summary>
    public class EHSTrainingList : System.Web.UI.Page
    {
        /// <summary>
        /// The head, navigation and heading literals get prebuilt HTML from
        /// Foundation.CommonResources once a logged-in user is found, and MainContent gets every
        /// control of the list itself.
        /// </summary>
        protected Literal HeadContent;
        protected Literal MobileNavbar;
        protected Literal TopNavBar;
        protected Literal SideNavBar;
        protected Literal MainHeading;
        protected PlaceHolder MainContent;

        //Obsahy jazykových zdrojů
        StringsContainer container = new StringsContainer("APSWebPanel", "AppliedTrainingList", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);
        /// <summary>
        /// Works with the container above to supply localized text: that one holds keys of this
        /// list page, this one holds keys shared across the panel such as Logout and AppTitle. Both
        /// are created with each page instance and must be loaded before GetValue is called.
        /// </summary>
        StringsContainer generalContainer = new StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);



        /// <summary>
        /// English texts used as initial values. Page_Load replaces each one with the value found
        /// by key in one of the two containers, and a failing lookup sends the user to Default.aspx
        /// instead.
        /// </summary>
        private string rsAPSServerIsOffline = "Cannot activate system functions, APS Server is offline.";
        private string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        private string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";
        private string rsSignOut = "sign out";
        private string rsAppTitle = "APS Web Panel";
        private string rsUserQualificationOverview = "Users qualification overview";
        private string rsNoFoldersAvailable = "No folders are accessible for logged user.";
        private string rsFolderTooltip = "Select folder to display users";
        private string rsFolder = "Folder";
        private string rsNoUsersInFolder = "There are no users in the folder.";
        private string rsNoTrainingsAvailable = "Logged user does not have any permission to assign qualifications.";
        private string rsQualificationTooltip = "Select qualification to manage";
        private string rsQualification = "Qualification";
        private string rsListName = "Name";
        private string rsListPersonalNumber = "Nr.";
        private string rsListWorkPlace = "Workplace";
        private string rsListValidTo = "Valid until";
        private string rsEditUser = "Set user qualification";
        private string rsEditVehicle = "Set vehicle qualification";


        /// <summary>
        /// Runs on every request, first load and postback alike, so the dynamic dropdowns are
        /// recreated each time with the same IDs. Their posted values are read from Request.Params
        /// rather than from control state.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // All three flags start false, so a check only passes after the reads below succeed.
            bool apsServerIsOnline = false, dbVersionSufficient = false, apsServerVersionSufficient = false;
            IDDatabase idProjekt;
            IDPerson user;

            try
            {
                // Both containers are loaded before any GetValue call. An exception from loading
                // or from a lookup redirects to Default.aspx with its message and ends the method.
                container.Load();
                generalContainer.Load();

                rsAPSServerIsOffline = this.generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = this.generalContainer.GetValue("MinDatabaseVersionFailed");
                rsMinAPSServerVersionFailed = this.generalContainer.GetValue("MinAPSServerVersionFailed");
                rsSignOut = this.generalContainer.GetValue("Logout");
                rsAppTitle = this.generalContainer.GetValue("AppTitle");

                // Page-specific texts come from container, while the lines above took the shared
                // ones from generalContainer.
                rsUserQualificationOverview = this.container.GetValue("UserQualificationOverview");
                rsNoFoldersAvailable = this.container.GetValue("NoFoldersAvailable");
                rsFolderTooltip = this.container.GetValue("FolderTooltip");
                rsFolder = this.container.GetValue("Folder");
                rsNoUsersInFolder = this.container.GetValue("NoUsersInFolder");
                rsNoTrainingsAvailable = this.container.GetValue("NoTrainingsAvailable");
                rsQualificationTooltip = this.container.GetValue("QualificationTooltip");
                rsQualification = this.container.GetValue("Qualification");
                rsListName = this.container.GetValue("ListName");
                rsListPersonalNumber = this.container.GetValue("ListPersonalNumber");
                rsListWorkPlace = this.container.GetValue("ListWorkPlace");
                rsListValidTo = this.container.GetValue("ListValidTo");
                rsEditUser = this.container.GetValue("EditUser");
                rsEditVehicle = this.container.GetValue("EditVehicle");
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            try
            {
                // Reads the online flag and the two version results. Any exception while reading
                // them redirects to Default.aspx with the error message.
                apsServerIsOnline = Foundation.DatabaseCfg.APSServerOnline;
                dbVersionSufficient = DatabaseCfg.GetLltResult().DBVersionSufficient;
                apsServerVersionSufficient = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            // The database version is checked first, then the server version, then whether the
            // server is online, and each failed check uses its own info type for Info.Redirect.
            if (!dbVersionSufficient)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", String.Format(rsMinDatabaseVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }

            if (!apsServerVersionSufficient)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", String.Format(rsMinAPSServerVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }

            if (!apsServerIsOnline)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", rsAPSServerIsOffline, Info.InfoTypes.Warning);
            }

            // With EHS turned off the page is not shown, and Response.Redirect(string) ends the
            // response, so nothing below runs.
            if (!Cfg.EHSEnabled)
            {
                Response.Redirect("Default.aspx");
            }

            // One opened database object serves every later load and lookup on this request.
            idProjekt = new IDDatabase(Foundation.Cfg.APSConnectionString);
            idProjekt.Open();

            // -1 means nothing is chosen and matches the value of the "---" dropdown items.
            // Int32.TryParse writes 0 when a value is not a number, so a bad value becomes 0
            // rather than -1 and is later treated as a selection.
            int selectedFolderId = -1;
            int selectedTrainingId = -1;

            // On postback the selections come from the posted values of the two auto-postback
            // dropdowns, keyed by their control IDs. On first load they come from the FolderId and
            // TrainingId query parameters, so a link can open the page with both preselected.
            if (IsPostBack)
            {
                if (Request.Params["FoldersDropDownList"] != null)
                    Int32.TryParse(Request.Params["FoldersDropDownList"], out selectedFolderId);

                if (Request.Params["TrainingDropDownList"] != null)
                    Int32.TryParse(Request.Params["TrainingDropDownList"], out selectedTrainingId);
            }
            else
            {
                if (Request.Params["FolderId"] != null)
                    Int32.TryParse(Request.Params["FolderId"], out selectedFolderId);

                if (Request.Params["TrainingId"] != null)
                    Int32.TryParse(Request.Params["TrainingId"], out selectedTrainingId);
            }

            user = null;
            try
            {
                // Looks up the logged-in user through the page. A null result sends the user to
                // Logout.aspx at the end of the method, and an exception sends them to
                // Default.aspx.
                user = Foundation.App.GetLoggedInUserData(Page, idProjekt);
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            if (user != null)
            {
                // Page chrome is built only for a known user: the top bar shows the user's name
                // and the sign-out text, and the same menu items feed both the mobile and the side
                // navigation.
                TopNavBar.Text = Foundation.CommonResources.GetTopNavBar(user.ToString(), rsSignOut, CommonResources.ApplicationDisplayName());
                HeadContent.Text = Foundation.CommonResources.GetHeadContent(rsAppTitle);

                List<Foundation.MenuItem> idMenuItems = CommonResources.GetMenuItems();
                MobileNavbar.Text = Foundation.CommonResources.GetMobileNavBar(idMenuItems, Foundation.CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
                SideNavBar.Text = Foundation.CommonResources.GetSideNavBar(idMenuItems);

                MainHeading.Text = Foundation.CommonResources.GetHeading(rsUserQualificationOverview, 4);

                // Created here so the no-folders and no-trainings messages at the end have a
                // Literal to fill even when no other markup was built.
                Literal litItem = new Literal();

                // folders is a working copy that the tree build empties, foldersForDropdown
                // receives the folders in display order, and trainings collects the qualifications
                // the user may assign.
                List<IDFolder> folders = new List<IDFolder>();
                List<IDFolder> foldersForDropdown = new List<IDFolder>();
                List<EHSTraining> trainings = new List<EHSTraining>();

                try
                {
                    // Copying into a separate list lets the tree build remove entries while
                    // folderCollection stays whole for the IsEHSSubFolder checks below.
                    IDFolderCollection folderCollection = new IDFolderCollection();
                    idProjekt.LoadIDStromCollection(folderCollection);

                    foreach (IDFolder item in folderCollection) folders.Add(item);

                    if (folders.Count > 0)
                    {
                        // The first folder without a parent becomes the root. If no such folder
                        // exists, First throws and the catch below redirects to Default.aspx.
                        IDFolder root = (from a in folders where a.Parent == null select a).First();

                        foldersForDropdown.Add(root);
                        // Removed from the work list so later passes only look for folders still
                        // to be placed.
                        folders.Remove(root);

                        // tabs equals the depth being placed, and each while pass places one more
                        // level. Children inserted during a pass are skipped by the i += inserted
                        // step, so they only get their own children on the next pass.
                        int tabs = 1;
                        while (folders.Count > 0)
                        {
                            // A pass that places nothing leaves folders whose parent is not in
                            // the tree (a second root); they are left out instead of looping on.
                            int remainingBefore = folders.Count;
                            // foldersForDropdown grows inside this loop, so its Count is read
                            // again on each step.
                            for (int i = 0; i < foldersForDropdown.Count; i++)
                            {
                                int inserted = 0;
                                List<IDFolder> temp = new List<IDFolder>();

                                // Walks backwards so RemoveAt does not shift entries that are not
                                // yet checked.
                                for (int j = folders.Count - 1; j >= 0; j--)
                                {
                                    // A folder matches when its parent's Id equals the Id of the
                                    // list entry at i.
                                    if (folders[j].Parent != null && folders[j].Parent.Id == foldersForDropdown[i].Id)
                                    {
                                        temp.Add(folders[j]);
                                        folders.RemoveAt(j);
                                    }
                                }

                                // Sorted descending because each child is inserted at i + 1, which
                                // reverses the order. For children C, A, B the sort gives C, B, A:
                                // C goes in, then B lands before C and A before B, giving A, B, C
                                // directly under their parent.
                                temp = (from a in temp orderby a.Name descending select a).ToList();                            


                                foreach (IDFolder folder in temp)
                                {
                                    // Indents the name by two &nbsp; per level, so a folder two
                                    // levels deep gets four. The name is changed on the loaded
                                    // object itself. HtmlDecode turns the entities into
                                    // non-breaking spaces in the option text later.
                                    for (int j = 0; j < tabs; j++) folder.Name = "&nbsp;&nbsp;" + folder.Name;

                                    // Inserting at i + 1 puts each child right below its parent,
                                    // ahead of any entries that followed the parent.
                                    foldersForDropdown.Insert(i + 1, folder);
                                    inserted++;
                                }
                                // Skips past the children just added, so they are not searched for
                                // their own children in this pass; the next pass does that with
                                // one more level of indentation.
                                i += inserted;
                            }

                            tabs++;
                            if (folders.Count == remainingBefore)
                                break;
                        }
                    }

                    // Sets the database object's logged-in person from a fresh load by the user's
                    // Id, before the folder filtering and trainer lookups below.
                    idProjekt.LoggedInUser = idProjekt.GetIDPerson(user.Id);

                    // Reads the EHS contractors root folder Id from a stored variable, passing 0
                    // as the fallback argument.
                    int parentEHSContractorsRootID = (int)idProjekt.ReadPromennaValue("EHSContractorsRoot", 0);  
                    // Walks backwards so removing entries keeps the remaining indexes valid. The
                    // folders that stay keep their tree order and indentation, and only those that
                    // IsEHSSubFolder accepts for that root remain.
                    for (int i = foldersForDropdown.Count - 1; i >= 0; i--) 
                    { 
                        if (!folderCollection.IsEHSSubFolder(foldersForDropdown[i].Id, parentEHSContractorsRootID))
                        {
                            foldersForDropdown.RemoveAt(i);
                        }
                    }

                    // Gets the Ids of the user's trainer records and loads the training of each.
                    // Nothing removes duplicates, so two trainer records for one training give two
                    // entries.
                    List<int> trainingIds = idProjekt.EHSTrainerGetIdList_idOsoba(user.Id, false, true);
                    foreach (int id in trainingIds)
                    {
                        EHSTrainer trainer = idProjekt.EHSTrainerLoad(id);
                        trainings.Add(idProjekt.EHSTrainingLoad(trainer.Id_EHSTraining));
                    }
                    // Alphabetical by name for the qualification dropdown.
                    trainings = (from x in trainings orderby x.Name select x).ToList();
                }
                catch (Exception ex)
                {
                    Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                    return;
                }

                // The selectors are shown only when the user has at least one allowed folder and
                // at least one training; otherwise the else branch shows a message.
                if (foldersForDropdown.Count > 0 && trainings.Count > 0)
                {
                    litItem = new Literal();
                    // Label column for the folder selector. {0} holds the tooltip and {1} the
                    // label, which appears twice: inside a tooltip span on larger screens and as
                    // plain text on small ones. The markup leaves its row and column divs open for
                    // the dropdown that follows.
                    litItem.Text = String.Format(@"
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
                    MainContent.Controls.Add(litItem);

                    DropDownList ddlFolders = new DropDownList();
                    // This ID is the key read from Request.Params on postback, so the two must
                    // match. AutoPostBack submits the form as soon as the choice changes.
                    ddlFolders.ID = "FoldersDropDownList";
                    ddlFolders.AutoPostBack = true;

                    ListItem defaultListItem = new ListItem();
                    defaultListItem.Text = "---";
                    defaultListItem.Value = "-1";
                    ddlFolders.Items.Add(defaultListItem);
                    // The "---" item is selected when nothing is chosen, and a chosen Id selects
                    // its item in the loop below. An Id that is not in the filtered list leaves
                    // the first item shown.
                    if (selectedFolderId == -1)
                    {
                        ddlFolders.SelectedValue = defaultListItem.Value;
                    }

                    foreach (IDFolder folder in foldersForDropdown)
                    {
                        ListItem listItem = new ListItem();
                        // Decoded so the &nbsp; indentation shows as spaces. Without it, the
                        // entities would show as literal text after the dropdown encodes the
                        // option text.
                        listItem.Text = System.Web.HttpUtility.HtmlDecode(folder.Name);
                        // The option value is the folder Id, which comes back as the posted
                        // FoldersDropDownList value.
                        listItem.Value = folder.Id.ToString();
                        ddlFolders.Items.Add(listItem);

                        if (folder.Id == selectedFolderId)
                        {
                            ddlFolders.SelectedValue = selectedFolderId.ToString();
                        }
                    }

                    MainContent.Controls.Add(ddlFolders);
                    litItem = new Literal();
                    // Closes the divs opened by the label markup around the dropdown and adds an
                    // empty right-hand column on medium and larger screens.
                    litItem.Text = @"
                                    </div>
                                </div>
                                <div class=""large-4 medium-2 hide-for-small columns"">
                                </div>
                            </div>
                                ";
                    MainContent.Controls.Add(litItem);

                    litItem = new Literal();
                    litItem.Text = @"
                        
                                ";
                    MainContent.Controls.Add(litItem);

                    // Uses the same label and open-column markup as the folder selector, filled
                    // with the qualification tooltip and label.
                    litItem.Text = String.Format(@"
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
                                    ", rsQualificationTooltip, rsQualification);
                    MainContent.Controls.Add(litItem);

                    {
                        DropDownList ddlTrainings = new DropDownList();
                        {
                            // Like the folder dropdown, its ID is the Request.Params key read on
                            // postback.
                            ddlTrainings.ID = "TrainingDropDownList";
                            ddlTrainings.AutoPostBack = true;

                            ListItem defaultKeyFilter = new ListItem();
                            defaultKeyFilter.Text = "---";
                            defaultKeyFilter.Value = "-1";
                            ddlTrainings.Items.Add(defaultKeyFilter);
                            if (selectedTrainingId == -1)
                            {
                                ddlTrainings.SelectedValue = defaultKeyFilter.Value;
                            }

                            foreach (EHSTraining training in trainings)
                            {
                                ListItem listItem = new ListItem();
                                // The name is HTML-decoded like the folder names before it goes
                                // into the option text.
                                listItem.Text = System.Web.HttpUtility.HtmlDecode(training.Name);
                                // The option value is the training Id, posted back as
                                // TrainingDropDownList.
                                listItem.Value = training.Id.ToString();
                                ddlTrainings.Items.Add(listItem);

                                if (training.Id == selectedTrainingId)
                                {
                                    ddlTrainings.SelectedValue = selectedTrainingId.ToString();
                                }
                            }

                            MainContent.Controls.Add(ddlTrainings);
                            litItem = new Literal();
                            // Closes the qualification selector's column and row, the same way as
                            // for the folders.
                            litItem.Text = @"
                                    </div>
                                </div>
                                <div class=""large-4 medium-2 hide-for-small columns"">
                                </div>
                            </div>
                                ";
                            MainContent.Controls.Add(litItem);

                            // The people list is built only when both dropdowns hold a real
                            // selection; a bad number parsed to 0 also passes this test.
                            if (selectedFolderId > -1 && selectedTrainingId > -1)
                            {
                                // Both Ids must be among the folders and trainings offered to this
                                // user. For example, a TrainingId in the query string for a
                                // training the user does not train fails here and sends the user
                                // to EHSSetting.aspx.
                                if (foldersForDropdown.Find(f => f.Id == selectedFolderId) != null && trainings.Find(t => t.Id == selectedTrainingId) != null)
                                {
                                    // The folder is loaded again by its Id to get the collection
                                    // of its people.
                                    IDFolder folder = idProjekt.LoadIDStromItem(selectedFolderId);
                                    IDPersonCollection people = idProjekt.LoadIDPersonCollection(folder);

                                    litItem = new Literal();
                                    if (people.Count > 0)
                                    {
                                        // Column headings shown only on large screens; smaller
                                        // screens repeat the labels inside each person's block
                                        // instead.
                                        litItem.Text = String.Format(@"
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
                                ", rsListName, rsListPersonalNumber, rsListWorkPlace, rsListValidTo);

                                        MainContent.Controls.Add(litItem);

                                        // eventRow is flipped before each row, so the first person
                                        // gets row_odd, the second row_even, and so on.
                                        bool eventRow = true;
                                        foreach (IDPerson person in people)
                                        {
                                            // Loads every applied training record of the person
                                            // and picks the first one for the selected training. A
                                            // null result means the person has no record for it
                                            // yet.
                                            List<int> appliedTrainingIds = idProjekt.EHSAppliedTrainingGetIdList_idPerson(false, true, person.Id);
                                            List<EHSAppliedTraining> appliedTrainings = new List<EHSAppliedTraining>();

                                            foreach (int id in appliedTrainingIds)
                                            {
                                                appliedTrainings.Add(idProjekt.EHSAppliedTrainingLoad(id));
                                            }

                                            EHSAppliedTraining appliedTraining = appliedTrainings.Find(x => x.Id_EHSTraining == selectedTrainingId);

                                            eventRow = !eventRow;
                                            litItem = new Literal();
                                            // Writes one person's markup twice: a four-column row
                                            // for large screens, and four label-and-value rows for
                                            // smaller ones. Each cell has a tooltip variant hidden
                                            // on touch devices and a plain one shown on them.
                                            // Every cell links to {12}, which opens
                                            // EditEHSAppliedTraining.aspx to create a record for
                                            // this user and training when none exists, or opens
                                            // the existing record by its Id. {1} shows the
                                            // personal number for a personal card and Family
                                            // otherwise, {10} picks the user or vehicle tooltip
                                            // the same way, and {3} is the short date or "---".
                                            litItem.Text = String.Format(@"
                            <div class=""row show-for-large-up {8}"">
                                <div class=""large-4 hide-for-touch columns"">
                                    <h6>
                                        <span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}"">
                                            <a href=""{12}"">{11}</a>
                                            <a class=""LinkInH5"" href=""{12}"">{0}</a>
                                        </span>
                                    </h6>
                                </div>
                                <div class=""large-4 show-for-touch columns"">
                                    <h6>
                                        <a href=""{12}"">{11}</a>
                                        <a class=""LinkInH5"" href=""{12}"">{0}</a>
                                    </h6>
                                </div>

                                <div class=""large-2 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""{12}"">{1}</a></span></h6>
                                </div>
                                <div class=""large-2 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""{12}"">{1}</a></h6>
                                </div>

                                <div class=""large-3 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""{12}"">{2}</a></span></h6>
                                </div>
                                <div class=""large-3 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""{12}"">{2}</a></h6>
                                </div>

                                <div class=""large-3 hide-for-touch columns"">
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""{12}"">{3}</a></span></h6>
                                </div>
                                <div class=""large-3 show-for-touch columns"">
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
                                    <h6><span data-tooltip aria-haspopup=""true"" data-options=""disable_for_touch:true"" title=""{10}""><a class=""LinkInH5"" href=""{12}"">{3}</a></span></h6>
                                </div>
                                <div class=""medium-6 small-12 show-for-touch columns"">
                                    <h6><a class=""LinkInH5"" href=""{12}"">{3}</a></h6>
                                </div>
                            </div>
                                    ", 
                                            App.GetIDPersonTextInList(person), 
                                            person.PersonalCardType == PersonalCardTypes.PersCard ? person.PersonalNumber : person.Family, 
                                            person.Workplace, 
                                            appliedTraining == null ? "---" : appliedTraining.ValidTo.ToShortDateString(),
                                            rsListName,
                                            rsListPersonalNumber, 
                                            rsListWorkPlace, 
                                            rsListValidTo,
                                            eventRow ? "row_even" : "row_odd", 
                                            person.Id, 
                                            person.PersonalCardType == PersonalCardTypes.PersCard ? rsEditUser : rsEditVehicle,
                                            App.GetIDPersonPictureInList(person),
                                            appliedTraining == null ? String.Format("EditEHSAppliedTraining.aspx?UserId={0}&TrainingId={1}", person.Id, selectedTrainingId) : String.Format("EditEHSAppliedTraining.aspx?AppliedTrainingId={0}", appliedTraining.Id)
                                            );
                                            MainContent.Controls.Add(litItem);
                                        }
                                    }
                                    else
                                    {
                                        // An empty folder gets a heading message instead of the
                                        // list, and the method ends.
                                        litItem = new Literal();
                                        litItem.Text = Foundation.CommonResources.GetHeading(rsNoUsersInFolder, 6);
                                        MainContent.Controls.Add(litItem);
                                        return;
                                    }
                                }
                                else
                                {
                                    Response.Redirect("EHSSetting.aspx");
                                    return;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Folders are checked first, so a user with neither folders nor trainings sees
                    // only the no-folders message. Both messages use the Literal created before
                    // the data load.
                    if (foldersForDropdown.Count == 0)
                    {
                        litItem.Text = Foundation.CommonResources.GetHeading(rsNoFoldersAvailable, 6);
                        MainContent.Controls.Add(litItem);
                        return;
                    }
                    else
                    {
                        litItem.Text = Foundation.CommonResources.GetHeading(rsNoTrainingsAvailable, 6);
                        MainContent.Controls.Add(litItem);
                        return;
                    }
                }
            }
            else
            {
                // Without a logged-in user the page sends the request to Logout.aspx.
                Response.Redirect("Logout.aspx");
            }
        }
    }
}
