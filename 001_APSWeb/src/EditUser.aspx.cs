/*
 * Edits a person card or vehicle record: Page_Load localizes captions, checks server and database
 * state, resolves the record and folder authorization from the UserId, FolderId and Type query
 * values, and builds the form, filling it from the record only on the first request. Across
 * postbacks, photo edits and the document list persist in ViewState, and hidden fields whose names
 * start with hp carry the active tab, change flags and dialog requests. Click handlers, attached
 * in every Page_Load and raised after it, rely on the fields it sets. Save validates, writes the
 * person, optional credentials and folder rights, and changed documents; two handlers mail
 * credentials.
 */
using APS.Translation.Core;
using APSAdministrator.GT.Database;
using APS400nAdministrator.Core;
using APS400nAdministrator.Database;
using Foundation;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace APSWeb
{
    public partial class EditUser : System.Web.UI.Page
    {
        /// <summary>
        /// Whether the page edits a person card or a vehicle. New records take it from the numeric
        /// Type query value and existing ones from the stored record. It picks the labels (family
        /// name versus registration mark, and so on), which rows are shown, which fields Save
        /// validates and copies, and whether the documents tab appears.
        /// </summary>
        PersonalCardTypes _type;

        /// <summary>
        /// Folder of the record. For a new record it comes from the FolderId query value and must
        /// be at least 1. For an existing record with a parent folder it is replaced by the
        /// record's own folder. Save uses it as a new record's folder, and every return redirect
        /// goes to UsersByFolder.aspx with it.
        /// </summary>
        int _selectedFolderId;
        /// <summary>
        /// Opened anew in each Page_Load. Every handler reads and writes through it, which works
        /// because ASP.NET raises click events after Load.
        /// </summary>
        IDDatabase _database;
        /// <summary>
        /// The logged-in user, reloaded by id so it holds current database values. It is also set
        /// as the database's LoggedInUser, which the camera filter and the template lookup read.
        /// </summary>
        IDPerson _userdata;
        /// <summary>
        /// -1 means no UserId was given and sends the user back to the list. 0 means a new record,
        /// and a positive value is the id of the record being edited.
        /// CreateAndSendCredentialsDlgYes_Click moves it to the saved id.
        /// </summary>
        int _selectedUserId = -1;

        /// <summary>
        /// Working copy of the person's documents. It is filled from the database on the first
        /// request, restored from ViewState["Documents"] on postbacks, and written back there after
        /// each dialog change, so the objects must be serializable. Documents added on the page are
        /// keyed in the list box by a negative Tag instead of their Id. Save writes only those
        /// marked Changed.
        /// </summary>
        List<PersonalDocument> _documents;

        // The password Save has just created. The stored one may be its hash (PasswordsHashed),
        // so the credentials mail takes this one.
        string _createdPassword;

        /// <summary>
        /// Localized strings for this page. Load has to run before GetValue, which is why Page_Load
        /// starts with it.
        /// </summary>
        StringsContainer container = new StringsContainer("APSWebPanel", "EditUser", Cfg.DefaultLanguage, Cfg.APSConnectionString);
        /// <summary>
        /// Shared strings such as button captions, Yes/No, sign out and the application title.
        /// </summary>
        StringsContainer generalContainer = new StringsContainer("APSWebPanel", "General", Cfg.DefaultLanguage, Cfg.APSConnectionString);
        /// <summary>
        /// English defaults for the captions. Page_Load overwrites most of them from the two
        /// containers, so if an error arises before that, as OnError can handle, the user sees
        /// these defaults.
        /// </summary>
        string rsAPSServerIsOffline = "Cannot activate system functions, APS Server is offline.";
        string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please.";
        string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";
        string rsSignOut = "sign out";
        string rsAppTitle = "APS Web Panel";
        string rsNewUserHeading = "New user";
        string rsNewVehicleHeading = "New vehicle";
        string rsTabPersonalData = "Personal data";
        string rsTabLoginAndAuthorization = "Login and authorization";
        string rsTabPersonalDocuments = "Personal documents";
        string rsTabTechnicalData = "Technical data";
        string rsTabAuthorization = "Authorization";
        string rsFamily = "Family name";
        string rsFamilyToolTip = "Enter family name";
        string rsFamilyHint = "family name";
        string rsFamilyError = "Family name cannot be blank!";
        string rsRegistrationMark = "Registration mark";
        string rsRegistrationMarkToolTip = "Enter registration mark";
        string rsRegistrationMarkHint = "registration mark";
        string rsRegistrationMarkError = "Registration mark cannot be blank!";
        string rsMaiden = "Maiden name";
        string rsMaidenTooltip = "Enter maiden name";
        string rsMaidenHint = "maiden name";
        string rsMaidenError = "Maiden name cannot be blank!";
        string rsBrand = "Brand";
        string rsBrandToolTip = "Enter vehicle brand";
        string rsBrandHint = "brand";
        string rsName = "First name";
        string rsNameTooltip = "Enter first name";
        string rsNameHint = "first name";
        string rsNameError = "First name cannot be blank!";
        string rsModel = "Model";
        string rsModelToolTip = "Enter vehicle model";
        string rsModelHint = "model";
        string rsPortrait = "Portrait";
        string rsPortraitTooltip = "Select or capture portrait photo<br/>Use 7:9 aspect ratio to achieve best result<br/>Maximal size of uploaded file is 10 MB";
        string rsFoto = "Picture";
        string rsFotoTooltip = "Select or capture a picture of the vehicle<br/>Use 7:9 aspect ratio to achieve best result<br/>Maximal size of uploaded file is 10 MB";
        string rsSex = "Gender";
        string rsSexTooltip = "Select person gender";
        string rsTitle = "Title";
        string rsTitleToolTip = "Title";
        string rsTitleHint = "Title";
        string rsTitleError = "Title field cannot be blank!";
        string rsPersonalNumber = "Personal number";
        string rsPersonalNumberToolTip = "Personal number";
        string rsPersonalNumberHint = "Personal number";
        string rsPersonalNumberError = "Personal number field cannot be blank!";
        string rsFunction = "Function";
        string rsFunctionToolTip = "Function";
        string rsFunctionHint = "Function";
        string rsFunctionError = "Function field cannot be blank!";
        string rsColor = "Color";
        string rsColorToolTip = "Color";
        string rsColorHint = "Color";
        string rsTelephone = "Telephone";
        string rsTelephoneToolTip = "Telephone";
        string rsTelephoneHint = "Telephone";
        string rsTelephoneError = "Telephone field cannot be blank!";
        string rsWorkplace = "Workplace";
        string rsWorkplaceToolTip = "Workplace";
        string rsWorkplaceHint = "Workplace";
        string rsWorkplaceError = "Workplace field cannot be blank!";
        string rsMobile = "Mobile phone";
        string rsMobileToolTip = "Mobile phone";
        string rsMobileHint = "Mobile phone";
        string rsMobileError = "Mobile phone field cannot be blank!";
        string rsEmail = "Email";
        string rsEmailToolTip = "Email";
        string rsEmailHint = "Email";
        string rsEmailError = "Email field cannot be blank!";
        string rsNote = "Note";
        string rsNoteToolTip = "Note";
        string rsNoteHint = "Note";
        string rsNoteError = "Note field cannot be blank!";
        string rsNotSet = "Not set";
        string rsMale = "Male";
        string rsFemale = "Female";
        string rsUserAccessPrivileges = "Access privileges";
        string rsUserAccessPrivilegesTooltip = "Block user access privileges if required";
        string rsUserAccessPrivilegesEnabled = "Access enabled";
        string rsUserAccessPrivilegesBlocked = "Access blocked";
        string rsCredentials = "Login credentials";
        string rsCredentialsTooltip = "If the user does not have credentials to access the program yet, check the option to create credentials upon saving the person";
        string rsCredentialsCreated = "Credentials ready";
        string rsCredentialsCreate = "Create credentials";
        string rsCredentialsNone = "No credentials";
        string rsFolderRights = "Management rights";
        string rsFolderRightsTooltip = "The rights to manage users in current folder";
        string rsFolderRightsCreated = "Rights granted";
        string rsFolderRightsCreate = "Grant rights";
        string rsFolderRightsNone = "Rights denied";
        string rsAuthenticationMailSubject = "Authentication data";
        /// <summary>
        /// The credential handlers fill {0} with the family name, {1} with the login name, {2} with
        /// the password and {3} with the application address.
        /// </summary>
        string rsAuthenticationMailBody = @"<p>Dear Mr./Mrs. {0},<br/><br/>Please use following data to log in APS Web Panel application.<br/><br/>Application address: {3}<br/>Username: {1}<br/>Password: {2}<br/><br/>Thank you!</p>";
        /// <summary>
        /// Same placeholders as the plain body, plus {4} for the instructions address. It is used
        /// when the WebAWPHelp setting is not empty.
        /// </summary>
        string rsAuthenticationMailWithInstructionsBody = @"<p>Dear Mr./Mrs. {0},<br/><br/>Please use following data to log in APS Web Panel application.<br/><br/>Application address: {3}<br/>Instructions address: {4}<br/>Username: {1}<br/>Password: {2}<br/><br/>Thank you!</p>";
        string rsButtonSave = "Save";
        string rsButtonCancel = "Cancel";
        string rsButtonDelete = "Delete";
        string rsButtonRemove = "Remove";
        string rsButtonModify = "Modify";
        string rsButtonAdd = "Add";
        string rsButtonCapture = "Capture";
        string rsButtonCaptureFromIPCam = "Capture from IP cam";
        string rsButtonSendCredentials = "Send credentials";
        string rsButtonCreateAndSendCredentials = "Create and send credentials";
        string rsAuthenticationDataDlgTitle = "Authentication data";
        /// <summary>
        /// {0} receives the stored family name of the record.
        /// </summary>
        string rsAuthenticationDataDlgQuestion = "Do you really want to send authentication data to {0}?";
        string rsCreateAndSendCredentialsDlgTitle = "Authentication data";
        /// <summary>
        /// {0} receives the family name as currently typed in the form.
        /// </summary>
        string rsCreateAndSendCredentialsDlgQuestion = "Do you really want to save the person '{0}' as an administrator of parent folder, create and send authentication data?";
        string rsEmailInvalidDlgTitle = "Invalid email";
        string rsEmailInvalidDlgInfo = "Cannot send authentication data to user, the email address is not valid.";
        string rsSMTPInvalidDlgTitle = "Invalid SMTP setting";
        string rsSMTPInvalidDlgInfo = "Cannot send authentication data to user, the SMTP server is not configured.";
        string rsAWPAddressEmptyDlgTitle = "Application address not set";
        string rsAWPAddressEmptyDlgInfo = "Cannot send authentication data to user, the Aps Web Panel application address is not set.";
        string rsMailErrorDlgTitle = "Error sending mail";
        string rsMailErrorDlgInfo = "An error occured when sending mail to {0}. Verify SMTP server setting and user email address.";
        string rsMailSentDlgTitle = "Mail sent";
        string rsMailSentDlgInfo = "Email with authentication data sent to {0}.";
        string rsCreateAndSendMailSentDlgInfo = "Credentials created, mail sent.";
        string rsDeleteUserDlgTitle = "Delete user";
        string rsDeleteUserDlgQuestion = "Do you really want to delete user {0}?";
        string rsDeleteDocumentDlgTitle = "Delete document";
        string rsDeleteDocumentDlgQuestion = "Do you really want to delete document {0}?";
        string rsUnsavedChangesDlgTitle = "Unsaved changes";
        string rsUnsavedChangesDlgQuestion = "The form contains unsaved changes. Do you want to save them?";
        string rsEditDocumentDlgTitle = "Personal document";
        string rsMaximalFileSizeExceeded = "Maximal file size exceeded. Maximal allowed size is 10MB.";
        string rsFileNotImageDlgTitle = "Invalid file format";
        string rsFileNotImageDlgInfo = "Uploaded file is not an image, or the image format is not supported.";
        string rsEditDocumentDlgLiteralNumber = "Number";
        string rsEditDocumentDlgLiteralType = "Type";
        string rsEditDocumentDlgLiteralState = "Issuing state";
        string rsEditDocumentDlgLiteralFirst = "First name";
        string rsEditDocumentDlgLiteralFamily = "Family name";
        string rsCaptureFotoDlgTitle = "Capture photo";
        string rsCaptureFotoDlgIPCam = "IP camera";
        string rsCaptureFotoErrorDlgTitle = "Capture photo error";
        string rsCaptureFotoErrorDlgNoCamsDefined = "No IP cameras defined or accessible.";
        string rsCaptureFotoErrorDlgFotoFail = "Failed to get photo from IP cam.";
        string rsYes = "Yes";
        string rsNo = "No";
        string rsOk = "OK";

        /// <summary>
        /// Handles the exception raised when a request exceeds the size limit, such as an oversized
        /// photo upload. The error is cleared and the user is sent back to this page with a
        /// warning. UserId is parsed again here because Page_Load may not have run. For example,
        /// with UserId=12 the target is EditUser.aspx?UserId=12. Without a UserId the field keeps
        /// -1, and with a non-numeric one TryParse writes 0. Every other error goes to the default
        /// handling.
        /// </summary>
        protected override void OnError(EventArgs e)
        {
            if (App.IsMaxRequestExceededException(Server.GetLastError()))
            {
                Server.ClearError();
                if (Request.Params["UserId"] != null)
                {
                    int.TryParse(Request.Params["UserId"], out _selectedUserId);
                }
                Info.Redirect(Response, Cfg.DefaultInformationTimeout, string.Format("EditUser.aspx?UserId={0}", _selectedUserId), rsMaximalFileSizeExceeded, Info.InfoTypes.Warning);
            }
            else
            {
                base.OnError(e);
            }
        }

        /// <summary>
        /// Order matters: strings, then server and version checks, then the target record and
        /// authorization, then the form layout, then first-request values or the photo upload, then
        /// documents, captions and handler wiring. Layout, tooltip labels and Click subscriptions
        /// are rebuilt on every request, postbacks included, because dynamically added controls and
        /// event subscriptions are not kept between requests.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Any exception while loading strings sends the user to Default.aspx with the
            // exception text and stops Page_Load.
            try
            {

                container.Load();
                generalContainer.Load();
                // Captions shared across pages (server messages, sign out, title, common buttons,
                // Yes/No/OK, the unsaved-changes dialog) come from generalContainer. The rest come
                // from this page's container.
                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");
                rsNewUserHeading = container.GetValue("NewUserHeading");
                rsNewVehicleHeading = container.GetValue("NewVehicleHeading");
                rsTabPersonalData = container.GetValue("TabPersonalData");
                rsTabLoginAndAuthorization = container.GetValue("TabLoginAndAuthorization");
                rsTabPersonalDocuments = container.GetValue("TabPersonalDocuments");
                rsTabTechnicalData = container.GetValue("TabTechnicalData");
                rsTabAuthorization = container.GetValue("TabAuthorization");
                rsFamily = container.GetValue("Family");
                rsFamilyToolTip = container.GetValue("FamilyToolTip");
                rsFamilyHint = container.GetValue("FamilyHint");
                rsFamilyError = container.GetValue("FamilyError");
                rsRegistrationMark = container.GetValue("RegistrationMark");
                rsRegistrationMarkToolTip = container.GetValue("RegistrationMarkToolTip");
                rsRegistrationMarkHint = container.GetValue("RegistrationMarkHint");
                rsRegistrationMarkError = container.GetValue("RegistrationMarkError");
                rsMaiden = container.GetValue("Maiden");
                rsMaidenTooltip = container.GetValue("MaidenTooltip");
                rsMaidenHint = container.GetValue("MaidenHint");
                rsMaidenError = container.GetValue("MaidenError");
                rsBrand = container.GetValue("Brand");
                rsBrandToolTip = container.GetValue("BrandToolTip");
                rsBrandHint = container.GetValue("BrandHint");
                rsName = container.GetValue("Name");
                rsNameTooltip = container.GetValue("NameTooltip");
                rsNameHint = container.GetValue("NameHint");
                rsNameError = container.GetValue("NameError");
                rsModel = container.GetValue("Model");
                rsModelToolTip = container.GetValue("ModelToolTip");
                rsModelHint = container.GetValue("ModelHint");
                rsPortrait = container.GetValue("Portrait");
                rsPortraitTooltip = container.GetValue("PortraitTooltip");
                rsFoto = container.GetValue("Foto");
                rsFotoTooltip = container.GetValue("FotoTooltip");
                rsSex = container.GetValue("Gender");
                rsSexTooltip = container.GetValue("GenderTooltip");
                rsTitle = container.GetValue("Title");
                rsTitleToolTip = container.GetValue("TitleToolTip");
                rsTitleHint = container.GetValue("TitleHint");
                rsTitleError = container.GetValue("TitleError");
                rsPersonalNumber = container.GetValue("PersonalNumber");
                rsPersonalNumberToolTip = container.GetValue("PersonalNumberToolTip");
                rsPersonalNumberHint = container.GetValue("PersonalNumberHint");
                rsPersonalNumberError = container.GetValue("PersonalNumberError");
                rsFunction = container.GetValue("Function");
                rsFunctionToolTip = container.GetValue("FunctionToolTip");
                rsFunctionHint = container.GetValue("FunctionHint");
                rsFunctionError = container.GetValue("FunctionError");
                rsColor = container.GetValue("Color");
                rsColorToolTip = container.GetValue("ColorToolTip");
                rsColorHint = container.GetValue("ColorHint");
                rsTelephone = container.GetValue("Telephone");
                rsTelephoneToolTip = container.GetValue("TelephoneToolTip");
                rsTelephoneHint = container.GetValue("TelephoneHint");
                rsTelephoneError = container.GetValue("TelephoneError");
                rsWorkplace = container.GetValue("Workplace");
                rsWorkplaceToolTip = container.GetValue("WorkplaceToolTip");
                rsWorkplaceHint = container.GetValue("WorkplaceHint");
                rsWorkplaceError = container.GetValue("WorkplaceError");
                rsMobile = container.GetValue("Mobile");
                rsMobileToolTip = container.GetValue("MobileToolTip");
                rsMobileHint = container.GetValue("MobileHint");
                rsMobileError = container.GetValue("MobileError");
                rsEmail = container.GetValue("Email");
                rsEmailToolTip = container.GetValue("EmailToolTip");
                rsEmailHint = container.GetValue("EmailHint");
                rsEmailError = container.GetValue("EmailError");
                rsNote = container.GetValue("Note");
                rsNoteToolTip = container.GetValue("NoteToolTip");
                rsNoteHint = container.GetValue("NoteHint");
                rsNoteError = container.GetValue("NoteError");
                rsNotSet = container.GetValue("NotSet");
                rsMale = container.GetValue("Male");
                rsFemale = container.GetValue("Female");
                rsUserAccessPrivileges = container.GetValue("UserAccessPrivileges");
                rsUserAccessPrivilegesTooltip = container.GetValue("UserAccessPrivilegesTooltip");
                rsUserAccessPrivilegesEnabled = container.GetValue("UserAccessPrivilegesEnabled");
                rsUserAccessPrivilegesBlocked = container.GetValue("UserAccessPrivilegesBlocked");
                rsCredentials = container.GetValue("Credentials");
                rsCredentialsTooltip = container.GetValue("CredentialsTooltip");
                rsCredentialsCreated = container.GetValue("CredentialsCreated");
                rsCredentialsCreate = container.GetValue("CredentialsCreate");
                rsCredentialsNone = container.GetValue("CredentialsNone");
                rsFolderRights = container.GetValue("FolderRights");
                rsFolderRightsTooltip = container.GetValue("FolderRightsTooltip");
                rsFolderRightsCreated = container.GetValue("FolderRightsCreated");
                rsFolderRightsCreate = container.GetValue("FolderRightsCreate");
                rsFolderRightsNone = container.GetValue("FolderRightsNone");
                rsCreateAndSendCredentialsDlgTitle = container.GetValue("CreateAndSendCredentialsDlgTitle");
                rsCreateAndSendCredentialsDlgQuestion = container.GetValue("CreateAndSendCredentialsDlgQuestion");
                rsCreateAndSendMailSentDlgInfo = container.GetValue("CreateAndSendMailSentDlgInfo");
                rsButtonCreateAndSendCredentials = container.GetValue("ButtonCreateAndSendCredentials");
                rsAuthenticationMailSubject = container.GetValue("AuthenticationMailSubject");
                rsAuthenticationMailBody = container.GetValue("AuthenticationMailBody");
                rsAuthenticationMailWithInstructionsBody = container.GetValue("AuthenticationMailWithInstructionsBody");
                rsButtonSave = generalContainer.GetValue("Save");
                rsButtonCancel = generalContainer.GetValue("Cancel");
                rsButtonDelete = generalContainer.GetValue("Delete");
                rsButtonRemove = generalContainer.GetValue("Remove");
                rsButtonModify = generalContainer.GetValue("Modify");
                rsButtonAdd = generalContainer.GetValue("Add");
                rsButtonCapture = container.GetValue("ButtonCapture");
                rsButtonCaptureFromIPCam = container.GetValue("ButtonCaptureFromIPCam");
                rsButtonSendCredentials = container.GetValue("ButtonSendCredentials");
                rsAuthenticationDataDlgTitle = container.GetValue("AuthenticationDataDlgTitle");
                rsAuthenticationDataDlgQuestion = container.GetValue("AuthenticationDataDlgQuestion");
                rsEmailInvalidDlgTitle = container.GetValue("EmailInvalidDlgTitle");
                rsEmailInvalidDlgInfo = container.GetValue("EmailInvalidDlgInfo");
                rsSMTPInvalidDlgTitle = container.GetValue("SMTPInvalidDlgTitle");
                rsSMTPInvalidDlgInfo = container.GetValue("SMTPInvalidDlgInfo");
                rsAWPAddressEmptyDlgTitle = container.GetValue("AWPAddressEmptyDlgTitle");
                rsAWPAddressEmptyDlgInfo = container.GetValue("AWPAddressEmptyDlgInfo");
                rsMailErrorDlgTitle = container.GetValue("MailErrorDlgTitle");
                rsMailErrorDlgInfo = container.GetValue("MailErrorDlgInfo");
                rsMailSentDlgTitle = container.GetValue("MailSentDlgTitle");
                rsMailSentDlgInfo = container.GetValue("MailSentDlgInfo");
                rsDeleteUserDlgTitle = container.GetValue("DeleteUserDlgTitle");
                rsDeleteUserDlgQuestion = container.GetValue("DeleteUserDlgQuestion");
                rsDeleteDocumentDlgTitle = container.GetValue("DeleteDocumentDlgTitle");
                rsDeleteDocumentDlgQuestion = container.GetValue("DeleteDocumentDlgQuestion");
                rsUnsavedChangesDlgTitle = generalContainer.GetValue("UnsavedChangesDlgTitle");
                rsUnsavedChangesDlgQuestion = generalContainer.GetValue("UnsavedChangesDlgQuestion");
                rsEditDocumentDlgTitle = container.GetValue("EditDocumentDlgTitle");
                rsMaximalFileSizeExceeded = container.GetValue("MaximalFileSizeExceeded");
                rsFileNotImageDlgTitle = container.GetValue("FileNotImageDlgTitle");
                rsFileNotImageDlgInfo = container.GetValue("FileNotImageDlgInfo");
                rsYes = generalContainer.GetValue("Yes");
                rsNo = generalContainer.GetValue("No");
                rsOk = generalContainer.GetValue("Ok");
                rsEditDocumentDlgLiteralNumber = container.GetValue("EditDocumentDlgLiteralNumber");
                rsEditDocumentDlgLiteralType = container.GetValue("EditDocumentDlgLiteralType");
                rsEditDocumentDlgLiteralState = container.GetValue("EditDocumentDlgLiteralState");
                rsEditDocumentDlgLiteralFirst = container.GetValue("EditDocumentDlgLiteralFirst");
                rsEditDocumentDlgLiteralFamily = container.GetValue("EditDocumentDlgLiteralFamily");
                rsCaptureFotoDlgTitle = container.GetValue("CaptureFotoDlgTitle");
                rsCaptureFotoDlgIPCam = container.GetValue("CaptureFotoDlgIPCam");
                rsCaptureFotoErrorDlgTitle = container.GetValue("CaptureFotoErrorDlgTitle");
                rsCaptureFotoErrorDlgNoCamsDefined = container.GetValue("CaptureFotoErrorDlgNoCamsDefined");
                rsCaptureFotoErrorDlgFotoFail = container.GetValue("CaptureFotoErrorDlgFotoFail");
            }
            catch (Exception exc)
            {
                Info.Redirect(Response,
                    Cfg.DefaultErrorTimeout,
                    "Default.aspx",
                    exc.Message,
                    Info.InfoTypes.Error);
                return;
            }

            // All three flags start false, so a check that throws never counts as passed. The
            // catch below leaves Page_Load in any case.
            bool serverOnline = false;
            bool dbversionsufficient = false;
            bool apsserverversionsufficient = false;

            try
            {
                // GetLltResult is called once for each of the two version flags.
                serverOnline = Foundation.DatabaseCfg.APSServerOnline;
                dbversionsufficient = DatabaseCfg.GetLltResult().DBVersionSufficient;
                apsserverversionsufficient = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
            }
            catch (Exception exc)
            {
                Info.Redirect(Response,
                    Cfg.DefaultErrorTimeout,
                    "Default.aspx",
                    exc.Message,
                    Info.InfoTypes.Error);
                return;
            }

            if (!dbversionsufficient)
            {
                // The checks run in this order: database version, server version, then server
                // online. Each one issues Info.Redirect with its own message and info type.
                Info.Redirect(Response,
                    Cfg.DefaultErrorTimeout,
                    "Default.aspx",
                    string.Format(rsMinDatabaseVersionFailed, 84),
                    Info.InfoTypes.LowDBVersion);
            }

            // Page_Load does not replace the server-version text, and its default has no {0}, so
            // string.Format ignores the extra argument here.
            if (!apsserverversionsufficient)
            {
                Info.Redirect(Response,
                    Cfg.DefaultErrorTimeout,
                    "Default.aspx",
                    string.Format(rsMinAPSServerVersionFailed, 84),
                    Info.InfoTypes.LowDBVersion);
            }

            if (!serverOnline)
            {
                Info.Redirect(Response,
                    Cfg.DefaultErrorTimeout,
                    "Default.aspx",
                    rsAPSServerIsOffline,
                    Info.InfoTypes.Warning);
            }

            // The connection is opened for this request. All later lookups, including those in the
            // click handlers, go through it.
            _database = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
            _database.Open();

            if (Request.Params["UserId"] != null)
            {
                // TryParse writes 0 when the text is not a number, so UserId=x is treated like
                // UserId=0, a new record. A missing UserId leaves -1.
                int.TryParse(Request.Params["UserId"], out _selectedUserId);
            }

            if (_selectedUserId < 0)
            {
                // Response.Redirect with one argument ends the request, so nothing below runs when
                // UserId is missing or negative.
                Response.Redirect("UsersByFolder.aspx");
            }

            if (Request.Params["FolderId"] != null)
            {
                // A missing FolderId leaves 0, and a non-numeric one is parsed to 0. The
                // new-record check below rejects 0.
                int.TryParse(Request.Params["FolderId"], out _selectedFolderId);
            }

            if (_selectedUserId == 0)
            {
                // New records need a numeric Type. int.Parse throws on a missing or non-numeric
                // value, and the catch returns to the list.
                try
                {
                    int _typeInt = -1;
                    _typeInt = int.Parse(Request.Params["Type"]);
                    _type = (PersonalCardTypes)_typeInt;
                }
                catch
                {
                    Response.Redirect("UsersByFolder.aspx");
                }
            }

            // Blank record used for new entries. For existing ones it is replaced by the stored
            // record.
            IDPerson person = new IDPerson();

            try
            {
                // Reads the current session's user. On failure the user returns to the folder list
                // with the message, and Page_Load stops.
                _userdata = Foundation.App.GetLoggedInUserData(this, _database);
            }
            catch (Exception exc)
            {
                Info.Redirect(Response,
                    Cfg.DefaultErrorTimeout,
                    "UsersByFolder.aspx",
                    exc.Message,
                    Info.InfoTypes.Error);
                return;
            }

            // Reloaded by id so permissions and names are current. The same object becomes the
            // database's LoggedInUser.
            _userdata = _database.GetIDPerson(_userdata.Id);
            _database.LoggedInUser = _userdata;

            // The full folder collection is passed to each authorization check below.
            IDFolderCollection coll = _database.LoadIDStromCollection();

            if (_selectedUserId == 0)
            {
                // A new record needs a folder id of 1 or more that the logged-in user is
                // authorized for. Otherwise the user goes back to the list.
                if (_selectedFolderId < 1)
                {
                    Response.Redirect("UsersByFolder.aspx");
                }

                IDFolder userFolder = _database.LoadIDStromItem(_selectedFolderId);

                if (!_database.IsAuthorizedUser(_userdata, userFolder, coll))
                {
                    Response.Redirect("UsersByFolder.aspx");
                }
                else
                {
                    person.IdFolder = _selectedFolderId;
                }
            }
            else
            {
                person = _database.GetIDPerson(_selectedUserId);

                // An Id of 0 on the loaded record is taken as not found.
                if (person.Id == 0)
                {
                    Response.Redirect("UsersByFolder.aspx");
                }
                else
                {
                    // Existing records ignore the Type query value; the stored card type wins.
                    _type = person.PersonalCardType;

                    // Authorization is checked only when the record has a parent folder. When it
                    // passes, _selectedFolderId takes the record's folder, so returns land in the
                    // right list.
                    if (person.ParentFolder != null)
                    {
                        if (!_database.IsAuthorizedUser(_userdata, person.ParentFolder, coll))
                        {
                            Response.Redirect("UsersByFolder.aspx");
                        }
                        else
                        {
                            _selectedFolderId = person.IdFolder;
                        }
                    }
                }
            }

            // With no logged-in user, the final else sends the user to Logout.aspx.
            if (_userdata != null)
            {
                TopNavBar.Text = Foundation.CommonResources.GetTopNavBar(_userdata.ToString(), rsSignOut, CommonResources.ApplicationDisplayName(), true);
                HeadContent.Text = Foundation.CommonResources.GetHeadContent(rsAppTitle);
                List<Foundation.MenuItem> sideMobNavs = CommonResources.GetMenuItems();
                MobileNavbar.Text = Foundation.CommonResources.GetMobileNavBar(sideMobNavs, Foundation.CommonResources.OptionsString(
                    CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()), true);
                SideNavBar.Text = Foundation.CommonResources.GetSideNavBar(sideMobNavs, true);

                string strHeading = string.Empty;

                if (_type == PersonalCardTypes.PersCard)
                {
                    strHeading = (_selectedUserId == 0) ? rsNewUserHeading : person.ToString();
                }
                else if (_type == PersonalCardTypes.Vehicle)
                {
                    // Vehicles keep the brand in Surname, the model in Name and the registration
                    // mark in Family, matching the relabeled boxes below. The heading therefore
                    // reads brand, model, then mark in brackets: Surname "B", Name "M" and Family
                    // "XY 123" give "B M (XY 123)".
                    strHeading = (_selectedUserId == 0) ? rsNewVehicleHeading : string.Format("{0} {1} ({2})", person.Surname, person.Name, person.Family);
                }

                // The same heading is emitted twice, once for small screens and once for larger
                // ones. It is HTML-encoded because it holds user data.
                this.MainHeading.Text = string.Format(@"
                            <div class=""row hide-for-small"">
                                <div class=""large-12 medium-12 small-12 columns"">
                                    <h4>{0}</h4>
                                </div>
                            </div>
                            <div class=""row hide-for-medium-up"">
                                <div class=""large-12 medium-12 small-12 columns"">
                                    <h4>{0}</h4>
                                </div>
                            </div>
                        ", HttpUtility.HtmlEncode(strHeading));

                // Persons get the personal-data and login-and-authorization labels, and vehicles
                // get technical data and authorization. The documents tab label is the same for
                // both.
                tab1.Text = string.Format(@"<a href=""#panel1"">{0}</a>", (_type == PersonalCardTypes.PersCard) ? rsTabPersonalData : rsTabTechnicalData);
                tab2.Text = string.Format(@"<a href=""#panel2"">{0}</a>", (_type == PersonalCardTypes.PersCard) ? rsTabLoginAndAuthorization : rsTabAuthorization);
                tab3.Text = string.Format(@"<a href=""#panel3"">{0}</a>", rsTabPersonalDocuments);

                // app data
                if ((int)_database.ReadPromennaValue("WebAWPAuthTab", (int)Availability.Visible) == 0)
                    tab2Container.Attributes.Add("hidden", string.Empty);

                // A stored value of 0 for WebAWPAuthTab (read just above) or WebAWPPerDocTab adds
                // the HTML hidden attribute to that tab's container. SetActiveTab changes only the
                // class attribute, so it does not undo this.
                if ((int)_database.ReadPromennaValue("WebAWPPerDocTab", (int)Availability.Visible) == 0)
                    tab3Container.Attributes.Add("hidden", string.Empty);

                // hpActiveTab is posted back by the browser, so the chosen tab survives postbacks.
                // Only the first request forces tab1.
                if (!IsPostBack)
                    hpActiveTab.Value = "tab1";

                SetActiveTab(hpActiveTab.Value);

                if (_type == PersonalCardTypes.PersCard)
                {
                    // Unlike the other person fields, this setting is read with default 0. When
                    // the setting is hidden, the row gets class "hide". Otherwise the page sets up
                    // the caption, the tooltip label, the placeholder, and an onchange script
                    // naming hpFamilyChanged.
                    if ((Availability)_database.ReadPromennaValue("WebAWP_EP_Family", 0) == Availability.Hidden)
                    {
                        familyRow.Attributes["class"] = "hide";
                    }
                    else
                    {
                        ltFamily.Text = rsFamily;
                        Label familyLabel = Foundation.CommonResources.GetLabelWithTooltip(rsFamily, rsFamilyToolTip);
                        phFamilyWithTooltip.Controls.Add(familyLabel);
                        tbFamily.Attributes.Add("placeholder", rsFamilyHint);
                        tbFamily.Attributes.Add("onchange", "ValueChangedTextBox('tbFamily', 'hpFamilyChanged');");
                    }
                }
                else
                {
                    // Vehicles reuse the family box for the registration mark and always show it,
                    // whatever the configuration says.
                    ltFamily.Text = rsRegistrationMark;
                    Label familyLabel = Foundation.CommonResources.GetLabelWithTooltip(rsRegistrationMark, rsRegistrationMarkToolTip);
                    phFamilyWithTooltip.Controls.Add(familyLabel);
                    tbFamily.Attributes.Add("placeholder", rsRegistrationMarkHint);
                    tbFamily.Attributes.Add("onchange", "ValueChangedTextBox('tbFamily', 'hpFamilyChanged');");
                }

                if (_type == PersonalCardTypes.PersCard)
                {
                    if ((Availability)_database.ReadPromennaValue("WebAWP_EP_Maiden", (int)Availability.Visible) == Availability.Hidden)
                    {
                        maidenRow.Attributes["class"] = "hide";
                    }
                    else
                    {
                        ltMaiden.Text = rsMaiden;
                        Label maidenLabel = Foundation.CommonResources.GetLabelWithTooltip(rsMaiden, rsMaidenTooltip);
                        phMaidenWithTooltip.Controls.Add(maidenLabel);
                        tbMaiden.Attributes.Add("placeholder", rsMaidenHint);
                        tbMaiden.Attributes.Add("onchange", "ValueChangedTextBox('tbMaiden', 'hpMaidenChanged');");
                    }
                }
                else
                {
                    // Vehicles reuse the maiden-name box for the brand, and Save stores it in
                    // Surname.
                    ltMaiden.Text = rsBrand;
                    Label maidenLabel = Foundation.CommonResources.GetLabelWithTooltip(rsBrand, rsBrandToolTip);
                    phMaidenWithTooltip.Controls.Add(maidenLabel);
                    tbMaiden.Attributes.Add("placeholder", rsBrandHint);
                    tbMaiden.Attributes.Add("onchange", "ValueChangedTextBox('tbMaiden', 'hpMaidenChanged');");
                }

                if (_type == PersonalCardTypes.PersCard)
                {
                    if ((Availability)_database.ReadPromennaValue("WebAWP_EP_First", (int)Availability.Visible) == Availability.Hidden)
                    {
                        nameRow.Attributes["class"] = "hide";
                    }
                    else
                    {
                        ltName.Text = rsName;
                        Label nameLabel = Foundation.CommonResources.GetLabelWithTooltip(rsName, rsNameTooltip);
                        phNameWithTooltip.Controls.Add(nameLabel);
                        tbName.Attributes.Add("placeholder", rsNameHint);
                        tbName.Attributes.Add("onchange", "ValueChangedTextBox('tbName', 'hpFirstChanged');");
                    }
                }
                else
                {
                    // The first-name box holds the model for vehicles, and Save stores it in Name.
                    ltName.Text = rsModel;
                    Label nameLabel = Foundation.CommonResources.GetLabelWithTooltip(rsModel, rsModelToolTip);
                    phNameWithTooltip.Controls.Add(nameLabel);
                    tbName.Attributes.Add("placeholder", rsModelHint);
                    tbName.Attributes.Add("onchange", "ValueChangedTextBox('tbName', 'hpFirstChanged');");
                }

                // The photo row is shown for both kinds; only the caption and tooltip differ.
                ltFoto.Text = (_type == PersonalCardTypes.PersCard) ? rsPortrait : rsFoto;
                Label fotoLabel = Foundation.CommonResources.GetLabelWithTooltip((_type == PersonalCardTypes.PersCard) ? rsPortrait : rsFoto, (_type == PersonalCardTypes.PersCard) ? rsPortraitTooltip : rsFotoTooltip);
                phFotoWithTooltip.Controls.Add(fotoLabel);


                if (_type == PersonalCardTypes.PersCard)
                {
                    if ((Availability)_database.ReadPromennaValue("WebAWP_EP_Gender", (int)Availability.Visible) == Availability.Hidden)
                    {
                        sexRow.Attributes["class"] = "hide";
                    }
                    else
                    {
                        ltSex.Text = rsSex;
                        Label sexLabel = Foundation.CommonResources.GetLabelWithTooltip(rsSex, rsSexTooltip);
                        phSex.Controls.Add(sexLabel);
                        ddlSex.Attributes.Add("onchange", "ValueChangedTextBox('ddlSex', 'hpSexChanged')");
                    }
                }
                else
                {
                    // Gender, title, personal number, function's neighbours workplace, telephone,
                    // mobile and email apply to persons only. For vehicles their rows are hidden,
                    // and Save does not copy those fields.
                    sexRow.Attributes["class"] = "hide";
                }

                if (_type == PersonalCardTypes.PersCard)
                {
                    if ((Availability)_database.ReadPromennaValue("WebAWP_EP_Title", (int)Availability.Visible) == Availability.Hidden)
                    {
                        titleRow.Attributes["class"] = "hide";
                    }
                    else
                    {
                        ltTitle.Text = rsTitle;
                        Label titleLabel = Foundation.CommonResources.GetLabelWithTooltip(rsTitle, rsTitleToolTip);
                        phTitleWithToolTip.Controls.Add(titleLabel);
                        tbTitle.Attributes.Add("placeholder", rsTitleHint);
                        tbTitle.Attributes.Add("onchange", "ValueChangedTextBox('tbTitle', 'hpTitleChanged');");
                    }
                }
                else
                {
                    titleRow.Attributes["class"] = "hide";
                }

                if (_type == PersonalCardTypes.PersCard)
                {
                    if ((Availability)_database.ReadPromennaValue("WebAWP_EP_PerNum", (int)Availability.Visible) == Availability.Hidden)
                    {
                        personalnumberRow.Attributes["class"] = "hide";
                    }
                    else
                    {
                        ltPersonalNumber.Text = rsPersonalNumber;
                        Label personalnumberLabel = Foundation.CommonResources.GetLabelWithTooltip(rsPersonalNumber, rsPersonalNumberToolTip);
                        phPersonalNumberWithToolTip.Controls.Add(personalnumberLabel);
                        tbPersonalNumber.Attributes.Add("placeholder", rsPersonalNumberHint);
                        tbPersonalNumber.Attributes.Add("onchange", "ValueChangedTextBox('tbPersonalNumber', 'hpPersonalNumberChanged');");
                    }
                }
                else
                {
                    personalnumberRow.Attributes["class"] = "hide";
                }


                if (_type == PersonalCardTypes.PersCard)
                {
                    if ((Availability)_database.ReadPromennaValue("WebAWP_EP_WorkFun", (int)Availability.Visible) == Availability.Hidden)
                    {
                        functionRow.Attributes["class"] = "hide";
                    }
                    else
                    {
                        ltFunction.Text = rsFunction;
                        Label functionLabel = Foundation.CommonResources.GetLabelWithTooltip(rsFunction, rsFunctionToolTip);
                        phFunctionWithToolTip.Controls.Add(functionLabel);
                        tbFunction.Attributes.Add("placeholder", rsFunctionHint);
                        tbFunction.Attributes.Add("onchange", "ValueChangedTextBox('tbFunction', 'hpFunctionChanged');");
                    }
                }
                else
                {
                    // For vehicles the function box holds the color, which Save stores in
                    // WorkFunction.
                    ltFunction.Text = rsColor;
                    Label functionLabel = Foundation.CommonResources.GetLabelWithTooltip(rsColor, rsColorToolTip);
                    phFunctionWithToolTip.Controls.Add(functionLabel);
                    tbFunction.Attributes.Add("placeholder", rsColorHint);
                    tbFunction.Attributes.Add("onchange", "ValueChangedTextBox('tbFunction', 'hpFunctionChanged');");
                }


                if (_type == PersonalCardTypes.PersCard)
                {
                    if ((Availability)_database.ReadPromennaValue("WebAWP_EP_Workplace", (int)Availability.Visible) == Availability.Hidden)
                    {
                        workplaceRow.Attributes["class"] = "hide";
                    }
                    else
                    {
                        ltWorkplace.Text = rsWorkplace;
                        Label workplaceLabel = Foundation.CommonResources.GetLabelWithTooltip(rsWorkplace, rsWorkplaceToolTip);
                        phWorkplaceWithToolTip.Controls.Add(workplaceLabel);
                        tbWorkplace.Attributes.Add("placeholder", rsWorkplaceHint);
                        tbWorkplace.Attributes.Add("onchange", "ValueChangedTextBox('tbWorkplace', 'hpWorkplaceChanged');");
                    }
                }
                else
                {
                    workplaceRow.Attributes["class"] = "hide";
                }

                if (_type == PersonalCardTypes.PersCard)
                {
                    if ((Availability)_database.ReadPromennaValue("WebAWP_EP_Telephone", (int)Availability.Visible) == Availability.Hidden)
                    {
                        telephoneRow.Attributes["class"] = "hide";
                    }
                    else
                    {
                        ltTelephone.Text = rsTelephone;
                        Label telephoneLabel = Foundation.CommonResources.GetLabelWithTooltip(rsTelephone, rsTelephoneToolTip);
                        phTelephoneWithToolTip.Controls.Add(telephoneLabel);
                        tbTelephone.Attributes.Add("placeholder", rsTelephoneHint);
                        tbTelephone.Attributes.Add("onchange", "ValueChangedTextBox('tbTelephone', 'hpTelephoneChanged');");
                    }
                }
                else
                {
                    telephoneRow.Attributes["class"] = "hide";
                }

                if (_type == PersonalCardTypes.PersCard)
                {
                    if ((Availability)_database.ReadPromennaValue("WebAWP_EP_Mobile", (int)Availability.Visible) == Availability.Hidden)
                    {
                        mobileRow.Attributes["class"] = "hide";
                    }
                    else
                    {
                        ltMobile.Text = rsMobile;
                        Label mobileLabel = Foundation.CommonResources.GetLabelWithTooltip(rsMobile, rsMobileToolTip);
                        phMobileWithTooltip.Controls.Add(mobileLabel);
                        tbMobile.Attributes.Add("placeholder", rsMobileHint);
                        tbMobile.Attributes.Add("onchange", "ValueChangedTextBox('tbMobile', 'hpMobileChanged');");
                    }
                }
                else
                {
                    mobileRow.Attributes["class"] = "hide";
                }

                if (_type == PersonalCardTypes.PersCard)
                {
                    if ((Availability)_database.ReadPromennaValue("WebAWP_EP_Email", (int)Availability.Visible) == Availability.Hidden)
                    {
                        emailRow.Attributes["class"] = "hide";
                    }
                    else
                    {
                        ltEmail.Text = rsEmail;
                        Label emailLabel = Foundation.CommonResources.GetLabelWithTooltip(rsEmail, rsEmailToolTip);
                        phEmailWithToolTip.Controls.Add(emailLabel);
                        tbEmail.Attributes.Add("placeholder", rsEmailHint);
                        tbEmail.Attributes.Add("onchange", "ValueChangedTextBox('tbEmail', 'hpEmailChanged');");
                    }
                }
                else
                {
                    emailRow.Attributes["class"] = "hide";
                }

                // The note row is shown for vehicles in any case; for persons the WebAWP_EP_Note
                // setting can hide it. tbNote is an HTML text area, so its text is read and
                // written through InnerText.
                bool hideNote = false;

                if (_type == PersonalCardTypes.PersCard)
                {
                    if ((Availability)_database.ReadPromennaValue("WebAWP_EP_Note", (int)Availability.Visible) == Availability.Hidden)
                        hideNote = true;
                }

                if (hideNote)
                {
                    noteRow.Attributes["class"] = "hide";
                }
                else
                {
                    ltNote.Text = rsNote;
                    Label noteLabel = Foundation.CommonResources.GetLabelWithTooltip(rsNote, rsNoteToolTip);
                    phNoteWithToolTip.Controls.Add(noteLabel);
                    tbNote.Attributes.Add("placeholder", rsNoteHint);
                    tbNote.Attributes.Add("onchange", "ValueChangedTextBox('tbNote', 'hpNoteChanged');");
                }

                // administrative buttons
                if ((int)_database.ReadPromennaValue("WebAWPPerAdminButton", 0) == 1)
                {
                    // When WebAWPPerAdminButton is 1, the four separate rows (credentials, send
                    // credentials, folder rights, access blocking) are hidden and only the
                    // combined create-and-send button remains. Any other value shows the rows and
                    // hides the combined button.
                    credentialsRow.Attributes["class"] = "hide";
                    sendCredentialsRow.Attributes["class"] = "hide";
                    folderRightsRow.Attributes["class"] = "hide";
                    blockedRow.Attributes["class"] = "hide";
                }
                else
                {
                    // Separate-rows mode: the combined create-and-send row is hidden.
                    createAndSendCredentialsRow.Attributes["class"] = "hide";

                    // Access privileges
                    ltBlocked.Text = rsUserAccessPrivileges;
                    // The checkbox script receives the checkbox, its change-flag field and its
                    // caption label, then the caption for the unchecked state and the caption for
                    // the checked state. Save reads chbBlocked.Checked directly, not the flag.
                    Label blockLabel = Foundation.CommonResources.GetLabelWithTooltip(rsUserAccessPrivileges, rsUserAccessPrivilegesTooltip);
                    phBlocked.Controls.Add(blockLabel);
                    chbBlocked.Attributes.Add("onchange", string.Format("ValueChangedCheckBox('chbBlocked', 'hpBlockedChanged', 'lbChbBlockedValue', '{0}', '{1}');", rsUserAccessPrivilegesEnabled, rsUserAccessPrivilegesBlocked));

                    // Login credentials
                    if (_type == PersonalCardTypes.PersCard)
                    {
                        // Credential creation is offered for persons only. Save acts on it only
                        // when hpCredentialsChanged is "true" and the box is checked.
                        ltCredentials.Text = rsCredentials;
                        Label credLabel = Foundation.CommonResources.GetLabelWithTooltip(rsCredentials, rsCredentialsTooltip);
                        phCredentials.Controls.Add(credLabel);
                        chbCredentials.Attributes.Add("onchange", string.Format("ValueChangedCheckBox('chbCredentials', 'hpCredentialsChanged', 'lbChbCredentialsValue', '{0}', '{1}');", rsCredentialsNone, rsCredentialsCreate));
                    }
                    else
                    {
                        credentialsRow.Attributes["class"] = "hide";
                    }

                    // Folder rights
                    if (_type == PersonalCardTypes.PersCard)
                    {
                        // Save grants folder rights only when hpFolderRightsChanged is "true" and
                        // the box is checked. Save has no path that revokes rights already
                        // granted.
                        ltFolderRights.Text = rsFolderRights;
                        Label frLabel = Foundation.CommonResources.GetLabelWithTooltip(rsFolderRights, rsFolderRightsTooltip);
                        phFolderRights.Controls.Add(frLabel);
                        chbFolderRights.Attributes.Add("onchange", string.Format("ValueChangedCheckBox('chbFolderRights', 'hpFolderRightsChanged', 'lbChbFolderRightsValue', '{0}', '{1}');", rsFolderRightsNone, rsFolderRightsCreate));
                    }
                    else
                    {
                        // For vehicles only the checkbox container is hidden, not the whole row.
                        folderRightsContainer.Attributes["class"] = "hide";
                    }
                }

                if (!IsPostBack)
                {
                    // The lists are filled only on the first request; on postbacks their items
                    // come back from view state. State items use the state code as value, and type
                    // items use the document type.
                    foreach (PersonalDocumentIssuingState pdiState in _database.GetPersonalDocumentIssuingStates(false))
                    {
                        ListItem item = new ListItem();
                        item.Value = pdiState.StateCode.ToString();
                        item.Text = pdiState.ToString();
                        this.EditDocumentDlgDdlDocumentState.Items.Add(item);
                    }

                    foreach (PersonalDocumentType pdiType in _database.GetPersonalDocumentTypes(false))
                    {
                        ListItem item = new ListItem();
                        item.Value = pdiType.DocumentType.ToString();
                        item.Text = pdiType.ToString();
                        this.EditDocumentDlgDdlDocumentType.Items.Add(item);
                    }

                    // Each gender item's value is its int, and its text is localized; values
                    // without their own case show as "Not set". Page_Load selects with
                    // SelectedIndex = (int)person.Gender and Save reads the index back the same
                    // way. Index and value therefore match only while the enum values are 0, 1, 2…
                    // with no gaps.
                    foreach (Genders genderType in Enum.GetValues(typeof(Genders)))
                    {
                        ListItem item = new ListItem();
                        item.Value = ((int)genderType).ToString();

                        switch (genderType)
                        {
                            case Genders.Male:
                                item.Text = rsMale;
                                break;
                            case Genders.Female:
                                item.Text = rsFemale;
                                break;
                            case Genders.NotSet:
                            default:
                                item.Text = rsNotSet;
                                break;
                        }
                        ddlSex.Items.Add(item);
                    }

                    if (_selectedUserId > 0)
                    {
                        // Box-to-field mapping for both kinds: family box to Family, maiden box to
                        // Surname, first-name box to Name, function box to WorkFunction. Save
                        // writes them back with the same mapping.
                        tbFamily.Text = person.Family;
                        tbMaiden.Text = person.Surname;
                        tbName.Text = person.Name;
                        tbFunction.Text = person.WorkFunction;

                        tbNote.InnerText = person.Note;

                        // Stored portrait bytes are decoded into an image. Bytes that are not a
                        // readable image throw ArgumentException and show the placeholder instead.
                        // A valid image is shown through App.GetHtmlImageUrl at 168×216, the 7:9
                        // ratio named in the tooltip.
                        if (person.Portrait != null)
                        {
                            bool isImage = true;
                            System.Drawing.Image tmpImg = null;

                            try
                            {
                                // The stream stays open: the image reads from it for as long as it is used.
                                tmpImg = System.Drawing.Image.FromStream(new MemoryStream(person.Portrait));
                            }
                            catch (ArgumentException)
                            {
                                isImage = false;
                            }

                            if (isImage)
                            {
                                imgFoto.ImageUrl = App.GetHtmlImageUrl(tmpImg, 168, 216);
                            }
                            else
                            {
                                imgFoto.ImageUrl = "img/no_photo.png";
                            }
                        }
                        else
                        {
                            imgFoto.ImageUrl = "img/no_photo.png";
                        }

                        if (_type == PersonalCardTypes.PersCard)
                        {
                            tbTitle.Text = person.Title;
                            tbPersonalNumber.Text = person.PersonalNumber;
                            tbTelephone.Text = person.Telephone;
                            tbWorkplace.Text = person.Workplace;
                            tbMobile.Text = person.Mobile;
                            tbEmail.Text = person.EMail;
                            ddlSex.SelectedIndex = (int)person.Gender;
                        }

                        // The checked state is set through the HTML attribute, and the caption
                        // beside it is set to match.
                        if (person.AccessDenied)
                        {
                            chbBlocked.Attributes["checked"] = "checked";
                            lbChbBlockedValue.InnerHtml = rsUserAccessPrivilegesBlocked;
                        }
                        else
                        {
                            lbChbBlockedValue.InnerHtml = rsUserAccessPrivilegesEnabled;
                        }

                        // Credentials count as ready when the login name and password are both
                        // present and the login is not blocked. In that case the checkbox is
                        // hidden and a message is shown. Otherwise the caption says none and the
                        // send row is hidden, because there is nothing to send yet.
                        if (!string.IsNullOrEmpty(person.LoginName) && !string.IsNullOrEmpty(person.LoginPassword) && !person.LoginBlocked)
                        {
                            credentialsContainer.Attributes["class"] = "hide";
                            credentialsMsg.Text = string.Format("<h6 class=\"forradiotext\">{0}</h6>", rsCredentialsCreated);
                        }
                        else
                        {
                            lbChbCredentialsValue.InnerHtml = rsCredentialsNone;
                            sendCredentialsRow.Attributes["class"] = "hide";
                        }

                        // Rights count as granted only when the record's own folder is among its
                        // assigned folders and it is a person operator. A record meeting just one
                        // of the two still gets the checkbox.
                        if (_database.GetAssignedFolders(person).Contains(person.IdFolder) && person.IsPersonOperator())
                        {
                            folderRightsContainer.Attributes["class"] = "hide";
                            folderRightsMsg.Text = string.Format("<h6 class=\"forradiotext\">{0}</h6>", rsFolderRightsCreated);
                        }
                        else
                        {
                            lbChbFolderRightsValue.InnerHtml = rsFolderRightsNone;
                        }

                        if (_type == PersonalCardTypes.PersCard)
                        {
                            // Documents are loaded for person cards only and saved in ViewState.
                            // Their list values are database ids.
                            _documents = _database.GetPersonalDocuments(false, person);
                            ViewState["Documents"] = _documents;

                            foreach (PersonalDocument doc in _documents)
                            {
                                ListItem item = new ListItem();
                                item.Value = doc.Id.ToString();
                                item.Text = doc.ToString();
                                lbPersonalDocuments.Items.Add(item);
                            }
                        }
                    }
                    else
                    {
                        imgFoto.ImageUrl = "img/no_photo.png";
                        lbChbBlockedValue.InnerHtml = rsUserAccessPrivilegesEnabled;
                        lbChbCredentialsValue.InnerHtml = rsCredentialsNone;
                        lbChbFolderRightsValue.InnerHtml = rsFolderRightsNone;
                        sendCredentialsRow.Attributes["class"] = "hide";
                    }
                }
                else
                {
                    // An upload posts back with the file, so it is processed here during Load.
                    // Load runs before the click handlers, so a Save in the same postback already
                    // sees the new ViewState bytes.
                    if (fotoFileUpload.HasFile)
                    {
                        FotoUpload();
                    }
                }

                // On the first request for an existing person, _documents is already loaded.
                // Otherwise it comes from ViewState. An empty list covers new records and
                // vehicles, so the handlers can search and add without null checks.
                if (_documents == null)
                {
                    _documents = (List<PersonalDocument>)ViewState["Documents"];
                }
                if (_documents == null)
                {
                    _documents = new List<PersonalDocument>();
                }

                // size="5" renders the list box with five visible rows, and the style stretches it
                // to its container.
                lbPersonalDocuments.Attributes["size"] = "5";
                lbPersonalDocuments.Attributes["style"] = "height:100%";

                saveButton.Text = rsButtonSave;
                // Handlers are attached on every request. ASP.NET raises the Click of the posting
                // button after Load, so attaching here is in time.
                saveButton.Click += new EventHandler(saveBtn_Click);

                cancelButton.Text = rsButtonCancel;
                cancelButton.Click += new EventHandler(CancelButton_Click);

                deleteButton.InnerHtml = rsButtonDelete;
                // A new record has nothing to delete, so the delete button gets disabled styling
                // and its client click is cleared.
                if (_selectedUserId == 0)
                {
                    deleteButton.Attributes["class"] = "button disabled secondary";
                    deleteButton.Attributes["onclick"] = string.Empty;                        
                }

                removeFotoButton1.Text = rsButtonRemove;
                removeFotoButton2.Text = rsButtonRemove;

                modifyButton1.InnerHtml = rsButtonModify;
                modifyButton2.InnerHtml = rsButtonModify;

                removeFotoButton1.Click += new EventHandler(RemoveFotoButton_Click);
                removeFotoButton2.Click += new EventHandler(RemoveFotoButton_Click);

                // The IP camera buttons are enabled only when WebAWPIPcams reads 1; the default
                // passed is (int)Availability.Visible.
                ipCamFotoButton1.Enabled = (int)_database.ReadPromennaValue("WebAWPIPcams", (int)Availability.Visible) == 1;
                ipCamFotoButton2.Enabled = (int)_database.ReadPromennaValue("WebAWPIPcams", (int)Availability.Visible) == 1;
                ipCamFotoButton1.Text = rsButtonCaptureFromIPCam;
                ipCamFotoButton2.Text = rsButtonCaptureFromIPCam;
                ipCamFotoButton1.Click += new EventHandler(IpCamFotoButton_Click);
                ipCamFotoButton2.Click += new EventHandler(IpCamFotoButton_Click);

                addDocumentButton.Text = rsButtonAdd;
                addDocumentButton.Click += new EventHandler(AddDocumentButton_Click);

                modifyDocumentButton.Text = rsButtonModify;
                modifyDocumentButton.Click += new EventHandler(ModifyDocumentButton_Click);

                removeDocumentButton.Text = rsButtonRemove;
                removeDocumentButton.Click += new EventHandler(RemoveDocumentButton_Click);

                sendCredetialsButton.Text = rsButtonSendCredentials;
                sendCredetialsButton.Click += new EventHandler(SendCredetialsButton_Click);

                createAndSendCredentialsButton.Text = rsButtonCreateAndSendCredentials;
                createAndSendCredentialsButton.Click += new EventHandler(CreateAndSendCredentialsButton_Click);

                DeleteUserDlg.Attributes["Title"] = rsDeleteUserDlgTitle;
                // The question is built from the loaded record and HTML-encoded. For a new record,
                // the blank record's text is used.
                DeleteUserDlgLabel.Text = string.Format("<p>" + rsDeleteUserDlgQuestion + "</p>", "<strong>" + HttpUtility.HtmlEncode(person.ToString()) + "</strong>");
                DeleteUserDlgButtonYes.Text = rsYes;
                DeleteUserDlgButtonNo.Text = rsNo;

                DeleteUserDlgButtonYes.Click += new EventHandler(DeleteUserDlgButtonYes_Click);
                DeleteUserDlgButtonNo.Click += new EventHandler(DeleteUserDlgButtonNo_Click);

                // The delete question names the document selected when the page posted back, or an
                // empty name if none is selected.
                string documentName = string.Empty;
                if (lbPersonalDocuments.SelectedItem != null)
                    documentName = lbPersonalDocuments.SelectedItem.Text;
                DeleteDocumentDlg.Attributes["Title"] = rsDeleteDocumentDlgTitle;
                DeleteDocumentDlgLabel.Text = string.Format("<p>" + rsDeleteDocumentDlgQuestion + "</p>", "<strong>" + HttpUtility.HtmlEncode(documentName) + "</strong>");
                DeleteDocumentDlgButtonYes.Text = rsYes;
                DeleteDocumentDlgButtonNo.Text = rsNo;

                DeleteDocumentDlgButtonYes.Click += new EventHandler(DeleteDocumentDlgButtonYes_Click);
                DeleteDocumentDlgButtonNo.Click += new EventHandler(DeleteDocumentDlgButtonNo_Click);

                EditDocumentDlg.Attributes["Title"] = rsEditDocumentDlgTitle;
                EditDocumentDlgButtonSave.Text = rsButtonSave;
                EditDocumentDlgButtonCancel.Text = rsButtonCancel;
                EditDocumentDlgButtonSave.Click += new EventHandler(EditDocumentDlgButtonSave_Click);
                EditDocumentDlgButtonCancel.Click += new EventHandler(EditDocumentDlgButtonCancel_Click);
                EditDocumentDlgLiteralNumber.Text = rsEditDocumentDlgLiteralNumber;
                EditDocumentDlgLiteralType.Text = rsEditDocumentDlgLiteralType;
                EditDocumentDlgLiteralState.Text = rsEditDocumentDlgLiteralState;
                EditDocumentDlgLiteralFirst.Text = rsEditDocumentDlgLiteralFirst;
                EditDocumentDlgLiteralFamily.Text = rsEditDocumentDlgLiteralFamily;

                UnsavedChangesDlg.Attributes["Title"] = rsUnsavedChangesDlgTitle;
                UnsavedChangesDlgLabel.Text = string.Format("<p>" + rsUnsavedChangesDlgQuestion + "</p>");
                UnsavedChangesDlgButtonYes.Text = rsYes;
                UnsavedChangesDlgButtonNo.Text = rsNo;

                UnsavedChangesDlgButtonNo.Click += new EventHandler(UnsavedChangesDlgButtonNo_Click);
                UnsavedChangesDlgButtonYes.Click += new EventHandler(UnsavedChangesDlgButtonYes_Click);

                FileNotImageDlg.Attributes["Title"] = rsFileNotImageDlgTitle;
                FileNotImageDlgLabel.Text = string.Format("<p>" + rsFileNotImageDlgInfo + "</p>");
                FileNotImageDlgOK.Text = rsOk;

                AuthenticationDataDlg.Attributes["Title"] = rsAuthenticationDataDlgTitle;
                // This question names the stored family name, while the mail itself goes to the
                // address typed in tbEmail.
                AuthenticationDataDlgLabel.Text = string.Format("<p>" + rsAuthenticationDataDlgQuestion + "</p>", HttpUtility.HtmlEncode(person.Family));
                AuthenticationDataDlgYes.Text = rsYes;
                AuthenticationDataDlgYes.Click += new EventHandler(AuthenticationDataDlgYes_Click);
                AuthenticationDataDlgNo.Text = rsNo;

                CreateAndSendCredentialsDlg.Attributes["Title"] = rsCreateAndSendCredentialsDlgTitle;
                // Built from the typed family name. CreateAndSendCredentialsButton_Click rebuilds
                // it the same way before the dialog opens.
                CreateAndSendCredentialsDlgLabel.Text = string.Format("<p>" + rsCreateAndSendCredentialsDlgQuestion + "</p>", HttpUtility.HtmlEncode(tbFamily.Text));
                CreateAndSendCredentialsDlgYes.Text = rsYes;
                CreateAndSendCredentialsDlgYes.Click += new EventHandler(CreateAndSendCredentialsDlgYes_Click);
                CreateAndSendCredentialsDlgNo.Text = rsNo;

                EmailInvalidDlg.Attributes["Title"] = rsEmailInvalidDlgTitle;
                // The email dialogs receive the stored address as {0}; a text without {0} ignores
                // it.
                EmailInvalidDlgLabel.Text = string.Format("<p>" + rsEmailInvalidDlgInfo + "</p>", HttpUtility.HtmlEncode(person.EMail));
                EmailInvalidDlgOK.Text = rsOk;

                SMTPInvalidDlg.Attributes["Title"] = rsSMTPInvalidDlgTitle;
                SMTPInvalidDlgLabel.Text = string.Format("<p>" + rsSMTPInvalidDlgInfo + "</p>");
                SMTPInvalidDlgOK.Text = rsOk;

                AWPAddressEmptyDlg.Attributes["Title"] = rsAWPAddressEmptyDlgTitle;
                AWPAddressEmptyDlgLabel.Text = string.Format("<p>" + rsAWPAddressEmptyDlgInfo + "</p>");
                AWPAddressEmptyDlgOK.Text = rsOk;

                MailErrorDlg.Attributes["Title"] = rsMailErrorDlgTitle;
                MailErrorDlgLabel.Text = string.Format("<p>" + rsMailErrorDlgInfo + "</p>", HttpUtility.HtmlEncode(person.EMail));
                MailErrorDlgOK.Text = rsOk;

                MailSentDlg.Attributes["Title"] = rsMailSentDlgTitle;
                MailSentDlgLabel.Text = string.Format("<p>" + rsMailSentDlgInfo + "</p>", HttpUtility.HtmlEncode(person.EMail));
                MailSentDlgOK.Text = rsOk;

                MailCreateAndSendSentDlg.Attributes["Title"] = rsMailSentDlgTitle;
                MailCreateAndSendSentDlgLabel.Text = string.Format("<p>" + rsCreateAndSendMailSentDlgInfo + "</p>");
                MailCreateAndSendSentDlgOK.Text = rsOk;

                // OK on the created-and-sent message returns to the folder list.
                MailCreateAndSendSentDlgOK.Click += new EventHandler(MailCreateAndSendSentDlgOK_Click);

                CaptureFromIPCamDlg.Attributes["Title"] = rsCaptureFotoDlgTitle;
                CaptureFromIPCamDlgltIPCam.Text = rsCaptureFotoDlgIPCam;
                CaptureFromIPCamDlgCapture.Text = rsButtonCapture;
                CaptureFromIPCamDlgCapture.Click += new EventHandler(CaptureFromIPCamDlgCapture_Click);
                CaptureFromIPCamDlgCancel.Text = rsButtonCancel;

                CaptureErrorDlg.Attributes["Title"] = rsCaptureFotoErrorDlgTitle;
                CaptureErrorDlgOK.Text = rsOk;
            }
            else
            {
                // Reached only when no logged-in user data was found.
                Response.Redirect("Logout.aspx");
            }
        }

        /// <summary>
        /// Returns to the record's folder list after the created-and-sent message.
        /// </summary>
        void MailCreateAndSendSentDlgOK_Click(object sender, EventArgs e)
        {
            Response.Redirect(string.Format("UsersByFolder.aspx?FolderId={0}", _selectedFolderId));
        }

        /// <summary>
        /// Handles the confirmed create-and-send. The checks run in order, and each stops with its
        /// own dialog flag: SMTP enabled, typed email parses as an address, application address set
        /// (only below database version 68). Save(true) then validates and stores the person with
        /// credentials and folder rights; failed validation just returns with error labels shown.
        /// The mail is built only after saving, so a send failure leaves the credentials stored.
        /// </summary>
        void CreateAndSendCredentialsDlgYes_Click(object sender, EventArgs e)
        {
            // check smtp settings
            if ((int)_database.ReadPromennaValue("SMTP_Use", 0) == 0)
            {
                // SMTP_Use of 0, which is also the default, means mail is switched off.
                hpShowSMTPInvalidDlg.Value = "true";
                return;
            }

            //check email address
            bool EmailOk = true;
            // MailAddress throws for empty or malformed text, and any exception counts as invalid.
            // The checked address is the typed one, which is also the recipient below.
            try
            {
                System.Net.Mail.MailAddress mail = new System.Net.Mail.MailAddress(tbEmail.Text);
            }
            catch
            {
                EmailOk = false;
            }
            if (!EmailOk)
            {
                hpShowEmailInvalidDlg.Value = "true";
                return;
            }

            // check application address setting
            if (_database.Version < 68 && string.IsNullOrEmpty(_database.ReadPromennaDescription("WebAWPAddress", "")))
            {
                // Only databases below version 68 need the WebAWPAddress setting, since only their
                // localized bodies insert it.
                hpShowAWPAddressEmptyDlg.Value = "true";
                return;
            }

            int idPerson = 0;
            // Save(true) validates and, when that passes, stores everything. idPerson receives the
            // stored record's id, whether new or existing.
            if (Save(true, out idPerson))
            {
                try
                {
                    System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage(_database.ReadPromennaDescription("SMTP_EmailSender", string.Empty), tbEmail.Text);
                    System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient();
                    // Reloaded so the mail has the saved login name. _selectedUserId moves to this
                    // id, so later handlers on the page use the saved record.
                    IDPerson savedPerson = _database.GetIDPerson(idPerson);

                    _selectedUserId = idPerson;

                    // The port comes from SMTP_Port, or 25 when unset. SSL is on only when
                    // SMTP_SSL is 1, and the host comes from SMTP_Host.
                    client.Port = (int)_database.ReadPromennaValue("SMTP_Port", 25);
                    client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                    client.UseDefaultCredentials = false;

                    // Credentials are attached only when a user name is configured. Otherwise the
                    // server is contacted without login, since UseDefaultCredentials is false.
                    if (_database.ReadPromennaDescription("SMTP_Username", string.Empty) != string.Empty)
                    {
                        client.Credentials = new System.Net.NetworkCredential(_database.ReadPromennaDescription("SMTP_Username", string.Empty), _database.ReadPromennaDescription("SMTP_Password", string.Empty));
                    }
                    client.EnableSsl = ((int)_database.ReadPromennaValue("SMTP_SSL", 0) == 1);
                    client.Host = _database.ReadPromennaDescription("SMTP_Host", string.Empty);

                    mail.Subject = rsAuthenticationMailSubject;
                    // Below database version 68 the body is the localized text, using the
                    // instructions variant when WebAWPHelp is set. From 68 on it comes from the
                    // stored email template named webpanel-invitation.
                    if (_database.Version < 68)
                    {
                        if (string.IsNullOrEmpty(_database.ReadPromennaDescription("WebAWPHelp", "")))
                        {
                            // {2} gets the password Save just created, when it made one. If the
                            // record already had a password, _createdPassword stays null and the
                            // stored value is used.
                            mail.Body = string.Format(
                                rsAuthenticationMailBody,
                                savedPerson.Family,
                                savedPerson.LoginName,
                                _createdPassword ?? savedPerson.LoginPassword,
                                _database.ReadPromennaDescription("WebAWPAddress", "N/A")
                                );
                        }
                        else
                        {
                            mail.Body = string.Format(
                                rsAuthenticationMailWithInstructionsBody,
                                savedPerson.Family,
                                savedPerson.LoginName,
                                _createdPassword ?? savedPerson.LoginPassword,
                                _database.ReadPromennaDescription("WebAWPAddress", "N/A"),
                                _database.ReadPromennaDescription("WebAWPHelp", "")
                                );
                        }
                    }
                    else
                    {
                        // The template is read through a second database object bound to the
                        // logged-in user's guard. If no template has that name, Find yields null
                        // and reading Id throws. That exception lands in the catch and shows the
                        // mail error dialog.
                        GTDatabase gtDatabase = new GTDatabase(_database.ConnectionString, new GTGuard());
                        gtDatabase.loggedInGtGuard = gtDatabase.GetGuard(_database.LoggedInUser.Id);
                        int invitationTemplateFileId = gtDatabase.GetFiles(IDFile.FileTypes.EMailTemplate, false).Find(x => x.Name == "webpanel-invitation").Id;
                        IDFile invitationTemplate = gtDatabase.GetFile(invitationTemplateFileId);

                        // Template bytes are decoded as UTF-16 (Encoding.Unicode). The template is
                        // formatted with {0} family name, {1} login name and {2} password.
                        string body = System.Text.Encoding.Unicode.GetString(invitationTemplate.Data);

                        mail.Body = string.Format(body, savedPerson.Family, savedPerson.LoginName, _createdPassword ?? savedPerson.LoginPassword);
                    }

                    // Every body variant is sent as HTML.
                    mail.IsBodyHtml = true;

                    client.Send(mail);

                    // On success the page opens the message whose OK returns to the folder list.
                    hpShowCreateAndSendMailSentDlg.Value = "true";
                }
                catch (Exception)
                {
                    // Any failure while building or sending shows the mail error dialog; the
                    // record saved above is kept.
                    hpShowMailErrorDlg.Value = "true";
                }
            }
        }

        /// <summary>
        /// Only prepares the confirmation. The question is refreshed with the typed family name,
        /// and the flag asks the client to open the dialog. The work happens in
        /// CreateAndSendCredentialsDlgYes_Click on the next postback.
        /// </summary>
        void CreateAndSendCredentialsButton_Click(object sender, EventArgs e)
        {
            CreateAndSendCredentialsDlgLabel.Text = string.Format("<p>" + rsCreateAndSendCredentialsDlgQuestion + "</p>", HttpUtility.HtmlEncode(tbFamily.Text));

            hpShowCreateAndSendAuth.Value = "true";
        }

        /// <summary>
        /// Takes a still from the camera chosen in the dialog. Single throws when no camera, or
        /// more than one, has the selected id. Any exception here shows the capture error dialog.
        /// </summary>
        void CaptureFromIPCamDlgCapture_Click(object sender, EventArgs e)
        {
            try
            {
                Bitmap bmap = _database.GetCameras(false).Single(x => x.Id.ToString() == ddlCaptureFromIPCamDlgIPCam.SelectedValue).GetImage();

                ImageConverter converter = new ImageConverter();

                System.Drawing.Image tmpImg = bmap;

                // Set before resizing. Save looks at ImageBytes only when this flag is true.
                this.ViewState["ImageChanged"] = true;

                // Images wider than 840 or taller than 1080 (five times the 168×216 preview, both
                // 7:9) go through App.ResizeToFit with those bounds. For example, 1680×2160 is
                // passed on for resizing, while 800×1000 is kept as is.
                if (tmpImg.Width > 840 || tmpImg.Height > 1080)
                {
                    tmpImg = App.ResizeToFit(tmpImg, 840, 1080);
                }

                // Encoded through App.GetQualityImage with quality 90, then kept in ViewState
                // until Save.
                byte[] imageData = App.GetQualityImage(tmpImg, 90L);

                this.ViewState["ImageBytes"] = imageData;
                this.imgFoto.ImageUrl = App.GetHtmlImageUrl(tmpImg, 168, 216);

                // Marks unsaved changes and a new photo in the posted hidden fields.
                hpValuesChanged.Value = "true";
                hpFotoChanged.Value = "true";
            }
            catch (Exception)
            {
                // The error dialog is shared with the no-camera case of IpCamFotoButton_Click, so
                // its text is set at each use.
                CaptureErrorDlgText.Text = string.Format("<p>" + rsCaptureFotoErrorDlgFotoFail + "</p>");
                hpShowCaptureErrorDlg.Value = "true";
            }
        }

        /// <summary>
        /// Lists the cameras the logged-in user may use and opens the capture dialog, or the error
        /// dialog when none remain.
        /// </summary>
        void IpCamFotoButton_Click(object sender, EventArgs e)
        {
            List<Camera> lstCams = _database.GetCameras(false, true);

            // filter cams
            if (!_database.LoggedInUser.IsAdministrator() && !_database.LoggedInUser.IsGlobalUserAdministrator)
            {
                // Administrators and global user administrators keep every camera. Person
                // operators keep a camera when any of its assigned folders is one they manage, and
                // every other user gets none.
                if (_database.LoggedInUser.IsPersonOperator())
                {
                    List<int> managedFolders = _database.GetAssignedFolders(_database.LoggedInUser);
                    // The loop walks backwards so RemoveAt does not shift unchecked items. With
                    // cameras A, B and C where only B is outside the managed folders: i=2 keeps C,
                    // i=1 removes B, i=0 keeps A.
                    for (int i = lstCams.Count - 1; i >= 0; i--)
                    {
                        bool visible = false;
                        foreach (int idFolder in managedFolders)
                        {
                            if (lstCams[i].AssignedFolderIds.Find(x => x.Id == idFolder) != null)
                            {
                                visible = true;
                                break;
                            }
                        }
                        if (!visible) lstCams.RemoveAt(i);
                    }

                }
                else
                    lstCams.Clear();
            }

            if (lstCams.Count > 0)
            {
                // Items are rebuilt each time so the dialog lists only the filtered cameras. Each
                // item's value is the camera id that CaptureFromIPCamDlgCapture_Click matches.
                ddlCaptureFromIPCamDlgIPCam.Items.Clear();

                foreach (Camera cam in lstCams)
                {
                    ListItem item = new ListItem();
                    item.Text = cam.Name;
                    item.Value = cam.Id.ToString();
                    ddlCaptureFromIPCamDlgIPCam.Items.Add(item);
                }

                // The dialog itself opens in the browser once this flag comes back with the
                // response.
                hpShowCaptureFromIPCamDlg.Value = "true";
            }
            else
            {
                // Shown both when no cameras exist and when filtering removed them all.
                CaptureErrorDlgText.Text = string.Format("<p>" + rsCaptureFotoErrorDlgNoCamsDefined + "</p>");
                hpShowCaptureErrorDlg.Value = "true";
            }
        }

        /// <summary>
        /// Only opens the confirmation; sending happens in AuthenticationDataDlgYes_Click.
        /// </summary>
        void SendCredetialsButton_Click(object sender, EventArgs e)
        {
            hpShowAuthenticationDataDlg.Value = "true";
        }

        /// <summary>
        /// Resends the credentials of the stored record after the same SMTP, email and address
        /// checks as the create-and-send path. Nothing is saved here. The login name and password
        /// come from the database, while the recipient is the address typed in tbEmail.
        /// </summary>
        void AuthenticationDataDlgYes_Click(object sender, EventArgs e)
        {
            //check smtp settings
            if ((int)_database.ReadPromennaValue("SMTP_Use", 0) == 0)
            {
                hpShowSMTPInvalidDlg.Value = "true";
                return;
            }

            // check email address
            bool EmailOk = true;
            try
            {
                System.Net.Mail.MailAddress mail = new System.Net.Mail.MailAddress(tbEmail.Text);
            }
            catch
            {
                EmailOk = false;
            }
            if (!EmailOk)
            {
                hpShowEmailInvalidDlg.Value = "true";
                return;
            }

            // check application address
            if (_database.Version < 68 && string.IsNullOrEmpty(_database.ReadPromennaDescription("WebAWPAddress", "")))
            {
                hpShowAWPAddressEmptyDlg.Value = "true";
                return;
            }

            if (_database.PasswordsHashed)
            {
                // With hashed passwords the stored value cannot be mailed as a password, so the
                // mail error dialog is shown and no mail goes out.
                hpShowMailErrorDlg.Value = "true";
                return;
            }

            try
            {
                System.Net.Mail.MailMessage mail = new System.Net.Mail.MailMessage(_database.ReadPromennaDescription("SMTP_EmailSender", string.Empty), tbEmail.Text);
                System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient();
                // Loaded fresh by the current id, so unsaved form edits to the name do not reach
                // the mail.
                IDPerson person = _database.GetIDPerson(_selectedUserId);

                client.Port = (int)_database.ReadPromennaValue("SMTP_Port", 25);
                client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                client.UseDefaultCredentials = false;

                if (_database.ReadPromennaDescription("SMTP_Username", string.Empty) != string.Empty)
                {
                    client.Credentials = new System.Net.NetworkCredential(_database.ReadPromennaDescription("SMTP_Username", string.Empty), _database.ReadPromennaDescription("SMTP_Password", string.Empty));
                }
                client.EnableSsl = ((int)_database.ReadPromennaValue("SMTP_SSL", 0) == 1);
                client.Host = _database.ReadPromennaDescription("SMTP_Host", string.Empty);

                mail.Subject = rsAuthenticationMailSubject;
                // The body follows the same version-68 rule as in
                // CreateAndSendCredentialsDlgYes_Click.
                if (_database.Version < 68)
                {
                    if (string.IsNullOrEmpty(_database.ReadPromennaDescription("WebAWPHelp", "")))
                    {
                        mail.Body = string.Format(
                            rsAuthenticationMailBody,
                            person.Family,
                            person.LoginName,
                            person.LoginPassword,
                            _database.ReadPromennaDescription("WebAWPAddress", "N/A")
                            );
                    }
                    else
                    {
                        mail.Body = string.Format(
                            rsAuthenticationMailWithInstructionsBody,
                            person.Family,
                            person.LoginName,
                            person.LoginPassword,
                            _database.ReadPromennaDescription("WebAWPAddress", "N/A"),
                            _database.ReadPromennaDescription("WebAWPHelp", "")
                            );
                    }
                }
                else
                {
                    GTDatabase gtDatabase = new GTDatabase(_database.ConnectionString, new GTGuard());
                    gtDatabase.loggedInGtGuard = gtDatabase.GetGuard(_database.LoggedInUser.Id);
                    int invitationTemplateFileId = gtDatabase.GetFiles(IDFile.FileTypes.EMailTemplate, false).Find(x => x.Name == "webpanel-invitation").Id;
                    IDFile invitationTemplate = gtDatabase.GetFile(invitationTemplateFileId);
                    string body = System.Text.Encoding.Unicode.GetString(invitationTemplate.Data);
                        
                    // Here the password is always the stored value, as this path creates none.
                    mail.Body = string.Format(body, person.Family, person.LoginName, person.LoginPassword);
                }

                mail.IsBodyHtml = true;

                client.Send(mail);

                // On success the page opens the plain sent message, which stays on the page.
                hpShowMailSentDlg.Value = "true";
            }
            catch (Exception)
            {
                hpShowMailErrorDlg.Value = "true";
            }
        }

        /// <summary>
        /// Makes one of the three tabs and its panel active by setting CSS classes. For vehicles,
        /// the documents tab and panel get "hide" whichever tab is chosen. A value other than
        /// "tab1", "tab2" or "tab3" leaves the classes from the markup. Save calls it with "tab1"
        /// whenever a field fails validation.
        /// </summary>
        private void SetActiveTab(string value)
        {
            switch (value)
            {
                case "tab1":
                    tab1Container.Attributes["class"] = "tab-title active";
                    tab2Container.Attributes["class"] = "tab-title";
                    panel1.Attributes["class"] = "content active";
                    panel2.Attributes["class"] = "content";
                    if (_type == PersonalCardTypes.PersCard)
                    {
                        tab3Container.Attributes["class"] = "tab-title";
                        panel3.Attributes["class"] = "content";
                    }
                    else
                    {
                        tab3Container.Attributes["class"] = "hide";
                        panel3.Attributes["class"] = "hide";
                    }
                    break;
                case "tab2":
                    tab1Container.Attributes["class"] = "tab-title";
                    tab2Container.Attributes["class"] = "tab-title active";
                    panel1.Attributes["class"] = "content";
                    panel2.Attributes["class"] = "content active";
                    if (_type == PersonalCardTypes.PersCard)
                    {
                        tab3Container.Attributes["class"] = "tab-title";
                        panel3.Attributes["class"] = "content";
                    }
                    else
                    {
                        tab3Container.Attributes["class"] = "hide";
                        panel3.Attributes["class"] = "hide";
                    }
                    break;
                case "tab3":
                    tab1Container.Attributes["class"] = "tab-title";
                    tab2Container.Attributes["class"] = "tab-title";
                    panel1.Attributes["class"] = "content";
                    panel2.Attributes["class"] = "content";
                    if (_type == PersonalCardTypes.PersCard)
                    {
                        tab3Container.Attributes["class"] = "tab-title active";
                        panel3.Attributes["class"] = "content active";
                    }
                    else
                    {
                        tab3Container.Attributes["class"] = "hide";
                        panel3.Attributes["class"] = "hide";
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The dialog's inputs are applied only by its Save button, so cancelling changes nothing
        /// in _documents.
        /// </summary>
        void EditDocumentDlgButtonCancel_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Applies the document dialog to _documents. With a list selection, the document is looked
        /// up by Id first and then by Tag, because documents added on the page use their Tag as
        /// list value. Without a selection a new document is created and appended.
        /// </summary>
        void EditDocumentDlgButtonSave_Click(object sender, EventArgs e)
        {
            bool newDocument = false;
            PersonalDocument document = null;


            if (lbPersonalDocuments.SelectedItem != null)
            {
                document = (_documents.Exists(a => a.Id.ToString() == lbPersonalDocuments.SelectedItem.Value)) ?
                    _documents.First(a => a.Id.ToString() == lbPersonalDocuments.SelectedItem.Value) :
                    _documents.First(a => a.Tag.ToString() == lbPersonalDocuments.SelectedItem.Value);
            }
            else
            {
                document = new PersonalDocument();
                // A new document gets a Tag one below the smallest existing Tag, or -1 when none
                // has a Tag. Min over nullable values skips nulls and returns null for an empty
                // list. For example, Tags {null, -1, -2} give -3, and an empty list gives -1.
                document.Tag = _documents.Min(x => x.Tag) == null ? -1 : (int)_documents.Min(x => x.Tag) - 1;
                _documents.Add(document);
                newDocument = true;
            }

            document.MRZLastName = EditDocumentDlgTbDocumentFamily.Text;
            document.MRZFirstName = EditDocumentDlgTbDocumentName.Text;
            document.MRZPersonalDocumentIssuingState = EditDocumentDlgDdlDocumentState.SelectedValue;
            // The type list values are single characters; char.Parse throws on any other length.
            document.MRZPersonalDocumentType = char.Parse(EditDocumentDlgDdlDocumentType.SelectedValue);
            document.Number = EditDocumentDlgTbDocumentNumber.Text;
            // For a new record this is 0. Save later sets it to the saved person's id.
            document.IdPerson = _selectedUserId;

            ListItem newItem = new ListItem();
            newItem.Text = document.ToString();

            // Only new documents get a list item, valued by Tag so later lookups find them.
            if (!newDocument)
            {
                newItem.Value = document.Id.ToString();
            }
            else
            {
                newItem.Value = document.Tag.ToString();
                lbPersonalDocuments.Items.Add(newItem);
            }

            // Written back so the changes survive to the postback that runs Save.
            ViewState["Documents"] = _documents;

            hpValuesChanged.Value = "true";
        }

        /// <summary>
        /// Fills the dialog from the selected document, found by Id or by Tag, then opens it; with
        /// no selection nothing happens. The selection is kept, which tells
        /// EditDocumentDlgButtonSave_Click to update rather than add.
        /// </summary>
        void ModifyDocumentButton_Click(object sender, EventArgs e)
        {
            if (lbPersonalDocuments.SelectedItem != null)
            {
                PersonalDocument document = null;
                document = (_documents.Exists(a => a.Id.ToString() == lbPersonalDocuments.SelectedItem.Value)) ?
                    _documents.First(a => a.Id.ToString() == lbPersonalDocuments.SelectedItem.Value) :
                    _documents.First(a => a.Tag.ToString() == lbPersonalDocuments.SelectedItem.Value);

                EditDocumentDlgTbDocumentFamily.Text = document.MRZLastName;
                EditDocumentDlgTbDocumentName.Text = document.MRZFirstName;
                EditDocumentDlgTbDocumentNumber.Text = document.Number;
                EditDocumentDlgDdlDocumentState.SelectedValue = document.MRZPersonalDocumentIssuingState;
                EditDocumentDlgDdlDocumentType.SelectedValue = document.MRZPersonalDocumentType.ToString();

                hpShowEditDocumentDlg.Value = "true";
            }
        }

        /// <summary>
        /// Clearing the selection makes the dialog's Save add a new document. The names are
        /// prefilled from the stored record, not from the boxes being edited. The number starts
        /// blank, and both lists start at their first item.
        /// </summary>
        void AddDocumentButton_Click(object sender, EventArgs e)
        {
            lbPersonalDocuments.SelectedIndex = -1;

            IDPerson person = _database.GetIDPerson(_selectedUserId);

            EditDocumentDlgTbDocumentFamily.Text = person.Family;
            EditDocumentDlgTbDocumentName.Text = person.Name;
            EditDocumentDlgTbDocumentNumber.Text = string.Empty;
            EditDocumentDlgDdlDocumentState.SelectedIndex = 0;
            EditDocumentDlgDdlDocumentType.SelectedIndex = 0;

            hpShowEditDocumentDlg.Value = "true";
        }

        /// <summary>
        /// Declining leaves the document and its list entry as they are.
        /// </summary>
        void DeleteDocumentDlgButtonNo_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Removes the selected document from the list box but keeps it in _documents flagged
        /// Deleted, so Save still sees it among the documents to write.
        /// </summary>
        void DeleteDocumentDlgButtonYes_Click(object sender, EventArgs e)
        {
            PersonalDocument document = null;
            if (lbPersonalDocuments.SelectedItem != null)
            {
                document = (_documents.Exists(a => a.Id.ToString() == lbPersonalDocuments.SelectedItem.Value)) ?
                    _documents.First(a => a.Id.ToString() == lbPersonalDocuments.SelectedItem.Value) :
                    _documents.First(a => a.Tag.ToString() == lbPersonalDocuments.SelectedItem.Value);
            }
            else
            {
                return;
            }

            document.Deleted = true;

            ViewState["Documents"] = _documents;

            lbPersonalDocuments.Items.Remove(lbPersonalDocuments.SelectedItem);

            hpValuesChanged.Value = "true";
        }

        /// <summary>
        /// The delete question opens only when a document is selected.
        /// </summary>
        void RemoveDocumentButton_Click(object sender, EventArgs e)
        {
            if (lbPersonalDocuments.SelectedItem != null)
            {
                this.hpShowDeleteDocumentDlg.Value = "true";
            }
        }

        /// <summary>
        /// An empty byte array in ImageBytes marks removal, and Save turns it into a null portrait.
        /// </summary>
        void RemoveFotoButton_Click(object sender, EventArgs e)
        {
            imgFoto.ImageUrl = "img/no_photo.png";
            hpValuesChanged.Value = "true";
            hpFotoChanged.Value = "true";
            ViewState["ImageBytes"] = new byte[0];
            ViewState["ImageChanged"] = true;
        }

        /// <summary>
        /// Runs during Load of a postback carrying a file. ImageConverter builds an image from the
        /// raw bytes. Any exception means the file is not a usable image, so the invalid-format
        /// dialog is shown and the current photo stays. A valid image goes through the same resize,
        /// encode and preview steps as a camera capture.
        /// </summary>
        private void FotoUpload()
        {
            ImageConverter converter = new ImageConverter();
            System.Drawing.Image tmpImg = null;
            bool isImage = true;

            try
            {
                tmpImg = (System.Drawing.Image)converter.ConvertFrom(fotoFileUpload.FileBytes);
            }
            catch
            {
                isImage = false;
            }

            if (!isImage)
            {
                this.hpShowInvalidFileFormatDlg.Value = "true";
                fotoFileUpload.Attributes.Clear();
                return;
            }

            // Set only after the bytes decode, so a rejected file never changes the stored
            // portrait.
            ViewState["ImageChanged"] = true;

            if (tmpImg.Width > 840 || tmpImg.Height > 1080)
            {
                tmpImg = App.ResizeToFit(tmpImg, 840, 1080);
            }

            byte[] imageData = App.GetQualityImage(tmpImg, 90L);

            ViewState["ImageBytes"] = imageData;
            this.imgFoto.ImageUrl = App.GetHtmlImageUrl(tmpImg, 168, 216);

            hpValuesChanged.Value = "true";
            hpFotoChanged.Value = "true";

            fotoFileUpload.Attributes.Clear();
        }

        /// <summary>
        /// Saves from the unsaved-changes prompt, then goes to the destination held in
        /// hpRedirectAddress. If validation fails, the page stays with its error labels.
        /// </summary>
        void UnsavedChangesDlgButtonYes_Click(object sender, EventArgs e)
        {
            int idPerson = 0;
            if (Save(false, out idPerson))
            {
                Response.Redirect(hpRedirectAddress.Value);
            }
        }

        /// <summary>
        /// Leaves without saving; photo and document edits held in ViewState are dropped with the
        /// page.
        /// </summary>
        void UnsavedChangesDlgButtonNo_Click(object sender, EventArgs e)
        {
            Response.Redirect(hpRedirectAddress.Value);
        }

        /// <summary>
        /// Declining leaves the record in place.
        /// </summary>
        void DeleteUserDlgButtonNo_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Deletes the stored record with the current id, then returns to its folder's list. For
        /// new records Page_Load has already styled this button disabled and cleared its client
        /// click.
        /// </summary>
        void DeleteUserDlgButtonYes_Click(object sender, EventArgs e)
        {
            _database.DeleteIDPerson(_database.GetIDPerson(_selectedUserId));
            Response.Redirect(string.Format("UsersByFolder.aspx?FolderId={0}", _selectedFolderId));
        }

        /// <summary>
        /// Leaves without saving anything.
        /// </summary>
        void CancelButton_Click(object sender, EventArgs e)
        {
            Response.Redirect(string.Format("UsersByFolder.aspx?FolderId={0}", _selectedFolderId));
        }

        /// <summary>
        /// Regular save: credentials are created only if the checkbox asks for them. On success the
        /// user returns to the folder list; on failure the page shows the errors.
        /// </summary>
        void saveBtn_Click(object sender, EventArgs e)
        {
            int idPerson = 0;
            if (Save(false, out idPerson))
            {
                Response.Redirect(string.Format("UsersByFolder.aspx?FolderId={0}", _selectedFolderId));
            }
        }

        /// <summary>
        /// Builds the Random used for generated login names, seeded with four bytes from
        /// RNGCryptoServiceProvider read as an Int32, which may be negative. Passwords are
        /// generated with null instead of this object.
        /// </summary>
        private static Random CreateCredentialsRandom()
        {
            byte[] seed = new byte[4];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(seed);
            }
            return new Random(BitConverter.ToInt32(seed, 0));
        }

        /// <summary>
        /// Validates, then writes. CreateAndSendAuth true forces credential creation, makes the
        /// record a local person operator and grants its folder; false follows the checkboxes.
        /// Returns false only when validation fails, with nothing written. Otherwise idPerson holds
        /// the stored id. Database exceptions are not caught here.
        /// </summary>
        private bool Save(bool CreateAndSendAuth, out int idPerson)
        {
            idPerson = 0;

            bool isOK = true;

            // Vehicles always require the registration mark. For persons, the family name is
            // required only when WebAWP_EP_Family reads 0, the same test used for every person
            // field below.
            bool validateFamily = true;
            if (_type == PersonalCardTypes.PersCard)
                if ((int)(Availability)_database.ReadPromennaValue("WebAWP_EP_Family", 0) != 0)
                    validateFamily = false;

            if (validateFamily)
            {
                if (string.IsNullOrWhiteSpace(tbFamily.Text))
                {
                    lblFamilyError.Text = (_type == PersonalCardTypes.PersCard) ? rsFamilyError : rsRegistrationMarkError;
                    lblFamilyError.CssClass = "error";
                    hpActiveTab.Value = "tab1";
                    SetActiveTab(hpActiveTab.Value);
                    // Validation continues after a failure, so every missing field shows its error
                    // in one round trip.
                    isOK = false;
                }
                else
                {
                    lblFamilyError.CssClass = "hide";
                }
            }

            if (_type == PersonalCardTypes.PersCard)
            {
                // Brand and model are optional for vehicles; only person cards check these fields.
                if ((int)(Availability)_database.ReadPromennaValue("WebAWP_EP_Maiden", (int)Availability.Visible) == 0)
                {
                    if (string.IsNullOrWhiteSpace(tbMaiden.Text))
                    {
                        lblMaidenError.Text = rsMaidenError;
                        lblMaidenError.CssClass = "error";
                        hpActiveTab.Value = "tab1";
                        SetActiveTab(hpActiveTab.Value);
                        isOK = false;
                    }
                    else
                    {
                        lblMaidenError.CssClass = "hide";
                    }
                }
            }

            if (_type == PersonalCardTypes.PersCard)
            {
                if ((int)(Availability)_database.ReadPromennaValue("WebAWP_EP_First", (int)Availability.Visible) == 0)
                {
                    if (string.IsNullOrWhiteSpace(tbName.Text))
                    {
                        lblNameError.Text = rsNameError;
                        lblNameError.CssClass = "error";
                        hpActiveTab.Value = "tab1";
                        SetActiveTab(hpActiveTab.Value);
                        isOK = false;
                    }
                    else
                    {
                        lblNameError.CssClass = "hide";
                    }
                }
            }

            if (_type == PersonalCardTypes.PersCard)
            {
                if ((int)(Availability)_database.ReadPromennaValue("WebAWP_EP_Title", (int)Availability.Visible) == 0)
                {
                    if (string.IsNullOrWhiteSpace(tbTitle.Text))
                    {
                        lblTitleError.Text = rsTitleError;
                        lblTitleError.CssClass = "error";
                        hpActiveTab.Value = "tab1";
                        SetActiveTab(hpActiveTab.Value);
                        isOK = false;
                    }
                    else
                    {
                        lblTitleError.CssClass = "hide";
                    }
                }
            }

            if (_type == PersonalCardTypes.PersCard)
            {
                if ((int)(Availability)_database.ReadPromennaValue("WebAWP_EP_PerNum", (int)Availability.Visible) == 0)
                {
                    if (string.IsNullOrWhiteSpace(tbPersonalNumber.Text))
                    {
                        lblPersonalNumberError.Text = rsPersonalNumberError;
                        lblPersonalNumberError.CssClass = "error";
                        hpActiveTab.Value = "tab1";
                        SetActiveTab(hpActiveTab.Value);
                        isOK = false;
                    }
                    else
                    {
                        lblPersonalNumberError.CssClass = "hide";
                    }
                }
            }

            if (_type == PersonalCardTypes.PersCard)
            {
                if ((int)(Availability)_database.ReadPromennaValue("WebAWP_EP_WorkFun", (int)Availability.Visible) == 0)
                {
                    if (string.IsNullOrWhiteSpace(tbFunction.Text))
                    {
                        lblFunctionError.Text = rsFunctionError;
                        lblFunctionError.CssClass = "error";
                        hpActiveTab.Value = "tab1";
                        SetActiveTab(hpActiveTab.Value);
                        isOK = false;
                    }
                    else
                    {
                        lblFunctionError.CssClass = "hide";
                    }
                }
            }

            if (_type == PersonalCardTypes.PersCard)
            {
                if ((int)(Availability)_database.ReadPromennaValue("WebAWP_EP_Workplace", (int)Availability.Visible) == 0)
                {
                    if (string.IsNullOrWhiteSpace(tbWorkplace.Text))
                    {
                        lblWorkplaceError.Text = rsWorkplaceError;
                        lblWorkplaceError.CssClass = "error";
                        hpActiveTab.Value = "tab1";
                        SetActiveTab(hpActiveTab.Value);
                        isOK = false;
                    }
                    else
                    {
                        lblWorkplaceError.CssClass = "hide";
                    }
                }
            }

            if (_type == PersonalCardTypes.PersCard)
            {
                if ((int)(Availability)_database.ReadPromennaValue("WebAWP_EP_Telephone", (int)Availability.Visible) == 0)
                {
                    if (string.IsNullOrWhiteSpace(tbTelephone.Text))
                    {
                        lblTelephoneError.Text = rsTelephoneError;
                        lblTelephoneError.CssClass = "error";
                        hpActiveTab.Value = "tab1";
                        SetActiveTab(hpActiveTab.Value);
                        isOK = false;
                    }
                    else
                    {
                        lblTelephoneError.CssClass = "hide";
                    }
                }
            }

            if (_type == PersonalCardTypes.PersCard)
            {
                if ((int)(Availability)_database.ReadPromennaValue("WebAWP_EP_Mobile", (int)Availability.Visible) == 0)
                {
                    if (string.IsNullOrWhiteSpace(tbMobile.Text))
                    {
                        lblMobileError.Text = rsMobileError;
                        lblMobileError.CssClass = "error";
                        hpActiveTab.Value = "tab1";
                        SetActiveTab(hpActiveTab.Value);
                        isOK = false;
                    }
                    else
                    {
                        lblMobileError.CssClass = "hide";
                    }
                }
            }

            if (_type == PersonalCardTypes.PersCard)
            {
                if ((int)(Availability)_database.ReadPromennaValue("WebAWP_EP_Email", (int)Availability.Visible) == 0)
                {
                    if (string.IsNullOrWhiteSpace(tbEmail.Text))
                    {
                        lblEmailError.Text = rsEmailError;
                        lblEmailError.CssClass = "error";
                        hpActiveTab.Value = "tab1";
                        SetActiveTab(hpActiveTab.Value);
                        isOK = false;
                    }
                    else
                    {
                        lblEmailError.CssClass = "hide";
                    }
                }
            }

            if (_type == PersonalCardTypes.PersCard)
            {
                if ((int)(Availability)_database.ReadPromennaValue("WebAWP_EP_Note", (int)Availability.Visible) == 0)
                {
                    // The note is read through InnerText, like every other access to the text
                    // area.
                    if (string.IsNullOrWhiteSpace(tbNote.InnerText))
                    {
                        lblNoteError.Text = rsNoteError;
                        lblNoteError.CssClass = "error";
                        hpActiveTab.Value = "tab1";
                        SetActiveTab(hpActiveTab.Value);
                        isOK = false;
                    }
                    else
                    {
                        lblNoteError.CssClass = "hide";
                    }
                }
            }

            // Nothing has been written up to here, so a failed validation leaves the database
            // untouched.
            if (!isOK)
            {
                return false;
            }

            IDPerson person = null;

            // Existing records are reloaded, and fields whose rows are hidden are not copied, so
            // they keep their stored values. New records get the folder, card type and parent
            // folder.
            if (_selectedUserId > 0)
            {
                person = _database.GetIDPerson(_selectedUserId);
            }
            else
            {
                person = new IDPerson();

                person.IdFolder = _selectedFolderId;
                person.PersonalCardType = _type;
                person.ParentFolder = _database.LoadIDStromItem(_selectedFolderId);
            }

            // A person field is copied unless its row is hidden. Vehicle fields are always copied,
            // matching the rows Page_Load always shows for vehicles.
            if (Availability.Hidden != (Availability)_database.ReadPromennaValue("WebAWP_EP_Family", 0) || _type != PersonalCardTypes.PersCard)
            {
                person.Family = tbFamily.Text;
            }

            if (Availability.Hidden != (Availability)_database.ReadPromennaValue("WebAWP_EP_Maiden", (int)Availability.Visible) || _type != PersonalCardTypes.PersCard)
            {
                person.Surname = tbMaiden.Text;
            }

            if (Availability.Hidden != (Availability)_database.ReadPromennaValue("WebAWP_EP_First", (int)Availability.Visible) || _type != PersonalCardTypes.PersCard)
            {
                person.Name = tbName.Text;
            }

            if (Availability.Hidden != (Availability)_database.ReadPromennaValue("WebAWP_EP_WorkFun", (int)Availability.Visible) || _type != PersonalCardTypes.PersCard)
            {
                person.WorkFunction = tbFunction.Text;
            }

            if (Availability.Hidden != (Availability)_database.ReadPromennaValue("WebAWP_EP_Note", (int)Availability.Visible) || _type != PersonalCardTypes.PersCard)
            {
                person.Note = tbNote.InnerText;
            }

            // save photo
            if (ViewState["ImageChanged"] != null && (bool)ViewState["ImageChanged"])
            {
                // The bytes are taken only when a photo was uploaded, captured or removed on this
                // page; an empty array means removal.
                byte[] imageData = (byte[])ViewState["ImageBytes"];
                if (imageData.Length > 0)
                {
                    person.Portrait = imageData;
                }
                else
                {
                    person.Portrait = null;
                }
            }

            // save administrative buttons
            if (chbBlocked.Checked)
            {
                // Access blocking follows the checkbox state posted with the form.
                person.AccessDenied = true;
            }
            else
            {
                person.AccessDenied = false;
            }

            // Person-only fields use the record's card type. For new records that was set from
            // _type above.
            if (person.PersonalCardType == PersonalCardTypes.PersCard)
            {
                if (Availability.Hidden != (Availability)_database.ReadPromennaValue("WebAWP_EP_Title", (int)Availability.Visible))
                {
                    person.Title = tbTitle.Text;
                }

                if (Availability.Hidden != (Availability)_database.ReadPromennaValue("WebAWP_EP_PerNum", (int)Availability.Visible))
                {
                    person.PersonalNumber = tbPersonalNumber.Text;
                }

                if (Availability.Hidden != (Availability)_database.ReadPromennaValue("WebAWP_EP_Telephone", (int)Availability.Visible))
                {
                    person.Telephone = tbTelephone.Text;
                }

                if (Availability.Hidden != (Availability)_database.ReadPromennaValue("WebAWP_EP_Workplace", (int)Availability.Visible))
                {
                    person.Workplace = tbWorkplace.Text;
                }

                if (Availability.Hidden != (Availability)_database.ReadPromennaValue("WebAWP_EP_Mobile", (int)Availability.Visible))
                {
                    person.Mobile = tbMobile.Text;
                }

                if (Availability.Hidden != (Availability)_database.ReadPromennaValue("WebAWP_EP_Email", (int)Availability.Visible))
                {
                    person.EMail = tbEmail.Text;
                }

                // Gender is the list index, matching how Page_Load selected it.
                person.Gender = (Genders)ddlSex.SelectedIndex;
            }

            // Credentials are generated when create-and-send asks for them, or when the
            // credentials box was changed and checked. This happens only if the record lacks a
            // login name or password, or its login is blocked. Existing non-empty values are kept,
            // and any block is lifted.
            if (CreateAndSendAuth || (hpCredentialsChanged.Value == "true" && chbCredentials.Checked))
            {
                if (string.IsNullOrEmpty(person.LoginName) || string.IsNullOrEmpty(person.LoginPassword) || person.LoginBlocked)
                {
                    Random random = CreateCredentialsRandom();
                    person.LoginBlocked = false;

                    if (string.IsNullOrEmpty(person.LoginName))
                    {
                        // The default login name is the first name and family name, lower case
                        // without spaces, joined by a dot. With no first name it is the family
                        // name alone. For example, first name "A B" and family "C D" give "ab.cd".
                        person.LoginName = string.IsNullOrEmpty(person.Name) ? person.Family.ToLower().Replace(" ", string.Empty) : person.Name.ToLower().Replace(" ", string.Empty) + "." + person.Family.ToLower().Replace(" ", string.Empty);
                    }
                    // Names shorter than five characters, or that LoginNameUnique rejects, are
                    // replaced by random five-character names until one passes. For example,
                    // family "Li" with no first name gives "li", which is too short and gets
                    // replaced.
                    while (!_database.LoginNameUnique(person.Id, person.LoginName) || person.LoginName.Length < 5)
                    {
                        person.LoginName = App.CreateRandomPWD(random, 5);
                    }

                    if (string.IsNullOrEmpty(person.LoginPassword))
                    {
                        // A password is generated only when none exists, eight characters long.
                        // The plain value is kept in _createdPassword for the mail.
                        person.LoginPassword = App.CreateRandomPWD(null, 8);
                        _createdPassword = person.LoginPassword;
                    }
                }
            }

            if (CreateAndSendAuth)
            {
                // Create-and-send makes the record a local person operator, saves it, then grants
                // its own folder unless it is already assigned. Saving first gives a new record
                // the id the grant uses.
                person.LocalPersonOperator = true;
                _database.SaveIDPerson(person);

                // save folders
                if (!_database.GetAssignedFolders(person).Contains(person.IdFolder))
                {
                    _database.SaveAuthorizedUser(_database.LoadIDStromItem(person.IdFolder), person);
                }
            }
            else
            {
                // Rights come from the checkbox only when it was changed and is checked; the
                // record is saved either way.
                if (hpFolderRightsChanged.Value == "true" && chbFolderRights.Checked)
                {
                    person.LocalPersonOperator = true;
                }

                _database.SaveIDPerson(person);

                // The folder grant follows the save, so a new record already has its id.
                if (hpFolderRightsChanged.Value == "true" && chbFolderRights.Checked && !_database.GetAssignedFolders(person).Contains(person.IdFolder))
                {
                    _database.SaveAuthorizedUser(_database.LoadIDStromItem(person.IdFolder), person);
                }
            }

            // Only documents marked Changed are written. Each one is compared, through
            // RelevantMatch, with the list from GetPersonalDocuments(true).
            List<PersonalDocument> changedLocalDocuments = _documents.Where(x => x.Changed).ToList();
            List<PersonalDocument> dbDocuments = _database.GetPersonalDocuments(true);

            foreach (PersonalDocument localDocument in changedLocalDocuments)
            {
                // A document added to a new person was given id 0; the person has its id now.
                localDocument.IdPerson = person.Id;
                bool saveDocument = true;

                foreach (PersonalDocument dbDocument in dbDocuments)
                {
                    // Only the first match counts. If it is a non-deleted document of another
                    // person, this document is not saved. Otherwise the local document takes the
                    // stored Id, so the save is keyed to that stored record. Without any match it
                    // is saved with its own Id.
                    if (localDocument.RelevantMatch(dbDocument))
                    {
                        if (localDocument.IdPerson != dbDocument.IdPerson && !dbDocument.Deleted)
                        {
                            saveDocument = false;
                            break;
                        }
                        localDocument.Id = dbDocument.Id;
                        break;
                    }
                }

                if (saveDocument)
                {
                    _database.Save(localDocument);
                }
            }

            // For a new record this is the id assigned by SaveIDPerson.
            idPerson = person.Id;

            return true;
        }
    }
}
