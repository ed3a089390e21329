/*
 * Shows and processes a form for creating, editing or deleting one person's applied EHS
 * qualification: its expiry date, a note, and the trainer who records it. Page_Load runs on every
 * request, first loading translated strings, then running server and version checks, then access
 * checks on the selected person and qualification, and finally building the form and attaching the
 * button handlers. The click handlers run after Page_Load on a postback and depend on the fields
 * it fills: _selectedPerson, _selectedAppliedTraining, _selectedTrainingId and _availableTrainers.
 * Save validates the date, stores the record, and recalculates the person's card expiry from an
 * open contract.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;

using APS400nAdministrator.Core;
using APS400nAdministrator.Database;
using Foundation;
using static APS400nAdministrator.Core.EHSTraining;
using System.Globalization;

namespace APSWeb
{
    public partial class EditEHSAppliedTraining : System.Web.UI.Page
    {
        /// <summary>
        /// Page-specific translations. Load() is called at the start of Page_Load, and GetValue on
        /// this container is used only after that.
        /// </summary>
        private APS.Translation.Core.StringsContainer container = new APS.Translation.Core.StringsContainer("APSWebPanel", "AppliedTraining", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);
        /// <summary>
        /// Translations shared across the web panel, such as buttons, dialogs, errors and calendar
        /// labels. Loaded together with the page container in Page_Load.
        /// </summary>
        private APS.Translation.Core.StringsContainer generalContainer = new APS.Translation.Core.StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);

        /// <summary>
        /// English defaults. Page_Load replaces them with translated values, and any exception
        /// during that loading sends the user away before the form is built.
        /// </summary>
        private string rsAPSServerIsOffline = "Cannot activate system functions, APS Server is offline.";
        private string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        private string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";
        private string rsSignOut = "sign out";
        private string rsAppTitle = "APS Web Panel";
        private string rsQualificationSetting = "Qualification setting";
        private string rsPerson = "Person";
        private string rsPersonToolTip = "Selected person";
        private string rsVehicle = "Vehicle";
        private string rsVehicleToolTip = "Selected vehicle";
        private string rsTraining = "Qualification";
        private string rsTrainingToolTip = "Selected qualification";
        private string rsValid = "Valid to";
        private string rsValidToolTip = "Select qualification expiration date";
        private string rsValidHint = "Valid to";
        private string rsNote = "Note";
        private string rsNoteToolTip = "Enter a note";
        private string rsNoteHint = "Note";
        private string rsDateInvalid = "Entered text is not properly formatted (yyyy/MM/dd)";        
        private string rsDatePast = "Selected date is in the past";        
        private string rsUnsavedChangesDlgTitle = "Unsaved changes";
        private string rsUnsavedChangesDlgQuestion = "The form contains unsaved changes. Do you want to save them?";
        private string rsDeleteDlgTitle = "Delete qualification";
        private string rsDeleteDlgQuestion = "Do you really want to delete user qualification?";
        private string rsGeneralError = "General error";
        private string rsSave = "Save";
        private string rsCancel = "Cancel";
        private string rsDelete = "Delete";
        private string rsYes = "Yes";
        private string rsNo = "No";

        /// <summary>
        /// Calendar labels for the client-side date picker. Page_Load copies them into the hpRDT
        /// hidden fields so page script can read them.
        /// </summary>
        private string rsRDTDone = "Done";
        private string rsRDTPrev = "Prev";
        private string rsRDTNext = "Next";
        private string rsRDTToday = "Today";
        private string rsRDTJanuary = "January";
        private string rsRDTFebruary = "February";
        private string rsRDTMarch = "March";
        private string rsRDTApril = "April";
        private string rsRDTMay = "May";
        private string rsRDTJune = "June";
        private string rsRDTJuly = "July";
        private string rsRDTAugust = "August";
        private string rsRDTSeptember = "September";
        private string rsRDTOctober = "October";
        private string rsRDTNovember = "November";
        private string rsRDTDecember = "December";
        private string rsRDTJan_3l = "Jan";
        private string rsRDTFeb_3l = "Feb";
        private string rsRDTMar_3l = "Mar";
        private string rsRDTApr_3l = "Apr";
        private string rsRDTMay_3l = "May";
        private string rsRDTJun_3l = "Jun";
        private string rsRDTJul_3l = "Jul";
        private string rsRDTAug_3l = "Aug";
        private string rsRDTSep_3l = "Sep";
        private string rsRDTOct_3l = "Oct";
        private string rsRDTNov_3l = "Nov";
        private string rsRDTDec_3l = "Dec";
        private string rsRDTMonday = "Monday";
        private string rsRDTTuesday = "Tuesday";
        private string rsRDTWednesday = "Wednesday";
        private string rsRDTThursday = "Thursday";
        private string rsRDTFriday = "Friday";
        private string rsRDTSaturday = "Saturday";
        private string rsRDTSunday = "Sunday";
        private string rsRDTMon_3l = "Mon";
        private string rsRDTTue_3l = "Tue";
        private string rsRDTWed_3l = "Wed";
        private string rsRDTThu_3l = "Thu";
        private string rsRDTFri_3l = "Fri";
        private string rsRDTSat_3l = "Sat";
        private string rsRDTSun_3l = "Sun";
        private string rsRDTMo_2l = "Mo";
        private string rsRDTTu_2l = "Tu";
        private string rsRDTWe_2l = "We";
        private string rsRDTTh_2l = "Th";
        private string rsRDTFr_2l = "Fr";
        private string rsRDTSa_2l = "Sa";
        private string rsRDTSu_2l = "Su";
        private string rsRDTWeek_2l = "Wk";

        /// <summary>
        /// Page instances are created per request, so this state and the fields below are rebuilt
        /// by Page_Load each time before any click handler uses them.
        /// </summary>
        private IDPerson _loggedUserData;
        /// <summary>
        /// Stays 0 when the UserId parameter is missing or not an integer, because TryParse writes
        /// 0 on failure.
        /// </summary>
        private int _selectedUserId;
        private int _selectedTrainingId;
        /// <summary>
        /// Greater than 0 means an existing record is being edited. 0 means a new record, which
        /// also disables the Delete button.
        /// </summary>
        private int _selectedAppliedTrainingId;
        private APS400nAdministrator.Core.IDPerson _selectedPerson;
        /// <summary>
        /// Either loaded from the database or a new empty instance. Save fills it and passes it to
        /// EHSAppliedTrainingSave.
        /// </summary>
        private APS400nAdministrator.Core.EHSAppliedTraining _selectedAppliedTraining;
        /// <summary>
        /// Trainer records of the logged-in user. A qualification can only be recorded if one of
        /// these has a matching Id_EHSTraining.
        /// </summary>
        private List<EHSTrainer> _availableTrainers;

        /// <summary>
        /// Runs in a fixed order: translations, then server, version and EHS checks, then logged-in
        /// user, query parameters, access rights, trainer rights, and finally form building. Each
        /// failed step redirects, and Response.Redirect(url) ends the response, so later steps do
        /// not run for that request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            bool rAPSServerOnline = false;
            bool rDBVersionSufficient = false, rAPSVersionSufficient = false;

            try
            {
                // Both containers must be loaded before any GetValue call below.
                container.Load();
                generalContainer.Load();
                //Try to get translations of frequently translated strings
                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");


                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");

                rsQualificationSetting = container.GetValue("QualificationSetting");
                rsPerson = container.GetValue("Person");
                rsPersonToolTip = container.GetValue("PersonToolTip");
                rsVehicle = container.GetValue("Vehicle");
                rsVehicleToolTip = container.GetValue("VehicleToolTip");
                rsTraining = container.GetValue("Training");
                rsTrainingToolTip = container.GetValue("TrainingToolTip");
                rsValid = container.GetValue("Valid");
                rsValidToolTip = container.GetValue("ValidToolTip");
                rsValidHint = container.GetValue("ValidHint");
                rsNote = container.GetValue("Note");
                rsNoteToolTip = container.GetValue("NoteToolTip");
                rsNoteHint = container.GetValue("NoteHint");
                rsDateInvalid = container.GetValue("DateInvalid");
                rsDatePast = container.GetValue("DatePast");
                rsDeleteDlgTitle = container.GetValue("DeleteDlgTitle");
                rsDeleteDlgQuestion = container.GetValue("DeleteDlgQuestion");
                rsUnsavedChangesDlgTitle = generalContainer.GetValue("UnsavedChangesDlgTitle");
                rsUnsavedChangesDlgQuestion = generalContainer.GetValue("UnsavedChangesDlgQuestion");


                rsGeneralError = generalContainer.GetValue("GeneralError");
                rsSave = generalContainer.GetValue("Save");
                rsCancel = generalContainer.GetValue("Cancel");
                rsDelete = generalContainer.GetValue("Delete");
                rsYes = generalContainer.GetValue("Yes");
                rsNo = generalContainer.GetValue("No");
                rsSave = generalContainer.GetValue("Save");


                rsRDTDone = generalContainer.GetValue("Calendar_Done");
                rsRDTPrev = generalContainer.GetValue("Calendar_Previous");
                rsRDTNext = generalContainer.GetValue("Calendar_Next");
                rsRDTToday = generalContainer.GetValue("Calendar_Today");
                rsRDTJanuary = generalContainer.GetValue("January");
                rsRDTFebruary = generalContainer.GetValue("February");
                rsRDTMarch = generalContainer.GetValue("March");
                rsRDTApril = generalContainer.GetValue("April");
                rsRDTMay = generalContainer.GetValue("May");
                rsRDTJune = generalContainer.GetValue("June");
                rsRDTJuly = generalContainer.GetValue("July");
                rsRDTAugust = generalContainer.GetValue("August");
                rsRDTSeptember = generalContainer.GetValue("September");
                rsRDTOctober = generalContainer.GetValue("October");
                rsRDTNovember = generalContainer.GetValue("November");
                rsRDTDecember = generalContainer.GetValue("December");
                rsRDTJan_3l = generalContainer.GetValue("January_3l");
                rsRDTFeb_3l = generalContainer.GetValue("February_3l");
                rsRDTMar_3l = generalContainer.GetValue("March_3l");
                rsRDTApr_3l = generalContainer.GetValue("April_3l");
                rsRDTMay_3l = generalContainer.GetValue("May_3l");
                rsRDTJun_3l = generalContainer.GetValue("June_3l");
                rsRDTJul_3l = generalContainer.GetValue("July_3l");
                rsRDTAug_3l = generalContainer.GetValue("August_3l");
                rsRDTSep_3l = generalContainer.GetValue("September_3l");
                rsRDTOct_3l = generalContainer.GetValue("October_3l");
                rsRDTNov_3l = generalContainer.GetValue("November_3l");
                rsRDTDec_3l = generalContainer.GetValue("December_3l");
                rsRDTMonday = generalContainer.GetValue("Monday");
                rsRDTTuesday = generalContainer.GetValue("Tuesday");
                rsRDTWednesday = generalContainer.GetValue("Wednesday");
                rsRDTThursday = generalContainer.GetValue("Thursday");
                rsRDTFriday = generalContainer.GetValue("Friday");
                rsRDTSaturday = generalContainer.GetValue("Saturday");
                rsRDTSunday = generalContainer.GetValue("Sunday");
                rsRDTMon_3l = generalContainer.GetValue("Monday_3l");
                rsRDTTue_3l = generalContainer.GetValue("Tuesday_3l");
                rsRDTWed_3l = generalContainer.GetValue("Wednesday_3l");
                rsRDTThu_3l = generalContainer.GetValue("Thursday_3l");
                rsRDTFri_3l = generalContainer.GetValue("Friday_3l");
                rsRDTSat_3l = generalContainer.GetValue("Saturday_3l");
                rsRDTSun_3l = generalContainer.GetValue("Sunday_3l");
                rsRDTMo_2l = generalContainer.GetValue("Monday_2l");
                rsRDTTu_2l = generalContainer.GetValue("Tuesday_2l");
                rsRDTWe_2l = generalContainer.GetValue("Wednesday_2l");
                rsRDTTh_2l = generalContainer.GetValue("Thursday_2l");
                rsRDTFr_2l = generalContainer.GetValue("Friday_2l");
                rsRDTSa_2l = generalContainer.GetValue("Saturday_2l");
                rsRDTSu_2l = generalContainer.GetValue("Sunday_2l");
                rsRDTWeek_2l = generalContainer.GetValue("Calendar_Week_2l");
            }
            catch (Exception X)
            {
                // Any failure while loading or reading translations goes to the default page, with
                // the exception message shown as an error.
                Info.Redirect(this.Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx",
                            X.Message, Info.InfoTypes.Error);
                return;
            }

            //Now let's do some basic checks.
            //1. If APS Server is online
            try
            {
                // Server status and version results are read inside a try block, so a failed check
                // redirects with its message instead of throwing out of the page.
                rAPSServerOnline = Foundation.DatabaseCfg.APSServerOnline;
                rDBVersionSufficient = DatabaseCfg.GetLltResult().DBVersionSufficient;
                rAPSVersionSufficient = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
            }
            catch (Exception X)
            {
                Info.Redirect(this.Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx",
                            X.Message, Info.InfoTypes.Error);
                return;
            }

            //2. DB Version
            if (rDBVersionSufficient == false)
            {
                // The number 84 is passed as the {0} argument of the message format.
                Info.Redirect(this.Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx",
                            string.Format(rsMinDatabaseVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }

            //3. APS Version
            if (rAPSVersionSufficient == false)
            {
                Info.Redirect(this.Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx",
                            string.Format(rsMinAPSServerVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }

            //4. APS Online
            if (rAPSServerOnline == false)
            {
                Info.Redirect(this.Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx",
                            rsAPSServerIsOffline, Info.InfoTypes.Warning);
            }

            //possible redirect in case EHS is disabled
            if (Foundation.Cfg.EHSEnabled == false)
            {
                // With EHS turned off in configuration, the page is never shown.
                this.Response.Redirect("Default.aspx");
            }

            //Everything ok now let's continue to related data.
            IDDatabase database = new IDDatabase(Cfg.APSConnectionString, false);
            
            // This connection lives only for Page_Load. The click handlers and Save each open
            // their own connection.
            database.Open();

            //ide se dohledat informace o prihlasenem uzivateli.
            try
            {
                _loggedUserData = App.GetLoggedInUserData(this, database);
            }
            catch (Exception X)
            {
                Info.Redirect(this.Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx",
                            X.Message, Info.InfoTypes.Error);
                return;
            }

            // Later database calls on this connection, including IsAuthorizedUser, receive the
            // logged-in user through this property.
            database.LoggedInUser = _loggedUserData;

            //Ziskani osoby od ktere je prevzeto to ktera se edituje.
            if (_loggedUserData != null)
            {
                // Accepts either UserId plus TrainingId for a new record, or AppliedTrainingId for
                // an existing one.
                if (Request.Params["UserId"] != null)
                    int.TryParse(Request.Params["UserId"], out _selectedUserId);
                if (Request.Params["TrainingId"] != null)
                    int.TryParse(Request.Params["TrainingId"], out _selectedTrainingId);
                if (Request.Params["AppliedTrainingId"] != null)
                    int.TryParse(Request.Params["AppliedTrainingId"], out _selectedAppliedTrainingId);

                // Example: UserId=5 with TrainingId missing and no AppliedTrainingId redirects,
                // but AppliedTrainingId=7 alone passes the check.
                if ((_selectedUserId <= 0 || _selectedTrainingId <= 0) && _selectedAppliedTrainingId <= 0)
                {
                    Response.Redirect("EHSSetting.aspx");
                }

                _selectedAppliedTraining = new EHSAppliedTraining();
                // For an existing record, the person and qualification come from the stored record
                // and replace whatever UserId or TrainingId the query contained.
                if (_selectedAppliedTrainingId > 0)
                {
                    _selectedAppliedTraining = database.EHSAppliedTrainingLoad(_selectedAppliedTrainingId);
                    _selectedUserId = _selectedAppliedTraining.Id_Person;
                    _selectedTrainingId = _selectedAppliedTraining.Id_EHSTraining;
                }

                // A missing person ends the request here, before _selectedPerson is dereferenced
                // below.
                _selectedPerson = database.GetIDPerson(_selectedUserId);
                if (_selectedPerson == null)
                {
                    Response.Redirect("EHSSetting.aspx");
                }

                // Supplies the default validity period and the displayed qualification name.
                EHSTraining selectedTraining = database.EHSTrainingLoad(_selectedTrainingId);

                //oprava pristupovych prav
                IDFolder personFolder = database.LoadIDStromItem(_selectedPerson.IdFolder);
                // The logged-in user may edit only people whose folder passes IsAuthorizedUser
                // against the full folder tree.
                IDFolderCollection loadedIDStromCollection = database.LoadIDStromCollection();
                if (!database.IsAuthorizedUser(database.LoggedInUser, personFolder, loadedIDStromCollection))
                {
                    Response.Redirect("EHSSetting.aspx");
                }


                // Builds the logged-in user's trainer entries one load per id. Save later takes
                // the trainer Id from the entry matching the selected qualification.
                List<int> trainers = database.EHSTrainerGetIdList_idOsoba(_loggedUserData.Id, false, true);
                _availableTrainers = new List<EHSTrainer>();
                foreach(int iditem in trainers)
                {
                    _availableTrainers.Add(database.EHSTrainerLoad(iditem));
                }

                // A user who is not a trainer for this qualification is sent back. This guarantees
                // that Save's Find for the same qualification returns an entry.
                if (_availableTrainers.Find(x=>x.Id_EHSTraining == _selectedTrainingId) == null)
                {
                    Response.Redirect("EHSSetting.aspx");
                }

                // Navigation bars, head content and heading are rebuilt on every request,
                // postbacks included.
                TopNavBar.Text = CommonResources.GetTopNavBar(_loggedUserData.ToString(), rsSignOut, Foundation.CommonResources.ApplicationDisplayName(), true);
                HeadContent.Text = CommonResources.GetHeadContent(rsAppTitle);
                List<Foundation.MenuItem> menuItems = CommonResources.GetMenuItems();
                MobileNavbar.Text = CommonResources.GetMobileNavBar(menuItems, CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()), true);
                SideNavBar.Text = CommonResources.GetSideNavBar(menuItems, true);

                MainHeading.Text = CommonResources.GetHeading(rsQualificationSetting, 4, false);


                // Initial values are set only on the first request, so values posted back by the
                // user are not overwritten before Save reads them.
                if (!IsPostBack)
                {
                    if (_selectedAppliedTrainingId > 0)
                    {
                        // The invariant "yyyy/MM/dd" format matches the exact format Save parses
                        // back.
                        datepicker.Text = _selectedAppliedTraining.ValidTo.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                    }
                    else
                    {

                        // A new record defaults to now plus the qualification's Validity in its
                        // Unit. Example: Validity 2 with Unit Months gives two months from now.
                        // Any other Unit value leaves the date at now.
                        DateTime tmpdatetime = DateTime.Now;
                        switch (selectedTraining.Unit)
                        {
                            case EHSTrainingUnit.Years:            // Years = 0,
                                tmpdatetime = tmpdatetime.AddYears(selectedTraining.Validity);
                                break;
                            case EHSTrainingUnit.Months:           // Months = 2,
                                tmpdatetime = tmpdatetime.AddMonths(selectedTraining.Validity);
                                break;
                            case EHSTrainingUnit.Days:             // Days = 4,
                                tmpdatetime = tmpdatetime.AddDays(selectedTraining.Validity);
                                break;
                        }
                        datepicker.Text = tmpdatetime.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                    }
                    // Empty for a new record unless the new instance sets a Description.
                    tbNote.InnerText = _selectedAppliedTraining.Description;
                }
                
                // Any card type other than PersCard is labelled as a vehicle.
                if (_selectedPerson.PersonalCardType == PersonalCardTypes.PersCard)
                {
                    Label ltPersonLabel = CommonResources.GetLabelWithTooltip(rsPerson, rsPersonToolTip);
                    phPersonWithToolTip.Controls.Add(ltPersonLabel);
                    ltPerson.Text = rsPerson;
                }
                else
                {
                    Label ltPersonLabel = CommonResources.GetLabelWithTooltip(rsVehicle, rsVehicleToolTip);
                    phPersonWithToolTip.Controls.Add(ltPersonLabel);
                    ltPerson.Text = rsVehicle;
                }
                // The person text is HTML-encoded before being placed inside the heading markup.
                ltPersonData.Text = CommonResources.GetHeading(HttpUtility.HtmlEncode(App.GetIDPersonText(_selectedPerson)), 5, false);

                Label ltTrainingLabel = CommonResources.GetLabelWithTooltip(rsTraining, rsTrainingToolTip);
                phTrainingWithToolTip.Controls.Add(ltTrainingLabel);
                ltTraining.Text = rsTraining;
                ltTrainingData.Text = CommonResources.GetHeading(selectedTraining.Name, 5, false);

                Label ltDateLabel = CommonResources.GetLabelWithTooltip(rsValid, rsValidToolTip);
                phDateWithToolTip.Controls.Add(ltDateLabel);
                ltDate.Text = rsValid;
                datepicker.Attributes.Add("placeholder", rsValidHint);
                // Passes the textbox id and a hidden field id to the client function
                // ValueChangedTextBox when the value changes.
                datepicker.Attributes.Add("onchange", "ValueChangedTextBox('datepicker', 'hpDateChanged');");

                Label ltNoteLabel = CommonResources.GetLabelWithTooltip(rsNote, rsNoteToolTip);
                phNoteWithToolTip.Controls.Add(ltNoteLabel);
                ltNote.Text = rsNote;
                tbNote.Attributes.Add("placeholder", rsNoteHint);
                tbNote.Attributes.Add("onchange", "ValueChangedTextBox('tbNote', 'hpNoteChanged');");

                //horni lista s tlacitky pro ulozeni a navrat
                saveButton.Text = rsSave;
                // Handlers are attached on every request, because ASP.NET raises postback click
                // events after Load, and only handlers attached by then are called.
                saveButton.Click += SaveButton_Click;

                cancelButton.Text = rsCancel;
                cancelButton.Click += CancelButton_Click;

                deleteButton.InnerText = rsDelete;
                // A new record has nothing to delete, so the button gets the disabled style and
                // its client onclick is removed.
                if (_selectedAppliedTrainingId == 0)
                {
                    deleteButton.Attributes["class"] = "button disabled secondary";
                    deleteButton.Attributes["onclick"] = string.Empty;
                }

                //Delete dialog
                DeleteDlg.Attributes["Title"] = rsDeleteDlgTitle;
                // The question text is wrapped in a paragraph for the dialog label.
                DeleteDlgLabel.Text = "<p>" + rsDeleteDlgQuestion + "</p>";
                DeleteDlgButtonYes.Text = rsYes;
                DeleteDlgButtonNo.Text = rsNo;

                DeleteDlgButtonYes.Click += DeleteDlgButtonYes_Click;
                DeleteDlgButtonNo.Click += DeleteDlgButtonNo_Click;

                //Unsaved changes dialog
                UnsavedChangesDlg.Attributes["Title"] = rsUnsavedChangesDlgTitle;
                UnsavedChangesDlgLabel.Text = "<p>" + rsUnsavedChangesDlgQuestion + "</p>";
                UnsavedChangesDlgButtonYes.Text = rsYes;
                UnsavedChangesDlgButtonNo.Text = rsNo;

                UnsavedChangesDlgButtonNo.Click += new EventHandler(UnsavedChangesDlgButtonNo_Click);
                UnsavedChangesDlgButtonYes.Click += new EventHandler(UnsavedChangesDlgButtonYes_Click); 

                #region JS
                // Copies every calendar label into a hidden field for the date picker script.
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
                hpRDTSunday.Value = rsRDTSunday;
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
                #endregion

            }
            else
            {
                // No logged-in user data means the session is sent to Logout.aspx.
                Response.Redirect("Logout.aspx");
                return;
            }

        }


        private void DeleteDlgButtonNo_Click(object sender, EventArgs e)
        {
            
        }
        /// <summary>
        /// Deletes the record with the id taken from the query by Page_Load and returns to the list
        /// for the person's folder and qualification. It opens its own connection because
        /// Page_Load's connection is local to that method.
        /// </summary>
        private void DeleteDlgButtonYes_Click(object sender, EventArgs e)
        {
            IDDatabase database = new IDDatabase(Cfg.APSConnectionString, false);
            database.Open();
            database.LoggedInUser = _loggedUserData;

            database.EHSAppliedTrainingDelete(_selectedAppliedTrainingId);
            
            Response.Redirect(string.Format("EHSTrainingList.aspx?FolderId={0}&TrainingId={1}", _selectedPerson.IdFolder, _selectedTrainingId));
        }

        /// <summary>
        /// Answering Yes saves first. The navigation happens only if Save succeeds; otherwise the
        /// page re-renders with the date error shown.
        /// </summary>
        private void UnsavedChangesDlgButtonYes_Click(object sender, EventArgs e)
        {
            if (Save())
            {
                // The target comes from the hpRedirectAddress hidden field posted by the client,
                // so it is passed through LocalRedirectAddress first.
                Response.Redirect(LocalRedirectAddress(hpRedirectAddress.Value));
            }
        }

        /// <summary>
        /// Answering No discards changes and navigates to the requested address, limited to this
        /// server in the same way.
        /// </summary>
        private void UnsavedChangesDlgButtonNo_Click(object sender, EventArgs e)
        {
            Response.Redirect(LocalRedirectAddress(hpRedirectAddress.Value));
        }

        /// <summary>
        /// Returns a path and query on the current scheme and server, otherwise "Default.aspx". The
        /// address is resolved relative to the current URL, so "EHSSetting.aspx?x=1" becomes this
        /// site's full path plus "?x=1". An absolute address on another host, or an empty value,
        /// gives "Default.aspx".
        /// </summary>
        private string LocalRedirectAddress(string address)
        {
            Uri target;
            // The scheme-and-server comparison ignores case, and a failed TryCreate short-circuits
            // to the fallback.
            if (!string.IsNullOrEmpty(address)
                && Uri.TryCreate(Request.Url, address, out target)
                && Uri.Compare(target, Request.Url, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Only the path and query are returned, so the redirect stays on the current host.
                return target.PathAndQuery;
            }
            return "Default.aspx";
        }

        /// <summary>
        /// Leaves without saving and returns to the qualification list for the person's folder.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            Response.Redirect(string.Format("EHSTrainingList.aspx?FolderId={0}&TrainingId={1}", _selectedPerson.IdFolder, _selectedTrainingId));
        }

        /// <summary>
        /// Returns to the list only after a successful save. A failed validation leaves the page
        /// showing the error label.
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            if (Save())
            {
                Response.Redirect(string.Format("EHSTrainingList.aspx?FolderId={0}&TrainingId={1}", _selectedPerson.IdFolder, _selectedTrainingId));
            }
        }

        /// <summary>
        /// Returns false without writing anything when the date is invalid or in the past.
        /// Otherwise it saves the applied qualification and, if the person belongs to an open,
        /// unchanged contract, sets their card expiry to the earliest of the contract end and the
        /// expiry dates of the contract-relevant qualifications.
        /// </summary>
        private bool Save()
        {
            IDDatabase database = new IDDatabase(Cfg.APSConnectionString, false);
            database.Open();

            // 0 means the date is OK, 1 means it cannot be parsed, and 2 means it is already past.
            int validdate = 0;

            // Must match the format Page_Load writes. Text such as "10.3.2025" or a missing
            // leading zero fails the exact parse.
            string dateFormat = "yyyy/MM/dd";

            DateTime dateTime;
            //1 = Chybna data
            //2 = Datum v minulosti
            if (!DateTime.TryParseExact(datepicker.Text, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
            {
                validdate = 1;
            }
            else
            {
                // Moves the parsed midnight to 23:59:59 of the same day, so a qualification valid
                // until today is not rejected as past and stays valid through the whole day.
                DateTime tmpDateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day);
                tmpDateTime = tmpDateTime.AddDays(1);
                dateTime = tmpDateTime.AddSeconds(-1);

                if (dateTime < DateTime.Now)
                {
                    validdate = 2;
                }
            }

            // Each failure shows its own translated message in the error label and stops before
            // any database write.
            if (validdate > 0)
            {
                if (validdate == 1)
                {

                   lblDateError.Text = rsDateInvalid;
                   lblDateError.CssClass = "error";
                }
                else
                {
                    lblDateError.Text = rsDatePast;
                    lblDateError.CssClass = "error";
                }
                return false;
            }
            
            // Hides an error left over from an earlier failed attempt.
            lblDateError.CssClass = "hide";

            // The trainer id on the record comes from the logged-in user's trainer entry for this
            // qualification. Page_Load has already made sure that entry exists.
            database.LoggedInUser = _loggedUserData;

            //ulozit

            _selectedAppliedTraining.Id_EHSTrainer = _availableTrainers.Find(x=>x.Id_EHSTraining == _selectedTrainingId).Id;
            // Fields are overwritten from the form and page state, so the same code handles both
            // insert and update.
            _selectedAppliedTraining.Description = tbNote.InnerText; 
            _selectedAppliedTraining.Id_Person = _selectedPerson.Id; 
            _selectedAppliedTraining.ValidTo = dateTime;
            _selectedAppliedTraining.Id_EHSTraining = _selectedTrainingId;

            // The record is saved before the card expiry is recalculated, so the new ValidTo is
            // included when the person's applied qualifications are reloaded below.
            database.EHSAppliedTrainingSave(_selectedAppliedTraining);

            //aktualizace data konce smlouvy
            EHSContractMember contractMember = null;
            // Scans all contract-member relationships for this person. When several open,
            // unchanged contracts match, the last one in list order is kept.
            List<Relationship> contractMemberIds = database.EHSContractMemberGetIdList(false);
            foreach (Relationship item in contractMemberIds)
            {
                if (item.IdRight == _selectedPerson.Id)
                {
                    EHSContract contract = database.EHSContractLoad(item.IdLeft);
                    // Closed or changed contracts do not affect the card expiry.
                    if (contract.Closed == false && contract.Changed == false)
                    {
                        contractMember = database.EHSContractMemberLoad(item);
                    }
                }
            }

            if (contractMember != null)
            {
                // Starts at the maximum so any matching qualification lowers it. If none match,
                // the contract end date wins below.
                DateTime newCardExpDate = DateTime.MaxValue;

                List<EHSAppliedTraining> appliedTrainings = new List<EHSAppliedTraining>();
                List<Link> contractTrainings = new List<Link>();
                // The person's applied qualifications, with the same flags as in other id-list
                // calls.
                List<int> appliedTrainingIds = database.EHSAppliedTrainingGetIdList_idPerson(false, true, _selectedPerson.Id);

                // Collects the distinct qualifications required by all works of the contract. A
                // Link that appears in several works is added only once, matched by Id.
                List<Relationship> contractWorkIds = database.EHSWork_ContractLoad_Contract(contractMember.Id_EHSContract);

                foreach (Relationship workItem in contractWorkIds)
                {
                    List<Link> workTrainingst = database.EHSWork_EHSTrainingLoad_idWork(workItem.IdLeft);
                    foreach(Link workTrainingId in workTrainingst)
                    {
                        if (contractTrainings.Find(x => x.Id == workTrainingId.Id) == null)
                        {
                            contractTrainings.Add(workTrainingId);
                        }
                    }
                }

                // Loads each applied qualification record one by one from its id.
                foreach (int iditem in appliedTrainingIds)
                {
                    appliedTrainings.Add(database.EHSAppliedTrainingLoad(iditem));
                }

                // Takes the earliest ValidTo among applied qualifications the contract needs.
                // Example: required qualifications expiring in three and twelve months give three
                // months.
                foreach (EHSAppliedTraining train in appliedTrainings)
                {
                    if (contractTrainings.Find(x => x.Id == train.Id_EHSTraining) != null)
                    {
                        if (newCardExpDate > train.ValidTo)
                        {
                            newCardExpDate = train.ValidTo;
                        }
                    }
                }


                // The card expires at whichever comes first, the contract end or the earliest
                // needed qualification. Example: a contract ending in six months with a
                // qualification expiring in three months gives three months.
                _selectedPerson.CardExp = contractMember.To < newCardExpDate ? contractMember.To : newCardExpDate;

                // Writes the new card expiry back to the person record.
                database.SaveIDPerson(_selectedPerson);
            }

            // Reached after the save, whether or not a contract member was found.
            return true;
        }
    }
}
