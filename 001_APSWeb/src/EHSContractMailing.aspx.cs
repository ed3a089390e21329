/*
 * Shows the mailing state of one EHS contract, chosen by the ContractId request parameter.
 * Page_Load loads translated strings, checks the server and database state, opens an IDDatabase
 * and resolves the logged-in user. It then builds the navigation, loads the contract and its
 * folder for the heading, and calls DisplayMail once for each of the five contract mail slots.
 * DisplayMail reads each mail and its tasks from the Mailer database and returns one HTML row, and
 * the rows are joined into a single Literal. The parsed contract id is kept in a field so the Back
 * button handler can return to the contract edit page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using APS.Translation.Core;
using APS400nAdministrator.Core;
using APS400nAdministrator.Database;
using Mailer.Database;
using Mailer.Core;

namespace APSWeb
{
    /// <summary>
    /// Code-behind for the contract mailing overview. The protected Literal fields receive HTML
    /// strings built in Page_Load, and MainContent receives the generated mail rows.
    /// </summary>
    public class EHSContractMailing : System.Web.UI.Page
    {
        #region Protected members

        protected global::System.Web.UI.WebControls.Literal HeadContent;
        protected global::System.Web.UI.WebControls.Literal MobileNavbar;
        protected global::System.Web.UI.WebControls.Literal TopNavBar;
        protected global::System.Web.UI.WebControls.Literal SideNavBar;
        protected global::System.Web.UI.WebControls.Literal MainHeading;
        protected global::System.Web.UI.WebControls.Literal mailType;
        protected global::System.Web.UI.WebControls.Literal status;
        protected global::System.Web.UI.WebControls.Literal dateTime;
        protected global::System.Web.UI.WebControls.Literal Addresses;
        protected global::System.Web.UI.WebControls.PlaceHolder MainContent;
        protected global::System.Web.UI.WebControls.LinkButton backButton;

        #endregion Protected members

        #region Private fields

        /// <summary>
        /// Stays -1 when ContractId is missing, which makes Page_Load redirect to the contract
        /// list. int.TryParse writes 0 on a non-numeric value, and 0 is not below zero.
        /// </summary>
        private int _selectedContractId = -1;

        /// <summary>
        /// Object container defining a working language and loads string resources from database
        /// </summary>
        private StringsContainer container = new StringsContainer("APSWebPanel", "ContractMailing", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);

        /// <summary>
        /// Object container defining a working language and loads string resources from database
        /// </summary>
        private StringsContainer generalContainer = new StringsContainer("APSWebPanel", "General", Foundation.Cfg.DefaultLanguage, Foundation.Cfg.APSConnectionString);
        #region Default strings

        // General
        private string rsAPSServerIsOffline = "Cannot activate system functions, APS Server is offline."; // APSServerIsOffline
        /// <summary>
        /// The {0} placeholder is filled by string.Format in Page_Load.
        /// </summary>
        private string rsMinDatabaseVersionFailed = "Current database vesrion is less than required ({0}). Contact your system administrator please."; // MinDatabaseVersionFailed
        private string rsMinAPSServerVersionFailed = "Current APS Server program version is lower than required, or it was not connected yet. Contact your system administrator please.";// MinAPSServerVersionFailed
        private string rsSignOut = "sign out"; // Logout
        private string rsAppTitle = "APS Web Panel"; // AppTitle

        private string rsHeader = "Contract mailing overview"; //Header
        /// <summary>
        /// Never replaced from the string container. Its slots are company or folder name, contract
        /// name, start date and end date, giving "Company - Contract (start - end)".
        /// </summary>
        private string rsContractFormatter = "{0} - {1} ({2} - {3})";
        private string rsListMailType = "Mail type"; //MailType
        private string rsListStatus = "Status"; //Status
        private string rsListDateTime = "Date and time"; //DateTime
        private string rsListAddresses = "Addresses"; //Addresses

        /// <summary>
        /// One label per contract mail slot, passed to DisplayMail as the text of the first column.
        /// </summary>
        private string rsMailCreated = "Contract created"; //ContractCreated
        private string rsMailStarted = "Contract start"; //ContractStart
        private string rsMailNearEnd = "Contract near end"; //ContractNearEnd
        private string rsMailClosed = "Contract closed"; //ContractClosed
        private string rsMailExpired = "Contract expired"; //ContractExpired

        /// <summary>
        /// Used both for a whole mail's status and for each recipient task. rsSentErrors is
        /// appended in parentheses to rsSent when any task failed.
        /// </summary>
        private string rsDeleted = "Deleted"; //Deleted
        private string rsSent = "Sent"; //Sent
        private string rsScheduled = "Scheduled"; //Scheduled
        private string rsBeingSent = "Being sent"; //Delivering
        private string rsSentErrors = "with errors"; //SentErrors
        private string rsTaskFailed = "failed"; //TaskFailed
        private string rsBack = "Back";
        #endregion
        #endregion

        #region Page events

        /// <summary>
        /// Order matters here: strings first, then availability and version checks, the feature
        /// flag, the database and user, and only then the page content that depends on all of them.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            #region Variable declaration

            bool isAPSServerOnline = false;
            bool isDBVersionSufficient = false;
            bool isAPSServerVersionSufficient = false;
            IDDatabase database = null;
            #endregion Variable declaration

            #region Strings load
            try
            {
                // Both containers must be loaded before GetValue is called. Any failure here
                // redirects and returns, so none of the defaults above reach the page.
                container.Load();
                generalContainer.Load();

                // General
                rsAPSServerIsOffline = generalContainer.GetValue("APSServerIsOffline");
                rsMinDatabaseVersionFailed = generalContainer.GetValue("MinDatabaseVersionFailed");
                rsMinAPSServerVersionFailed = generalContainer.GetValue("MinAPSServerVersionFailed");
                rsSignOut = generalContainer.GetValue("Logout");
                rsAppTitle = generalContainer.GetValue("AppTitle");

                // Texty na strance
                rsHeader = container.GetValue("Header");

                rsListMailType = container.GetValue("MailType");
                rsListStatus = container.GetValue("Status");
                rsListDateTime = container.GetValue("DateTime");
                rsListAddresses = container.GetValue("Addresses");
                rsMailCreated = container.GetValue("ContractCreated");
                rsMailStarted = container.GetValue("ContractStart");
                rsMailNearEnd = container.GetValue("ContractNearEnd");
                rsMailClosed = container.GetValue("ContractClosed");
                rsMailExpired = container.GetValue("ContractExpired");

                rsDeleted = container.GetValue("Deleted");
                rsSent = container.GetValue("Sent");
                rsScheduled = container.GetValue("Scheduled");
                rsBeingSent = container.GetValue("Delivering");
                rsSentErrors = container.GetValue("SentErrors");
                rsTaskFailed = container.GetValue("TaskFailed");

                rsBack = container.GetValue("Back");
            }
            catch (Exception exc)
            {
                // Redirects to error page
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", exc.Message, Info.InfoTypes.Error);
                return;
            }
            #endregion Strings load

            #region Info license version and Transaction protection
            try
            {
                // GetLltResult is called separately for each of the two version flags. Any
                // exception goes to the error redirect below.
                isAPSServerOnline = Foundation.DatabaseCfg.APSServerOnline;
                isDBVersionSufficient = DatabaseCfg.GetLltResult().DBVersionSufficient;
                isAPSServerVersionSufficient = DatabaseCfg.GetLltResult().APSServerVersionSufficient;
            }
            catch (Exception exc)
            {
                // Redirects to error page
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", exc.Message, Info.InfoTypes.Error);
                return;
            }

            // No return follows these three redirects, so whether the rest of Page_Load runs is
            // decided by Info.Redirect itself.
            if (isDBVersionSufficient == false)
            {
                // The 84 fills the {0} in the database version message.
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinDatabaseVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }

            if (isAPSServerVersionSufficient == false)
            {
                // The server version message has no placeholder, so the 84 argument does not
                // appear in the text. This check also reports with the LowDBVersion info type.
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", string.Format(rsMinAPSServerVersionFailed, 84), Info.InfoTypes.LowDBVersion);
            }

            if (isAPSServerOnline == false)
            {
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", rsAPSServerIsOffline, Info.InfoTypes.Warning);
            }
            #endregion Info license version and Transaction protection

            // The page is only available when the EHS feature is enabled. Response.Redirect with
            // one argument ends the response, so nothing below runs.
            if(Cfg.EHSEnabled == false)
            {
                Response.Redirect("Default.aspx");
            }
            #region Prepare database and check user validity
            // Prepare database
            database = new IDDatabase(Foundation.Cfg.APSConnectionString, false);
            // The connection must be open before GetLoggedInUserData and the contract and mail
            // lookups that use this database.
            database.Open();

            // Check user validity
            IDPerson loggedInUserData = null;
            try
            {
                // Get logged in user information
                loggedInUserData = Foundation.App.GetLoggedInUserData(this, database);
            }
            catch (Exception ex)
            {
                // Redirects to error page
                Info.Redirect(Response, Foundation.Cfg.DefaultErrorTimeout, "Default.aspx", ex.Message, Info.InfoTypes.Error);
                return;
            }
            // Attaches the user to the database object for the calls made through it later on this
            // page.
            database.LoggedInUser = loggedInUserData;
            #endregion Prepare database and check user validity

            // User data can`t be null, becouse in method GetLoggedInUserData is response.redirect
            if (loggedInUserData != null)
            {
                // Heading
                TopNavBar.Text = Foundation.CommonResources.GetTopNavBar(loggedInUserData.ToString(), rsSignOut, CommonResources.ApplicationDisplayName());
                // The HTML strings for the head and the navigation bars are built by
                // CommonResources. This page only supplies the translated titles and the user
                // name.
                HeadContent.Text = Foundation.CommonResources.GetHeadContent(rsAppTitle);

                //Modification od page content
                // Fills content of navbar from web.config from appSettings tags with keys MenuItem<number><property> (replace <number> with sequence numbers from 0), for language translations from database uses
                // strings beginning with "Menu"
                List<Foundation.MenuItem> menuItems = CommonResources.GetMenuItems();

                // The mobile navbar also gets an options string built from the web translation app
                // and form names. The side navbar receives only the menu items.
                MobileNavbar.Text = Foundation.CommonResources.GetMobileNavBar(menuItems, Foundation.CommonResources.OptionsString(CommonResources.WebTranslationAppName(), CommonResources.WebTranslationOptionsFrmName()));
                SideNavBar.Text = Foundation.CommonResources.GetSideNavBar(menuItems);
                #region Get ContractId
                //Request and lapse of selected ContractId - request and parse
                if (this.Request.Params["ContractId"] != null)
                {
                    // A missing parameter leaves the field at -1. A value that fails to parse
                    // becomes 0.
                    int.TryParse(this.Request.Params["ContractId"], out this._selectedContractId);
                }

                //if contractId not correctly loaded, redirect to contractlist
                if (_selectedContractId < 0)
                {
                    // Response.Redirect ends the response, so a negative id never reaches
                    // EHSContractLoad.
                    Response.Redirect("EHSContractList.aspx");
                }
                #endregion Get ContractId
                #region Objects declaration
                Literal mailContent = new Literal();
                EHSContractStatus contractStatus = new EHSContractStatus();
                #endregion Objects declaration

                //Back buttonb
                contractStatus.LoadStrings();
                // The Click handler is attached on every request, including postbacks, so that the
                // button's postback event finds a handler.
                this.backButton.Text = this.rsBack;
                this.backButton.Click += new System.EventHandler(this.BackButton_Click);

                //load Contracts
                EHSContract selectedContract = database.EHSContractLoad(_selectedContractId);
                //load folder
                IDFolder folder = database.LoadIDStromItem(selectedContract.Id_Folder);
                //string for main heading
                string contractMailingInfo = string.Format(this.rsContractFormatter,
                                                           Server.HtmlEncode(string.IsNullOrWhiteSpace(folder.CompanyName) ? folder.Name : folder.CompanyName), // if company name is null, use folder name 
                                                           Server.HtmlEncode(selectedContract.Name),
                                                           selectedContract.From.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture),
                                                           selectedContract.To.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));

                //heading
                MainHeading.Text = Foundation.CommonResources.GetHeading(rsHeader + ": " + contractMailingInfo, 4, false);

                //mail type
                this.mailType.Text = this.rsListMailType;
                //mail status
                this.status.Text = this.rsListStatus;
                //mail time
                this.dateTime.Text = this.rsListDateTime;
                //receivers
                this.Addresses.Text = this.rsListAddresses;

                //mail display
                mailContent = new Literal();
                // The rows appear in the order created, start, near end, expired, closed. The
                // first argument only picks the CSS class, giving the pattern even, even, odd,
                // even, odd. The closed row reads the contract's Id_MailEnded.
                mailContent.Text += DisplayMail(true, rsMailCreated, selectedContract.Id_MailCreated, database);
                mailContent.Text += DisplayMail(true, rsMailStarted, selectedContract.Id_MailStarted, database);
                mailContent.Text += DisplayMail(false, rsMailNearEnd, selectedContract.Id_MailNearEnd, database);
                mailContent.Text += DisplayMail(true, rsMailExpired, selectedContract.Id_MailExpired, database);
                mailContent.Text += DisplayMail(false, rsMailClosed, selectedContract.Id_MailEnded, database);
                // All five rows are concatenated into one Literal, so the page receives a single
                // block of raw HTML.
                MainContent.Controls.Add(mailContent);
            }
        }

#endregion Page events

        #region Private methods

        /// <summary>
        /// Displays mail with type mail type and status
        /// </summary>
        /// <param name="evenOdd"></param>
        /// <param name="mailTypeName"></param>
        /// <param name="mailId"></param>
        /// <returns></returns>
        private string DisplayMail(bool evenOdd, string mailTypeName, int mailId, IDDatabase database)
        {
            // Placeholders are {0} the row class, {1} mail type, {2} status, {3} send date and {4}
            // recipient list. The column widths 2+2+2+6 add up to 12.
            string mailRow = @"
                        <div class=""row {0}"">
                            <div class=""small-2 columns"">
                                <h6>
                                    {1}
                                </h6>
                            </div>
                            <div class=""small-2 columns"">
                                <h6>
                                    {2}
                                </h6>
                            </div>

                            <div class=""small-2 columns"">
                                <h6>
                                    {3}
                                </h6>
                            </div>
                            <div class=""small-6 columns"">
                                <h6>
                                   {4}
                                </h6>
                            </div>
                        </div>
                    ";

            // Stays null when mailId is not positive or the lookup gives no valid mail. A null
            // mail produces "---" in both the status and date columns.
            Mail mail = null; //helper variable
            string type = String.Empty;
            string status = String.Empty;
            string time = String.Empty;
            string addresses = String.Empty;

            // A non-positive id means the contract has no mail for this slot. The row then shows
            // only the type label.
            if (mailId > 0)//if mail is created, 
            {
                mail = MailerDatabase.GetMail(database.ConnectionString, mailId);
                if (mail != null && mail.IdMail > 0)
                {
                    // Each task is one recipient of the mail. Its task and person are loaded one
                    // by one, so a mail with N recipients costs 2N extra lookups.
                    foreach (int taskId in MailerDatabase.GetIdTaskList(database.ConnectionString, mailId))//iteration on idtask
                    {

                        Task task = Mailer.Database.MailerDatabase.GetTask(database.ConnectionString, taskId);
                        // The three false flags skip loading related data for the person. Only
                        // EMail is used below.
                        IDPerson destinationPerson = database.GetIDPerson(task.Id_Person, false, false, false); //triggers not to to be loaded because of performance
                        string Event = string.Empty;

                        // For a live mail, a task's own state is checked in this order: sent, then
                        // failed. Only if the task is neither does the mail's sending flag decide
                        // between "Being sent" and "Scheduled". For a deleted mail, a task shows
                        // only as Sent or Deleted.
                        if (!mail.Deleted)
                        {
                            if (task.Sent)
                            {
                                Event = rsSent;
                            }
                            else if (task.Failed)
                            {
                                Event = rsTaskFailed;
                            }
                            else if (mail.Sending)
                            {
                                Event = rsBeingSent;
                            }
                            else
                            {
                                Event = rsScheduled;
                            }
                        }
                        else
                        {
                            if (task.Sent) // if sent, sent
                            {
                                Event = rsSent;
                            }
                            else // else deleted
                            {
                                Event = rsDeleted;
                            }
                        }

                        string lastAttempt = string.Empty;
                        // LastAttempt is nullable. Tasks never attempted get no time suffix.
                        if (task.LastAttempt != null)
                        {
                            // The formatted date contains no braces, so string.Format with an
                            // empty argument array returns it unchanged.
                            lastAttempt = string.Format(task.LastAttempt.Value.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture), new object[0]);
                        }

                        // Each recipient adds "address (Event - time), ", or "address (Event), "
                        // without a time. The e-mail is HTML-encoded, but the event text is not.
                        addresses = addresses + Server.HtmlEncode(destinationPerson.EMail) + " (" + Event + (lastAttempt == string.Empty ? string.Empty : " - " + lastAttempt) + "), ";
                    }

                    if (addresses.Length > 0)
                    {
                        // Strips the trailing ", ". For example, two recipients give "a (Sent), b
                        // (failed)".
                        addresses = addresses.Substring(0, addresses.Length - 2);
                    }
                }
                else
                {
                    // A mail record whose IdMail is not positive is treated the same as a missing
                    // mail.
                    mail = null;
                }

            }

            type = mailTypeName;
            // The default applies when there is no mail. Otherwise it is replaced below.
            status = "---";
            if (mail != null)
            {
                // The whole mail's status is checked in this order: deleted, sent, sending,
                // scheduled. A sent mail with any failed task becomes, for example, "Sent(with
                // errors)", with no space before the parenthesis.
                if (mail.Deleted)
                {
                    status = rsDeleted;
                }
                else if (mail.Sent)
                {
                    status = rsSent;
                    if (mail.AnyTaskFailed)
                    {
                        status = status + "(" + rsSentErrors + ")";
                    }
                }
                else if (mail.Sending)
                {
                    status = rsBeingSent;
                }
                else
                {
                    status = rsScheduled;
                }
            }

            // Only the date part of the scheduled send time is shown. Per-recipient attempt times
            // appear in the address column.
            time = mail == null ? "---" : mail.DateTimeSendAt.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);

            // Maps true to row_even and false to row_odd. Type, status and time are inserted
            // without HTML encoding.
            return string.Format(mailRow, evenOdd ? "row_even" : "row_odd", type, status, time, addresses);
        }


        /// <summary>
        /// Back button click - returns back to editcontract.aspx
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BackButton_Click(object sender, EventArgs e)
        {
            // _selectedContractId is parsed again in Page_Load on the postback before this handler
            // runs, so it carries the same contract id back to the edit page.
            Response.Redirect(string.Format("EditEHSContract.aspx?ContractId={0}", _selectedContractId));
        }

        #endregion Private methods
    }
}
