/*
 * Drives a Web Forms page where a user creates, views, edits, finishes or deletes an EHS contract,
 * shown to users as a registered visit. Page_Load loads translated texts, checks the server,
 * database, license and EHS settings, resolves the logged user and reads ContractId from the
 * request. It then loads the contract, derives an editing mode from its current status and the
 * user's work permissions, fills the form, and finally switches controls off to match that mode.
 * Members, activities, places and workplaces live in page fields mirrored into ViewState, so
 * dialog handlers can add entries or flag them Deleted across postbacks without writing to the
 * database. Save validates the form and then writes the contract, a status row, the four child
 * lists and the mail notifications, in that order, while UnderColor and RefreshContractors
 * recompute member qualification colours and the allowed member folders whenever activities or
 * members change.
 */
using Foundation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.UI.WebControls;

namespace APSWeb
{
  /// <summary>
  /// Represents the EditEHSContractForm web page.
  /// </summary>
  public partial class EditEHSContract : System.Web.UI.Page
  {
    // *********************************************************************
    // **
    // ** F i e l d s
    // **
    // *********************************************************************

    private APS400nAdministrator.Core.IDPerson                    _loggedUserData;
    /// <summary>
    /// Starts at -1 and is set from the ContractId request value: 0 means a new contract, a
    /// positive value an existing one, and a value still below 0 sends the user back to the
    /// contract list. Handlers use it to tell the new case from the saved one, while Save takes the
    /// ids for child rows from _selectedContract.Id after EHSContractSave.
    /// </summary>
    private int                                                   _selectedContractId = -1;
    /// <summary>
    /// For an existing contract, Page_Load fills its status list and stores in Tag the
    /// EHSContractStatus that counts as current; the editing mode and the ended flag are read from
    /// that Tag. Save overwrites its fields from the form and nulls its child lists before saving
    /// it.
    /// </summary>
    private APS400nAdministrator.Core.EHSContract                 _selectedContract;
    /// <summary>
    /// Each entry is one person on the contract, matched by Id_Person throughout the handlers.
    /// Removal only sets Deleted, so Save can still issue the delete; the list is taken from
    /// ViewState["Members"] on postbacks and written back after each change.
    /// </summary>
    private List   <APS400nAdministrator.Core.EHSContractMember>  _members;
    /// <summary>
    /// Places assigned to the contract, matched by Id; removed entries stay in the list flagged
    /// Deleted so Save can remove their assignment.
    /// </summary>
    private List   <APS400nAdministrator.Core.EHSPlace>           _places;
    /// <summary>
    /// Relationship entries with IdLeft as the EHS work id and IdRight as the contract id; that
    /// orientation is used by every lookup, by the contractor folder filter and by Save.
    /// </summary>
    private List   <APS400nAdministrator.Core.Relationship>       _activities;
    /// <summary>
    /// Relationship entries oriented the other way from _activities: IdLeft is the contract id and
    /// IdRight the attendant workplace id, and the workplace handlers match list items against
    /// IdRight.
    /// </summary>
    private List   <APS400nAdministrator.Core.Relationship>       _workplaces;
    /// <summary>
    /// Set once in Page_Load; it decides which controls are switched off at the end of Page_Load
    /// and guards DeleteDlgButtonYes_Click.
    /// </summary>
    private EditableStatus                                        _editableStatus;
    /// <summary>
    /// True when the current status lies beyond Dispersed; it forces View mode and makes Cancel go
    /// to the history list instead of the active list.
    /// </summary>
    private bool                                                  ended;

    /// <summary>
    /// View switches every input and action off; FullEdit leaves everything on except Finish;
    /// RunningEdit keeps name, dates, place, note and members editable but locks route, activities,
    /// contractor folder and Delete, while Finish stays available.
    /// </summary>
    private enum EditableStatus : int
    {
      View = 0,
      FullEdit = 1,
      RunningEdit = 2,
    }

    // *********************************************************************
    // **
    // ** S t r i n g s   T r a n s l a t i o n
    // **
    // *********************************************************************

    // StringsContainer
    APS.Translation.Core.StringsContainer container = new APS.Translation.Core.StringsContainer("APSWebPanel", "Contract", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);
    /// <summary>
    /// Both containers are created with each page instance but hold nothing until Page_Load calls
    /// Load. The rs fields below hold English defaults, most of which Page_Load replaces through
    /// GetValue lookups in one of these two containers.
    /// </summary>
    APS.Translation.Core.StringsContainer generalContainer = new APS.Translation.Core.StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);

    // General strings
    string rsAPSServerIsOffline = "Cannot activate system functions, APS Server is offline.";
    /// <summary>
    /// The {0} placeholder receives the number Page_Load passes to string.Format when the database
    /// version check fails.
    /// </summary>
    string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
    string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";
    string rsSignOut = "sign out";
    string rsAppTitle = "APS Web Panel";

    // Not-loaded-license strings
    string rsEHSLicenseMissing = "You cannot use these EHS functions. The system is missing the EHS license. Please contact your system contractor.";

    // General strings
    string rsContractNew = "New registered visit";
    string rsContractEdit = "Edit registered visit";
    string rsContractView = "Viewed registered visit";

    // DateStart
    string rsDateStart = "Starting date";
    string rsDateStartToolTip = "Enter the starting date of the registered visit";
    string rsDateStartHint = "Starting date";

    // DateStop
    string rsDateStop = "Ending date";
    string rsDateStopToolTip = "Enter the ending date of the registered visit";
    string rsDateStopHint = "Ending date";

    // dateStartPicker, dateStopPicker errors
    string rsDateStartErrorInvalid = "Entered text is not properly formatted (yyyy/MM/dd)";
    string rsDateStopErrorInvalid = "Entered text is not properly formatted (yyyy/MM/dd)";
    string rsDateStopErrorPast = "The ending date is in the past";
    string rsDateStopErrorBeforeStart = "The term cannot end before its start";

    // Name
    string rsName = "Name";
    string rsNameToolTip = "Enter the name of the registered visit";
    string rsNameHint = "Name";
    string rsNameErrorEmpty = "The registered visit name cannot be blank";

    // Note
    string rsNote = "Note";
    string rsNoteToolTip = "Enter a note";
    string rsNoteHint = "Note";

    // Place
    string rsPlace = "Place";
    string rsPlaceToolTip = "Enter a place";
    string rsPlaceHint = "Place";

    // Members
    string rsMembers = "Members";
    string rsMembersToolTip = "Manage members of the registered visit";

    // Activities
    string rsActivities = "Activities";
    string rsActivitiesToolTip = "Manage activities of the registered visit";
    string rsActivitiesErrorEmpty = "The registered visit requires at least one activity assigned";
    string rsQualified = "Qualified";
    string rsMissingQualifications = "Missing qualifications: ";
    string rsUnableToDoActitities = "Unable to perform activities: ";

    // Workplaces
    string rsWorkplaces = "Workplace";
    string rsWorkplacesToolTip = "Manage attendant workplaces, which will be able to work with the registered visit.\r\nIf there are no workplaces assigned, the registered visit will be available at all workplaces.";

    // Route
    string rsRoute = "Route";
    string rsRouteTooltip = "Select a route, which will be assigned to the members, when they start with their visit.";
    string rsRouteError = "Selecting a route is mandatory";

    // Contractors
    string rsContractor = "Members folder";
    string rsContractorTooltip = "Select a folder for the members of the registered visit";
    string rsContractorError = "Selecting members folder is mandatory";
    
    // Contracting persons
    string rsResponsiblePerson = "Responsible person";
    string rsResponsiblePersonTooltip = "Select a person responsible for the registered visit";
    string rsResponsiblePersonError = "Selecting a responsible person is mandatory";
    
    // AddPersonDlg
    string rsAddPersonDlgTitleNew = "New member";
    string rsAddPersonDlgTitleEdit = "Edit member";
    string rsAddPersonDlgUser = "Member";
    string rsAddPersonDlgFrom = "Valid from";
    string rsAddPersonDlgTo = "Valid to";
    string rsAddPersonDlgNote = "Note";
    string rsPersonNotSelectedError = "Selecting a member is mandatory";

    // DeleteMemberDlg
    string rsDeleteMemberDlgTitle = "Delete member";
    string rsDeleteMemberDlgQuestion = "Do you really want to delete the member of the registered visit?";

    // Places
    string rsPlaces = "Places";
    string rsPlacesDescription = "Resources grouping persons, which are informed about the contract status";

    // Mail log
    string rsMailLog = "Mail log";

    // SelectActivityDlg
    string rsSelectActivityDlgTitle    = "Select activity";
    string rsSelectActivityDlgActivity = "Activity";
    string rsSelectActivityDlgActivityError = "Selecting an activity is mandatory";
    
    // DeleteActivityDlg
    string rsDeleteActivityDlgTitle = "Remove activity";
    string rsDeleteActivityDlgQuestion = "Do you really want to unassign the activity from the registered visit?";
    
    // SelectWorkplaceDlg
    string rsSelectWorkplaceDlgTitle    = "Select attendant workplace";
    string rsSelectWorkplaceDlgWorkplace = "Workplace";
    string rsSelectWorkplaceDlgWorkplaceError = "Selecting a workplace is mandatory";

    // DeleteWorkplaceDlg
    string rsDeleteWorkplaceDlgTitle = "Remove attendant workplace";
    string rsDeleteWorkplaceDlgQuestion = "Do you really want to unassign the attendant workplace from the registered visit?";

    // DeleteDlg
    string rsDeleteDlgTitle = "Delete registered visit";
    string rsDeleteDlgQuestion = "Do you really want to delete the registered visit?";

    // TerminateDlg
    string rsTerminateDlgTitle   = "Finish registered visit";
    string rsTerminateDlgQuestion = "Do you really want to finish the ongoing registered visit?";

    // NoMoreActivitiesDlg
    string rsNoMoreActivitiesTitle = "No more activities";
    string rsNoMoreActivitiesInfo = "There are no more activities you can assign to selected contractor.";

    // Valid until
    string rsValidOnlyUntil = "(valid only until {0})";

    // SelectPlaceDlg
    string rsSelectPlaceHeader = "Select place";
    string rsSelectPlaceMessage = "Select place to assign to contract";

    // RemovePlaceDlg
    string rsRemovePlaceHeader = "Remove place";
    string rsRemovePlaceMessage = "Do you really want to remove the assignment?";

    // NoMorePlacesDlg
    string rsNoMorePlacesHeader = "No places available";
    string rsNoMorePlacesMessage = "There are no more places available to be assigned.";

    // Errors
    string rsGeneralError = "General error";

    // UnsavedChangesDlg
    string rsUnsavedChangesDlgTitle = "Unsaved changes";
    string rsUnsavedChangesDlgQuestion = "The form contains unsaved changes. Do you want to save them?";

    // Buttons
    string rsSave = "Save";
    string rsCancel = "Cancel";

    // Action Buttons
    string rsDelete = "Delete";
    string rsFinish = "Finish";

    // Common buttons
    string rsYes = "Yes";
    string rsNo  = "No";
    string rsOk  = "OK";
    string rsAdd = "Add";
    string rsRemove = "Remove";
    string rsEdit = "Edit";

    // RDT texts ------------------------------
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

    // *********************************************************************
    // **
    // ** M e t h o d s
    // **
    // *********************************************************************

    // Events -------------------------------------------------------------

    protected void Page_Load(object sender, System.EventArgs e)
    {
      // The four flags start false, so each redirect below fires unless the matching check ran and
      // reported success.
      bool serverOnline = false;
      bool dbVersionSufficient = false;
      bool APSServerVersionSufficient = false;
      bool licenseAvailable = false;
      APS400nAdministrator.Database.IDDatabase db;

      // A failure while loading or reading either translation container sends the user to
      // Default.aspx with the exception text and ends Page_Load at once, before any database work.
      try
      {
        // Strings translation
        container.Load();
        // Load has to run before GetValue, since every lookup below reads from the loaded
        // containers.
        generalContainer.Load();
        rsAPSServerIsOffline         = generalContainer.GetValue("APSServerIsOffline");
        rsMinDatabaseVersionFailed   = generalContainer.GetValue("MinDatabaseVersionFailed");
        rsSignOut                    = generalContainer.GetValue("Logout");
        rsAppTitle                   = generalContainer.GetValue("AppTitle");
        rsEHSLicenseMissing          = container.GetValue("EHSLicenseMissing");
        rsContractNew                = container.GetValue("ContractNew");
        rsContractEdit               = container.GetValue("ContractEdit");
        rsContractView               = container.GetValue("ContractView");
        rsDateStart                  = container.GetValue("DateStart");
        rsDateStartToolTip           = container.GetValue("DateStartToolTip");
        rsDateStartHint              = container.GetValue("DateStartHint");
        rsDateStop                   = container.GetValue("DateStop");
        rsDateStopToolTip            = container.GetValue("DateStopToolTip");
        rsDateStopHint               = container.GetValue("DateStopHint");
        rsDateStartErrorInvalid      = container.GetValue("DateStartErrorInvalid");
        rsDateStopErrorInvalid       = container.GetValue("DateStopErrorInvalid");
        rsDateStopErrorPast          = container.GetValue("DateStopErrorPast");
        rsDateStopErrorBeforeStart   = container.GetValue("DateStopErrorBeforeStart");
        rsName                       = container.GetValue("Name");
        rsNameToolTip                = container.GetValue("NameToolTip");
        rsNameHint                   = container.GetValue("NameHint");
        rsNameErrorEmpty             = container.GetValue("NameErrorEmpty");
        rsNote                       = container.GetValue("Note");
        rsNoteToolTip                = container.GetValue("NoteToolTip");
        rsNoteHint                   = container.GetValue("NoteHint");
        rsPlace                      = container.GetValue("Place");
        rsPlaceToolTip               = container.GetValue("PlaceToolTip");
        rsPlaceHint                  = container.GetValue("PlaceHint");
        rsMembers                    = container.GetValue("Members");
        rsMembersToolTip             = container.GetValue("MembersToolTip");
        rsActivities                 = container.GetValue("Activities");
        rsActivitiesToolTip          = container.GetValue("ActivitiesToolTip");
        rsActivitiesErrorEmpty       = container.GetValue("ActivitiesErrorEmpty");
        rsQualified                  = container.GetValue("Qualified");
        rsMissingQualifications      = container.GetValue("MissingQualifications");
        rsUnableToDoActitities       = container.GetValue("UnableToDoActitities");
        rsWorkplaces                 = container.GetValue("Workplaces");
        rsWorkplacesToolTip          = container.GetValue("WorkplacesToolTip");
        rsRoute                      = container.GetValue("Route");
        rsRouteTooltip               = container.GetValue("RouteTooltip");
        rsRouteError                 = container.GetValue("RouteError");
        rsContractor                 = container.GetValue("Contractor");
        rsContractorTooltip          = container.GetValue("ContractorTooltip");
        rsContractorError            = container.GetValue("ContractorError");
        rsResponsiblePerson          = container.GetValue("ResponsiblePerson");
        rsResponsiblePersonTooltip   = container.GetValue("ResponsiblePersonTooltip");
        rsResponsiblePersonError     = container.GetValue("ResponsiblePersonError");
        rsAddPersonDlgTitleNew       = container.GetValue("AddPersonDlgTitleNew");
        rsAddPersonDlgTitleEdit      = container.GetValue("AddPersonDlgTitleEdit");
        rsAddPersonDlgUser           = container.GetValue("AddPersonDlgUser");
        rsAddPersonDlgFrom           = container.GetValue("AddPersonDlgFrom");
        rsAddPersonDlgTo             = container.GetValue("AddPersonDlgTo");
        rsAddPersonDlgNote           = container.GetValue("AddPersonDlgNote");
        rsPersonNotSelectedError     = container.GetValue("PersonNotSelectedError");
        rsDeleteMemberDlgTitle       = container.GetValue("DeleteMemberDlgTitle");
        rsDeleteMemberDlgQuestion    = container.GetValue("DeleteMemberDlgQuestion");
        rsSelectActivityDlgTitle     = container.GetValue("SelectActivityDlgTitle");
        rsSelectActivityDlgActivity  = container.GetValue("SelectActivityDlgActivity");
        rsSelectActivityDlgActivityError = container.GetValue("SelectActivityDlgActivityError");
        rsPlaces                     = container.GetValue("Places");
        rsPlacesDescription          = container.GetValue("PlacesDescription");
        rsMailLog                    = container.GetValue("MailLog");
        rsDeleteActivityDlgTitle     = container.GetValue("DeleteActivityDlgTitle");
        rsDeleteActivityDlgQuestion  = container.GetValue("DeleteActivityDlgQuestion");
        rsSelectWorkplaceDlgTitle    = container.GetValue("SelectWorkplaceDlgTitle");
        rsSelectWorkplaceDlgWorkplace    = container.GetValue("SelectWorkplaceDlgWorkplace");
        rsSelectWorkplaceDlgWorkplaceError = container.GetValue("SelectWorkplaceDlgWorkplaceError");
        rsDeleteWorkplaceDlgTitle    = container.GetValue("DeleteWorkplaceDlgTitle");
        rsDeleteWorkplaceDlgQuestion = container.GetValue("DeleteWorkplaceDlgQuestion");
        rsDeleteDlgTitle             = container.GetValue("DeleteDlgTitle");
        rsDeleteDlgQuestion          = container.GetValue("DeleteDlgQuestion");
        rsTerminateDlgTitle          = container.GetValue("TerminateDlgTitle");
        rsTerminateDlgQuestion       = container.GetValue("TerminateDlgQuestion");
        rsNoMoreActivitiesTitle      = container.GetValue("NoMoreActivitiesTitle");
        rsNoMoreActivitiesInfo       = container.GetValue("NoMoreActivitiesInfo");
        rsValidOnlyUntil             = container.GetValue("ValidOnlyUntil");
        rsSelectPlaceHeader          = container.GetValue("SelectPlaceHeader");
        rsSelectPlaceMessage         = container.GetValue("SelectPlaceMessage");
        rsRemovePlaceHeader          = container.GetValue("RemovePlaceHeader");
        rsRemovePlaceMessage         = container.GetValue("RemovePlaceMessage");
        rsNoMorePlacesHeader         = container.GetValue("NoMorePlacesHeader");
        rsNoMorePlacesMessage        = container.GetValue("NoMorePlacesMessage");
        rsGeneralError               = generalContainer.GetValue("GeneralError");
        rsUnsavedChangesDlgTitle     = generalContainer.GetValue("UnsavedChangesDlgTitle");
        rsUnsavedChangesDlgQuestion  = generalContainer.GetValue("UnsavedChangesDlgQuestion");
        rsSave                       = generalContainer.GetValue("Save");
        rsCancel                     = generalContainer.GetValue("Cancel");
        rsDelete                     = generalContainer.GetValue("Delete");
        rsFinish                     = generalContainer.GetValue("Finish");
        rsYes                        = generalContainer.GetValue("Yes");
        rsNo                         = generalContainer.GetValue("No");
        rsOk                         = generalContainer.GetValue("Ok");
        rsAdd                        = generalContainer.GetValue("Add");
        rsRemove                     = generalContainer.GetValue("Remove");
        rsEdit                       = generalContainer.GetValue("Edit");
        rsRDTDone                    = generalContainer.GetValue("Calendar_Done");
        rsRDTPrev                    = generalContainer.GetValue("Calendar_Previous");
        rsRDTNext                    = generalContainer.GetValue("Calendar_Next");
        rsRDTToday                   = generalContainer.GetValue("Calendar_Today");
        rsRDTJanuary                 = generalContainer.GetValue("January");
        rsRDTFebruary                = generalContainer.GetValue("February");
        rsRDTMarch                   = generalContainer.GetValue("March");
        rsRDTApril                   = generalContainer.GetValue("April");
        rsRDTMay                     = generalContainer.GetValue("May");
        rsRDTJune                    = generalContainer.GetValue("June");
        rsRDTJuly                    = generalContainer.GetValue("July");
        rsRDTAugust                  = generalContainer.GetValue("August");
        rsRDTSeptember               = generalContainer.GetValue("September");
        rsRDTOctober                 = generalContainer.GetValue("October");
        rsRDTNovember                = generalContainer.GetValue("November");
        rsRDTDecember                = generalContainer.GetValue("December");
        rsRDTJan_3l                  = generalContainer.GetValue("January_3l");
        rsRDTFeb_3l                  = generalContainer.GetValue("February_3l");
        rsRDTMar_3l                  = generalContainer.GetValue("March_3l");
        rsRDTApr_3l                  = generalContainer.GetValue("April_3l");
        rsRDTMay_3l                  = generalContainer.GetValue("May_3l");
        rsRDTJun_3l                  = generalContainer.GetValue("June_3l");
        rsRDTJul_3l                  = generalContainer.GetValue("July_3l");
        rsRDTAug_3l                  = generalContainer.GetValue("August_3l");
        rsRDTSep_3l                  = generalContainer.GetValue("September_3l");
        rsRDTOct_3l                  = generalContainer.GetValue("October_3l");
        rsRDTNov_3l                  = generalContainer.GetValue("November_3l");
        rsRDTDec_3l                  = generalContainer.GetValue("December_3l");
        rsRDTMonday                  = generalContainer.GetValue("Monday");
        rsRDTTuesday                 = generalContainer.GetValue("Tuesday");
        rsRDTWednesday               = generalContainer.GetValue("Wednesday");
        rsRDTThursday                = generalContainer.GetValue("Thursday");
        rsRDTFriday                  = generalContainer.GetValue("Friday");
        rsRDTSaturday                = generalContainer.GetValue("Saturday");
        rsRDTSunday                  = generalContainer.GetValue("Sunday");
        rsRDTMon_3l                  = generalContainer.GetValue("Monday_3l");
        rsRDTTue_3l                  = generalContainer.GetValue("Tuesday_3l");
        rsRDTWed_3l                  = generalContainer.GetValue("Wednesday_3l");
        rsRDTThu_3l                  = generalContainer.GetValue("Thursday_3l");
        rsRDTFri_3l                  = generalContainer.GetValue("Friday_3l");
        rsRDTSat_3l                  = generalContainer.GetValue("Saturday_3l");
        rsRDTSun_3l                  = generalContainer.GetValue("Sunday_3l");
        rsRDTMo_2l                   = generalContainer.GetValue("Monday_2l");
        rsRDTTu_2l                   = generalContainer.GetValue("Tuesday_2l");
        rsRDTWe_2l                   = generalContainer.GetValue("Wednesday_2l");
        rsRDTTh_2l                   = generalContainer.GetValue("Thursday_2l");
        rsRDTFr_2l                   = generalContainer.GetValue("Friday_2l");
        rsRDTSa_2l                   = generalContainer.GetValue("Saturday_2l");
        rsRDTSu_2l                   = generalContainer.GetValue("Sunday_2l");
        rsRDTWeek_2l                 = generalContainer.GetValue("Calendar_Week_2l");
      }
      catch (Exception ex)
      {
        Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
        return;
      }

      try
      {
        // GetLltResultEHS is called once per flag, and any exception from these calls is handled
        // like a translation failure: redirect to Default.aspx and return.
        serverOnline = Foundation.DatabaseCfg.APSServerOnline;
        dbVersionSufficient = DatabaseCfg.GetLltResultEHS().DBVersionSufficient;
        APSServerVersionSufficient = DatabaseCfg.GetLltResultEHS().APSServerVersionSufficient;
        licenseAvailable = DatabaseCfg.GetLltResultEHS().LicensesSufficient;
      }
      catch (Exception ex)
      {
        Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
        return;
      }

      if (!dbVersionSufficient)
      {
        Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinDatabaseVersionFailed, 84), Info.InfoTypes.LowDBVersion);
      }

      if (!APSServerVersionSufficient)
      {
        Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinAPSServerVersionFailed, 84), Info.InfoTypes.LowDBVersion);
      }

      if (!serverOnline)
      {
        Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", rsAPSServerIsOffline, Info.InfoTypes.Warning);
      }

      if (!licenseAvailable)
      {
        Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", rsEHSLicenseMissing, Info.InfoTypes.Warning);
      }

      // Response.Redirect with only a URL ends the current response in Web Forms, so with EHS
      // disabled nothing below runs for this request.
      if (!Cfg.EHSEnabled)
      {
        Response.Redirect("Default.aspx");
      }

      // Database connect
      db = new APS400nAdministrator.Database.IDDatabase(Foundation.Cfg.APSConnectionString, false);
      // This connection serves the rest of Page_Load, including the UnderColor calls it is passed
      // to; event handlers that run later open their own connections.
      db.Open();
      try
      {
        // Any exception while resolving the user redirects to Default.aspx; a null result is not
        // treated as an error here but leads to Logout.aspx in the else branch at the end.
        _loggedUserData = Foundation.App.GetLoggedInUserData(this, db);
      }
      catch (Exception ex)
      {
        Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
        return;
      }
      db.LoggedInUser = _loggedUserData;


      if (_loggedUserData != null)
      {
        // Edited contract
        if (Request.Params["ContractId"] != null) int.TryParse(Request.Params["ContractId"], out _selectedContractId);
        // No ContractId leaves -1 and redirects to the list, as does a negative number; a value
        // that int.TryParse cannot read is written as 0 by TryParse, so it opens the empty
        // new-contract form.
        if (_selectedContractId < 0) Response.Redirect("EHSContractList.aspx");

        if (_selectedContractId > 0)
        {
          // For an existing contract the status history is rebuilt from the database, the current
          // status is chosen from it, and the editing mode then follows from that status and the
          // user's permissions.
          _selectedContract = db.EHSContractLoad(_selectedContractId);

          // Load status list
          _selectedContract.Id_EHSContractStatusList = new List<APS400nAdministrator.Core.Link>();
          // Each status row is wrapped in a Link whose Id is the row id and whose Tag is the
          // loaded EHSContractStatus, which the queries below cast back.
          _selectedContract.Id_MemberList = new List<APS400nAdministrator.Core.Link>();
          foreach (int id in db.EHSContractStatusGetIdList_idContract(_selectedContract.Id, false))
          {
            var status = new APS400nAdministrator.Core.Link();
            status.Id = id;
            status.Tag = db.EHSContractStatusLoad(id);
            _selectedContract.Id_EHSContractStatusList.Add(status);
          }
          // Edited rows are skipped, so saving an existing contract never changes which status
          // counts as current. Example: Enqueued written first and Edited later gives the Enqueued
          // time as maxCreated. Max over an empty sequence throws InvalidOperationException, so a
          // contract with only Edited rows stops here.
          DateTime maxCreated = _selectedContract.Id_EHSContractStatusList.Where(x => ((APS400nAdministrator.Core.EHSContractStatus)x.Tag).EHSStatus != APS400nAdministrator.Core.EHSStatuses.Edited).Max(x => ((APS400nAdministrator.Core.EHSContractStatus)x.Tag).DateTime);
          // The first status whose time equals maxCreated becomes the current status held in the
          // contract's Tag.
          _selectedContract.Tag = ((APS400nAdministrator.Core.EHSContractStatus)(_selectedContract.Id_EHSContractStatusList.Where(x => ((APS400nAdministrator.Core.EHSContractStatus)x.Tag).DateTime == maxCreated).First().Tag));


          // Check, if the logged user has permissions for all activities of the contract
          bool pravoAssigned = true;
          // pravoAssigned stays true only if every work id (IdLeft) linked to the contract is
          // among the works for which the logged user holds a permission; one missing work makes
          // it false. With no linked activities it stays true.
          List<APS400nAdministrator.Core.Relationship> relationship = db.EHSWork_ContractLoad_Contract(_selectedContractId);
          List<int> relationshipIdWorks = new List<int>();
          // Returns the ids of the user's permission rows; each row is loaded only to collect its
          // Id_EHSWork.
          List<int> idList_Work = db.EHSRequestPermissionGetIdList_idOsoba(_loggedUserData.Id, false, true);
          foreach (var item in idList_Work)
          {
            APS400nAdministrator.Core.EHSRequestPermission prava = db.EHSRequestPermissionLoad(item);
            relationshipIdWorks.Add(prava.Id_EHSWork);
          }
          foreach (var item in relationship)
          {
            if (!relationshipIdWorks.Contains(item.IdLeft))
            {
              pravoAssigned = false;
              break;
            }
          }

          // EHSStatuses is compared by its ordering: any status placed after Dispersed counts as
          // ended.
          if (((APS400nAdministrator.Core.EHSContractStatus)_selectedContract.Tag).EHSStatus > APS400nAdministrator.Core.EHSStatuses.Dispersed)
          {
            ended = true;
          }
          // Example with all permissions held: Enqueued or earlier gives FullEdit, a status after
          // Enqueued up to Dispersed gives RunningEdit, anything after Dispersed gives View; a
          // missing permission gives View whatever the status.
          if ((ended == false) && (pravoAssigned == true))
          {
            if (((APS400nAdministrator.Core.EHSContractStatus)_selectedContract.Tag).EHSStatus > APS400nAdministrator.Core.EHSStatuses.Enqueued)
            {
              _editableStatus = EditableStatus.RunningEdit;
            }
            else
            {
              _editableStatus = EditableStatus.FullEdit;
            }
          }
          else
          {
            _editableStatus = EditableStatus.View;
          }
          
        }
        else // -> 0
        {
          // New contract: empty child lists and full editing; no status list or Tag is set, and
          // only the existing-contract path reads them.
          _selectedContract = new APS400nAdministrator.Core.EHSContract();
          _selectedContract.Id_MemberList = new System.Collections.Generic.List<APS400nAdministrator.Core.Link>();
          _selectedContract.Id_AttendantWorkplaceList = new System.Collections.Generic.List<APS400nAdministrator.Core.Link>();
          _selectedContract.Id_EHSWorkList = new System.Collections.Generic.List<APS400nAdministrator.Core.Link>();
          _editableStatus = EditableStatus.FullEdit;
        }


        // Navigation bars, head content and menus are rebuilt on every request, postbacks
        // included.
        TopNavBar.Text = Foundation.CommonResources.GetTopNavBar(_loggedUserData.ToString(), rsSignOut, CommonResources.ApplicationDisplayName(), true);
        HeadContent.Text = Foundation.CommonResources.GetHeadContent(rsAppTitle);
        List<Foundation.MenuItem> menus = CommonResources.GetMenuItems();
        MobileNavbar.Text = Foundation.CommonResources.GetMobileNavBar(menus, Foundation.CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
        SideNavBar.Text = Foundation.CommonResources.GetSideNavBar(menus, true);

        // The heading follows both the contract id and the editing mode, as view and edit headings
        // apply only to saved contracts.
        if (_selectedContractId > 0)
        {
          if (_editableStatus == EditableStatus.View)
          {
            MainHeading.Text = Foundation.CommonResources.GetHeading(rsContractView, 4, false);
          }
          else
          {
            MainHeading.Text = Foundation.CommonResources.GetHeading(rsContractEdit, 4, false);
          }
        }
        else
        {
          MainHeading.Text = Foundation.CommonResources.GetHeading(rsContractNew, 4, false);
        }

        // Note tooltip
        Label noteTip = Foundation.CommonResources.GetLabelWithTooltip(rsNote, rsNoteToolTip);
        phNoteWithToolTip.Controls.Add(noteTip);

        // Note
        ltNote.Text = rsNote;
        tbNote.Attributes.Add("placeholder", rsNoteHint);
        // Each input registers a client onchange call that passes its own id and the name of its
        // matching hp...Changed value to ValueChangedTextBox.
        tbNote.Attributes.Add("onchange", "ValueChangedTextBox('tbNote', 'hpNoteChanged');");

        // Name tooltip
        Label nameTip = Foundation.CommonResources.GetLabelWithTooltip(rsName, rsNameToolTip);
        phNameWithToolTip.Controls.Add(nameTip);

        // Name
        ltName.Text = rsName;
        tbName.Attributes.Add("placeholder", rsNameHint);
        tbName.Attributes.Add("onchange", "ValueChangedTextBox('tbName', 'hpNameChanged');");

        // Place tooltip
        Label placeTip = Foundation.CommonResources.GetLabelWithTooltip(rsPlace, rsPlaceToolTip);
        phPlaceWithToolTip.Controls.Add(placeTip);

        // Place
        ltPlace.Text = rsPlace;
        tbPlace.Attributes.Add("placeholder", rsPlaceHint);
        tbPlace.Attributes.Add("onchange", "ValueChangedTextBox('tbPlace', 'hpPlaceChanged');");

        // Members tooltip
        Label membersTip = Foundation.CommonResources.GetLabelWithTooltip(rsMembers, rsMembersToolTip);
        phMembers.Controls.Add(membersTip);
        ltMembers.Text = rsMembers;

        // Places tooltip
        Label placesTip = Foundation.CommonResources.GetLabelWithTooltip(rsPlaces, rsPlacesDescription);
        phPlaces.Controls.Add(placesTip);
        ltPlaces.Text = rsPlaces;

        // Activities tooltip
        Label activitiesTip = Foundation.CommonResources.GetLabelWithTooltip(rsActivities, rsActivitiesToolTip);
        phActivity.Controls.Add(activitiesTip);
        ltActivity.Text = rsActivities;

        // Workplace tooltip
        Label workplaceTip = Foundation.CommonResources.GetLabelWithTooltip(rsWorkplaces, rsWorkplacesToolTip);
        phWorkplace.Controls.Add(workplaceTip);
        ltWorkplace.Text = rsWorkplaces;

        // DateStart tooltip
        Label dateStartTip = Foundation.CommonResources.GetLabelWithTooltip(rsDateStart, rsDateStartToolTip);
        phStartDateWithToolTip.Controls.Add(dateStartTip);

        // DateStart
        ltStartDate.Text = rsDateStart;
        dateStartPicker.Attributes.Add("placeholder", rsDateStartHint);
        dateStartPicker.Attributes.Add("onchange", "ValueChangedTextBox('dateStartPicker', 'hpDateStartChanged');");

        // DateStop tooltip
        Label dateStopTip = Foundation.CommonResources.GetLabelWithTooltip(rsDateStop, rsDateStopToolTip);
        phStopDateWithToolTip.Controls.Add(dateStopTip);

        // DateStop
        ltStopDate.Text = rsDateStop;
        dateStopPicker.Attributes.Add("placeholder", rsDateStopHint);
        dateStopPicker.Attributes.Add("onchange", "ValueChangedTextBox('dateStopPicker', 'hpDateStopChanged');");

        // Route
        ltRoute.Text = rsRoute;
        Label tagRoute = Foundation.CommonResources.GetLabelWithTooltip(rsRoute, rsRouteTooltip);
        phRoute.Controls.Add(tagRoute);
        ddlRoute.Attributes.Add("onchange", "ValueChangedTextBox('ddlRoute', 'hpRouteChanged')");
        // Routes are added only on the first request; on postbacks the items come back through the
        // list's view state, so adding them again would duplicate them.
        if (!IsPostBack)
        {
          foreach (APS400nAdministrator.Core.IDTrasa item in db.LoadIDTrasaList(false))
          {
            // Deleted or disabled routes are left out, so a saved Id_Route pointing to such a
            // route finds no match in the pre-fill below and is not preselected.
            if ((item.Deleted == false) && (item.IsDisabled == false))
            {
              var trasa = new ListItem();
              trasa.Value = item.Id.ToString();
              trasa.Text = item.Name;
              ddlRoute.Items.Add(trasa);
            }
          }
        }

        // Responsible person
        ltResponsiblePerson.Text = rsResponsiblePerson;
        Label tagResponsiblePerson = Foundation.CommonResources.GetLabelWithTooltip(rsResponsiblePerson, rsResponsiblePersonTooltip);
        phResponsiblePerson.Controls.Add(tagResponsiblePerson);
        ddlResponsiblePerson.Attributes.Add("onchange", "ValueChangedTextBox('ddlResponsiblePerson', 'hpResponsiblePersonChanged')");
        if (!IsPostBack)
        {
          // Responsible persons are sorted by Family and then Name, each item's value being the
          // person id.
          foreach (APS400nAdministrator.Core.IDPerson item in db.GetResponsiblePersons(false).OrderBy(x => x.Family).ThenBy(x => x.Name).ToList())
          {
            var person = new ListItem();
            person.Value = item.Id.ToString();
            person.Text = item.ToString();
            ddlResponsiblePerson.Items.Add(person);
          }
        }

        // Pre-fill with current data
        if (!IsPostBack)
        {
          // This pre-fill sits under a first-request check, so on postbacks the values the user
          // typed are not overwritten by the stored ones.
          if (_selectedContractId > 0)
          {
            // Contract
            tbName.Text = _selectedContract.Name;
            tbPlace.Text = _selectedContract.Place;
            // The invariant culture keeps the slash literal whatever the server culture is,
            // matching the exact yyyy/MM/dd format that DatesCheck and AddPersonButton_Click parse
            // back.
            dateStartPicker.Text = _selectedContract.From.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
            dateStopPicker.Text = _selectedContract.To.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
            foreach (ListItem item in ddlRoute.Items)
            {
              if (item.Value == _selectedContract.Id_Route.ToString())
              {
                item.Selected = true;
                break;
              }
            }
            foreach (ListItem item in ddlResponsiblePerson.Items)
            {
              if (item.Value == _selectedContract.Id_ResponsiblePerson.ToString())
              {
                item.Selected = true;
                break;
              }
            }
            // The note control is filled and read through InnerText, here and in Save.
            tbNote.InnerText = _selectedContract.Description;

            // Activities
            _activities = db.EHSWork_ContractLoad_Contract(_selectedContractId);
            ViewState["Activities"] = _activities;
            foreach (APS400nAdministrator.Core.Relationship item in _activities)
            {
              APS400nAdministrator.Core.EHSWork work = db.EHSWorkLoad(item.IdLeft);
              ListItem li = new ListItem();
              li.Value = work.Id.ToString();
              li.Text = work.Name;
              lbActivity.Items.Add(li);
            }

            // Members
            List<APS400nAdministrator.Core.Relationship> memberRels = db.EHSContractMemberGetIdList_idContract(false, _selectedContractId);
            _members = new List<APS400nAdministrator.Core.EHSContractMember>();
            foreach (APS400nAdministrator.Core.Relationship item in memberRels)
            {
              _members.Add(db.EHSContractMemberLoad(item));
            }
            ViewState["Members"] = _members;
            foreach (APS400nAdministrator.Core.EHSContractMember item in _members)
            {
              APS400nAdministrator.Core.IDPerson person = db.GetIDPerson(item.Id_Person);
              ListItem li = new ListItem();
              li.Value = person.Id.ToString();
              li.Text = person.ToString();
              lbPersons.Items.Add(li);
            }

            // Places
            List<int> idList = db.EHSMistoGetIdList_idNavsteva(_selectedContractId);
            _places = new List<APS400nAdministrator.Core.EHSPlace>();
            foreach (int id in idList)
            {
              _places.Add(db.EHSPlaceLoad(id));
            }
            ViewState["Places"] = _places;
            foreach (APS400nAdministrator.Core.EHSPlace item in _places)
            {
              ListItem li = new ListItem();
              li.Value = item.Id.ToString();
              li.Text = item.Name;
              lbPlaces.Items.Add(li);
            }

            // Workplaces
            _workplaces = db.IDAttendantWorkplace_EHSContractLoad_Workplace(_selectedContractId);
            ViewState["Workplaces"] = _workplaces;
            foreach (APS400nAdministrator.Core.Relationship item in _workplaces)
            {
              APS400nAdministrator.Core.IDAttendantWorkplace workplace = db.LoadIDAttendanceWorkplace(item.IdRight, false);
              ListItem li = new ListItem();
              li.Value = workplace.Id.ToString();
              li.Text = workplace.Name;
              lbWorkplace.Items.Add(li);
            }
            
          }
          else // == 0
          {
            // A new contract starts and ends today by default, and the logged user is preselected
            // as responsible person when present among the listed persons.
            DateTime date = DateTime.Now;
            dateStartPicker.Text = date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
            dateStopPicker.Text = date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
            foreach (ListItem item in ddlResponsiblePerson.Items)
            {
              if (item.Value == _loggedUserData.Id.ToString())
              {
                item.Selected = true;
                break;
              }
            }

            // Prefill activity, if default activity is defined
            int idWork = (int)db.ReadPromennaValue("WebAWP_Con_DefWork", 0);
            if (idWork > 0)
            {
              APS400nAdministrator.Core.EHSWork work = db.EHSWorkLoad(idWork);
              if ((work.Id > 0) && (!work.Deleted))
              {
                APS400nAdministrator.Core.Relationship relationship = new APS400nAdministrator.Core.Relationship();
                relationship.IdLeft = work.Id;
                relationship.IdRight = _selectedContractId;
                ListItem li = new ListItem();
                li.Text = work.Name;
                li.Value = relationship.IdLeft.ToString();
                lbActivity.Items.Add(li);
                // On a new contract nothing has filled _activities yet at this point.
                if (_activities == null) _activities = new List<APS400nAdministrator.Core.Relationship>();
                _activities.Add(relationship);
                ViewState["Activities"] = _activities;
              }
            }
            
          }
        }

        // Choose contractor
        ltContractor.Text = rsContractor;
        Label tagContractor = Foundation.CommonResources.GetLabelWithTooltip(rsContractor, rsContractorTooltip);
        phContractor.Controls.Add(tagContractor);
        ddlContractor.Attributes.Add("onchange", "ValueChangedTextBox('ddlContractor', 'hpContractorChanged')");

        // Activities have to be loaded first to accomplish the following tasks
        if (_activities == null) _activities = (List<APS400nAdministrator.Core.Relationship>)ViewState["Activities"];
        if (_activities == null) _activities = new List<APS400nAdministrator.Core.Relationship>();
        if (!IsPostBack)
        {
          // Build treeview as list to fill the ddlContractor
          List<APS400nAdministrator.Core.IDFolder> sourceList = new List<APS400nAdministrator.Core.IDFolder>();
          List<APS400nAdministrator.Core.IDFolder> targetList = new List<APS400nAdministrator.Core.IDFolder>();
          APS400nAdministrator.Core.IDFolderCollection _IDFolderCollection = new APS400nAdministrator.Core.IDFolderCollection();
          db.LoadIDStromCollection(_IDFolderCollection);
          foreach (APS400nAdministrator.Core.IDFolder item in _IDFolderCollection)
          {
            sourceList.Add(item);
          }
          // The folders are ordered into a flat depth-first list, each child placed right after
          // its parent, with each folder's Tag holding its depth. First throws
          // InvalidOperationException when no folder lacks a parent.
          if (sourceList.Count > 0)
          {
            // Root
            APS400nAdministrator.Core.IDFolder root = sourceList.First(a => a.Parent == null);
            root.Tag = 0;
            targetList.Add(root);
            sourceList.Remove(root);

            int i = 1;
            // Each pass of the while loop adds one more tree level, and i is the depth given to
            // the folders found in that pass.
            while (sourceList.Count > 0)
            {
              // Folders whose parent is not in the tree (a second root) are left out instead of looping on
              int remainingBefore = sourceList.Count;
              for (int j = 0; j < targetList.Count; j++)
              {
                int numOfChildren = 0;
                List<APS400nAdministrator.Core.IDFolder> gatheredList = new List<APS400nAdministrator.Core.IDFolder>();
                // Walking sourceList backwards lets RemoveAt take matches out without skipping the
                // next element.
                for (int k = sourceList.Count - 1; k >= 0; k--)
                {
                  if (sourceList[k].Parent != null)
                  {
                    if (sourceList[k].Parent.Id == targetList[j].Id)
                    {
                      gatheredList.Add(sourceList[k]);
                      sourceList.RemoveAt(k);
                    }
                  }
                }
                // Children are sorted descending and each is inserted at j + 1, so the last one
                // inserted ends up first: B and then A inserted at the same index end up as A, B,
                // in ascending order.
                gatheredList = gatheredList.OrderByDescending(a => a.Name).ToList();
                foreach (APS400nAdministrator.Core.IDFolder item in gatheredList)
                {
                  for (int l = 0; l < i; l++)
                  {
                    item.Tag = i;
                  }
                  targetList.Insert(j + 1, item);
                  numOfChildren++;
                }
                // Skipping the children just inserted keeps them from being scanned in the same
                // pass, so their own children wait for the next pass and get depth i + 1. Example:
                // root R with children B and A, and C under A: pass 1 gives R, A, B at depth 1;
                // pass 2 inserts C after A, giving R, A, C, B.
                j = j + numOfChildren;
              }
              i++;
              if (sourceList.Count == remainingBefore) break;
            }
          }

          db.LoggedInUser = db.GetIDPerson(_loggedUserData.Id);

          // Filter out folders above desired root
          int desiredRootId = (int)db.ReadPromennaValue("EHSContractorsRoot", 0);
          // Folders that IsEHSSubFolder does not place under the folder stored as
          // EHSContractorsRoot are dropped; walking backwards keeps RemoveAt from skipping
          // entries.
          for (int j = targetList.Count - 1; j >= 0; j--)
          {
            if (!_IDFolderCollection.IsEHSSubFolder(targetList[j].Id, desiredRootId))
            {
              targetList.RemoveAt(j);
            }
          }

          // Insert space offsets to names
          string space = "&nbsp;&nbsp;";
          // Indentation is relative to the shallowest folder kept, two non-breaking spaces per
          // extra level. Example: with minLevel 2, a folder of depth 4 gets four. HtmlDecode turns
          // the entities into characters, so the rendered option shows spaces rather than the
          // literal entity text.
          if (targetList.Count > 0)
          {
            int minLevel = targetList.Min(x => (int)x.Tag);
            foreach (APS400nAdministrator.Core.IDFolder item in targetList)
            {
              string str = string.Empty;
              for (int i = 0; i < ((int)item.Tag - minLevel); i++)
              {
                str += space;
              }
              item.Name = Server.HtmlDecode(str + item.Name);
            }
          }

          // Show only non-restricted folders - all members will have all activities-rights
          foreach (APS400nAdministrator.Core.IDFolder item in targetList)
          {
            // A folder is listed only when every entry of _activities has its work id among the
            // Links returned for that folder; with no activities every remaining folder is listed.
            List<APS400nAdministrator.Core.Link> idPersons = db.EHSWork_UzelLoad_idUzel(item.Id);
            bool pravoForAll = true;
            foreach (APS400nAdministrator.Core.Relationship work in _activities)
            {
              if (idPersons.Find(x => x.Id == work.IdLeft) == null)
              {
                pravoForAll = false;
                break;
              }
            }

            if (pravoForAll)
            {
              var cont = new ListItem();
              cont.Value = item.Id.ToString();
              cont.Text = item.Name;
              ddlContractor.Items.Add(cont);
            }

            // For a saved contract the stored Id_Folder is selected; the check runs after each
            // addition, so it takes effect once that folder has been added.
            if (_selectedContractId > 0)
            {
              foreach (ListItem gItem in ddlContractor.Items)
              {
                if (gItem.Value == _selectedContract.Id_Folder.ToString())
                {
                  gItem.Selected = true;
                  break;
                }
              }
            }
          }
        }
        else
        {
          // On postbacks the list is rebuilt from scratch by RefreshContractors, which also keeps
          // the current selection.
          RefreshContractors(db);
        }

        // Buttons
        saveButton.Text = rsSave;
        // Click handlers are attached on every request, because Web Forms only raises a postback
        // event for handlers attached during that request.
        saveButton.Click += SaveButton_Click;
        cancelButton.Text = rsCancel;
        cancelButton.Click += CancelButton_Click;
        mailLogButton.Text = rsMailLog;
        mailLogButton.Click += MailLogButton_Click;

        deleteButton.InnerText = rsDelete;
        // Disable delete button on add new
        if (_selectedContractId == 0)
        {
          // For a new contract the delete and mail log buttons are disabled through their class
          // and by clearing onclick.
          deleteButton.Attributes["class"] = @"button disabled secondary";
          deleteButton.Attributes["onclick"] = string.Empty;

          mailLogButton.Attributes["class"] = @"button disabled secondary";
          mailLogButton.Attributes["onclick"] = string.Empty;
        }

        terminateButton.InnerText = rsFinish;

        // Buttons on lists
        addPersonButton.Text = rsAdd;
        addPersonButton.Click += AddPersonButton_Click;
        modifyPersonButton.Text = rsEdit;
        modifyPersonButton.Click += ModifyPersonButton_Click;
        removePersonButton.Text = rsRemove;
        removePersonButton.Click += RemovePersonButton_Click;

        addPlaceButton.Text = rsAdd;
        addPlaceButton.Click += AddPlaceButton_Click;
        removePlaceButton.Text = rsRemove;
        removePlaceButton.Click += RemovePlaceButton_Click;

        addActivityButton.Text = rsAdd;
        addActivityButton.Click += AddActivityButton_Click;
        removeActivityButton.Text = rsRemove;
        removeActivityButton.Click += RemoveActivityButton_Click;

        addWorkplaceButton.Text = rsAdd;
        addWorkplaceButton.Click += AddWorkplaceButton_Click;
        removeWorkplaceButton.Text = rsRemove;
        removeWorkplaceButton.Click += RemoveWorkplaceButton_Click;

        // In some cases the ViewState cannot be read
        if (_members == null) _members = (List<APS400nAdministrator.Core.EHSContractMember>)ViewState["Members"];
        if (_members == null) _members = new List<APS400nAdministrator.Core.EHSContractMember>();
        if (_places == null) _places = (List<APS400nAdministrator.Core.EHSPlace>)ViewState["Places"];
        if (_places == null) _places = new List<APS400nAdministrator.Core.EHSPlace>();
        if (_activities == null) _activities = new List<APS400nAdministrator.Core.Relationship>();
        if (_workplaces == null) _workplaces = (List<APS400nAdministrator.Core.Relationship>)ViewState["Workplaces"];
        if (_workplaces == null) _workplaces = new List<APS400nAdministrator.Core.Relationship>();

        // If one or more members have been added to contract, lock the possibility to change folder, as the members may have different location
        if (lbPersons.Items.Count > 0) ddlContractor.Enabled = false;
        else ddlContractor.Enabled = true;

        // The size attributes fix the number of visible rows of each list box.
        lbPersons.Attributes["size"] = "5";
        lbPersons.Attributes["style"] = @"height:100%";
        lbActivity.Attributes["size"] = "3";
        lbActivity.Attributes["style"] = @"height:100%";
        lbPlaces.Attributes["size"] = "3";
        lbPlaces.Attributes["style"] = @"height:100%";
        // A positive stored value hides the workplace rows entirely; Save then links new contracts
        // to that workplace and ignores the workplace list.
        int defaultWorkplace = (int)db.ReadPromennaValue("WebAWP_Con_DefaultWP", 0);
        if (defaultWorkplace > 0)
        {
          workplaceHeaderRow.Attributes["class"] = "hide";
          workplaceListRow.Attributes["class"] = "hide";
        }
        else
        {
          lbWorkplace.Attributes["size"] = "3";
          lbWorkplace.Attributes["style"] = @"height:100%";
        }

        // Dialogs
        DeleteDlg.Attributes["Title"] = rsDeleteDlgTitle;
        DeleteDlgLabel.Text = @"<p>" + rsDeleteDlgQuestion + @"</p>";
        DeleteDlgButtonYes.Text = rsYes;
        DeleteDlgButtonNo.Text = rsNo;
        // The dialog buttons get their texts and handlers on every request, like the form buttons
        // above.
        DeleteDlgButtonYes.Click += DeleteDlgButtonYes_Click;
        DeleteDlgButtonNo.Click += DeleteDlgButtonNo_Click;

        TerminateDlg.Attributes["Title"] = rsTerminateDlgTitle;
        TerminateDlgLabel.Text = @"<p>" + rsTerminateDlgQuestion + @"</p>";
        TerminateDlgButtonYes.Text = rsYes;
        TerminateDlgButtonNo.Text = rsNo;
        TerminateDlgButtonYes.Click += TerminateDlgButtonYes_Click;
        TerminateDlgButtonNo.Click += TerminateDlgButtonNo_Click;

        NoMoreActivitiesDlg.Attributes["Title"] = rsNoMoreActivitiesTitle;
        NoMoreActivitiesDlgLabel.Text = @"<p>" + rsNoMoreActivitiesInfo + @"</p>";
        NoMoreActivitiesDlgOK.Text = rsOk;

        UnsavedChangesDlg.Attributes["Title"] = rsUnsavedChangesDlgTitle;        
        UnsavedChangesDlgLabel.Text = @"<p>" + rsUnsavedChangesDlgQuestion + @"</p>";
        UnsavedChangesDlgButtonYes.Text = rsYes;
        UnsavedChangesDlgButtonNo.Text = rsNo;
        UnsavedChangesDlgButtonNo.Click += UnsavedChangesDlgButtonNo_Click;
        UnsavedChangesDlgButtonYes.Click += UnsavedChangesDlgButtonYes_Click;


        ltAddPersonDlgPerson.Text = rsAddPersonDlgUser;
        ltAddPersonDlgFrom.Text = rsAddPersonDlgFrom;
        ltAddPersonDlgTo.Text = rsAddPersonDlgTo;
        ltAddPersonDlgNote.Text = rsAddPersonDlgNote;
        AddPersonDlgSave.Text = rsSave;

        AddPersonDlgSave.Click += AddPersonDlgSave_Click;
        AddPersonDlgCancel.Text = rsCancel;
        AddPersonDlgCancel.Click += AddPersonDlgCancel_Click;



        SelectActivityDlg.Attributes["Title"] = rsSelectActivityDlgTitle;
        ltSelectActivityDlg.Text = rsSelectActivityDlgActivity;
        

        SelectActivityDlgSave.Text = rsSave;
        SelectActivityDlgSave.Click += SelectActivityDlgSave_Click;

        SelectActivityDlgCancel.Text = rsCancel;
        SelectActivityDlgCancel.Click += SelectActivityDlgCancel_Click;


        SelectWorkplaceDlg.Attributes["Title"] = rsSelectWorkplaceDlgTitle;
        ltSelectWorkplaceDlg.Text = rsSelectWorkplaceDlgWorkplace;
        SelectWorkplaceDlgSave.Text = rsSave;
        SelectWorkplaceDlgSave.Click += SelectWorkplaceDlgSave_Click;
        SelectWorkplaceDlgCancel.Text = rsCancel;
        SelectWorkplaceDlgCancel.Click += SelectWorkplaceDlgCancel_Click;



        DeletePersonDlg.Attributes["Title"] = rsDeleteMemberDlgTitle;
        ltDeletePersonDlg.Text = rsDeleteMemberDlgQuestion;
        DeletePersonDlgYes.Text = rsYes;
        DeletePersonDlgYes.Click += DeletePersonDlgYes_Click;
        DeletePersonDlgNo.Text = rsNo;
        DeletePersonDlgNo.Click += DeletePersonDlgNo_Click;

        DeleteActivityDlg.Attributes["Title"] = rsDeleteActivityDlgTitle;
        ltDeleteActivity.Text = rsDeleteActivityDlgQuestion;
        DeleteActivityDlgYes.Text = rsYes;
        DeleteActivityDlgYes.Click += DeleteActivityDlgYes_Click;
        DeleteActivityDlgNo.Text = rsNo;
        DeleteActivityDlgNo.Click += DeleteActivityDlgNo_Click;

        DeleteWorkplaceDlg.Attributes["Title"] = rsDeleteWorkplaceDlgTitle;
        ltDeleteWorkplace.Text = rsDeleteWorkplaceDlgQuestion;
        DeleteWorkplaceDlgYes.Text = rsYes;
        DeleteWorkplaceDlgYes.Click += DeleteWorkplaceDlgYes_Click;
        DeleteWorkplaceDlgNo.Text = rsNo;
        DeleteWorkplaceDlgNo.Click += DeleteWorkplaceDlgNo_Click;



        SelectPlaceDlg.Attributes["Title"] = rsSelectPlaceHeader;
        ltSelectPlaceDlg.Text = rsSelectPlaceMessage;
        SelectPlaceDlgSave.Text = rsSave;
        SelectPlaceDlgSave.Click += SelectPlaceDlgSave_Click;
        SelectPlaceDlgCancel.Text = rsCancel;
        SelectPlaceDlgCancel.Click += SelectPlaceDlgCancel_Click;


        DeletePlaceDlg.Attributes["Title"] = rsRemovePlaceHeader;
        ltDeletePlace.Text = rsRemovePlaceMessage;
        DeletePlaceDlgYes.Text = rsYes;
        DeletePlaceDlgYes.Click += DeletePlaceDlgYes_Click;
        DeletePlaceDlgNo.Text = rsNo;
        DeletePlaceDlgNo.Click += DeletePlaceDlgNo_Click;

        NoMorePlacesDlg.Attributes["Title"] = rsNoMorePlacesHeader;
        NoMorePlacesDlgLabel.Text = @"<p>" + rsNoMorePlacesMessage + @"</p>";
        NoMorePlacesDlgOK.Text = rsOk;


        // RDT toggle page translation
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
        hpRDTSunday.Value = rsRDTSun_3l;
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
      }
      else
      {
        // Without a logged user the request goes to Logout.aspx.
        Response.Redirect("Logout.aspx");
      }

      // Members are recoloured on every load unless ViewState["UnderColor"] is "false", which
      // ModifyPersonButton_Click sets; that skips one load and resets the flag to "true" for the
      // next. Recolouring also sets each member's Tag, which Save reads later.
      if (ViewState["UnderColor"] == null || (string)ViewState["UnderColor"] == "true")
      {
        foreach (ListItem item in lbPersons.Items)
        {
          UnderColor(item, db);
        }
      }
      else ViewState["UnderColor"] = "true";


      // Runs last, so it overrides the enabled states set earlier, including the one given to
      // ddlContractor.
      switch (_editableStatus)
      {
        case EditableStatus.View:
          tbName.Enabled = false;
          tbPlace.Enabled = false;
          dateStartPicker.Enabled = false;
          dateStopPicker.Enabled = false;
          ddlRoute.Enabled = false;
          lbActivity.Enabled = false;
          lbActivity.Attributes["disabled"] = @"true";
          addActivityButton.Enabled = false;
          addActivityButton.CssClass = @"button small round disabled secondary";
          removeActivityButton.Enabled = false;
          removeActivityButton.CssClass = @"button small round disabled secondary";
          ddlContractor.Enabled = false;
          lbPersons.Enabled = false;
          lbPersons.Attributes["disabled"] = @"true";
          addPersonButton.Enabled = false;
          addPersonButton.CssClass = @"button small round disabled secondary";
          modifyPersonButton.Enabled = false;
          modifyPersonButton.CssClass = @"button small round disabled secondary";
          removePersonButton.Enabled = false;
          removePersonButton.CssClass = @"button small round disabled secondary";
          ddlResponsiblePerson.Enabled = false;
          lbWorkplace.Enabled = false;
          lbWorkplace.Attributes["disabled"] = @"true";
          addWorkplaceButton.Enabled = false;
          addWorkplaceButton.CssClass = @"button small round disabled secondary";
          removeWorkplaceButton.Enabled = false;
          removeWorkplaceButton.CssClass = @"button small round disabled secondary";
          // The note is disabled through an HTML attribute, matching the InnerText access used to
          // fill and read it.
          tbNote.Attributes["disabled"] = @"true";

          saveButton.Enabled = false;
          saveButton.CssClass = @"button disabled secondary";
          deleteButton.Attributes["onclick"] = string.Empty;
          deleteButton.Attributes["class"] = @"button disabled secondary";
          terminateButton.Attributes["onclick"] = string.Empty;
          terminateButton.Attributes["class"] = @"button disabled secondary";

          lbPlaces.Enabled = false;           
          lbPlaces.Attributes["disabled"] = @"true"; 
          addPlaceButton.Enabled = false;
          addPlaceButton.CssClass = @"button small round disabled secondary";
          removePlaceButton.Enabled = false;
          removePlaceButton.CssClass = @"button small round disabled secondary";
          break;
        case EditableStatus.RunningEdit:
          ddlRoute.Enabled = false;
          lbActivity.Enabled = false;
          lbActivity.Attributes["disabled"] = @"true";
          addActivityButton.Enabled = false;
          addActivityButton.CssClass = @"button small round disabled secondary";
          removeActivityButton.Enabled = false;
          removeActivityButton.CssClass = @"button small round disabled secondary";
          ddlContractor.Enabled = false;
          deleteButton.Attributes["onclick"] = string.Empty;
          deleteButton.Attributes["class"] = @"button disabled secondary";
          break;
        // FullEdit and any other value only turn Finish off, so finishing is possible only in
        // RunningEdit.
        default:
          terminateButton.Attributes["onclick"] = string.Empty;
          terminateButton.Attributes["class"] = @"button disabled secondary";
          break;
      }
    }

    private void MailLogButton_Click(object sender, EventArgs e)
    {
      // The mail log page receives the current contract id in its query string.
      Response.Redirect(string.Format("EHSContractMailing.aspx?ContractId={0}", _selectedContractId));
    }

    private void RemovePlaceButton_Click(object sender, EventArgs e)
    {
      // The selected place id is kept in the same hp value the select dialog uses, and
      // DeletePlaceDlgYes_Click reads it back after confirmation.
      if (lbPlaces.SelectedItem != null)
      {
        APS400nAdministrator.Core.EHSPlace place = _places.Find(x => x.Id.ToString() == lbPlaces.SelectedValue);
        hpShowSelectPlaceDlgSelectedPlace.Value = place.Id.ToString();
        hpShowDeletePlaceDlg.Value = "true";
      }
    }

    private void AddPlaceButton_Click(object sender, EventArgs e)
    {
      APS400nAdministrator.Database.IDDatabase db;

      db = new APS400nAdministrator.Database.IDDatabase(Foundation.Cfg.APSConnectionString, false);
      db.Open();
      db.LoggedInUser = _loggedUserData;

      // Places flagged Deleted are not counted as used, so a removed place can be offered again.
      List<int> usedIdList = new List<int>();
      foreach (APS400nAdministrator.Core.EHSPlace item in _places)
      {
        if (!item.Deleted)
        {
          usedIdList.Add(item.Id);
        }
      }

      // Every place id is read and the used ones skipped; when none remain, the no-more-places
      // dialog opens instead of the selector.
      List<int> currListId = db.EHSPlaceGetIdList(false);
      List<APS400nAdministrator.Core.EHSPlace> currList = new List<APS400nAdministrator.Core.EHSPlace>();
      foreach (int id in currListId)
      {
        if (!usedIdList.Contains(id))
        {
          currList.Add(db.EHSPlaceLoad(id));
        }
      }
      if (currList.Count == 0)
      {
        hpShowNoMorePlacesDlg.Value = "true";
        return;
      }

      ddlSelectPlaceDlg.Items.Clear();
      foreach (APS400nAdministrator.Core.EHSPlace item in currList)
      {
        ddlSelectPlaceDlg.Items.Add(new ListItem(item.Name, item.Id.ToString()));
      }
      // "0" marks add mode for SelectPlaceDlgSave_Click; any other value names an existing place
      // to replace.
      hpShowSelectPlaceDlgSelectedPlace.Value = "0";
      hpShowSelectPlaceDlg.Value = "true";

    }

    private void DeletePlaceDlgNo_Click(object sender, EventArgs e)
    {
      hpShowDeletePlaceDlg.Value = "false";
    }

    private void DeletePlaceDlgYes_Click(object sender, EventArgs e)
    {
      // Single matches the one live entry with that id and throws if there is none or more than
      // one. The entry stays in _places with Deleted set so Save removes the assignment.
      var item = _places.Single(x => x.Id.ToString() == hpShowSelectPlaceDlgSelectedPlace.Value && !x.Deleted);
      item.Deleted = true;
      lbPlaces.Items.Remove(lbPlaces.SelectedItem);
      ViewState["Places"] = _places;

      hpValuesChanged.Value = "true";
      hpShowDeletePlaceDlg.Value = "false";
    }

    private void SelectPlaceDlgCancel_Click(object sender, EventArgs e)
    {
      hpShowSelectPlaceDlg.Value = "false";
    }

    private void SelectPlaceDlgSave_Click(object sender, EventArgs e)
    {
      // A negative SelectedIndex, as with an empty choice list, shows this error and leaves the
      // dialog's show flag unchanged; this message is not taken from a translation container.
      if (ddlSelectPlaceDlg.SelectedIndex < 0)
      {
        lblSelectPlaceDlgPlaceError.Text = "No place selected";
        lblSelectPlaceDlgPlaceError.CssClass = @"error";
        return;
      }
      lblSelectPlaceDlgPlaceError.CssClass = @"hide";

      APS400nAdministrator.Core.EHSPlace place = null;
      // In add mode a new EHSPlace is appended and a list item added; otherwise the existing entry
      // only gets the new id and its list item is left as it was.
      if (hpShowSelectPlaceDlgSelectedPlace.Value == "0")
      {
        place = new APS400nAdministrator.Core.EHSPlace();
        _places.Add(place);
      }
      else
      {
        place = _places.Single(x => x.Id.ToString() == hpShowSelectPlaceDlgSelectedPlace.Value);
      }

      place.Id = int.Parse(ddlSelectPlaceDlg.SelectedValue);
      ListItem li = new ListItem();
      li.Text = ddlSelectPlaceDlg.SelectedItem.Text;
      li.Value = place.Id.ToString();
      if (hpShowSelectPlaceDlgSelectedPlace.Value == "0")
      {
        lbPlaces.Items.Add(li);
      }


      ViewState["Places"] = _places;

      hpValuesChanged.Value = "true";
      hpShowSelectPlaceDlg.Value = "false";
    }

    private void TerminateDlgButtonNo_Click(object sender, EventArgs e)
    {
    }

    private void TerminateDlgButtonYes_Click(object sender, EventArgs e)
    {
      // Terminate
      APS400nAdministrator.Database.IDDatabase db;

      db = new APS400nAdministrator.Database.IDDatabase(Foundation.Cfg.APSConnectionString, false);
      db.Open();
      db.LoggedInUser = _loggedUserData;

      // Finishing writes a Finished status, sends the end mail and then calls EHSContractDelete,
      // so the status row is written before the delete.
      APS400nAdministrator.Core.EHSContractStatus status = new APS400nAdministrator.Core.EHSContractStatus();
      status.DateTime = DateTime.Now;
      status.Description = string.Empty;
      status.Id_EHSContract = _selectedContractId;
      status.Id_Person = _loggedUserData.Id;
      status.EHSStatus = APS400nAdministrator.Core.EHSStatuses.Finished;
      db.EHSContractStatusSave(status);

      // Notify about ending
      APSAdministrator.Mailing.Mailing.EHSMail_ContractEnd(db.ConnectionString, _selectedContractId, _loggedUserData.Id);

      db.EHSContractDelete(_selectedContractId);
      
      // Back to the EHSContractList
      Response.Redirect("EHSContractList.aspx");
    }

    /// <summary>
    /// Decides whether one member holds every training required by the contract's live activities,
    /// sets the list item's background and tooltip from that, and stores the result in the member's
    /// Tag, which Save later reads as a bool. Handlers pass null for db, so it opens its own
    /// connection in that case.
    /// </summary>
    private void UnderColor(ListItem item, APS400nAdministrator.Database.IDDatabase db)
    {
      if (db == null)
      {
        db = new APS400nAdministrator.Database.IDDatabase(Foundation.Cfg.APSConnectionString, false);
        db.Open();
      }

      bool zmStaz = true;
      // Members and list items are matched by person id.
      APS400nAdministrator.Core.EHSContractMember member = _members.Find(m => m.Id_Person == int.Parse(item.Value));
      APS400nAdministrator.Core.IDPerson person = db.GetIDPerson(int.Parse(item.Value));
      List<APS400nAdministrator.Core.EHSAppliedTraining> ucastSkol = new List<APS400nAdministrator.Core.EHSAppliedTraining>();
      List<APS400nAdministrator.Core.EHSWork> zamitnuteAktivity = new List<APS400nAdministrator.Core.EHSWork>();
      // The person's applied trainings are loaded once and then checked against each activity's
      // required trainings below.
      List<int> apphsApInfoIdL = db.EHSAppliedTrainingGetIdList_idPerson(false, true, person.Id);
      List<APS400nAdministrator.Core.EHSTraining> skoleni = new List<APS400nAdministrator.Core.EHSTraining>();
      foreach (int apphsIdL in apphsApInfoIdL)
      {
        ucastSkol.Add(db.EHSAppliedTrainingLoad(apphsIdL));
      }

      string colorInfo = string.Empty;
      string colorInfoSingleLine = string.Empty;
      foreach (APS400nAdministrator.Core.Relationship _work in _activities)
      {
        if (!_work.Deleted)
        {
          // Each live activity's work and its required trainings are loaded per member, so
          // recolouring reads the database for every member and activity pair.
          APS400nAdministrator.Core.EHSWork work = db.EHSWorkLoad(_work.IdLeft);
          work.Id_EHSTrainingList = db.EHSWork_EHSTrainingLoad_idWork(work.Id);

          bool osobaJeVklouzla = true; // Barva pro danou osbu
          foreach (APS400nAdministrator.Core.Link skol in work.Id_EHSTrainingList) // Skoleni na danou osobu
          {
            // A training counts as missing when no applied training of the person refers to it;
            // each missing training is collected once in skoleni for the tooltip.
            if (
              (ucastSkol.Find(q => q.Id_EHSTraining == skol.Id) == null)
              )
            {
              osobaJeVklouzla = false;

              if (
                (skoleni.Find(x => x.Id == skol.Id) == null)
                )
              {
                skoleni.Add(db.EHSTrainingLoad(skol.Id));
              }
            }
          }

          // One activity with a missing training makes the whole member unqualified.
          if (!osobaJeVklouzla)
          {
            zamitnuteAktivity.Add(work);

            zmStaz = false;
          }
        }

        // This runs inside the loop over activities, so the tooltip is rebuilt after each activity
        // and the text from the last one remains. Example: W1 needs T1, which is held, and W2
        // needs T2, which is not: the final text lists W2 as unable and T2 as missing.
        if (zmStaz)
        {
          colorInfo = string.Empty;
        }
        else
        {


          colorInfoSingleLine = rsUnableToDoActitities;

          zamitnuteAktivity = zamitnuteAktivity.OrderBy(x => x.Name).ToList();
          foreach (APS400nAdministrator.Core.EHSWork item2 in zamitnuteAktivity)
          {
            colorInfoSingleLine += (item2.Name + @", ");
          }
          // The last two characters, the trailing comma and space, are cut off.
          colorInfoSingleLine = colorInfoSingleLine.Substring(0, colorInfoSingleLine.Length - 2);



          colorInfo = colorInfoSingleLine + "\r\n" + rsMissingQualifications;

          skoleni = skoleni.OrderBy(x => x.Name).ToList();
          foreach (APS400nAdministrator.Core.EHSTraining skol_q in skoleni)
          {
            if (skol_q.Tag == null)
            {
              colorInfo += (skol_q.Name + @", ");
            }
            else
            {
              // When a missing training's Tag holds a DateTime, the rsValidOnlyUntil text is
              // appended with that date in short date form.
              colorInfo += (skol_q.Name + @" " + string.Format(rsValidOnlyUntil, ((DateTime)skol_q.Tag).ToShortDateString()) + @", ");
            }
          }
          colorInfo = colorInfo.Substring(0, colorInfo.Length - 2);
        }
        // With no activities the loop body never runs, so the member's Tag keeps its earlier value
        // while the item still gets the qualified colour and an empty tooltip.
        member.Tag = zmStaz;

      }
      // One background colour marks a qualified member and the other an unqualified one.
      item.Attributes["style"] = zmStaz
      ? string.Format(@"background-color: {0}", @"#37AE48")
      : string.Format(@"background-color: {0}", @"#ED2839");

      item.Attributes["Title"] = colorInfo;
    }
    private void DeleteWorkplaceDlgYes_Click(object sender, EventArgs e)
    {
      // The workplace id stored by RemoveWorkplaceButton_Click picks the entry; it stays in
      // _workplaces flagged Deleted so Save can remove the link.
      var item = _workplaces.Single(x => x.IdRight.ToString() == hpSelectWorkplaceDlgSelectedWorkplace.Value);
      item.Deleted = true;
      lbWorkplace.Items.Remove(lbWorkplace.SelectedItem);
      ViewState["Workplaces"] = _workplaces;

      hpValuesChanged.Value = "true";
    }

    private void DeleteWorkplaceDlgNo_Click(object sender, EventArgs e)
    {
    }

    private void RemoveWorkplaceButton_Click(object sender, EventArgs e)
    {
      // Stores the selected workplace id for DeleteWorkplaceDlgYes_Click and opens the
      // confirmation.
      if (lbWorkplace.SelectedItem != null)
      {
        APS400nAdministrator.Core.Relationship rela = _workplaces.Find(r => r.IdRight.ToString() == lbWorkplace.SelectedValue);
        hpSelectWorkplaceDlgSelectedWorkplace.Value = rela.IdRight.ToString();
        hpShowDeleteWorkplaceDlg.Value = "true";
      }
    }

    private void AddWorkplaceButton_Click(object sender, EventArgs e)
    {
      APS400nAdministrator.Database.IDDatabase db;

      db = new APS400nAdministrator.Database.IDDatabase(Foundation.Cfg.APSConnectionString, false);
      db.Open();
      db.LoggedInUser = _loggedUserData;

      // Workplaces already assigned and not deleted are left out of the choices; when all are
      // taken the dialog opens with an empty list and its save shows the selection error.
      List<int> usedIdList = new List<int>();
      foreach (APS400nAdministrator.Core.Relationship item in _workplaces)
      {
        if (!item.Deleted)
        {
          usedIdList.Add(item.IdRight);
        }
      }

      // The full workplace list is loaded and the used ids removed backwards, so RemoveAt does not
      // skip the next entry.
      List<APS400nAdministrator.Core.IDAttendantWorkplace> currList = db.LoadIDAttendanceWorkplaceList(false);
      for (int i = currList.Count - 1; i >= 0; i--)
      {
        if (usedIdList.Contains(currList[i].Id))
        {
          currList.RemoveAt(i);
        }
      }

      ddlWorkplace.Items.Clear();
      foreach (APS400nAdministrator.Core.IDAttendantWorkplace item in currList)
      {
        ddlWorkplace.Items.Add(new ListItem(item.Name, item.Id.ToString()));
      }
      hpSelectWorkplaceDlgSelectedWorkplace.Value = "0";
      hpShowSelectWorkplaceDlg.Value = "true";
    }

    private void SelectWorkplaceDlgSave_Click(object sender, EventArgs e)
    {
      // An empty choice list makes SelectedIndex negative, which shows the error and leaves the
      // dialog's show flag unchanged.
      if (ddlWorkplace.SelectedIndex < 0)
      {
        lblSelectWorkplaceDlgError.Text = rsSelectWorkplaceDlgWorkplaceError;
        lblSelectWorkplaceDlgError.CssClass = @"error";
        return;
      }
      lblSelectWorkplaceDlgError.CssClass = @"hide";

      APS400nAdministrator.Core.Relationship relationship = null;
      if (hpSelectWorkplaceDlgSelectedWorkplace.Value == "0")
      {
        relationship = new APS400nAdministrator.Core.Relationship();
        _workplaces.Add(relationship);
      }
      else
      {
        relationship = _workplaces.Single(x => x.IdRight.ToString() == hpSelectWorkplaceDlgSelectedWorkplace.Value);
      }

      // IdLeft is 0 for a new contract; Save replaces it with the saved contract id.
      relationship.IdLeft = _selectedContractId;
      relationship.IdRight = int.Parse(ddlWorkplace.SelectedValue);
      ListItem li = new ListItem();
      li.Text = ddlWorkplace.SelectedItem.Text;
      li.Value = relationship.IdRight.ToString();
      if (hpSelectWorkplaceDlgSelectedWorkplace.Value == "0")
      {
        lbWorkplace.Items.Add(li);
      }


      ViewState["Workplaces"] = _workplaces;

      hpValuesChanged.Value = "true";
      hpShowSelectWorkplaceDlg.Value = "false";
    }

    private void SelectWorkplaceDlgCancel_Click(object sender, EventArgs e)
    {
      hpShowSelectWorkplaceDlg.Value = "false";
    }

    private void SelectActivityDlgSave_Click(object sender, EventArgs e)
    {
      if (ddlSelectActivityDlg.SelectedIndex < 0)
      {
        lblSelectActivityDlgActivityError.Text = rsSelectActivityDlgActivityError;
        lblSelectActivityDlgActivityError.CssClass = @"error";
        return;
      }
      lblSelectActivityDlgActivityError.CssClass = @"hide";

      APS400nAdministrator.Core.Relationship relationship = null;
      // "0" marks add mode set by AddActivityButton_Click; otherwise the entry with that work id
      // is changed in place.
      if (hpSelectActivityDlgSelectedActivity.Value == "0")
      {
        relationship = new APS400nAdministrator.Core.Relationship();
        _activities.Add(relationship);
      }
      else
      {
        relationship = _activities.Single(x => x.IdLeft.ToString() == hpSelectActivityDlgSelectedActivity.Value);
      }

      relationship.IdLeft = int.Parse(ddlSelectActivityDlg.SelectedValue);
      relationship.IdRight = _selectedContractId;
      ListItem li = new ListItem();
      li.Text = ddlSelectActivityDlg.SelectedItem.Text;
      li.Value = relationship.IdLeft.ToString();
      if (hpSelectActivityDlgSelectedActivity.Value == "0")
      {
        lbActivity.Items.Add(li);
      }
      

      ViewState["Activities"] = _activities;

      hpValuesChanged.Value = "true";
      hpShowSelectActivityDlg.Value = "false";
      // A new activity changes which trainings members need and which folders may hold the
      // members, so every member is recoloured and the folder list rebuilt.
      foreach (ListItem item in lbPersons.Items)
      {
        UnderColor(item, null);
      }

      if (lbPersons.Items.Count > 0) ddlContractor.Enabled = false;
      else ddlContractor.Enabled = true;

      APS400nAdministrator.Database.IDDatabase db;

      db = new APS400nAdministrator.Database.IDDatabase(Foundation.Cfg.APSConnectionString, false);
      db.Open();
      RefreshContractors(db);
    }

    /// <summary>
    /// Builds the same folder list as the first load of Page_Load, but ignores activities flagged
    /// Deleted in the permission filter and restores the current selection by value.
    /// </summary>
    private void RefreshContractors(APS400nAdministrator.Database.IDDatabase database)
    {
      string selectedValue = string.Empty;
      // The selected value is remembered before Clear, since clearing drops the selection.
      if (ddlContractor.Items.Count > 0) selectedValue = ddlContractor.SelectedItem.Value;
      ddlContractor.Items.Clear();

      // Build treeview as list to fill the ddlContractor
      List<APS400nAdministrator.Core.IDFolder> sourceList = new List<APS400nAdministrator.Core.IDFolder>();
      List<APS400nAdministrator.Core.IDFolder> targetList = new List<APS400nAdministrator.Core.IDFolder>();
      APS400nAdministrator.Core.IDFolderCollection _IDFolderCollection = new APS400nAdministrator.Core.IDFolderCollection();
      database.LoadIDStromCollection(_IDFolderCollection);
      foreach (APS400nAdministrator.Core.IDFolder item in _IDFolderCollection)
      {
        sourceList.Add(item);
      }
      if (sourceList.Count > 0)
      {
        // Root
        APS400nAdministrator.Core.IDFolder root = sourceList.First(a => a.Parent == null);
        root.Tag = 0;
        targetList.Add(root);
        sourceList.Remove(root);

        int i = 1;
        while (sourceList.Count > 0)
        {
          // Folders whose parent is not in the tree (a second root) are left out instead of looping on
          int remainingBefore = sourceList.Count;
          for (int j = 0; j < targetList.Count; j++)
          {
            int numOfChildren = 0;
            List<APS400nAdministrator.Core.IDFolder> gatheredList = new List<APS400nAdministrator.Core.IDFolder>();
            for (int k = sourceList.Count - 1; k >= 0; k--)
            {
              if (sourceList[k].Parent != null)
              {
                if (sourceList[k].Parent.Id == targetList[j].Id)
                {
                  gatheredList.Add(sourceList[k]);
                  sourceList.RemoveAt(k);
                }
              }
            }
            gatheredList = gatheredList.OrderByDescending(a => a.Name).ToList();
            foreach (APS400nAdministrator.Core.IDFolder item in gatheredList)
            {
              for (int l = 0; l < i; l++)
              {
                item.Tag = i;
              }
              targetList.Insert(j + 1, item);
              numOfChildren++;
            }
            j = j + numOfChildren;
          }
          i++;
          if (sourceList.Count == remainingBefore) break;
        }
      }

      database.LoggedInUser = database.GetIDPerson(_loggedUserData.Id);

      // Filter out folders above desired root
      int desiredRootId = (int)database.ReadPromennaValue("EHSContractorsRoot", 0);
      for (int j = targetList.Count - 1; j >= 0; j--)
      {
        if (!_IDFolderCollection.IsEHSSubFolder(targetList[j].Id, desiredRootId))
        {
          targetList.RemoveAt(j);
        }
      }

      // Insert space offsets to names
      string space = "&nbsp;&nbsp;";
      if (targetList.Count > 0)
      {
        int minLevel = targetList.Min(x => (int)x.Tag);
        foreach (APS400nAdministrator.Core.IDFolder item in targetList)
        {
          string str = string.Empty;
          for (int i = 0; i < ((int)item.Tag - minLevel); i++)
          {
            str += space;
          }
          item.Name = Server.HtmlDecode(str + item.Name);
        }
      }

      // Show only non-restricted folders - all members will have all activities-rights
      foreach (APS400nAdministrator.Core.IDFolder item in targetList)
      {
        List<APS400nAdministrator.Core.Link> idPersons = database.EHSWork_UzelLoad_idUzel(item.Id);
        bool pravoForAll = true;
        foreach (APS400nAdministrator.Core.Relationship work in _activities)
        {
          // Deleted activities are ignored, so a folder excluded only by a removed activity
          // becomes selectable again.
          if ((!work.Deleted) && (idPersons.Find(x => x.Id == work.IdLeft) == null))
          {
            pravoForAll = false;
            break;
          }
        }

        if (pravoForAll)
        {
          ListItem cont = new ListItem();
          cont.Value = item.Id.ToString();
          cont.Text = item.Name;
          ddlContractor.Items.Add(cont);
        }
      }
      // The earlier selection is restored by value; an empty previous value leaves the new list
      // without an explicit selection.
      if (!string.IsNullOrEmpty(selectedValue)) ddlContractor.SelectedValue = selectedValue;
    }

    private void SelectActivityDlgCancel_Click(object sender, EventArgs e)
    {
      hpShowSelectActivityDlg.Value = "false";
    }

    private void RemoveActivityButton_Click(object sender, EventArgs e)
    {
      if (lbActivity.SelectedItem != null)
      {
        // Stores the selected work id for DeleteActivityDlgYes_Click and opens the confirmation.
        APS400nAdministrator.Core.Relationship rela = _activities.Find(r => r.IdLeft.ToString() == lbActivity.SelectedValue);
        hpSelectActivityDlgSelectedActivity.Value = rela.IdLeft.ToString();
        hpShowDeleteActivityDlg.Value = "true";
      }
    }

    private void AddActivityButton_Click(object sender, EventArgs e)
    {
      APS400nAdministrator.Database.IDDatabase db;

      db = new APS400nAdministrator.Database.IDDatabase(Foundation.Cfg.APSConnectionString, false);
      db.Open();
      db.LoggedInUser = _loggedUserData;

      // Choices are the works linked to the selected contractor folder for which the logged user
      // holds a permission, minus the live activities. Example: the folder links works 1, 2 and 3,
      // the user has permissions for 2 and 3, and 3 is already assigned: only 2 is offered.
      List<int> usedIdList = new List<int>();
      foreach (APS400nAdministrator.Core.Relationship item in _activities)
      {
        if (!item.Deleted)
        {
          usedIdList.Add(item.IdLeft);
        }
      }

      List<int> idList_Work = db.EHSRequestPermissionGetIdList_idOsoba(_loggedUserData.Id, false, true);
      List<APS400nAdministrator.Core.EHSRequestPermission> idListWork = new List<APS400nAdministrator.Core.EHSRequestPermission>();
      foreach (var item in idList_Work)
      {
        idListWork.Add(db.EHSRequestPermissionLoad(item));
      }

      List<APS400nAdministrator.Core.EHSWork> currList = new List<APS400nAdministrator.Core.EHSWork>();
      List<int> currListId = new List<int>();
      foreach (var item in db.EHSWork_UzelLoad_idUzel(int.Parse(ddlContractor.SelectedValue)))
      {
        if (idListWork.Find(x => x.Id_EHSWork == item.Id) != null)
        {
          currListId.Add(item.Id);
        }
      }
      foreach (var item in currListId)
      {
        if (!usedIdList.Contains(item))
        {
          currList.Add(db.EHSWorkLoad(item));
        }
      }
      // With nothing left to offer, the no-more-activities dialog opens instead of the selector.
      if (currList.Count == 0)
      {
        hpShowNoMoreActivitiesDlg.Value = "true";
        return;
      }

      ddlSelectActivityDlg.Items.Clear();
      foreach (APS400nAdministrator.Core.EHSWork item in currList)
      {
        ddlSelectActivityDlg.Items.Add(new ListItem(item.Name, item.Id.ToString()));
      }
      hpSelectActivityDlgSelectedActivity.Value = "0";
      hpShowSelectActivityDlg.Value = "true";
    }

    private void DeleteActivityDlgNo_Click(object sender, EventArgs e)
    {
    }

    private void DeleteActivityDlgYes_Click(object sender, EventArgs e)
    {
      // Only the live entry for that work id is flagged; the list item is removed and members are
      // recoloured, since fewer trainings may now be required.
      var item = _activities.Single(x => x.IdLeft.ToString() == hpSelectActivityDlgSelectedActivity.Value && !x.Deleted);
      item.Deleted = true;
      lbActivity.Items.Remove(lbActivity.SelectedItem);
      ViewState["Activities"] = _activities;

      hpValuesChanged.Value = "true";
      foreach (ListItem item1 in lbPersons.Items)
      {
        UnderColor(item1, null);
      }

      if (lbPersons.Items.Count > 0) ddlContractor.Enabled = false;
      else ddlContractor.Enabled = true;

      APS400nAdministrator.Database.IDDatabase db;

      db = new APS400nAdministrator.Database.IDDatabase(Foundation.Cfg.APSConnectionString, false);
      db.Open();
      RefreshContractors(db);
    }

    private void DeletePersonDlgNo_Click(object sender, EventArgs e)
    {
    }

    private void DeletePersonDlgYes_Click(object sender, EventArgs e)
    {
      // The person id stored by RemovePersonButton_Click picks the entry; it stays in _members
      // flagged Deleted so Save deletes the row. Once the last member is gone, the contractor
      // folder can be changed again.
      var item = _members.Single(x => x.Id_Person.ToString() == hpAddPersonSelectedPerson.Value);
      item.Deleted = true;
      lbPersons.Items.Remove(lbPersons.SelectedItem);
      ViewState["Members"] = _members;
      hpValuesChanged.Value = "true";
      if (lbPersons.Items.Count > 0) ddlContractor.Enabled = false;
      else ddlContractor.Enabled = true;
    }

    private void AddPersonDlgCancel_Click(object sender, EventArgs e)
    {
      hpShowAddPersonDlg.Value = "false";
    }

    /// <summary>
    /// Validates the member's dates and person, then adds, revives or updates a member entry and
    /// recolours every listed member.
    /// </summary>
    private void AddPersonDlgSave_Click(object sender, EventArgs e)
    {
      int dateCheckResult = 0;
      string formatString = "yyyy/MM/dd";

      DateTime parsedDateFrom;
      // An unreadable From date stops at once; the To checks below run only after it parses.
      if (!DateTime.TryParseExact(tbAddPersonDlgFrom.Text, formatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDateFrom))
      {
        lblAddPersonDlgFromError.Text = rsDateStartErrorInvalid;
        lblAddPersonDlgFromError.CssClass = @"error";
        return;
      }
      lblAddPersonDlgFromError.CssClass = @"hide";
      parsedDateFrom = new DateTime(parsedDateFrom.Year, parsedDateFrom.Month, parsedDateFrom.Day);

      DateTime parsedDateTo;
      if (!DateTime.TryParseExact(tbAddPersonDlgTo.Text, formatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDateTo))
      {
        dateCheckResult = 1;
      }
      else
      {
        // To is moved to the last second of its day, so a member ending today is still valid.
        // Example: today's date becomes today 23:59:59, which is not before now, while yesterday's
        // date gives code 2.
        DateTime parsedDateTo2 = new DateTime(parsedDateTo.Year, parsedDateTo.Month, parsedDateTo.Day);
        parsedDateTo2 = parsedDateTo2.AddDays(1);
        parsedDateTo = parsedDateTo2.AddSeconds(-1);
        if (parsedDateTo < DateTime.Now)
        {
          dateCheckResult = 2;
        }
        else if (parsedDateTo < parsedDateFrom)
        {
          dateCheckResult = 3;
        }
      }

      // The codes mean the same as in DatesCheck: 1 unreadable To, 2 To before now, 3 To before
      // From.
      if (dateCheckResult > 0)
      {
        if (dateCheckResult == 1)
        {
          lblAddPersonDlgToError.Text = rsDateStopErrorInvalid;
          lblAddPersonDlgToError.CssClass = @"error";
        }
        else if (dateCheckResult == 2)
        {
          lblAddPersonDlgToError.Text = rsDateStopErrorPast;
          lblAddPersonDlgToError.CssClass = @"error";
        }
        else if (dateCheckResult == 3)
        {
          lblAddPersonDlgToError.Text = rsDateStopErrorBeforeStart;
          lblAddPersonDlgToError.CssClass = @"error";
        }
        return;
      }
      else
      {
        lblAddPersonDlgToError.CssClass = @"hide";
      }

      // The person check runs only after both dates have passed.
      if (ddlAddPersonDlgPerson.SelectedIndex < 0)
      {
        lblAddPersonDlgPersonError.Text = rsPersonNotSelectedError;
        lblAddPersonDlgPersonError.CssClass = @"error";
        return;
      }
      lblAddPersonDlgPersonError.CssClass = @"hide";

      APS400nAdministrator.Core.EHSContractMember member = null;
      // In add mode an existing entry for the same person, even one flagged Deleted, is reused and
      // revived, so adding a person again does not create a second entry.
      if (hpAddPersonSelectedPerson.Value == "0")
      {
        bool added = false;
        foreach (var item in _members)
        {
          if (item.Id_Person.ToString() == ddlAddPersonDlgPerson.SelectedValue)
          {
            added = true;
            member = item;
            member.Deleted = false;
            break;
          }
        }

        if (!added)
        {
          member = new APS400nAdministrator.Core.EHSContractMember();
          _members.Add(member);
        }
      }
      else
      {
        member = _members.Single(x => x.Id_Person.ToString() == hpAddPersonSelectedPerson.Value);
      }

      member.Description = tbAddPersonDlgNote.Text;
      member.From = parsedDateFrom;
      // _selectedContract.Id is still 0 for a new contract; Save sets the real id on every member
      // before saving it.
      member.Id_EHSContract = _selectedContract.Id;
      member.Id_Person = int.Parse(ddlAddPersonDlgPerson.SelectedValue);
      member.To = parsedDateTo;
      ListItem li = new ListItem();
      li.Text = ddlAddPersonDlgPerson.SelectedItem.Text;
      li.Value = member.Id_Person.ToString();
      // Only add mode adds a list item; in edit mode the item for that person already exists.
      if (hpAddPersonSelectedPerson.Value == "0")
      {
        lbPersons.Items.Add(li);
      }
      ViewState["Members"] = _members;
      hpValuesChanged.Value = "true";
      hpShowAddPersonDlg.Value = "false";

      if (lbPersons.Items.Count > 0) ddlContractor.Enabled = false;
      else ddlContractor.Enabled = true;

      foreach (ListItem lbi in lbPersons.Items)
      {
        UnderColor(lbi, null);
      }
      
    }

    private void RemovePersonButton_Click(object sender, EventArgs e)
    {
      if (lbPersons.SelectedItem != null)
      {
        // The member's person id is kept for DeletePersonDlgYes_Click and the confirmation opens.
        APS400nAdministrator.Core.EHSContractMember member = _members.Find(m => m.Id_Person.ToString() == lbPersons.SelectedValue);
        hpAddPersonSelectedPerson.Value = member.Id_Person.ToString();
        hpShowDeletePersonDlg.Value = "true";
      }
    }

    private void ModifyPersonButton_Click(object sender, EventArgs e)
    {
      if (lbPersons.SelectedItem != null)
      {
        // The edit dialog offers only the member being edited, looked up among the persons of the
        // currently selected contractor folder.
        AddPersonDlg.Attributes["Title"] = rsAddPersonDlgTitleEdit;

        APS400nAdministrator.Database.IDDatabase db;
        db = new APS400nAdministrator.Database.IDDatabase(Foundation.Cfg.APSConnectionString, false);
        db.Open();
        db.LoggedInUser = _loggedUserData;

        APS400nAdministrator.Core.EHSContractMember member = _members.Find(m => m.Id_Person.ToString() == lbPersons.SelectedValue);
        APS400nAdministrator.Core.IDFolder idu = db.LoadIDStromCollection().Cast<APS400nAdministrator.Core.IDFolder>().Single(x => x.Id.ToString() == ddlContractor.SelectedValue);
        ddlAddPersonDlgPerson.Items.Clear();
        ddlAddPersonDlgPerson.Items.Add(new ListItem(db.LoadIDPersonCollection(idu).Cast<APS400nAdministrator.Core.IDPerson>().Single(x => x.Id == member.Id_Person).ToString(), member.Id_Person.ToString()));
        tbAddPersonDlgFrom.Text = member.From.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
        tbAddPersonDlgTo.Text = member.To.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
        tbAddPersonDlgNote.Text = member.Description;
        hpAddPersonSelectedPerson.Value = member.Id_Person.ToString();
        hpShowAddPersonDlg.Value = "true";

        // Tells the next Page_Load to skip one round of recolouring.
        ViewState["UnderColor"] = "false";
      }
    }

    private void AddPersonButton_Click(object sender, EventArgs e)
    {
      APS400nAdministrator.Database.IDDatabase db;

      db = new APS400nAdministrator.Database.IDDatabase(Foundation.Cfg.APSConnectionString, false);
      db.Open();
      db.LoggedInUser = _loggedUserData;

      // Live members are excluded so a person cannot be listed twice; deleted ones may be picked
      // again and are revived by AddPersonDlgSave_Click.
      List<int> usedIdList = new List<int>();
      AddPersonDlg.Attributes["Title"] = rsAddPersonDlgTitleNew;
      foreach (APS400nAdministrator.Core.EHSContractMember item in _members)
      {
        if (!item.Deleted)
        {
          usedIdList.Add(item.Id_Person);
        }
      }

      // Candidates are the persons of the selected contractor folder.
      APS400nAdministrator.Core.IDFolder idu = db.LoadIDStromCollection().Cast<APS400nAdministrator.Core.IDFolder>().Single(x => x.Id.ToString() == ddlContractor.SelectedValue);
      APS400nAdministrator.Core.IDPersonCollection currList = db.LoadIDPersonCollection(idu);
      for (int i = currList.Count - 1; i >= 0; i--)
      {
        if (usedIdList.Contains(currList[i].Id))
        {
          currList.RemoveAt(i);
        }
      }
      ddlAddPersonDlgPerson.Items.Clear();
      foreach (APS400nAdministrator.Core.IDPerson item in currList)
      {
        ddlAddPersonDlgPerson.Items.Add(new ListItem(item.ToString(), item.Id.ToString()));
      }

      string formatString = "yyyy/MM/dd";
      DateTime parsedDateFrom;
      // Defaults follow the contract dates: From is the contract start, or today if that cannot be
      // read, and To is the contract end, raised to From when it is earlier or unreadable.
      // Example: an unreadable start and an unreadable end give today for both.
      if (!DateTime.TryParseExact(dateStartPicker.Text, formatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDateFrom))
      {
        parsedDateFrom = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
      }

      DateTime parsedDateTo;
      if (DateTime.TryParseExact(dateStopPicker.Text, formatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDateTo))
      {
        if (parsedDateTo < parsedDateFrom) parsedDateTo = parsedDateFrom;
      }
      else
      {
        parsedDateTo = parsedDateFrom;
      }

      tbAddPersonDlgFrom.Text = parsedDateFrom.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
      tbAddPersonDlgTo.Text = parsedDateTo.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
      tbAddPersonDlgNote.Text = string.Empty;
      hpAddPersonSelectedPerson.Value = "0";
      hpShowAddPersonDlg.Value = "true";
    }

    private void DeleteDlgButtonNo_Click(object sender, EventArgs e)
    {
      // No logic needed
    }

    private void DeleteDlgButtonYes_Click(object sender, EventArgs e)
    {
      // Only a saved visit in full edit may be deleted, as the delete button shows
      if (_editableStatus != EditableStatus.FullEdit || _selectedContractId == 0) return;

      // Delete
      APS400nAdministrator.Database.IDDatabase db;

      db = new APS400nAdministrator.Database.IDDatabase(Foundation.Cfg.APSConnectionString, false);
      db.Open();
      db.LoggedInUser = _loggedUserData;

      // A Deleted status row is written before EHSContractDelete runs.
      APS400nAdministrator.Core.EHSContractStatus status = new APS400nAdministrator.Core.EHSContractStatus();
      status.DateTime = DateTime.Now;
      status.Description = string.Empty;
      status.Id_EHSContract = _selectedContractId;
      status.Id_Person = _loggedUserData.Id;
      status.EHSStatus = APS400nAdministrator.Core.EHSStatuses.Deleted;
      db.EHSContractStatusSave(status);
      db.EHSContractDelete(_selectedContractId);

      // Back to the EHSContractList
      Response.Redirect("EHSContractList.aspx");
    }

    private void UnsavedChangesDlgButtonYes_Click(object sender, EventArgs e)
    {
      // When validation fails Save returns false and the page stays, showing the error labels,
      // instead of leaving.
      if (Save() == true)
      {
        Response.Redirect(GetRedirectAddress());
      }
    }

    private void UnsavedChangesDlgButtonNo_Click(object sender, EventArgs e)
    {
      Response.Redirect(GetRedirectAddress());
    }

    /// <summary>
    /// Returns the address from hpRedirectAddress only if it is a relative URI or an absolute http
    /// or https address on the host of the current request; anything else, including addresses
    /// starting with // or a backslash, falls back to EHSContractList.aspx.
    /// </summary>
    private string GetRedirectAddress()
    {
      string address = hpRedirectAddress.Value;
      if (string.IsNullOrEmpty(address)) return "EHSContractList.aspx";
      string trimmed = address.Trim();
      if (trimmed.StartsWith("//") || trimmed.StartsWith("/\\") || trimmed.StartsWith("\\")) return "EHSContractList.aspx";

      Uri uri;
      // Example: a plain page name passes as relative; an absolute address with another scheme or
      // another host falls through to the list page.
      if (Uri.TryCreate(trimmed, UriKind.Relative, out uri)) return trimmed;
      if (Uri.TryCreate(trimmed, UriKind.Absolute, out uri)
        && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
        && string.Equals(uri.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase))
      {
        return trimmed;
      }
      return "EHSContractList.aspx";
    }

    private void CancelButton_Click(object sender, EventArgs e)
    {
      // Ended contracts return to the history list, all others to the active list.
      if (ended)
      {
        Response.Redirect("EHSHistoryContractList.aspx");
      }
      else
      {
        Response.Redirect("EHSContractList.aspx");
      }
    }

    private void SaveButton_Click(object sender, EventArgs e)
    {
      if (Save() == true)
      {
        // Back to the EHSContractList
        Response.Redirect("EHSContractList.aspx");
      }
    }

    /// <summary>
    /// Checks name, activities, dates, route, contractor folder and responsible person in that
    /// order, stopping at the first failure with its label shown; then writes the contract, a
    /// status row, members, activities, places and workplaces, and sends mails. Returns true only
    /// when all of that has run.
    /// </summary>
    private bool Save()
    {
      APS400nAdministrator.Database.IDDatabase db;

      db = new APS400nAdministrator.Database.IDDatabase(Foundation.Cfg.APSConnectionString, false);
      db.Open();

      // Validate Name - not empty
      if (tbName.Text.Trim() == string.Empty)
      {
        lblNameError.Text = rsNameErrorEmpty;
        lblNameError.CssClass = @"error";
        return false;
      }
      else
      {
        lblNameError.CssClass = @"hide";
      }

      // Validate Activity - not empty
      if (lbActivity.Items.Count == 0)
      {
        // Counts the listed activities; removed ones are taken out of the list box, so only live
        // activities count.
        lblActivityError.Text = rsActivitiesErrorEmpty;
        lblActivityError.CssClass = @"error";
        return false;
      }
      else
      {
        lblActivityError.CssClass = @"hide";
      }

      // Validate both dates
      DateTime parsedDateStart;
      DateTime parsedDateStop;
      if (!DatesCheck(out parsedDateStart, out parsedDateStop))
      {
        return false;
      }

      // Validate Route - not empty
      if (ddlRoute.SelectedIndex < 0)
      {
        lblRouteError.Text = rsRouteError;
        lblRouteError.CssClass = @"error";
        return false;
      }
      else
      {
        lblRouteError.CssClass = @"hide";
      }

      // Validate contractor
      if (ddlContractor.SelectedIndex < 0)
      {
        lblContractorError.Text = rsContractorError;
        lblContractorError.CssClass = @"error";
        return false;
      }
      else
      {
        lblContractorError.CssClass = @"hide";
      }

      // Contracting person
      if (ddlResponsiblePerson.SelectedIndex < 0)
      {
        lblResponsiblePersonError.Text = rsResponsiblePersonError;
        lblResponsiblePersonError.CssClass = @"error";
        return false;
      }
      else
      {
        lblResponsiblePersonError.CssClass = @"hide";
      }


      // Save _selectedContract
      if (_selectedContractId == 0) _selectedContract = new APS400nAdministrator.Core.EHSContract();
      // To evaluate originDate != newDate in the end, when the mail should send automatically
      int originYear = _selectedContract.To.Year;
      // Only the date part of the old end is kept, so the mail check below compares whole days and
      // ignores times.
      int originMonth = _selectedContract.To.Month;
      int originDay = _selectedContract.To.Day;
      _selectedContract.Description = tbNote.InnerText;
      _selectedContract.From = parsedDateStart;
      // The contract is saved without its child lists; each list is written through its own calls
      // below.
      _selectedContract.Id_AttendantWorkplaceList = null;
      // The logged user becomes the contracting person on every save, not only on creation.
      _selectedContract.Id_ContractingPerson = _loggedUserData.Id;
      _selectedContract.Id_EHSContractStatusList = null;
      _selectedContract.Id_EHSWorkList = null;
      _selectedContract.Id_Folder = int.Parse(ddlContractor.SelectedValue);
      _selectedContract.Id_MemberList = null;
      _selectedContract.Id_ResponsiblePerson = int.Parse(ddlResponsiblePerson.SelectedValue);
      _selectedContract.Name = tbName.Text;
      _selectedContract.Place = tbPlace.Text;
      _selectedContract.Id_Route = int.Parse(ddlRoute.SelectedValue);
      _selectedContract.To = parsedDateStop;

      db.LoggedInUser = _loggedUserData;
      db.EHSContractSave(_selectedContract);

      // If new end is set, notify such fact
      if (_selectedContractId > 0)
      {
        // The near-end mail goes out only for a saved contract that has a positive Id_MailNearEnd
        // and whose end day changed.
        if (_selectedContract.Id_MailNearEnd > 0)
        {
          if ((parsedDateStop.Year != originYear) || (parsedDateStop.Month != originMonth) || (parsedDateStop.Day != originDay))
          {
            APSAdministrator.Mailing.Mailing.EHSMail_ContractNearEnd(db.ConnectionString, _selectedContractId, _loggedUserData.Id);
          }
        }
      }



      // Status update
      APS400nAdministrator.Core.EHSContractStatus statusUpdate = new APS400nAdministrator.Core.EHSContractStatus();
      // New contracts get Enqueued and saved ones Edited; Page_Load ignores Edited rows when
      // picking the current status, so saving does not change the editing mode.
      statusUpdate.DateTime = DateTime.Now;
      statusUpdate.Description = string.Empty;
      statusUpdate.Id_EHSContract = _selectedContract.Id;
      statusUpdate.Id_Person = _loggedUserData.Id;
      if (_selectedContractId == 0)
      {
        statusUpdate.EHSStatus = APS400nAdministrator.Core.EHSStatuses.Enqueued;
      }
      else
      {
        statusUpdate.EHSStatus = APS400nAdministrator.Core.EHSStatuses.Edited;
      }
      db.EHSContractStatusSave(statusUpdate);

      // Save members
      for (int i = _members.Count - 1; i >= 0; i--)
      {
        // The backward loop prunes before writing: unchanged entries are dropped, and a Deleted
        // entry is dropped when a live entry for the same person also exists. Going backwards
        // keeps RemoveAt from shifting entries not yet visited.
        if (_members[i].Changed)
        {
          if (_members[i].Deleted)
          {
            var item = _members.Find(x => x.Id_Person == _members[i].Id_Person && x.Deleted == false);
            if (item != null)
            {
              _members.RemoveAt(i);
            }
          }
        }
        else
        {
          _members.RemoveAt(i);
        }
      }
      foreach (APS400nAdministrator.Core.EHSContractMember member in _members)
      {
        if (member.Deleted)
        {
          db.EHSContractMemberDelete(new APS400nAdministrator.Core.Relationship(_selectedContractId, member.Id_Person));
        }
        else
        {
          member.Id_EHSContract = _selectedContract.Id;
          // The member's Id is rebuilt from the saved contract id, so members added before the
          // first save get the right key.
          member.Id = new APS400nAdministrator.Core.Relationship(_selectedContract.Id, member.Id_Person);
          db.EHSContractMemberSave(member);

          // For members with Entered set and a Tag of true from UnderColor, the person's card
          // expiry is recalculated.
          if (member.Entered && (bool)member.Tag)
          {
            APS400nAdministrator.Core.IDPerson person = db.GetIDPerson(member.Id_Person);
            DateTime validTo = DateTime.MaxValue;

            List<APS400nAdministrator.Core.EHSAppliedTraining> ucastSkol = new List<APS400nAdministrator.Core.EHSAppliedTraining>();
            List<APS400nAdministrator.Core.Link> skoleni = new List<APS400nAdministrator.Core.Link>();
            List<int> apphsApInfoIdL = db.EHSAppliedTrainingGetIdList_idPerson(false, true, person.Id);
            // Activities are written later in Save, so this reads the contract's activity links as
            // stored before this save.
            foreach (APS400nAdministrator.Core.Relationship rel in db.EHSWork_ContractLoad_Contract(member.Id_EHSContract))
            {
              foreach (APS400nAdministrator.Core.Link item in db.EHSWork_EHSTrainingLoad_idWork(rel.IdLeft))
              {
                if (skoleni.Find(x => x.Id == item.Id) == null)
                {
                  skoleni.Add(item);
                }
              }
            }

            foreach (int apphsIdL in apphsApInfoIdL)
            {
              ucastSkol.Add(db.EHSAppliedTrainingLoad(apphsIdL));
            }

            // validTo becomes the earliest ValidTo among the person's applied trainings that the
            // contract's works require, or stays DateTime.MaxValue when none match.
            foreach (APS400nAdministrator.Core.EHSAppliedTraining train in ucastSkol)
            {
              if ((skoleni.Find(x => x.Id == train.Id_EHSTraining) != null) && (validTo > train.ValidTo))
              {
                validTo = train.ValidTo;
              }
            }

            // Example: if a required training expires before the member's To, CardExp gets that
            // expiry; with no matching training the member's To is used.
            person.CardExp = member.To < validTo ? member.To : validTo;
            db.SaveIDPerson(person);

          }
        }
      }

      // Save activities
      for (int i = _activities.Count - 1; i >= 0; i--)
      {
        // Same pruning as for members, keyed by work id. Example: an activity removed and then
        // added again leaves a Deleted entry and a new one; the Deleted one is dropped and only
        // the new one is saved.
        if (_activities[i].Changed)
        {
          if (_activities[i].Deleted)
          {
            var item = _activities.Find(x => x.IdLeft == _activities[i].IdLeft && x.Deleted == false);
            if (item != null)
            {
              _activities.RemoveAt(i);
            }
          }
        }
        else
        {
          _activities.RemoveAt(i);
        }
      }
      foreach (APS400nAdministrator.Core.Relationship activity in _activities)
      {
        if (activity.Deleted)
        {
          // Deletion uses the IdRight stored when the entry was loaded or added.
          db.EHSWork_ContractDelete(activity.IdLeft, activity.IdRight);
        }
        else
        {
          // IdRight is set to the saved contract id, replacing the 0 given to activities added
          // before the first save.
          activity.IdRight = _selectedContract.Id;
          db.EHSWork_ContractSave(activity);
        }
      }

      // Save places, in the order they were listed, so a removed place added again stays
      for (int i = 0; i < _places.Count; i++)
      {
        // Example: place 5 removed and then added again leaves a Deleted entry followed by a new
        // one, so the assignment is deleted and then saved, ending up present. Only entries with
        // Changed set are written.
        if (_places[i].Changed)
        {
          if (_places[i].Deleted)
          {
            db.EHSContract_EHSPlaceDelete(_selectedContract.Id, _places[i].Id);
          }
          else
          {
            db.EHSContract_EHSPlaceSave(_selectedContract.Id, _places[i].Id);
          }
        }
      }

      // Save workplaces
      int defaultWorkplace = (int)db.ReadPromennaValue("WebAWP_Con_DefaultWP", 0);
      // With a default workplace the list is ignored: a new contract gets a link to that
      // workplace, and saved contracts keep their links unchanged.
      if (defaultWorkplace > 0)
      {
        if (_selectedContractId == 0)
        {
          APS400nAdministrator.Core.Relationship relationship = new APS400nAdministrator.Core.Relationship(_selectedContract.Id, defaultWorkplace);
          db.IDAttendantWorkplace_EHSContractSave(relationship);
        }
      }
      else
      {
        for (int i = _workplaces.Count - 1; i >= 0; i--)
        {
          if (_workplaces[i].Changed)
          {
            if (_workplaces[i].Deleted)
            {
              // Same pruning as for members, keyed by workplace id.
              var item = _workplaces.Find(x => x.IdRight == _workplaces[i].IdRight && x.Deleted == false);
              if (item != null)
              {
                _workplaces.RemoveAt(i);
              }
            }
          }
          else
          {
            _workplaces.RemoveAt(i);
          }
        }
        foreach (APS400nAdministrator.Core.Relationship workplace in _workplaces)
        {
          if (workplace.Deleted)
          {
            db.IDAttendantWorkplace_EHSContractDelete(workplace);
          }
          else
          {
            // IdLeft is set to the saved contract id, replacing the 0 given to workplaces added
            // before the first save.
            workplace.IdLeft = _selectedContract.Id;
            db.IDAttendantWorkplace_EHSContractSave(workplace);
          }
        }
      }

      // Notify about creation
      if (_selectedContractId == 0)
      {
        // The creation mail is sent last, after all child rows have been written.
        APSAdministrator.Mailing.Mailing.EHSMail_ContractCreated(db.ConnectionString, _selectedContract.Id, _loggedUserData.Id);        
      }



      return true;
    }

    /// <summary>
    /// Parses both pickers in the exact yyyy/MM/dd invariant format, shows an error on the matching
    /// label and returns false on the first failing rule. The out parameters are set to default
    /// first so every early return leaves them assigned.
    /// </summary>
    private bool DatesCheck(out DateTime parsedDateStart, out DateTime parsedDateStop)
    {
      int dateCheckResult = 0;
      string formatString = "yyyy/MM/dd";
      parsedDateStart = default(DateTime);
      parsedDateStop = default(DateTime);


      if (!DateTime.TryParseExact(dateStartPicker.Text, formatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDateStart))
      {
        lblStartDateError.Text = rsDateStartErrorInvalid;
        lblStartDateError.CssClass = @"error";
        return false;
      }
      lblStartDateError.CssClass = @"hide";
      parsedDateStart = new DateTime(parsedDateStart.Year, parsedDateStart.Month, parsedDateStart.Day);

      if (!DateTime.TryParseExact(dateStopPicker.Text, formatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDateStop))
      {
        dateCheckResult = 1;
      }
      else
      {
        DateTime parsedDateStop2 = new DateTime(parsedDateStop.Year, parsedDateStop.Month, parsedDateStop.Day);
        parsedDateStop2 = parsedDateStop2.AddDays(1);
        // The stop date becomes the last second of its day, so a visit ending today passes the
        // not-in-the-past rule. Example: start and stop both today give a stop at 23:59:59, not
        // before now and not before start, so the check succeeds.
        parsedDateStop = parsedDateStop2.AddSeconds(-1);
        if (parsedDateStop < DateTime.Now)
        {
          dateCheckResult = 2;
        }
        else if (parsedDateStop < parsedDateStart)
        {
          dateCheckResult = 3;
        }
      }

      // Codes: 1 unreadable stop, 2 stop before now, 3 stop before start; the past check comes
      // first, so a stop that is both past and before the start reports 2.
      if (dateCheckResult > 0)
      {
        if (dateCheckResult == 1)
        {
          lblStopDateError.Text = rsDateStopErrorInvalid;
          lblStopDateError.CssClass = @"error";
        }
        else if (dateCheckResult == 2)
        {
          lblStopDateError.Text = rsDateStopErrorPast;
          lblStopDateError.CssClass = @"error";
        }
        else if (dateCheckResult == 3)
        {
          lblStopDateError.Text = rsDateStopErrorBeforeStart;
          lblStopDateError.CssClass = @"error";
        }
        return false;
      }
      else
      {
        lblStopDateError.CssClass = @"hide";
      }

      return true;
    }

    /// <summary>
    /// When both dates pass DatesCheck, every member, flagged Deleted or not, takes the new start
    /// as From, and one whose From is then later than its To takes the contract end as To.
    /// </summary>
    protected void dateStartPicker_TextChanged(object sender, EventArgs e)
    {
      DateTime parsedDateStart;
      DateTime parsedDateStop;

      if (DatesCheck(out parsedDateStart, out parsedDateStop))
      {
        foreach (var item in _members)
        {
          item.From = parsedDateStart;
          if (item.From > item.To) item.To = parsedDateStop;
        }
      }
    }

    /// <summary>
    /// Mirrors the start handler: every member takes the new end as To, and one whose From is then
    /// later than that takes the contract start as From.
    /// </summary>
    protected void dateStopPicker_TextChanged(object sender, EventArgs e)
    {
      DateTime parsedDateStart;
      DateTime parsedDateStop;

      if (DatesCheck(out parsedDateStart, out parsedDateStop))
      {
        foreach (var item in _members)
        {
          item.To = parsedDateStop;
          if (item.From > item.To) item.From = parsedDateStart;
        }
      }
    }

    protected void NoMorePlacesDlgOK_Click(object sender, EventArgs e)
    {
      hpShowNoMorePlacesDlg.Value = "false";
    }
  }
}
