/*
 * Shows and saves an edit form for one folder's name and company data and, for EHS contractor
 * folders, the activities assigned to it. Page_Load runs on every request: it loads the localized
 * texts, checks the server and database state, resolves the user and the folder from the FolderId
 * and ParentFolderId query values, checks rights, and wires labels and click handlers. Field
 * values are filled only on the first request, so edits posted back are kept. Activity edits live
 * in a ViewState list of Link entries that are flagged rather than removed. Save writes the folder
 * first and then replays the flagged entries.
 */
using APS.Translation.Core;
using APS400nAdministrator.Core;
using APS400nAdministrator.Database;
using Foundation;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using APSAdministrator.Mailing;
using Mailer.Core;
using Mailer.Database;

namespace APSWeb
{
    public partial class EditFolderCompanyData : System.Web.UI.Page
    {
        #region Private Members
        /// <summary>
        /// -1 means no usable FolderId arrived, 0 means a new folder created under _parentFolderId,
        /// and a positive value is an existing folder. Page_Load sets it from the query on every
        /// request.
        /// </summary>
        private int _selectedFolderId = -1;
        /// <summary>
        /// Only used when _selectedFolderId is 0. It names the parent of the new folder and the
        /// folder that Cancel and the fallback redirect return to.
        /// </summary>
        private int _parentFolderId = -1;
        /// <summary>
        /// Fields start fresh on every request. Page_Load fills this, and the click handlers read
        /// it because ASP.NET raises them after Load.
        /// </summary>
        private IDPerson _loggedUserData = null;
        /// <summary>
        /// Reloaded from the database on every request, or built from the parent folder for a new
        /// one. Save copies the form values onto it before storing it.
        /// </summary>
        private IDFolder _selectedFolder = null;
        /// <summary>
        /// Texts for this form. The rs fields below hold English defaults that Page_Load overwrites
        /// once both containers are loaded.
        /// </summary>
        private StringsContainer container = new StringsContainer("APSWebPanel", "FolderCompany", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);
        /// <summary>
        /// Texts shared by many pages, such as the Save, Cancel, Yes and No labels and the server
        /// and database messages.
        /// </summary>
        private StringsContainer generalContainer = new StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);

        private string rsAPSServerIsOffline = "Cannot activate system functions, APS Server is offline.";
        private string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        private string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";
        private string rsSignOut = "sign out";
        private string rsAppTitle = "APS Web Panel";
        private string rsFolderName = "Folder name";
        private string rsFolderNameToolTip = "Set folder name";
        private string rsFolderNameHint = "Folder name";
        private string rsFolderNameError = "Folder name cannot be blank";
        private string rsEditingFolder = "Editing folder \"{0}\"";
        private string rsNewFolder = "New folder";
        private string rsCompanyDataHeader = "Company data";
        private string rsCompanyFlag = "Company flag";
        private string rsCompanyFlagToolTip = "Select if the folder should be considered a company";
        private string rsCompanyFlagSet = "Company";
        private string rsCompanyFlagNotSet = "Not company";
        private string rsName = "Name";
        private string rsNameToolTip = "Set company name";
        private string rsNameHint = "Name";
        private string rsBranch = "Branch";
        private string rsBranchToolTip = "Set company branch";
        private string rsBranchHint = "Branch";
        private string rsField = "Field of activity";
        private string rsFieldToolTip = "Set field of activity of the company";
        private string rsFieldHint = "Field of activity";
        private string rsID = "ID";
        private string rsIDToolTip = "Set company ID number";
        private string rsIDHint = "ID";
        private string rsVAT = "VAT";
        private string rsVATToolTip = "Set company VAT number";
        private string rsVATHint = "VAT";
        private string rsCountry = "Country";
        private string rsCountryToolTip = "Set country";
        private string rsCountryHint = "Country";
        private string rsCity = "City";
        private string rsCityToolTip = "Set city";
        private string rsCityHint = "City";
        private string rsStreet = "Street";
        private string rsStreetToolTip = "Set street";
        private string rsStreetHint = "Street";
        private string rsPostal = "Postal code";
        private string rsPostalToolTip = "Set postal code";
        private string rsPostalHint = "Postal code";
        private string rsNote = "Note";
        private string rsNoteToolTip = "Enter a note";
        private string rsNoteHint = "Note";
        private string rsAdd = "Add";
        private string rsRemove = "Remove";
        private string rsActivities = "Activities";
        private string rsActivitiesToolTip = "Manage activities available for the contractor";
        private string rsUnsavedChangesDlgTitle = "Unsaved changes";
        private string rsUnsavedChangesDlgQuestion = "The form contains unsaved changes. Do you want to save them?";
        private string rsNoMoreActivitiesTitle = "No more activities";
        private string rsNoMoreActivitiesInfo = "There are no more activities you can assign to selected contractor.";
        private string rsNoRightToRemoveActivityDlgTitle = "No right";
        private string rsNoRightToRemoveActivityDlgInfo = "You do not have rights to remove selected activity.";
        private string rsDeleteActivityDlgTitle = "Remove activity";
        private string rsDeleteActivityDlgQuestion = "Do you really want to unassign the activity from the contractor?";
        private string rsSelectActivityDlgTitle = "Select activity";
        private string rsSelectActivityDlgActivity = "Activity";
        private string rsSelectActivityDlgActivityError = "Selecting an activity is mandatory";


        private string rsGeneralError = "General error";
        private string rsSave = "Save";
        private string rsCancel = "Cancel";
        private string rsYes = "Yes";
        private string rsNo = "No";
        private string rsOk = "OK";

        /// <summary>
        /// Assignment entries for the activity list box, kept in ViewState across postbacks. Each
        /// Link carries an activity Id plus Changed and Deleted flags, which Save uses to decide
        /// what to write.
        /// </summary>
        private List<Link> _activities = null;
        #endregion

        #region Page events
        /// <summary>
        /// Order matters here: texts first, then the server and database checks, then the user, the
        /// folder and rights, and only then the controls. Each failed step redirects away, so later
        /// steps can assume the earlier ones passed.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // All three start false, so if reading them throws, the catch below redirects before
            // any false value is acted on.
            bool connected = false, dbVersionSufficient = false, appVersionSufficient = false;
            try
            {
                // Both containers must be loaded before any GetValue call. A failure in any lookup
                // lands in the catch below and sends the user to Default.aspx with the exception
                // text.
                container.Load();
                generalContainer.Load();

                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");

                rsCompanyFlag = container.GetValue("CompanyFlag");
                rsCompanyFlagToolTip = container.GetValue("CompanyFlagToolTip");
                rsCompanyFlagSet = container.GetValue("CompanyFlagSet");
                rsCompanyFlagNotSet = container.GetValue("CompanyFlagNotSet");

                rsName = container.GetValue("Name");
                rsNameToolTip = container.GetValue("NameToolTip");
                rsNameHint = container.GetValue("NameHint");

                rsBranch = container.GetValue("Branch");
                rsBranchToolTip = container.GetValue("BranchToolTip");
                rsBranchHint = container.GetValue("BranchHint");

                rsField = container.GetValue("Field");
                rsFieldToolTip = container.GetValue("FieldToolTip");
                rsFieldHint = container.GetValue("FieldHint");

                rsID = container.GetValue("ID");
                rsIDToolTip = container.GetValue("IDToolTip");
                rsIDHint = container.GetValue("IDHint");

                rsVAT = container.GetValue("VAT");
                rsVATToolTip = container.GetValue("VATToolTip");
                rsVATHint = container.GetValue("VATHint");

                rsCountry = container.GetValue("Country");
                rsCountryToolTip = container.GetValue("CountryToolTip");
                rsCountryHint = container.GetValue("CountryHint");

                rsCity = container.GetValue("City");
                rsCityToolTip = container.GetValue("CityToolTip");
                rsCityHint = container.GetValue("CityHint");

                rsStreet = container.GetValue("Street");
                rsStreetToolTip = container.GetValue("StreetToolTip");
                rsStreetHint = container.GetValue("StreetHint");

                rsPostal = container.GetValue("Postal");
                rsPostalToolTip = container.GetValue("PostalToolTip");
                rsPostalHint = container.GetValue("PostalHint");

                rsNote = container.GetValue("Note");
                rsNoteToolTip = container.GetValue("NoteToolTip");
                rsNoteHint = container.GetValue("NoteHint");

                rsCompanyDataHeader = container.GetValue("CompanyDataHeader");

                rsAdd = container.GetValue("Add");
                rsRemove = container.GetValue("Remove");

                rsActivities = container.GetValue("Activities");
                rsActivitiesToolTip = container.GetValue("ActivitiesToolTip");
                rsNoMoreActivitiesTitle = container.GetValue("NoMoreActivitiesTitle");
                rsNoMoreActivitiesInfo = container.GetValue("NoMoreActivitiesInfo");
                rsNoRightToRemoveActivityDlgTitle = container.GetValue("NoRightToRemoveActivityDlgTitle");
                rsNoRightToRemoveActivityDlgInfo = container.GetValue("NoRightToRemoveActivityDlgInfo");
                rsDeleteActivityDlgTitle = container.GetValue("DeleteActivityDlgTitle");
                rsDeleteActivityDlgQuestion = container.GetValue("DeleteActivityDlgQuestion");
                rsSelectActivityDlgTitle = container.GetValue("SelectActivityDlgTitle");
                rsSelectActivityDlgActivity = container.GetValue("SelectActivityDlgActivity");
                rsSelectActivityDlgActivityError = container.GetValue("SelectActivityDlgActivityError");

                rsEditingFolder = container.GetValue("EditingFolder");
                rsNewFolder = container.GetValue("NewFolder");
                rsFolderName = container.GetValue("FolderName");
                rsFolderNameToolTip = container.GetValue("FolderNameToolTip");
                rsFolderNameHint = container.GetValue("FolderNameHint");
                rsFolderNameError = container.GetValue("FolderNameError");

                rsGeneralError = generalContainer.GetValue("GeneralError");
                rsSave = generalContainer.GetValue("Save");
                rsCancel = generalContainer.GetValue("Cancel");
                rsYes = generalContainer.GetValue("Yes");
                rsNo = generalContainer.GetValue("No");

                rsUnsavedChangesDlgTitle = generalContainer.GetValue("UnsavedChangesDlgTitle");
                rsUnsavedChangesDlgQuestion = generalContainer.GetValue("UnsavedChangesDlgQuestion");
            }
            catch (Exception ex)
            {
                // The return keeps the rest of the load from running with half-loaded texts.
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            try
            {
                // Read in a separate try so that a database or server failure also ends in the
                // error page, not in an unhandled exception.
                connected = Foundation.DatabaseCfg.APSServerOnline;
                dbVersionSufficient = DatabaseCfg.GetLltResult().DBVersionSufficient;
                appVersionSufficient = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            // The 84 fills the {0} placeholder of the message, so the page reports that number as
            // the required version.
            if (!dbVersionSufficient)
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinDatabaseVersionFailed, 84), Info.InfoTypes.LowDBVersion);

            if (!appVersionSufficient)
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinAPSServerVersionFailed, 84), Info.InfoTypes.LowDBVersion);

            // Only a warning type is used here, unlike the two version checks above.
            if (!connected)
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", rsAPSServerIsOffline, Info.InfoTypes.Warning);


            // A connection is opened per request. The click handlers open their own, since this
            // local does not outlive Page_Load.
            IDDatabase _database = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
            _database.Open();
            try
            {
                // Resolves the user from the current request. A null result with no exception
                // falls through to the Logout.aspx redirect at the end.
                _loggedUserData = Foundation.App.GetLoggedInUserData(this, _database);
            }
            catch (Exception ex)
            {
                Info.Redirect(Response, Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }

            // Set before any rights checks, because IsAuthorizedUser and the role tests below read
            // LoggedInUser from this object.
            _database.LoggedInUser = _loggedUserData;
            if (_loggedUserData != null)
            {
                // Int32.TryParse writes 0 when parsing fails, so FolderId=abc becomes 0 (new
                // folder mode), while a missing FolderId leaves -1.
                if (Request.Params["FolderId"] != null)
                    Int32.TryParse(Request.Params["FolderId"], out _selectedFolderId);

                if (Request.Params["ParentFolderId"] != null)
                    Int32.TryParse(Request.Params["ParentFolderId"], out _parentFolderId);

                // Response.Redirect ends the current response by default, so no later code runs
                // after any of these redirects.
                if (_selectedFolderId < 0)
                    Response.Redirect("UsersByFolder.aspx");

                // A new folder needs a parent. FolderId=0 with no valid ParentFolderId goes back
                // to the folder list.
                if (_selectedFolderId == 0 && _parentFolderId < 0)
                    Response.Redirect("UsersByFolder.aspx");

                // The whole folder collection is loaded once. It serves the lookups below and the
                // rights and EHS-subtree checks that take it as an argument.
                IDFolderCollection folders = _database.LoadIDStromCollection();
                try
                {
                    // Single throws when no folder, or more than one, has the Id. The empty catch
                    // turns both cases into a null _selectedFolder, so for Id 0 the page continues
                    // in new folder mode.
                    _selectedFolder = folders.Cast<IDFolder>().Single(x => x.Id == _selectedFolderId);
                }
                catch
                {
                }

                // A positive Id that matched no folder is rejected here.
                if (_selectedFolder == null && _selectedFolderId != 0)
                    Response.Redirect("UsersByFolder.aspx");

                if (_selectedFolder != null)
                {
                    // Editing an existing folder needs the user to be authorized for that folder
                    // within the loaded collection.
                    if (!_database.IsAuthorizedUser(_database.LoggedInUser, _selectedFolder, folders))
                        Response.Redirect("UsersByFolder.aspx");
                }
                else
                {
                    // New folder branch: rights are checked against the parent, since the new
                    // folder does not exist yet.
                    IDFolder parentFolder = null;
                    try
                    {
                        parentFolder = folders.Cast<IDFolder>().Single(x => x.Id == _parentFolderId);
                    }
                    catch
                    {
                    }

                    // Same lookup pattern as above: a ParentFolderId with no match reaches this
                    // check with parentFolder still null.
                    if (!_database.IsAuthorizedUser(_database.LoggedInUser, parentFolder, folders))
                        Response.Redirect("UsersByFolder.aspx");

                    // Tests whether the parent sits below the folder stored in the
                    // EHSContractorsRoot setting, which defaults to 0 when absent.
                    bool isEHSSubfolder = folders.IsEHSSubFolder(_parentFolderId, (int)_database.ReadPromennaValue("EHSContractorsRoot", 0));
                    // Creating a folder needs administrator or global user administrator rights.
                    // An EHS manager may create one only inside the EHS contractors subtree.
                    if (!(_database.LoggedInUser.IsAdministrator() || _database.LoggedInUser.IsGlobalUserAdministrator || (isEHSSubfolder && _database.LoggedInUser.IsEHSManager)))
                        Response.Redirect("UsersByFolder.aspx");

                    // The new object is built from the parent and is not stored until Save.
                    _selectedFolder = new IDFolder(parentFolder);
                }

                // Navigation, head and menu markup are rebuilt on every request, postbacks
                // included.
                TopNavBar.Text = CommonResources.GetTopNavBar(_loggedUserData.ToString(), rsSignOut, CommonResources.ApplicationDisplayName(), true);
                HeadContent.Text = CommonResources.GetHeadContent(rsAppTitle);

                List<Foundation.MenuItem> menuItems = CommonResources.GetMenuItems();
                MobileNavbar.Text = CommonResources.GetMobileNavBar(menuItems, CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()), true);
                SideNavBar.Text = CommonResources.GetSideNavBar(menuItems, true);

                // rsNewFolder has no placeholder, so the folder name is passed but only used by
                // rsEditingFolder. Example: the name Acme shows as Editing folder "Acme".
                MainHeading.Text = CommonResources.GetHeading(string.Format(_selectedFolderId == 0 ? rsNewFolder : rsEditingFolder, _selectedFolder.Name), 4, false);

                // Decides whether the activities row is shown. EHS must be enabled, the user must
                // hold an EHS or administrator role, and the folder must lie under the contractors
                // root. For a new folder the parent is tested, since the folder has no Id yet.
                bool isEHSContractorFolder = false;
                if (Cfg.EHSEnabled)
                {
                    if (_database.LoggedInUser.IsEHSAdministrator || _database.LoggedInUser.IsEHSManager || _database.LoggedInUser.IsAdministrator())
                    {
                        if (folders.IsEHSSubFolder(_selectedFolderId == 0 ? _parentFolderId : _selectedFolderId, (int)_database.ReadPromennaValue("EHSContractorsRoot", 0)))
                        {
                            isEHSContractorFolder = true;
                        }
                    }
                }

                // assigned activities
                if (_activities == null)
                    _activities = (List<Link>)ViewState["Activities"];
                // On the first request ViewState holds no list, so an empty one is created. On
                // postbacks the list restored from ViewState keeps any unsaved activity edits.
                if (_activities == null)
                    _activities = new List<Link>();
                // load activities for display
                if (!IsPostBack)
                {
                    // The setting defaults to 1 when absent. A hidden row is styled "hide"; its text
                    // box is filled all the same, so Save writes the stored name back.
                    if ((Availability)(int)_database.ReadPromennaValue("WebAWP_EF_Name", 1) == Availability.Hidden)
                        companyNameRow.Attributes["class"] = "hide";
                    tbName.Text = _selectedFolder.CompanyName;

                    // Same Availability setting pattern as the name row. Hiding the row only
                    // changes its CSS class; the checkbox is still filled and posted.
                    if ((Availability)(int)_database.ReadPromennaValue("WebAWP_EF_Checkbox", 1) == Availability.Hidden)
                        companyCheckboxRow.Attributes["class"] = "hide";

                    // Fields are filled only on the first request. On a postback the text boxes
                    // keep what the user posted, and Save reads those values.
                    tbFolderName.Text = _selectedFolder.Name;

                    chbCompanyFlag.Checked = _selectedFolder.CompanyFolder;
                    // Label text matches the checkbox state. The onchange script wired below
                    // receives both texts so it can switch them in the browser.
                    lbChbCompanyFlagValue.InnerHtml = _selectedFolder.CompanyFolder ? rsCompanyFlagSet : rsCompanyFlagNotSet;

                    tbBranch.Text = _selectedFolder.CompanyBranch;
                    tbField.Text = _selectedFolder.CompanyFieldOfActivity;
                    tbID.Text = _selectedFolder.CompanyId;
                    tbVAT.Text = _selectedFolder.CompanyVatId;
                    tbCountry.Text = _selectedFolder.CompanyCountry;
                    tbCity.Text = _selectedFolder.CompanyCity;
                    tbStreet.Text = _selectedFolder.CompanyStreet;
                    tbPostal.Text = _selectedFolder.CompanyPostalCode;
                    tbNote.InnerText = _selectedFolder.CompanyNote;

                    // A new folder (Id 0) has no stored assignments, so it skips this loading
                    // step.
                    if (_selectedFolderId > 0)
                    {
                        // The loaded links are stored in ViewState right away, so postbacks work
                        // on the same list. Save later drops any entry not flagged Changed, so
                        // these loaded assignments are not written again unless edited.
                        _activities = _database.EHSWork_UzelLoad_idUzel(_selectedFolderId);
                        ViewState["Activities"] = _activities;
                        foreach (Link link in _activities)
                        {
                            // Each assignment needs its activity record loaded to get a display
                            // name. The list box item value is the activity Id as text, which the
                            // Remove handler matches against.
                            EHSWork currentWork = _database.EHSWorkLoad(link.Id);
                            ListItem newItem = new ListItem();
                            newItem.Value = currentWork.Id.ToString();
                            newItem.Text = currentWork.Name;
                            lbActivity.Items.Add(newItem);
                        }
                    }

                    // if folder is new and if is subfolder of EHS Contractors
                    if (_selectedFolderId == 0 && isEHSContractorFolder && _database.Version >67)
                    {
                        // For a new contractor folder on a database version above 67, every
                        // activity marked AssignAutomatically is preassigned.
                        List<int> work_ids = _database.EHSWorkGetIdList(false);
                        foreach (int work_id in work_ids)
                        {
                            EHSWork currentWork = _database.EHSWorkLoad(work_id);
                            if (currentWork.AssignAutomatically)
                            {
                                _activities.Add(new Link(currentWork.Id));
                                // Flagged Changed so that Save writes the assignment. Without the
                                // flag Save would treat the entry as already stored and drop it.
                                _activities.Last().Changed = true;
                                ListItem newItem = new ListItem();
                                newItem.Value = currentWork.Id.ToString();
                                newItem.Text = currentWork.Name;
                                lbActivity.Items.Add(newItem);
                            }
                            ViewState["Activities"] = _activities;
                        }
                    }
                }

                // Labels, placeholders and onchange scripts are attached on every request, because
                // ASP.NET does not keep controls added to placeholders across postbacks.
                ltFolderName.Text = rsFolderName;
                Label lblFolderName = CommonResources.GetLabelWithTooltip(rsFolderName, rsFolderNameToolTip);
                phFolderName.Controls.Add(lblFolderName);
                tbFolderName.Attributes.Add("placeholder", rsFolderNameHint);
                // Each onchange call names the box and its own hpXxxChanged hidden field. The same
                // pattern repeats for every company field below.
                tbFolderName.Attributes.Add("onchange", "ValueChangedTextBox('tbFolderName', 'hpFolderNameChanged');");

                if (isEHSContractorFolder)
                {
                    Label lblActivity = CommonResources.GetLabelWithTooltip(rsActivities, rsActivitiesToolTip);
                    phActivity.Controls.Add(lblActivity);
                    ltActivity.Text = rsActivities;
                    // A size of 3 turns the list box into a multi-row list instead of a dropdown.
                    lbActivity.Attributes["size"] = "3";
                    lbActivity.Attributes["style"] = "height:100%";
                }
                else
                {
                    // Hiding the row only changes its CSS class. The activity buttons still have
                    // handlers wired below.
                    activitiesRow.Attributes["class"] = "hide";
                }

                headingCompanyData.Text = CommonResources.GetHeading(rsCompanyDataHeader, 5, true);

                ltCompanyFlag.Text = rsCompanyFlag;
                Label lblCompanyFlag = CommonResources.GetLabelWithTooltip(rsCompanyFlag, rsCompanyFlagToolTip);
                phCompanyFlag.Controls.Add(lblCompanyFlag);
                // The two texts are passed in not-set, set order, matching the CheckBox state they
                // label.
                chbCompanyFlag.Attributes.Add("onchange", string.Format("ValueChangedCheckBox('chbCompanyFlag', 'hpCompanyFlagChanged', 'lbChbCompanyFlagValue', '{0}', '{1}');", rsCompanyFlagNotSet, rsCompanyFlagSet));

                Label lblName = CommonResources.GetLabelWithTooltip(rsName, rsNameToolTip);
                phNameWithToolTip.Controls.Add(lblName);
                ltName.Text = rsName;
                tbName.Attributes.Add("placeholder", rsNameHint);
                tbName.Attributes.Add("onchange", "ValueChangedTextBox('tbName', 'hpNameChanged');");

                Label lblBranch = CommonResources.GetLabelWithTooltip(rsBranch, rsBranchToolTip);
                phBranchWithToolTip.Controls.Add(lblBranch);
                ltBranch.Text = rsBranch;
                tbBranch.Attributes.Add("placeholder", rsBranchHint);
                tbBranch.Attributes.Add("onchange", "ValueChangedTextBox('tbBranch', 'hpBranchChanged');");

                Label lblField = CommonResources.GetLabelWithTooltip(rsField, rsFieldToolTip);
                phFieldWithToolTip.Controls.Add(lblField);
                ltField.Text = rsField;
                tbField.Attributes.Add("placeholder", rsFieldHint);
                tbField.Attributes.Add("onchange", "ValueChangedTextBox('tbField', 'hpFieldChanged');");

                Label lblID = CommonResources.GetLabelWithTooltip(rsID, rsIDToolTip);
                phIDWithToolTip.Controls.Add(lblID);
                ltID.Text = rsID;
                tbID.Attributes.Add("placeholder", rsIDHint);
                tbID.Attributes.Add("onchange", "ValueChangedTextBox('tbID', 'hpIDChanged');");

                Label lblVAT = CommonResources.GetLabelWithTooltip(rsVAT, rsVATToolTip);
                phVATWithToolTip.Controls.Add(lblVAT);
                ltVAT.Text = rsVAT;
                tbVAT.Attributes.Add("placeholder", rsVATHint);
                tbVAT.Attributes.Add("onchange", "ValueChangedTextBox('tbVAT', 'hpVATChanged');");

                Label lblCountry = CommonResources.GetLabelWithTooltip(rsCountry, rsCountryToolTip);
                phCountryWithToolTip.Controls.Add(lblCountry);
                ltCountry.Text = rsCountry;
                tbCountry.Attributes.Add("placeholder", rsCountryHint);
                tbCountry.Attributes.Add("onchange", "ValueChangedTextBox('tbCountry', 'hpCountryChanged');");

                Label lblCity = CommonResources.GetLabelWithTooltip(rsCity, rsCityToolTip);
                phCityWithToolTip.Controls.Add(lblCity);
                ltCity.Text = rsCity;
                tbCity.Attributes.Add("placeholder", rsCityHint);
                tbCity.Attributes.Add("onchange", "ValueChangedTextBox('tbCity', 'hpCityChanged');");

                Label lblStreet = CommonResources.GetLabelWithTooltip(rsStreet, rsStreetToolTip);
                phStreetWithToolTip.Controls.Add(lblStreet);
                ltStreet.Text = rsStreet;
                tbStreet.Attributes.Add("placeholder", rsStreetHint);
                tbStreet.Attributes.Add("onchange", "ValueChangedTextBox('tbStreet', 'hpStreetChanged');");

                Label lblPostal = CommonResources.GetLabelWithTooltip(rsPostal, rsPostalToolTip);
                phPostalWithToolTip.Controls.Add(lblPostal);
                ltPostal.Text = rsPostal;
                tbPostal.Attributes.Add("placeholder", rsPostalHint);
                tbPostal.Attributes.Add("onchange", "ValueChangedTextBox('tbPostal', 'hpPostalChanged');");

                Label lblNote = CommonResources.GetLabelWithTooltip(rsNote, rsNoteToolTip);
                phNoteWithToolTip.Controls.Add(lblNote);
                ltNote.Text = rsNote;
                tbNote.Attributes.Add("placeholder", rsNoteHint);
                tbNote.Attributes.Add("onchange", "ValueChangedTextBox('tbNote', 'hpNoteChanged');");

                saveButton.Text = rsSave;
                // Handlers must be attached on every request, postbacks included. ASP.NET raises
                // click events after Load, so a handler attached only on the first request would
                // never fire.
                saveButton.Click += new EventHandler(SaveButton_Click);

                cancelButton.Text = rsCancel;
                cancelButton.Click += new EventHandler(CancelButton_Click);

                addActivityButton.Text = rsAdd;
                addActivityButton.Click += new EventHandler(AddActivityButton_Click);

                removeActivityButton.Text = rsRemove;
                removeActivityButton.Click += new EventHandler(RemoveActivityButton_Click);

                // The dialog title goes into the element's Title attribute. The question text is
                // wrapped in a paragraph tag.
                UnsavedChangesDlg.Attributes["Title"] = rsUnsavedChangesDlgTitle;
                UnsavedChangesDlgLabel.Text = "<p>" + rsUnsavedChangesDlgQuestion + "</p>";
                UnsavedChangesDlgButtonYes.Text = rsYes;
                UnsavedChangesDlgButtonNo.Text = rsNo;

                UnsavedChangesDlgButtonNo.Click += new EventHandler(UnsavedChangesDlgButtonNo_Click);
                UnsavedChangesDlgButtonYes.Click += new EventHandler(UnsavedChangesDlgButtonYes_Click);

                NoMoreActivitiesDlg.Attributes["Title"] = rsNoMoreActivitiesTitle;
                NoMoreActivitiesDlgLabel.Text = "<p>" + rsNoMoreActivitiesInfo + "</p>";

                // The two information dialogs get only OK texts. Their buttons have no server
                // handlers wired here.
                NoMoreActivitiesDlgOK.Text = rsOk;

                NoRightToRemoveActivityDlg.Attributes["Title"] = rsNoRightToRemoveActivityDlgTitle;
                NoRightToRemoveActivityDlgLabel.Text = "<p>" + rsNoRightToRemoveActivityDlgInfo + "</p>";

                NoRightToRemoveActivityDlgOK.Text = rsOk;

                DeleteActivityDlg.Attributes["Title"] = rsDeleteActivityDlgTitle;
                ltDeleteActivity.Text = rsDeleteActivityDlgQuestion;
                DeleteActivityDlgYes.Text = rsYes;
                DeleteActivityDlgYes.Click += new EventHandler(DeleteActivityDlgYes_Click);

                DeleteActivityDlgNo.Text = rsNo;
                DeleteActivityDlgNo.Click += new EventHandler(DeleteActivityDlgNo_Click);

                SelectActivityDlg.Attributes["Title"] = rsSelectActivityDlgTitle;
                ltSelectActivityDlg.Text = rsSelectActivityDlgActivity;
                SelectActivityDlgSave.Text = rsSave;
                SelectActivityDlgSave.Click += new EventHandler(SelectActivityDlgSave_Click);
                SelectActivityDlgCancel.Text = rsCancel;
                SelectActivityDlgCancel.Click += new EventHandler(SelectActivityDlgCancel_Click);

                // The successful path ends here, so the Logout redirect below runs only when no
                // user was resolved.
                return;
            }
            Response.Redirect("Logout.aspx");
        }

        #endregion

        #region Dialogs events
        /// <summary>
        /// Clears the show flag so the selection dialog is not shown again on the next render. No
        /// activity state changes.
        /// </summary>
        private void SelectActivityDlgCancel_Click(object sender, EventArgs e)
        {
            hpShowSelectActivityDlg.Value = "false";
        }

        /// <summary>
        /// Adds a new assignment or retargets an existing one from the dropdown choice.
        /// hpSelectActivityDlgSelectedActivity holds "0" for a new entry, or the Id of the entry
        /// being changed.
        /// </summary>
        private void SelectActivityDlgSave_Click(object sender, EventArgs e)
        {
            // A SelectedIndex below 0 means nothing was chosen. The error label is shown and the
            // dialog flag stays as it was.
            if (ddlSelectActivityDlg.SelectedIndex < 0)
            {
                lblSelectActivityDlgActivityError.Text = rsSelectActivityDlgActivityError;
                lblSelectActivityDlgActivityError.CssClass = "error";
                return;
            }
            else
            {
                lblSelectActivityDlgActivityError.CssClass = "hide";
            }
            Link currentActivity = null;
            // "0" is the value AddActivityButton_Click writes before opening the dialog.
            if (hpSelectActivityDlgSelectedActivity.Value == "0")
            {
                // new
                currentActivity = new Link();
                _activities.Add(currentActivity);
            }
            else
            {
                // Single throws if no entry, or more than one, has that Id as text. This includes
                // a removed-then-added Id that appears twice in the list.
                currentActivity = _activities.Single(x => x.Id.ToString() == hpSelectActivityDlgSelectedActivity.Value);
            }
            // Setting the Id after adding it to the list still updates the stored entry, because
            // the list holds the same Link object.
            currentActivity.Id = Int32.Parse(ddlSelectActivityDlg.SelectedValue);

            ListItem newItem = new ListItem();
            newItem.Text = ddlSelectActivityDlg.SelectedItem.Text;
            newItem.Value = currentActivity.Id.ToString();
            // Only new entries get a list box row here. Retargeting an existing entry leaves the
            // list box row unchanged.
            if (hpSelectActivityDlgSelectedActivity.Value == "0")
            {
                lbActivity.Items.Add(newItem);
            }

            // Written back to ViewState so the change survives the postback. hpValuesChanged is
            // set so the unsaved-changes prompt can fire.
            ViewState["Activities"] = _activities;
            hpValuesChanged.Value = "true";
            hpShowSelectActivityDlg.Value = "false";
        }

        /// <summary>
        /// Nothing to undo: declining only leaves the hidden field holding the Id until it is next
        /// overwritten.
        /// </summary>
        private void DeleteActivityDlgNo_Click(object sender, EventArgs e)
        {
            
        }
        private void DeleteActivityDlgYes_Click(object sender, EventArgs e)
        {
            // The Id comes from the hidden field set by Remove. Only the listed entry is taken: one
            // removed before and added again stays flagged beside it. The entry is flagged, not
            // removed, so Save can delete the stored assignment.
            _activities.Single(x => x.Id.ToString() == hpSelectActivityDlgSelectedActivity.Value && !x.Deleted).Deleted = true;
            // Removes the row the user selected, which is the row RemoveActivityButton_Click
            // checked rights for.
            lbActivity.Items.Remove(lbActivity.SelectedItem);
            ViewState["Activities"] = _activities;
            // Marks the form dirty, because the deletion is only written when Save runs.
            hpValuesChanged.Value = "true";
        }
        #endregion

        #region Button Events
        /// <summary>
        /// Checks whether the user may remove the selected activity. Depending on the result, it
        /// raises either the confirmation dialog or the no-right dialog.
        /// </summary>
        private void RemoveActivityButton_Click(object sender, EventArgs e)
        {
            if (lbActivity.SelectedItem != null)
            {
                // Find returns the first entry whose Id text matches the selected value. An Id
                // that was removed and added again appears twice, and the earlier, deleted one
                // comes first.
                Link actualActivity = _activities.Find(r => r.Id.ToString() == lbActivity.SelectedValue);

                IDDatabase _database = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
                _database.Open();
                _database.LoggedInUser = _loggedUserData;
                bool found = false;
                // EHS administrators and administrators may remove any activity without a
                // permission lookup.
                if (_database.LoggedInUser.IsEHSAdministrator || _database.LoggedInUser.IsAdministrator())
                {
                    // administrators have all rights
                    found = true;
                }
                else if (_database.LoggedInUser.IsEHSManager)
                {
                    // An EHS manager may remove an activity only if one of their request
                    // permissions names it. The loop stops at the first match. Other users fall
                    // through with found still false.
                    List<int> perm_ids = _database.EHSRequestPermissionGetIdList_idOsoba(_loggedUserData.Id, false, true);
                    foreach (int perm_id in perm_ids)
                    {
                        EHSRequestPermission perm = _database.EHSRequestPermissionLoad(perm_id);
                        if (perm.Id_EHSWork == actualActivity.Id)
                        {
                            found = true;
                            break;
                        }
                    }
                }

                // The Id is handed to DeleteActivityDlgYes_Click through the same hidden field
                // that the select dialog uses, so that handler knows which entry to flag.
                if (found)
                {
                    hpSelectActivityDlgSelectedActivity.Value = actualActivity.Id.ToString();
                    hpShowDeleteActivityDlg.Value = "true";
                }
                else
                {
                    hpShowNoRightToRemoveActivityDlg.Value = "true";
                }
            }
        }
        /// <summary>
        /// Builds the list of activities the user may still assign and opens the select dialog, or
        /// the no-more dialog if none remain.
        /// </summary>
        private void AddActivityButton_Click(object sender, EventArgs e)
        {
            IDDatabase _database = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
            _database.Open();
            _database.LoggedInUser = _loggedUserData;

            // Entries flagged Deleted are not counted, so an activity removed in this session can
            // be picked again.
            List<int> currentWorks = new List<int>();
            foreach (Link Activity in _activities)
            {
                if (!Activity.Deleted)
                {
                    currentWorks.Add(Activity.Id);
                }
            }

            // load available works
            List<EHSWork> availableWorks = new List<EHSWork>();
            List<int> ehsWorks = new List<int>();
            // Administrators may pick from every activity. EHS managers may pick only activities
            // named by their own request permissions. Any other user gets an empty list and sees
            // the no-more dialog.
            if (_database.LoggedInUser.IsEHSAdministrator || _database.LoggedInUser.IsAdministrator())
            {
                // administrator
                ehsWorks = _database.EHSWorkGetIdList(false);
            }
            else if (_database.LoggedInUser.IsEHSManager)
            {
                // EHS manager
                List<int> perm_ids = _database.EHSRequestPermissionGetIdList_idOsoba(_loggedUserData.Id, false, true);
                foreach (int perm_id in perm_ids)
                {
                    EHSRequestPermission perm = _database.EHSRequestPermissionLoad(perm_id);
                    ehsWorks.Add(perm.Id_EHSWork);
                }
            }

            // Example: the user may assign activities 3, 5 and 7, and 5 is already assigned. The
            // dialog then offers 3 and 7.
            foreach (int ehsWork in ehsWorks)
            {
                if (!currentWorks.Contains(ehsWork))
                {
                    availableWorks.Add(_database.EHSWorkLoad(ehsWork));
                }
            }

            // Returns before the dropdown is touched, so the earlier dropdown contents stay as
            // they were.
            if (availableWorks.Count == 0)
            {
                hpShowNoMoreActivitiesDlg.Value = "true";
                return;
            }

            ddlSelectActivityDlg.Items.Clear();
            foreach (EHSWork availableItem in availableWorks)
            {
                ddlSelectActivityDlg.Items.Add(new ListItem(availableItem.Name, availableItem.Id.ToString()));
            }

            // "0" tells SelectActivityDlgSave_Click to create a new entry instead of editing one.
            hpSelectActivityDlgSelectedActivity.Value = "0";
            hpShowSelectActivityDlg.Value = "true";
        }

        /// <summary>
        /// Saves first and leaves the page only if Save succeeded. A failed validation keeps the
        /// user on the form with the error shown.
        /// </summary>
        private void UnsavedChangesDlgButtonYes_Click(object sender, EventArgs e)
        {
            if (Save())
                Response.Redirect(LocalRedirectAddress(hpRedirectAddress.Value));
        }

        /// <summary>
        /// Leaves without saving. The target still passes through LocalRedirectAddress.
        /// </summary>
        private void UnsavedChangesDlgButtonNo_Click(object sender, EventArgs e)
        {
            Response.Redirect(LocalRedirectAddress(hpRedirectAddress.Value));
        }

        /// <summary>
        /// Accepts the posted address only if it stays on this site. Anything else is replaced by
        /// the folder list for the current folder, or for the parent of a new folder.
        /// </summary>
        private string LocalRedirectAddress(string address)
        {
            Uri uri;
            // Empty addresses, addresses with control characters such as a line break, and
            // unparsable addresses all go straight to the fallback.
            if (!string.IsNullOrEmpty(address) && !address.Any(char.IsControl) && Uri.TryCreate(address, UriKind.RelativeOrAbsolute, out uri))
            {
                if (!uri.IsAbsoluteUri)
                {
                    // A relative address starting with "//" or containing a backslash is refused,
                    // because browsers can read such paths as another host.
                    if (!address.StartsWith("//") && !address.Contains("\\"))
                        return address;
                }
                else if ((uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && string.Equals(uri.Authority, Request.Url.Authority, StringComparison.OrdinalIgnoreCase))
                {
                    // An absolute address is kept only for http or https on the same authority.
                    // Authority includes the port, so the same host on a different port falls
                    // back.
                    return address;
                }
            }
            // Example: with _selectedFolderId 0 and _parentFolderId 12, the fallback is
            // UsersByFolder.aspx?FolderId=12.
            return string.Format("UsersByFolder.aspx?FolderId={0}", _selectedFolderId == 0 ? _parentFolderId : _selectedFolderId);
        }

        /// <summary>
        /// Discards the form and returns to the list. For a new folder, which has no Id, the parent
        /// folder is used.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            Response.Redirect(string.Format("UsersByFolder.aspx?FolderId={0}", _selectedFolderId == 0 ? _parentFolderId : _selectedFolderId));
        }

        /// <summary>
        /// Unlike Cancel, the return target is the Id of the saved folder object, not the ids from
        /// the query.
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            if (Save())
                Response.Redirect(string.Format("UsersByFolder.aspx?FolderId={0}", _selectedFolder.Id));
        }

        /// <summary>
        /// Validates the folder name, stores the folder and then applies the activity edits. It
        /// returns false only when the name is blank, before anything is written.
        /// </summary>
        private bool Save()
        {
            // Whitespace-only names count as blank. The error label is shown through its CSS class
            // and hidden again once the name is valid.
            if (string.IsNullOrWhiteSpace(tbFolderName.Text))
            {
                lblFolderNameError.Text = rsFolderNameError;
                lblFolderNameError.CssClass = "error";
                return false;
            }
            else
            {
                lblFolderNameError.CssClass = "hide";
            }

            // Opened here because the connection used in Page_Load is local to that method.
            IDDatabase _database = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
            _database.Open();
            _database.LoggedInUser = _loggedUserData;

            // company data
            _selectedFolder.Name = tbFolderName.Text;
            _selectedFolder.CompanyFolder = chbCompanyFlag.Checked;
            _selectedFolder.CompanyName = tbName.Text;
            _selectedFolder.CompanyBranch = tbBranch.Text;
            _selectedFolder.CompanyFieldOfActivity = tbField.Text;
            _selectedFolder.CompanyId = tbID.Text;
            _selectedFolder.CompanyVatId = tbVAT.Text;
            _selectedFolder.CompanyCountry = tbCountry.Text;
            _selectedFolder.CompanyCity = tbCity.Text;
            _selectedFolder.CompanyStreet = tbStreet.Text;
            _selectedFolder.CompanyPostalCode = tbPostal.Text;
            _selectedFolder.CompanyNote = tbNote.InnerText;
            // The folder is saved before the activity links, because those links use
            // _selectedFolder.Id.
            _database.SaveIDStromItem(_selectedFolder);

            // Walks backwards so that RemoveAt does not shift entries that have not been visited
            // yet.
            for (int i = _activities.Count - 1; i >= 0; i--)
            {
                if (_activities[i].Changed)
                {
                    if (_activities[i].Deleted)
                    {
                        // A deleted entry is dropped when a live entry with the same Id is also
                        // present, so the activity stays assigned. Example: entries 5 (Changed,
                        // Deleted) and 5 (Changed, live) leave only the live one, which is then
                        // saved.
                        if (_activities.Find(x => x.Id == _activities[i].Id && !x.Deleted) != null)
                        {
                            _activities.RemoveAt(i);
                        }
                    }
                }
                else
                {
                    // Entries never flagged Changed were loaded from the database as they are, so
                    // nothing is written for them.
                    _activities.RemoveAt(i);
                }
            }

            // The remaining entries are written one by one: live ones are saved as links to this
            // folder, and deleted ones have their link removed.
            foreach (Link Activity in _activities)
            {
                if (!Activity.Deleted)
                    _database.EHSWork_UzelSave(Activity.Id, _selectedFolder.Id);
                else
                    _database.EHSWork_UzelDelete(Activity.Id, _selectedFolder.Id);
            }


            // The pruned _activities list is not written back to ViewState, because every caller
            // leaves the page after a successful Save.
            return true;
        }
        #endregion

    }
}
